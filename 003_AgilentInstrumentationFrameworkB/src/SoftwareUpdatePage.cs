/*
 * Lets a user pick a firmware-update folder on a USB drive, check it against its index.xml and
 * stage the listed binaries for the update dialog. get_indexXMLinfo reads the index into
 * indexFileInfoList and m_idxFileCount, which CheckValidPath and delCopyFile then rely on, so it
 * must run first. CheckValidPath accepts a folder only when every listed binary is present with
 * its listed byte size. delCopyFile copies the binaries into the FW_Upgrade folder under the
 * application root and raises broker events, which OnLoad registers. CopySuccess and CopyFail
 * receive those events and marshal the follow-up onto the UI thread, where the copy is
 * re-validated and SoftwareUpdateDialogPage is opened or a failure is shown. Storage and user-name
 * events enable or clear the Browse and Update controls, and encryptIndexFile wraps the Pack and
 * Unpack calls of its base class.
 */
using System;
using System.IO;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.EventBroker.Attributes;
using Agilent.Instrumentation.Framework.EventBroker.Matchers;
using Agilent.Instrumentation.Framework.RemoteInterface;
using System.Windows.Forms;
using System.Drawing;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    /// <summary>
    /// This struct stores the information of a file listed in the index
    /// </summary>
    public struct idxFileInfo
    {
        public const string upgradeRemotePath = @"Temp\FW_Upgrade";
        /// <summary>
        /// Local staging folder for the update. delCopyFile and decyptXMLFile create it on demand,
        /// and invokeCopySuccess validates the copied binaries in it before opening the update
        /// dialog.
        /// </summary>
        public readonly static string upgradeDestPath = AppSetting.AppRootFolder + @"\FW_Upgrade";

        /// <summary>
        /// Name of the child elements under /FWUpdates that get_indexXMLinfo and indexFileCount
        /// read, one element per binary.
        /// </summary>
        public const string idxFileRootElement = "Binary";
        public const string idxFileName = "index.xml";
        public const string idxEncryptExt = ".en";

        /// <summary>
        /// These fields hold the raw attribute strings of one Binary element. idxSize is parsed
        /// with Convert.ToInt64 only when CheckValidPath compares it with a file length.
        /// </summary>
        public string idxType;
        public string idxName;
        public string idxVersion;
        public string idxDependency;
        public string idxSize;
        public string idxDescription;

        /// <summary>
        /// Attribute names read from each Binary element. If any one of them is missing,
        /// GetNamedItem returns null and get_indexXMLinfo fails as a whole.
        /// </summary>
        public const string lblType = "type";
        public const string lblName = "name";
        public const string lblVersion = "version";
        public const string lblDependency = "dependency";
        public const string lblSize = "size";
        public const string lblDescription = "description";

        public idxFileInfo(string fileType, string fileName, string fileVersion, string fileDependency, string fileSize, string fileDesc)
        {
            idxType = fileType;
            idxName = fileName;
            idxVersion = fileVersion;
            idxDependency = fileDependency;
            idxSize = fileSize;
            idxDescription = fileDesc;
        }
    }

    /// <summary>
    /// Class: encryptIndexFile.
    /// </summary>

    internal class encryptIndexFile : PGP.PGPHelper
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that. Nothing in the getter
        /// guards against two threads reaching it at the same time.
        /// </summary>
        private static encryptIndexFile m_Instance = null;

        public static encryptIndexFile Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new encryptIndexFile();
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// Method: decryptFile(String sourceFilePath, String destFilePath)
        /// Purpose: decrypt files.
        /// Notes:   
        /// </summary>
        public void decryptFile(string sourceFilePath, string destFilePath, bool removeTempFile)
        {
            try
            {
                // Any exception from Unpack is caught and dropped, so the caller cannot tell a
                // failed decrypt from a successful one. decyptXMLFile sets m_decryptFlag either
                // way.
                Unpack(sourceFilePath, destFilePath, false);
            }
            catch (System.Exception)
            {

            }
        }
        public void decryptFile(string sourceFilePath)
        {
            try
            {
                Unpack(sourceFilePath);
            }
            catch (System.Exception)
            {

            }
        }
        /// <summary>
        /// Calls Pack with false as its last argument whatever value detached has. As with the
        /// decrypt methods, exceptions are swallowed.
        /// </summary>
        public void encryptFile(string sourceFilePath, string destFilePath, bool detached)
        {
            try
            {
                Pack(sourceFilePath, destFilePath, false);
            }
            catch (System.Exception)
            {

            }
        }
    }

    /// <summary>
    /// Class: SoftwareUpdatePage
    /// Type : Public
    /// Description: This class is used for software update page.
    /// Notes:
    /// Revision:
    /// </summary>
    internal class SoftwareUpdatePage : AppBase
    {
        /// <summary>
        /// Passed by ref to LoadDialog, which replaces it with the browser dialog instance.
        /// Browse_OnClick then casts it back to USBFileFolderBrowserDialog to read SelectedPath.
        /// </summary>
        private object objBrowsePath = "";
        private string m_strSelectedPath = string.Empty;
        private string m_decryptedFilePath = string.Empty;
        private bool m_decryptFlag = false;
        /// <summary>
        /// Count of Binary elements in the last index read by indexFileCount. It bounds the loops
        /// over indexFileInfoList, so the two must come from the same index.xml.
        /// </summary>
        private int m_idxFileCount = 0;
        private static string m_remoteFwFilePath = string.Empty;
        private string usbStrPath = "";
        /// <summary>
        /// Filled by get_indexXMLinfo, one entry per Binary element, with the entries in document
        /// order.
        /// </summary>
        private idxFileInfo[] indexFileInfoList;
        private USBFileFolderBrowserDialog objUSBFolderDialog;
        /// <summary>
        /// Bound to the SoftwareUpdate.CopySuccess and CopyFail topics by AddPublication in OnLoad.
        /// Raising them from delCopyFile reaches this class's own CopySuccess and CopyFail
        /// subscribers.
        /// </summary>
        public EventHandler evtCopySucess;
        public EventHandler evtCopyFail;
        public EventHandler evtCopyRemote;

        public static string remoteFwFilePath
        {
            get { return SoftwareUpdatePage.m_remoteFwFilePath; }
            set { SoftwareUpdatePage.m_remoteFwFilePath = value; }
        }

        /// <summary>
        /// Method: OnLoad
        /// Type: Override
        /// Purpose: Load
        /// Inputs: None
        /// Outputs: None
        /// Notes: Check if the USB devices is attached and
        /// refresh the GUI accordingly
        /// </summary>
        public override void OnLoad()
        {
            // The panel is made visible before it is tested, so the reset below happens on each
            // load where the property reads back true.
            base.colControls["PanelBrowse"].UIVisible = true;

            if (base.colControls["PanelBrowse"].UIVisible)
            {
                base.colControls["UpdateFilePath"].MainText = "";
                base.colControls["Update"].UIVisible = false;
                refreshCancelButton();
                // Browse starts enabled only if an attached storage device whose name contains
                // StaticControl.USBDeviceName is found.
                refreshBrowseButton(CheckUSBDevices());
            }

            // Registers the copy events as publications. Until this runs, the broker has no
            // publisher wired to evtCopySucess or evtCopyFail, and delCopyFile skips raising them
            // because they are null.
            CEventBroker.getInstance().AddPublication("SoftwareUpdate.CopySuccess", this, ref evtCopySucess, HandlerRestriction.None, new IPublicationMatcher[0]);
            CEventBroker.getInstance().AddPublication("SoftwareUpdate.CopyFail", this, ref evtCopyFail, HandlerRestriction.None, new IPublicationMatcher[0]);

            base.OnLoad();
        }

        /// <summary>
        /// Method: OnDispose
        /// Access: Public
        /// Type: Override
        /// Purpose: Reset the control
        /// Return: None	
        /// Notes: 
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
        }

        /// <summary>
        /// Method: OnDataFromPreviousForm
        /// Type: Override
        /// Purpose: Check if the USB devices is attached and
        /// refresh the GUI accordingly
        /// Inputs: objParams
        /// Outputs: None
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            refreshBrowseButton(this.CheckUSBDevices());

            // Re-entering the page shows Update but leaves it disabled until a folder is chosen.
            // m_strSelectedPath is cleared and all five version labels are reset to 1.0.0.
            base.colControls["LabelVersion2"].UIVisible = true;
            base.colControls["Version2"].UIVisible = true;

            base.colControls["LabelVersion4"].UIVisible = true;
            base.colControls["Version4"].UIVisible = true;

            base.colControls["LabelVersion5"].UIVisible = true;
            base.colControls["Version5"].UIVisible = true;

            base.colControls["Update"].UIVisible = true;
            base.colControls["Update"].UIEnabled = false;

            m_strSelectedPath = string.Empty;
            base.colControls["Version1"].MainText = "1.0.0";
            base.colControls["Version2"].MainText = "1.0.0";
            base.colControls["Version3"].MainText = "1.0.0";
            base.colControls["Version4"].MainText = "1.0.0";
            base.colControls["Version5"].MainText = "1.0.0";

            // If progress bar is displayed then call close progress bar.
            StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// Method: OnRecall_FromHistory
        /// Type: Override
        /// Purpose: Handles this function when the OEM go back to the page using History Navigation.
        /// Inputs: history olbject array.
        /// Outputs: None
        /// Notes  :   
        /// </summary>
        public override void OnRecall_FromHistory(params object[] args)
        {
            if (args != null)
            {
                //retreive data send from the orginal page when come back
                string folderPath = args[0] + "";
                base.colControls["UpdateFilePath"].MainText = folderPath;

                //call a function to show exist buttons
                try
                {
                    string xmlPath = Path.Combine(folderPath, idxFileInfo.idxFileName);
                    // get_indexXMLinfo returns false when index.xml is absent or cannot be parsed.
                    // In that case the Update and Cancel controls are left as they were.
                    if (get_indexXMLinfo(xmlPath))
                    {
                        bool validPathFlag = this.CheckValidPath(folderPath);

                        // Update's visibility and enabled state are both set from the folder
                        // check, and only when the visibility actually changes. A stale enabled
                        // state can therefore remain when the visibility already matches.
                        if (validPathFlag != base.colControls["Update"].UIVisible)
                        {
                            base.colControls["Update"].UIVisible = validPathFlag;
                            base.colControls["Update"].UIEnabled = validPathFlag;
                        }
                        refreshCancelButton();
                    }
                }
                catch
                {
                    base.ShowMessageBox("Invalid software update files. Please re-check and try again.", MessageBoxCaption.Warning, MessageBoxIcon.Exclamation, ButtonType.OK);
                }
            }
            base.OnRecall_FromHistory(args);
        }

        private void invokeUpdatePage()
        {
            // Same dialog and arguments as invokeCopySuccess, except that the last flag is true
            // here.
            base.LoadDialog("SoftwareUpdateDialogPage", idxFileInfo.upgradeDestPath, m_idxFileCount, true);
        }

        private bool CheckValidPath(string path)
        {
            // Directory.Exists returns false for a null path, so the check short-circuits before
            // Trim could run on null.
            if (!Directory.Exists(path) || path.Trim() == string.Empty) return false;

            try
            {
                string[] fileList = System.IO.Directory.GetFiles(path);
                string fileName;
                System.IO.FileInfo copyFileInfo;
                Int64 fileSize;
                int fileCount = 0;

                // For each index entry, scans the folder's files for a case-insensitive name match
                // with the listed size. The break counts at most one match per entry. Example:
                // with three entries where two match and one has the wrong size, fileCount is 2,
                // not 3, so the method returns false.
                for (int i = 0; i < m_idxFileCount; i++)
                {
                    foreach (string f in fileList)
                    {
                        string[] strTemp = f.Split('\\');
                        // The file name is the text after the last backslash, trimmed and
                        // lowercased. idxName is lowercased but not trimmed, so padding in the
                        // index makes that entry fail.
                        fileName = strTemp[strTemp.Length - 1].Trim().ToLower();
                        
                        if (fileName == indexFileInfoList[i].idxName.ToLower())
                        {
                            copyFileInfo = new System.IO.FileInfo(f);
                            fileSize = copyFileInfo.Length;
                            if (fileSize == Convert.ToInt64(indexFileInfoList[i].idxSize))
                            {
                                fileCount++;
                                break;
                            }
                        }
                    }
                }

                // With a count of zero, the loop does nothing and an existing folder passes. A
                // non-numeric idxSize or a null indexFileInfoList throws and is reported as false
                // by the catch.
                if (fileCount == m_idxFileCount)
                {                    
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        #region User-Defined Functions

        #region BuiltInEvents

        [EventSubscription("SoftwareUpdatePage.Browse.Click", typeof(UserInterface))]
        public void Browse_OnClick(object sender, EventArgs e)
        {
            if (base.colControls["PanelBrowse"].UIVisible)
            {
                base.colControls["UpdateFilePath"].MainText = "";
                base.colControls["Update"].UIVisible = true;
            }
            refreshCancelButton();

            FileFolderBrowserArguments FileFolderArgs = new FileFolderBrowserArguments()
            {
                IconName = "Software-Update-Icon_bkrd-(51,80,106))-_48x48.png",
                TitleName = "Select Update Path",
                PathSelectionType = PathSelectionType.USB,
                BrowseSelectionType = BrowseSelectionType.Folder
            };

            // A Cancel result returns here with the path box already cleared and Update visible,
            // so the earlier selection is not restored.
            DialogResult result = base.LoadDialog("USBFileFolderBrowserDialog", ref objBrowsePath, FileFolderArgs);
            if (result == System.Windows.Forms.DialogResult.Cancel) return;

            objUSBFolderDialog = (USBFileFolderBrowserDialog)(objBrowsePath);

            m_strSelectedPath = objUSBFolderDialog.SelectedPath;
            // Leading backslashes are removed from the selected path. The result is kept both in
            // m_strSelectedPath and in usbStrPath.
            m_strSelectedPath = m_strSelectedPath.TrimStart('\\');
            usbStrPath = m_strSelectedPath;

            base.colControls["UpdateFilePath"].MainText = m_strSelectedPath;
            base.colControls["Update"].UIVisible = true;
            base.colControls["Update"].UIEnabled = true;
            refreshCancelButton();

            // The dialog taken from objBrowsePath is disposed and the reference dropped once its
            // path has been read.
            objUSBFolderDialog.OnDispose();
            objUSBFolderDialog = null;
        }

        [EventSubscription("SoftwareUpdatePage.Update.Click", typeof(UserInterface))]
        public void Update_OnClick(object sender, EventArgs e)
        {
        }

        #endregion

        private void decyptXMLFile(string sourceFile, string destFile)
        {
            if (File.Exists(sourceFile))
            {
                // An existing output file is deleted before decrypting. The folder created here is
                // upgradeDestPath, not the folder of destFile.
                if (File.Exists(destFile))
                {
                    File.Delete(destFile);
                }

                if (!Directory.Exists(idxFileInfo.upgradeDestPath))
                {
                    Directory.CreateDirectory(idxFileInfo.upgradeDestPath);
                }

                encryptIndexFile.Instance.decryptFile(sourceFile, destFile, false);
                m_decryptFlag = true;
            }
            // Recorded even when sourceFile does not exist, in which case no decrypt happened and
            // m_decryptFlag is left unchanged.
            m_decryptedFilePath = destFile;
        }

        #region ExternalEvents

        [EventSubscription("Dashboard.UserName.Changed", typeof(Background))]
        public void UserNameChanged_Method(object sender, EventArgs e)
        {
            try
            {
                // The cast only verifies that the event arguments are a LoginInfo; an invalid cast
                // lands in the catch and shows the error box.
                LoginInfo objLogin = (LoginInfo)(object)e;
                // Invoke runs refreshPanel synchronously on the panel's thread. With deviceFired
                // false, only the panel's visibility and the Cancel position are refreshed.
                base.colControls["PanelBrowse"].Invoke(new refreshBrowsePanel(refreshPanel), false, false);
            }
            catch (Exception ex)
            {
                base.ShowMessageBox("Error SoftwareUpdatePage_UserNameChanged : " + ex.Message, MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK);
            }
        }

        [EventSubscription("Device.Storage.Fire", typeof(Publisher))]
        public void Storage_Attached(object sender, EventArgs e)
        {
            try
            {
                DeviceDetails objDeviceInfo = (DeviceDetails)(object)e;
                // Passes the device's Attached state whatever the device name is, unlike
                // CheckUSBDevices, which also filters on StaticControl.USBDeviceName.
                base.colControls["PanelBrowse"].Invoke(new refreshBrowsePanel(refreshPanel), true, objDeviceInfo.Attached);
            }
            catch (Exception ex)
            {
                base.ShowMessageBox("Error SoftwareUpdatePage.Storage_Attached : " + ex.Message, MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK);
            }
        }

        [EventSubscription("SoftwareUpdatePage.Cancel.Click", typeof(UserInterface))]
        public void Cancel_OnClick(object sender, EventArgs e)
        {
            try
            {
                base.RequestPreviousPage(null);
            }
            catch (Exception ex)
            {
                base.ShowMessageBox("Error SoftwareUpdatePage.Cancel.Click : " + ex.Message, MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK);
            }
        }

        #endregion

        private bool get_indexXMLinfo(string xmlPath)
        {
            try
            {
                if (File.Exists(xmlPath))
                {
                    int idx = 0;

                    //Read the index file
                    System.Xml.XmlDocument objDocXML = new System.Xml.XmlDocument();
                    // With a null XmlResolver, Load resolves no external resources such as a DTD
                    // while parsing the index.
                    objDocXML.XmlResolver = null;
                    objDocXML.Load(xmlPath);

                    System.Xml.XmlNode objNodeParent = null;
                    System.Xml.XmlNodeList objNodeReslutItems = null;
                    System.Xml.XmlNode objNodeItem = null;

                    //Select the root node
                    objNodeParent = objDocXML.SelectSingleNode("/FWUpdates");

                    //connect to the binary node
                    objNodeReslutItems = objNodeParent.SelectNodes(idxFileInfo.idxFileRootElement);
                    if (indexFileInfoList != null)
                    {
                        indexFileInfoList = null;
                    }
                    // indexFileCount parses the same file again and resets m_idxFileCount, which
                    // keeps the array length and the count equal. A previous list is replaced,
                    // never merged.
                    indexFileInfoList = new idxFileInfo[indexFileCount(xmlPath)];

                    //connect to the individual binary and start storing some information
                    foreach (System.Xml.XmlNode item in objNodeReslutItems)
                    {
                        if (item.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            objNodeItem = item;

                            // A missing attribute makes GetNamedItem return null and .Value throw.
                            // The catch then returns false, but the entries filled so far stay in
                            // the new array.
                            indexFileInfoList[idx].idxType = objNodeItem.Attributes.GetNamedItem(idxFileInfo.lblType).Value;
                            indexFileInfoList[idx].idxName = objNodeItem.Attributes.GetNamedItem(idxFileInfo.lblName).Value;
                            indexFileInfoList[idx].idxVersion = objNodeItem.Attributes.GetNamedItem(idxFileInfo.lblVersion).Value;
                            indexFileInfoList[idx].idxDependency = objNodeItem.Attributes.GetNamedItem(idxFileInfo.lblDependency).Value;
                            indexFileInfoList[idx].idxSize = objNodeItem.Attributes.GetNamedItem(idxFileInfo.lblSize).Value;
                            indexFileInfoList[idx].idxDescription = objNodeItem.Attributes.GetNamedItem(idxFileInfo.lblDescription).Value;

                            ++idx;
                        }
                    }

                    return true;
                }
                else return false;
            }
            catch (System.Exception)
            {
                return false;
            }            
        }

        private int indexFileCount(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // The count is reset only when the file exists. For a missing path, the
                    // previous m_idxFileCount is returned unchanged.
                    m_idxFileCount = 0;
                    System.Xml.XmlDocument objDocXML = new System.Xml.XmlDocument();
                    objDocXML.XmlResolver = null;
                    objDocXML.Load(path);

                    System.Xml.XmlNode objNodeParent = null;
                    System.Xml.XmlNodeList objNodeReslutItems = null;

                    //Select the root node
                    objNodeParent = objDocXML.SelectSingleNode("/FWUpdates");

                    //connect to the binary node
                    objNodeReslutItems = objNodeParent.SelectNodes(idxFileInfo.idxFileRootElement);

                    //count the individual binaries
                    foreach (System.Xml.XmlNode item in objNodeReslutItems)
                    {
                        if (item.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            m_idxFileCount++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On a parse error, the progress dialog is closed and the message shown, and the
                // count reached so far is returned.
                StaticControl.Instance.CloseProgressDialog();
                base.ShowMessageBox("Error SoftwareUpdatePage.indexFileCount(): " + e.Message, MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK);
            }

            return m_idxFileCount;
        }

        private void invokeCopySuccess()
        {
            try
            {
                //check if extracted files exist in local folder
                if (System.IO.Directory.Exists(idxFileInfo.upgradeDestPath))
                {
                    // Validation uses the in-memory indexFileInfoList, not the index.xml copied
                    // into the staging folder.
                    bool validPathFlag = this.CheckValidPath(idxFileInfo.upgradeDestPath);
                    if (validPathFlag)
                    {
                        base.LoadDialog("SoftwareUpdateDialogPage", idxFileInfo.upgradeDestPath, m_idxFileCount, false);
                    }
                    else
                    {
                        StaticControl.Instance.CloseProgressDialog();
                        base.ShowMessageBox("Invalid software update files. Please re-check and try again.", MessageBoxCaption.Warning, MessageBoxIcon.Exclamation, ButtonType.OK);
                    }
                } 
                
                // The progress dialog is closed again after the branches above, so every path that
                // does not throw ends with it closed. Update is then re-shown and enabled.
                StaticControl.Instance.CloseProgressDialog();

                base.colControls["Update"].UIVisible = true;
                base.colControls["Update"].UIEnabled = true;
                refreshCancelButton();
            }
            catch
            { }
        }

        private void invokeFailSuccess()
        {
            /*If opeation failed close the progress dialog*/
            StaticControl.Instance.CloseProgressDialog();

            base.ShowMessageBox("Failed to copy files. Please try again.", "Copy Fail", MessageBoxIcon.Exclamation, Core.Forms.ButtonType.OK, false);
        }

        private void delCopyFile(string strPath)
        {
            // GetFiles runs before the try, so a missing strPath throws to the caller instead of
            // reaching the catch below.
            string[] fileList = System.IO.Directory.GetFiles(strPath);
            string copyFile;
            int copyCount = 0;
            string destCopy = "";
            try
            {
                if (System.IO.Directory.Exists(strPath))
                {
                    // Binaries are copied in index order and overwrite files of the same name in
                    // the staging folder. The loop stops at the first file missing from strPath.
                    // Example: four entries with the third absent give copyCount 2, which raises
                    // CopyFail and leaves the first two copies in place.
                    for (int i = 0; i < m_idxFileCount; i++)
                    {
                        destCopy = Path.Combine(strPath, indexFileInfoList[i].idxName);
                        if (File.Exists(destCopy))
                        {
                            copyFile = Path.Combine(idxFileInfo.upgradeDestPath, indexFileInfoList[i].idxName);
                            if (!Directory.Exists(idxFileInfo.upgradeDestPath))
                            {
                                Directory.CreateDirectory(idxFileInfo.upgradeDestPath);
                            }

                            File.Copy(destCopy, copyFile, true);
                            copyCount++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (copyCount != m_idxFileCount)
                    {
                        if (evtCopyFail != null)
                        {
                            evtCopyFail(this, null);
                        }
                        return;
                    }

                    //lastly copy the index.xml file over
                    //don't forget to move the index.xml into the extract directory as well
                    destCopy = Path.Combine(strPath, idxFileInfo.idxFileName);
                    copyFile = Path.Combine(idxFileInfo.upgradeDestPath, idxFileInfo.idxFileName);
                    if (File.Exists(destCopy))
                    {
                        // index.xml is copied only when the staging folder has none yet, so an
                        // index already there is kept.
                        if (!File.Exists(copyFile))
                        {
                            File.Copy(destCopy, copyFile, true);
                        }
                    }

                    if (evtCopySucess != null)
                    {
                        evtCopySucess(this, null);
                    }
                }
            }
            catch (Exception e)
            {
                StaticControl.Instance.CloseProgressDialog();
                base.ShowMessageBox("Error SoftwareUpdatePage.delCopyFile(): " + e.Message, MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK);
            }
        }

        private delegate void delCopySuccess();

        [EventSubscription("SoftwareUpdate.CopySuccess", typeof(UserInterface))]
        public void CopySuccess(object sender, EventArgs e)
        {
            // BeginInvoke queues invokeCopySuccess on the panel's UI thread and returns at once,
            // so the broker's caller does not wait for the dialog.
            base.colControls["PanelBrowse"].BeginInvoke(new delCopySuccess(invokeCopySuccess));
        }

        private delegate void delCopyFail();

        [EventSubscription("SoftwareUpdate.CopyFail", typeof(UserInterface))]
        public void CopyFail(object sender, EventArgs e)
        {
            // Queued in the same way, so the progress dialog is closed and the failure shown from
            // the UI thread.
            base.colControls["PanelBrowse"].BeginInvoke(new delCopyFail(invokeFailSuccess));
        }

        private delegate void delOpenDialogPage();

        private delegate void refreshBrowsePanel(bool deviceFired, bool deviceAttached);
        private void refreshPanel(bool deviceFired, bool deviceAttached)
        {
            // The panel is forced visible, so the device branch depends only on deviceFired and on
            // the property reading back true.
            base.colControls["PanelBrowse"].UIVisible = true;
            if (deviceFired && base.colControls["PanelBrowse"].UIVisible)
            {
                // On detach, the path is cleared and Update is disabled but stays visible. On
                // attach, the path and Update are left as they were.
                if (!deviceAttached)
                {
                    base.colControls["UpdateFilePath"].MainText = "";
                    base.colControls["Update"].UIVisible = true;
                    base.colControls["Update"].UIEnabled = false;
                }
                // Browse follows the attached state of whichever storage device raised the event.
                base.colControls["Browse"].UIEnabled = deviceAttached;
            }
            refreshCancelButton();
        }

        private bool CheckUSBDevices()
        {
            try
            {
                foreach (NotificationBase objDevice in Core.Internals.DeviceNotification.StorageNotification.Loader.List)
                {
                    // The null check precedes Contains, so devices without a name are skipped. The
                    // first attached device whose name contains StaticControl.USBDeviceName ends
                    // the search with true.
                    if (objDevice.Attached && objDevice.DeviceName != null &&
                        objDevice.DeviceName.Contains(StaticControl.USBDeviceName))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // After an error, the method falls through and reports false, so Browse is
                // disabled by its callers.
                base.ShowMessageBox("Error MainTestMode.CheckUSBDevices : " + e.Message, MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK);
            }
            return false;
        }

        private void refreshCancelButton()
        {
            if (base.colControls["Update"].UIVisible)
            {
                // On a 1280-pixel-wide primary screen, Cancel sits at 1115,615 in both branches.
                // Elsewhere it is at y 483 when Update is visible and at y 420 when it is hidden.
                base.colControls["Cancel"].Location = Screen.PrimaryScreen.Bounds.Width == 1280 ? new Point(1115, 615) : new Point(850, 483);
            }
            else
            {
                base.colControls["Cancel"].Location = Screen.PrimaryScreen.Bounds.Width == 1280 ? new Point(1115, 615) : new Point(850, 420);
            }
            // Refresh repaints Cancel at its new location straight away.
            base.colControls["Cancel"].Refresh();
        }

        private void refreshBrowseButton(bool displayFlag)
        {
            base.colControls["Browse"].UIEnabled = displayFlag;
        }

        private delegate void delCloseMsgDialog();

        private void closeMessageDialog()
        {
            // Closes the current dialog with an OK result.
            base.CloseDialog(System.Windows.Forms.DialogResult.OK);
        }

        #endregion

    }
}
