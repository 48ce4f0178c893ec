namespace Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification
{
    /// <summary>
    /// Start-up step "Initializing USB Host". Device changes are reported by the notification
    /// queues (StorageNotification, KeyboardNotification), not by window messages, so creating the
    /// instance is all this step does.
    /// </summary>
    public sealed class CustomDeviceNotification
    {
        private static CustomDeviceNotification instance = null;

        private CustomDeviceNotification()
        {
        }

        public static CustomDeviceNotification Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CustomDeviceNotification();
                }
                return instance;
            }
        }

        public void CreateInstance()
        {
        }
    }
}
