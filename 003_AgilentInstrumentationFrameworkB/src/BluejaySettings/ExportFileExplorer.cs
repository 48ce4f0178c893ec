/*
 * Lets the user pick a run-data or log source folder, browse the subfolders under it, and export
 * either the chosen subfolder or every usable source folder to USB storage. OnLoad binds the named
 * controls and subscribes to the broker's USB-change topic and to both panels' selection events.
 * OnDataFromPreviousForm then creates the USB explorer and fills the source list. Choosing a
 * source sets the folder panel's Root and clears m_selectedFolder, and choosing a subfolder stores
 * its path; both refresh the button states. The export buttons validate paths and hand a
 * label-to-path dictionary to the "ExportToUSB" dialog, and OnDispose removes every subscription
 * made in OnLoad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Instrumentation.Framework.UI.UILabel;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;


namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    /// <summary>
    /// Export screen whose state lives in the m_ fields below; every public and handler method
    /// catches its own exceptions and passes them to HandleException.Process instead of rethrowing.
    /// </summary>
    class ExportFileExplorer : AppBase
    {
        #region Controls
        /// <summary>
        /// Set by ValidateSelection and by the catch block in USB_OnClick. USB_OnClick shows it in
        /// a message box whenever it is non-empty after the attempt.
        /// </summary>
        private string m_errorMessage = string.Empty;
        /// <summary>
        /// Full path of the subfolder picked in the folder panel. It is reset to empty each time a
        /// source is chosen, so a path from a previous source is not exported.
        /// </summary>
        private string m_selectedFolder = string.Empty;
        /// <summary>
        /// Display text of the chosen source item, used as the dictionary key when exporting a
        /// single folder.
        /// </summary>
        private string m_selectedSourceFolder = string.Empty;

        private UIScrollListBox m_panelSourceExplorer = null;
        private UIFileExplorer m_panelFolderExplorer = null;
        private UIButton m_btnUSB = null;
        private UIButton m_btnAll = null;
        #endregion

        /// <summary>
        /// Labels shown in the source list and used as dictionary keys in InitPanelFolderExplorer,
        /// so they must stay distinct or Dictionary.Add throws.
        /// </summary>
        private const string DEBUG_LOG = "Debug Log";
        private const string ERROR_LOG = "Error Log";
        private const string SYSTEM_LOG = "System Log";
        private const string PCR_RUNTIME_LOG = "Runtime Info Log";
        private const string RAW_DATA_LOG = "Raw Data Log";
        private const string SELF_TEST_LOG = "Self Test Log";
        private const string EXPORT_EXCEPTION = "Error exporting folder. Exception: {0}";

        /// <summary>
        /// Created in InitUIControls and released in CleanUp. It is null before and after that,
        /// which UpdateUIOnUSBStorageChanged checks.
        /// </summary>
        private USBFileExplorer m_USBFileExplorer;
        private FileFolderBrowserArguments m_fileFolderBrowserArgs;
        /// <summary>
        /// Base path for the list icons; each icon name below starts with "/" and is appended to
        /// it.
        /// </summary>
        private string m_imageFolderPath = string.Format("{0}{1}", PathCollection.CurrentAppPath, PathCollection.ImagePath);

        #region Public Methods

        public override void OnLoad()
        {
            try
            {
                // Controls are looked up by name and cast. A missing key or wrong type throws, and
                // the catch below then skips the remaining subscriptions.
                m_panelSourceExplorer = (UIScrollListBox)base.colControls["PanelSourceExplorer"];
                m_panelFolderExplorer = (UIFileExplorer)base.colControls["PanelFolderExplorer"];
                m_btnUSB = (UIButton)base.colControls["btnUSB"];
                m_btnAll = (UIButton)base.colControls["btnAll"];

                // CleanUp must remove this subscription with the same topic, subscriber and
                // handler.
                CEventBroker.getInstance().AddSubscription("USBFileExplorer.USBStorageChanged", this,
                    new EventHandler(UpdateUSBStorageChanged), new Handlers.UserInterface());

                m_panelSourceExplorer.SelectedIndexChanged += new EventHandler(SourceExplorer_SelectedIndexChanged);
                m_panelFolderExplorer.UIFileExplorer_SelectedIndexChanged += new EventHandler(FolderExplorer_SelectedIndexChanged);

                // The base load runs only after the controls and handlers are wired.
                base.OnLoad();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - OnLoad()", ex.Message));
            }
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                base.OnDataFromPreviousForm();

                // InitUIControls catches its own exceptions, so the progress dialog below is still
                // closed if it fails.
                InitUIControls();

                StaticControl.Instance.CloseProgressDialog();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - OnDataFromPreviousForm()", ex.Message));
            }
        }

        public override void OnDispose()
        {
            try
            {
                // Handlers are detached before the base disposal, while the panel fields still
                // refer to live controls.
                CleanUp();

                base.OnDispose();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - OnDispose()", ex.Message));
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Exports only the subfolder currently selected in the folder panel, under the chosen
        /// source's label.
        /// </summary>
        [EventSubscription("ExportFileExplorer.btnUSB.Click", typeof(Handlers.UserInterface))]
        public void USB_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // The lock is held during validation and released before the dialog opens. The
                // finally block clears it again so no path leaves it set.
                base.ComponentLock = true;

                // A full check also requires a folder-panel selection and non-empty name and path.
                // A failure leaves m_errorMessage set for the finally block to show.
                if (ValidateSelection(m_selectedSourceFolder, m_selectedFolder, true) == true)
                {
                    base.ComponentLock = false;

                    // Passes a one-entry dictionary of source label to subfolder path, plus the
                    // subfolder's last path segment as a title; for example "/App/RunData/user1"
                    // yields "user1".
                    base.LoadDialog("ExportToUSB", new object[] { 
                        new Dictionary<string, string>() { { m_selectedSourceFolder, m_selectedFolder } }, 
                        new DirectoryInfo(m_selectedFolder).Name
                    });
                }
            }
            catch (Exception ex)
            {
                m_errorMessage = string.Format(EXPORT_EXCEPTION, ex.Message);
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - USB_OnClick()", ex.Message));
            }
            finally
            {
                base.ComponentLock = false;

                // ValidateSelection clears m_errorMessage before checking, so only a failure from
                // this click (or an exception set above) produces the message box.
                if (!string.IsNullOrEmpty(m_errorMessage))
                {
                    base.ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
                }
            }
        }

        /// <summary>
        /// Exports every source-list entry whose folder exists and contains at least one file
        /// somewhere in its tree.
        /// </summary>
        [EventSubscription("ExportFileExplorer.btnAll.Click", typeof(Handlers.UserInterface))]
        public void All_OnClick(Object sender, EventArgs e)
        {
            Dictionary<string, string> selectedFolders = new Dictionary<string, string>();
            try
            {
                base.ComponentLock = true;

                foreach (UIScrollListBoxItem item in m_panelSourceExplorer.Items)
                {
                    // The partial check skips the selection and null tests. Failing entries are
                    // silently left out; the m_errorMessage they set is not shown here.
                    if (ValidateSelection(item.MainText, item.Tag.ToString(), false) == true)
                    {
                        selectedFolders.Add(item.MainText, item.Tag.ToString());
                    }
                }
                base.ComponentLock = false;

                // The dialog is opened with whichever entries passed, which can be none, and is
                // titled "All".
                base.LoadDialog("ExportToUSB", new object[] { selectedFolders, "All" });
            }
            catch (Exception ex)
            {
                base.ComponentLock = false;
                HandleException.Process(string.Format("ExportFileExplorer.cs - All_OnClick(): {0}", ex.Message));
                base.ShowMessageBox(string.Format(EXPORT_EXCEPTION, ex.Message), MessageBoxCaption.Error, MessageBoxIcon.Error, Core.Forms.ButtonType.OK);
            }
            finally
            {
                selectedFolders.Clear();
                selectedFolders = null;
            }
        }

        [EventSubscription("ExportFileExplorer.btnClose.Click", typeof(Handlers.UserInterface))]
        public void Close_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // Navigates back to the page that opened this screen.
                base.RequestPreviousPage();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - Close_OnClick()", ex.Message));
            }
        }
        #endregion

        #region Class Methods

        private void InitUIControls()
        {
            try
            {
                // A new USB explorer is built each time data arrives from the previous form.
                m_USBFileExplorer = new USBFileExplorer(m_fileFolderBrowserArgs);

                // The panels are filled before the button refresh, so enablement reflects the
                // initial selection.
                InitPanelFolderExplorer();
                UpdateUIOnUSBStorageChanged();

                m_panelFolderExplorer.Focus();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - InitFolderExplorer()", ex.Message));
            }
        }

        /// <summary>
        /// Broker callback for USB insertion or removal; it only recomputes which export buttons
        /// are enabled.
        /// </summary>
        private void UpdateUSBStorageChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateUIOnUSBStorageChanged();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - UpdateUSBStorageChanged()", ex.Message));
            }
        }

        /// <summary>
        /// Builds the label-to-path map of export sources according to the current user's access
        /// level, then loads it into the source list.
        /// </summary>
        private void InitPanelFolderExplorer()
        {
            try
            {
                Dictionary<string, string> folderInfo = new Dictionary<string, string>();

                // Standard users get only their own RunData subfolder, and only when it exists on
                // disk.
                if (UserManagement.Instance.CurrentUser.AccessLevel == AccessLevel.Standard)
                {
                    string logSessionPath = string.Format("{0}/RunData/{1}", AppSetting.AppRootFolder, UserManagement.Instance.CurrentUser.Username);
                    if (Directory.Exists(logSessionPath))
                    {
                        folderInfo.Add("Post run data", logSessionPath);
                    }
                }
                else 
                {
                    // Other levels get the whole RunData root. Advanced users also have filtering
                    // turned on, with the default service user's RunData path added to the folder
                    // panel's filter list.
                    folderInfo.Add("Post run data", string.Format("{0}/RunData", AppSetting.AppRootFolder));
                    if (UserManagement.Instance.CurrentUser.AccessLevel == AccessLevel.Advanced)
                    { 
                        m_panelFolderExplorer.FilterFolder = true;
                        m_panelFolderExplorer.FilterFolderList.Add(string.Format("RunData/{0}", UserManagement.Instance.DefaultServiceUserName));
                    }
                }

                // These entries are added whether or not the directories exist; a missing one
                // still appears and is rejected later by ValidateSelection.
                folderInfo.Add(SYSTEM_LOG, string.Format("{0}/EventLog", AppSetting.AppRootFolder));
                folderInfo.Add(ERROR_LOG, string.Format("{0}/ErrorLog", AppSetting.AppRootFolder));
                folderInfo.Add(DEBUG_LOG, DebugLogger.LOG_DIRECTORY);
                folderInfo.Add(RAW_DATA_LOG, string.Format("{0}/RawDataLog", AppSetting.AppRootFolder));
                folderInfo.Add(SELF_TEST_LOG, PathCollection.SelfTestLogPath);
                folderInfo.Add(PCR_RUNTIME_LOG, PathCollection.PCRRuntimeInfoLogPath);
                // The diagnostic entry is listed only when its directory exists.
                if (Directory.Exists(PathCollection.DiagnosticPath))
                {
                    folderInfo.Add("Diagnostic Report", PathCollection.DiagnosticPath);
                }

                // The folder panel is reset and set to show folders only before the sources are
                // loaded.
                m_panelFolderExplorer.Clear();
                m_panelFolderExplorer.ShowFolderOnly = true;
                InitSourceFolders(folderInfo);

                folderInfo.Clear();
                folderInfo = null;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - InitPanelFolderExplorer()", ex.Message));
            }
        }

        /// <summary>
        /// Adds one list item per map entry, with the label as text and the path stored in Tag.
        /// </summary>
        private void InitSourceFolders(Dictionary<string, string> folderInfo)
        {
            try
            {
                string folderImagePath = "/folder.png";
                UIScrollListBoxItem item = null;
                string imagePath = string.Format("{0}{1}", m_imageFolderPath, folderImagePath);

                foreach (KeyValuePair<string, string> folder in folderInfo)
                {
                    item = new UIScrollListBoxItem(imagePath, folder.Key, null, null, null);
                    // Tag holds the path that the selection handler and All_OnClick later read
                    // with ToString.
                    item.Tag = folder.Value;
                    item.ItemImage.Size = new System.Drawing.Size(38, 38);
                    m_panelSourceExplorer.AddItem(item);
                }
                // Selects the first item. The map always holds at least six entries, so index 0
                // exists.
                m_panelSourceExplorer.SelectedIndex = 0;

                item = null;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - InitSourceFolders()", ex.Message));
            }
        }

        /// <summary>
        /// Enablement rules: with no USB storage both buttons are off; with USB, "All" is on and
        /// the single-folder button is on only while the folder panel has a selection.
        /// </summary>
        private void UpdateUIOnUSBStorageChanged()
        {
            try
            {
                if (m_USBFileExplorer == null)
                {
                    return;
                }

                if (m_USBFileExplorer.IsUSBPluggedIn)
                {
                    m_btnAll.UIEnabled = true;

                    if (m_panelFolderExplorer.SelectedIndex >= 0) // one folder is selected
                    {
                        m_btnUSB.UIEnabled = true;
                    }
                    else
                    {
                        m_btnUSB.UIEnabled = false;
                    }
                }
                else
                {
                    m_btnAll.UIEnabled = false;
                    m_btnUSB.UIEnabled = false;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - UpdateUIOnUSBStorageChanged()", ex.Message));
            }
        }

        /// <summary>
        /// Returns whether a folder may be exported and leaves a user-facing reason in
        /// m_errorMessage when it may not. isFullCheck adds the selection, name and path tests used
        /// for single-folder export.
        /// </summary>
        private bool ValidateSelection(string folderName, string folderPath, bool isFullCheck)
        {
            m_errorMessage = string.Empty;
            if (isFullCheck == true)
            {
                int index = 0;
                // Invoke runs the read on the control's thread and waits for it, so index holds
                // the panel's SelectedIndex before the test below.
                m_panelFolderExplorer.Invoke(new Action(() =>
                {
                    index = m_panelFolderExplorer.SelectedIndex;
                }));

                if (index < 0)
                {
                    m_errorMessage = "Select the folder to be exported.";
                    DebugLogger.Instance.AddDebug("Export Folder: No folder is selected.");

                    return false;
                }

                if (string.IsNullOrEmpty(folderName))
                {
                    m_errorMessage = "Invalid folder name.";
                    DebugLogger.Instance.AddDebug("Export Folder: Folder name is null or empty.");

                    return false;
                }

                if (string.IsNullOrEmpty(folderPath))
                {
                    m_errorMessage = "Invalid folder path.";
                    DebugLogger.Instance.AddDebug("Export Folder: Folder path is null or empty.");

                    return false;
                }
            }

            // The debug log directory, matched by exact string, skips the existence and emptiness
            // tests. Any other spelling of that path is still tested.
            if (folderPath != DebugLogger.LOG_DIRECTORY)
            {
                if (!Directory.Exists(folderPath))
                {
                    m_errorMessage = "Invalid folder path.";
                    DebugLogger.Instance.AddDebug(string.Format("Export Folder: {0} does not exist.", folderPath));

                    return false;
                }
                else if (IsDirectoryEmpty(folderPath))
                {
                    m_errorMessage = "Empty folder is selected.";
                    DebugLogger.Instance.AddDebug(string.Format("Export Folder: {0} does not have any files.", folderPath));

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when no file exists anywhere under the path. For example, a folder holding
        /// only empty subfolders counts as empty, but one file three levels down makes it
        /// non-empty.
        /// </summary>
        private bool IsDirectoryEmpty(string selectedPath)
        {
            string[] dirs = Directory.GetDirectories(selectedPath);
            string[] files = Directory.GetFiles(selectedPath);

            if (files.Length > 0)
            {
                return false;
            }

            if (dirs.Length > 0)
            {
                foreach (string folder in dirs)
                {
                    if (!IsDirectoryEmpty(folder))
                        return false;
                }
            }

            return true;
        }

        private void CleanUp()
        {
            try
            {
                // The null check and reset make a second CleanUp call skip the USB explorer.
                if (m_USBFileExplorer != null)
                {
                    m_USBFileExplorer.CleanUp();
                    m_USBFileExplorer = null;
                }

                CEventBroker.getInstance().RemoveSubscription("USBFileExplorer.USBStorageChanged", this,
                    new EventHandler(UpdateUSBStorageChanged));

                // Removing with a new delegate works because delegates compare equal by target and
                // method.
                m_panelSourceExplorer.SelectedIndexChanged -= new EventHandler(SourceExplorer_SelectedIndexChanged);
                m_panelFolderExplorer.UIFileExplorer_SelectedIndexChanged -= new EventHandler(FolderExplorer_SelectedIndexChanged);
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - CleanUp()", ex.Message));
            }
        }

        /// <summary>
        /// Switches the folder panel to the chosen source, updates the icons and refreshes the
        /// buttons.
        /// </summary>
        private void SourceExplorer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The previously picked subfolder belongs to the old source, so it is dropped
                // before the root changes.
                m_selectedFolder = string.Empty;

                if (m_panelSourceExplorer.SelectedIndex > -1)
                {
                    // Item selection is turned off while the icons and root are updated and turned
                    // back on at the end of this branch.
                    m_panelSourceExplorer.EnableSelectItem = false;

                    m_selectedSourceFolder = m_panelSourceExplorer.Items[m_panelSourceExplorer.SelectedIndex].MainText;

                    string newExplorerPath = m_panelSourceExplorer.Items[m_panelSourceExplorer.SelectedIndex].Tag.ToString();
                    // When an item has no path in Tag, its label is used as the root path instead.
                    if (string.IsNullOrEmpty(newExplorerPath))
                    {
                        newExplorerPath = m_panelSourceExplorer.Items[m_panelSourceExplorer.SelectedIndex].MainText;
                    }

                    string folderImagePath = "/folder1.png";
                    string folderSelectedImagePath = "/folder_selected.png";

                    // Layout is suspended so the icon swaps below are applied together.
                    m_panelSourceExplorer.UISuspendLayout = true;
                    foreach (UIScrollListBoxItem item in m_panelSourceExplorer.Items)
                    {
                        // The selected item gets the highlighted icon, and other items are set to
                        // folder1.png only when they differ. Items still showing the initial
                        // folder.png are replaced on the first selection.
                        if (m_panelSourceExplorer.Items.IndexOf(item) == m_panelSourceExplorer.SelectedIndex)
                        {
                            item.ItemImage.Path = string.Format("{0}{1}", m_imageFolderPath, folderSelectedImagePath);
                        }
                        else
                        {
                            if (item.ItemImage.Path != string.Format("{0}{1}", m_imageFolderPath, folderImagePath))
                            {
                                item.ItemImage.Path = string.Format("{0}{1}", m_imageFolderPath, folderImagePath);
                            }
                        }
                    }
                    m_panelSourceExplorer.UISuspendLayout = false;

                    if (!string.IsNullOrEmpty(newExplorerPath))
                    {
                        // Root is reassigned only when it changes, so choosing the same source
                        // again does not reload the panel.
                        if (m_panelFolderExplorer.Root != newExplorerPath)
                        {
                            m_panelFolderExplorer.Root = newExplorerPath;
                        }
                    }

                    m_panelSourceExplorer.EnableSelectItem = true;
                }
                
                // Button states depend on the folder panel's selection, which may have changed
                // with the new root.
                UpdateUIOnUSBStorageChanged();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - SourceExplorer_SelectedIndexChanged()", ex.Message));
            }
        }

        /// <summary>
        /// Records the path of the subfolder picked in the folder panel and refreshes the button
        /// states.
        /// </summary>
        private void FolderExplorer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (m_panelFolderExplorer.SelectedIndex > -1)
                {
                    // The selected index also indexes CurrentDirectoryContent, the entries the
                    // panel is showing.
                    string selectedPath = m_panelFolderExplorer.CurrentDirectoryContent[m_panelFolderExplorer.SelectedIndex].Path;
                    if (!string.IsNullOrEmpty(selectedPath))
                    {
                        if (m_selectedFolder != selectedPath)
                        {
                            m_selectedFolder = selectedPath;
                        }
                    }
                }

                // Runs even when nothing is selected, so the single-folder export button switches
                // off when the selection is cleared.
                UpdateUIOnUSBStorageChanged();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportFileExplorer.cs - FolderExplorer_SelectedIndexChanged()", ex.Message));
            }
        }
        #endregion
    }
}
