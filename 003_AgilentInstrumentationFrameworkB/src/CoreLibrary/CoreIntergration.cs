/*
 * Holds the single shared core object that loads the instrument's settings at startup and exposes
 * the state the rest of the application reads. Initialize registers event broker publications and
 * subscriptions. It then loads control settings, calibration, user preference, CAN configuration
 * and the condition invoke table, in that order. When a stored file fails to load, it copies a
 * default from the application's Settings folder and retries. It stops with false and a message at
 * the first step it cannot recover. Lazily created properties and setters that dispose the
 * previous protocol object share fields with the helpers that write the unplanned reboot marker
 * and check or reload calibration.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Diagnostics;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager;
using Agilent.Exquisitor.Compact.ProtocolServices;
using Ionic.Zip;

using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Comm.Connection;
using Agilent.Instrumentation.Framework.Bluejay.AutoTeaching;
using Agilent.Common.Compact.IO;

using FileInfo = Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo;
using System.Runtime.CompilerServices;
using File = System.IO.File;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    internal partial class CoreIntergration
    {
        /// <summary>
        /// Passed as the code argument to ErrorLogger.AddError and EventLogger.AddEvent throughout
        /// Initialize, for failures as well as for recorded events.
        /// </summary>
        private const string STATUS_OK = "1";
        private const string RUNTIME_INFO_TXT = "RuntimeInfo.txt";
        private const string CHILLER_RUN_TIME_INFO_THREAD = "ChillerRunTimeInfoThread";
        private const string PCR_RUN_TIME_INFO_THREAD = "PCRRunTimeInfoThread";
        private const string HSM_RUN_TIME_INFO_THREAD = "HSMRunTimeInfoThread";
        private const string THREAD_ABORT_EXCEPTION = "ThreadAbortException";
        private const string OTHERS_FOLDER_NAME = "/Others";
        private const string PCR_FOLDER_NAME = "/ThermalCycler";
        private const string HSM_FOLDER_NAME = "/HSM";
        private const string CHILLER_FOLDER_NAME = "/Chiller";
        private const string POWERMISC_FOLDER_NAME = "/PowerMisc";
        private const string LOG_FILE_NAME = "AppDebugLogger.txt";
        private const string CAN_LOG_FOLDER_NAME = "/CANLog";
        private const string GANTRY_FOLDER_NAME = "/Gantry";
        private const string SYSTEM_CAN_LOG_FOLDER_NAME = "/SystemCANLog";
        private const int CHILLER_TOLERANCE = 2;
        private const string HARDWARE_INITIALIZATION_FAILED = "Hardware initialization failed";
        private const string OVERFOLOW_UV_ELAPSED_TIME = "UV elapsed time overflow happend at Power_Misc module";
        /// <summary>
        /// 6000 milliseconds, that is six seconds.
        /// </summary>
        private const int REBOOT_TIMEOUT_MSEC = 6000;
        private const int INTEGRATED_PLATE_LAYOUT_VERSION = 15;
        private const string INVALID_VALUE = "INVALID VALUE";
        private const string EEPROM_VALUE_RETRIEVAL_FAILURE = "EEPROM VALUE RETRIEVAL FAILURE";
        private const string DIAGNOSTIC = "Diagnostic";
        private const string DIAGNOSTIC_RESULTS = "DiagnosticResults";

        public const string DIAGNOSTIC_REPORT = "Diagnostic Report";

        private const string RES_EXTENSION = "*.res";
        private const int MAX_SELF_DIAG_REPORTS = 10;
        /// <summary>
        /// 5 * 60 * 1000 = 300000 milliseconds, that is five minutes.
        /// </summary>
        private const int ZIP_FILE_TIME_OUT_DURATION = 5 * 60 * 1000;

        /// <summary>
        /// Backing field for Instance; stays null until Instance is first read.
        /// </summary>
        private static CoreIntergration m_Instance = null;
        public EventHandler OnUserChanged;
        [EventPublication("ChillerTemperatureChanged", Agilent.Instrumentation.Framework.EventBroker.HandlerRestriction.Any)]
        public event EventHandler OnChillerTemperatureChanged;
        public event EventHandler<CANDataReceivedEventArgs> OnModuleExceptionReceived;

        private bool m_IsSoftwareUpdate;
        private bool m_HookKey;
        private Agilent.Instrumentation.Framework.Bluejay.Model.RunDataModel m_runDataModel;
        private int m_runNumber;
        private ControlSettings m_controlSettings;
        private bool m_isRunningGetChillerTempThread;
        private Thread m_getCurrentChillerTempThread;
        private bool m_isRunningPcrRunTimeInfoThread;
        private Thread m_pcrRunTimeInfoThread;
        private bool m_isRunningHsmRunTimeInfoThread;
        private Thread m_hsmRunTimeInfoThread;
        private bool m_isRunningChillerRunTimeInfoThread;
        private Thread m_chillerRunTimeInfoThread;
        private BlueJayModulesController m_controller;
        private AutoTeachSettings m_autoTeachSettings;
        private ProtocolHandler m_protocolHandler;
        private ProtocolFileManager m_protocolFileManager;
        private ProtocolCategory m_currentProtocolRunCategory;
        private Calibration m_instrumentCalibration;
        private Configuration m_currentProtocolConfiguration;
        private LiquidClassManager m_currentProtocolLiquidClassManager;
        private FileInfo m_currentProtocolFileInfo;
        private string m_selectedProtocol;
        private string m_selectedProtocolFolderPath;
        public EventHandler InstrumentDoorStatusChanged;
        public EventHandler WasteBinDoorStatusChanged;
        public EventHandler SetHardwareInitFlag;
        private Agilent.Exquisitor.Compact.BlueJay.UserPreference m_userPreference;
        private ConditionInvokeLookUpTable m_conditionInvokeLookUpTable;
        private bool m_isIntergratedPlate;

        /// <summary>
        /// Creates the object on first access and returns the same one afterwards. Creating it only
        /// builds the fields and opens the CANBus connection lookup; Initialize must still be
        /// called to load settings.
        /// </summary>
        public static CoreIntergration Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new CoreIntergration();
                return m_Instance;
            }
        }
        /// <summary>
        /// The setter raises OnUserChanged only when the name really changes, passing a LoginInfo
        /// built from the new name. Setting the same name twice raises the event once.
        /// </summary>
        public string User
        {
            get
            {
                return m_User;
            }
            set
            {
                if (m_User != value)
                {
                    m_User = value;
                    OnUserChanged(this, new LoginInfo(m_User));
                }
            }
        }
        private string m_User = string.Empty;
        private bool m_LANConnected = false;
        /// <summary>
        /// Starts at 20 until a new value is assigned through CurrentChillerTemperature.
        /// </summary>
        private float m_chillerTemperature = 20f;
        /// <summary>
        /// Created unsignaled (false), so the first wait on it blocks until something calls Set.
        /// </summary>
        private AutoResetEvent m_autoResetEvent = new AutoResetEvent(false);
 
        /// <summary>
        /// Created on first read. LoadCalibrationFromLocal checks the m_controller field directly,
        /// so it returns false if this getter was never read and the field was never set elsewhere.
        /// </summary>
        public BlueJayModulesController ModuleController
        {
            get
            {
                if (m_controller == null)
                    m_controller = new BlueJayModulesController();
                return m_controller;
            }
        }

        /// <summary>
        /// The first AutoTeachSettings instance only serves to call Deserializer. Its result
        /// replaces it and is cached, so the file is read once per process unless the field is
        /// reset.
        /// </summary>
        public AutoTeachSettings AutoTeachSettings
        {
            get
            {
                if (m_autoTeachSettings == null)
                {
                    m_autoTeachSettings = new AutoTeachSettings();
                    m_autoTeachSettings = m_autoTeachSettings.Deserializer();
                }
                return m_autoTeachSettings;
            }
        }

        public ProtocolHandler ProtocolHandler
        {
            get
            {
                if (m_protocolHandler == null)
                    m_protocolHandler = new ProtocolHandler();
                return m_protocolHandler;
            }
        }
        public ProtocolFileManager ProtocolFileManager
        {
            get
            {
                return m_protocolFileManager;
            }
            set
            {
                m_protocolFileManager = value;
            }
        }
        /// <summary>
        /// The comparison before the assignment has the same effect as a plain assignment. Setting
        /// this property raises no event, including OnChillerTemperatureChanged.
        /// </summary>
        public float CurrentChillerTemperature
        {
            get
            {
                return m_chillerTemperature;
            }
            set
            {
                if (m_chillerTemperature != value)
                    m_chillerTemperature = value;
            }
        }
        public bool IsLANConnected
        {
            get
            {
                return m_LANConnected;
            }
            set
            {
                m_LANConnected = value;
            }
        }
        public AutoResetEvent AutoResetEvent
        {
            get
            {
                return m_autoResetEvent;
            }
            set
            {
                if (m_autoResetEvent != value)
                    m_autoResetEvent = value;
            }
        }
        public ControlSettings ControlSettings
        {
            get
            {
                return m_controlSettings;
            }
        }
        public Agilent.Instrumentation.Framework.Bluejay.Model.RunDataModel RunDataModel
        {
            get
            {
                return m_runDataModel;
            }
        }
        public ProtocolCategory CurrentProtocolRunCategory
        {
            get
            {
                return m_currentProtocolRunCategory;
            }
        }
        public Calibration InstrumentCalibration
        {
            get
            {
                return m_instrumentCalibration;
            }
        }
        /// <summary>
        /// When a configuration is already held, DisposeConfigurationObject runs before the new
        /// value is stored; this includes assigning null. Initialize writes the field directly and
        /// so does not go through this disposal step.
        /// </summary>
        public Configuration CurrentProtocolConfiguration
        {
            get
            {
                return m_currentProtocolConfiguration;
            }
            set
            {
                if (m_currentProtocolConfiguration != null)
                    DisposeConfigurationObject();
                m_currentProtocolConfiguration = value;
            }
        }
        /// <summary>
        /// Same pattern as CurrentProtocolConfiguration: DisposeLiquidClassObject runs on the held
        /// manager before it is replaced.
        /// </summary>
        public LiquidClassManager CurrentProtocolLiquidClassManager
        {
            get
            {
                return m_currentProtocolLiquidClassManager;
            }
            set
            {
                if (m_currentProtocolLiquidClassManager != null)
                    DisposeLiquidClassObject();
                m_currentProtocolLiquidClassManager = value;
            }
        }
        /// <summary>
        /// Same pattern again: DisposeFileInfoObject runs on the held file info before it is
        /// replaced.
        /// </summary>
        public FileInfo CurrentProtocolFileInfo
        {
            get
            {
                return m_currentProtocolFileInfo;
            }
            set
            {
                if (m_currentProtocolFileInfo != null)
                    DisposeFileInfoObject();
                m_currentProtocolFileInfo = value;
            }
        }
        /// <summary>
        /// Looked up from ConnectionLoader when the object is constructed, which is the first read
        /// of Instance.
        /// </summary>
        public ConnectionBase m_conn = ConnectionLoader.Connection["CANBus"];

        public bool IsSoftwareUpdate
        {
            get
            {
                return m_IsSoftwareUpdate;
            }
            set
            {
                m_IsSoftwareUpdate = value;
            }
        }
        public bool HookKey
        {
            get
            {
                return m_HookKey;
            }
            set
            {
                m_HookKey = value;
            }
        }
        public int RunNumber { get { return m_runNumber; } }

        private object m_lockObject = new object();
        private StatusLightColor m_statusLightColor = StatusLightColor.None;

        private bool m_isZipAbort = false;
        private AutoResetEvent m_autoWaitEvent_Zip = new AutoResetEvent(false);

        /// <summary>
        /// Wraps the static ErrorLibrary.Instance, so every reader sees the same library. The
        /// setter writes only when the reference differs.
        /// </summary>
        public ErrorLibrary ErrorLibrary
        {
            get
            {
                return ErrorLibrary.Instance;
            }
            set
            {
                if (ErrorLibrary.Instance != value)
                {
                    ErrorLibrary.Instance = value;
                }
            }
        }
        public string SelectedProtocolFolderPath
        {
            get
            {
                return m_selectedProtocolFolderPath;
            }
        }
        /// <summary>
        /// While the cached version is None, this calls GetDeviceVersion and logs any message it
        /// returns. It then returns whatever that call leaves in m_deviceVersion, so repeated reads
        /// keep querying until the value is no longer None.
        /// </summary>
        public DeviceVersion InstrumentDeviceVersion
        {
            get
            {
                if (m_deviceVersion == DeviceVersion.None)
                {
                    string out_strMsg = string.Empty;
                    GetDeviceVersion(out out_strMsg);
                    if (!string.IsNullOrEmpty(out_strMsg))
                    {
                        DebugLogger.Instance.AddDebug(string.Format("InstrumentDeviceVersion: {0}", out_strMsg));
                    }
                }
                return m_deviceVersion;
            }
        }
        public ConditionInvokeLookUpTable ConditionInvokeTable
        {
            get
            {
                return m_conditionInvokeLookUpTable;
            }
        }

        public bool IsIntergratedPlate
        {
            get
            {
                return m_isIntergratedPlate;
            }
        }

        /// <summary>
        /// Only the BR version maps to BR. Every other value, None included, maps to AGILENT.
        /// </summary>
        public SupportedDeviceType InstrumentDeviceType
        {
            get
            {
                if (this.InstrumentDeviceVersion == CoreIntergration.DeviceVersion.BR)
                    return SupportedDeviceType.BR;
                return SupportedDeviceType.AGILENT;
            }
        }

        /// <summary>
        /// ControlSettings is read only when the device type is BR, so on a BR instrument
        /// Initialize must have loaded control settings before this property is read.
        /// </summary>
        public bool IsWhiteLEDForBR
        {
            get
            {
                return this.InstrumentDeviceType == SupportedDeviceType.BR && this.ControlSettings.IsEnableBRWhiteLED;
            }
        }

        /// <summary>
        /// Replaces any existing marker file and writes one entry of two lines: "Current Operation:
        /// " followed by the passed text, then "Start Time: " followed by the local time in the
        /// format "dd MMM yyyy HH:mm:ss". Exceptions are handed to HandleException.Process and are
        /// not rethrown, so callers get no signal of failure.
        /// </summary>
        public void CreateUnplannedRebootFile(string fileContent)
        {
            try
            {
                // Deleting first also produces the debug log entry from DeleteUnplannedRebootFile
                // when an old marker is present.
                DeleteUnplannedRebootFile();

                using (StreamWriter sw = new StreamWriter(PathCollection.UnplannedRebootFilePath))
                {
                    fileContent = string.Format("Current Operation: {0}\nStart Time: {1}", fileContent, DateTime.Now.ToString("dd MMM yyyy HH:mm:ss"));
                    sw.WriteLine(fileContent);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("CoreIntergration - CreateUnplannedRebootFile - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Deletes the marker only when it exists, so calling this with no file present does
        /// nothing. Errors are reported through HandleException.Process and are not thrown.
        /// </summary>
        public void DeleteUnplannedRebootFile()
        {
            try
            {
                if (File.Exists(PathCollection.UnplannedRebootFilePath))
                {
                    File.Delete(PathCollection.UnplannedRebootFilePath);
                    DebugLogger.Instance.AddDebug("UnplannedReboot.txt was deleted.");
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("CoreIntergration - DeleteUnplannedRebootFile - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Returns true only when LoadErrorLibrary produced a library. That library is installed
        /// through the ErrorLibrary property, which sets the static ErrorLibrary.Instance. On any
        /// failure the previous shared library stays in place.
        /// </summary>
        public bool InitErrorLibrary()
        {
            try
            {
                ErrorLibrary errorLibrary = LoadErrorLibrary();
                if (errorLibrary != null)
                {
                    Instance.ErrorLibrary = errorLibrary;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                HandleException.Process("CoreIntergration.cs - InitErrorLibrary() : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Load the data from ErrorLibrary.xml
        /// </summary>
        private ErrorLibrary LoadErrorLibrary()
        {
            try
            {
                // The path is the application folder followed by "/Settings/ErrorLibrary.xml". Any
                // exception from Load makes this return null, which InitErrorLibrary turns into
                // false.
                string file = string.Format("{0}/Settings/ErrorLibrary.xml", PathCollection.CurrentAppPath);
                ErrorLibrary errorLibrary = new ErrorLibrary();
                errorLibrary.Load(file);

                return errorLibrary;
            }
            catch (Exception ex)
            {
                HandleException.Process("CoreIntergration.cs - LoadErrorLibrary() : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Filled by GetDeviceVersion, either during Initialize or lazily from
        /// InstrumentDeviceVersion.
        /// </summary>
        private DeviceVersion m_deviceVersion;

        /// <summary>
        /// On success, message holds one line for each file that was replaced by its default, and
        /// is empty if none was. On failure, message holds a single reason. The order matters:
        /// calibration must load before its TravelPath is adjusted, and configuration must load
        /// before InitModulesController is tried.
        /// </summary>
        public bool Initialize(out string message)
        {
            CleanUp();

            #region AddPublication

            Framework.EventBroker.CEventBroker.getInstance().AddPublication("Dashboard.UserName.Changed", this, ref OnUserChanged, HandlerRestriction.Any);

            Framework.EventBroker.CEventBroker.getInstance().AddPublication("ChillerTemperatureChanged",
                                                                                                             this, ref OnChillerTemperatureChanged, HandlerRestriction.Any);

            Framework.EventBroker.CEventBroker.getInstance().AddPublication<CANDataReceivedEventArgs>("ModuleExceptionReceived",
                                                                                                             this, ref OnModuleExceptionReceived, HandlerRestriction.Any);

            Framework.EventBroker.CEventBroker.getInstance().AddPublication("Instrument.InstrumentDoorStatusChanged", this, ref InstrumentDoorStatusChanged, HandlerRestriction.Any);

            Framework.EventBroker.CEventBroker.getInstance().AddPublication("Instrument.WasteBinDoorStatusChanged", this, ref WasteBinDoorStatusChanged, HandlerRestriction.Any);

            // Unlike the other publications, this one is added only while SetHardwareInitFlag has
            // no handler attached.
            if (SetHardwareInitFlag == null)
                Framework.EventBroker.CEventBroker.getInstance().AddPublication("Instrument.SetPerformHardwareInitializationFlag", this, ref SetHardwareInitFlag, HandlerRestriction.Any);

            // Subscribes StartStopGetDoorStatus_Changed to every topic in
            // DOOR_STATUS_THREAD_TOPICS.
            foreach (string topic in DOOR_STATUS_THREAD_TOPICS)
            {
                Framework.EventBroker.CEventBroker.getInstance().AddSubscription(topic, this, StartStopGetDoorStatus_Changed, new Framework.EventBroker.Handlers.Publisher());
            }

            #endregion

            // Collects the fallback notices and becomes the out message only on the successful
            // path.
            StringBuilder strMessage = new StringBuilder();
            // Gives m_controlSettings a default object before deserialization. If both the stored
            // file and the default copy fail, this default object is what remains when false is
            // returned.
            m_controlSettings = new ControlSettings();

            //Load ControlSetting.xml
            try
            {
                m_controlSettings = XMLSerialization.Deserialize<ControlSettings>(PathCollection.ControlSettingsFileFullPath);
            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError(STATUS_OK, "CoreIntergration.Initialize(Serialize ControlSetting)", ex.Message);
                // Fallback: the app folder's Settings/ControlSettings.xml overwrites the stored
                // file and is deserialized again. A failed copy or a second failed load returns
                // false.
                if (!ReplaceWithDefaultFile(PathCollection.ControlSettingsFileFullPath,
                                                              string.Format("{0}/Settings/ControlSettings.xml", PathCollection.CurrentAppPath)))
                {
                    message = "Unable to load Control Setting file.";
                    return false;
                }
                else
                {
                    try
                    {
                        m_controlSettings = XMLSerialization.Deserialize<ControlSettings>(PathCollection.ControlSettingsFileFullPath);
                        strMessage.AppendLine("Unable to load Control Setting. Default Control Setting file is loaded.");
                        EventLogger.Instance.AddEvent(string.Empty, STATUS_OK, "Initialize", "Replace Control Setting file with default file");
                    }
                    catch (Exception e)
                    {
                        ErrorLogger.Instance.AddError(STATUS_OK, "CoreIntergration.Initialize(Serialize Default ControlSetting)", e.Message);
                        message = "Unable to load Control Setting file.";
                        return false;
                    }
                }
            }
            // Runs on whichever settings were loaded, stored or default.
            m_controlSettings.Validate();

            //Load Calibration.xml
            m_instrumentCalibration = ProtocolConfigurationUtility.LoadCalibration(PathCollection.CalibrationFileFullPath);

            // LoadCalibration reports failure by returning null. The same replace-and-retry
            // pattern as control settings follows, using Settings/Calibration.xml.
            if (m_instrumentCalibration == null)
            {
                ErrorLogger.Instance.AddError(STATUS_OK, "CoreIntergration.Initialize", "m_instrumentCalibration is null");
                if (!ReplaceWithDefaultFile(PathCollection.CalibrationFileFullPath,
                                                                   string.Format("{0}/Settings/Calibration.xml", PathCollection.CurrentAppPath)))
                {
                    message = "Unable to load Calibration file.";
                    return false;
                }

                m_instrumentCalibration = ProtocolConfigurationUtility.LoadCalibration(PathCollection.CalibrationFileFullPath);
                if (m_instrumentCalibration == null)
                {
                    message = "Unable to load Calibration file.";
                    return false;
                }
                strMessage.AppendLine("Unable to load Calibration file. Default Calibration file is loaded.");
                EventLogger.Instance.AddEvent(string.Empty, STATUS_OK, "Initialize", "Replace Calibration file with default file");
            }

            //Load UserPreference.xml
            if (!LoadUserPreference())
            {
                // LoadUserPreference reports failure by returning false. The || short-circuits, so
                // a reload is attempted only after the default copy succeeds. Because the file now
                // exists, that reload skips the copy step inside LoadUserPreference.
                ErrorLogger.Instance.AddError(STATUS_OK, "CoreIntergration.Initialize", "m_userPreference is null");

                if (!ReplaceWithDefaultFile(PathCollection.UserPreferenceStoragePath, PathCollection.UserPreferenceAppPath)
                    || !LoadUserPreference())
                {
                    message = "Unable to load UserPreference file.";
                    return false;
                }

                strMessage.AppendLine("Unable to load User Preference. Default User Preference is loaded.");
                EventLogger.Instance.AddEvent(string.Empty, STATUS_OK, "Initialize", "Replace UserPreference file with default file");
            }

            // Ensures TravelPath exists before TeachingMode is set to true, which happens on every
            // Initialize.
            if (m_instrumentCalibration.TravelPath == null)
                m_instrumentCalibration.TravelPath = new Agilent.Exquisitor.Compact.BlueJay.TravelPath();
            m_instrumentCalibration.TravelPath.TeachingMode = true;
            // A new manager is created on each Initialize and replaces any instance assigned
            // through the ProtocolFileManager property.
            m_protocolFileManager = new ProtocolFileManager();


            //Load CanConfiguration.xml
            m_currentProtocolConfiguration = ProtocolConfigurationUtility.LoadConfiguration(PathCollection.CanConfigurationFileFullPath);
            // Unlike the earlier files, the CAN configuration has no default fallback; a null load
            // fails immediately.
            if (m_currentProtocolConfiguration == null)
            {
                ErrorLogger.Instance.AddError(STATUS_OK, "CoreIntergration.Initialize", "m_currentProtocolConfiguration is null");
                message = "Unable to load Configuration.";
                return false;
            }
            else if (!InitModulesController(false))
            {
                // Reached only after the configuration loaded, because the else-if chain stops at
                // the first failure.
                ErrorLogger.Instance.AddError(STATUS_OK, "CoreIntergration.Initialize", "fail to InitModulesController");
                message = "Unable to initialize Module Controller.";
                return false;
            }
            else
            {
                // The message from GetDeviceVersion is discarded here; InstrumentDeviceVersion
                // logs it instead.
                string strMsg = string.Empty;
                GetDeviceVersion(out strMsg);

                // A failure here returns false even though all earlier files loaded, and the
                // collected fallback notices are dropped.
                if (!InitializeConditionInvokeTable())
                {
                    message = "Fail to load Condition Invoke Table.";
                    return false;
                }
                else
                    message = strMessage.ToString();

                // The door status thread is started only on the fully successful path.
                StartGetDoorStatusThread();
                return true;
            }

        }

        /// <summary>
        /// Loads Settings/ConditionInvokeTable.xml from the application folder, with no default
        /// fallback. A null result is logged under code "8002" and an exception goes to
        /// HandleException.Process; both cases return false.
        /// </summary>
        private bool InitializeConditionInvokeTable()
        {
            try
            {
                string strFilePath = string.Format("{0}{1}", PathCollection.CurrentAppPath, "/Settings/ConditionInvokeTable.xml");
                m_conditionInvokeLookUpTable = XMLSerialization.Deserialize<ConditionInvokeLookUpTable>(strFilePath);
                if (m_conditionInvokeLookUpTable == null)
                {
                    ErrorLogger.Instance.AddError("8002", "InitializeConditionInvokeLookUpTable", "Fail to load ConditionInvokeTable");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("CoreIntergration.InitializeConditionInvokeTable:{0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Copy default file to save path and override the existing file.
        /// </summary>
        private bool ReplaceWithDefaultFile(string destinationPath, string defaultPath)
        {
            try
            {
                // File.Delete throws on a read-only file, so the ReadOnly attribute is removed
                // first. File.Copy is called without overwrite and would throw if the destination
                // still existed, so the delete is required. If the default file is missing, the
                // destination has already been deleted when false is returned.
                if (File.Exists(destinationPath))
                {
                    Agilent.Instrumentation.Framework.Core.FileIO.File.RemoveFileAttributes(destinationPath, FileAttributes.ReadOnly);
                    File.Delete(destinationPath);
                }
                File.Copy(defaultPath, destinationPath);

                return true;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("CoreIntergration.ReplaceWithDefaultFile(Dest:{0}, Default:{1}): {2}", destinationPath, defaultPath, ex.Message));
                return false;
            }
        }
        /// <summary>
        /// On first run, copies the preference file from the application folder to the storage
        /// path. It then deserializes the stored copy. It returns true whenever no exception is
        /// thrown, and stores the deserialized value as returned.
        /// </summary>
        private bool LoadUserPreference()
        {
            try
            {
                //Load UserPreferenceFile from EXE folder.
                if (!File.Exists(PathCollection.UserPreferenceStoragePath))
                    File.Copy(PathCollection.UserPreferenceAppPath, PathCollection.UserPreferenceStoragePath);

                m_userPreference = XMLSerialization.Deserialize<Agilent.Exquisitor.Compact.BlueJay.UserPreference>(PathCollection.UserPreferenceStoragePath);
                return true;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("CoreIntergration.LoadUserPreference: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Rejects null, an empty Version, any of the eight sections (GantryCalibration through
        /// Zone) being null, and empty ChillerBoardTypes, TeachArea or Zone lists. For example, a
        /// calibration with a Version and all sections present but zero Zone entries returns false.
        /// </summary>
        public bool VerifyCalibrationFile(Calibration newCalibration)
        {
            if (newCalibration == null)
                return false;
            else if (string.IsNullOrEmpty(newCalibration.Version))
                return false;
            else if (newCalibration.GantryCalibration == null
                || newCalibration.HSMCalibration == null
                || newCalibration.Pipettor == null
                || newCalibration.PowerMiscCalibration == null
                || newCalibration.ThermalCyclerConfig == null
                || newCalibration.ChillerBoardTypes == null
                || newCalibration.TeachArea == null
                || newCalibration.Zone == null)
                return false;
            else if (newCalibration.ChillerBoardTypes.Count == 0
                || newCalibration.TeachArea.Count == 0
                || newCalibration.Zone.Count == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Returns false without changing anything when the controller or the current calibration
        /// is null. When the current calibration fails VerifyCalibrationFile, it loads
        /// DefaultCalibrationFileFullPath, sets the out flag, and does not re-verify that default.
        /// If the default load returns null, m_instrumentCalibration is left null, so later calls
        /// also return false until a calibration is loaded again.
        /// </summary>
        public bool LoadCalibrationFromLocal(out bool isLoadingDefaultCalibration)
        {
            isLoadingDefaultCalibration = false;
            if (m_controller != null && m_instrumentCalibration != null)
            {
                bool result = VerifyCalibrationFile(m_instrumentCalibration);
                if (!result)
                {
                    m_instrumentCalibration = LoadCalibrationFromFile(PathCollection.DefaultCalibrationFileFullPath);
                    if (m_instrumentCalibration == null)                        
                    {
                        return false;
                    }
                    else
                    {
                        isLoadingDefaultCalibration = true;
                        // Events are logged under code "8001" with the current user's name, for
                        // both the default branch and the last-updated branch.
                        EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "8001", "Load Calibration", "Load default calibration");
                    }
                }
                else
                    EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "8001", "Load Calibration", "Load last updated calibration file");
                
                // Reached only on success; the controller receives either the verified stored
                // calibration or the default one.
                m_controller.Calibration = m_instrumentCalibration;
                return true;
            }
            return false;
        }
    }
}
