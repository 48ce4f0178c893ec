using System.Windows.Forms;
using System.Drawing;
using Agilent.Instrumentation.Framework.Core.UI.UIKeyBoard;
using Agilent.Instrumentation.Framework.Core.Internals.CoreTimer;

namespace Agilent.Instrumentation.Framework.Core.Settings
{
	/// <summary>
	/// Application Name set.
	/// </summary>
	public class AppName
	{
		/// <summary>
		/// Process-wide value shared by every caller; null until assigned.
		/// </summary>
		static string strAppName;
		/// <summary>
		/// AppName name property
		/// </summary>
		public static string Name
		{
			set{strAppName =value;}
			get{return strAppName;}
		}
	}

    /// <summary>
    /// Application DLLName set.
    /// </summary>
	public class AppDll
	{
		/// <summary>
		/// Process-wide value shared by every caller; null until assigned.
		/// </summary>
		static string strAppDll;
		/// <summary>
		/// AppDLL name property
		/// </summary>
		public static string Name
		{
			set{strAppDll =value;}
			get{return strAppDll;}
		}
	}

    /// <summary>
    /// Core setting startup config class
    /// </summary>
	public class StartupInit
	{
		//-- startup init xml  default values
		SplashScreen ss;
		/// <summary>
		/// Per-instance settings: SplashScreen and StartupRoutine stay null and DelayStartup stays
		/// 0 until assigned, so readers must allow for null.
		/// </summary>
		int iDelayStartup;
		string[] strStartupRoutines;
		
        /// <summary>
        /// Splash Screen setting class
        /// </summary>
		public SplashScreen SplashScreen
		{
			get{return this.ss;}
			set{this.ss=value;}
		}

        /// <summary>
        /// Delay App Startup value
        /// </summary>
        public int DelayStartup
        {
            get { return this.iDelayStartup; }
            set { this.iDelayStartup = value; }
        }

        /// <summary>
        /// Startup routine string values
        /// </summary>
        public string[] StartupRoutine
        {
            get { return this.strStartupRoutines; }
            // Keeps the caller's array reference, so later edits to that array show through this
            // property.
            set { this.strStartupRoutines = value; }
        }
	}

	/// <summary>
	///  Splash Screen Class
	/// </summary>
	public class SplashScreen
	{
        bool blnShow;
        bool blnIsMaximized;
        /// <summary>
        /// Size is a struct, so an unset value reads as 0 by 0 rather than null.
        /// </summary>
        System.Drawing.Size sSize;
        string strImage;
        string strDeviceVersion;
		/// <summary>
		/// blnShow property
		/// </summary>
		public bool Show
		{
			set{this.blnShow=value;}
			get{return this.blnShow;}
		}

		/// <summary>
		/// blnIsMaximized property
		/// </summary>
		public bool isMaximized
		{
			set{this.blnIsMaximized=value;}
			get{return this.blnIsMaximized;}
		}

		/// <summary>
		/// Sixe size property
		/// </summary>
		public System.Drawing.Size Size
		{
			set{this.sSize = value;}
			get{return this.sSize;}
		}

		/// <summary>
		/// Image property
		/// </summary>
		public string Image
		{
			set{this.strImage = value;}
			get{return this.strImage;}
		}

        /// <summary>
        /// Gets or sets the device version string.
        /// </summary>
        public string DeviceVersion
        {
            set { this.strDeviceVersion = value; }
            get { return this.strDeviceVersion; }
        }
    }

    /// <summary>
    /// All Core settings 
    /// </summary>
	public class CoreSetting
	{
        /// <summary>
        /// Only CoreTimer, ShowTaskBar and USBHostReset belong to one CoreSetting instance. Every
        /// other member is static, shared by all instances and the whole process, and stays null or
        /// 0 until assigned.
        /// </summary>
        static HistoryStack hHistoryStack ;
        static SoftKeyboard sSoftKeyboard;
        CoreTimer _CoreTimer;
        static RemoteInterface rRemoteInterface;
        bool blnShowTaskBar ;
        static int iLongPressInterval ;
        string[] strUSBResetRoutine ;
        static  KeyboardDetection kKeyboardDetection;
        static  StorageDetection sStorageDetection;
        static SetSystemMemory sMem;
        static LoadingDialog loadingdialog;
        /// <summary>
        /// Inside this namespace MessageBox names the settings class below, because types in the
        /// enclosing namespace take precedence over System.Windows.Forms imported by the using
        /// directive.
        /// </summary>
        static MessageBox _MessageBoxSetting;
     

        /// <summary>
        /// HistoryStack class instance property
        /// </summary>
        public static HistoryStack HistoryStack
        {
            set { hHistoryStack = value; }
            get {return hHistoryStack;}
        }

        /// <summary>
        /// SoftKeyboard class instance property
        /// </summary>
        public static SoftKeyboard SoftKeyboard
        {
            set { sSoftKeyboard = value; }
            get { return sSoftKeyboard; }
        }

        /// <summary>
        /// CoreTimer class instance property
        /// </summary>
        public CoreTimer CoreTimer
        {
            set { _CoreTimer = value; }
            get { return _CoreTimer; }
        }

        /// <summary>
        /// RemoteInterface class instance property
        /// </summary>
        public static RemoteInterface RemoteInterface
        {
            set { rRemoteInterface = value ; }
            get { return rRemoteInterface;}
        }

        /// <summary>
        /// Show Taskbar property
        /// </summary>
        public bool ShowTaskBar
        {
            set { blnShowTaskBar = value; }
            get { return blnShowTaskBar; }
        }

        /// <summary>
        /// Long Press Interval property
        /// </summary>
        public static int LongPressInterval
        {
            set { iLongPressInterval = value; }
            // Returned as stored, with no range applied; 0 until set.
            get { return iLongPressInterval; }
        }

        /// <summary>
        /// USB Host setting routine property
        /// </summary>
        public string[] USBHostReset
        {
            set { strUSBResetRoutine = value; }
            // Keeps the caller's array reference as is; null until set.
            get { return strUSBResetRoutine; }
        }

        /// <summary>
        /// KeyboardDetection class instance property
        /// </summary>
        public static KeyboardDetection KeyboardDetection
        {
            set { kKeyboardDetection = value; }
            get  { return kKeyboardDetection; }
        
        }

        /// <summary>
        /// StorageDetection class instance property
        /// </summary>
        public static  StorageDetection StorageDetection
        {
            set { sStorageDetection = value; }
            get { return sStorageDetection; }
        }

        /// <summary>
        /// SetSystemMemory class instance property
        /// </summary>
        public static SetSystemMemory SetSystemMemory
        {
            set { sMem= value; }
            get { return sMem; }
        }


        /// <summary>
        /// LoadingDialog class instance property
        /// </summary>
        public static LoadingDialog loadingDialog
        {
            set { loadingdialog = value; }
            get { return loadingdialog; }
        }


        /// <summary>
        /// MessageBox class instance property
        /// </summary>
        public static MessageBox MessageBox
        {
            set { _MessageBoxSetting = value; }
            get { return _MessageBoxSetting; }
        }




    }

    /// <summary>
    /// HistoryStack class
    /// </summary>
    public class HistoryStack
    {
        bool blnEnable;
        /// <summary>
        /// Accepted as given, including zero or negative values; 0 until set.
        /// </summary>
        int iStackSize;
        /// <summary>
        /// Enable property
        /// </summary>
        public bool Enable
        {
            set { blnEnable = value; }
            get { return blnEnable; }
        }

        /// <summary>
        /// Stack Size property
        /// </summary>
        public  int StackSize
        {
            set { iStackSize = value; }
            get { return iStackSize; }
        }
    }

    /// <summary>
    /// Soft Keyboard setting
    /// </summary>
    public class SoftKeyboard
    {
        /// <summary>
        /// Both are created with the instance, so they are non-null unless a caller replaces the
        /// public field. Keyboard and Keypad each hold their own KeyboardCollection, so their lists
        /// never share entries.
        /// </summary>
        public Keyboard Keyboard = new Keyboard();
        public  Keypad   Keypad    = new Keypad() ;
        string strSoftKeyboardFolder ;

        /// <summary>
        /// SoftKeyboardFolder property
        /// </summary>
        public  string SoftKeyboardFolder
        {
            set { strSoftKeyboardFolder = value; }
            get { return strSoftKeyboardFolder; }
        }
    }

    /// <summary>
    /// Keyboard setting entries
    /// </summary>
    public class Keyboard
    {
        bool blnEnable;
        string strDefaultForm; 
        /// <summary>
        /// Enable property
        /// </summary>
        public bool Enable
        {
            set { blnEnable = value; }
            get { return blnEnable; }
        }

        /// <summary>
        /// List in collection
        /// </summary>
        public KeyboardCollection List = new KeyboardCollection();

        /// <summary>
        /// DefaultForm property
        /// </summary>
        public string DefaultForm
        {
            set { strDefaultForm = value; }
            get { return strDefaultForm; }
        }
    }

    /// <summary>
    /// Keypad setting entries
    /// </summary>
    public class Keypad
    {
        bool blnEnable;
        string strDefaultForm;
        /// <summary>
        /// Enable property
        /// </summary>
        public bool Enable
        {
            set { blnEnable = value; }
            get { return blnEnable; }
        }

        /// <summary>
        /// List in collection
        /// </summary>
        public KeyboardCollection List = new KeyboardCollection();

        /// <summary>
        /// DefaultForm property
        /// </summary>
        public string DefaultForm
        {
            set { strDefaultForm = value; }
            get { return strDefaultForm; }
        }
    }

    /// <summary>
    /// Remote Interface setting entries
    /// </summary>
    public class RemoteInterface
    {
        bool blnEnable;
        /// <summary>
        /// Stored as given; 0 until set.
        /// </summary>
        int iPort;

        /// <summary>
        /// Enable property
        /// </summary>
        public bool Enable
        {
            set { blnEnable = value; }
            get { return blnEnable; }
        }

        /// <summary>
        /// Port property
        /// </summary>
        public int Port
        {
            set { iPort = value; }
            get { return iPort; }
        }
    }

    /// <summary>
    /// CoreTimer class
    /// </summary>
    public class CoreTimer
    {
        /// <summary>
        /// List in collection
        /// </summary>
        public TimerSettingCollection List = new TimerSettingCollection();
    }

    /// <summary>
    /// StorageDetection class
    /// </summary>
    public class StorageDetection
    {
        bool blnEnable;
        /// <summary>
        /// Enable property
        /// </summary>
        public bool Enable
        {
            set { blnEnable = value; }
            get { return blnEnable; }
        }

        string _str;

        /// <summary>
        /// EventID property
        /// </summary>
        public string EventID
        {
            set { _str = value; }
            get { return _str; }
        }
    }

    /// <summary>
    /// KeyboardDetection class
    /// </summary>
    public class KeyboardDetection
    {
        bool blnEnable;
        string strEventID;
        /// <summary>
        /// Enable property
        /// </summary>
        public bool Enable
        {
            set { blnEnable = value; }
            get { return blnEnable; }
        }

        /// <summary>
        /// EventID property
        /// </summary>
        public string EventID
        {
            set { strEventID = value; }
            get { return strEventID; }
        }
    }

    /// <summary>
    /// SetSystemMemory class
    /// </summary>
    public class SetSystemMemory
    {
        bool blnEnable;
        /// <summary>
        /// Any double is kept as given; no range is enforced here.
        /// </summary>
        double dblProgramStoragePerc;

        /// <summary>
        /// Enable property
        /// </summary>
        public bool Enable
        {
            set { blnEnable = value; }
            get { return blnEnable; }
        }

        /// <summary>
        /// ProgramStoragePerc property
        /// </summary>
        public double ProgramStoragePerc
        {
            set { dblProgramStoragePerc = value; }
            get { return dblProgramStoragePerc; }
        }
    }

    /// <summary>
    /// MessageBox class
    /// </summary>
    public class MessageBox
    {
        string strMessageBoxFolder;
        string strDefaultForm;

        /// <summary>
        /// MessageBoxFolder property
        /// </summary>
        public string MessageBoxFolder
        {
            set { strMessageBoxFolder = value; }
            get { return strMessageBoxFolder; }
        }

        /// <summary>
        /// DefaultForm property
        /// </summary>
        public  string DefaultForm
        {
            set { strDefaultForm = value; }
            get { return strDefaultForm; }
        }
    }

    /// <summary>
    /// Application Setting class
    /// </summary>
    public class AppSetting
    {
        /// <summary>
        /// Every setting here is static, so one set of values serves the whole process. Strings
        /// start null, flags false and ZipFilesWaitTime 0.
        /// </summary>
        static string  sAppFolder;
        static bool    blnAppLock;
        static string sAppLock_PluginClass;
        static bool blnIsByPassHardware;
        static bool blnIsKontronBoard;
        static string strAppRootFolder;
        /// <summary>
        /// Used together with USBRootDisplayName by DriveInfo.GetUSBRootDisplayName, which treats
        /// this value as a path prefix matched without regard to case.
        /// </summary>
        static string strUSBRootFolder;
        static bool blnIsByPassLabwareVerification;
        static bool blnErrorSimulationMode;
        static string strUSBRootDisplayName;
        static bool blnIsEnableDebugLog;
        static bool blnIsByPassDoor;
        static bool blnIsEnableCANUtility;
        static int iZipFilesWaitTime;
        static string strProductName;
        static bool blnSimulateThermalCyclerSealDislodged;

        /// <summary>
        /// AppFolderpath property
        /// </summary>
        public static string AppFolder
        {
            set { sAppFolder = value ; }
            get { return sAppFolder ;}
        }

        /// <summary>
        /// AppLock property
        /// </summary>
        public static bool AppLock
        {
            set { blnAppLock = value; }
            get { return blnAppLock; }
        }

        /// <summary>
        /// AppLockPlugin name property
        /// </summary>
        public static string AppLock_PluginClass
        {
            set { sAppLock_PluginClass = value; }
            get { return sAppLock_PluginClass; }
        }

        /// <summary>
        /// Specify it is in bypass hardware mode.
        /// </summary>
        public static bool IsByPassHardware
        {
            set { blnIsByPassHardware = value; }
            get { return blnIsByPassHardware; }
        }

        /// <summary>
        /// Specify it is in Kontron Board.
        /// </summary>
        public static bool IsKontronBoard
        {
            set { blnIsKontronBoard = value; }
            get { return blnIsKontronBoard; }
        }

        /// <summary>
        /// Spcecify app root folder
        /// </summary>
        public static string AppRootFolder
        {
            set { strAppRootFolder = value; }
            get { return strAppRootFolder; }
        }

        /// <summary>
        /// Specify the USB root folder
        /// </summary>
        public static string USBRootFolder
        {
            set { strUSBRootFolder = value; }
            get { return strUSBRootFolder; }
        }

        /// <summary>
        /// Specify it is in bypass labware verification mode.
        /// </summary>
        public static bool IsByPassLabwareVerification
        {
            set { blnIsByPassLabwareVerification  = value; }
            get { return blnIsByPassLabwareVerification; }
        }

        /// <summary>
        /// Sepcify Error Simulation Mode in settings
        /// </summary>
        public static bool ErrorSimulationMode
        {
            set { blnErrorSimulationMode = value; }
            get { return blnErrorSimulationMode; }
        }

        /// <summary>
        /// Specify the USB Root Display Name 
        /// </summary>
        public static string USBRootDisplayName
        {
            set { strUSBRootDisplayName = value; }
            get { return strUSBRootDisplayName; }
        }

        /// <summary>
        /// Specify the Enable Canbus utility in setting. NA in Canbus
        /// </summary>
        public static bool IsEnableCANUtility
        {
            set { blnIsEnableCANUtility = value; }
            get { return blnIsEnableCANUtility; }
        }

        /// <summary>
        /// Isbypass door 
        /// </summary>
        public static bool IsByPassDoor
        {
            set { blnIsByPassDoor = value; }
            get { return blnIsByPassDoor; }
        }

        /// <summary>
        /// Specifies it is in enable debug log mode. Log NAS exceptions
        /// </summary>
        public static bool IsEnableDebugLog
        {
            set { blnIsEnableDebugLog = value; }
            get { return blnIsEnableDebugLog; }
        }

        /// <summary>
        /// Specify the Waiting time for  zipping files when Debug.Log command is called.Time in mins.
        /// </summary>
        public static int ZipFilesWaitTime
        {
            set { iZipFilesWaitTime = value; }
            get { return iZipFilesWaitTime; }
        }


        /// <summary>
        /// Specify the Product Name or DeviceInterface name Spec 95, Canbus, CCF
        /// </summary>
        public static string ProductName
        {
            set { strProductName = value; }
            get { return strProductName; }
        }

        /// <summary>
        /// Simulate Thermal Cycler SealDislodged
        /// </summary>
        public static bool SimulateThermalCyclerSealDislodged
        {
            set { blnSimulateThermalCyclerSealDislodged = value; }
            get { return blnSimulateThermalCyclerSealDislodged; }
        }

  
    }

    /// <summary>
    /// commSetting class
    /// </summary>
    public class CommSetting
    {
        /// <summary>
        /// Process-wide; null until assigned.
        /// </summary>
        static string strCommFolder ;
        /// <summary>
        /// CommFolder property
        /// </summary>
        public static string CommFolder
        {
            set { strCommFolder = value;}
            get { return strCommFolder;}
        }
    }

    /// <summary>
    /// DeviceSetting class
    /// </summary>
    public class DeviceSetting
    {
        /// <summary>
        /// Process-wide; null until assigned.
        /// </summary>
        static string strDeviceFolder;
        /// <summary>
        /// DeviceFolder property
        /// </summary>
        public static string DeviceFolder
        {
            set { strDeviceFolder = value; }
            get { return strDeviceFolder; }
        }
    }

    /// <summary>
    /// Loading dialog class
    /// </summary>
    public class LoadingDialog
    {
        string _name;
        /// <summary>
        /// Per-instance coordinates; both are 0 until set.
        /// </summary>
        int iLocationX;
        int iLocationY;

        /// <summary>
        /// name property
        /// </summary>
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// X property
        /// </summary>
        public int locationX
        {
            get { return iLocationX; }
            set { iLocationX = value; }
        }
        
        /// <summary>
        /// Y property
        /// </summary>
        public int locationY
        {
            get { return iLocationY; }
            set { iLocationY = value; }
        }
    }

	/// <summary>
	/// LicenseKey class with settings
	/// </summary>
	public class LicenseKey
	{
		/// <summary>
		/// Process-wide; null until assigned.
		/// </summary>
		static string strLicenseKey;
		/// <summary>
		/// LicenseKey property
		/// </summary>
		public static string Key
		{
			set{strLicenseKey = value;}
			get{return strLicenseKey;}
		}
	}

    /// <summary>
    /// Simulation Data used NAS Diagnostic tool
    /// </summary>
    public class SimulationData
    {
        /// <summary>
        /// Process-wide flag shared by all callers; false until set.
        /// </summary>
        static bool _Enabled;
        /// <summary>
        /// Enabled property
        /// </summary>
        public static bool enabled
        {
            set { _Enabled = value; }
            get { return _Enabled; }
        }
    }
}
