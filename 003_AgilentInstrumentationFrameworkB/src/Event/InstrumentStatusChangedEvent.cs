using System;

using Agilent.Instrumentation.Framework.Bluejay.Bar;

namespace Agilent.Instrumentation.Framework.Bluejay.Event
{
    /// <summary>
    /// Handle instrument status event.
    /// </summary>
    public class InstrumentStatusChangedEvent : EventArgs
    {
        /// <summary>
        /// Set once by the constructor and exposed read-only to subscribers.
        /// </summary>
        private InstrumentStatus m_newStatus;

        /// <summary>
        /// Retrieve new instrument status.
        /// </summary>
        public InstrumentStatus NewStatus
        {
            // Returns the status as it was when the event was raised.
            get { return m_newStatus; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="status">New Status</param>
        public InstrumentStatusChangedEvent(InstrumentStatus status) { m_newStatus = status; }
    }


}
