/*
 * Runs a settings page that lets the user pick an XML calibration file from a USB drive and
 * install it as the instrument's stored calibration file. When the page receives data it wires the
 * list events, builds a USB file explorer, fills a drive list and a file view, and subscribes to
 * storage-change broadcasts that rebuild both. Each file selection is re-validated to enable the
 * Import button. Import loads and checks the file's content, then replaces the stored calibration
 * file, keeping a temporary backup that is copied back if the copy fails. Disposal releases the
 * explorer, the list handlers and the broker subscription.
 */
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.FileIO;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Directory = System.IO.Directory;
using System.Reflection;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    /// <summary>
    /// Summary description for ImportCalibrationFile.
    /// </summary>
    internal class ImportCalibrationFile : AppBase
    {
        #region Local Variables

        /// <summary>
        /// Supplies the list of USB drive roots and the plugged-in state. It is created by
        /// InitFileExplorer and set back to null by CleanUp, which is why
        /// UpdateUIOnUSBStorageChanged checks for null before using it.
        /// </summary>
        private USBFileExplorer m_USBFileExplorer;
        private FileFolderBrowserArguments m_filerFolderBrowserArgs;

        /// <summary>
        /// Holds the text of the last validation or import failure. GetSelectedFilePath and
        /// ImportFile write it, and Import_OnClick shows it to the user.
        /// </summary>
        private string m_errorMessage = String.Empty;
        /// <summary>
        /// Full path of the chosen file. It is set only while a file row is selected, and
        /// ImportFile reads it right after GetSelectedFilePath has refreshed it.
        /// </summary>
        private string m_selectedFilePath = String.Empty;
        /// <summary>
        /// The drive last pushed to the file view as its root, so that reselecting the same drive
        /// does not reload the view.
        /// </summary>
        private string m_selectedFolder = String.Empty;

        //possible files to import
        private string[] m_fileFilterList = new string[] { "xml" };

        #endregion

        #region Serializable Data
        #endregion

        #region constructor / destructor

        public ImportCalibrationFile() : base() { }
        #endregion

        #region Public Methods

        #region public override void OnLoad()
        public override void OnLoad()
        {
            base.OnLoad();
        }
        #endregion

        #region public override void OnDataFromPreviousForm()
        /// <summary>
        ///This method is invoked when this form is set to current form and 
        /// some data is passed with this form being set to current form
        /// </summary>
        /// <param name="objParams"></param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            base.OnDataFromPreviousForm();

            //Attach Event Handler
            (base.colControls["PanelSourceExplorer"] as UIScrollListBox).SelectedIndexChanged += new System.EventHandler(SourceExplorer_SelectedIndexChanged);
            (base.colControls["PanelFileExplorer"] as UIFileExplorer).UIFileExplorer_SelectedIndexChanged += new System.EventHandler(FileExplorer_SelectedIndexChanged);

            // The list handlers are attached above first, so any SelectedIndexChanged raised while
            // InitFileExplorer fills and selects the lists is handled by them.
            InitFileExplorer();

            base.colControls["PanelFileExplorer"].Focus();

            // Closes the shared progress dialog only after both lists are populated and focus is
            // set.
            StaticControl.Instance.CloseProgressDialog();
        }
        #endregion

        #region override public void OnDispose()
        override public void OnDispose()
        {
            // CleanUp still reads controls through colControls, so it runs before the base
            // disposal.
            CleanUp();

            base.OnDispose();
        }
        #endregion
        #endregion

        #region Private Methods

        #region private void InitFileExplorer()
        /// <summary>
        /// Steps run in a fixed order. The filter and USB browse arguments come first because the
        /// USBFileExplorer constructor takes them. The drive list and the file view can only be
        /// filled once that explorer exists to supply USBDisk.
        /// </summary>
        private void InitFileExplorer()
        {
            //prepare filter parameter string
            string searchStr = string.Empty;
            // Joins the filter entries into one string. With the single entry "xml" the loop runs
            // once and searchStr is just "xml".
            for (int i = 0; i < m_fileFilterList.Length; i++)
            {
                if (i == 0)
                    searchStr = m_fileFilterList[i];
                else
                    searchStr = searchStr + m_fileFilterList[i] + ",";
            }

            m_filerFolderBrowserArgs = new FileFolderBrowserArguments()
            {
                FilterList = searchStr,
                PathSelectionType = PathSelectionType.USB,
                BrowseSelectionType = BrowseSelectionType.UserSelection
            };
            (base.colControls["PanelFileExplorer"] as UIFileExplorer).ShowFolderOnly = false;
            (base.colControls["PanelFileExplorer"] as UIFileExplorer).Filter = m_fileFilterList;

            // Removing before adding keeps a second entry into this page from registering the
            // storage-change handler twice.
            RemoveEventSubscriptions();
            AddEventSubscriptions();
            m_USBFileExplorer = new USBFileExplorer(m_filerFolderBrowserArgs);
            InitSourceFolder();
            InitFileFolderExplorer();
            // Runs after both lists are filled, so the visibility and the Import button reflect
            // the drives just found.
            UpdateUIOnUSBStorageChanged();
        }
        #endregion


        #region Event Subscriptions

        #region private void AddEventSubscriptions()
        private void AddEventSubscriptions()
        {
            // Whenever the broker publishes "USBFileExplorer.USBStorageChanged",
            // UpdateUSBStorageChanged is called to rebuild the page for the new set of drives.
            CEventBroker.getInstance().AddSubscription("USBFileExplorer.USBStorageChanged", this, new EventHandler(UpdateUSBStorageChanged), new Handlers.UserInterface());
        }

        #endregion

        #region private void RemoveEventSubscriptions()
        private void RemoveEventSubscriptions()
        {
            // A new delegate for the same method and target compares equal to the one registered
            // in AddEventSubscriptions, which is what lets it identify that subscription.
            CEventBroker.getInstance().RemoveSubscription("USBFileExplorer.USBStorageChanged", this, new EventHandler(UpdateUSBStorageChanged));
        }
        #endregion

        #region private void UpdateUSBStorageChanged(object sender, EventArgs e)
        /// <summary>
        /// Repeats the same three steps that end InitFileExplorer. A drive inserted or removed
        /// while the page is open therefore re-populates both lists and re-evaluates the visibility
        /// and the Import button.
        /// </summary>
        private void UpdateUSBStorageChanged(object sender, EventArgs e)
        {
            USBStorageChangedEventArgs args = (USBStorageChangedEventArgs)e;
            InitSourceFolder();
            InitFileFolderExplorer();
            UpdateUIOnUSBStorageChanged();
        }
        #endregion

        #endregion

        #region private void InitFileFolderExplorer()
        /// <summary>
        /// Clears the file view and adds each USB drive as a root; with no drives the view stays
        /// empty.
        /// </summary>
        private void InitFileFolderExplorer()
        {
            // Load PanelFileExplorer view with the USB drives as roots
            (base.colControls["PanelFileExplorer"] as UIFileExplorer).Clear();
            foreach (string folder in m_USBFileExplorer.USBDisk)
            {
                (base.colControls["PanelFileExplorer"] as UIFileExplorer).AddRoot(folder);
            }

        }
        #endregion

        #region private void InitSourceFolder()
        /// <summary>
        /// Rebuilds the drive list with one item per USB disk and finishes by selecting index 0.
        /// Each item's Tag holds its drive path so the selection handler can recover it, and its
        /// text comes from DriveInfo.GetUSBRootDisplayName.
        /// </summary>
        private void InitSourceFolder()
        {
            int i = 0;
            string fileName = string.Empty;
            string imageName = string.Empty;
            // Icon paths are built as the assembly directory, then AppSetting.AppFolder, then the
            // relative image name.
            string strCurrDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            (base.colControls["PanelSourceExplorer"] as UIScrollListBox).Reset();  // Empty out list items
            foreach (string drive in m_USBFileExplorer.USBDisk)
            {
                // Only the first drive gets folder.png. With two drives, index 0 gets folder.png
                // and index 1 gets folder1.png.
                imageName = i == 0 ? "Images\\folder.png" : "Images\\folder1.png";
                fileName = Agilent.Instrumentation.Framework.Core.Settings.DriveInfo.GetUSBRootDisplayName(drive);
                UIScrollListBoxItem FileType = null;
                FileType = new UIScrollListBoxItem(strCurrDir + AppSetting.AppFolder + imageName,
                    fileName,
                    null,
                    null,
                    null);
                FileType.Tag = drive;
                FileType.ItemImage.Size = new Size(38, 38);
                (base.colControls["PanelSourceExplorer"] as UIScrollListBox).AddItem(FileType);
                i++;
            }
            (base.colControls["PanelSourceExplorer"] as UIScrollListBox).SelectedIndex = 0;
        }
        #endregion

        #region private void UpdateUIOnUSBStorageChanged()
        /// <summary>
        /// When a USB device is present, shows the drive list, file view and divider and hides the
        /// error label; otherwise it does the reverse. In either case it then refreshes the Import
        /// button.
        /// </summary>
        private void UpdateUIOnUSBStorageChanged()
        {
            if (m_USBFileExplorer == null)
                return;
            if (m_USBFileExplorer.IsUSBPluggedIn)
            {
                SetFileExplorerVisibility(true);
                SetErrorLblVisibiilty(false);
            }
            else
            {
                SetFileExplorerVisibility(false);
                SetErrorLblVisibiilty(true);
            }
            UpdateImportButton();
        }
        #endregion

        #region private void UpdateImportButton()
        /// <summary>
        /// Import is enabled only while GetSelectedFilePath accepts the current selection. That
        /// call also refreshes m_selectedFilePath and m_errorMessage as a side effect.
        /// </summary>
        private void UpdateImportButton()
        {
            if (GetSelectedFilePath())
                base.colControls["btnImport"].UIEnabled = true ;
            else
                base.colControls["btnImport"].UIEnabled = false;
        }
        #endregion

        #region private void SetErrorLblVisibiilty(bool isVisible)
        private void SetErrorLblVisibiilty(bool isVisible)
        {
            (base.colControls["ErrorLbl"]).UIVisible = isVisible ;
            
        }
        #endregion

        #region private void SetFileExplorerVisibility(bool isVisible)
        /// <summary>
        /// The divider is hidden together with both lists, so no part of the browser remains
        /// visible when no drive is present.
        /// </summary>
        private void SetFileExplorerVisibility(bool isVisible)
        {
            (base.colControls["PanelSourceExplorer"]).UIVisible = isVisible ;
            (base.colControls["PanelFileExplorer"]).UIVisible = isVisible ;
            (base.colControls["divider1"]).UIVisible = isVisible ;
        }
        #endregion

        #region private bool GetSelectedFilePath()
        /// <summary>
        /// Returns true when a file row is selected and its extension is in m_fileFilterList,
        /// storing the chosen path in m_selectedFilePath. When it returns false, m_errorMessage
        /// holds the reason.
        /// </summary>
        private bool GetSelectedFilePath()
        {
            // Cleared first so that a message left from an earlier check is not shown after a
            // success.
            m_errorMessage = string.Empty;
            int fileSelectedIndex = (base.colControls["PanelFileExplorer"] as UIFileExplorer).SelectedIndex;
            if (fileSelectedIndex < 0)
            {
                m_errorMessage = "Select a file to import.";
                return false;
            }
            else
            {
                m_selectedFilePath = (base.colControls["PanelFileExplorer"] as UIFileExplorer).CurrentDirectoryContent[fileSelectedIndex].Path;
                bool isFileExtensionValid = VerifyFileExtension(m_selectedFilePath);
                if (!isFileExtensionValid)
                {
                    // The array is passed as the format arguments, so only its first entry fills
                    // {0}. With "xml" the text reads "Select a file with file extension .xml.".
                    m_errorMessage = string.Format("Select a file with file extension .{0}.",(object[])m_fileFilterList);
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region private bool VerifyFileExtension(string filePath)
        /// <summary>
        /// Compares the path's extension against each allowed entry, ignoring case, so "DATA.XML"
        /// matches "xml".
        /// </summary>
        private bool VerifyFileExtension(string filePath)
        {
            string filExe = string.Empty;
            filePath = filePath.Substring(1, filePath.Length - 1);

            filExe = Path.GetExtension(filePath);

            // Path.GetExtension returns the extension with its dot, e.g. ".xml", which is trimmed
            // to "xml" to match the filter entries. A path with no extension yields an empty
            // string and matches nothing.
            if (filExe.StartsWith(".")) filExe = filExe.TrimStart(new char[] { '.' });

            foreach (string fileExt in m_fileFilterList)
            {
                if (string.Compare(filExe,fileExt,true) == 0)
                    return true;
            }
            return false;
        }
        #endregion

        #region private bool VerifyCalibrationFile(Calibration newCalibration)
        /// <summary>
        /// Accepts a loaded calibration only when Version is non-empty, all eight sections below
        /// are present, and the chiller board types, teach areas and zones each hold at least one
        /// entry. Any other result makes ImportFile reject the file.
        /// </summary>
        private bool VerifyCalibrationFile(Calibration newCalibration)
        {
            if (newCalibration == null) return false;
            if (string.IsNullOrEmpty(newCalibration.Version)) return false;
            if(newCalibration.GantryCalibration == null || 
                newCalibration.HSMCalibration == null ||
                newCalibration.Pipettor == null || 
                newCalibration.PowerMiscCalibration == null ||                 
                newCalibration.ThermalCyclerConfig == null || 
                newCalibration.ChillerBoardTypes == null || 
                newCalibration.TeachArea == null || 
                newCalibration.Zone == null)
            {
                return false;
            }
            if(newCalibration.ChillerBoardTypes.Count == 0 || 
                newCalibration.TeachArea.Count == 0 ||
                newCalibration.Zone.Count == 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region private bool ImportFile()
        /// <summary>
        /// Works in three stages: confirm the selection, load and check the file's content, then
        /// swap the file into CalibrationFileFullPath. Each stage returns false with m_errorMessage
        /// set when it fails. Success is logged as an event and returns true.
        /// </summary>
        private bool ImportFile()
        {
            Calibration newCalibration;
            bool isValid;
            try
            {
                isValid = GetSelectedFilePath();
                if (!isValid)
                {
                    return false;
                }

                try
                {
                    // Parsing errors are caught here and treated like failed content checks, so
                    // every unreadable or incomplete file ends with the same user message below.
                    newCalibration = ProtocolConfigurationUtility.LoadCalibration(m_selectedFilePath);
                    isValid = VerifyCalibrationFile(newCalibration);
                    if (!isValid)
                           ErrorLogger.Instance.AddError("8001", "ImportCalibrationFile.ImportFile", "Invalid calibration file content", LogType.Permanent);
                }
                catch (Exception ex)
                {
                    isValid = false;
                    HandleException.Process(String.Format("ImportCalibrationFile - {0},{1}",m_selectedFilePath,ex.Message));
                }

                if (!isValid)
                {
                    m_errorMessage = "File has an invalid format and cannot be imported.";
                    return false;
                }

                // The parsed object is used only for validation; the import itself copies the
                // selected file as it is on disk.
                newCalibration = null;
                // The current calibration is parked under this name in the temp folder while the
                // new file is copied in.
                string backupfilepath = PathCollection.TempPath + "Calibration.xml";
                //Perform import
                try
                {                    
                    if(!Directory.Exists(PathCollection.TempPath)) Directory.CreateDirectory(PathCollection.TempPath);
                    // Read-only flags are cleared on the target and on any old backup first,
                    // because File.Copy with overwrite and File.Delete throw on read-only files.
                    Agilent.Instrumentation.Framework.Core.FileIO.File.RemoveFileAttributes(PathCollection.CalibrationFileFullPath, FileAttributes.ReadOnly); 
                    if (System.IO.File.Exists(backupfilepath)) Agilent.Instrumentation.Framework.Core.FileIO.File.RemoveFileAttributes(backupfilepath, FileAttributes.ReadOnly);
                    if (System.IO.File.Exists(PathCollection.CalibrationFileFullPath))
                    {
                        // The backup is taken before deletion so that the catch block below has a
                        // copy to restore.
                        System.IO.File.Copy(PathCollection.CalibrationFileFullPath, backupfilepath, true);
                        System.IO.File.Delete(PathCollection.CalibrationFileFullPath);
                    }
                    System.IO.File.Copy(m_selectedFilePath, PathCollection.CalibrationFileFullPath, true);
                    // Cleared again because File.Copy carries the source file's attributes over to
                    // the copy.
                    Agilent.Instrumentation.Framework.Core.FileIO.File.RemoveFileAttributes(PathCollection.CalibrationFileFullPath, FileAttributes.ReadOnly);
                    // The backup is removed only once the new file is in place.
                    if (System.IO.File.Exists(backupfilepath)) System.IO.File.Delete(backupfilepath);
                }
                catch (Exception ex)
                {
                    HandleException.Process(String.Format("ImportCalibrationFile - Import file {0},{1}", m_selectedFilePath, ex.Message));
                    m_errorMessage = "Error importing calibartion file. Exception: " + ex.Message;                    
                    // Restores the previous calibration when a backup exists. If the failure came
                    // before the backup was written, nothing is restored.
                    if (System.IO.File.Exists(backupfilepath)) System.IO.File.Copy(backupfilepath, PathCollection.CalibrationFileFullPath, true);
                    return false;
                }

                #region Log Import New Calibration File
                EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "4003", "Imported new calibration file", "");
                #endregion

                return true;

            }
            catch (Exception ex)
            {
                // Covers failures outside the inner handlers, such as in GetSelectedFilePath, and
                // reports them through the same m_errorMessage path.
                m_errorMessage = "Error importing calibration file. Exception: " + ex.Message;
                return false;
            }
        }
        #endregion

        #region private void CleanUp()
        /// <summary>
        /// Releases the USB explorer and detaches both list handlers and the broker subscription. A
        /// null explorer, as after an earlier CleanUp, is skipped.
        /// </summary>
        private void CleanUp()
        {
            /// Clean up
            if (m_USBFileExplorer != null)
            {
                m_USBFileExplorer.CleanUp();
                m_USBFileExplorer = null;
            }

            // Remove event message handlers
            (base.colControls["PanelSourceExplorer"] as UIScrollListBox).SelectedIndexChanged -= new System.EventHandler(SourceExplorer_SelectedIndexChanged);
            (base.colControls["PanelFileExplorer"] as UIFileExplorer).UIFileExplorer_SelectedIndexChanged -= new System.EventHandler(FileExplorer_SelectedIndexChanged);
            RemoveEventSubscriptions();
        }
        #endregion


        #endregion

        #region Event Handlers

        // Event triggered when a source is selected
        #region private void SourceExplorer_SelectedIndexChanged(object sender, EventArgs e)
        private void SourceExplorer_SelectedIndexChanged(object sender, EventArgs e)
        {

            // Acts only on a real selection. Item selection is switched off while the icons are
            // rebuilt and switched back on at the end.
            if ((base.colControls["PanelSourceExplorer"] as UIScrollListBox).SelectedIndex > -1)
            {

                (base.colControls["PanelSourceExplorer"] as UIScrollListBox).EnableSelectItem = false;

                // get current selected 
                string selectedFolder = ((base.colControls["PanelSourceExplorer"] as UIScrollListBox).Items[(base.colControls["PanelSourceExplorer"] as UIScrollListBox).SelectedIndex].Tag).ToString();

                // Falls back to the item's visible text when its Tag converts to an empty string.
                if (string.IsNullOrEmpty(selectedFolder)) selectedFolder = (base.colControls["PanelSourceExplorer"] as UIScrollListBox).Items[(base.colControls["PanelSourceExplorer"] as UIScrollListBox).SelectedIndex].MainText;


                // Change icon (folder)
                string strCurrDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                // Marks the selected drive with folder_selected.png and gives every other drive
                // folder1.png, assigning only when the path differs. After a switch, the first
                // drive's folder.png is therefore replaced as well.
                foreach (UIScrollListBoxItem item in (base.colControls["PanelSourceExplorer"] as UIScrollListBox).Items)
                {
                    if ((base.colControls["PanelSourceExplorer"] as UIScrollListBox).Items.IndexOf(item) == (base.colControls["PanelSourceExplorer"] as UIScrollListBox).SelectedIndex)
                    {
                        item.ItemImage.Path = strCurrDir + AppSetting.AppFolder + "Images\\folder_selected.png";
                    }
                    else
                    {
                        if (item.ItemImage.Path != strCurrDir + AppSetting.AppFolder + "Images\\folder1.png")
                        {
                            item.ItemImage.Path = strCurrDir + AppSetting.AppFolder + "Images\\folder1.png";
                        }
                    }
                }

                // Resume UI
                (base.colControls["PanelSourceExplorer"] as UIScrollListBox).UISuspendLayout = false;

                if (!string.IsNullOrEmpty(selectedFolder))
                {
                    // The file view root is reassigned only when the drive differs from
                    // m_selectedFolder, so reselecting the current drive keeps the folder being
                    // browsed.
                    if (m_selectedFolder != selectedFolder)
                    {
                        m_selectedFolder = selectedFolder;
                        (base.colControls["PanelFileExplorer"] as UIFileExplorer).Root = selectedFolder;
                    }
                }

                (base.colControls["PanelSourceExplorer"] as UIScrollListBox).EnableSelectItem = true;
            }
        }
        #endregion

        // Event triggered when a file is selected
        #region private void FileExplorer_SelectedIndexChanged(object sender, EventArgs e)
        private void FileExplorer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection (index -1) leaves the Import button as it was.
            if ((base.colControls["PanelFileExplorer"] as UIFileExplorer).SelectedIndex > -1)
            {
                UpdateImportButton();
            }
        }
        #endregion

        #region Import pressed
        /// <summary>
        /// Bound through the broker attribute to the Import button's click. Either outcome shows a
        /// message box and releases ComponentLock; only a success returns to the previous page.
        /// </summary>
        [EventSubscription("ImportCalibrationFile.btnImport.Click", typeof(Handlers.UserInterface))]
        public void Import_OnClick(object sender, EventArgs e)
        {

            bool result = ImportFile();
            if (!result)
            {
                base.ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK, true, true);
                base.ComponentLock = false;

            }
            else
            {
                base.ShowMessageBox("The calibration file was successfully imported.", MessageBoxCaption.Information, MessageBoxIcon.Information, ButtonType.OK, true, true);
                base.ComponentLock = false;

                base.RequestPreviousPage();
            }
        }
        #endregion

        #region Close pressed
        /// <summary>
        /// Returns to the previous page without importing anything.
        /// </summary>
        [EventSubscription("ImportCalibrationFile.btnClose.Click", typeof(Handlers.UserInterface))]
        public void Close_OnClick(object sender, EventArgs e)
        {
            base.RequestPreviousPage();
        }
        #endregion

        #endregion

    }
}
