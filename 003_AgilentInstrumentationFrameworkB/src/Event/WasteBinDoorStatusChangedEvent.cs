/*
 * Event arguments carrying one settable flag saying whether a door is open.
 */
using System;

namespace Agilent.Instrumentation.Framework.Bluejay.Event
{
    class WasteBinDoorStatusChangedEvent : EventArgs
    {
        public bool IsOpen { get; set; }
    }
}
