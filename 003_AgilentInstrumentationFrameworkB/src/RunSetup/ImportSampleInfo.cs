/*
 * Lets the user pick a CSV or TXT file from a USB drive and pulls a fixed number of sample IDs out
 * of it. OnDataFromPreviousForm takes the required count, clears the ID list and fills a file
 * explorer with USB disk roots. USB storage-changed broker events and the Refresh button keep that
 * view current. Import_OnClick chains selection and extension check, a copy into the temp folder
 * and parsing of that copy; a failing step sets m_errorMessage, shows it and leaves the dialog
 * open. On success the dialog closes with OK and SampleIDList holds the IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;

namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    using Agilent.Instrumentation.Framework.Bluejay.Bar;
    using Agilent.Instrumentation.Framework.Core.Settings;

    internal class ImportSampleInfo : AppBase
    {
        /// <summary>
        /// Number of IDs a successful import must produce; ReadSampleID stops reading once it is
        /// reached and fails when fewer are found.
        /// </summary>
        private int m_sampleSize = 0;
        private bool m_USBChecked = true;
        /// <summary>
        /// Filled by whichever step fails, then shown by Import_OnClick; each step resets it to
        /// empty first.
        /// </summary>
        private string m_errorMessage = string.Empty;
        /// <summary>
        /// Replaced by CopySelectedFileToTempFolder with the real copy destination before
        /// ReadSampleID and File.Delete use it.
        /// </summary>
        private string m_tempFilePath = string.Empty;

        private USBFileExplorer m_USBFileExplorer;

        /// <summary>
        /// One list drives the explorer's Filter, the case-insensitive check in VerifyFileExtension
        /// and the wording of the wrong-extension message.
        /// </summary>
        private string[] m_fileFilterList = { "csv", "txt" };
        private string m_selectedFilePath = string.Empty;

        private object m_objBrowsePath = "";
        private FileFolderBrowserArguments m_filerFolderBrowserArgs;

        private List<string> m_sampleIDList = new List<string>();
        /// <summary>
        /// Returns the live list rather than a copy, so it reflects the latest clear or read.
        /// </summary>
        public List<string> SampleIDList
        {
            get
            {
                return m_sampleIDList;
            }
        }

        public string GetImportOption
        {
            get
            {
                // Maps the mode flag to the text "USB" when it is set and "LIMS" otherwise.
                return (this.m_USBChecked == true) ? "USB" : "LIMS";
            }
        }

        public override void OnLoad()
        {
            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            base.OnDataFromPreviousForm();

            // The first parameter must be a boxed int or the cast throws; with no parameters the
            // count keeps its previous value, initially 0.
            if (objParams != null && objParams.Length >= 1)
                m_sampleSize = (int)objParams[0];

            // Set USB option as the default import option
            m_USBChecked = true;
            // With USB checked this shows the explorer and hides both labels, but leaves the
            // import button unchanged; UpdateUIOnUSBStorageChanged sets it later in
            // InitFileExplorer.
            ChangeDisplayMode();

            m_tempFilePath = "/" + AppSetting.AppRootFolder + "/temp/";

            // Cleared so IDs from an earlier import are not returned if this dialog is opened
            // again.
            m_sampleIDList.Clear();

            // Populate All import file
            InitFileExplorer();
        }

        public override void OnDispose()
        {
            CleanUp();
            base.OnDispose();
        }

        #region File Explorer

        private void InitFileExplorer()
        {
            StaticControl.Instance.CloseProgressDialog();
            string filterList = string.Empty;

            for (int i = 0; i < m_fileFilterList.Length; ++i)
            {
                if (i == 0)
                    filterList = m_fileFilterList[i];
                else
                    filterList = filterList + m_fileFilterList[i] + ",";
            }

            m_filerFolderBrowserArgs = new FileFolderBrowserArguments
            {
                FilterList = filterList,
                PathSelectionType = PathSelectionType.USB,
                BrowseSelectionType = BrowseSelectionType.UserSelection
            };

            if (m_filerFolderBrowserArgs.BrowseSelectionType == BrowseSelectionType.Folder)
            {
                // Runs only when the browse type is Folder, which restricts the explorer to
                // folders.
                UIFileExplorer fileExplorer = (UIFileExplorer)colControls["ImportSampleFileExplorer"];
                fileExplorer.ShowFolderOnly = true;
            }

            ((UIFileExplorer)colControls["ImportSampleFileExplorer"]).Filter = m_fileFilterList;

            // Subscribes to USB storage-changed events so the root list and buttons follow drives
            // being plugged in or removed.
            this.AddEventSubscriptions();

            // The explorer object supplies both the USBDisk root list and the IsUSBPluggedIn flag
            // that the UI updates read.
            m_USBFileExplorer = new USBFileExplorer(m_filerFolderBrowserArgs);
            
            this.InitFileFolderExplorer();

            // Runs last so the plug state overrides the visibility ChangeDisplayMode set earlier.
            this.UpdateUIOnUSBStorageChanged();
        }

        private void AddEventSubscriptions()
        {
            Agilent.Instrumentation.Framework.EventBroker.CEventBroker eventBroker = Agilent.Instrumentation.Framework.EventBroker.CEventBroker.getInstance();

            // The topic string and handler must match those in RemoveEventSubscriptions exactly,
            // or the subscription cannot be removed.
            eventBroker.AddSubscription("USBFileExplorer.USBStorageChanged",
                                        this, 
                                        this.UpdateUSBStorageChanged,
                                        new Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface());
        }

        private void RemoveEventSubscriptions()
        {
            Agilent.Instrumentation.Framework.EventBroker.CEventBroker eventBroker = Agilent.Instrumentation.Framework.EventBroker.CEventBroker.getInstance();

            eventBroker.RemoveSubscription("USBFileExplorer.USBStorageChanged",
                                        this,
                                        this.UpdateUSBStorageChanged);
        }

        /// <summary>
        /// The event contents are not used; the roots and UI are rebuilt from m_USBFileExplorer's
        /// current state. A different EventArgs type makes the cast throw.
        /// </summary>
        private void UpdateUSBStorageChanged(object sender, EventArgs e)
        {
            USBStorageChangedEventArgs arg = (USBStorageChangedEventArgs)e;

            InitFileFolderExplorer();

            this.UpdateUIOnUSBStorageChanged();
        }

        /// <summary>
        /// Clearing first means drives that have been removed disappear and repeated calls do not
        /// stack duplicate roots; each disk is added as a one-element array.
        /// </summary>
        private void InitFileFolderExplorer()
        {
            ((UIFileExplorer)colControls["ImportSampleFileExplorer"]).Clear();

            foreach (string sRoot in m_USBFileExplorer.USBDisk)
            {
                ((UIFileExplorer)colControls["ImportSampleFileExplorer"]).AddRoot(new string[] { sRoot });
            }
        }

        private void UpdateUIOnUSBStorageChanged()
        {
            // After CleanUp has set the explorer to null, late calls leave the UI untouched.
            if (this.m_USBFileExplorer == null)
                return;

            // Plugged in: explorer shown, error label hidden, import enabled. Not plugged in:
            // explorer hidden, error label shown, import disabled. The LIMS label is hidden in
            // both cases.
            if (this.m_USBFileExplorer.IsUSBPluggedIn)
            {
                SetFileExplorerVisibility(true);
                SetErrorLblVisibiilty(false);
                SetLIMSLblVisibility(false);

                UpdateImportButton(true);
            }
            else
            {
                SetFileExplorerVisibility(false);
                SetErrorLblVisibiilty(true);
                SetLIMSLblVisibility(false);

                UpdateImportButton(false);
            }
        }

        private void UpdateImportButton(bool isEnabled)
        {
            colControls["ImportBtn"].UIEnabled = isEnabled;
        }

        private void SetErrorLblVisibiilty(bool isVisible)
        {
            colControls["ErrorLbl"].UIVisible = isVisible;
        }

        private void SetFileExplorerVisibility(bool isVisible)
        {
            colControls["ImportSampleFileExplorer"].UIVisible = isVisible;
        }

        private void SetLIMSLblVisibility(bool isVisible)
        {
            colControls["LIMSLbl"].UIVisible = isVisible;
        }

        private void ChangeDisplayMode()
        {
            SetFileExplorerVisibility(m_USBChecked);
            SetLIMSLblVisibility(!m_USBChecked);
            SetErrorLblVisibiilty(false);

            // Only LIMS mode disables import here; in USB mode the button is left for the USB
            // plug-state check to decide.
            if (!m_USBChecked)
                UpdateImportButton(false);
        }

        #endregion

        #region CleanUp

        /// <summary>
        /// CloseDialog calls this and OnDispose calls it again, so the null check makes the
        /// explorer cleanup run only once.
        /// </summary>
        private void CleanUp()
        {
            if (m_USBFileExplorer != null)
            {
                m_USBFileExplorer.CleanUp();
                m_USBFileExplorer = null;
            }

            this.RemoveEventSubscriptions();
        }

        #endregion

        #region Method

        /// <summary>
        /// Returns false with a message when nothing is selected or the extension is not in the
        /// filter list; otherwise it stores the path in m_selectedFilePath for the copy step.
        /// </summary>
        private bool GetSelectedFilePath()
        {
            m_errorMessage = string.Empty;

            int selectedIndex = ((UIFileExplorer)colControls["ImportSampleFileExplorer"]).SelectedIndex;

            if (selectedIndex < 0)
            {
                m_errorMessage = "Select a file.";
                return false;
            }
            else
            {
                m_selectedFilePath = ((UIFileExplorer)colControls["ImportSampleFileExplorer"]).CurrentDirectoryContent[selectedIndex].Path;

                bool isFileExt = VerifyFileExtension(m_selectedFilePath);

                if (!isFileExt)
                {
                    string strExt = string.Empty;

                    // The placeholders are filled one pass per extension: every pass except the
                    // last writes ".ext or " and puts a fresh "{0}{1}" back for the next pass.
                    // With csv and txt the text becomes "....extension .csv or {0}{1}" and then
                    // "....extension .csv or .txt.".
                    m_errorMessage = "Select a file with file extension {0}{1}";

                    for (int i = 0; i < m_fileFilterList.Length; ++i)
                    {
                        if (i != (m_fileFilterList.Length - 1))
                        {
                            strExt = string.Format(".{0} or ", m_fileFilterList[i]);
                            m_errorMessage = string.Format(m_errorMessage, strExt, "{0}{1}");
                        }
                        else
                        {
                            strExt = string.Format(".{0}.", m_fileFilterList[i]);
                            m_errorMessage = string.Format(m_errorMessage, strExt, string.Empty);
                        }
                    }

                    return false;
                }
            }

            return true;
        }

        private bool VerifyFileExtension(string filePath)
        {
            string strFileExt = string.Empty;
            // Drops the first character of the path before taking the extension. An empty path
            // makes Substring throw.
            filePath = filePath.Substring(1, filePath.Length - 1);

            // GetExtension includes the dot, which is trimmed before comparing. Example:
            // "/usb/run1.CSV" gives ".CSV", then "CSV", which matches "csv" because the comparison
            // ignores case.
            strFileExt = System.IO.Path.GetExtension(filePath);

            if (strFileExt.StartsWith("."))
                strFileExt = strFileExt.TrimStart(new char[] { '.' });


            foreach (string extFilter in m_fileFilterList)
            {
                if (string.Compare(strFileExt, extFilter, true) == 0)
                    return true;
            }

            return false;
        }

        private bool CopySelectedFileToTempFolder(string m_filePath)
        {
            m_errorMessage = string.Empty;
            try
            {
                string m_fileName = Path.GetFileName(m_filePath);
                // TempPath is joined to the file name by plain concatenation, so it needs its own
                // trailing separator; an existing file with the same name is overwritten.
                m_tempFilePath = Bluejay.BluejaySettings.PathCollection.TempPath + m_fileName;
                File.Copy(m_filePath, m_tempFilePath, true);
                return true;
            }
            catch (Exception ex) 
            {
                // Any copy failure is logged and turned into a false result with a generic message
                // for the user.
                Core.Exceptions.HandleException.Process("ImportSampleInfo:CopySelectedFileToTempFolder() - " + ex.Message);
                m_errorMessage = "Error copying sample info file to temporary folder";
                return false;
            }
        }

        /// <summary>
        /// The first line is the header and picks the ID column; each later line adds one ID until
        /// m_sampleSize IDs are collected, a duplicate appears or the file ends.
        /// </summary>
        private bool ReadSampleID(string filePath)
        {
            string currentLine = string.Empty;
            string currentSampleID = string.Empty;

            bool isDuplicate = false;
            int indexOfSampleID = -1;

            // The list is cleared here, so after a failed read it keeps the partial IDs gathered
            // before the failure.
            m_sampleIDList.Clear();
            m_errorMessage = string.Empty;

            using (StreamReader sr = new StreamReader(filePath))
            {
                string firstLine = sr.ReadLine();

                // An empty file makes ReadLine return null, and Trim then throws into
                // Import_OnClick's catch.
                firstLine = firstLine.Trim();

                indexOfSampleID = FindSampleIDHeader(firstLine);

                if (indexOfSampleID != -1)
                {
                    while ((currentLine = sr.ReadLine()) != null)
                    {
                        currentLine = currentLine.Trim();
                        // Fields are split on every comma with no handling of quotes, so a quoted
                        // value that contains a comma shifts the columns.
                        string[] splitedString = currentLine.Split(new char[] { ',' });

                        // Rows too short to reach the ID column are skipped without error, but the
                        // count check below still runs for them.
                        if (splitedString.Length > indexOfSampleID)
                        {
                            currentSampleID = splitedString[indexOfSampleID].Trim();

                            // Comparison ignores case, so "a1" after "A1" counts as a duplicate;
                            // two empty ID fields also collide.
                            isDuplicate = CheckDuplicateSampleID(currentSampleID);

                            if (isDuplicate)
                                break;

                            m_sampleIDList.Add(currentSampleID);
                        }

                        // Rows after the required count are never read. Example: with a count of 3
                        // and IDs A, B, C, A, reading stops after C and the import succeeds.
                        if (m_sampleIDList.Count == m_sampleSize)
                            break;
                    }

                    if (isDuplicate)
                    {
                        m_errorMessage = "Duplicate sample id found.";
                        return false;                        
                    }
                }
                else
                {
                    m_errorMessage = "Cannot find sample id information from the file. Please choose another file";
                    return false;
                }
            }

            // The ID count must equal m_sampleSize exactly; fewer rows is reported as
            // insufficient.
            if (m_sampleIDList.Count == m_sampleSize)
                return true;
            else
            {
                m_errorMessage = "Insufficient sample id for the run";
                return false;
            }
        }

        /// <summary>
        /// Columns are checked left to right, and each one is tested for "sampleid", "samplename",
        /// "id" and then "name" as substrings. The first column matching any keyword wins: with
        /// "Name,Sample_ID" column 0 is chosen. A header such as "Width" also matches "id".
        /// </summary>
        private int FindSampleIDHeader(string line)
        {
            int index = -1;
            string tempStr = string.Empty;
            string[] splitedList = line.Split(new char[] { ',' });

            if (splitedList.Length > 0)
            {
                for (int i = 0; i < splitedList.Length; i++)
                {
                    // Stripping keeps spaces and hyphens, so "Sample ID" becomes "sample id" and
                    // matches only through "id", while "Sample_ID" becomes "sampleid".
                    tempStr = RemoveNonAlphabetic(splitedList[i]);
                    tempStr = tempStr.ToLower();

                    index = tempStr.IndexOf("sampleid");
                    if (index != -1)
                        return i;

                    index = tempStr.IndexOf("samplename");
                    if (index != -1)
                        return i;

                    index = tempStr.IndexOf("id");
                    if (index != -1)
                        return i;

                    index = tempStr.IndexOf("name");
                    if (index != -1)
                        return i;
                }
            }

            return -1;
        }

        private string RemoveNonAlphabetic(string str)
        {
            // Keeps letters, digits, whitespace and hyphens; quotes, underscores and dots are
            // dropped, so "\"Sample_ID\"" becomes "SampleID".
            var charArray = (from c in str where char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '-' select c)
                              .ToArray();

            str = new string(charArray);

            return str;
        }

        /// <summary>
        /// Linear scan that ignores case; called once per row, so the cost grows with the square of
        /// the ID count.
        /// </summary>
        private bool CheckDuplicateSampleID(string sampleID)
        {
            foreach (string s in m_sampleIDList)
            {
                if (string.Compare(s, sampleID, true) == 0)
                    return true;
            }

            return false;
        }

        private void CloseDialog(bool isOK)
        {
            // Releases the explorer and the broker subscription before the dialog result is set.
            CleanUp();

            if (isOK)
                base.CloseDialog(System.Windows.Forms.DialogResult.OK);
            else
                base.CloseDialog(System.Windows.Forms.DialogResult.Cancel);
        }

        private void Refresh()
        {
            try
            {
                // Rescans the devices before rebuilding the roots and updating the buttons; any
                // exception is logged and the current view is kept.
                m_USBFileExplorer.CheckUSBDevices();

                InitFileFolderExplorer();

                this.UpdateUIOnUSBStorageChanged();
            }
            catch (Exception ex)
            {
                Core.Exceptions.HandleException.Process("ImportSampleInfo:Refresh", ex);
            }

        }

        #endregion

        #region Event Handling

        [Agilent.Instrumentation.Framework.EventBroker.EventSubscription("ImportSampleInfo.RefreshBtn.Click",
                                                        typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void Refresh_OnClick(System.Object sender, EventArgs e)
        {
            // Refresh does nothing unless USB mode is active.
            if (m_USBChecked)
                Refresh();
        }

        [Agilent.Instrumentation.Framework.EventBroker.EventSubscription("ImportSampleInfo.ImportBtn.Click",
                                                        typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void Import_OnClick(System.Object sender, EventArgs e)
        {
            try
            {
                bool result = GetSelectedFilePath();
                if (!result)
                {
                    base.ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, MessageBoxIcon.Hand, Core.Forms.ButtonType.OK);
                    return;
                }

                result = CopySelectedFileToTempFolder(m_selectedFilePath);
                if (!result)
                {
                    base.ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, MessageBoxIcon.Hand, Core.Forms.ButtonType.OK);
                    return;
                }

                // Parses the temp copy rather than the file on the USB drive; the copy is deleted
                // whether parsing fails or succeeds.
                result = ReadSampleID(m_tempFilePath);
                if (!result)
                {
                    File.Delete(m_tempFilePath);
                    base.ShowMessageBox(m_errorMessage, MessageBoxCaption.Error, MessageBoxIcon.Hand, Core.Forms.ButtonType.OK);
                    return;
                }

                File.Delete(m_tempFilePath);

                CloseDialog(true);
            }
            catch (Exception ex)
            {
                // An unexpected exception, such as an empty file or a failed delete, is logged and
                // the dialog stays open.
                Core.Exceptions.HandleException.Process("ImportSampleInfo.Import_OnClick", ex);
            }
        }

        [Agilent.Instrumentation.Framework.EventBroker.EventSubscription("ImportSampleInfo.CancelBtn.Click",
                                                                typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void CancelImportSampleInfo_OnClick(System.Object sender, EventArgs e)
        {
            try
            {
                // Closes with Cancel; SampleIDList is not cleared here.
                CloseDialog(false);
            }
            catch (Exception ex)
            {
                Core.Exceptions.HandleException.Process("ImportSampleInfo.CancelImportSampleInfo_OnClick", ex);
            }
        }

        #endregion
    }
}
