/*
 * Tracks removable storage arrival and removal through three notification queues and updates the
 * loader's per-device entries, firing the loader event for each change. Queue handlers drop attach
 * details into a shared list and re-arm a one-shot timer, so each new event pushes validation
 * back. When the timer fires, ValidateAttached pairs block device names with mount folder names,
 * using FsdDict to hold mount entries across runs, and then clears the list. StartNotification
 * must run before any events arrive, and StopNotification reverses it. USBHostDeviceReload
 * deactivates and reactivates devices found by legacy name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;

using Ag = Agilent.Instrumentation.Framework.Core.Settings;

using Microsoft.WindowsCE.Forms;
using System.Linq;

namespace Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification
{
    public class StorageNotification
    {

        /// <summary>
        /// Attach details gathered since the last validation, filled by the queue handlers and read
        /// and cleared by ValidateAttached on the timer thread.
        /// </summary>
        static List<DEVDETAIL> DevDetailList = new List<DEVDETAIL>();
        /// <summary>
        /// Mount entries keyed by their detail. The value starts as the mount folder name and is
        /// overwritten with a legacy name such as "DSK3:" once paired, so any value still starting
        /// with the USB root folder or "CDROM Drive" is an unpaired mount.
        /// </summary>
        static Dictionary<DEVDETAIL, string> FsdDict = new Dictionary<DEVDETAIL, string>();

        /// <summary>
        /// Both timers start disarmed, with infinite due time and period; each Change call arms a
        /// single shot.
        /// </summary>
        static System.Threading.Timer tmrAttached = new System.Threading.Timer(ValidateAttached, null, Timeout.Infinite, Timeout.Infinite);
        static System.Threading.Timer tmrDetached = new System.Threading.Timer(ValidateDetached, null, Timeout.Infinite, Timeout.Infinite);

        static NotificationMsgQueue BlockDevNotification = null;
        static readonly Guid BlockDriverGuid = new Guid("{A4E7EDDA-E575-4252-9D6B-4195D48BB865}");

        static NotificationMsgQueue FsdMountNotification = null;
        static readonly Guid FsdMountGuid = new Guid("{8C77EDE8-47B9-45AE-8BC9-86E7B8D00EDD}");

        static NotificationMsgQueue StoreMountNotification = null;
        static readonly Guid StoreMountGuid = new Guid("{C1115848-46FD-4976-BDE9-D79448457004}");

        /// <summary>
        /// Entries in the loader's List are keyed by the device name without its trailing colon, as
        /// the TrimEnd(':') lookups below show.
        /// </summary>
        static NotificationLoader _Loader = new NotificationLoader(Ag.CoreSetting.StorageDetection.EventID);
        public static NotificationLoader Loader { get { return _Loader; } }

        static string DeviceName = "Storage";
        /// <summary>
        /// ValidateAttached checks these names in this order.
        /// </summary>
        static readonly string[] LegacyNameList = { "DSK3", "DSK4", "DSK5", "DSK6", "DSK7", "DSK8", "DSK9", "CDROM Drive" };


        /// <summary>
        /// Handlers are attached here, before StartNotification starts any queue.
        /// </summary>
        static StorageNotification()
        {
            // class constructor

            BlockDevNotification = new NotificationMsgQueue(BlockDriverGuid);
            FsdMountNotification = new NotificationMsgQueue(FsdMountGuid);
            StoreMountNotification = new NotificationMsgQueue(StoreMountGuid);

            BlockDevNotification.PropertyChanged += new PropertyChangedEventHandler(BlockDevNotification_PropertyChanged);
            FsdMountNotification.PropertyChanged += new PropertyChangedEventHandler(FsdMountNotification_PropertyChanged);
            StoreMountNotification.PropertyChanged += new PropertyChangedEventHandler(StoreMountNotification_PropertyChanged);

            _Loader.LoadNotifications(DeviceName, LegacyNameList);
        }

        ~StorageNotification()
        {
            // class destructor
            StopNotification();

            BlockDevNotification.PropertyChanged -= new PropertyChangedEventHandler(BlockDevNotification_PropertyChanged);
            FsdMountNotification.PropertyChanged -= new PropertyChangedEventHandler(FsdMountNotification_PropertyChanged);
            StoreMountNotification.PropertyChanged -= new PropertyChangedEventHandler(StoreMountNotification_PropertyChanged);

            tmrAttached.Dispose();
            tmrDetached.Dispose();
        }


        // public methods
        public static void StartNotification()
        {
            _Loader.RegisterEvent();

            BlockDevNotification.Start();

            // The block device queue gets a 100 ms head start before the mount and store queues
            // begin.
            Thread.Sleep(100);

            FsdMountNotification.Start();
            StoreMountNotification.Start();
        }
        public static void StopNotification()
        {
            // Queues stop before the loader event is unregistered, the reverse of the start order.
            BlockDevNotification.Stop();
            FsdMountNotification.Stop();
            StoreMountNotification.Stop();

            _Loader.UnregisterEvent();
        }


        // event handler
        static void BlockDevNotification_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((BlockDevNotification.Detail.szName == "DSK1:") ||  // temporarily ignore internal storages
                (BlockDevNotification.Detail.szName == "DSK2:") ||
                (BlockDevNotification.Detail.szName == "HPM1:"))
                return;

            if (BlockDevNotification.Detail.fAttached == true)
            {
                // A block attach arms validation 8 s out. Any later mount or store attach re-arms
                // it to 3 s, so validation runs 3 s after the last of those events.
                DevDetailList.Add(BlockDevNotification.Detail);
                tmrAttached.Change(8000, Timeout.Infinite);
            }
            else
            {
                // Detach is reported at once, not batched. For example, "DSK4:" looks up entry
                // "DSK4" and fires its legacy name event.
                NotificationBase notification = _Loader.List[BlockDevNotification.Detail.szName.TrimEnd(':')];
                notification.Attached = false;
                _Loader.FireEvent(notification.DeviceLegacyName);

                // After 5 s, ValidateDetached checks whether attach details arrived in the
                // meantime.
                tmrDetached.Change(5000, Timeout.Infinite);
            }
        }

        static void FsdMountNotification_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!FsdMountNotification.Detail.szName.StartsWith(Ag.AppSetting.USBRootFolder) &&
                !FsdMountNotification.Detail.szName.StartsWith("CDROM Drive"))
                return;


            if (FsdMountNotification.Detail.fAttached == true)
            {
                DevDetailList.Add(FsdMountNotification.Detail);
                tmrAttached.Change(3000, Timeout.Infinite);

                // The new entry's value is its folder name, which marks it unpaired until
                // ValidateAttached overwrites it.
                FsdDict.Add(FsdMountNotification.Detail, FsdMountNotification.Detail.szName);
            }
            else
            {
                // The entry is found by key name, not by value, so it is removed whether or not it
                // was paired. Single throws unless exactly one key matches.
                FsdDict.Remove(FsdDict.Single(kvp => kvp.Key.szName == FsdMountNotification.Detail.szName).Key);
            }
        }

        static void StoreMountNotification_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((StoreMountNotification.Detail.szName == "DSK1:") ||  // temporarily ignore internal storages
                (StoreMountNotification.Detail.szName == "DSK2:"))
                return;


            // Store detaches are ignored. Only attaches feed validation.
            if (StoreMountNotification.Detail.fAttached == true)
            {
                DevDetailList.Add(StoreMountNotification.Detail);
                tmrAttached.Change(3000, Timeout.Infinite);
            }
        }



        /// <summary>
        /// Runs once on the timer thread after the quiet period. It handles three cases. A legacy
        /// name with two attach events takes the first FSD entry that still holds a folder name. Exactly two events
        /// pair a block device with a mount folder. A single event takes the FSD entry that still
        /// holds a folder name.
        /// </summary>
        static void ValidateAttached(object state)
        {
            foreach (string legacyName in LegacyNameList)
            {
                // Two attach details with the same name, such as two "DSK3:" entries from the
                // block and store queues, mean the device arrived without a mount detail carrying
                // a folder name.
                if (DevDetailList.FindAll(dev => (dev.fAttached && (dev.szName == legacyName + ":")) ).Count == 2)
                {
                    try
                    {
                        // First throws when no FSD entry still holds a folder name, and the empty
                        // catch then skips this name.
                        KeyValuePair<DEVDETAIL, string> kvp = FsdDict.First(kvpair => (kvpair.Value.StartsWith(Ag.AppSetting.USBRootFolder) || kvpair.Value.StartsWith("CDROM Drive")));

                        // update FSD mount storage notification queue
                        FsdDict[kvp.Key] = legacyName + ":";

                        // update storage device
                        NotificationBase notification = _Loader.List[legacyName];
                        // DeviceName takes the folder name from the dictionary key, while the
                        // value now holds the legacy name.
                        notification.DeviceName = kvp.Key.szName;
                        notification.Attached = true;
                        _Loader.FireEvent(notification.DeviceLegacyName);
                    }
                    catch { }
                }
            }

            // This check does not depend on the legacy pass above, which removes nothing from the
            // list. For example, {"DSK4:", a folder under the USB root} sets entry "DSK4" to that
            // folder.
            if (DevDetailList.Count == 2)
            {
                try
                {
                    DEVDETAIL dev_block = DevDetailList.Find(dev => (dev.szName.StartsWith("DSK", StringComparison.Ordinal) && dev.fAttached));
                    DEVDETAIL dev_fsd = DevDetailList.Find(dev => ((dev.szName.StartsWith(Ag.AppSetting.USBRootFolder) || dev.szName.StartsWith("CDROM")) && dev.fAttached));

                    NotificationBase notification = _Loader.List[dev_block.szName.TrimEnd(':')];
                    notification.DeviceName = dev_fsd.szName;
                    notification.Attached = true;
                    _Loader.FireEvent(notification.DeviceLegacyName);
                }
                catch { }
            }
            else if (DevDetailList.Count == 1)
            {
                // ToList iterates a copy, because the loop writes to FsdDict. Writing through the
                // live value collection would break the enumeration.
                foreach (string path in FsdDict.Values.ToList())
                {
                    if (path.StartsWith(Ag.AppSetting.USBRootFolder) || path.StartsWith("CDROM Drive"))
                    {
                        try
                        {
                            // Single requires exactly one unpaired mount. With two or more it
                            // throws, the empty catch moves on, and nothing is paired in this run.
                            KeyValuePair<DEVDETAIL, string> kvp = FsdDict.Single(kvpair => (kvpair.Value.StartsWith(Ag.AppSetting.USBRootFolder) || kvpair.Value.StartsWith("CDROM Drive")));

                            FsdDict[kvp.Key] = DevDetailList.First().szName;

                            NotificationBase notification = _Loader.List[DevDetailList.First().szName.TrimEnd(':')];
                            notification.DeviceName = FsdDict.Single(kvpair => kvpair.Value == DevDetailList.First().szName).Key.szName;
                            notification.Attached = true;
                            _Loader.FireEvent(notification.DeviceLegacyName);

                            break;
                        }
                        catch { }
                    }
                }
            }

            // Cleared at the end of each run, so details never carry over into the next
            // validation.
            DevDetailList.Clear();
        }

        static void ValidateDetached(object state)
        {
            if (DevDetailList.Count > 0)
            {
                // Attach details that are still pending when the detach timer fires get a fresh 3
                // s validation.
                tmrAttached.Change(3000, Timeout.Infinite);
            }
        }
    }

    /// <summary>
    /// Restarts each named device by finding it through the device manager, deactivating it,
    /// pausing 100 ms and activating it again from its device key.
    /// </summary>
    public class USBHostDeviceReload
    {
        [DllImport("coredll.dll", SetLastError = true)]
        static extern UInt32 GetLastError();

        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr ActivateDevice(string lpszDevKey, UInt32 dwClientInfo);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool DeactivateDevice(IntPtr hDevice);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr FindFirstDevice(DeviceSearchType searchType, IntPtr pvSearchParam, ref DEVMGR_DEVICE_INFORMATION pdi);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool FindNextDevice(IntPtr h, ref DEVMGR_DEVICE_INFORMATION pdi);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool FindClose(IntPtr hFindHandle);

        /// <summary>
        /// The value FindFirstDevice returns when no device matches.
        /// </summary>
        static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);


        public static void ReloadDevices(string[] USBHostReset)
        {
            DEVMGR_DEVICE_INFORMATION di = new DEVMGR_DEVICE_INFORMATION();
            // dwSize must hold the structure size before the search calls fill it. The same
            // structure is reused for every name in the loop.
            di.dwSize = (UInt32)Marshal.SizeOf(di);

            foreach (string DevName in USBHostReset)
            {
                // The legacy name is passed as a BSTR pointer, because the search parameter is an
                // untyped pointer.
                IntPtr DevStr = Marshal.StringToBSTR(DevName);
                IntPtr handle = FindFirstDevice(DeviceSearchType.DeviceSearchByLegacyName, DevStr, ref di);
                if (handle == INVALID_HANDLE_VALUE)
                {

                }
                else
                {
                    System.Diagnostics.Debug.WriteLine("Deactivating: " + di.szLegacyName);

                    DeactivateDevice(di.hDevice);

                    Thread.Sleep(100);
                }

                // Reactivation depends on the structure holding a nonzero device handle, not on
                // whether this name's search succeeded.
                if (di.hDevice != IntPtr.Zero)
                {
                    System.Diagnostics.Debug.WriteLine("ReActivating: " + di.szLegacyName);

                    // ActivateDevice returns zero on failure, and the error code is then logged as
                    // eight hex digits.
                    IntPtr rtn = ActivateDevice(di.szDeviceKey, 0);
                    if (rtn != IntPtr.Zero)
                    {
                        System.Diagnostics.Debug.WriteLine("ReActivating: Succeeded!");
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine("ReActivating: Failed - 0x" + GetLastError().ToString("x8"));
                    }
                }
                
                // Runs for every name, including searches that returned the invalid handle.
                FindClose(handle);
            }
        }
    }
}
