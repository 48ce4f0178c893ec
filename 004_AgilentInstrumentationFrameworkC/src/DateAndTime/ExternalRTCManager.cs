/*
 * Wraps native calls to an external real-time clock in static methods that read and write its date
 * and time. GetTSHardwareVersion needs to run first: it fills the shared hardware version field,
 * and the set and get methods treat any version below the minimum as having no external RTC. That
 * includes the zero default and a failed read, and they report it through an out flag without
 * calling the clock. A nonzero native status is logged with its name from the error table, and a
 * failed set or get also logs the clock temperature and a dump of its registers. Exceptions go to
 * HandleException.Process and become a false result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;

namespace Agilent.Instrumentation.Framework.Core.DateAndTime
{
    /// <summary>
    /// Holds eight 16-bit fields in declaration order, and a C# struct keeps that order when it is
    /// marshalled to the native set and get calls, so reordering fields changes what the native
    /// side receives.
    /// </summary>
    public struct SYSTEMTIME
    {
        public UInt16 Year;
        public UInt16 Month;
        public UInt16 DayOfWeek;
        public UInt16 Day;
        public UInt16 Hour;
        public UInt16 Minute;
        public UInt16 Second;
        public UInt16 MilliSecond;

        /// <summary>
        /// Stores each argument as given with no range checks; the setter passes zero for day of
        /// week and milliseconds.
        /// </summary>
        public SYSTEMTIME(UInt16 year, UInt16 month, UInt16 dayOfWeek, UInt16 day,
                UInt16 hour, UInt16 minute, UInt16 second, UInt16 milliSecond)
        {
            Year = year;
            Month = month;
            DayOfWeek = dayOfWeek;
            Day = day;
            Hour = hour;
            Minute = minute;
            Second = second;
            MilliSecond = milliSecond;
        }
    }

    public class ExternalRTCManager
    {
        #region External RTC Constants        

        /// <summary>
        /// Count of 32-bit registers read in one call by LogExternalRTCRegisterValues, which sizes
        /// its buffer and its print loop from this value.
        /// </summary>
        private const UInt16 EXTERNAL_RTC_REGISTER_SIZE = 29;
        /// <summary>
        /// Revision C hardware is the oldest compatible revision for the External RTC
        /// </summary>
        private const UInt16 MINIMUM_HARDWARE_VERSION = 0x0002;
        /// <summary>
        /// Any status other than this is treated as an error code and looked up in
        /// s_errorDictionary.
        /// </summary>
        private const UInt16 PASS = 0;        

        #endregion        

        #region External RTC Members

        /// <summary>
        /// Stays 0 until GetTSHardwareVersion succeeds and is set back to 0 on any failure, so an
        /// unread version disables RTC access.
        /// </summary>
        private static UInt32 s_hardwareVersion = 0;
        /// <summary>
        /// Set true only on a successful read and never set back to false in this class.
        /// </summary>
        private static Boolean s_isHardwareVersionValid = false;
        // Special as Jan 1, 2006
        private static DateTime s_defaultExternalRTCDateTime = new DateTime(2006, 1, 1, 0, 0, 0);
        /// <summary>
        /// Inclusive bounds for ValidateSetExternalRTCInput; the lower bound is noon on the default
        /// date, so the default date itself fails validation.
        /// </summary>
        private static DateTime s_setExternalRTCMin = new DateTime(2006, 1, 1, 12, 0, 0);
        private static DateTime s_setExternalRTCMax = new DateTime(2141, 12, 31, 23, 59, 59);
        /// <summary>
        /// Used only by LogError; a code missing from this table is logged with a fixed "not found"
        /// text instead of a name.
        /// </summary>
        private static Dictionary<UInt32, String> s_errorDictionary = new Dictionary<UInt32, String>()
        {
            {0x501, "RTC_INIT_ERR"},
	        {0x502, "RTC_DEINIT_ERR"},
	        {0x503, "RTC_I2C_HANDLER_ERR"},
	        {0x504, "RTC_I2C_SETUP_ERR"},
	        {0x505, "RTC_MUTEX_ERR"},
	        {0x506, "RTC_WAIT_MUTEX_ERR"},
	        {0x507, "RTC_SET_I2C_REG_ADD_ERR"},
	        {0x508, "RTC_READ_I2C_ERR"},
	        {0x509, "RTC_WRITE_I2C_ERR"},
	        {0x50A, "RTC_ACCESS_HWREV_REG_ERR"},
	        {0x50B, "RTC_TEMP_READY_TIMEOUT"},
	        {0x50C, "RTC_INVALID_SET_DATE"},
	        {0x50D, "RTC_GPIO_HANDLER_ERR"},
	        {0x50E, "RTC_GPIO_SETUP_ERR"},
	        {0x50F, "RTC_GPIO_GET_INPUT_ERR"},
	        {0x53F, "RTC_UNKNOWN_ERR"}
        };

        #region External RTC External Function Calls

        /// <summary>
        /// Each native call returns a status code, PASS on success, and the getters write their
        /// results through the ref argument.
        /// </summary>
        [DllImport("LobsterLib.dll")]
        private static extern UInt32 SetExternalRTC(SYSTEMTIME pTime);

        [DllImport("LobsterLib.dll")]
        private static extern UInt32 GetExternalRTC(ref SYSTEMTIME pTime);

        [DllImport("LobsterLib.dll")]
        private static extern UInt32 GetHardwareRev(ref UInt32 pHWRev);

        /// <summary>
        /// Called with a reference to the first element of a register array whose values are then
        /// read after the call.
        /// </summary>
        [DllImport("LobsterLib.dll")]
        private static extern UInt32 GetExternalRTCAllReg(ref UInt32 pRTCAllReg);

        [DllImport("LobsterLib.dll")]
        private static extern UInt32 GetExternalRTCTemp(ref float pTemp);

        [DllImport("LobsterLib.dll")]
        private static extern UInt32 ResetExternalRTC();

        //These two functions are for simulation only
        [DllImport("LobsterLib.dll")]
        public static extern UInt32 GetSimulationError();

        [DllImport("LobsterLib.dll")]
        public static extern void SetSimulationError(UInt32 errorCode);

        #endregion

        #endregion

        #region External RTC Properties
        
        public static UInt32 TSHardwareVersion
        {
            get { return s_hardwareVersion; }
        } // TSHardwareVersion

        public static bool IsTSHardwareVersionValid
        {
            get { return s_isHardwareVersionValid; }
        } // IsTSHardwareVersionValid

        public static DateTime DefaultExternalRTCDateTime
        {
            get { return s_defaultExternalRTCDateTime; }
        } // DefaultExternalRTCDateTime

        #endregion        

        #region External RTC Class Methods

        /// <summary>
        /// Returns true both when the clock was written and when the hardware lacks an external
        /// RTC, so callers must check isExternalRTCSupported to tell these apart. The date is not
        /// range-checked here; ValidateSetExternalRTCInput is a separate call.
        /// </summary>
        public static bool SetExternalRTCDateTime(DateTime dateTime, out Boolean isExternalRTCSupported)
        {
            //No external RTC support for revisions prior to Revision C (i.e. hardware version 0x0002)
            if (s_hardwareVersion < MINIMUM_HARDWARE_VERSION)
            {
                isExternalRTCSupported = false;
                return true;
            }

            isExternalRTCSupported = true;

            try
            {
                UInt32 statusCode = SetExternalRTC(new SYSTEMTIME((UInt16)dateTime.Year,
                                                (UInt16)dateTime.Month, 0, (UInt16)dateTime.Day,
                                                (UInt16)dateTime.Hour, (UInt16)dateTime.Minute,
                                                (UInt16)dateTime.Second, 0));

                if (statusCode == PASS)
                {
                    return true;
                }

                // Logs the error, then the temperature, then the register dump; each helper logs
                // its own failure and catches its own exceptions, so one failing diagnostic does
                // not stop the next.
                LogError(statusCode, "SetExternalRTC");
                LogExternalRTCTemperature();
                LogExternalRTCRegisterValues();
                return false;

            }
            catch (Exception ex)
            {
                HandleException.Process("ExternalRTCManager.SetExternalRTCDateTime", ex);
                return false;
            }
        } // SetExternalRTCDateTime

        /// <summary>
        /// Unlike the setter, returns false when unsupported; dateTime is assigned only on success
        /// and keeps the caller's value on every false result.
        /// </summary>
        public static bool GetExternalRTCDateTime(ref DateTime dateTime, out Boolean isExternalRTCSupported)
        {
            //No external RTC support for revisions prior to Revision C (i.e. hardware version 0x0002)
            if (s_hardwareVersion < MINIMUM_HARDWARE_VERSION)
            {
                isExternalRTCSupported = false;
                return false;
            }

            isExternalRTCSupported = true;

            try
            {
                SYSTEMTIME systemTime = new SYSTEMTIME();
                UInt32 statusCode = GetExternalRTC(ref systemTime);

                if (statusCode == PASS)
                {
                    // Milliseconds and day of week from the clock are dropped; fields outside
                    // DateTime's valid ranges make this constructor throw, which the catch below
                    // turns into false.
                    dateTime = new DateTime(systemTime.Year,
                                            systemTime.Month,
                                            systemTime.Day,
                                            systemTime.Hour,
                                            systemTime.Minute,
                                            systemTime.Second);
                    return true;
                }

                LogError(statusCode, "GetExternalRTC");
                LogExternalRTCTemperature();
                LogExternalRTCRegisterValues();
                return false;
            }
            catch (Exception ex)
            {
                HandleException.Process("ExternalRTCManager.GetExternalRTCDateTime", ex);
                return false;
            }
        } // GetExternalRTCDateTime

        public static void GetTSHardwareVersion()
        {
            try
            {
                // The static field itself is passed by ref, so the native call writes straight
                // into s_hardwareVersion.
                UInt32 statusCode = GetHardwareRev(ref s_hardwareVersion);

                if (statusCode == PASS)
                {
                    s_isHardwareVersionValid = true;
                }
                else
                {
                    LogError(statusCode, "GetHardwareRev");
                    // Clearing the version overrides whatever the failed call may have written, so
                    // later set and get calls report no RTC support.
                    s_hardwareVersion = 0;
                }

            }
            catch (Exception ex)
            {
                HandleException.Process("ExternalRTCManager.GetTSHardwareVersion", ex);
                s_hardwareVersion = 0;
            }
        } // GetTSHardwareVersion        

        public static Boolean ValidateSetExternalRTCInput(DateTime dateTime)
        {
            // Example: 2006-01-01 12:00:00 and 2141-12-31 23:59:59 both pass, while 2006-01-01
            // 11:59:59 fails.
            return (dateTime.CompareTo(s_setExternalRTCMin) >= 0 &&
                dateTime.CompareTo(s_setExternalRTCMax) <= 0);
        } // ValidateSetExternalRTCInput

        #endregion

        #region Class Helper Methods
        
        private static void LogExternalRTCRegisterValues()
        {
            try
            {
                UInt32[] rtcRegValues = new UInt32[EXTERNAL_RTC_REGISTER_SIZE];
                UInt32 statusCode = GetExternalRTCAllReg(ref rtcRegValues[0]);
                if (statusCode == PASS)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("External RTC register values:");
                    for (int i = 0; i < EXTERNAL_RTC_REGISTER_SIZE; ++i)
                    {
                        // Format X2 pads to at least two hex digits, so a value of 10 prints as
                        // 0x0A and 300 as 0x12C.
                        sb.AppendLine(string.Format("          Register[{0}] = 0x{1}", i, rtcRegValues[i].ToString("X2")));
                    }

                    // The register dump is written as a single log entry with empty code and
                    // source fields.
                    ErrorLogger.Instance.AddError(string.Empty, string.Empty, sb.ToString(), LogType.AppErr, true);
                }
                else
                {
                    LogError(statusCode, "GetExternalRTCAllReg");
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("ExternalRTCManager.LogExternalRTCRegisterValues", ex);
            }
        } // LogExternalRTCRegisterValues

        private static void LogExternalRTCTemperature()
        {
            try
            {
                float temperature = 0.0f;
                UInt32 statusCode = GetExternalRTCTemp(ref temperature);
                if (statusCode == PASS)
                {
                    // Logged with the same AppErr type as the errors so it sits next to them as
                    // part of the failure diagnostics.
                    ErrorLogger.Instance.AddError(string.Empty, string.Empty, string.Format("External RTC temperature = {0}", temperature), LogType.AppErr, true);
                }
                else
                {
                    LogError(statusCode, "GetExternalRTCTemp");
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("ExternalRTCManager.LogExternalRTCTemperature", ex);
            }
        } // LogExternalRTCTemperature

        private static void LogError(UInt32 statusCode, String externMethod)
        {
            String tempString;
            // Example: status 0x508 from GetExternalRTC logs code "0x508", source
            // "TouchscreenExternalRTC - GetExternalRTC" and message "RTC_READ_I2C_ERR"; status 5
            // logs code "0x005" because X3 pads to three digits.
            ErrorLogger.Instance.AddError(String.Format("0x{0}", statusCode.ToString("X3")),
                    String.Format("TouchscreenExternalRTC - {0}", externMethod),
                    s_errorDictionary.TryGetValue(statusCode, out tempString) ? tempString : "Error not found in dictionary",
                    LogType.AppErr, true);
        } // LogError

        #endregion
    }
} // namespace Agilent.Instrumentation.Framework.Core.DateAndTime
