namespace Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification
{
    /// <summary>
    /// State of one watched device: its legacy name (for example "DSK3"), the name it is reached
    /// by while attached (for example the mount folder) and whether it is attached.
    /// </summary>
    public class NotificationBase
    {
        #region Members
        string m_DeviceType;
        string m_DeviceLegacyName;
        string m_DeviceName;
        bool m_Attached;
        #endregion

        public NotificationBase(string deviceType, string deviceLegacyName)
        {
            m_DeviceType = deviceType;
            m_DeviceLegacyName = deviceLegacyName;
        }

        #region Properties

        /// <summary>
        /// Kind of device watched, for example "Storage"
        /// </summary>
        public string DeviceType
        {
            get { return m_DeviceType; }
        }

        public string DeviceLegacyName
        {
            get { return m_DeviceLegacyName; }
        }

        /// <summary>
        /// Null until the device is first attached
        /// </summary>
        public string DeviceName
        {
            get { return m_DeviceName; }
            set { m_DeviceName = value; }
        }

        public bool Attached
        {
            get { return m_Attached; }
            set { m_Attached = value; }
        }

        #endregion
    }
}
