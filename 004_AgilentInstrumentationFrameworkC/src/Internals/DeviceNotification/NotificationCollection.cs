using System.Collections;

namespace Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification
{
    /// <summary>
    /// The watched devices of one loader, found by legacy name.
    /// </summary>
    public class NotificationCollection : CollectionBase
    {
        #region Methods

        public int Add(NotificationBase notification)
        {
            return InnerList.Add(notification);
        }

        #endregion

        #region Indexers

        /// <summary>
        /// Null when no device has that legacy name.
        /// </summary>
        public NotificationBase this[string DeviceLegacyName]
        {
            get
            {
                foreach (NotificationBase notification in this.List)
                {
                    if (notification.DeviceLegacyName == DeviceLegacyName)
                    {
                        return notification;
                    }
                }
                return null;
            }
        }

        #endregion
    }
}
