using System;

namespace Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification
{
    /// <summary>
    /// Event arguments of a device notification: a copy of the device's state when the event was
    /// fired.
    /// </summary>
    public class DeviceDetails : EventArgs
    {
        #region Members
        string m_DeviceLegacyName;
        string m_DeviceName;
        bool m_Attached;
        #endregion

        public DeviceDetails(NotificationBase notification)
        {
            m_DeviceLegacyName = notification.DeviceLegacyName;
            m_DeviceName = notification.DeviceName;
            m_Attached = notification.Attached;
        }

        #region Properties

        public string DeviceLegacyName
        {
            get { return m_DeviceLegacyName; }
        }

        public string DeviceName
        {
            get { return m_DeviceName; }
        }

        public bool Attached
        {
            get { return m_Attached; }
        }

        #endregion
    }
}
