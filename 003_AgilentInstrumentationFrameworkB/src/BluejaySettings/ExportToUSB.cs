/*
 * Shows the drives of a USB explorer in a file explorer control, lets the user pick or create a
 * folder on one, and zips a set of export folders into a single archive there. The previous form
 * supplies the folder dictionary and archive name through OnDataFromPreviousForm, which then
 * builds the USB explorer, fills the drive list and enables or disables the buttons by whether a
 * drive is plugged in. An event broker subscription added in OnLoad rebuilds the drive list
 * whenever USB storage changes, and CleanUp removes it on dispose. Export runs the zip on a worker
 * thread, which posts its prompts and final report back through the explorer control's Invoke. The
 * new-folder panel and the explorer panel replace each other on screen, and folder creation checks
 * the name before adding the result to the explorer list.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using UILayer = Agilent.Instrumentation.Framework.UI.UILayer.UILayer;
    using UIButton = Agilent.Instrumentation.Framework.UI.UIButton.UIButton;
    using UITextBox = Agilent.Instrumentation.Framework.UI.UITextBox.UITextBox;
    using HandleException = Agilent.Instrumentation.Framework.Core.Exceptions.HandleException;
    using Directory = Agilent.Instrumentation.Framework.Core.FileIO.Directory;
    using NameValidation = Agilent.Instrumentation.Framework.Core.FileIO.NameValidation;
    using ButtonType = Agilent.Instrumentation.Framework.Core.Forms.ButtonType;
    using CEventBroker = Agilent.Instrumentation.Framework.EventBroker.CEventBroker;
    using EventSubscriptionAttribute = Agilent.Instrumentation.Framework.EventBroker.EventSubscriptionAttribute;
    using UserInterface = Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface;
    using FileFolderBrowserArguments = Agilent.Instrumentation.Framework.Bluejay.FileFolderBrowserArguments;
    using PathSelectionType = Agilent.Instrumentation.Framework.Bluejay.PathSelectionType;
    using BrowseSelectionType = Agilent.Instrumentation.Framework.Bluejay.BrowseSelectionType;
    using StaticControl = Agilent.Instrumentation.Framework.Bluejay.Bar.StaticControl;
    using CoreIntergration = Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.CoreIntergration;
    using UIFileExplorer = Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer;
    using OperationType = Agilent.Instrumentation.Framework.UI.UIFileExplorer.OperationType;

    internal class ExportToUSB : Agilent.Instrumentation.Framework.Core.App.AppBase
    {
        /// <summary>
        /// Control keys looked up in colControls; the export key is also used when the button is
        /// fetched in OnLoad.
        /// </summary>
        private const string EXPORT_BUTTON = "btnExport";
        private const string CANCEL_BUTTON = "btnCancel";
        private const string FOLDER_EXPLORER = "PanelFolderExplorer";
        /// <summary>
        /// Shown both when the zip call reports false and when the export path throws.
        /// </summary>
        private const string EXPORT_FAILURE_MESSAGE = "An error occurred while trying to zip the file to the USB drive.";

        /// <summary>
        /// Drives ChangeDisplayMode; it starts true and OnDataFromPreviousForm sets it to true
        /// again each time.
        /// </summary>
        private bool m_USBChecked = true;
        /// <summary>
        /// Result of the last export, written on the worker thread and read in the final Invoke
        /// callback; empty means success, any text is shown as the error.
        /// </summary>
        private string m_errorMessage = string.Empty;
        private UILayer m_panelExplorer = null;
        private UILayer m_panelNewFolder = null;
        private UIButton m_btnCreate = null;
        private UIButton m_btnNewFolder = null;
        private UIButton m_btnExport = null;
        private UIFileExplorer m_panelFolderExplorer = null;
        private UITextBox m_txtBoxNewFolder = null;
        private USBFileExplorer m_USBFileExplorer;
        private FileFolderBrowserArguments m_fileFolderBrowserArgs;
        /// <summary>
        /// Export input from the previous form: folder dictionary and the archive name passed to
        /// GenerateZipPath.
        /// </summary>
        private Dictionary<string, string> m_folderDictionary = null;
        private string m_zipFolderName = string.Empty;

        /// <summary>
        /// Load method called by the framework. This is executed after the form
        /// is constructed. It is typically used to initialize any controls on the 
        /// base UI form.
        /// </summary>
        /// 
        /// <returns>Void</returns>
        public override void OnLoad()
        {
            // If any cast fails, the storage subscription and base.OnLoad are skipped and only the
            // exception handler runs.
            try
            {
                //Obtain references to selected controls
                m_panelExplorer = (UILayer)this.colControls["PanelExplorer"];
                m_panelNewFolder = (UILayer)this.colControls["PanelNewFolder"];
                m_btnCreate = (UIButton)this.colControls["btnCreate"];
                m_btnNewFolder = (UIButton)this.colControls["btnNewFolder"];
                m_btnExport = (UIButton)this.colControls[EXPORT_BUTTON];
                m_panelFolderExplorer = (UIFileExplorer)this.colControls[FOLDER_EXPLORER];
                m_txtBoxNewFolder = (UITextBox)this.colControls["txtBoxNewFolder"];

                // UpdateUSBStorageChanged is run for each storage change on the broker topic;
                // CleanUp removes this same subscription.
                Agilent.Instrumentation.Framework.EventBroker.CEventBroker.getInstance().AddSubscription(
                    "USBFileExplorer.USBStorageChanged",
                    this, new EventHandler(UpdateUSBStorageChanged),
                    new Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface());

                base.OnLoad();
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}",
                    "ExportToUSB.cs - OnLoad()", e.Message));
            }
        }

        /// <summary>
        /// Used to pass in any parameters from the previous form.
        /// Provides a mechanism that allows one form to retrieve
        /// data from the previous form if required.
        /// </summary>
        /// 
        /// <param name="objParams">Object containing the parameters</param>
        /// <returns>Void</returns>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                // The base is called without the parameters; this class reads them itself below.
                base.OnDataFromPreviousForm();
                // Both values are taken only when at least two parameters arrive; with fewer, the
                // previous values (null dictionary, empty name at first) stay in place. A wrong
                // type at either index throws, and the catch then skips the UI setup below.
                if (objParams != null && objParams.Length > 1)
                {
                    m_folderDictionary = (Dictionary<string, string>)objParams[0];
                    m_zipFolderName = (string)objParams[1];
                }
                m_USBChecked = true;                
                // Display mode is applied first, then InitUIControls sets the final visibility
                // from the real USB state.
                ChangeDisplayMode();
                InitUIControls();
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}",
                    "ExportToUSB.cs - OnDataFromPreviousForm()", e.Message));
            }
        }


        /// <summary>
        /// Onto be called by the framework when the form is being disposed of. This is
        /// typically used to free up any dynamically created memory specific to this form.
        /// </summary>
        /// 
        /// <returns>void</returns>
        public override void OnDispose()
        {
            try
            {
                // Subscription and explorer are released before the base dispose runs.
                CleanUp();
                base.OnDispose();
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}",
                    "ExportToUSB.cs - OnDispose()", e.Message));
            }
        }

        /// <summary>
        /// Initiialize all the controls
        /// </summary>
        /// <returns>void</returns>
        private void InitUIControls()
        {
            try
            {
                // Closes any progress dialog left open by the previous form before this one is
                // shown.
                StaticControl.Instance.CloseProgressDialog();
                //init the file explorer variables
                m_fileFolderBrowserArgs = new FileFolderBrowserArguments
                {
                    FilterList = string.Empty,
                    PathSelectionType = PathSelectionType.USB,
                    BrowseSelectionType = BrowseSelectionType.Folder
                };

                // A new USB explorer is created on each call; InitFolderExplorer reads its USBDisk
                // list, so this must come first.
                m_USBFileExplorer = new USBFileExplorer(m_fileFolderBrowserArgs);
                
                //create the file explorer
                InitFolderExplorer();

                //Check if the path for USB storage exists before updating the UI
                UpdateUIOnUSBStorageChanged();               

                // Always starts on the explorer panel with the new-folder panel hidden.
                m_panelExplorer.UIVisible = true;
                m_panelNewFolder.UIVisible = false;                
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}",
                    "ExportToUSB.cs - InitFileExplorer()", e.Message));
            }
        }

        /// <summary>
        /// Handles the USBStorageChanged event
        /// </summary>
        /// 
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Arguments for the event</param>
        /// 
        /// <returns>void</returns>
        private void UpdateUSBStorageChanged(object sender, EventArgs e)
        {
            try
            {
                // The event arguments are cast but the refresh below does not depend on them.
                USBStorageChangedEventArgs args = (USBStorageChangedEventArgs)e;
                
                //Init the file explorer
                InitFolderExplorer();

                //Check if the path for USB storage exists before updating the UI
                UpdateUIOnUSBStorageChanged();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportToUSB.cs - UpdateUSBStorageChanged()", ex.Message));
            }
        }

        /// <summary>
        /// Initialize the folder explorer control
        /// </summary>
        private void InitFolderExplorer()
        {
            try
            {
                // Clears the list before adding roots so repeated storage events do not duplicate
                // drives.
                m_panelFolderExplorer.Clear();

                // Each USB drive becomes one root entry; with two drives there are two roots and
                // the first is selected below.
                foreach (string Drive in m_USBFileExplorer.USBDisk)
                {
                    m_panelFolderExplorer.AddRoot(new string[] { Drive });
                }

                m_panelFolderExplorer.SelectedIndex = 0;
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}",
                    "ExportToUSB.cs - InitFileFolderExplorer()", e.Message));
            }
        }

        /// <summary>
        /// Checks if the path for USB storage exists before updating the UI
        /// </summary>
        private void UpdateUIOnUSBStorageChanged()
        {
            try
            {
                // Guards against a storage event arriving before InitUIControls has created the
                // explorer or after CleanUp has released it.
                if (m_USBFileExplorer == null)
                    return;

                // Drive present: explorer shown, error hidden, Export and New Folder enabled; no
                // drive: the reverse.
                if (m_USBFileExplorer.IsUSBPluggedIn)
                {
                    SetFileExplorerVisibility(true);
                    SetErrorVisibiilty(false);
                    UpdateButtons(true);
                }
                else
                {
                    SetFileExplorerVisibility(false);
                    SetErrorVisibiilty(true);
                    UpdateButtons(false);
                }
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}",
     "ExportToUSB.cs - UpdateUIOnUSBStorageChanged()", e.Message));
            }
        }

        /// <summary>
        /// Updates the buttons on the form base on the USB dectection
        /// </summary>
        /// <param name="isEnabled">True or false depending on the detection of the USB</param>
        private void UpdateButtons(bool isEnabled)
        {
            try
            {
                // Only Export and New Folder follow the USB state; Cancel stays as it is.
                m_btnExport.UIEnabled = isEnabled;
                m_btnNewFolder.UIEnabled = isEnabled;
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}",
                    "ExportToUSB.cs - UpdateButtons()", e.Message));
            }
        }


        /// <summary>
        /// Set the visibility of the error message shown when no USB drive is found
        /// </summary>
        /// <param name="isVisible">Bool state is wether to set the UI to show or hide</param>
        private void SetErrorVisibiilty(bool isVisible)
        {
            try
            {
                // The error label is looked up by key on each call rather than held in a field.
                this.colControls["Error"].Visible = isVisible;
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}",
                    "ExportToUSB.cs - SetErrorVisibility()", e.Message));
            }
        }

        /// <summary>
        /// Set the visibility of the dialog where the folders and files are displayed
        /// </summary>
        /// <param name="isVisible">Bool state is wether to set the UI to show or hide</param>
        private void SetFileExplorerVisibility(bool isVisible)
        {
            try
            {
                m_panelFolderExplorer.Visible = isVisible;
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}",
                    "ExportToUSB.cs - SetFileFolderExplorerVisibility()", e.Message));
            }
        }

        /// <summary>
        /// Change the list control dialog state depending on which browse button is pressed
        /// </summary>
        private void ChangeDisplayMode()
        {
            try
            {
                // With the flag true this shows the explorer and hides the error without touching
                // the buttons; only a false flag disables them.
                SetFileExplorerVisibility(m_USBChecked);
                SetErrorVisibiilty(false);
                if (!m_USBChecked)
                    UpdateButtons(false);
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}",
                    "ExportToUSB.cs - ChangeDisplayMode()", e.Message));
            }
        }

        /// <summary>
        /// Do clean up when the form is disposed
        /// </summary>
        private void CleanUp()
        {
            try
            {
                // Dictionary is cleared and dropped so a later call sees null.
                if (m_folderDictionary != null)
                {
                    m_folderDictionary.Clear();
                    m_folderDictionary = null;
                }

                if (m_USBFileExplorer != null)
                {
                    m_USBFileExplorer.CleanUp();
                    m_USBFileExplorer = null;
                }
                // A new delegate over the same instance and method compares equal in .NET to the
                // one passed in OnLoad.
                Agilent.Instrumentation.Framework.EventBroker.CEventBroker.getInstance().RemoveSubscription(
                    "USBFileExplorer.USBStorageChanged",
                    this, new EventHandler(UpdateUSBStorageChanged));
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}",
                    "ExportToUSB.cs - CleanUp()", e.Message));
            }
        }

        /// <summary>
        /// Zip the export folders into the selected folder on the USB drive
        /// </summary>
        /// <param name="selectedFolderPath">Path of the selected folder</param>
        private void ZipSelectedFolder(string selectedFolderPath)
        {
            // Runs on the worker thread started by Export_OnClick; any dialog work is sent to the
            // UI through the explorer control's Invoke.
            try
            {
                StaticControl.Instance.ShowProgressDialog();
                m_errorMessage = string.Empty;

                DialogResult result = DialogResult.None;
                // Destination archive path built from the selected folder and the name from the
                // previous form.
                string destinationPath = CoreIntergration.Instance.GenerateZipPath(selectedFolderPath, m_zipFolderName);

                // A selected entry that is a file, or a folder gone since selection, fails here
                // and reports that the destination cannot be reached.
                if (System.IO.Directory.Exists(selectedFolderPath))
                {
                    if (System.IO.File.Exists(destinationPath))
                    {
                        // The progress dialog is closed so the overwrite question is visible; the
                        // answer is read right after Invoke returns, so this path depends on
                        // Invoke finishing the prompt before returning.
                        m_panelFolderExplorer.Invoke(new Action(() =>
                        {
                            StaticControl.Instance.CloseProgressDialog();
                            result = ShowMessageBox("Another file with the same name exists. Do you want to overwrite?",
                                                    MessageBoxCaption.Question,
                                                    MessageBoxIcon.Question,
                                                    ButtonType.YesNo);
                        }));

                        // Only an explicit No aborts; any other answer reopens progress and
                        // overwrites.
                        if (result.Equals(DialogResult.No))
                        {
                            m_errorMessage = "Aborted file export due to duplicate file.";
                        }
                        else
                        {
                            StaticControl.Instance.ShowProgressDialog();
                            ZipFolder(destinationPath);
                        }
                    }
                    else
                    {
                        // No existing archive, so no prompt is needed.
                        ZipFolder(destinationPath);
                    }
                }
                else
                {
                    m_errorMessage = "Unable to connect to destination folder.";
                }
            }
            catch (System.Exception e)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportToUSB.cs - ZipSelectedFolder()", e.Message));
                // Any exception, including one from inside ZipFolder, ends in the generic failure
                // message.
                m_errorMessage = EXPORT_FAILURE_MESSAGE;
            }
            finally
            {
                // The temp folder is deleted on every path, and its own try keeps a failure there
                // from stopping the final report below.
                try
                {
                    //remove the diag temp folder
                    CoreIntergration.Instance.DeleteDiagTempFolder();
                }
                catch (System.Exception e)
                {
                    HandleException.Process(string.Format("ExportToUSB.cs - DeleteDiagTempFolder(): {0}",
                        e.Message));
                }

                // Final report runs on the UI thread: progress closed, then error or success
                // shown; an error keeps the dialog open for another try, while success closes it
                // with OK.
                m_panelFolderExplorer.Invoke(new Action(() =>
                {
                    StaticControl.Instance.CloseProgressDialog();

                    // Only an empty message counts as success, so every failure branch above must
                    // set text.
                    if (!m_errorMessage.Equals(string.Empty))
                    {
                        ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                        // Both branches clear ComponentLock, whichever message is shown.
                        ComponentLock = false;
                    }
                    else
                    {
                        ShowMessageBox("Successfully exported files.", MessageBoxCaption.Information, MessageBoxIcon.Information, ButtonType.Ok);
                        ComponentLock = false;
                        CloseDialog(DialogResult.OK);
                    }
                }));
            }
        }

        /// <summary>
        /// Zip the selected folder to the destination folder path
        /// </summary>
        /// <param name="destinationFolder">Path of the zip file to create</param>
        private void ZipFolder(string destinationFolder)
        {
            // Turns the folder dictionary from the previous form into the list of paths to pack
            // into one archive.
            string[] folderList = CoreIntergration.Instance.ProcessFoldersForExport(m_folderDictionary);

            // A false result is the only failure this method reports itself; exceptions go to the
            // caller's catch.
            bool result =  CoreIntergration.Instance.ZipFolder(folderList, destinationFolder);
            if (!result)
            {                
                m_errorMessage = EXPORT_FAILURE_MESSAGE;
                return;
            }
        }

        #region Create New Folder Methods

        /// <summary>
        /// Create the new folder.
        /// </summary>
        private void CreateNewFolder()
        {
            // Every exit of this method clears ComponentLock, whether it fails, warns or succeeds.
            try
            {
                String newFolderPath = String.Empty;
                String messageString = String.Empty;

                // Check if the list is empty or nothing is selected.
                if (m_panelFolderExplorer.SelectedIndex > -1)
                {
                    // If the selected index is a file, remove the file name.
                    if (m_panelFolderExplorer.CurrentDirectoryContent[m_panelFolderExplorer.SelectedIndex].isDirectory == true)
                        newFolderPath = m_panelFolderExplorer.CurrentDirectoryContent[m_panelFolderExplorer.SelectedIndex].Path;
                    else
                    {
                        // For a selected file the parent folder is used: "/usb/data/log.txt"
                        // becomes "/usb/data". A path without "/" makes Substring throw, which
                        // lands in the catch below.
                        newFolderPath = m_panelFolderExplorer.CurrentDirectoryContent[m_panelFolderExplorer.SelectedIndex].Path;
                        newFolderPath = newFolderPath.Substring(0, newFolderPath.LastIndexOf("/"));
                    }

                    // Validate if the current folder exists.
                    if (!System.IO.Directory.Exists(newFolderPath))
                    {
                        // Stops before reading the name if the parent folder is no longer on the
                        // drive.
                        messageString = String.Format("Error : Directory {0} does not exist.", newFolderPath);
                        ShowMessageBox(messageString, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok, false);
                        ComponentLock = false;
                        return;
                    }


                    // Only spaces are trimmed from both ends: "  logs " becomes "logs".
                    String newFolderName = m_txtBoxNewFolder.MainText.Trim(' ');

                    // Check if the user has entered any text.
                    if (String.IsNullOrEmpty(newFolderName))
                    {
                        // The text box is tinted to mark the field needing attention, here and for
                        // the other name errors.
                        m_txtBoxNewFolder.UIChangeBackColor(Color.FromArgb(255, 255, 204));
                        messageString = String.Format("Enter a name for the destination folder.");
                        ShowMessageBox(messageString, MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Ok, false);
                        ComponentLock = false;
                        return;
                    }

                    // Check if the enterd folder name is valid.
                    if (!NameValidation.IsValidFolderName(newFolderName))
                    {
                        m_txtBoxNewFolder.UIChangeBackColor(Color.FromArgb(255, 255, 204));
                        // The doubled braces are format escapes, so the message shows "{}" among
                        // the listed characters.
                        messageString = String.Format("Invalid folder name. The destination folder name cannot contain the characters: `~!@#$%^&*()=+[]{{}}\\|;:'\"<>/?.,");
                        ShowMessageBox(messageString, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok, false);
                        ComponentLock = false;
                        return;
                    }

                    //Allow for path using back slash at the end
                    if (!newFolderPath.EndsWith("/"))
                    {
                        // A separator is appended so the join below gives "/usb/data/logs" from
                        // "/usb/data" and "logs".
                        newFolderPath = String.Format("{0}{1}", newFolderPath, "/");
                    }

                    // Check if the folder already exists.
                    String finalNewFolder = String.Format("{0}{1}", newFolderPath, newFolderName);
                    // An existing folder with that name is refused rather than reused.
                    if (System.IO.Directory.Exists(finalNewFolder))
                    {
                        m_txtBoxNewFolder.UIChangeBackColor(Color.FromArgb(255, 255, 204));
                        // The "\n" puts the prompt to choose another name on its own line.
                        messageString = String.Format("Folder {0} already exists.\nEnter a different folder name.", finalNewFolder);
                        ShowMessageBox(messageString, MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Ok, false);
                        ComponentLock = false;
                        return;
                    }

                    // A non-empty return is taken as success; an empty or null one as failure.
                    String retValue = Directory.Create(finalNewFolder);

                    if (!String.IsNullOrEmpty(retValue))
                    {
                        // The new folder is added to the explorer list and the name box is cleared
                        // for the next use.
                        m_panelFolderExplorer.UpdateList(OperationType.Add, finalNewFolder);                        
                        m_txtBoxNewFolder.MainText = String.Empty;
                    }
                    else
                    {
                        ShowMessageBox("Failed to create new folder.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok, false);
                        ComponentLock = false;
                        return;
                    }

                    // Returns to the explorer panel only after a successful create; every failure
                    // keeps the new-folder panel open.
                    m_panelNewFolder.UIVisible = false;
                    m_panelExplorer.UIVisible = true;
                    ComponentLock = false;
                }
                else
                {
                    // Reached when nothing is selected, as with an empty list.
                    ShowMessageBox("Failed to create a new folder. Invalid folder path.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok, false);
                    ComponentLock = false;
                }
            }
            catch (Exception ex)
            {
                // Also covers exceptions from path trimming, validation or creation above.
                ShowMessageBox("Failed to create new folder.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok, false);
                ComponentLock = false;
                HandleException.Process(string.Format("{0}: {1}", "ExportToUSB.cs - CreateNewFolder()", ex.Message));
            }

        }

        #endregion

        #region BUTTON EVENT HANDLERS

        [EventSubscription("ExportToUSB.btnExport.Click", typeof(UserInterface))]
        public void Export_OnClick(System.Object sender, System.EventArgs e)
        {
            // A negative index means no entry is selected, so no export starts.
            if (m_panelFolderExplorer.SelectedIndex < 0)
            {
                ShowMessageBox("Select the folder to be exported.", MessageBoxCaption.Information, MessageBoxIcon.None, ButtonType.Ok);
            }
            else
            {
                try
                {
                    // The path is copied before the thread starts, so the worker uses this
                    // selection even if it changes later.
                    string selectedFolderPath = m_panelFolderExplorer.CurrentDirectoryContent[m_panelFolderExplorer.SelectedIndex].Path;
                    // Zipping runs off the UI thread; ZipSelectedFolder reports back through
                    // Invoke.
                    System.Threading.ThreadStart threadMethod = delegate { ZipSelectedFolder(selectedFolderPath); };
                    System.Threading.Thread thread = new System.Threading.Thread(threadMethod);
                    // A Thread created this way is a foreground thread in .NET, so it keeps the
                    // process alive until the zip ends.
                    thread.Start();

                }
                catch (System.Exception ex)
                {
                    HandleException.Process(string.Format("{0}: {1}", "ExportToUSB.cs - Export_OnClick()", ex.Message));
                }
            }
        }


        [EventSubscription("ExportToUSB.btnCancel.Click", typeof(UserInterface))]
        public void Cancel_OnClick(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Closes without exporting, with a Cancel result.
                CloseDialog(DialogResult.Cancel);
            }
            catch (System.Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportToUSB.cs - Cancel_OnClick()", ex.Message));
            }
        }

        [EventSubscription("ExportToUSB.btnNewFolder.Click", typeof(UserInterface))]
        public void NewFolder_OnClick(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Swaps the explorer panel for the new-folder panel; the Create and Cancel
                // handlers swap back.
                m_panelNewFolder.UIVisible = true;
                m_panelExplorer.UIVisible = false;
            }
            catch (System.Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportToUSB.cs - NewFolder_OnClick()", ex.Message));
            }
        }

        [EventSubscription("ExportToUSB.btnCancelNewFolder.Click", typeof(UserInterface))]
        public void CancelNewFolder_OnClick(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The typed name is dropped so the panel opens empty next time.
                m_txtBoxNewFolder.MainText = String.Empty;
                m_panelNewFolder.UIVisible = false;
                m_panelExplorer.UIVisible = true;
            }
            catch (System.Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportToUSB.cs - CancelNewFolder_OnClick()", ex.Message));
            }
        }

        [EventSubscription("ExportToUSB.btnCreate.Click", typeof(UserInterface))]
        public void Create_OnClick(System.Object sender, System.EventArgs e)
        {
            try
            {
                // CreateNewFolder handles its own errors and messages; this catch covers only what
                // escapes it.
                CreateNewFolder();

            }
            catch (System.Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportToUSB.cs - Create_OnClick()", ex.Message));
            }
        }
        #endregion
    }
}
