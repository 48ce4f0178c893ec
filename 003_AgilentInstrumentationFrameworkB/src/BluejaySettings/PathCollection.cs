/*
 * Builds the application's fixed file and folder paths on every read, from two bases. The
 * directory of the running assembly (CurrentAppPath) is used for the Settings files shipped with
 * the application and for the template folder. The storage root named by AppSetting.AppRootFolder
 * is used for writable files, logs and run data. No value is cached, so a change to AppRootFolder
 * shows in the next read. All paths use '/' as the separator; ImportCalibrationFile reads TempPath
 * and CalibrationFileFullPath from here.
 */
using System.IO;
using System.Reflection;

using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    /// <summary>
    /// Collection of file and folder paths used by the application.
    /// </summary>
    public static class PathCollection
    {
        #region public property

        /// <summary>
        /// Assembly.Location gives the full file path of the loaded assembly, and GetDirectoryName
        /// strips the file name to leave its folder.
        /// </summary>
        public static string CurrentAppPath
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        public static string FilesPath
        {
            get
            {
                // With AppRootFolder "Storage" this yields "/Storage/Files". Most storage paths
                // below follow the same '/' + root pattern.
                return "/" + AppSetting.AppRootFolder + "/Files";
            }
        }

        public static string ImagePath
        {
            get
            {
                // Unlike its neighbours, this path is fixed and does not include AppRootFolder.
                return "/Files/Images";
            }
        }

        public static string ProtocolFilesPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/Protocols";
            }
        }

        public static string SupportedProtocolListFilePath
        {
            get
            {
                // Built from ProtocolFilesPath, so the two move together: for root "Storage" it is
                // "/Storage/Files/Protocols/SupportedProtocolsList.xml".
                return ProtocolFilesPath + "/SupportedProtocolsList.xml";
            }
        }

        public static string TempPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/Temp";
            }
        }

        public static string ProtocolUnzipPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/ProtocolUnzip";
            }
        }

        public static string DefaultCalibrationFileFullPath
        {
            get
            {
                // The calibration copy shipped in the install folder, i.e. the assembly's
                // directory followed by "/Settings/DefaultCalibration.xml".
                return string.Format("{0}/Settings/DefaultCalibration.xml", CurrentAppPath);
            }
        }

        public static string CalibrationFileFullPath
        {
            get
            {
                // The stored calibration copy that ImportCalibrationFile overwrites. It sits in
                // the same folder that StorageSettingFolderPath names.
                return "/" + AppSetting.AppRootFolder + "/Files/Settings/Calibration.xml";
            }
        }

        public static string SystemInfoFileFullPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/System_Info.txt";
            }
        }

        public static string DiagnosticInfoFileFullPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Diag_Info.txt";
            }
        }

        public static string SoftwareUpdatePath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/SoftwareUpdate";
            }
        }

        public static string AppManifestFileFullPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/SoftwareUpdate/AppManifest.xml";
            }
        }

        public static string CanUtilityFileFullPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/CanUtility.xml";
            }
        }

        public static string CanConfigurationFileFullPath
        {
            get
            {
                return string.Format("{0}/Settings/Configuration.xml", CurrentAppPath);
            }
        }

        public static string CanLiquidClassFileFullPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/LiquidClass.xml";
            }
        }

        public static string ControlSettingsFileFullPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/ControlSettings.xml";
            }
        }

        public static string PreviousLabwareInfoFullPath
        {
            get
            {
                // Ends with '/', as do AppPathSettingsFolderPath and RunDataFullPath, so callers
                // can append a file name directly.
                return "/" + AppSetting.AppRootFolder + "/Files/Labware/";
            }
        }

        public static string AppPathSettingsFolderPath
        {
            get
            {
                return string.Format("{0}/Settings/", CurrentAppPath);
            }
        }

        public static string RunDataFullPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/RunData/";
            }
        }

        public static string RuntimeInfoLogPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/RuntimeInfoLog";
            }
        }

        public static string PCRRuntimeInfoLogPath
        {
            get
            {
                // The PCR, HSM and Chiller log folders are subfolders of RuntimeInfoLogPath but
                // are written as separate literals rather than built from it. A change to that
                // folder name must therefore be repeated in each of them.
                return "/" + AppSetting.AppRootFolder + "/RuntimeInfoLog/PCR";
            }
        }

        public static string HSMRuntimeInfoLogPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/RuntimeInfoLog/HSM";
            }
        }

        public static string ChillerRuntimeInfoLogPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/RuntimeInfoLog/Chiller";
            }
        }

        public static string DiagnosticPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/Diagnostic";
            }
        }

        public static string BackUpDebugLogPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/DebugLog_backup";
            }
        }

        public static string SelfTestLogPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/SelfTestLog";
            }
        }

        public static string IHCResultsPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/Diagnostic/IHCResults";
            }
        }

        public static string DiagResultsPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/Diagnostic/DiagnosticResults";
            }
        }

        public static string AutoTeachSettingsXmlFullPath
        {
            get
            {
                // This path and the other string.Format paths built on AppRootFolder start
                // directly with the root name, without the leading '/'. For root "Storage" this
                // gives "Storage/Files/AutoTeachSettings.xml".
                return string.Format("{0}/Files/AutoTeachSettings.xml", AppSetting.AppRootFolder);
            }
        }

        public static string DefaultAutoTeachSettingsXmlFullPath
        {
            get
            {
                // The install-folder counterpart of AutoTeachSettingsXmlFullPath, in the same
                // pairing as UserPreferenceAppPath and UserPreferenceStoragePath below.
                return string.Format("{0}/Settings/AutoTeachSettings.xml", CurrentAppPath);
            }
        }

        public static string AutoTeachReportPath
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/Files/AutoTeachReport";
            }
        }

        public static string AutoTeachInfoXmlFullPath
        {
            get
            {
                return string.Format("{0}/Settings/AutoTeachingInfo.xml", CurrentAppPath);
            }
        }

        public static string FirmwareUpgradeStage
        {
            get
            {
                return "/" + AppSetting.AppRootFolder + "/FirmwareUpgradeStage.txt";
            }
        }

        public static string UnplannedRebootFilePath
        {
            get
            {
                return string.Format("{0}/UnplannedReboot.txt", AppSetting.AppRootFolder);
            }
        }

        public static string UserPreferenceAppPath
        {
            get
            {
                return string.Format("{0}/Settings/UserPreference.xml", CurrentAppPath);
            }
        }

        public static string UserPreferenceStoragePath
        {
            get
            {
                return string.Format("{0}/Files/UserPreference.xml", AppSetting.AppRootFolder);
            }
        }

        public static string StorageSettingFolderPath
        {
            get
            {
                // Names the folder that holds CalibrationFileFullPath, but in the form without the
                // leading '/'.
                return string.Format("{0}/Files/Settings", AppSetting.AppRootFolder);
            }
        }

        public static string TemplateFolderPath
        {
            get
            {
                return string.Format("{0}/Template", CurrentAppPath);
            }
        }

        public static string MemoryLogPath
        {
            get
            {
                return string.Format("{0}/MemoryLog", AppSetting.AppRootFolder);
            }
        }

        public static string EMCResultLogPath
        {
            get
            {
                return string.Format("{0}/EMCResultLog", AppSetting.AppRootFolder);
            }
        }

        public static string ExportDiagTempPath
        {
            get
            {
                return string.Format("{0}/DiagTemp", AppSetting.AppRootFolder);
            }
        }

        public static string HotTopLidSettingsPath
        {
            get
            {
                return string.Format("{0}/Settings/HotTopLidSettings.xml", CurrentAppPath);
            }
        }

        public static string FeatureSettingsPath
        {
            get
            {
                return string.Format("{0}/Settings/FeatureSettings.xml", CurrentAppPath);
            }
        }

        #endregion
    }
}
