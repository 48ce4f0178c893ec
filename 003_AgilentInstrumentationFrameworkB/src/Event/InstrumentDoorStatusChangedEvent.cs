/*
 * Event arguments holding settable door-open and power-reboot flags for subscribers.
 */
using System;

namespace Agilent.Instrumentation.Framework.Bluejay.Event
{
    class InstrumentDoorStatusChangedEvent : EventArgs
    {
        public bool DoorIsOpened { get; set; }
        public bool PowerReboot { get; set; }
    }
}
