/*
 * Lets the user browse diagnostic and health-check report files in two linked lists, open one as a
 * report, or delete one. InitSourceFolder fills the folder list from the diagnostic path. Choosing
 * a folder fills the file list with that folder's .res files, newest name first, five at a time
 * with a "load more" button for the rest. Viewing copies the .res file to a temporary zip,
 * extracts its xml entries, deserializes the matching xml into a SelfTestList and passes it to the
 * report form. The fields m_selectedFolder, m_selectedFilePath, m_selectedFileIndex and
 * m_skipNumber carry the selection and paging state between the handlers.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;

using Ionic.Zip;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    #region Class DiagnosticReportExplorer

    /// <summary>
    /// Form logic for the report explorer. Handlers are attached in OnDataFromPreviousForm and
    /// detached in OnDispose, so the list events only run between those two calls.
    /// </summary>
    internal class DiagnosticReportExplorer : AppBase
    {
        #region Global Variable

        /// <summary>
        /// Folder name that gets the "Diagnostic Report" label, and the only folder whose files the
        /// delete button can be enabled for.
        /// </summary>
        private const string RESULT_FOLDER = "DiagnosticResults";

        /// <summary>
        /// Keys into colControls for the folder list on the left and the file list it drives.
        /// </summary>
        private const string LAYER_PANEL_SOURCE_EXPLORER = "PanelSourceExplorer";
        private const string LAYER_PANEL_FILE_EXPLORER = "PanelFileExplorer";

        private const string IMAGE_FILE_SELECTED = @"Images/file_small_selected.png";
        private const string IMAGE_FILE_UNSELECT = @"Images/file_small.png";
        private const string IMAGE_FOLDER_OPEN = @"Images/folder.png";
        private const string IMAGE_FOLDER_CLOSED = @"Images/folder1.png";
        private const string IMAGE_FOLDER_OPEN_SELECTED = @"Images/folder_selected.png";

        /// <summary>
        /// Index of the selected file row. Index 0 is the first name in reverse-sorted order, which
        /// btnDelete_OnClick refuses to delete.
        /// </summary>
        private int m_selectedFileIndex = 0;
        private string m_selectedFolder = string.Empty;
        /// <summary>
        /// Full path of the selected .res file, taken from the file row's SubText1 when a file is
        /// picked, and used by view and delete.
        /// </summary>
        private string m_selectedFilePath = string.Empty;
        /// <summary>
        /// Set by whichever extract, read or delete step fails, and shown afterwards by the button
        /// handler that called it.
        /// </summary>
        private string m_errorMessage = string.Empty;
        /// <summary>
        /// Number of file rows already loaded into the file list. The paging in LoadExplorerItem
        /// and LoadDiagnosticExplorerItem uses it as the Skip offset.
        /// </summary>
        private int m_skipNumber = 0;

        private SelfTestList m_objSelfTest;

        private List<string> m_folders = new List<string>();
        /// <summary>
        /// Index 0 ("res") is the extension required of a selected report, and index 1 ("xml") is
        /// the extension of the zip entries that get extracted.
        /// </summary>
        private string[] m_fileFilterList = { "res", "xml" };
        /// <summary>
        /// Directory of the running assembly, used as the root for image paths.
        /// </summary>
        private string m_path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        private string m_diagnosticPath = BluejaySettings.PathCollection.DiagnosticPath;
        /// <summary>
        /// Scratch folder under the diagnostic path. It is created for each view, deleted after a
        /// successful read, and removed again on every InitSourceFolder.
        /// </summary>
        private string m_tempExtractFolderPath = Path.Combine(BluejaySettings.PathCollection.DiagnosticPath, "TempExtractFolder");
        /// <summary>
        /// The selected .res file is copied here so the zip library can open it as an archive.
        /// </summary>
        private string m_zipFilePath = Path.Combine(BluejaySettings.PathCollection.DiagnosticPath, "TempExtractFolder/temp.zip");

        #endregion

        #region Overides Method

        public override void OnLoad()
        {
            // Closes any progress dialog that is still open before the base form finishes loading.
            StaticControl.Instance.CloseProgressDialog();
            base.OnLoad();
        }

        /// <summary>
        /// Subscribes the two list handlers before InitSourceFolder loads items, so that the first
        /// folder selection made while loading is handled.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            (colControls[LAYER_PANEL_SOURCE_EXPLORER] as UIScrollListBox).SelectedIndexChanged += SourceExplorer_SelectedIndexChanged;
            (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).SelectedIndexChanged += PanelFileExplorer_SelectedIndexChanged;
            InitSourceFolder();
            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// Unsubscribes the same two handlers attached in OnDataFromPreviousForm.
        /// </summary>
        public override void OnDispose()
        {
            (colControls[LAYER_PANEL_SOURCE_EXPLORER] as UIScrollListBox).SelectedIndexChanged -= SourceExplorer_SelectedIndexChanged;
            (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).SelectedIndexChanged -= PanelFileExplorer_SelectedIndexChanged;
            base.OnDispose();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Clears leftover extract files, then lists the report subfolders in the folder list. A
        /// missing diagnostic path or any exception ends in an error box. ComponentLock is cleared
        /// in every case.
        /// </summary>
        private void InitSourceFolder()
        {
            try
            {
                // Nothing is selected yet, so view and delete start disabled.
                EnableButtons(false, false);

                // Removes a temp folder that a failed earlier view may have left behind.
                if (Directory.Exists(m_tempExtractFolderPath))
                {
                    Directory.Delete(m_tempExtractFolderPath, true);
                }

                if (Directory.Exists(m_diagnosticPath))
                {
                    DirectoryInfo source = new DirectoryInfo(string.Format(@"{0}/", m_diagnosticPath));

                    DirectoryInfo[] directories = source.GetDirectories();

                    foreach (DirectoryInfo dir in directories)
                    {
                        // Only subfolders whose names contain "IHC" or "Diagnostic" are listed.
                        // Other folders under the diagnostic path are ignored.
                        if (dir.Name.Contains("IHC") || dir.Name.Contains("Diagnostic"))
                            m_folders.Add(dir.Name);
                    }

                    // Sorts the folder names so the folder order is stable between visits.
                    m_folders.Sort((a, b) => a.CompareTo(b));

                    // isReset is true, so the list is cleared first. The folder list is never
                    // paged.
                    LoadExplorerItem(LAYER_PANEL_SOURCE_EXPLORER, IMAGE_FOLDER_CLOSED, IMAGE_FOLDER_OPEN,
                                     m_folders, true);
                }
                else
                {
                    ShowMessageBox("Unable to find the report folder. Select another folder.", MessageBoxCaption.Error,
                                   MessageBoxIcon.Error, ButtonType.OK);

                    ErrorLogger.Instance.AddError("9000", "DiagnosticReportExplorer.InitSourceFolder",
                                                  "Report folder not found.");
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox("Unable to initialize the diagnostic report explorer. Select another report folder.",
                               MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);

                HandleException.Process(
                    string.Format("DiagnosticReportExplorer.cs - InitSourceFolder : Initialize diagnostic report explorer failed. | {0}", ex.Message));
            }
            finally
            {
                ComponentLock = false;
            }
        }

        /// <summary>
        /// Sets the enabled state of the view and delete buttons together. Every caller passes both
        /// values.
        /// </summary>
        private void EnableButtons(bool btnView, bool btnDelete)
        {
            (colControls["btnView"] as UIButton).UIEnabled = btnView;
            (colControls["btnDelete"] as UIButton).UIEnabled = btnDelete;
        }

        /// <summary>
        /// Runs the four view steps in a fixed order: copy the .res to temp.zip, extract the xml
        /// entries, deserialize the xml, then delete the temp folder. Each step depends on the
        /// files left by the one before it. The first failure returns false with m_errorMessage
        /// set, and the temp folder is then left in place until the next InitSourceFolder.
        /// </summary>
        private bool ExtractReportData()
        {
            if (!CreateTemporaryDirectory())
                return false;

            if (!UnzipResultFiles())
                return false;

            if (!ReadReportData())
                return false;

            if (!DeleteTemporaryDirectory())
                return false;

            return true;
        }

        /// <summary>
        /// Joins the assembly directory, AppSetting.AppFolder and the relative image path with no
        /// separator added, so any separators must already be inside those parts.
        /// </summary>
        private string GetFullImagePath(string imagePath)
        {
            string path = string.Format(@"{0}{1}{2}", m_path, AppSetting.AppFolder, imagePath);
            return path;
        }

        /// <summary>
        /// Switches the icon of the selected row to the selected image and every other row to the
        /// unselected image. Layout is suspended and item selection is disabled while the icons
        /// change. For the folder list it also reloads the file list, but only when the folder
        /// really changes. When nothing is selected it does nothing.
        /// </summary>
        private void ExplorerRefreshOnItemSelection(string strExplorer, string strImagePathUnselect, string strImagePathSelected)
        {
            if ((colControls[strExplorer] as UIScrollListBox).SelectedIndex > -1)
            {
                (colControls[strExplorer] as UIScrollListBox).UISuspendLayout = true;
                (colControls[strExplorer] as UIScrollListBox).EnableSelectItem = false;

                // The row Tag holds the folder name or the full file path, as set in
                // LoadExplorerItem. MainText is used only when the Tag is empty.
                string strFolderName = ((colControls[strExplorer] as UIScrollListBox).Items[(colControls[strExplorer] as UIScrollListBox).SelectedIndex].Tag).ToString();

                if (string.IsNullOrEmpty(strFolderName))
                {
                    strFolderName = (colControls[strExplorer] as UIScrollListBox).Items[(colControls[strExplorer] as UIScrollListBox).SelectedIndex].MainText;
                }

                foreach (UIScrollListBoxItem objItem in (colControls[strExplorer] as UIScrollListBox).Items)
                {
                    if ((colControls[strExplorer] as UIScrollListBox).Items.IndexOf(objItem) == (colControls[strExplorer] as UIScrollListBox).SelectedIndex)
                    {
                        objItem.ItemImage.Path = GetFullImagePath(strImagePathSelected);
                    }
                    else
                    {
                        // Rewrites the path only when it differs, so rows that are already
                        // unselected are left untouched.
                        if (string.Compare(objItem.ItemImage.Path, GetFullImagePath(strImagePathUnselect)) != 0)
                        {
                            objItem.ItemImage.Path = GetFullImagePath(strImagePathUnselect);
                        }
                    }
                }

                (colControls[strExplorer] as UIScrollListBox).UISuspendLayout = false;

                if (string.Compare(strExplorer, LAYER_PANEL_SOURCE_EXPLORER) == 0)
                {
                    if (!string.IsNullOrEmpty(strFolderName))
                    {
                        // Reselecting the current folder skips the reload, which keeps the file
                        // list's paging and selection.
                        if (m_selectedFolder != strFolderName)
                        {
                            m_selectedFolder = strFolderName;
                            string strFilePath = string.Format(@"{0}/{1}/", m_diagnosticPath, strFolderName);

                            // Only *.res files are listed. Other files in the report folder never
                            // appear.
                            List<string> strLoadFiles = new List<string>(Directory.GetFiles(strFilePath, "*.res"));

                            // An empty folder clears the file list instead of calling
                            // LoadExplorerItem, which would otherwise keep the previous folder's
                            // rows after its reset branch.
                            if (strLoadFiles.Count == 0)
                            {
                                (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).ClearList();
                            }
                            else
                            {
                                // Sort then Reverse puts the names in descending order, so a
                                // folder holding a.res, c.res and b.res lists c, b, a.
                                strLoadFiles.Sort();
                                strLoadFiles.Reverse();

                                LoadExplorerItem(LAYER_PANEL_FILE_EXPLORER, IMAGE_FILE_UNSELECT, IMAGE_FILE_SELECTED, strLoadFiles, true);
                            }
                        }
                    }
                }

                (colControls[strExplorer] as UIScrollListBox).EnableSelectItem = true;
            }
        }

        /// <summary>
        /// Adds rows built from sourceContainer to one list. With isReset it clears the list and
        /// restarts paging first. Without isReset it appends, which is how
        /// LoadDiagnosticExplorerItem adds pages. A progress dialog is shown for the whole load and
        /// closed in finally.
        /// </summary>
        private void LoadExplorerItem(string strExplorer, string strImagePathUnselect, string strImagePathSelected, List<string> sourceContainer, bool isReset)
        {
            int iSelected = 0;
            int iImageSize = 0;
            List<string> listFileContainer = null;
            string strImagePath = string.Empty;
            string strMainText = string.Empty;

            try
            {
                StaticControl.Instance.ShowProgressDialog();

                if (isReset)
                {
                    (colControls[strExplorer] as UIScrollListBox).Reset();
                    m_skipNumber = 0;

                    // Five or fewer entries are all shown at once and "load more" is hidden. For
                    // example, 4 files give 4 rows, and m_skipNumber stays 0.
                    if (5 >= sourceContainer.Count())
                    {
                        listFileContainer = sourceContainer.ToList();
                        (colControls["btnLoadMoreFile"] as UIButton).Visible = false;
                    }
                    else
                    {
                        // Only the file list is paged. With 30 files, the first 5 are shown,
                        // m_skipNumber becomes 5, and the list is shortened to 200 to leave room
                        // for the button.
                        if (strExplorer.CompareTo(LAYER_PANEL_FILE_EXPLORER) == 0)
                        {
                            // m_skipNumber was just reset to 0, so this takes the first five
                            // entries.
                            listFileContainer = sourceContainer.Skip(m_skipNumber).Take(5).ToList();
                            m_skipNumber = 5;
                            (colControls["btnLoadMoreFile"] as UIButton).Visible = true;
                            (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).Height = 200;
                        }
                        else
                            listFileContainer = sourceContainer.ToList();

                    }
                }
                else
                {
                    listFileContainer = sourceContainer.ToList();
                }

                foreach (var item in listFileContainer)
                {
                    UIScrollListBoxItem objFile = null;

                    switch (strExplorer)
                    {
                        // A file row shows the file name, and its full path is passed as well. The
                        // selection handler later reads that path back from SubText1.
                        case LAYER_PANEL_FILE_EXPLORER:
                            {
                                strImagePath = strImagePathUnselect;
                                iImageSize = 32;

                                objFile = new UIScrollListBoxItem(
                                 this.GetFullImagePath(strImagePath)
                                 , Path.GetFileName(item)
                                 , item);
                            }
                            break;

                        case LAYER_PANEL_SOURCE_EXPLORER:
                            {
                                // iSelected counts the rows added, so only the first folder row
                                // starts with the selected icon.
                                strImagePath = ((iSelected == 0) ? strImagePathSelected : strImagePathUnselect);
                                // RESULT_FOLDER is labelled "Diagnostic Report", and every other
                                // listed folder is labelled "IHC Report".
                                strMainText = (string.Compare(item, RESULT_FOLDER) == 0) ? "Diagnostic Report" : "IHC Report";
                                iImageSize = 38;

                                objFile = new UIScrollListBoxItem(
                               this.GetFullImagePath(strImagePath)
                               , strMainText);
                            }
                            break;
                    }

                    // The Tag keeps the raw folder name or file path, and
                    // ExplorerRefreshOnItemSelection reads it back later.
                    objFile.Tag = item;
                    objFile.ItemImage.Size = new System.Drawing.Size(iImageSize, iImageSize);

                    (colControls[strExplorer] as UIScrollListBox).AddItem(objFile);

                    iSelected++;
                }

                // The first folder is selected after loading, so the folder list always starts
                // with a selection when it has rows.
                if (string.Compare(strExplorer, LAYER_PANEL_SOURCE_EXPLORER) == 0)
                    (colControls[strExplorer] as UIScrollListBox).SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("DiagnosticReportExplorer.cs - LoadExplorerItem : {0}", ex.Message));
            }
            finally
            {
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        /// <summary>
        /// Reloads the selected folder's .res list. With onBtnLoadMoreFile it appends the next page
        /// of up to 20 rows. Otherwise, as after a delete, it rebuilds the list to the rows already
        /// loaded. It does nothing when "load more" is pressed and no rows remain.
        /// </summary>
        private void LoadDiagnosticExplorerItem(bool onBtnLoadMoreFile)
        {
            string strFilePath = string.Format(@"{0}/{1}/", m_diagnosticPath, m_selectedFolder);

            List<string> strLoadFiles = new List<string>(Directory.GetFiles(strFilePath, "*.res"));

            int iSelectedIndex = -1;
            // This count is taken from the unsorted list, which is fine because only the number of
            // files matters. With 30 files and 5 loaded, it is 25.
            int remainNumberFileToLoad = strLoadFiles.Skip(m_skipNumber).Count();
            int iFullLength = strLoadFiles.Count();
            int howManyFilesEachLoad = 20;

            if (remainNumberFileToLoad > 0 || !onBtnLoadMoreFile)
            {
                // Clears the current selection and restores that row's unselected icon before rows
                // are added or the list is rebuilt.
                if ((colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).SelectedIndex != -1)
                {
                    iSelectedIndex = (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).SelectedIndex;
                    (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).SelectedIndex = -1;
                    (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).Items[iSelectedIndex].ItemImage.Path = GetFullImagePath(IMAGE_FILE_UNSELECT);
                }
                
                strLoadFiles.Sort();
                strLoadFiles.Reverse();

                // Example with 30 files: the first click takes rows 6 to 25, so m_skipNumber
                // becomes 25. The next click has 5 remaining, takes those, and m_skipNumber
                // becomes 30.
                if (onBtnLoadMoreFile)
                    strLoadFiles = strLoadFiles.Skip(m_skipNumber).Take(howManyFilesEachLoad).ToList();
                else
                {
                    // A rebuild adds no new page, so the m_skipNumber update below leaves it
                    // unchanged.
                    howManyFilesEachLoad = 0;
                    (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).Reset();
                    // Below 5 only occurs when paging never started (five or fewer files), so the
                    // rebuild then takes every file. For example, after a delete that leaves 3
                    // files, m_skipNumber becomes 3.
                    if (m_skipNumber < 5)
                        m_skipNumber = iFullLength;
                    strLoadFiles = strLoadFiles.Take(m_skipNumber).ToList();
                }

                LoadExplorerItem(LAYER_PANEL_FILE_EXPLORER, IMAGE_FILE_UNSELECT, IMAGE_FILE_SELECTED, strLoadFiles, false);

                // Advances by a full page when at least one page remains, and otherwise by the
                // remainder. Starting from 25 with 5 remaining, it moves to 30.
                m_skipNumber = remainNumberFileToLoad >= howManyFilesEachLoad ?
                                                             m_skipNumber + howManyFilesEachLoad
                                                             : m_skipNumber + remainNumberFileToLoad;

                // When every file is loaded, the button is hidden and the list gets back the
                // height it had given up for the button.
                if (m_skipNumber == iFullLength)
                {
                    (colControls["btnLoadMoreFile"] as UIButton).Visible = false;
                    (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).Height = 228;
                    (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).Refresh();
                }
            }
        }

        /// <summary>
        /// Deletion is offered only inside RESULT_FOLDER and only to users with Advanced or Service
        /// access. Every other folder or access level returns false.
        /// </summary>
        private bool CanDeleteButtonEnabled()
        {
            AccessLevel enAccessLevel = UserManagement.Instance.CurrentUser.AccessLevel;

            if (string.Compare(m_selectedFolder, RESULT_FOLDER) != 0)
                return false;

            if (enAccessLevel == AccessLevel.Advanced)
                return true;
            else if (enAccessLevel == AccessLevel.Service)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Drops the first character of the path, takes the extension, and compares it to fileExt
        /// without regard to case. For example, "a/b.RES" becomes "/b.RES", which gives "RES" and
        /// matches "res". An empty path makes Substring throw, and the callers check the length
        /// first.
        /// </summary>
        private bool VerifyFileExtension(string filePath, string fileExt)
        {
            string ext = string.Empty;

            filePath = filePath.Substring(1, filePath.Length - 1);

            ext = Path.GetExtension(filePath);

            if (ext.StartsWith("."))
                ext = ext.TrimStart('.');

            if (string.Compare(ext, fileExt, true) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Creates the scratch folder if needed and copies the selected report over temp.zip. A
        /// missing source file or an IO error is reported as "report not found".
        /// </summary>
        private bool CreateTemporaryDirectory()
        {
            try
            {
                if (!Directory.Exists(m_tempExtractFolderPath))
                    Directory.CreateDirectory(m_tempExtractFolderPath);

                File.Copy(m_selectedFilePath, m_zipFilePath, true);

                return true;
            }
            catch (Exception ex)
            {
                m_errorMessage = "Unable to find the report file. Select another report folder.";

                HandleException.Process(
                    string.Format("DiagnosticReportExplorer.cs - CreateTemporaryDirectory : Unable to find the report file. Select another report folder. | {0}", ex.Message));

                return false;
            }
        }

        private bool DeleteTemporaryDirectory()
        {
            try
            {
                if (Directory.Exists(m_tempExtractFolderPath))
                    Directory.Delete(m_tempExtractFolderPath, true);

                return true;
            }
            catch (Exception ex)
            {
                m_errorMessage = "Unable to complete process.";

                HandleException.Process(
                    string.Format("DiagnosticReportExplorer.cs - DeleteTemporaryDirectory : Delete temporary folder process did not complete or failed. | {0}", ex.Message));

                return false;
            }
        }

        /// <summary>
        /// Opens temp.zip as an archive and extracts only the entries ending in xml into the
        /// scratch folder, overwriting silently. A missing zip, or an archive that cannot be read,
        /// sets m_errorMessage and returns false.
        /// </summary>
        private bool UnzipResultFiles()
        {
            try
            {
                if (File.Exists(m_zipFilePath))
                {
                    ZipFile zip = ZipFile.Read(m_zipFilePath);

                    foreach (ZipEntry e in zip)
                    {
                        if (VerifyFileExtension(e.FileName, m_fileFilterList[1]))
                            e.Extract(m_tempExtractFolderPath, ExtractExistingFileAction.OverwriteSilently);
                    }

                    zip.Dispose();

                    return true;
                }
                else
                {
                    m_errorMessage = "Unable to find the report file. Select another report folder.";

                    ErrorLogger.Instance.AddError("9000", "DiagnosticReportExplorer.UnzipResultFiles",
                                                  "Selected report (res) file not found.");

                    return false;
                }
            }
            catch (Exception ex)
            {
                m_errorMessage = "Error: Selected report file cannot be read.";

                HandleException.Process(
                          string.Format("DiagnosticReportExplorer.cs - UnzipResultFiles : Selected report (res) file cannot be read or unzip (res) file failed. | {0}", ex.Message));

                return false;
            }
        }

        /// <summary>
        /// Looks for an xml named after the selected report in the scratch folder. For example,
        /// report1.res needs TempExtractFolder/report1.xml. If found, it replaces m_objSelfTest
        /// with the deserialized result.
        /// </summary>
        private bool ReadReportData()
        {
            try
            {
                // A fresh instance is needed because Deserializer is called on an instance, and
                // its return value becomes the report data.
                m_objSelfTest = new SelfTestList();

                string strFilePath = string.Format(@"{0}/{1}.xml", m_tempExtractFolderPath, Path.GetFileNameWithoutExtension(m_selectedFilePath));

                if (File.Exists(strFilePath))
                {
                    m_objSelfTest = m_objSelfTest.Deserializer(strFilePath);

                    return true;
                }
                else
                {
                    m_errorMessage = "Unable to find the report file. Select another report folder.";

                    ErrorLogger.Instance.AddError("9000", "DiagnosticReportExplorer.ReadReportData",
                                                  "Selected report (xml) file not found.");

                    return false;
                }
            }
            catch (Exception ex)
            {
                m_errorMessage = "Error: Selected report file cannot be read.";

                HandleException.Process(
                          string.Format("DiagnosticReportExplorer.cs - ReadReportData : Selected report (xml) file cannot be read. | {0}", ex.Message));

                return false;
            }
        }

        /// <summary>
        /// Deletes the selected .res file. A missing file and a failing delete each set their own
        /// m_errorMessage and return false.
        /// </summary>
        private bool DeleteReportFile()
        {
            try
            {
                if (File.Exists(m_selectedFilePath))
                {
                    File.Delete(m_selectedFilePath);
                    return true;
                }
                else
                {
                    m_errorMessage = "Unable to find the report file. Select another report folder.";

                    ErrorLogger.Instance.AddError("9000", "DiagnosticReportExplorer.DeleteReportFile",
                                                  "Selected report file not found.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_errorMessage = "Error: Selected report file cannot be delete.";

                HandleException.Process(
                          string.Format("DiagnosticReportExplorer.cs - DeleteReportFile : Selected report file cannot be delete. | {0}", ex.Message));
                return false;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Only the icons, and the file list when the folder changes, need refreshing. The buttons
        /// follow the file selection.
        /// </summary>
        private void SourceExplorer_SelectedIndexChanged(object sender, EventArgs e)
        {
            ExplorerRefreshOnItemSelection(LAYER_PANEL_SOURCE_EXPLORER, IMAGE_FOLDER_CLOSED, IMAGE_FOLDER_OPEN_SELECTED);
        }

        /// <summary>
        /// Tracks the file selection. A valid row refreshes the icons, enables view, enables delete
        /// according to CanDeleteButtonEnabled, and records the row's path. No selection (-1)
        /// disables both buttons.
        /// </summary>
        private void PanelFileExplorer_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool isDelete = false;

            m_selectedFileIndex = (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).SelectedIndex;

            if (m_selectedFileIndex > -1)
            {
                ExplorerRefreshOnItemSelection(LAYER_PANEL_FILE_EXPLORER, IMAGE_FILE_UNSELECT, IMAGE_FILE_SELECTED);

                isDelete = CanDeleteButtonEnabled();

                EnableButtons(true, isDelete);

                m_selectedFilePath = (colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).Items[(colControls[LAYER_PANEL_FILE_EXPLORER] as UIScrollListBox).SelectedIndex].SubText1;
            }
            else
            {
                EnableButtons(false, false);
            }
        }

        /// <summary>
        /// Builds the report data from the selected .res file and opens the report form. The title
        /// and the last argument depend on whether the path contains "IHC". ComponentLock and the
        /// progress dialog are released in finally whatever happens.
        /// </summary>
        [EventSubscription("DiagnosticReportExplorer.btnView.Click", typeof(UserInterface))]
        public void btnView_OnClick(Object sender, EventArgs e)
        {
            try
            {
                ComponentLock = true;

                StaticControl.Instance.ShowProgressDialog();

                // An empty path or a path that is not .res is refused before any file work starts.
                if (m_selectedFilePath.Length > 0 && VerifyFileExtension(m_selectedFilePath, m_fileFilterList[0]))
                {
                    if (ExtractReportData())
                    {
                        // The lock and the progress dialog are released before LoadForm switches
                        // forms. The finally block repeats both.
                        ComponentLock = false;

                        StaticControl.Instance.CloseProgressDialog();

                        if (m_selectedFilePath.Contains("IHC"))
                        {
                            LoadForm("DiagnosticTestReport", false, m_objSelfTest, "Instrument Health Check Report", "DiagnosticReportExplorer", false);
                        }
                        else
                        {
                            LoadForm("DiagnosticTestReport", false, m_objSelfTest, "Diagnostic Test Report", "DiagnosticReportExplorer", true);
                        }
                    }
                    else
                    {
                        ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                    }
                }
                else
                {
                    m_errorMessage = "Unable to view the report.";

                    ErrorLogger.Instance.AddError("9000", "DiagnosticReportExplorer.btnView_OnClick",
                                                  "Unable to view the report.");
                    ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(
                   string.Format("DiagnosticReportExplorer.cs - btnView_OnClick : {0}", ex.Message));

                ShowMessageBox("Unable to view the report.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
            }
            finally
            {
                ComponentLock = false;
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        /// <summary>
        /// Appends the next page of up to 20 files to the file list.
        /// </summary>
        [EventSubscription("DiagnosticReportExplorer.btnLoadMoreFile.Click", typeof(UserInterface))]
        public void btnLoadMoreFile_OnClick(Object sender, EventArgs e)
        {
            LoadDiagnosticExplorerItem(true);
        }

        /// <summary>
        /// Asks for confirmation, then deletes the selected .res file and rebuilds the file list.
        /// Row 0, the first name in descending order, is always refused.
        /// </summary>
        [EventSubscription("DiagnosticReportExplorer.btnDelete.Click", typeof(UserInterface))]
        public void btnDelete_OnClick(Object sender, EventArgs e)
        {
            try
            {
                string strSelectedFile = Path.GetFileName(m_selectedFilePath);
                string strDialog = string.Format(@"Latest report file, {0} is not allowed to delete.", strSelectedFile);
                DialogResult diaRes = DialogResult.None;

                // The lock is set before the early return below. The finally block still clears
                // it.
                ComponentLock = true;

                if (m_selectedFileIndex == 0)
                {
                    ShowMessageBox(strDialog, MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK);
                    return;
                }

                strDialog = string.Format("Are you sure you want to delete file {0}?", strSelectedFile);
                diaRes = ShowMessageBox(strDialog, MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.YesNo);

                switch (diaRes)
                {
                    case DialogResult.Yes:
                        {
                            // The same .res check as viewing guards the delete, so only report
                            // files are removed.
                            if (m_selectedFilePath.Length > 0 && VerifyFileExtension(m_selectedFilePath, m_fileFilterList[0]))
                            {
                                if (!DeleteReportFile())
                                    ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                                else
                                {
                                    strDialog = string.Format("Successfully deleted file {0}.", strSelectedFile);
                                    ShowMessageBox(strDialog, MessageBoxCaption.Information, MessageBoxIcon.None, ButtonType.OK);

                                    // Records the successful delete in the event log against the
                                    // current user.
                                    EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "8100", strDialog, "");

                                    // Rebuilds the list with the same number of loaded rows, so
                                    // the deleted file's row disappears without reloading from the
                                    // top.
                                    LoadDiagnosticExplorerItem(false);
                                }
                            }
                            else
                            {
                                m_errorMessage = "Unable to delete the report. Try again at a later time.";

                                ErrorLogger.Instance.AddError("9000", "DiagnosticReportExplorer.btnDelete_OnClick",
                                                              "Cannot delete the report.");
                                ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(
                   string.Format("DiagnosticReportExplorer.cs - btnDelete_OnClick : {0}", ex.Message));

                ShowMessageBox("Unable to delete the report. Try again at a later time.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
            }
            finally
            {
                ComponentLock = false;
            }
        }

        /// <summary>
        /// Returns to the diagnostic form. A failure is only logged, and the explorer stays open.
        /// </summary>
        [EventSubscription("DiagnosticReportExplorer.btnClose.Click", typeof(UserInterface))]
        public void btnClose_OnClick(Object sender, EventArgs e)
        {
            try
            {
                LoadForm("DiagnosticForm", false);
            }
            catch (Exception ex)
            {
                HandleException.Process(
                  string.Format("DiagnosticReportExplorer.cs - btnClose_OnClick : {0}", ex.Message));
            }
        }

        #endregion
    }

    #endregion
}
