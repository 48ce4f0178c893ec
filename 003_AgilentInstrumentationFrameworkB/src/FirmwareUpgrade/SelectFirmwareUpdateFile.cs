/*
 * Runs a dialog form that lets the user pick a firmware upgrade zip from a USB drive and exposes
 * the chosen path to the caller. When the form receives data from the previous form, it builds the
 * file explorer, subscribes to USB storage change events and fills the explorer with one root per
 * USB disk. The explorer, the error label and the Select button are then shown or hidden according
 * to whether a drive is plugged in. Pressing Select checks the selection and its extension, and
 * the dialog closes with OK only if both checks pass. Closing or disposing the form releases the
 * USB explorer and the event subscription.
 */
using System;
using System.Threading;
using System.IO;
using System.Linq;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Agilent.Instrumentation.Framework.UI.UILabel;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.Bar;

namespace Agilent.Instrumentation.Framework.Bluejay.FirmwareUpgrade
{
     class SelectFirmwareUpdateFile : AppBase
    {
        #region Constants
        private const string SELECT_BUTTON = "btnSelect";
        private const string CANCEL_BUTTON = "btnCancel";
        private const string FIRMWARE_FILE_SELECT_EXPLORER = "PanelFileExplorer";
        /// <summary>
        /// The {0} placeholder is filled with the first entry of m_fileFilterList, because a
        /// string[] passed to String.Format binds as its params argument array. With the default
        /// list this reads "Select a file with file extension .zip."
        /// </summary>
        private const string TEXT_SELECT_CORRECT_FILE_EXTENSION = "Select a file with file extension .{0}.";
        #endregion

        #region Members
        /// <summary>
        /// Created in InitFileExplorer and set back to null in CleanUp. UpdateUIOnUSBStorageChanged
        /// checks it for null before using it.
        /// </summary>
        private USBFileExplorer m_USBFileExplorer = null;

        private FileFolderBrowserArguments m_fileFolderBrowserArgs;
        /// <summary>
        /// Decides in ChangeDisplayMode whether the explorer starts out visible.
        /// OnDataFromPreviousForm sets it to true each time before it is used.
        /// </summary>
        bool m_USBChecked = true;

        private String m_errorMessage = string.Empty;
        private String m_tempFilePath = PathCollection.TempPath;
        /// <summary>
        /// Extensions without the leading dot. VerifyFileExtension compares against them ignoring
        /// case, and the explorer control receives them as its Filter.
        /// </summary>
        string[] m_fileFilterList = { "zip" };
        #endregion

        #region Local variables
        string m_selectedFilePath = string.Empty;
        string m_selectedFile = string.Empty;
        string m_selectedFileName = string.Empty;
        string m_tempUnzipFilePath = Path.Combine(PathCollection.TempPath, "TempUnzip");
        object m_objBrowsePath = "";
        #endregion

        #region Member Functions

        /// <summary>
        /// Only forwards to the base load. Any exception is logged and does not propagate.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                base.OnLoad();

            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: OnLoad() - " + ex.Message);
            }
        }

        /// <summary>
        /// This is the real setup point for the form. It waits 200 ms so the UI can populate, then
        /// shows the explorer via ChangeDisplayMode before InitFileExplorer sets the final
        /// visibility based on whether a USB drive is present.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                base.OnDataFromPreviousForm();

                //Delay to populate UI
                System.Threading.Thread.Sleep(200);

                m_USBChecked = true;

                ChangeDisplayMode();
                InitFileExplorer();
            }

            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: OnDataFromPreviousForm() - " + ex.Message);
            }
        }

        /// <summary>
        /// Runs CleanUp before the base dispose, so the USB explorer and the broker subscription
        /// are released while the form still exists. CleanUp may already have run from CloseDialog,
        /// and its null check then skips the explorer part.
        /// </summary>
        public override void OnDispose()
        {
            try
            {
                CleanUp();
                base.OnDispose();
            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: OnDispose() - " + ex.Message);
            }
        }

    /// <summary>
    /// Setup order matters here. The control's filter is set first, then the subscription is added
    /// and the USBFileExplorer is built from the arguments. Only after that can the roots be filled
    /// and the visibility be updated, since both read m_USBFileExplorer.
    /// </summary>
    private void InitFileExplorer()
        {
            try
            {

                StaticControl.Instance.CloseProgressDialog();

                String extension = String.Empty;
                // With the default single-entry list the loop takes only the i == 0 branch, so
                // extension ends up as "zip".
                for (int i = 0; i < m_fileFilterList.Length; i++)
                {
                    if (i == 0)
                        extension = m_fileFilterList[i];
                    else
                        extension = extension + m_fileFilterList[i] + ",";
                }

                m_fileFolderBrowserArgs = new FileFolderBrowserArguments
                {
                    FilterList = extension,
                    PathSelectionType = PathSelectionType.USB,
                    BrowseSelectionType = BrowseSelectionType.UserSelection
                };

                // UserSelection lets the control list files as well as folders, because
                // ShowFolderOnly is false.
                if (m_fileFolderBrowserArgs.BrowseSelectionType == BrowseSelectionType.UserSelection)
                    ((UIFileExplorer)base.colControls[FIRMWARE_FILE_SELECT_EXPLORER]).ShowFolderOnly = false;
                ((UIFileExplorer)base.colControls[FIRMWARE_FILE_SELECT_EXPLORER]).Filter = m_fileFilterList;

                AddEventSubscriptions();
                m_USBFileExplorer = new USBFileExplorer(m_fileFolderBrowserArgs);
                InitFileFolderExplorer();
                UpdateUIOnUSBStorageChanged();
            }

            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: InitFileExplorer() - " + ex.Message);
            }
        }

        private void AddEventSubscriptions()
        {
            // The topic string must match the one in RemoveEventSubscriptions exactly, or the
            // handler stays registered after the form closes. The UserInterface handler type is
            // passed to the broker along with the callback.
            CEventBroker.getInstance().AddSubscription("USBFileExplorer.USBStorageChanged", this, UpdateUSBStorageChanged, new Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface());
        }

        private void RemoveEventSubscriptions()
        {
            CEventBroker.getInstance().RemoveSubscription("USBFileExplorer.USBStorageChanged", this, UpdateUSBStorageChanged);
        }

        /// <summary>
        /// Called through the broker when USB storage changes. It rebuilds the roots from the
        /// current disk list and then updates visibility. If e is not USBStorageChangedEventArgs,
        /// the cast throws and the exception is logged.
        /// </summary>
        private void UpdateUSBStorageChanged(object sender, EventArgs e)
        {
            try
            {
                USBStorageChangedEventArgs args = (USBStorageChangedEventArgs)e;
                InitFileFolderExplorer();
                UpdateUIOnUSBStorageChanged();

            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: UpdateUSBStorageChanged() - " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the control and then adds the paths in m_USBFileExplorer.USBDisk one at a time,
        /// each as its own root. With no disks, the control stays empty.
        /// </summary>
        private void InitFileFolderExplorer()
        {
            try
            {
                ((UIFileExplorer)base.colControls[FIRMWARE_FILE_SELECT_EXPLORER]).Clear();

                foreach (string path in m_USBFileExplorer.USBDisk)
                {
                    ((UIFileExplorer)base.colControls[FIRMWARE_FILE_SELECT_EXPLORER]).AddRoot(new string[] { path });
                }

            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: InitFileFolderExplorer() - " + ex.Message);
            }
        }

        /// <summary>
        /// When a drive is plugged in, this shows the explorer, hides the error label and enables
        /// Select. When none is plugged in, it does the reverse. It does nothing until the USB
        /// explorer exists.
        /// </summary>
        private void UpdateUIOnUSBStorageChanged()
        {
            try
            {
                if (m_USBFileExplorer == null)
                    return;

                if (m_USBFileExplorer.IsUSBPluggedIn)
                {
                    SetFileExplorerVisibility(true);
                    SetErrorVisibiilty(false);
                    UpdateSelectButton(true);
                }
                else
                {
                    SetFileExplorerVisibility(false);
                    SetErrorVisibiilty(true);
                    UpdateSelectButton(false);
                }

            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: UpdateUIOnUSBStorageChanged() - " + ex.Message);
            }
        }

        private void UpdateSelectButton(bool isEnabled)
        {
            try
            {
                base.colControls[SELECT_BUTTON].UIEnabled = isEnabled;
            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: UpdateSelectButton() - " + ex.Message);
            }
        }

        private void SetErrorVisibiilty(bool isVisible)
        {
            try
            {
                // The "Error" control is looked up by a literal key, not by a constant.
                base.colControls["Error"].Visible = isVisible;

            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: SetErrorVisibiilty() - " + ex.Message);
            }
        }

        private void SetFileExplorerVisibility(bool isVisible)
        {
            try
            {
                base.colControls[FIRMWARE_FILE_SELECT_EXPLORER].Visible = isVisible;

            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: SetFileExplorerVisibility() - " + ex.Message);
            }
        }

        /// <summary>
        /// With m_USBChecked true this shows the explorer, hides the error label and leaves the
        /// Select button as it was. Select is disabled only when the flag is false.
        /// </summary>
        private void ChangeDisplayMode()
        {
            try
            {
                SetFileExplorerVisibility(m_USBChecked);
                SetErrorVisibiilty(false);
                if (!m_USBChecked)
                    UpdateSelectButton(false);

            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: ChangeDisplayMode() - " + ex.Message);
            }
        }

        /// <summary>
        /// Releases the USB explorer and nulls the field so a second call skips it, then drops the
        /// broker subscription.
        /// </summary>
        private void CleanUp()
        {
            try
            {
                if (m_USBFileExplorer != null)
                {
                    m_USBFileExplorer.CleanUp();
                    m_USBFileExplorer = null;
                }

                RemoveEventSubscriptions();
            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: CleanUp() - " + ex.Message);
            }


        }

        /// <summary>
        /// Returns true and stores the path in m_selectedFilePath when the selection is valid for
        /// the current browse mode. Otherwise it sets m_errorMessage for the caller to display and
        /// returns false. An exception is logged and also yields false.
        /// </summary>
        private bool GetSelectedFilePath()
        {
            int index = 0;
            bool isFileExtensionValid = false;

            try
            {
                switch (m_fileFolderBrowserArgs.BrowseSelectionType)
                {
                    case BrowseSelectionType.File:
                    case BrowseSelectionType.UserSelection:
                        
                        m_errorMessage = string.Empty;
                        index = ((UIFileExplorer)base.colControls[FIRMWARE_FILE_SELECT_EXPLORER]).SelectedIndex;

                        // A negative index means nothing is selected in the explorer.
                        if (index < 0)
                        {
                            m_errorMessage = "Select a file.";
                            return false;
                        }

                        // The index is the position within CurrentDirectoryContent, so it refers
                        // to the directory that is currently open.
                        m_selectedFilePath = ((UIFileExplorer)base.colControls[FIRMWARE_FILE_SELECT_EXPLORER]).CurrentDirectoryContent[index].Path;

                        isFileExtensionValid = VerifyFileExtension(m_selectedFilePath);
                        if (!isFileExtensionValid)
                        {
                            m_errorMessage = String.Format(TEXT_SELECT_CORRECT_FILE_EXTENSION,
                                m_fileFilterList);
                            return false;
                        }

                      break;

                    // In folder mode m_selectedFilePath keeps the folder path. The first *.zip
                    // found in that folder is stored separately in m_selectedFile, with a leading
                    // backslash.
                    case BrowseSelectionType.Folder:
                        
                         m_errorMessage = string.Empty;
                        index = ((UIFileExplorer)base.colControls[FIRMWARE_FILE_SELECT_EXPLORER]).SelectedIndex;

                        if (index < 0)
                        {
                            m_errorMessage = "Select a folder.";
                            return false;
                        }
                        m_selectedFilePath = ((UIFileExplorer)base.colControls[FIRMWARE_FILE_SELECT_EXPLORER]).CurrentDirectoryContent[index].Path;

                        var files = Directory.GetFiles(m_selectedFilePath, "*.zip");

                        string[] fileList = files.Select(path => Path.GetFileName(path)).ToArray();
                        if (fileList.Length > 0)
                        {
                            // The leading backslash joins the file name to the folder path in the
                            // check below. For example, "E:\fw" plus "\a.zip" gives "E:\fw\a.zip".
                            m_selectedFile = "\\" + fileList[0];//Select 1st file                    
                        }
                        else
                        {
                            m_errorMessage = String.Format(TEXT_SELECT_CORRECT_FILE_EXTENSION,
                                m_fileFilterList);
                            return false;
                        }

                        isFileExtensionValid = VerifyFileExtension(m_selectedFilePath + m_selectedFile);
                        if (!isFileExtensionValid)
                        {
                            m_errorMessage = String.Format(TEXT_SELECT_CORRECT_FILE_EXTENSION,
                                m_fileFilterList);
                            return false;
                        }

                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: GetSelectedFilePath() - " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true when the path's extension, without its dot, matches any filter entry
        /// ignoring case. For example, "X:\FW.ZIP" gives "ZIP", which matches "zip". An empty path
        /// makes Substring throw, which is logged and returns false.
        /// </summary>
        private bool VerifyFileExtension(string filePath)
        {
            try
            {
                String extn = string.Empty;

                //remove extra \ in substring
                filePath = filePath.Substring(1, filePath.Length - 1);
                extn = Path.GetExtension(filePath);
                if (extn.StartsWith("."))
                    extn = extn.TrimStart('.');

                foreach (String validExtn in this.m_fileFilterList)
                {
                    if (0 == String.Compare(extn, validExtn, true))
                        return true;
                }

            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: VerifyFileExtension() - " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Cleans up before closing, so the subscription is gone by the time the caller reads the
        /// result. The DialogResult is OK when isOK is true and Cancel when it is false.
        /// </summary>
        private void CloseDialog(bool isOK)
        {
            try
            {
                CleanUp();

                if (isOK)
                    base.CloseDialog(System.Windows.Forms.DialogResult.OK);
                else
                    base.CloseDialog(System.Windows.Forms.DialogResult.Cancel);
            }
            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile: CloseDialog() - " + ex.Message);
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The broker topic is built from the form name and the button constant, so renaming
        /// SELECT_BUTTON changes the topic this handler listens on.
        /// </summary>
        [EventSubscription("SelectFirmwareUpdateFile." + SELECT_BUTTON + ".Click", typeof(Handlers.UserInterface))]
        public void Select_OnClick(object sender, EventArgs e)
        {
            // A quick guard that shows an information box instead of running the full validation
            // when nothing is selected. GetSelectedFilePath repeats a similar check with its own
            // message.
            if (base.colControls[FIRMWARE_FILE_SELECT_EXPLORER].SelectedIndex == -1)
            {
                base.ShowMessageBox("Please select a zip file for upgrade.", MessageBoxCaption.Information, System.Windows.Forms.MessageBoxIcon.None, ButtonType.One);
                return;
            }

            try
            {
                // On failure the dialog stays open and shows m_errorMessage as set by the
                // validation, so the user can pick again.
                bool isSuccess = GetSelectedFilePath();

                if (!isSuccess)
                {
                    base.ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, System.Windows.Forms.MessageBoxIcon.Error, ButtonType.One);
                    return;
                }
                CloseDialog(true);
            }

            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile:Selec_OnClick", ex);
            }
        }

        /// <summary>
        /// Closes with DialogResult.Cancel and never runs any validation.
        /// </summary>
        [EventSubscription("SelectFirmwareUpdateFile." + CANCEL_BUTTON + ".Click", typeof(Handlers.UserInterface))]
        public void Cancel_OnClick(object sender, EventArgs e)
        {
            try
            {
                CloseDialog(false);
            }

            catch (Exception ex)
            {
                HandleException.Process("SelectFirmwareUpdateFile.Cancel_OnClick", ex);
            }
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Set only by GetSelectedFilePath, so it is empty until Select succeeds. In folder mode it
        /// holds the folder, not the zip inside it.
        /// </summary>
        public String SelectedFilePath
        {
            get
            {
                return m_selectedFilePath;
            }
        }
        /// <summary>
        /// Each read recomputes the name from SelectedFilePath and caches it in m_selectedFileName.
        /// For "E:\fw\a.zip" the result is "a.zip". An empty path gives an empty name.
        /// </summary>
        public String SelectedFileName
        {
            get
            {
                return m_selectedFileName = Path.GetFileName(m_selectedFilePath);
            }
        }
        #endregion
    }
}
