using System;

namespace Agilent.Instrumentation.Framework.Bluejay.Event
{
    /// <summary>
    /// This class is used for setting TC status to hardware initialize (true)
    /// </summary>
    public class SetHardwareInitializationFlagEvent : EventArgs
    {
        /// <summary>
        /// This has a public setter, so subscribers can change the flag after the event is raised.
        /// </summary>
        public bool NewFlagStatus { get; set; }

        public SetHardwareInitializationFlagEvent(bool newStatus)
        {
            NewFlagStatus = newStatus;
        }
    }
}
