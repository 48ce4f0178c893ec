using System;
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.Event
{
    /// <summary>
    /// Carries the new status of a control.
    /// </summary>
    public class UpdateControlStatusEvent : EventArgs
    {
        #region Variables
        bool m_status;
        #endregion Variables

        #region Properties
        public bool NewStatus
        {
            get { return m_status; }
            // Unlike the other event types, the status can still be changed after the event is
            // created.
            set { m_status = value;}
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Initializes a new instance of the UpdateControlStatusEvent class.
        /// </summary>
        public UpdateControlStatusEvent(bool newStatus)
        {
            // The value goes through the setter, so it is stored the same way as later changes.
            NewStatus = newStatus;
        }

        #endregion Methods
    }
}
