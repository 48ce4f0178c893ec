using System;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification
{
    /// <summary>
    /// Holds the watched devices of one kind and publishes their changes under the EventID the
    /// settings give (for example "Device.Storage.Fire"). Subscribers receive a DeviceDetails.
    /// </summary>
    public class NotificationLoader
    {
        #region Fields

        private string m_EventID;
        private NotificationCollection m_List = new NotificationCollection();

        /// <summary>
        /// Publication raised by FireEvent while registered.
        /// </summary>
        public EventHandler OnDeviceChanged;

        #endregion

        public NotificationLoader(string eventID)
        {
            m_EventID = eventID;
        }

        public NotificationCollection List
        {
            get { return m_List; }
        }

        /// <summary>
        /// Add one detached entry for each legacy name.
        /// </summary>
        public void LoadNotifications(string deviceType, string[] legacyNameList)
        {
            foreach (string legacyName in legacyNameList)
            {
                m_List.Add(new NotificationBase(deviceType, legacyName));
            }
        }

        public void RegisterEvent()
        {
            CEventBroker.getInstance().AddPublication(m_EventID, this, ref OnDeviceChanged);
        }

        public void UnregisterEvent()
        {
            CEventBroker.getInstance().RemovePublication(m_EventID, this, ref OnDeviceChanged);
        }

        /// <summary>
        /// Publish the current state of the device with this legacy name.
        /// </summary>
        public void FireEvent(string deviceLegacyName)
        {
            NotificationBase notification = m_List[deviceLegacyName];

            if (notification != null && OnDeviceChanged != null)
            {
                OnDeviceChanged(this, new DeviceDetails(notification));
            }
        }
    }
}
