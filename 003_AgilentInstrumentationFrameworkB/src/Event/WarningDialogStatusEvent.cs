/*
 * Event arguments holding settable close-dialog and show-timer flags.
 */
using System;

namespace Agilent.Instrumentation.Framework.Bluejay.Event
{
    class WarningDialogStatusEvent : EventArgs
    {
        public bool CloseDialog { get; set; }

        public bool ShowTimer { get; set; }
    }
}
