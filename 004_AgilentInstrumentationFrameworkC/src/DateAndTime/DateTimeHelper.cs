/*
 * Reads and sets the device's local clock and time zone through the Windows CE coredll.dll calls,
 * and formats the current UTC time as a timestamp. Each public member copies between a managed
 * value (DateTime or TimeZoneInformation) and a native struct, then makes one native call. The set
 * paths turn a false return into an InvalidOperationException that carries the Win32 error code.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Agilent.Instrumentation.Framework.Core.DateAndTime
{
    /// <summary>
    /// The device clock and time zone, through the OS calls.
    /// </summary>
    public static class DateTimeHelper
    {
        #region Native

        /// <summary>
        /// Mirrors the Win32 TIME_ZONE_INFORMATION layout field for field, so the field order must
        /// not change. The names travel as fixed 32-character inline buffers, so a longer name is
        /// cut.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct TIME_ZONE_INFORMATION
        {
            public int Bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string StandardName;
            public SYSTEMTIME StandardDate;
            public int StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DaylightName;
            public SYSTEMTIME DaylightDate;
            public int DaylightBias;
        }

        /// <summary>
        /// SetLastError = true on each import lets Marshal.GetLastWin32Error report the code of the
        /// failed call in the exceptions below.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool SetLocalTime(ref SYSTEMTIME lpSystemTime);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern void GetLocalTime(ref SYSTEMTIME lpSystemTime);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int GetTimeZoneInformation(ref TIME_ZONE_INFORMATION lpTimeZoneInformation);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool SetTimeZoneInformation(ref TIME_ZONE_INFORMATION lpTimeZoneInformation);

        #endregion

        /// <summary>
        /// The device's local time; setting it sets the system clock.
        /// </summary>
        public static DateTime LocalTime
        {
            get
            {
                SYSTEMTIME st = new SYSTEMTIME();
                GetLocalTime(ref st);
                return new DateTime(st.Year, st.Month, st.Day, st.Hour, st.Minute, st.Second, st.MilliSecond);
            }
            set
            {
                // DayOfWeek numbers its days from Sunday = 0, the same way SYSTEMTIME numbers its
                // day-of-week field, so a plain cast carries the value over.
                SYSTEMTIME st = new SYSTEMTIME((UInt16)value.Year, (UInt16)value.Month, (UInt16)value.DayOfWeek, (UInt16)value.Day,
                    (UInt16)value.Hour, (UInt16)value.Minute, (UInt16)value.Second, (UInt16)value.Millisecond);
                if (!SetLocalTime(ref st))
                {
                    throw new InvalidOperationException("SetLocalTime failed: " + Marshal.GetLastWin32Error());
                }
            }
        }

        /// <summary>
        /// Fill tzi with the system's current time zone.
        /// </summary>
        public static void GetTimeZoneInformation(ref TimeZoneInformation tzi)
        {
            TIME_ZONE_INFORMATION native = new TIME_ZONE_INFORMATION();
            // The unqualified name resolves to the native import because native is a
            // TIME_ZONE_INFORMATION, not a TimeZoneInformation.
            GetTimeZoneInformation(ref native);

            // A null tzi is replaced by a new object, and the caller gets that object back through
            // ref.
            if (tzi == null)
            {
                tzi = new TimeZoneInformation();
            }
            tzi.Bias = native.Bias;
            tzi.StandardName = native.StandardName;
            tzi.StandardDate = native.StandardDate;
            tzi.StandardBias = native.StandardBias;
            tzi.DaylightName = native.DaylightName;
            tzi.DaylightDate = native.DaylightDate;
            tzi.DaylightBias = native.DaylightBias;
        }

        /// <summary>
        /// Make tzi the system's time zone.
        /// </summary>
        public static void SetTimeZoneInformation(TimeZoneInformation tzi)
        {
            TIME_ZONE_INFORMATION native = new TIME_ZONE_INFORMATION();
            // A null tzi throws NullReferenceException here, before any native call is made.
            native.Bias = tzi.Bias;
            native.StandardName = tzi.StandardName;
            native.StandardDate = tzi.StandardDate;
            native.StandardBias = tzi.StandardBias;
            native.DaylightName = tzi.DaylightName;
            native.DaylightDate = tzi.DaylightDate;
            native.DaylightBias = tzi.DaylightBias;

            if (!SetTimeZoneInformation(ref native))
            {
                throw new InvalidOperationException("SetTimeZoneInformation failed: " + Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// The instrument's current time as UTC, in ISO 8601 form (for example
        /// "2014-08-06T01:02:03Z"), as sent with each store request.
        /// </summary>
        public static string GetInstrumentTimestamp()
        {
            // The quoted 'T' and 'Z' are literals. InvariantCulture keeps the Gregorian calendar
            // and ':' as the time separator, whatever the device culture is.
            return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }
    }
}
