using System;
using System.Runtime.InteropServices;

namespace Agilent.Instrumentation.Framework.Core.Utility
{
    public static class InstrumentInfo
    {
        [DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", SetLastError = true)]
        public static extern int GetAdaptersInfo(byte[] info, ref uint size);

        /// <summary>
        /// Get the adapter info using P/Invokes and return the Mac address of the 
        /// instrument.
        /// </summary>
        /// <returns>String mac address.</returns>
        public static String GetInstrumentMacAddress()
        {
            System.UInt32 OutBufLen = 0;

            // first call to this method is to get correct out buffer size
            // at this time we expect an error which will fill in the OutBufLen corrctly and the return value != 0
            GetAdaptersInfo(null, ref OutBufLen);

            // Sized from the first call, which reports the required length through OutBufLen.
            byte[] adapter_Info = new byte[OutBufLen];

            // executing the actual P/Invoke
            int retVal = GetAdaptersInfo(adapter_Info, ref OutBufLen);
            // Only the first adapter record is read.
            if (retVal == 0)
            {
                // the address length is stored at offset 400, the address bytes follow at offset 404.
                string mac = string.Empty;
                int start = BitConverter.ToInt32(adapter_Info, 400);
                // BitConverter.ToString joins bytes as hyphen-separated hex pairs, so a six-byte
                // address gives 17 characters such as 00-1A-2B-3C-4D-5E.
                mac = BitConverter.ToString(adapter_Info, 404, start);
                return mac;
            }
            // Any non-zero result from the second call yields an empty string.
            return String.Empty;
        }
    }
}
