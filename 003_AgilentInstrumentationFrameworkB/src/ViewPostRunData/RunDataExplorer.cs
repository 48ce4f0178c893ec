using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Instrumentation.Framework.Bluejay.Bar;

namespace Agilent.Instrumentation.Framework.Bluejay.ViewPostRunData
{
    /// <summary>
    /// Implementation of business logic of RunDataExplorer.xml.
    /// </summary>
    internal class RunDataExplorer : AppBase
    {
        #region Constructors

        /// <summary>
        /// Constructor to initialize components of the implementation.
        /// </summary>
        public RunDataExplorer() { }

        #endregion Constructors

        #region Components

        /// <summary>
        /// Experiment data file to load.
        /// </summary>
        private RunDataModel m_runDataModel = null;
        /// <summary>
        /// User's scroll list box control.
        /// </summary>
        private const string USERS_SCROLL_LIST_BOX = "UsersScrollListBox";
        /// <summary>
        /// User's scroll list box control.
        /// </summary>
        private UIScrollListBox m_usersScrollListBox = null;
        /// <summary>
        /// Experiment's file explorer control.
        /// </summary>
        private const string RUN_DATA_FILE_EXPLORER = "RunDataFileExplorer";
        /// <summary>
        /// Experiment's file explorer control.
        /// </summary>
        private UIFileExplorer m_runDataFileExplorer = null;
        /// <summary>
        /// Open button control.
        /// </summary>
        private const string OPEN_BUTTON = "OpenButton";
        /// <summary>
        /// Open button control.
        /// </summary>
        private UIButton m_openButton = null;
        /// <summary>
        /// Close button control.
        /// </summary>
        private const string CLOSE_BUTTON = "CloseButton";
        /// <summary>
        /// Close button control.
        /// </summary>
        private UIButton m_closeButton = null;
        /// <summary>
        /// Unselected folder image path.
        /// </summary>
        private string m_unselectedFolderImagePath = string.Format("{0}{1}{2}", PathCollection.CurrentAppPath, PathCollection.ImagePath, "/folder1.png");
        /// <summary>
        /// Selected folder image path.
        /// </summary>
        private string m_selectedFolderImagePath = string.Format("{0}{1}{2}", PathCollection.CurrentAppPath, PathCollection.ImagePath, "/folder_selected.png");
        /// <summary>
        /// Selected directory.
        /// </summary>
        private string m_selectedDirectory = null;
        /// <summary>
        /// Selected file.
        /// </summary>
        private string m_selectedFile = null;
        /// <summary>
        /// File filter for supported file types.
        /// </summary>
        private string[] m_fileFilterList = new string[] { "xml" };

        #endregion Components

        #region Framework Events

        /// <summary>
        /// Called when the Form FlexForms.Xml is loaded.  This method allow to initialize, define your variable and also perform implementation logic before firing other events such as button click, list box selecte index changed and etc.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                #region Implementation

                // Assign all UI components into their respective object of type instrument framework UI.
                m_usersScrollListBox = (UIScrollListBox)base.colControls[USERS_SCROLL_LIST_BOX];
                m_runDataFileExplorer = (UIFileExplorer)base.colControls[RUN_DATA_FILE_EXPLORER];
                m_openButton = (UIButton)base.colControls[OPEN_BUTTON];
                m_closeButton = (UIButton)base.colControls[CLOSE_BUTTON];

                // Subscribe the SelectedIndexChanged event of the m_usersScrollListBox.
                m_usersScrollListBox.SelectedIndexChanged += new EventHandler(UsersScrollListBox_SelectedIndexChanged);
                // Subscribe the UIFileExplorer_SelectedIndexChanged event of the m_runDataFileExplorer.
                m_runDataFileExplorer.UIFileExplorer_SelectedIndexChanged += new EventHandler(RunDataFileExplorer_SelectedIndexChanged);

                base.OnLoad();

                #endregion Implementation
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataExplorer.cs: OnLoad(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Called before the form is displayed in the foreground.  This method allows to initialize, define your variable and also perform implementation logic before firing other events such as button click, list box selecte index changed and etc. 
        /// </summary>
        /// <param name="objParams">Data from another form or user control.</param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                #region Implementation

                // Set the open button state to disable by default.
                m_openButton.UIEnabled = false;
                // Populate user folders.
                this.InitializeUsersScrollListBox();

                // Any progress dialog shown while this screen was opening is closed once the
                // folders are listed, even when listing failed.
                StaticControl.Instance.CloseProgressDialog();

                base.OnDataFromPreviousForm(objParams);

                #endregion Implementation
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataExplorer.cs: OnDataFromPreviousForm(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Dispose any object that was used within this form and you are required to implement yourself.
        /// </summary>
        public override void OnDispose()
        {
            try
            {
                #region Implementation

                // Unsubscribe the SelectedIndexChanged event of the m_usersScrollListBox.
                m_usersScrollListBox.SelectedIndexChanged -= new EventHandler(UsersScrollListBox_SelectedIndexChanged);
                // Unsubscribe the UIFileExplorer_SelectedIndexChanged event of the m_runDataFileExplorer.
                m_runDataFileExplorer.UIFileExplorer_SelectedIndexChanged -= new EventHandler(RunDataFileExplorer_SelectedIndexChanged);

                // Only the reference is released here; the results view received the same model
                // instance when it was opened.
                if (m_runDataModel != null)
                {
                    m_runDataModel = null;
                }

                base.OnDispose();

                #endregion Implementation
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataExplorer.cs: OnDispose(): {0}", ex.Message));
            }
        }

        #endregion Framework Events

        #region Private Methods

        /// <summary>
        /// Initialize the scroll list box with user folders.
        /// </summary>
        private void InitializeUsersScrollListBox()
        {
            try
            {
                #region Implementation

                Dictionary<string, string> userFolderDict = new Dictionary<string, string>();

                // Standard users see only their own folder, even if it does not exist on disk;
                // that case is reported later as a deleted folder. Other access levels see every
                // subfolder of the run data root.
                if (UserManagement.Instance.CurrentUser.AccessLevel == AccessLevel.Standard)
                {
                    // The path is a plain concatenation, so RunDataFullPath is expected to end
                    // with a separator.
                    userFolderDict.Add(key: UserManagement.Instance.CurrentUser.Username, value: string.Format("{0}{1}", PathCollection.RunDataFullPath, UserManagement.Instance.CurrentUser.Username));
                }
                else
                {
                    DirectoryInfo runDataDirInfo = new DirectoryInfo(PathCollection.RunDataFullPath);
                    // GetDirectories returns an empty array rather than null, so an empty root
                    // gives an empty list; SelectedIndex = 0 below then has no item to select.
                    List<DirectoryInfo> runDataSubdirectoriesInfo = runDataDirInfo.GetDirectories().OrderBy(name => name.Name).ToList<DirectoryInfo>();

                    if (runDataSubdirectoriesInfo != null)
                    {
                        foreach (DirectoryInfo item in runDataSubdirectoriesInfo)
                        {
                            userFolderDict.Add(key: item.Name, value: item.FullName);
                        }
                    }
                    else
                    {
                        StaticControl.Instance.CloseProgressDialog();
                        // Log this error.
                        ErrorLogger.Instance.AddError("RunDataExplorer.cs", "InitializeUsersScrollListBox()", string.Format("runDataSubdirectoriesInfo == null|{0}", PathCollection.RunDataFullPath));
                        this.ShowMessageBox("Unable to populate user folders. Close the screen and try again later.", MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.Ok);
                        m_usersScrollListBox.UIEnabled = false;
                        m_runDataFileExplorer.UIEnabled = false;
                        m_openButton.UIEnabled = false;
                        return;
                    }
                }

                // Rows are built only if the folder icon exists. Without it the screen is
                // disabled, because later selection changes need both icon files.
                if (File.Exists(this.m_unselectedFolderImagePath))
                {
                    UIScrollListBoxItem scrollListItem = null;
                    foreach (KeyValuePair<string, string> userFolder in userFolderDict)
                    {
                        scrollListItem = new UIScrollListBoxItem(imagePath: this.m_unselectedFolderImagePath, mainLabel: userFolder.Key, subLabel: null, itemIcon1Image: null, itemIcon2Image: null);
                        scrollListItem.Tag = userFolder.Value;
                        // Folder icons are fixed at 38 by 38 pixels whatever the image file size.
                        scrollListItem.ItemImage.Size = new System.Drawing.Size(38, 38);
                        m_usersScrollListBox.AddItem(scrollListItem);
                    }

                    scrollListItem = null;
                }
                else
                {
                    StaticControl.Instance.CloseProgressDialog();
                    // Log this error.
                    ErrorLogger.Instance.AddError("RunDataExplorer.cs", "InitializeUsersScrollListBox()", string.Format("!File.Exists(m_unselectedFolderImagePath)|{0}", m_unselectedFolderImagePath));
                    this.ShowMessageBox("Unable to populate user folders. Close the screen and try again later.", MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.Ok);
                    m_usersScrollListBox.UIEnabled = false;
                    m_runDataFileExplorer.UIEnabled = false;
                    m_openButton.UIEnabled = false;
                    return;
                }

                userFolderDict.Clear();

                // Automatically select the initial folder.
                m_usersScrollListBox.SelectedIndex = 0;

                #endregion Implementation
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataExplorer.cs: InitializeUsersScrollListBox(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Deserialize the XML data and assign the data into the required properties.
        /// </summary>
        /// <returns>True if XML data fields are valid</returns>
        private bool DeserializeXML()
        {
            try
            {
                #region Implementation

                XmlSerializer xmlSerializerObj = new XmlSerializer(typeof(RunDataModel));

                // m_selectedDirectory holds the full path of the selected explorer entry, so this
                // opens the record file itself rather than a folder. The reader is closed only on
                // success; if Deserialize throws, the catch returns false and the stream is left
                // open.
                TextReader reader = new StreamReader(m_selectedDirectory);
                object obj = xmlSerializerObj.Deserialize(reader);
                // The cast keeps the model for CheckRunDataModel and Open_Click. On any failure
                // this field keeps the model from the previous successful load, so callers must
                // act only on a true return.
                m_runDataModel = (RunDataModel)obj;
                reader.Close();

                return true;

                #endregion Implementation
            }
            catch (Exception ex)
            {
                // Log this error.
                HandleException.Process(string.Format("RunDataExplorer.cs: DeserializeXML(): {0}: {1}", m_selectedDirectory, ex.Message));

                return false;
            }
        }

        /// <summary>
        /// Check if the run data model is valid.
        /// </summary>
        /// <returns>True if run data is valid</returns>
        private bool CheckRunDataModel()
        {
            // A record is valid unless one rule below fails. The first branch checks fields every
            // run needs; the second adds sample type and input amount only when PrePCRCycleNumber
            // is above zero.
            bool isValid = true;

            /// Check all string data fields are valid.
            if (string.IsNullOrEmpty(m_runDataModel.ExperimentName) ||
                string.IsNullOrEmpty(m_runDataModel.ProtocolName) ||
                string.IsNullOrEmpty(m_runDataModel.ProtocolVersion) ||
                string.IsNullOrEmpty(m_runDataModel.StartRunTime) ||
                string.IsNullOrEmpty(m_runDataModel.ElapsedTime) ||
                string.IsNullOrEmpty(m_runDataModel.RunStatus) ||
                string.IsNullOrEmpty(m_runDataModel.User) ||
                string.IsNullOrEmpty(m_runDataModel.InstrumentName) ||
                string.IsNullOrEmpty(m_runDataModel.InstrumentSerialNumber) ||
                string.IsNullOrEmpty(m_runDataModel.FirmwareVersion) ||
                (m_runDataModel.RunMode != RunMode.Complete &&
                m_runDataModel.RunMode != RunMode.Pre_PCROnly &&
                m_runDataModel.RunMode != RunMode.Post_PCROnly) ||
                m_runDataModel.Samples.Count <= 0 ||
                (m_runDataModel.SampleSize != 4 && m_runDataModel.SampleSize != 8) ||
                m_runDataModel.PCRCycleNumber < 0) // RunMode is actually checking for an enum only (no null checking can be done).
            {
                ErrorLogger.Instance.AddError("RunDataExplorer.cs", "CheckRunDataModel()", "Invalid run data - run setup / run info properties are null/empty or Samples.Count <= 0 or PCRCycleNumber < 0");
                isValid = false;
            }
            else if (m_runDataModel.PrePCRCycleNumber > 0 &&
                (string.IsNullOrEmpty(m_runDataModel.SampleType) ||
                m_runDataModel.InputAmount < 0))
            {
                ErrorLogger.Instance.AddError("RunDataExplorer.cs", "CheckRunDataModel()", "Invalid run data - sample type is null/empty or InputAmount < 0");
                isValid = false;
            }

            return isValid;
        }

        #endregion Private Methods

        #region Event Handlers

        /// <summary>
        /// Update the states of the current user folders and retrieve sub-directories of the selected user folder.
        /// </summary>
        /// <param name="sender">This parameter contains a reference to the control/object that raised the event.</param>
        /// <param name="e">This parameter contains the event data.</param>
        private void UsersScrollListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                #region Implementation

                if (m_usersScrollListBox.SelectedIndex > -1)
                {
                    // Disable the select item all together
                    m_usersScrollListBox.EnableSelectItem = false;

                    // Update the icons states for each item.
                    m_usersScrollListBox.UISuspendLayout = true;

                    if (File.Exists(this.m_unselectedFolderImagePath) && File.Exists(this.m_selectedFolderImagePath))
                    {
                        foreach (UIScrollListBoxItem item in m_usersScrollListBox.Items)
                        {
                            // IndexOf is used because foreach gives no position; only the selected
                            // item gets the highlighted folder icon.
                            if (m_usersScrollListBox.Items.IndexOf(item) != m_usersScrollListBox.SelectedIndex)
                            {
                                if (item.ItemImage.Path != m_unselectedFolderImagePath)
                                {
                                    item.ItemImage.Path = m_unselectedFolderImagePath;
                                }
                            }
                            else
                            {
                                item.ItemImage.Path = m_selectedFolderImagePath;
                            }
                        }
                    }
                    else
                    {
                        // Log this error.
                        ErrorLogger.Instance.AddError("RunDataExplorer.cs", "UsersScrollListBox_SelectedIndexChanged()", string.Format("!(File.Exists(m_unselectedFolderImagePath) && File.Exists(m_selectedFolderImagePath))|{0} or {1}", m_unselectedFolderImagePath, m_selectedFolderImagePath));
                        this.ShowMessageBox("Unable to populate user folders. Close the screen and try again later.", MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.Ok);
                        m_usersScrollListBox.UIEnabled = false;
                        m_runDataFileExplorer.UIEnabled = false;
                        m_openButton.UIEnabled = false;
                        m_usersScrollListBox.UISuspendLayout = false;
                        return;
                    }

                    m_usersScrollListBox.UISuspendLayout = false;

                    // Retrieve sub-directories of selected user folder.

                    // Clear all content stored in File Explorer control.
                    m_runDataFileExplorer.Clear();
                    // Tag holds the full folder path set in InitializeUsersScrollListBox; the list
                    // key is only the display name.
                    string userFolder = m_usersScrollListBox.Items[m_usersScrollListBox.SelectedIndex].Tag.ToString();

                    if (!string.IsNullOrEmpty(userFolder))
                    {
                        // The folder can vanish between listing and selection. In that case the
                        // explorer stays cleared, the user is told, and the list is re-enabled
                        // below.
                        if (Directory.Exists(userFolder))
                        {
                            DirectoryInfo userDirInfo = new DirectoryInfo(userFolder);
                            List<DirectoryInfo> userSubdirectoriesInfo = userDirInfo.GetDirectories().OrderBy(name => name.Name).ToList<DirectoryInfo>();

                            if (userSubdirectoriesInfo != null)
                            {
                                // Update filter first or else the added items will not be displayed.
                                m_runDataFileExplorer.Filter = m_fileFilterList;

                                foreach (DirectoryInfo subDir in userSubdirectoriesInfo)
                                {
                                    // Each run subfolder becomes its own root, ordered by name as
                                    // sorted above.
                                    m_runDataFileExplorer.AddRoot(rootPath: new string[] { subDir.FullName });
                                }
                            }
                            else
                            {
                                // Log this error.
                                ErrorLogger.Instance.AddError("RunDataExplorer.cs", "UsersScrollListBox_SelectedIndexChanged()", string.Format("userSubdirectoriesInfo == null|{0}", userFolder));
                                this.ShowMessageBox("Unable to populate user folders. Close the screen and try again later.", MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.Ok);
                                m_usersScrollListBox.UIEnabled = false;
                                m_runDataFileExplorer.UIEnabled = false;
                                m_openButton.UIEnabled = false;
                                return;
                            }
                        }
                        else
                        {
                            this.ShowMessageBox("The user folder has been deleted.", MessageBoxCaption.Information, MessageBoxIcon.Exclamation, ButtonType.Ok);
                        }
                    }
                    else
                    {
                        // Log this error.
                        ErrorLogger.Instance.AddError("RunDataExplorer.cs", "UsersScrollListBox_SelectedIndexChanged()", "string.IsNullOrEmpty(userFolder)");
                        this.ShowMessageBox("Unable to populate user folders. Close the screen and try again later.", MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.Ok);
                        m_usersScrollListBox.UIEnabled = false;
                        m_runDataFileExplorer.UIEnabled = false;
                        m_openButton.UIEnabled = false;
                        return;
                    }

                    // Re-enable the select item
                    m_usersScrollListBox.EnableSelectItem = true;
                }

                #endregion Implementation
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataExplorer.cs: UsersScrollListBox_SelectedIndexChanged(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Enable the open button.
        /// </summary>
        /// <param name="sender">This parameter contains a reference to the control/object that raised the event.</param>
        /// <param name="e">This parameter contains the event data.</param>
        private void RunDataFileExplorer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                #region Implementation

                // When nothing is selected, the previous path, file and Open state are kept.
                if (m_runDataFileExplorer.SelectedIndex > -1)
                {
                    // Store the complete directory path of the selected index.
                    m_selectedDirectory = m_runDataFileExplorer.CurrentDirectoryContent[m_runDataFileExplorer.SelectedIndex].Path;
                    // Store the name of the selected file.
                    m_selectedFile = m_runDataFileExplorer.CurrentDirectoryContent[m_runDataFileExplorer.SelectedIndex].Name;

                    if (!string.IsNullOrEmpty(m_selectedFile))
                    {
                        string extension = Path.GetExtension(m_selectedFile);
                        if (!string.IsNullOrEmpty(extension))
                        {
                            // Path.GetExtension includes the leading dot, for example ".xml". The
                            // dot is stripped so the value can match the bare "xml" filter entry.
                            // The match is case-sensitive, so ".XML" leaves Open disabled.
                            if (extension.StartsWith("."))
                                extension = extension.TrimStart(new char[] { '.' });

                            // RunData files are in .xml format.
                            if (extension == m_fileFilterList[0])
                            {
                                m_openButton.UIEnabled = true;
                            }
                            else
                            {
                                m_openButton.UIEnabled = false;
                            }
                        }
                        else
                        {
                            m_openButton.UIEnabled = false;
                        }
                    }
                    else
                    {
                        m_openButton.UIEnabled = false;
                    }
                }

                #endregion Implementation
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataExplorer.cs: RunDataFileExplorer_SelectedIndexChanged(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Load and present data from the run data xml file.
        /// </summary>
        /// <param name="sender">This parameter contains a reference to the control/object that raised the event.</param>
        /// <param name="e">This parameter contains the event data.</param>
        [EventSubscription("RunDataExplorer.OpenButton.Click", typeof(UserInterface))]
        public void Open_Click(object sender, EventArgs e)
        {
            try
            {
                #region Implementation

                // Order matters: the model is checked only after deserialization succeeds, and it
                // is passed on only after both steps pass, so the results view never receives a
                // partial or stale record.
                if (this.DeserializeXML())
                {
                    if (this.CheckRunDataModel())
                    {
                        // The experiment name is known to be non-empty here because
                        // CheckRunDataModel rejects empty names.
                        StaticControl.Instance.ManageExperimentTab(m_runDataModel.ExperimentName, true, TabState.Active, true);
                        LoadForm("RunDataCategoriesPanel", "RunDataCategories", new object[] { m_runDataModel });
                        ShowContainer("RunDataCategoriesPanel", true);
                    }
                    else
                    {
                        // Log this error.
                        ErrorLogger.Instance.AddError("RunDataExplorer.cs", "Open_Click()", string.Format("CheckRunDataModel()|{0}", m_selectedDirectory));

                        // m_selectedFile may be empty if no entry was chosen, so a generic message
                        // is used instead of a blank file name.
                        if (!string.IsNullOrEmpty(m_selectedFile))
                        {
                            this.ShowMessageBox(string.Format("{0} has missing or invalid details.", m_selectedFile), MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.Ok);
                        }
                        else
                        {
                            this.ShowMessageBox("The run data file has missing or invalid details.", MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.Ok);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(m_selectedFile))
                    {
                        this.ShowMessageBox(string.Format("Unable to open {0}.", m_selectedFile), MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.Ok);
                    }
                    else
                    {
                        this.ShowMessageBox("Unable to open the run data file.", MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.Ok);
                    }
                }

                #endregion Implementation
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataExplorer.cs: Open_Click(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Close the run data explorer.
        /// </summary>
        /// <param name="sender">This parameter contains a reference to the control/object that raised the event.</param>
        /// <param name="e">This parameter contains the event data.</param>
        [EventSubscription("RunDataExplorer.CloseButton.Click", typeof(UserInterface))]
        public void Close_Click(object sender, EventArgs e)
        {
            try
            {
                #region Implementation

                this.LoadForm("Main", false);

                #endregion Implementation
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("RunDataExplorer.cs: Close_Click(): {0}", ex.Message));
            }
        }

        #endregion Event Handlers
    }
}
