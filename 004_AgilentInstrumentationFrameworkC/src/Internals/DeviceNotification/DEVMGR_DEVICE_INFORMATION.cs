using System;
using System.Runtime.InteropServices;

namespace Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification
{
    /// <summary>
    /// Device manager record filled by FindFirstDevice/FindNextDevice; dwSize must be set to the
    /// size of the structure before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEVMGR_DEVICE_INFORMATION
    {
        public UInt32 dwSize;
        public IntPtr hDevice;
        public IntPtr hParentDevice;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public string szLegacyName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDeviceKey;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szBusName;
    }
}
