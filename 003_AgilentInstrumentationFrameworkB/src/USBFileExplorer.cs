/*
 * Keeps a list of attached storage devices whose names contain the USB device marker, and
 * announces each storage change through the event broker. The constructor copies the browse
 * settings from the arguments and scans the current device list once. It then registers the
 * USBStorageChanged publication and subscribes Storage_Attached to "Device.Storage.Fire". After
 * that, Storage_Attached updates the list one device at a time, recomputes the plugged-in flag and
 * raises USBStorageChanged with a USBStorageChangedEventArgs. CleanUp must be the last call: it
 * sets the list to null, so a later scan or storage event throws inside its try block and is only
 * reported through HandleException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    /// <summary>
    /// Carries the attach flag and the device name of one storage change. Both values are fixed by
    /// the constructor and exposed read-only.
    /// </summary>
    public class USBStorageChangedEventArgs : EventArgs
    {
        bool m_isUSBPluggedIn = false;
        public bool IsUSBPluggedIn { get { return m_isUSBPluggedIn; } }

        string m_deviceName = string.Empty;
        public string DeviceName { get { return m_deviceName; } }

        public USBStorageChangedEventArgs(bool isUSBPluggedIn, string deviceName)
        {
            m_isUSBPluggedIn = isUSBPluggedIn;
            m_deviceName = deviceName;
        }
    }

    public class USBFileExplorer
    {
        /// <summary>
        /// This flag is recomputed as "list is not empty" after every full scan and after every
        /// storage event.
        /// </summary>
        bool m_isUSBPluggedIn = false;
        public bool IsUSBPluggedIn { get { return m_isUSBPluggedIn; } }

        /// <summary>
        /// USBDisk returns the live list, not a copy, so callers see later additions and removals
        /// and can change the list themselves.
        /// </summary>
        List<string> m_usbDisk = new List<string>();
        public List<string> USBDisk { get { return m_usbDisk; } }

        BrowseSelectionType m_browserSelectionType = BrowseSelectionType.File;
        actionType m_actionType = actionType.None;
        string m_filterList = string.Empty;
        string m_destinationPath = string.Empty;
        /// <summary>
        /// The path is built by plain string concatenation with no separator added, so
        /// AppSetting.AppFolder must supply its own separators around the folder name.
        /// </summary>
        string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + AppSetting.AppFolder + "Images/";

        [EventPublication("USBFileExplorer.USBStorageChanged")]
        public event EventHandler USBStorageChanged;

        public USBFileExplorer(FileFolderBrowserArguments fileExplorerArguments)
        {
            try
            {
                m_browserSelectionType = fileExplorerArguments.BrowseSelectionType;
                m_filterList = fileExplorerArguments.FilterList;
                m_actionType = fileExplorerArguments.ActionType;
                m_destinationPath = fileExplorerArguments.DestinationPath;

                // The scan runs before the subscription, so the list already holds the drives
                // attached at construction. Later changes arrive only through Storage_Attached.
                CheckUSBDevices();

                // Inside the class the event field is null while nothing has subscribed, so the
                // publication is registered only in that case.
                if (USBStorageChanged == null)
                    CEventBroker.getInstance().AddPublication("USBFileExplorer.USBStorageChanged", this, ref USBStorageChanged);
                CEventBroker.getInstance().AddSubscription("Device.Storage.Fire", this, Storage_Attached, new Background());
            }
            catch (Exception ex)
            {
                // A failure anywhere above is reported and swallowed, so the object can be left
                // with only part of its registration done.
                HandleException.Process("USBFileExplorer.cs - OnLoad(): " + ex.ToString());
            }
        }

        public void CleanUp()
        {
            try
            {
                m_usbDisk.Clear();
                m_usbDisk = null;
                CEventBroker.getInstance().RemoveSubscription("Device.Storage.Fire", this, Storage_Attached);
                CEventBroker.getInstance().RemovePublication("USBFileExplorer.USBStorageChanged", this, ref USBStorageChanged);
            }
            catch (Exception ex)
            {
                HandleException.Process("USBFileExplorer.cs - CleanUp(): " + ex.ToString());
            }
        }

        public void CheckUSBDevices()
        {
            try
            {
                // A full rescan clears the list and rebuilds it. For example, two attached devices
                // whose names contain the marker plus one detached device give a count of 2 and
                // set the flag to true.
                m_usbDisk.Clear();
                foreach (NotificationBase deviceDetail in StorageNotification.Loader.List)
                {
                    // String.Contains is an ordinal, case-sensitive substring test, so a name
                    // matches only if it contains the marker with exactly the same casing.
                    if (deviceDetail.Attached == true && deviceDetail.DeviceName != null && deviceDetail.DeviceName.Contains(StaticControl.USBDeviceName))
                    {
                        m_usbDisk.Add(deviceDetail.DeviceName);
                    }
                }
                m_isUSBPluggedIn = (m_usbDisk.Count > 0) ? true : false;
            }
            catch (Exception ex)
            {
                HandleException.Process("USBFileExplorer.cs - CleanUp(): " + ex.ToString());
            }
        }

        [EventSubscription("Device.Storage.Fire", typeof(Handlers.Publisher))]
        public void Storage_Attached(Object sender, EventArgs e)
        {

            try
            {
                // If e is not a DeviceDetails, the cast throws and the exception is reported by
                // the catch block below.
                DeviceDetails navDetails = (DeviceDetails)e;
                // On attach only a USB drive that is not yet listed is added, so each name is held once.
                if (navDetails.Attached)
                {
                    if (navDetails.DeviceName != null && navDetails.DeviceName.Contains(StaticControl.USBDeviceName) && !m_usbDisk.Contains(navDetails.DeviceName))
                        m_usbDisk.Add(navDetails.DeviceName);
                }
                else
                    m_usbDisk.Remove(navDetails.DeviceName);

                m_isUSBPluggedIn = (m_usbDisk.Count > 0) ? true : false;
                // The event is raised for every storage notification, including an attach of a
                // non-USB or already-listed device that left the list unchanged.
                USBStorageChanged(this, new USBStorageChangedEventArgs(navDetails.Attached, navDetails.DeviceName));
            }
            catch (Exception ex)
            {
                HandleException.Process("USBFileExplorer.cs - CleanUp(): " + ex.ToString());
            }
        }

        private delegate void updatePanelFileExplorerHandle(bool isAttached, string deviceName);
    }
}
