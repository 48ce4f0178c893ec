/*
 * Reads the application's XML settings file once, when a SettingLoader is built, and copies its
 * values into the framework's settings objects. The constructor loads the document from a folder
 * under the running assembly's directory. It then calls a fixed series of private loaders. Each
 * loader looks up its own section with XPath, converts the text or attribute values to bool, int,
 * double, Size or string arrays, and writes them to StartupInit, CoreSetting, AppSetting,
 * DebugMode.Instance and similar holders. The loaders share only the loaded document, and one
 * loader reads a flag that an earlier loader in the series sets.
 */
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Internals.CoreTimer;
using Agilent.Instrumentation.Framework.Core.UI.UIKeyBoard;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;


namespace Agilent.Instrumentation.Framework.Core.Settings
{
    /// <summary>
    /// Load Setting to System.
    /// This component is responsible for initialization at start up
    /// </summary>
    public class SettingLoader
    {
        /// <summary>
        /// Relative to the assembly folder; Path.GetDirectoryName returns no trailing separator, so
        /// the leading slash joins them, e.g. "C:\App" becomes "C:\App/Settings/AppSetting.xml".
        /// </summary>
        private const string AppSettingXmlPath = "/Settings/AppSetting.xml";
        /// <summary>
        /// Filled by the constructor and then only read by the loaders during construction.
        /// </summary>
        private XmlDocument AppSettingXmlDoc;

        /// <summary>
        /// Populated by LoadStartupInit with splash screen, startup delay and startup routine
        /// values.
        /// </summary>
        public StartupInit StartupInit = new StartupInit();
        /// <summary>
        /// Populated by LoadCoreSetting; the nested objects are replaced there before their
        /// properties are set.
        /// </summary>
        public CoreSetting CoreSetting = new CoreSetting();

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingLoader()
        {
            try
            {
                // Uses the folder of the assembly holding this class, not the current working
                // directory.
                string strExeFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Assigned before Load, so if loading fails the field holds an empty document
                // rather than null.
                AppSettingXmlDoc = new XmlDocument();
                AppSettingXmlDoc.Load(strExeFilePath + AppSettingXmlPath);
            }
            catch (Exception ex)
            {
                // A load or parse failure is only reported here; construction goes on to the
                // loaders below, which expect their nodes to be present.
                Exceptions.HandleException.Process("SettingLoader.cs - SettingLoader() : " + ex.Message);
            }

            LoadAppName();
            LoadAppDll();
            // LoadStartupInit reads the Kontron root folder straight from the XML, so it does not
            // depend on the board flag set later.
            LoadStartupInit();
            LoadCoreSetting();
            // Must run before LoadAppSetting, which reads AppSetting.IsKontronBoard to pick the
            // root and USB folders.
            LoadBoardSetting();
            LoadAppSetting();
            LoadCommSetting();
            LoadDeviceSetting();
            LoadLicenseKey();
            // Apart from LoadDeviceSetting, none of these loaders checks for a missing section, so
            // every other section must exist in the file.
            LoadSimulationData();
            LoadByPassHardwareSetting();
            LoadByPassLabwareVerfication();
            LoadErrorSimulationMode();
            LoadCANUtility();
            LoadByPassDoor();
            LoadDebugLog();
            LoadCanTest();
            LoadErrorDialogSystemCanLog();
            LoadZipFilesWaitTime();
            LoadProductName();
        }

        /// <summary>
        /// Load application name
        /// </summary>
        private void LoadAppName()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/AppName[text()]");
            // AppName[text()] matches only an AppName element that has text content; without one,
            // xmlNode is null.
            AppName.Name = xmlNode.InnerText;
        }

        /// <summary>
        /// Load application dll
        /// </summary>
        private void LoadAppDll()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/AppDll[text()]");
            AppDll.Name = xmlNode.InnerText;
        }


        /// <summary>
        /// Load Startup Init
        /// </summary>
        private void LoadStartupInit()
        {
            StartupInit.SplashScreen = new SplashScreen();

            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/StartupInitialization");
            // Always uses the Kontron root folder, whatever the board flag says. A folder value of
            // "data" gives the rooted path "/data/System_Info.txt".
            string sysInfoPath = "/" + AppSettingXmlDoc.SelectSingleNode("//configuration/AppSetting/KontronBoardAppRootFolder").InnerText + "/System_Info.txt";

            // The leading "//" finds Screen elements under any SplashScreen element in the
            // document, not just the StartupInitialization section.
            XmlNodeList xmlNodeSplashScreenList = AppSettingXmlDoc.SelectNodes("//SplashScreen/Screen");
            XmlNode activeDisplayScreenNode = null;

            if (File.Exists(sysInfoPath))
            {
                string lineString = string.Empty;
                string sysInfoVersion = string.Empty;
                using (StreamReader sr = new StreamReader(sysInfoPath))
                {
                    // Stops at the first line that contains "DeviceVersion" anywhere in it.
                    while ((lineString = sr.ReadLine()) != null)
                    {
                        if (lineString.IndexOf("DeviceVersion") != -1)
                        {
                            // Keeps everything from index 14 on, whatever the position of the
                            // match. "DeviceVersion" is 13 characters, so one extra separator
                            // character is skipped, e.g. "DeviceVersion=2.1" gives "2.1". A
                            // matching line shorter than 14 characters makes Substring throw.
                            sysInfoVersion = lineString.Substring(14);
                            break;
                        }
                    }
                }

                foreach (XmlNode splashScreenNode in xmlNodeSplashScreenList)
                {
                    //Determine display screen based on version number in system_info.txt
                    if (string.Compare(splashScreenNode.Attributes["DeviceVersion"].Value.ToLower(), sysInfoVersion.ToLower()) == 0)
                    {
                        activeDisplayScreenNode = splashScreenNode;
                        break;
                    }
                }
            }

            //by default (if failed to determine), use the first screen
            if (activeDisplayScreenNode == null)
            {
                // Applies when the info file is missing or no version matches. At least one Screen
                // node is required, because the XmlNodeList indexer returns null for an index that
                // is out of range.
                activeDisplayScreenNode = xmlNodeSplashScreenList[0];
            }


            string sSplashScreenShowEnable = activeDisplayScreenNode.Attributes["Show"].Value;
            string sSplashScreenIsMaximized = activeDisplayScreenNode.Attributes["isMaximized"].Value;
            string sSplashScreenImage = activeDisplayScreenNode.Attributes["Image"].Value;
            // "//" searches from the document root, not from xmlNode, so this takes the first
            // DelayStartup element anywhere in the file. The same applies to StartupRoutine.
            string sDelayStartup = xmlNode.SelectSingleNode("//DelayStartup").InnerText;
            string sStartupRoutine = xmlNode.SelectSingleNode("//StartupRoutine").InnerText;

            // Convert.ToBoolean accepts "true" or "false" in any letter case; any other text
            // throws a FormatException.
            StartupInit.SplashScreen.Show = Convert.ToBoolean(sSplashScreenShowEnable);
            StartupInit.SplashScreen.isMaximized = Convert.ToBoolean(sSplashScreenIsMaximized);

            if (!StartupInit.SplashScreen.isMaximized)
            {
                string sSize = activeDisplayScreenNode.Attributes["Size"].Value;
                // Strips all whitespace so that "800, 480" becomes "800,480" and splits into width
                // 800 and height 480.
                sSize = Regex.Replace(sSize, @"\s", "");
                string[] size = sSize.Split(',');
                StartupInit.SplashScreen.Size = new Size(int.Parse(size[0]), int.Parse(size[1]));
            }
            else
            {
                // When maximized, the Size attribute is not read at all, and the primary screen's
                // full bounds are used instead.
                StartupInit.SplashScreen.Size = Screen.PrimaryScreen.Bounds.Size;
            }

            StartupInit.SplashScreen.Image = sSplashScreenImage;
            StartupInit.DelayStartup = Convert.ToInt32(sDelayStartup);
            // "Init, Load ,Run" becomes ["Init","Load","Run"]; empty text yields a single empty
            // string, not an empty array.
            StartupInit.StartupRoutine = Regex.Replace(sStartupRoutine, @"\s", "").Split(',');
        }

        /// <summary>
        /// Load Core Setting
        /// </summary>
        private void LoadCoreSetting()
        {
            CoreSetting.HistoryStack = new HistoryStack();
            CoreSetting.RemoteInterface = new RemoteInterface();
            CoreSetting.KeyboardDetection = new KeyboardDetection();
            CoreSetting.StorageDetection = new StorageDetection();
            CoreSetting.SetSystemMemory = new SetSystemMemory();
            CoreSetting.loadingDialog = new LoadingDialog();

            // The "//" lookups that follow all search the whole document from its root, so an
            // element with the same name elsewhere in the file would be taken first.
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/CoreSetting");

            string sHistoryStackEnable = xmlNode.SelectSingleNode("//HistoryStack").Attributes["Enable"].Value;
            string sHistoryStackSize = xmlNode.SelectSingleNode("//HistoryStack").Attributes["StackSize"].Value;
            string sRemoteInterfaceEnable = xmlNode.SelectSingleNode("//RemoteInterface").Attributes["Enable"].Value;
            string sRemoteInterfacePort = xmlNode.SelectSingleNode("//RemoteInterface").Attributes["Port"].Value;
            string sShowTaskBarEnable = xmlNode.SelectSingleNode("//ShowTaskBar").InnerText;
            string sKeyboardDetectionEnable = xmlNode.SelectSingleNode("//KeyboardDetection").Attributes["Enable"].Value;
            string sKeyboardDetectionEventID = xmlNode.SelectSingleNode("//KeyboardDetection").Attributes["EventID"].Value;
            string sStorageDetectionEnable = xmlNode.SelectSingleNode("//StorageDetection").Attributes["Enable"].Value;
            string sStorageDetectionEventID = xmlNode.SelectSingleNode("//StorageDetection").Attributes["EventID"].Value;
            string sSetSystemMemoryEnable = xmlNode.SelectSingleNode("//SetSystemMemory").Attributes["Enable"].Value;
            string sSetSystemMemoryProgramStoragePerc = xmlNode.SelectSingleNode("//SetSystemMemory").Attributes["ProgramStoragePerc"].Value;
            string sLongPressInterval = xmlNode.SelectSingleNode("//LongPress").Attributes["Interval"].Value;
            string sLoadingDialogName = xmlNode.SelectSingleNode("//LoadingDialog").Attributes["Name"].Value;
            string sLoadingDialogLocationX = xmlNode.SelectSingleNode("//LoadingDialog").Attributes["LocationX"].Value;
            string sLoadingDialogLocationY = xmlNode.SelectSingleNode("//LoadingDialog").Attributes["LocationY"].Value;

            Settings.CoreSetting.HistoryStack.Enable = Convert.ToBoolean(sHistoryStackEnable);
            Settings.CoreSetting.HistoryStack.StackSize = Convert.ToInt32(sHistoryStackSize);
            Settings.CoreSetting.RemoteInterface.Enable = Convert.ToBoolean(sRemoteInterfaceEnable);
            Settings.CoreSetting.RemoteInterface.Port = Convert.ToInt32(sRemoteInterfacePort);
            CoreSetting.ShowTaskBar = Convert.ToBoolean(sShowTaskBarEnable);

            Settings.CoreSetting.KeyboardDetection.Enable = Convert.ToBoolean(sKeyboardDetectionEnable);
            Settings.CoreSetting.KeyboardDetection.EventID = sKeyboardDetectionEventID;

            Settings.CoreSetting.StorageDetection.Enable = Convert.ToBoolean(sStorageDetectionEnable);
            Settings.CoreSetting.StorageDetection.EventID = sStorageDetectionEventID;

            Settings.CoreSetting.SetSystemMemory.Enable = Convert.ToBoolean(sSetSystemMemoryEnable);
            Settings.CoreSetting.SetSystemMemory.ProgramStoragePerc = Convert.ToDouble(sSetSystemMemoryProgramStoragePerc);

            // int.Parse throws on empty or non-numeric text, as does Convert.ToInt32 on
            // non-numeric text.
            Settings.CoreSetting.LongPressInterval = int.Parse(sLongPressInterval);

            Settings.CoreSetting.loadingDialog.name = sLoadingDialogName;
            Settings.CoreSetting.loadingDialog.locationX = int.Parse(sLoadingDialogLocationX);
            Settings.CoreSetting.loadingDialog.locationY = int.Parse(sLoadingDialogLocationY);

            // Load Soft Keyboard Settings
            Settings.CoreSetting.SoftKeyboard = new SoftKeyboard();

            //Load Keyboard Path
            string sSoftKeyboardFolder = xmlNode.SelectSingleNode("//SoftKeyboard/SoftKeyboardFolder").InnerText;
            // Enable flags are read even when the related list below is skipped.
            string sKeyboardEnable = xmlNode.SelectSingleNode("//SoftKeyboard/Keyboard").Attributes["Enable"].Value;
            string sKeypadEnable = xmlNode.SelectSingleNode("//SoftKeyboard/Keypad").Attributes["Enable"].Value;

            Settings.CoreSetting.SoftKeyboard.SoftKeyboardFolder = sSoftKeyboardFolder;
            Settings.CoreSetting.SoftKeyboard.Keyboard.Enable = Convert.ToBoolean(sKeyboardEnable);
            Settings.CoreSetting.SoftKeyboard.Keypad.Enable = Convert.ToBoolean(sKeypadEnable);

            //Load Keyboard List
            if (Settings.CoreSetting.SoftKeyboard.Keyboard.Enable)
            {
                // Only child elements that carry both Form and DefaultForm attributes are picked
                // up. The element name becomes the keyboard name.
                XmlNodeList xmlKeyboardNodeList = xmlNode.SelectNodes("//SoftKeyboard/Keyboard/*[@Form and @DefaultForm]");

                foreach (XmlNode NodeChild in xmlKeyboardNodeList)
                {
                    string name = NodeChild.Name;
                    string form = NodeChild.Attributes["Form"].Value;
                    string isDefault = NodeChild.Attributes["DefaultForm"].Value;

                    KeyboardBase keyBoard = new KeyboardBase()
                    {
                        Name = name,
                        Form = form,
                        IsDefault = Convert.ToBoolean(isDefault)
                    };

                    // If several children are marked default, the last one in document order wins.
                    // If none is marked, DefaultForm is not assigned here.
                    if (keyBoard.IsDefault)
                    {
                        Settings.CoreSetting.SoftKeyboard.Keyboard.DefaultForm = keyBoard.Form;
                    }

                    Settings.CoreSetting.SoftKeyboard.Keyboard.List.Add(keyBoard);
                }
            }

            //Load Keypad List
            if (Settings.CoreSetting.SoftKeyboard.Keypad.Enable)
            {
                // Uses the same selection and default rules as the keyboard list above, applied to
                // Keypad children.
                XmlNodeList xmlKeypadNodeList = xmlNode.SelectNodes("//SoftKeyboard/Keypad/*[@Form and @DefaultForm]");

                foreach (XmlNode NodeChild in xmlKeypadNodeList)
                {
                    string name = NodeChild.Name;
                    string form = NodeChild.Attributes["Form"].Value;
                    string isDefault = NodeChild.Attributes["DefaultForm"].Value;

                    KeyboardBase keyBoard = new KeyboardBase()
                    {
                        Name = name,
                        Form = form,
                        IsDefault = Convert.ToBoolean(isDefault)
                    };

                    if (keyBoard.IsDefault)
                    {
                        Settings.CoreSetting.SoftKeyboard.Keypad.DefaultForm = keyBoard.Form;
                    }

                    Settings.CoreSetting.SoftKeyboard.Keypad.List.Add(keyBoard);
                }
            }


            //Load Core Timer Setting
            CoreSetting.CoreTimer = new CoreTimer();

            // Each child element needs all three attributes to be picked up. Timers are added
            // whether or not Enabled is true; the flag is stored with each timer.
            XmlNodeList xmlCoreTimerNodeList = xmlNode.SelectNodes("//CoreTimer/*[@Interval and @EventID and @Enabled]");

            foreach (XmlNode NodeChild in xmlCoreTimerNodeList)
            {
                string name = NodeChild.Name;
                string interval = NodeChild.Attributes["Interval"].Value;
                string eventID = NodeChild.Attributes["EventID"].Value;
                string isEnabled = NodeChild.Attributes["Enabled"].Value;

                TimerSetting SettingSpec = new TimerSetting()
                {
                    TimerName = name,
                    Interval = Convert.ToInt32(interval),
                    EventID = eventID,
                    Enabled = Convert.ToBoolean(isEnabled)
                };

                CoreSetting.CoreTimer.List.Add(SettingSpec);
            }

            //Load USBHostReset Control devices Setting 
            XmlNodeList xmlUSBHostResetNodeList = xmlNode.SelectNodes("//USBHostReset/*[@Enable and @LegacyName]");

            // Only children whose Enable is true contribute a LegacyName. For example, Enable
            // values true, false, true give a two-element array. No enabled children give an empty
            // array.
            List<string> temUSBResetList = new List<string>();

            foreach (XmlNode NodeChild in xmlUSBHostResetNodeList)
            {
                if (Convert.ToBoolean(NodeChild.Attributes["Enable"].Value))
                {
                    temUSBResetList.Add(NodeChild.Attributes["LegacyName"].Value);
                }
            }
            // Replaces any previous array with the collected names.
            CoreSetting.USBHostReset = temUSBResetList.ToArray();

            //Load MessageBox Setting
            Settings.CoreSetting.MessageBox = new MessageBox();

            //Load MessageBoxFolder and MessageBoxDefaultForm for Core Project
            XmlNode coreMsgBoxPathNode = xmlNode.SelectSingleNode("//MessageBox/MessageBoxFolder");
            // Both MessageBox values are required. A missing or empty element sends control into
            // InvalidAppSettingHandling, which does not return.
            XmlNode coreMsgBoxDefaultFormNode = xmlNode.SelectSingleNode("//MessageBox/MessageBoxDefaultForm");

            if (coreMsgBoxPathNode != null && !string.IsNullOrEmpty(coreMsgBoxPathNode.InnerText))
            {
                Settings.CoreSetting.MessageBox.MessageBoxFolder = coreMsgBoxPathNode.InnerText;
            }
            else
            {
                // The constructor does not complete from here, so later loaders never run.
                InvalidAppSettingHandling();
            }

            if (coreMsgBoxDefaultFormNode != null && !string.IsNullOrEmpty(coreMsgBoxDefaultFormNode.InnerText))
            {
                Settings.CoreSetting.MessageBox.DefaultForm = coreMsgBoxDefaultFormNode.InnerText;
            }
            else
            {
                InvalidAppSettingHandling();
            }
        }

        /// <summary>
        /// Shows the invalid-setting message over and over in an endless loop, so this method never
        /// returns to its caller.
        /// </summary>
        private void InvalidAppSettingHandling()
        {
            while (true)
            {
                // Runs on every pass of the loop; the loop has no exit condition.
                CoreForm.CoreForm.LoadMessage("Invalid application setting! \nSystem Reboot is required. \nIf the issue persists, please contact Technical Support.");
            }
        }

        /// <summary>
        /// Load AppSetting
        /// </summary>
        private void LoadAppSetting()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/AppSetting");

            // As with the other loaders, "//" searches the whole document rather than just the
            // AppSetting section.
            AppSetting.AppFolder = xmlNode.SelectSingleNode("//AppFolder").InnerText;

            // If several AppLock elements exist, each assignment overwrites the last, so the final
            // one's Enable value is kept.
            XmlNodeList xmlNodeList = xmlNode.SelectNodes("//AppLock");
            foreach (XmlNode xmlItem in xmlNodeList)
            {
                AppSetting.AppLock = Convert.ToBoolean(xmlItem.Attributes["Enable"].Value);
            }

            // "//AppLock//PluginClass" matches a PluginClass at any depth below any AppLock.
            AppSetting.AppLock_PluginClass = xmlNode.SelectSingleNode("//AppLock//PluginClass").InnerText;

            // Set earlier by LoadBoardSetting. The two branches read different pairs of folder
            // elements.
            if (AppSetting.IsKontronBoard)
            {
                AppSetting.AppRootFolder = xmlNode.SelectSingleNode("//KontronBoardAppRootFolder").InnerText;
                AppSetting.USBRootFolder = xmlNode.SelectSingleNode("//KontronBoardUSBRootFolder").InnerText;
            }
            else
            {
                AppSetting.AppRootFolder = xmlNode.SelectSingleNode("//LobsterBoardAppRootFolder").InnerText;
                AppSetting.USBRootFolder = xmlNode.SelectSingleNode("//LobsterBoardUSBRootFolder").InnerText;
            }

            // Read the same way for both board types.
            AppSetting.USBRootDisplayName = xmlNode.SelectSingleNode("//USBRootDisplayName").InnerText;
        }

        /// <summary>
        /// Load CommSetting
        /// </summary>
        private void LoadCommSetting()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/CommSetting");
            CommSetting.CommFolder = xmlNode.SelectSingleNode("//CommFolder").InnerText;
        }

        /// <summary>
        /// Load DeviceSetting
        /// </summary>
        private void LoadDeviceSetting()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/DeviceSetting");
            // The only section treated as optional; when it is absent, DeviceFolder keeps whatever
            // value it already had.
            if (xmlNode == null)
                return;

            DeviceSetting.DeviceFolder = xmlNode.SelectSingleNode("//DeviceFolder").InnerText;
        }

        /// <summary>
        /// Load LicenseKey
        /// </summary>
        private void LoadLicenseKey()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/LicenseKey");
            // Takes the element's full inner text, including text from any child nodes.
            LicenseKey.Key = xmlNode.InnerText;
        }

        /// <summary>
        /// Load Simulation Data
        /// </summary>
        private void LoadSimulationData()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/SimulationData");
            SimulationData.enabled = Convert.ToBoolean(xmlNode.Attributes["Enable"].Value);
        }

        /// <summary>
        /// Load Zip Files wait interval time.
        /// </summary>
        private void LoadZipFilesWaitTime()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/ZipFilesWaitTime");
            // The Interval attribute must be an integer string; no unit is converted here.
            AppSetting.ZipFilesWaitTime = Convert.ToInt32(xmlNode.Attributes["Interval"].Value);
        }
        /// <summary>
        /// LoadByPassHardwareSetting
        /// </summary>
        private void LoadByPassHardwareSetting()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/ByPassHardware");
            AppSetting.IsByPassHardware = Convert.ToBoolean(xmlNode.Attributes["Enable"].Value);
        }

        /// <summary>
        /// LoadByPassLabwareVerfication
        /// </summary>
        private void LoadByPassLabwareVerfication()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/ByPassLabwareVerification");
            AppSetting.IsByPassLabwareVerification = Convert.ToBoolean(xmlNode.Attributes["Enable"].Value);
        }

        /// <summary>
        /// Load ByPassDoor
        /// </summary>
        private void LoadByPassDoor()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/ByPassDoor");
            AppSetting.IsByPassDoor = Convert.ToBoolean(xmlNode.Attributes["Enable"].Value);
        }

        /// <summary>
        /// Load Board Setting
        /// </summary>
        private void LoadBoardSetting()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/KontronBoard");
            // Fixes the board type that LoadAppSetting relies on later.
            AppSetting.IsKontronBoard = Convert.ToBoolean(xmlNode.Attributes["Enable"].Value);
        }

        /// <summary>
        /// Load ErrorSimulationMode
        /// </summary>
        private void LoadErrorSimulationMode()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/ErrorSimulationMode");
            AppSetting.ErrorSimulationMode = Convert.ToBoolean(xmlNode.Attributes["Enable"].Value);
        }

        /// <summary>
        /// Load CANUtility
        /// </summary>
        private void LoadCANUtility()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/CANUtility");
            AppSetting.IsEnableCANUtility = Convert.ToBoolean(xmlNode.Attributes["Enable"].Value);
        }

        /// <summary>
        /// Load Debug Log
        /// </summary>
        private void LoadDebugLog()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/DebugLog");
            AppSetting.IsEnableDebugLog = Convert.ToBoolean(xmlNode.Attributes["Enable"].Value);
        }

        /// <summary>
        /// Load CanTest
        /// </summary>
        private void LoadCanTest()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/CanTest");
            // Writes to the DebugMode singleton rather than to AppSetting.
            DebugMode.Instance.isStressCanMode = Convert.ToBoolean(xmlNode.Attributes["Enable"].Value);
        }

        /// <summary>
        /// Load ErrorDialogSystemCanLog
        /// </summary>
        private void LoadErrorDialogSystemCanLog()
        {
            XmlNode xmlNode = AppSettingXmlDoc.SelectSingleNode("//configuration/ErrorDialogSystemCANLog");
            // Like LoadCanTest, the value goes to the DebugMode singleton.
            DebugMode.Instance.isEnableErrorDialogSystemCanLog = Convert.ToBoolean(xmlNode.Attributes["Enable"].Value);
        }

        /// <summary>
        /// Load Product name
        /// </summary>
        private void LoadProductName()
        {
            // Called last; a missing ProductName element throws a NullReferenceException here.
            AppSetting.ProductName = AppSettingXmlDoc.SelectSingleNode("//configuration/ProductName").InnerText;
        }
    }
}
