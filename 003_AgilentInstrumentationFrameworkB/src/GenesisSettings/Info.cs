using System;
using System.Reflection;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Bluejay.GenesisSettings
{
    /// <summary>
    /// Holds the static information for Genesis Manager
    /// </summary>
    internal class Info
    {
        #region Fields
        /// <summary>
        /// Pc software version display in Report
        /// </summary>
        public const String PC_SW_VERSION = "1.0.1401.2803 onwards"; 

        /// <summary>
        /// This is static readonly rather than const because the value comes from AppSetting when
        /// the type is initialised. It is read once and not refreshed afterwards.
        /// </summary>
        public static readonly String USBDISK_STRING = AppSetting.USBRootFolder;

        /// <summary>
        /// Version tag of the .csv and .cpt calibration files
        /// </summary>
        public const String PC_SW_SQ_VERSION = "1.0.1405.3022";
        public const String NK_BIN = "NK.bin";
        public const String FPGA_FILE = "genesis_top.bin";
        
        /// <summary>
        /// Max no. of folers supported in USB
        /// </summary>
        public const int MAXUSBDISK = 128;
        #endregion

        #region Properties
        public static String SoftwareVersion
        {
            get
            {
                // String.Empty is returned when reading the version fails.
                String softwareVersion = String.Empty;
                try
                {
                    // Retrieve the version information from the current windows forms
                    // assembly's (that the currently executing method is in) manifest
                    Version version = Assembly.GetExecutingAssembly().GetName().Version;
                    // Manually format the build & revision as versions are required to
                    // have leading zeros visible, and Version.ToString() truncates these
                    // when displaying the build and revision parts
                    softwareVersion = String.Format("{0}.{1}.{2:D4}.{3:D4}",
                        version.Major, version.Minor, version.Build, version.Revision);
                }
                catch (Exception exception)
                {
                    // The failure is passed to HandleException.Process and not rethrown, so
                    // callers get an empty string instead of an exception.
                    HandleException.Process("GenesisSettings.SoftwareVersion", exception);
                }

                return softwareVersion;
            }
        }
        #endregion
    }
}
