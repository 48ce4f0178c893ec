/*
 * Watches one device class through a notification queue and forwards each change to a single
 * loader entry keyed "Keyboard". The static constructor builds the queue, hooks its
 * PropertyChanged and loads that entry; StartNotification and StopNotification then switch
 * delivery on and off. Each queue change copies the queue detail's name and attached flag into the
 * entry and fires the loader event under the entry's legacy name.
 */
using System;
using System.ComponentModel;

using Ag = Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification
{
    /// <summary>
    /// Reports a USB keyboard being plugged in or out, on its own queue thread instead of the
    /// message pump, through the loader notification named "Keyboard".
    /// </summary>
    public class KeyboardNotification
    {
        static NotificationMsgQueue KeyboardDevNotification = null;
        static readonly Guid KeyboardGuid = new Guid("{CBE6DDF2-F5D4-4E16-9F61-4CCC0B6695F3}");

        static NotificationLoader _Loader = new NotificationLoader(Ag.CoreSetting.KeyboardDetection.EventID);
        public static NotificationLoader Loader { get { return _Loader; } }

        static string DeviceName = "Keyboard";

        /// <summary>
        /// Static field initializers run before this body, so _Loader and DeviceName are already
        /// set when it uses them.
        /// </summary>
        static KeyboardNotification()
        {
            KeyboardDevNotification = new NotificationMsgQueue(KeyboardGuid);
            KeyboardDevNotification.PropertyChanged += new PropertyChangedEventHandler(KeyboardDevNotification_PropertyChanged);

            _Loader.LoadNotifications(DeviceName, new string[] { DeviceName });
        }

        /// <summary>
        /// Registers the loader event before starting the queue; StopNotification undoes the two
        /// steps in the reverse order.
        /// </summary>
        public static void StartNotification()
        {
            _Loader.RegisterEvent();
            KeyboardDevNotification.Start();
        }

        public static void StopNotification()
        {
            KeyboardDevNotification.Stop();
            _Loader.UnregisterEvent();
        }

        static void KeyboardDevNotification_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The same entry is overwritten on every change, so it holds only the latest state.
            NotificationBase notification = _Loader.List[DeviceName];
            notification.DeviceName = KeyboardDevNotification.Detail.szName;
            notification.Attached = KeyboardDevNotification.Detail.fAttached;
            _Loader.FireEvent(notification.DeviceLegacyName);
        }
    }
}
