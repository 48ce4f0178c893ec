/*
 * Runs the firmware upgrade page: the user picks a .zip package from a USB drive, or a remote
 * controller supplies a package path in FTP mode, and the update button starts the upgrade. The
 * click handler checks the choice on the UI thread, then a worker thread extracts the license HTML
 * and index.xml from the package into the temp folder, checks the license against an SHA-1
 * checksum read from index.xml, and shows it in a dialog marshalled back to the UI thread.
 * Accepting the license starts another thread, which hands the package to FirmwareUpgrade on a
 * further thread. The selected path and the FTP flag are fields shared by the event handlers and
 * these threads. The file explorer is rebuilt whenever the event broker reports a USB storage
 * change, and CleanUp drops that subscription when the page is disposed.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.EventBroker;

using Ionic.Zip;
using System.Xml;
using System.IO;

namespace Agilent.Instrumentation.Framework.Bluejay.FirmwareUpgrade
{
    /// <summary>
    /// Page class built on AppBase; its controls are looked up by name in colControls, so the name
    /// constants below must match the page's control names.
    /// </summary>
    class FirmwareUpgradePage : AppBase
    {
        /// <summary>
        /// Control names used as keys into colControls.
        /// </summary>
        const string UPDATE_BUTTON = "btnFwUpdate";
        const string CLOSE_BUTTON = "btnCloseFwUpdate";
        const string FW_UPDATE_PANEL_FILE_EXPLORER = "PanelFileExplorer";
        const string ERROR_LABEL = "ErrorLbl";
        /// <summary>
        /// Shown in the info label whenever no USB drive is present.
        /// </summary>
        const string TEXT_NO_USB = "No USB device detected...";
        /// <summary>
        /// Format string whose {0} receives the first entry of m_fileFilterList, giving ".zip" in
        /// the message.
        /// </summary>
        const string TEXT_SELECT_CORRECT_FILE_EXTENSION = "Select a file with file extension .{0}.";
        /// <summary>
        /// These two strings are stored in the update button's Tag to mark the current update mode.
        /// </summary>
        const string FIRMWARE_UPDATE_MODE_FTP = "Firmware update mode = FTP";
        const string FIRMWARE_UPDATE_MODE_USB = "Firmware update mode = USB";

        /// <summary>
        /// Accepted package extensions without the dot; used for the explorer filter, the extension
        /// check and the error text.
        /// </summary>
        private string[] m_fileFilterList = new string[] { "zip" };
        private string m_errorMessage = string.Empty;

        /// <summary>
        /// Set only in the Folder case of GetSelectedFilePath, as "/" plus the first zip file name
        /// found there.
        /// </summary>
        private string m_selectedFile = string.Empty;
        /// <summary>
        /// Package path shared across threads: written by GetSelectedFilePath or the remote-control
        /// handler, then read by the EULA and upgrade worker threads.
        /// </summary>
        private string m_selectedFilePath = string.Empty;
        private string m_selectedFileName = string.Empty;

        /// <summary>
        /// Set only by the remote-control event; when true, the update button skips the USB
        /// selection checks and uses the path that event supplied.
        /// </summary>
        private bool m_isFTPMode = false;
        
        /// <summary>
        /// The page's error label; besides showing text it is the control whose Invoke moves
        /// dialogs from worker threads onto the UI thread.
        /// </summary>
        private Agilent.Instrumentation.Framework.UI.UILayer.UILayer m_InfoText = null;

        private FileFolderBrowserArguments m_filerFolderBrowserArgs;
        private USBFileExplorer m_USBFileExplorer;

        /// <summary>
        /// Each field holds the most recently started thread of that kind; the page starts them and
        /// keeps no other handle on them.
        /// </summary>
        private Thread m_firmwareUpgradeThread;
        private Thread m_fwDownloadThread;
        private Thread m_showEulaThread;

        /// <summary>
        /// Entry point when the page is shown; it wires the explorer and USB events before the page
        /// becomes usable.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // The update button needs to have an initial tag firmware update mode
            colControls[FirmwareUpgradePage.UPDATE_BUTTON].Tag = FirmwareUpgradePage.FIRMWARE_UPDATE_MODE_USB;

            // Must be assigned before InitFileExplorer, because UpdateUIOnUSBStorageChanged writes
            // to this label.
            m_InfoText = (Agilent.Instrumentation.Framework.UI.UILayer.UILayer)(object)colControls[FirmwareUpgradePage.ERROR_LABEL];

            ((Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer)colControls[FW_UPDATE_PANEL_FILE_EXPLORER]).UIFileExplorer_SelectedIndexChanged += new EventHandler(FileExplorer_SelectedIndexChanged);
            // Builds the USB explorer and fills the roots; the update button's enabled state is
            // set inside from whether a drive is present.
            InitFileExplorer();

            //Set the focus to the file explorer
            colControls[FW_UPDATE_PANEL_FILE_EXPLORER].Focus();
            //Close the progress bar
            StaticControl.Instance.CloseProgressDialog();
            // Base handling runs last, after the controls are configured.
            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// This method will be called when the page is disposed
        /// </summary>
        public override void OnDispose()
        {
            //Cleanup and remove any subscriptions 
            CleanUp();
            //Dispose of the page
            base.OnDispose();
        }

        /// <summary>
        /// Builds the filter and browser arguments, re-registers the USB storage subscription,
        /// creates the USB explorer and fills the view.
        /// </summary>
        private void InitFileExplorer()
        {
            // Joins the extensions into one filter string; with the single entry "zip" the loop
            // takes only the i == 0 branch, giving "zip".
            string fileFilter = string.Empty;
            for (int i = 0; i < m_fileFilterList.Length; i++)
            {
                if (i == 0)
                    fileFilter = m_fileFilterList[i];
                else
                    fileFilter = fileFilter + m_fileFilterList[i] + ",";
            }

            // Browsing is limited to USB paths and set to UserSelection, which GetSelectedFilePath
            // treats like a file choice.
            m_filerFolderBrowserArgs = new FileFolderBrowserArguments
            {
                FilterList = fileFilter,
                PathSelectionType =
                    PathSelectionType.USB,
                BrowseSelectionType =
                    BrowseSelectionType.UserSelection
            };
            ((Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer)colControls[FW_UPDATE_PANEL_FILE_EXPLORER]).ShowFolderOnly = false;
            ((Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer)colControls[FW_UPDATE_PANEL_FILE_EXPLORER]).Filter = m_fileFilterList;

            // Removing first keeps a repeated call from registering the same handler twice with
            // the broker.
            RemoveEventSubscriptions();//To avoid the repeated subscription for event
            AddEventSubscriptions();

            // Must be created before the next two calls: InitFileFolderExplorer iterates its
            // USBDisk list, and the UI update returns early while it is null.
            m_USBFileExplorer = new USBFileExplorer(m_filerFolderBrowserArgs);
            InitFileFolderExplorer();
            UpdateUIOnUSBStorageChanged();
        }

        /// <summary>
        /// Sets enabled state, then visibility, on any named control.
        /// </summary>
        private void UpdateControl(string controlName, bool isVisible, bool isEnable)
        {
            colControls[controlName].UIEnabled = isEnable;
            colControls[controlName].UIVisible = isVisible;
        }

        /// <summary>
        /// Shows or hides the info label that carries the no-USB text.
        /// </summary>
        private void SetErrorLblVisibiilty(bool isVisible)
        {
            (m_InfoText).UIVisible = isVisible;
        }

        private void SetFileExplorerVisibility(bool isVisible)
        {
            colControls[FW_UPDATE_PANEL_FILE_EXPLORER].UIVisible = isVisible;
        }

        /// <summary>
        /// Resolves the explorer's selection into m_selectedFilePath and checks its extension;
        /// returns false with m_errorMessage set for the caller to show, and also returns false
        /// (after logging) on any exception.
        /// </summary>
        private bool GetSelectedFilePath()
        {
            int selectedIndex = 0;
            bool status = false;

            try
            {

                // File and UserSelection share one branch; Folder searches the chosen directory
                // for a zip instead.
                switch (m_filerFolderBrowserArgs.BrowseSelectionType)
                {
                    case BrowseSelectionType.File:
                    //No Break. Let it go to next switch
                    case BrowseSelectionType.UserSelection:
                        m_errorMessage = string.Empty;

                        selectedIndex = ((Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer)colControls[FW_UPDATE_PANEL_FILE_EXPLORER]).SelectedIndex;
                        // A negative index means nothing is selected, e.g. -1.
                        if (selectedIndex < 0)
                        {
                            m_errorMessage = "Select a file.";
                            return false;
                        }

                        // The path comes from the entry at the selected index in the explorer's
                        // current directory listing.
                        m_selectedFilePath = ((Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer)colControls[FW_UPDATE_PANEL_FILE_EXPLORER]).CurrentDirectoryContent[selectedIndex].Path;

                        // Fails for anything not ending in .zip, e.g. a selected ".bin" file.
                        status = VerifyFileExtension(m_selectedFilePath);
                        if (!status)
                        {
                            m_errorMessage = string.Format(TEXT_SELECT_CORRECT_FILE_EXTENSION, m_fileFilterList);
                            return false;
                        }
                        break;
                    // Folder mode: the selected entry is a directory and the first zip file in it
                    // is picked.
                    case BrowseSelectionType.Folder:
                        m_errorMessage = string.Empty;

                        selectedIndex = ((Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer)colControls[FW_UPDATE_PANEL_FILE_EXPLORER]).SelectedIndex;
                        if (selectedIndex < 0)
                        {
                            m_errorMessage = "Select a folder.";
                            return false;
                        }

                        m_selectedFilePath = ((Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer)colControls[FW_UPDATE_PANEL_FILE_EXPLORER]).CurrentDirectoryContent[selectedIndex].Path;

                        //Get zip file within in the directory
                        string[] filePaths = Directory.GetFiles(m_selectedFilePath, "*.zip");
                        // Keeps only the file names, so for a match the result holds just
                        // "name.zip" for each file.
                        string[] split = filePaths.Select(path => Path.GetFileName(path)).ToArray();
                        if (split.Length > 0)
                        {
                            // Only the first match is used; the leading slash lets it be appended
                            // straight onto the folder path for the check below.
                            m_selectedFile = @"/" + split[0];
                        }
                        else
                        {
                            m_errorMessage = string.Format(TEXT_SELECT_CORRECT_FILE_EXTENSION, m_fileFilterList);
                            return false;
                        }

                        // Checks the combined folder plus file path, e.g. a folder with "/pkg.zip"
                        // appended.
                        status = VerifyFileExtension(m_selectedFilePath + m_selectedFile);
                        if (!status)
                        {
                            m_errorMessage = string.Format(TEXT_SELECT_CORRECT_FILE_EXTENSION, m_fileFilterList);
                            return false;
                        }

                        break;
                }

                return true;
            }
            catch (Exception ex)
            {
                HandleException.Process("FirmwareUpdatePage: GetSelectedFilePath() - " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs on a worker thread: extracts and checks the license and index.xml, shows the
        /// license on the UI thread and, on acceptance, starts the download thread; every exit path
        /// falls through to the finally block, which deletes what was extracted.
        /// </summary>
        private void ShowEULAStartFirmwareUpgrade()
        {
            string indexXmlExtractedFilePath = string.Empty;
            string eulaExtractedFilePath = string.Empty;

            try
            {
                // The license file is chosen by the instrument's device type, so each device type
                // needs its own LicenseAgreement_<type>.html in the package.
                string eulaFileName = string.Format("LicenseAgreement_{0}.html", CoreLibrary.CoreIntergration.Instance.InstrumentDeviceType.ToString());
                // The license is looked up under the core framework Settings folder inside the
                // package's release folder; an empty result means it was not found or could not be
                // read.
                eulaExtractedFilePath = ExtractFromZipFile(m_selectedFilePath, string.Format("Agilent.Instrumentation.Framework.Core/Settings/{0}", eulaFileName));

                if (string.IsNullOrEmpty(eulaExtractedFilePath))
                {
                    // Invoke is synchronous, so the message box is shown on the UI thread before
                    // this worker returns.
                    m_InfoText.Invoke(new Action(() =>
                        {
                            ShowMessageBox("EULA not found. Please select a valid zip file for upgrade.",
                                MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
                        }));
                    return;
                }

                // index.xml sits directly inside the release folder of the package.
                indexXmlExtractedFilePath = ExtractFromZipFile(m_selectedFilePath, @"index.xml");
                if (string.IsNullOrEmpty(indexXmlExtractedFilePath))
                {
                    m_InfoText.Invoke(new Action(() =>
                        {
                            ShowMessageBox("Error reading information from Index.xml.",
                                MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
                        }));
                    return;
                }

                XmlAttribute expectedHashAttribute = null;

                try
                {
                    XmlDocument xdoc = new XmlDocument();
                    // With no resolver, external resources referenced by index.xml such as DTDs
                    // are not fetched while loading.
                    xdoc.XmlResolver = null;
                    xdoc.Load(indexXmlExtractedFilePath);
                    // Expects a root FWUpdates element holding a Binary element whose type
                    // attribute is "App"; without it the package is rejected.
                    XmlNode fwBinaryNode = xdoc.SelectSingleNode("FWUpdates/Binary[@type='App']");
                    if (fwBinaryNode == null)
                    {
                        m_InfoText.Invoke(new Action(() =>
                            {
                                ShowMessageBox("Error reading information from Index.xml.",
                                    MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
                            }));
                        return;
                    }

                    string instrumentType = CoreLibrary.CoreIntergration.Instance.InstrumentDeviceType.ToString().ToLower();
                    // The checksum attribute name uses the lower-cased device type, e.g. a type
                    // "Abc" looks for "abcLicenseChecksum".
                    string expectedHashAttributeName = string.Format("{0}LicenseChecksum", instrumentType);
                    // Null when the attribute is absent, which skips the checksum check below.
                    expectedHashAttribute = fwBinaryNode.Attributes[expectedHashAttributeName];
                }
                catch (Exception ex)
                {
                    HandleException.Process("FirmwareUpgradePage:ShowEULAStartFirmwareUpgrade", ex);
                    m_InfoText.Invoke(new Action(() =>
                        {
                            ShowMessageBox("Error reading information from Index.xml.",
                                MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
                        }));
                    return;
                }

                // Checksum checking applies only when the attribute exists; present but empty
                // counts as a failure.
                if (expectedHashAttribute != null)
                {
                    string expectedHashString = expectedHashAttribute.Value;
                    if (string.IsNullOrEmpty(expectedHashString) || !VerifyEula(eulaExtractedFilePath, expectedHashString))
                    {
                        m_InfoText.Invoke(new Action(() =>
                            {
                                ShowMessageBox("Error while verifying EULA. Please select a valid zip file for upgrade.",
                                    MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
                            }));
                        return;
                    }
                }

                // The progress dialog is closed so the license dialog can be shown; it is reopened
                // only if the user accepts.
                StaticControl.Instance.CloseProgressDialog();

                //Load the EULA html        
                System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.None;
                // The dialog must be created on the UI thread; Invoke blocks until it closes, so
                // result is set before it is read below.
                m_InfoText.Invoke(new Action(() =>
                {
                    result = base.LoadDialog("EndUserLicenseAgreement", new object[] { eulaExtractedFilePath });
                }
                ));

                // Any result other than OK ends the flow here, and the finally block still removes
                // the extracted files.
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    StaticControl.Instance.ShowProgressDialog();
                    // The upgrade is started on its own thread so this thread can finish and run
                    // its cleanup.
                    m_fwDownloadThread = new Thread(() => StartUpgradeFirmware());
                    m_fwDownloadThread.Start();
                }
            }
            catch (Exception ex)
            {
                // Closes the progress dialog so it does not stay open after an unexpected failure.
                StaticControl.Instance.CloseProgressDialog();
                HandleException.Process("FirmwareUpgradePage:ShowEULAStartFirmwareUpgrade", ex);
            }
            finally
            {
                // Cleanup failures are only logged so they cannot mask the outcome above.
                try
                {
                    if (!string.IsNullOrEmpty(eulaExtractedFilePath))
                    {
                        System.IO.File.Delete(eulaExtractedFilePath);
                    }
                    if (!string.IsNullOrEmpty(indexXmlExtractedFilePath))
                    {
                        System.IO.File.Delete(indexXmlExtractedFilePath);
                    }

                    // Removes every subdirectory of the temp folder, including the release folder
                    // created by extraction, along with its contents.
                    string[] subDirectories = Directory.GetDirectories(BluejaySettings.PathCollection.TempPath);
                    foreach (string directory in subDirectories) Directory.Delete(directory, true);
                }
                catch (Exception ex)
                {
                    ErrorLogger.Instance.AddError("8001", "FirmwareUpgradePage: ShowEULAStartFirmwareUpgrade() - ", ex.Message);
                }
            }
        }

        /// <summary>
        /// Extracts one entry from the zip into the temp folder and returns the extracted file's
        /// path, or an empty string when nothing matches or reading fails.
        /// </summary>
        private string ExtractFromZipFile(string zipFilePathOnUsb, string filePathInZip)
        {
            try
            {
                string destinationPath = BluejaySettings.PathCollection.TempPath;
                // The wanted path split into segments, e.g. "index.xml" gives one segment and a
                // Settings file path gives several.
                string[] fileNameSplits = filePathInZip.Split('/');

                using (ZipFile zip = ZipFile.Read(zipFilePathOnUsb))
                {
                    foreach (ZipEntry entry in zip)
                    {
                        // Cheap suffix test first; the segment comparison below decides the match.
                        if (entry.FileName.EndsWith(filePathInZip) == true)
                        {
                            string[] splits = entry.FileName.Split('/');

                            bool areSame;
                            // The entry must have exactly one more segment than the wanted path,
                            // and that first segment must start with "Release_1." in any case,
                            // e.g. "Release_1.A/index.xml" matches "index.xml".
                            if (splits.Length == fileNameSplits.Length + 1 &&
                                splits[0].StartsWith("Release_1.", StringComparison.InvariantCultureIgnoreCase) == true)
                            {
                                areSame = true;
                                for (int i = 0; i < fileNameSplits.Length; i++)
                                {
                                    // Remaining segments must equal the wanted ones ignoring case;
                                    // the first mismatch rejects the entry.
                                    if (splits[i + 1].Equals(fileNameSplits[i], StringComparison.InvariantCultureIgnoreCase) == false)
                                    {
                                        areSame = false;
                                        break;
                                    }
                                }
                                if (areSame)
                                {
                                    // Extraction keeps the entry's folder structure under the temp
                                    // folder and overwrites an earlier copy without prompting.
                                    entry.Extract(destinationPath, ExtractExistingFileAction.OverwriteSilently);
                                    // Appending the entry's relative name to the temp folder gives
                                    // where the file landed, e.g. TempPath plus
                                    // "Release_1.A/index.xml".
                                    destinationPath = Path.Combine(destinationPath, entry.FileName);
                                    return destinationPath;
                                }
                            }
                        }
                    }
                }
                // No entry matched, so callers treat the package as missing the file.
                return string.Empty;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("FirmwareUpdatePage: ExtractFromZipFile() - {0}", ex.Message));
                return string.Empty;
            }
        }

        /// <summary>
        /// Hashes the license text plus a fixed extra line with SHA-1 and compares it with the
        /// expected hex string; any read or hash error gives false.
        /// </summary>
        private bool VerifyEula(string eulaFilePath, string expectedHashString)
        {
            try
            {
                StringBuilder eulaContentBuilder = new StringBuilder();

                const int bufferSIze = 4096;
                using (StreamReader reader = new StreamReader(eulaFilePath))
                {
                    char[] buffer = new char[bufferSIze];
                    int numOfChars = 0;
                    // Reads in 4096-character chunks until Read returns 0, appending only the
                    // characters actually read.
                    while ((numOfChars = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        eulaContentBuilder.Append(buffer, 0, numOfChars);
                    }
                }

                // AppendLine adds the fixed text followed by a newline, so the hash covers the
                // license text, this line and its line break.
                eulaContentBuilder.AppendLine("EULA_CHECKSUM_SALT_PLACEHOLDER");
                byte[] data = System.Text.Encoding.UTF8.GetBytes(eulaContentBuilder.ToString());

                string actualHashString = string.Empty;
                using (var sha1 = System.Security.Cryptography.SHA1.Create())
                {
                    byte[] hash = sha1.ComputeHash(data);
                    // Turns the hash bytes into lowercase hex with the dashes removed, e.g.
                    // "AB-01" becomes "ab01".
                    actualHashString = BitConverter.ToString(hash).Replace("-", "").ToLower();
                }

                // Ordinal, case-sensitive comparison, so the expected value must also be lowercase
                // hex to match.
                return actualHashString.Equals(expectedHashString);
            }
            catch (Exception ex)
            {
                HandleException.Process("FirmwareUpgradePage:VerifyEula", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs on the download thread: works out the expected firmware binary path and starts
        /// FirmwareUpgrade on another thread.
        /// </summary>
        private void StartUpgradeFirmware()
        {
            try
            {
                m_selectedFileName = Path.GetFileName(m_selectedFilePath);
                // Drops the last four characters, the ".zip" extension, e.g. "pkg.zip" gives
                // "pkg"; a name shorter than four characters throws and is logged below.
                string releaseFolder = m_selectedFileName.Substring(0, m_selectedFileName.Length - 4);

                // Builds the binary path as the TempUnzip folder under the temp folder followed by
                // the release folder and fw.bin, e.g. ".../TempUnzip/pkg" then "fw.bin".
                string fwBinaryFile = string.Format("{0}{1}",
                                                    Path.Combine(BluejaySettings.PathCollection.TempPath, @"TempUnzip/"),
                                                    Path.Combine(releaseFolder, @"fw.bin"));

                FirmwareUpgrade fwUpgrade = new FirmwareUpgrade();

                // The lambda reads m_selectedFileName when the new thread runs, not when it is
                // created.
                m_firmwareUpgradeThread = new Thread(() => fwUpgrade.UpgradeFirmware(m_selectedFilePath, fwBinaryFile, m_selectedFileName));
                m_firmwareUpgradeThread.Start();
            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError("8001", "FirmwareUpgradePage: StartDownloadFirmwareFile() - ", ex.Message);
            }
        }

        /// <summary>
        /// Registers UpdateUSBStorageChanged for the broker's USB storage change event, delivered
        /// through the user interface handler.
        /// </summary>
        private void AddEventSubscriptions()
        {
            CEventBroker.getInstance().AddSubscription("USBFileExplorer.USBStorageChanged",
                                                       this,
                                                       UpdateUSBStorageChanged,
                                                       new Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface());
        }

        /// <summary>
        /// Must match the topic and handler used in AddEventSubscriptions for the removal to take
        /// effect.
        /// </summary>
        private void RemoveEventSubscriptions()
        {
            CEventBroker.getInstance().RemoveSubscription("USBFileExplorer.USBStorageChanged",
                                                          this,
                                                          UpdateUSBStorageChanged);
        }

        /// <summary>
        /// Rebuilds the drive list and then refreshes the controls whenever the broker reports a
        /// USB storage change.
        /// </summary>
        private void UpdateUSBStorageChanged(object sender, EventArgs e)
        {
            USBStorageChangedEventArgs eventUsbStorageChanged = (USBStorageChangedEventArgs)e;
            InitFileFolderExplorer();
            UpdateUIOnUSBStorageChanged();
        }
        
        /// <summary>
        /// Clears the explorer and adds one root per USB disk the explorer currently reports.
        /// </summary>
        private void InitFileFolderExplorer()
        {
            ((Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer)colControls[FW_UPDATE_PANEL_FILE_EXPLORER]).Clear();

            foreach (var item in m_USBFileExplorer.USBDisk)
            {
                string disk = item;
                ((Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer)colControls[FW_UPDATE_PANEL_FILE_EXPLORER]).AddRoot(new string[] { disk });
            }
        }

        /// <summary>
        /// Refreshes visibility of the explorer, the info label and the update button from whether
        /// a USB drive is present.
        /// </summary>
        private void UpdateUIOnUSBStorageChanged()
        {
            if (m_USBFileExplorer == null)
                return;

            // The label text is always reset, but the label is shown only when no drive is
            // present.
            m_InfoText.MainText = TEXT_NO_USB;

            //Show the file explorer when a USB device is plugged in,
            //otherwise show the label "No USB"
            if (m_USBFileExplorer.IsUSBPluggedIn)
            {
                SetFileExplorerVisibility(true);
                SetErrorLblVisibiilty(false);

                // With a drive present the button is enabled at once;
                // FileExplorer_SelectedIndexChanged also enables it on a selection.
                UpdateControl(FirmwareUpgradePage.UPDATE_BUTTON, true, true);
            }
            else
            {
                SetErrorLblVisibiilty(true);

                // Without a drive the button stays visible but is enabled only in FTP mode, where
                // no USB selection is needed.
                UpdateControl(FirmwareUpgradePage.UPDATE_BUTTON, true, m_isFTPMode);
            }
        }

        /// <summary>
        /// Returns true when the path's extension matches an entry in m_fileFilterList, ignoring
        /// case.
        /// </summary>
        private bool VerifyFileExtension(string filePath)
        {
            string fileExtension = string.Empty;
            // Drops the first character before reading the extension, e.g. "/pkg.zip" becomes
            // "pkg.zip".
            filePath = filePath.Substring(1, filePath.Length - 1);
            // GetExtension returns the dot with it, e.g. ".zip", hence the trim that follows.
            fileExtension = Path.GetExtension(filePath);
            if (fileExtension.StartsWith("."))
                fileExtension = fileExtension.TrimStart(new char[] { '.' });
            foreach (string item in m_fileFilterList)
            {
                // Case-insensitive, so "ZIP" and "zip" both match.
                if (String.Compare(fileExtension, item, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Releases the USB explorer and both event hookups when the page is disposed.
        /// </summary>
        private void CleanUp()
        {
            if (m_USBFileExplorer != null)
            {
                m_USBFileExplorer.CleanUp();
                // Setting it to null makes UpdateUIOnUSBStorageChanged return early if it is
                // called later.
                m_USBFileExplorer = null;
            }

            ((Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer)colControls[FW_UPDATE_PANEL_FILE_EXPLORER]).UIFileExplorer_SelectedIndexChanged -= new EventHandler(FileExplorer_SelectedIndexChanged);
            // Unsubscribing by a new delegate works because delegates compare by target and
            // method.
            RemoveEventSubscriptions();
        }

        /// <summary>
        /// Shows or hides the container named FWUpgradeStatusPanel.
        /// </summary>
        private void EnableFirmwareUpdatePanel(bool isEnable)
        {
            ShowContainer("FWUpgradeStatusPanel", isEnable);
        }

        /// <summary>
        /// Enables the update button once the explorer has a selection; a cleared selection leaves
        /// it as it was.
        /// </summary>
        private void FileExplorer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (((Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer)colControls[FW_UPDATE_PANEL_FILE_EXPLORER]).SelectedIndex > -1)
            {
                UpdateControl(FirmwareUpgradePage.UPDATE_BUTTON, true, true);
            }
        }


        /// <summary>
        /// This event method will start the upgrade on firmware
        /// </summary>
        [EventSubscription("FirmwareUpgradePage.btnFwUpdate.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void Update_OnClick(object sender, EventArgs e)
        {
            // Click handler on the UI thread: checks the selection in USB mode, then starts the
            // license worker thread behind a progress dialog.
            bool status;
            try
            {
                // In FTP mode m_selectedFilePath was already set by the remote-control event, so
                // no selection check is done.
                if (m_isFTPMode)
                {
                    StaticControl.Instance.ShowProgressDialog();
                    m_showEulaThread = new Thread(() => ShowEULAStartFirmwareUpgrade());
                    m_showEulaThread.Start();
                }
                else
                {
                    // A SelectedIndex of -1 means no entry is chosen in the explorer.
                    if (colControls[FW_UPDATE_PANEL_FILE_EXPLORER].SelectedIndex == -1) // Check selection
                    {
                        ShowMessageBox("Please select a zip file for upgrade.", MessageBoxCaption.Information, MessageBoxIcon.None, Core.Forms.ButtonType.OK);
                    }
                    else
                    {
                        // Fills m_selectedFilePath and, on failure, m_errorMessage, which is shown
                        // next.
                        status = GetSelectedFilePath();
                        if (!status)
                        {
                            ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
                            return;
                        }

                        // The progress dialog opens before the worker starts; the worker closes it
                        // before showing the license.
                        StaticControl.Instance.ShowProgressDialog();
                        m_showEulaThread = new Thread(() => ShowEULAStartFirmwareUpgrade());
                        m_showEulaThread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unexpected errors are shown to the user and written to the debug log.
                ShowMessageBox("Error FirmwareUpdatePage: Update_OnClick : " + ex.Message, MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
                Core.Logger.DebugLogger.Instance.AddDebug(ex.ToString());
            }
        }

        /// <summary>
        /// This event method will goto System Setting window
        /// </summary>       
        [EventSubscription("FirmwareUpgradePage.btnCloseFwUpdate.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void CloseFWUpgradePage_OnClick(object sender, EventArgs e)
        {
            // Leaves this page by loading the SystemSettings form.
            base.LoadForm("SystemSettings");
        }

        /// <summary>
        /// Update the firmware update mode
        /// This method will be called when the controller send message to do the firmware update
        /// </summary>
        [EventSubscription("FirmwareUpdate.RemoteControl", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void FirmwareUpdateRemoteControlHandler(object sender, EventArgs e)
        {
            // Copies the mode and package path from the remote-control event, then retags and
            // re-enables the update button to match.
            FirmwareUpdateRemoteControlEvent firmwareUpdateEvent = (FirmwareUpdateRemoteControlEvent)e;
            m_isFTPMode = firmwareUpdateEvent.IsFTPMode;
            // In FTP mode this is the package path later opened by ShowEULAStartFirmwareUpgrade.
            m_selectedFilePath = firmwareUpdateEvent.FullPath;

            if (m_isFTPMode) //FTP mode
            {
                colControls[UPDATE_BUTTON].Tag = FIRMWARE_UPDATE_MODE_FTP;
                // FTP mode needs no USB drive, so the button is enabled at once.
                UpdateControl(UPDATE_BUTTON, true, true);
            }
            else
            {
                colControls[UPDATE_BUTTON].Tag = FIRMWARE_UPDATE_MODE_USB;
                // In USB mode the button is enabled only while a USB drive is plugged in.
                UpdateControl(UPDATE_BUTTON, true, m_USBFileExplorer.IsUSBPluggedIn);
            }
        }
    }
}
