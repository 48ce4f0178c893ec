/*
 * Imports a .bjp protocol package picked from a USB drive into the protocol store and updates the
 * supported-protocol list. The screen shows USB disks as roots in a file explorer panel. It
 * rebuilds them when the event broker reports a USB storage change, and enables the import button
 * only when a .bjp entry is selected. Clicking import sets ComponentLock and runs ImportProtocol
 * on a worker thread: it copies the file to a temp folder, unpacks it into TempUnzip, checks
 * FileInfo.xml and the files it names, then moves the package into place and records the version.
 * These steps pass data through instance fields, so each must run after the one before it, and
 * each failure leaves its reason in m_message. HandleProtocolUpdateStatus closes each import
 * attempt by showing m_message, re-enabling the controls and releasing the lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.FileIO;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Agilent.Instrumentation.Framework.Core;
using System.Linq;
using Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager;
using System.Threading;
using System.Drawing;
using Agilent.Exquisitor.Compact.BlueJay;
using File = System.IO.File;
using FileInfo = System.IO.FileInfo;
using Directory = System.IO.Directory;

namespace Agilent.Instrumentation.Framework.Bluejay.ProtocolUpdate
{
    /// <summary>
    /// Screen logic built on AppBase: colControls holds the screen's controls by name, and the
    /// constants below are the keys used to reach the error label, the import button and the file
    /// explorer panel.
    /// </summary>
    internal class ProtocolUpdate : AppBase
    {
        #region Constant

        private const string ERROR_LABEL = "ErrorLbl";
        private const string IMPORT_BUTTON = "btnImportProtocol";
        private const string PROTOCOL_UPDATE_PANEL_FILE_EXPLORER = "PanelFileExplorer";

        #endregion

        #region Private Variables


        /// <summary>
        /// Set by VerifySelectedProtocol and read by ImportSelectedProtocol. For name PCR and
        /// version 2.1 this holds PCR_v2.1, newProtocolFilesPath is ProtocolFilesPath combined with
        /// PCR, and protocolNameWithVersionBJP is that folder combined with PCR_v2.1.bjp.
        /// </summary>
        private string protocolNameWithVersion;
        private string newProtocolFilesPath;
        private string protocolNameWithVersionBJP;


        private FileFolderBrowserArguments m_filerFolderBrowserArgs; //model event args
        /// <summary>
        /// Created by InitFileExplorer and released in CleanUp or before being recreated; its
        /// USBDisk list supplies the explorer roots and IsUSBPluggedIn decides which panel is
        /// shown.
        /// </summary>
        private USBFileExplorer m_USBFileExplorer;
        /// <summary>
        /// Taken from ProtocolFileManager.ProtocolDetails during ImportSelectedProtocol; entries
        /// are changed in memory there and written to the supported-protocol list file afterwards
        /// by ImportProtocol.
        /// </summary>
        private ProtocolDetails m_protocolDetails;
       
        private string m_application = string.Empty;
        private string m_protocolName = string.Empty;
        private string m_version = string.Empty;
        private string m_selectedFilePath = string.Empty;
        /// <summary>
        /// Text shown by HandleProtocolUpdateStatus; each step that fails writes its reason here
        /// before returning false, and the success paths write the result message.
        /// </summary>
        private string m_message = string.Empty;
        /// <summary>
        /// Starts as the temp folder itself and is replaced by CopySelectedFileToTempFolder with
        /// the full path of the copied .bjp, which UnpackProtocolFile and ImportSelectedProtocol
        /// then use.
        /// </summary>
        private string m_tempFilePath = BluejaySettings.PathCollection.TempPath;
        private string m_tempUnzipFilePath = Path.Combine(BluejaySettings.PathCollection.TempPath, "TempUnzip");
        /// <summary>
        /// Allowed extensions without the leading dot, compared case-insensitively by
        /// VerifyFileExtension and also handed to the explorer panel as its filter.
        /// </summary>
        private string[] m_fileFilterList = { "bjp" };
        /// <summary>
        /// Holds the same path as SupportedProtocolListFilePath; ImportSelectedProtocol prefixes it
        /// with CurrentAppPath to find the copy that ships with the application.
        /// </summary>
        private string m_appSettingXmlPath = BluejaySettings.PathCollection.SupportedProtocolListFilePath;
        // The list keeps paths from the storage root ("/Files/Protocols/..."), as ProtocolFileManager writes them and CoreIntergration reads them.
        private string m_protocolFilesPath = "/Files/Protocols";
        /// <summary>
        /// FileInfo.xml of the package being imported, filled by VerifySelectedProtocol and read
        /// again there for the run setup and settings.
        /// </summary>
        private Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo m_currentProtocolFileInfo;

        #endregion

        #region IAppLogic Implementation

        /// <summary>
        /// Runs when the screen is shown. The selection handler is attached before InitFileExplorer
        /// fills the panel, so picks made right after loading update the import button, and any
        /// open progress dialog is closed.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            ((UIFileExplorer)colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER]).UIFileExplorer_SelectedIndexChanged += new EventHandler(FileExplorer_SelectedIndexChanged);
            InitFileExplorer();
            colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER].Focus();
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnDispose()
        {
            // Releases the USB explorer, clears the panel and drops both subscriptions before the
            // base disposal runs.
            CleanUp();
            base.OnDispose();
        }

        #endregion

        #region UI Related Functions

        private void SetLayerVisibility(string layerName, bool isVisible)
        {
            colControls[layerName].UIVisible = isVisible;
        }

        private void SetErrorLblText(string text)
        {
            colControls[ERROR_LABEL].MainText = text;
        }

        #endregion

        #region Handle For Protocol Update

        /// <summary>
        /// Undoes what OnDataFromPreviousForm and InitFileExplorer set up; removing a new
        /// EventHandler for the same method detaches the one added earlier, because delegates
        /// compare by target and method.
        /// </summary>
        private void CleanUp()
        {
            if (m_USBFileExplorer != null)
            {
                m_USBFileExplorer.CleanUp();
                m_USBFileExplorer = null;
            }
            ((UIFileExplorer)colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER]).Clear();
            ((UIFileExplorer)colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER]).UIFileExplorer_SelectedIndexChanged -= new EventHandler(FileExplorer_SelectedIndexChanged);
            RemoveEventSubscriptions();
        }

        /// <summary>
        /// Expands the temp .bjp into m_tempUnzipFilePath through ProtocolFileManager. It needs
        /// CopySelectedFileToTempFolder to have set m_tempFilePath first, and it turns any
        /// exception into a false result with a message for the user.
        /// </summary>
        private bool UnpackProtocolFile()
        {
            try
            {
                CoreIntergration.Instance.ProtocolFileManager.DecryptProtocolFile(m_tempFilePath, m_tempUnzipFilePath);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError(string.Empty, "ProtocolUpdate:UnpackProtocolFile", string.Format("{0}{1}", "Unable to unpack BJP file", ex.Message));
                m_message = "Unable to unpack the selected .bjp file.";
                return false;
            }
        }

        /// <summary>
        /// Checks the unpacked package before anything is written to the protocol store. It reads
        /// FileInfo.xml and requires a name and version usable as single folder names. It then
        /// resolves the application and derives the target paths. Every file named by FileInfo.xml
        /// must be among the .xml files at the top of the unzip folder, and every image the deck
        /// setup steps refer to must exist. The first problem found returns false with m_message
        /// set.
        /// </summary>
        private bool VerifySelectedProtocol()
        {
            bool isContainedDeckSetup = false;
            string protocolInfoFilePath = Path.Combine(m_tempUnzipFilePath, "FileInfo.xml");
            if (File.Exists(protocolInfoFilePath))
            {
                //get protocol name
                m_currentProtocolFileInfo = XMLSerialization.Deserialize<Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo>(protocolInfoFilePath);
                // FileInfo.xml is read outside any try here, so an exception while deserializing
                // it leaves this method and is caught by ImportProtocol.
                m_protocolName = m_currentProtocolFileInfo.ProtocolName;
                m_version = m_currentProtocolFileInfo.Version;
                if (string.IsNullOrEmpty(m_protocolName) || string.IsNullOrEmpty(m_version))
                {
                    SetErrorLog("ProtocolUpdate:VerifySelectedProtocol", "Null value on protocolName/version after deserialize fileinfo");
                    m_message = "Protocol name / version was not defined in the FileInfo.xml. Import a valid BJP file.";
                    return false;
                }
                // Name and version become folder and file names in the protocol store, so values
                // such as .., a/b or names with path characters GetFileName rejects are turned
                // away here.
                if (!IsSingleFolderName(m_protocolName) || !IsSingleFolderName(m_version))
                {
                    SetErrorLog("ProtocolUpdate:VerifySelectedProtocol", "Protocol name/version in fileinfo is not a single folder name");
                    m_message = "Protocol name / version in the FileInfo.xml is not a valid folder name. Import a valid BJP file.";
                    return false;
                }

                //get application name if it is defined in FileInfo.xml, otherwise try to get it from ProtocolApplication.xml
                m_application = string.Empty;
                if (m_currentProtocolFileInfo.RunSetup != null &&
                    m_currentProtocolFileInfo.RunSetup.RunSetupMisc != null
                    && !string.IsNullOrEmpty(m_currentProtocolFileInfo.RunSetup.RunSetupMisc.Application))
                {
                    m_application = m_currentProtocolFileInfo.RunSetup.RunSetupMisc.Application;
                }
                else if (!CoreIntergration.Instance.ProtocolFileManager.ProtocolApplications.ProtocolApplicationList.Any(x => x.Protocol == m_protocolName))
                {
                    SetErrorLog("ProtocolUpdate:VerifySelectedProtocol", "Null value on protocol application after deserialize fileinfo.");
                    m_message = "Protocol application was not defined in the FileInfo.xml. Import a valid BJP file.";
                    return false;
                }

                protocolNameWithVersion = string.Format("{0}_v{1}", m_protocolName, m_version);
                newProtocolFilesPath = Path.Combine(BluejaySettings.PathCollection.ProtocolFilesPath, m_protocolName);
                protocolNameWithVersionBJP = Path.Combine(newProtocolFilesPath, string.Format("{0}.bjp", protocolNameWithVersion));

                //get deck setup steps file name from xml files in unzipped folder
                string[] deckSetupList = Directory.GetFiles(m_tempUnzipFilePath, "*.xml").Select(t => Path.GetFileName(t)).ToArray();

                //get all file names from fileinfo settings
                List<string> fileList = new List<string>();
                // Collects each distinct non-empty file name across all packaged file sets.
                foreach (PackagedProtocolFileSet set in m_currentProtocolFileInfo.PackagedProtocolFileSets)
                {
                    foreach (PackagedFile file in set.PackagedFiles)
                    {
                        if (!string.IsNullOrEmpty(file.FileName) && !fileList.Contains(file.FileName))
                        {
                            fileList.Add(file.FileName);
                        }
                    }
                }

                //get labware tables path
                try
                {
                    // SingleOrDefault throws when more than one setting has this category, and a
                    // missing ProtocolSettings or SettingCollection also throws; both land in the
                    // catch and fail the import, while no matching setting just adds nothing.
                    ProtocolSetting lw = m_currentProtocolFileInfo.ProtocolSettings.SettingCollection.SingleOrDefault(d => d.SettingCategory == SettingCategory.LabwareTable);
                    if (lw != null && !fileList.Contains(lw.FileName))
                        fileList.Add(lw.FileName);
                }
                catch (Exception exp)
                {
                    SetErrorLog("ProtocolUpdate:VerifySelectedProtocol",
                        string.Format("Missing category:{0} - {1}", SettingCategory.LabwareTable.ToString(), exp.Message));
                    m_message = "Missing the Labware Table Settings in the FileInfo.xml. Import a valid BJP file.";
                    return false;
                }

                //get thermal config path
                try
                {
                    // Same rule as the labware table: at most one thermal configuration setting,
                    // added once if present.
                    ProtocolSetting tc = m_currentProtocolFileInfo.ProtocolSettings.SettingCollection.SingleOrDefault(d => d.SettingCategory == SettingCategory.ThermalConfig);
                    if (tc != null && !fileList.Contains(tc.FileName))
                    {
                        fileList.Add(tc.FileName);
                    }
                }
                catch (Exception exp)
                {
                    SetErrorLog("ProtocolUpdate:VerifySelectedProtocol",
                        string.Format("Missing category:{0} - {1}", SettingCategory.ThermalConfig.ToString(), exp.Message));
                    m_message = "Missing the Thermal Configuration Settings in the FileInfo.xml. Import a valid BJP file.";
                    return false;
                }


                //add deck setup steps file name if it is defined in FileInfo.xml
                if (m_currentProtocolFileInfo.RunSetup != null &&
                m_currentProtocolFileInfo.RunSetup.RunSetupDeckSetup != null
                && !string.IsNullOrEmpty(m_currentProtocolFileInfo.RunSetup.RunSetupDeckSetup.FileName))
                {
                    // Added without the duplicate check; a name already in the list is just
                    // checked twice. The flag records that the image check below is needed.
                    fileList.Add(m_currentProtocolFileInfo.RunSetup.RunSetupDeckSetup.FileName);
                    isContainedDeckSetup = true;
                }

                //need to check is there any missing file from protocol bjp
                bool isContained = false;
                string missingFileName = string.Empty;
                // Stops at the first listed name with no exact, case-sensitive match in
                // deckSetupList, keeping that name in missingFileName for the message.
                foreach (string fileName in fileList)
                {
                    if (string.IsNullOrEmpty(fileName))
                        continue;
                    isContained = false;
                    foreach (string file in deckSetupList)
                    {
                        if (fileName == file)
                        {
                            isContained = true;
                            break;
                        }
                    }

                    if (!isContained)
                    {
                        missingFileName = fileName;
                        break;
                    }
                }

                //need to check the image existance if setup file is contained and all other files have verified
                if (isContained && isContainedDeckSetup)
                {
                    // Here isContained is true only because every listed file matched, since the
                    // loop above breaks on the first miss.
                    try
                    {
                        //loop images list and validate that every image referred by the step list exists
                        DeckSetupSteps setStep = XMLSerialization.Deserialize<DeckSetupSteps>(Path.Combine(m_tempUnzipFilePath, m_currentProtocolFileInfo.RunSetup.RunSetupDeckSetup.FileName));
                        // A deck setup file with no steps fails the import, as does any exception
                        // while reading it, which the catch below reports with the file name.
                        if (setStep == null || setStep.StepList == null || setStep.StepList.Count == 0)
                        {
                            SetErrorLog(
                                "ProtocolUpdate:VerifySelectedProtocol",
                                string.Format("No step was found after deserialize {0}.", m_currentProtocolFileInfo.RunSetup.RunSetupDeckSetup.FileName));
                            m_message = "No step was found in Deck Setup Steps file. Import a valid BJP file.";
                            return false;
                        }

                        foreach (Step stpNode in setStep.StepList)
                        {
                            if (stpNode.ImagesList != null)
                            {
                                foreach (Agilent.Exquisitor.Compact.BlueJay.Image imgNode in stpNode.ImagesList)
                                {
                                    // Image paths are taken relative to the unzip folder and empty
                                    // ones are skipped. The first missing image sets isContained
                                    // to false, so both loops stop and the failure branch below
                                    // names that image.
                                    if (!string.IsNullOrEmpty(imgNode.ImagePath) && !File.Exists(Path.Combine(m_tempUnzipFilePath, imgNode.ImagePath)))
                                    {
                                        missingFileName = imgNode.ImagePath;
                                        isContained = false;
                                        break;
                                    }
                                }
                                if (!isContained)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        SetErrorLog("ProtocolUpdate:VerifySelectedProtocol",
                            string.Format("Failed to deserialize {0} - {1}", m_currentProtocolFileInfo.RunSetup.RunSetupDeckSetup.FileName, exception.Message));
                        m_message = "Invalid Deck Setup Steps file. Import a valid BJP file.";
                        return false;
                    }
                }

                // True only if all listed files matched and, when a deck setup file is named, all
                // of its images exist.
                if (isContained)
                {
                    return true;
                }
                else
                {
                    SetErrorLog("ProtocolUpdate:VerifySelectedProtocol", string.Format("{0} not found in {1}", missingFileName, m_tempUnzipFilePath));
                    m_message = string.Format("File {0} does not exist in the BJP file. Import a valid BJP file.", missingFileName);
                    return false;
                }
            }
            else
            {
                SetErrorLog("ProtocolUpdate:VerifySelectedProtocol", string.Format("FileInfo.xml not exists in {0}", m_tempUnzipFilePath));
                m_message = "FileInfo.xml does not exist in the BJP file. Import a valid BJP file.";
                return false;
            }
        }

        /// <summary>
        /// Moves the verified package into the protocol store and updates the in-memory protocol
        /// list; ImportProtocol writes the list file afterwards. Three cases follow from what
        /// already exists: a new protocol folder, a new version in an existing folder, or a version
        /// already present, which asks the user whether to overwrite. The temp unzip folder is
        /// deleted at the end of the success path, and any exception returns false with a general
        /// message.
        /// </summary>
        private bool ImportSelectedProtocol()
        {
            try
            {

                // The overwrite question is shown through the import button's Invoke, because this
                // method runs on the worker thread started by ImportProtocol_OnClick; the lambda
                // reports the choice back through isOverwrite.
                Action SetDecideFlag = null;
                bool isOverwrite = false;
                string imporMessage = string.Format("Successfully imported the .bjp file {0}.", protocolNameWithVersion);


                // Creates the store root if absent so the per-protocol folder below can be created
                // under it.
                if (!Directory.Exists(BluejaySettings.PathCollection.ProtocolFilesPath))
                {
                    Directory.CreateDirectory(BluejaySettings.PathCollection.ProtocolFilesPath);
                }

                // On first use the list file is seeded from the copy under CurrentAppPath.
                if (!File.Exists(BluejaySettings.PathCollection.SupportedProtocolListFilePath))
                {
                    File.Copy(string.Format("{0}{1}", BluejaySettings.PathCollection.CurrentAppPath, m_appSettingXmlPath),
                        BluejaySettings.PathCollection.SupportedProtocolListFilePath);
                }

                //change attribute to normal to ensure can write and delete
                FileInfo xmlInfo = new FileInfo(BluejaySettings.PathCollection.SupportedProtocolListFilePath);
                // Cleared so the list file can be written or deleted during the import; set back
                // to read-only near the end of the success path.
                xmlInfo.Attributes = FileAttributes.Normal;

                m_protocolDetails = CoreIntergration.Instance.ProtocolFileManager.ProtocolDetails;

                if (!Directory.Exists(newProtocolFilesPath))
                {
                    // New protocol: the unpacked files are kept under
                    // ProtocolUnzipPath/name/version, the protocol folder is created and the .bjp
                    // moved into it, and only if the move produced the file is a new list entry
                    // added at the top.
                    CopyDecryptFile();
                    Directory.CreateDirectory(newProtocolFilesPath);
                    File.Move(m_tempFilePath, protocolNameWithVersionBJP);                    

                    if (File.Exists(protocolNameWithVersionBJP))
                    {
                        CreateNewProtocolList();
                        m_message = imporMessage;
                    }
                }
                else if (Directory.Exists(newProtocolFilesPath) && !File.Exists(protocolNameWithVersionBJP))
                {
                    // Known protocol, new version. The version is appended unselected and the
                    // protocol moved to the front of the list. ImportProtocol later marks this
                    // version selected and the others unselected.
                    CopyDecryptFile();
                    File.Move(m_tempFilePath, protocolNameWithVersionBJP);

                    if (File.Exists(protocolNameWithVersionBJP))
                    {
                        // First throws when no entry has this name, which the outer catch turns
                        // into a failed import.
                        Protocol newProtocol = m_protocolDetails.Protocols.First(x => x.ProtocolName == m_protocolName);

                        if (newProtocol != null)
                        {
                            DebugLogger.Instance.AddDebug("ProtocolUpdate", "ImportSelectedProtocol()", string.Format("protocol name: {0}", newProtocol.ProtocolName));
                            newProtocol.Application = m_application ;
                            newProtocol.Version.Add(new ProtocolVersion { Version = m_version, Selected = false, Path = Path.Combine(m_protocolFilesPath + "/" + m_protocolName, protocolNameWithVersion + ".bjp") });
                            //move new protocol to the top
                            m_protocolDetails.Protocols.Remove(newProtocol);
                            m_protocolDetails.Protocols.Insert(0, newProtocol);
                        }
                        m_message = imporMessage;
                    }
                }
                else if (Directory.Exists(newProtocolFilesPath) && File.Exists(protocolNameWithVersionBJP))
                {
                    // Version already present: the progress dialog is closed so the question box
                    // can be answered.
                    StaticControl.Instance.CloseProgressDialog();
                    this.colControls[IMPORT_BUTTON].Invoke(SetDecideFlag = ()=>
                    {
                        m_message = "The protocol file already exists. Do you want to overwrite it?";
                        if (ShowMessageBox(m_message, MessageBoxCaption.Question, MessageBoxIcon.Question, ButtonType.YesNo) == DialogResult.Yes)
                        {
                            isOverwrite = true;
                        }
                        else
                        {
                            // Declining restores the progress dialog and leaves this message; the
                            // method still returns true, so ImportProtocol goes on and shows this
                            // text as information.
                            StaticControl.Instance.ShowProgressDialog();
                            m_message = "Unable to detect an imported .bjp file.";
                        }
                    });


                    if (isOverwrite)
                    {
                        StaticControl.Instance.ShowProgressDialog();
                        // Overwrite. The old unpacked files for this name and version are made
                        // writable and deleted, and the new ones are copied in their place. The
                        // existing .bjp then has its attributes cleared, is deleted, and is
                        // replaced by the temp copy.
                        string logDir = string.Format("{0}/{1}/{2}", BluejaySettings.PathCollection.ProtocolUnzipPath, m_protocolName, m_version);
                        if (Directory.Exists(logDir))
                        {
                            string[] files = Directory.GetFiles(logDir);
                            foreach (string filename in files)
                            {
                                Agilent.Instrumentation.Framework.Core.FileIO.File.RemoveFileAttributes(filename, FileAttributes.ReadOnly);
                                File.Delete(filename);
                            }
                        }

                        CopyDecryptFile();
                        FileInfo protocolInfo = new FileInfo(protocolNameWithVersionBJP);
                        protocolInfo.Attributes = FileAttributes.Normal;
                        System.IO.File.Delete(protocolNameWithVersionBJP);
                        File.Move(m_tempFilePath, protocolNameWithVersionBJP);
                        m_message = string.Format("Successfully replaced the .bjp file {0}.", protocolNameWithVersion);

                        // The version list is left as is because this version is already recorded;
                        // only the application is updated and the protocol moved to the front.
                        Protocol updatedewProtocol = m_protocolDetails.Protocols.First(x => x.ProtocolName == m_protocolName);
                        if (updatedewProtocol != null)
                        {
                            updatedewProtocol.Application = m_application;
                            //move new protocol to the top
                            m_protocolDetails.Protocols.Remove(updatedewProtocol);
                            m_protocolDetails.Protocols.Insert(0, updatedewProtocol);
                        }
                    }
                }

                //put back the original attribute
                xmlInfo.Attributes = FileAttributes.ReadOnly;

                //get rid of the temp unzip folder
                Directory.Delete(m_tempUnzipFilePath, true);

                return true;
            }
            catch (Exception ex)
            {
                SetErrorLog("ProtocolUpdate:ImportSelectedProtocol", string.Format("Unable to import selected protocol. - {0}", ex.Message));
                m_message = "Invalid protocol files. Import a valid BJP file.";
                return false;
            }
        }

        //copy decrypted files to persistant folder
        private void CopyDecryptFile()
        {
            // Copies only the files directly in the unzip folder into
            // ProtocolUnzipPath/name/version, overwriting same-named files; it relies on
            // VerifySelectedProtocol having set the name and version.
            string logDir = string.Format("{0}/{1}/{2}", BluejaySettings.PathCollection.ProtocolUnzipPath, m_protocolName, m_version);
            string sourcePath = string.Empty;
            string destPath = string.Empty;
            string[] originalFiles = Directory.GetFiles(m_tempUnzipFilePath);

            if (!Directory.Exists(logDir))
                Directory.CreateDirectory(logDir);

            foreach (string fileName in originalFiles)
            {
                sourcePath = Path.GetFileName(fileName);
                destPath = Path.Combine(logDir, sourcePath);
                File.Copy(fileName, destPath, true);
            }
        }

        /// <summary>
        /// Builds the entry for a protocol not yet listed, with its one version selected, and puts
        /// it first in the list.
        /// </summary>
        private void CreateNewProtocolList()
        {
            Protocol newProtocol = new Protocol
            {
                Application = m_application,
                ProtocolName = m_protocolName,
                Version = new List<ProtocolVersion>
                {
                    new ProtocolVersion { Version = m_version, Selected = true, Path = Path.Combine(m_protocolFilesPath + "/" + m_protocolName, protocolNameWithVersion + ".bjp") }
                },
            };
            m_protocolDetails.Protocols.Insert(0, newProtocol);
        }

        /// <summary>
        /// Last step of each import attempt. It closes the progress dialog, then through the import
        /// button's Invoke shows m_message as information or error and re-enables the button and
        /// the explorer. ComponentLock is released even if showing the result throws.
        /// </summary>
        private void HandleProtocolUpdateStatus(bool isSuccess)
        {
            try
            {
                StaticControl.Instance.CloseProgressDialog();
                Action ShowImportResult = null;

                this.colControls[IMPORT_BUTTON].Invoke(ShowImportResult = () =>
                {
                    if (isSuccess)
                        ShowMessageBox(this.m_message, MessageBoxCaption.Information, MessageBoxIcon.None, ButtonType.OK);
                    else
                        ShowMessageBox(m_message, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                    this.colControls[IMPORT_BUTTON].UIEnabled = true;
                    this.colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER].Enabled = true;
                });
                ComponentLock = false;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("ProtocolUpdate:HandleProtocolUpdateStatus - {0}", ex.Message));
                ComponentLock = false;
            }
        }

        /// <summary>
        /// Logs through ErrorLogger with an empty first argument, the form every failure in this
        /// class uses.
        /// </summary>
        private void SetErrorLog(string title, string description)
        {
            ErrorLogger.Instance.AddError(string.Empty, title, description);
        }

        /// <summary>
        /// Accepts a name only if Path.GetFileName returns it unchanged: PCR passes, a/b gives b
        /// and fails, and . and .. are refused outright. An ArgumentException from GetFileName also
        /// counts as a fail.
        /// </summary>
        private static bool IsSingleFolderName(string name)
        {
            try
            {
                return name != "." && name != ".." && Path.GetFileName(name) == name;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        #endregion

        #region Protocol Update File Explorer Related Functions

        /// <summary>
        /// Rebuilds the USB browsing state from scratch. It releases any previous USBFileExplorer,
        /// sets the panel filter and renews the storage-change subscription. It then creates the
        /// explorer, loads its disks as roots and updates which panel shows.
        /// </summary>
        private void InitFileExplorer()
        {
            if (m_USBFileExplorer != null)
            {
                m_USBFileExplorer.CleanUp();
                m_USBFileExplorer = null;
            }

            string filterList = string.Empty;
            // With the single entry bjp the loop only takes the index 0 branch, so filterList
            // becomes bjp.
            for (int index = 0; index < m_fileFilterList.Length; index++)
            {
                if (index == 0)
                    filterList = m_fileFilterList[index];
                else
                    filterList = string.Format("{0}{1},", filterList, m_fileFilterList[index]);
            }

            this.m_filerFolderBrowserArgs = new FileFolderBrowserArguments
            {
                FilterList = filterList,
                PathSelectionType = PathSelectionType.USB,
                BrowseSelectionType = BrowseSelectionType.UserSelection
            };

            ((UIFileExplorer)colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER]).ShowFolderOnly = false;
            ((UIFileExplorer)colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER]).Filter = m_fileFilterList;
            // Removing before adding keeps exactly one subscription when this method runs again.
            RemoveEventSubscriptions();
            AddEventSubscriptions();
            m_USBFileExplorer = new USBFileExplorer(m_filerFolderBrowserArgs);
            InitFileFolderExplorer();
            UpdateUIOnUSBStorageChanged();
        }

        /// <summary>
        /// Enables import only when GetSelectedFilePath accepts the current selection; that call
        /// also leaves its reason in m_message.
        /// </summary>
        private void UpdateImportButton()
        {
            if (GetSelectedFilePath())
                this.colControls[IMPORT_BUTTON].UIEnabled = true;
            else
                this.colControls[IMPORT_BUTTON].UIEnabled = false;
        }

        /// <summary>
        /// Reads the selected explorer entry into m_selectedFilePath and accepts it only if its
        /// extension is allowed. m_message is cleared first so no stale text remains. An index
        /// below 0 means nothing is selected and returns false with a prompt.
        /// </summary>
        private bool GetSelectedFilePath()
        {
            m_message = string.Empty;
            int selectedIndex = ((UIFileExplorer)colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER]).SelectedIndex;
            if (selectedIndex < 0)
            {
                m_message = "Select a file to import.";
                return false;
            }
            else
            {
                m_selectedFilePath = ((UIFileExplorer)colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER]).CurrentDirectoryContent[selectedIndex].Path;
                bool result = VerifyFileExtension(m_selectedFilePath);
                if (!result)
                {
                    m_message = string.Format("Select a file with file extension .{0}.", m_fileFilterList);
                    return false;
                }

                return true;
            }
        }

        private void AddEventSubscriptions()
        {
            CEventBroker.getInstance().AddSubscription("USBFileExplorer.USBStorageChanged", this, UpdateUSBStorageChanged, new UserInterface());
        }

        private void RemoveEventSubscriptions()
        {
            CEventBroker.getInstance().RemoveSubscription("USBFileExplorer.USBStorageChanged", this, UpdateUSBStorageChanged);
        }

        /// <summary>
        /// Runs on each USB storage change published through the event broker; the roots are
        /// rebuilt from the current disks before visibility and the import button are refreshed.
        /// </summary>
        private void UpdateUSBStorageChanged(object sender, EventArgs e)
        {
            USBStorageChangedEventArgs usbStorageArgs = (USBStorageChangedEventArgs)e;
            InitFileFolderExplorer();
            UpdateUIOnUSBStorageChanged();
        }

        /// <summary>
        /// Clears the panel and adds each USB disk as its own root; needs m_USBFileExplorer to be
        /// set.
        /// </summary>
        private void InitFileFolderExplorer()
        {
            ((UIFileExplorer)this.colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER]).Clear();

            foreach (string disk in m_USBFileExplorer.USBDisk)
            {
                ((UIFileExplorer)this.colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER]).AddRoot(new string[] { disk });
            }
        }

        /// <summary>
        /// Shows the explorer when a USB device is present; otherwise it hides the explorer and
        /// shows the error label. Either way the import button is checked again.
        /// </summary>
        private void UpdateUIOnUSBStorageChanged()
        {
            if (m_USBFileExplorer == null)
                return;

            if (m_USBFileExplorer.IsUSBPluggedIn)
            {
                SetLayerVisibility(PROTOCOL_UPDATE_PANEL_FILE_EXPLORER, true);
                SetLayerVisibility(ERROR_LABEL, false);
            }
            else
            {
                SetLayerVisibility(PROTOCOL_UPDATE_PANEL_FILE_EXPLORER, false);
                SetErrorLblText("No USB device detected...");
                SetLayerVisibility(ERROR_LABEL, true);
            }

            UpdateImportButton();
        }

        #endregion

        #region Private File Function
        /// <summary>
        /// Drops the first character of the path, takes the extension without its dot, and compares
        /// it case-insensitively with each allowed extension. For a path ending in Run.BJP, the
        /// extension BJP matches bjp.
        /// </summary>
        private bool VerifyFileExtension(string filePath)
        {
            string fileExtension = string.Empty;
            filePath = filePath.Substring(1, filePath.Length - 1);
            fileExtension = Path.GetExtension(filePath);

            if (fileExtension.StartsWith("."))
                fileExtension = fileExtension.TrimStart(new char[] { '.' });

            foreach (string filter in m_fileFilterList)
            {
                if (String.Compare(fileExtension, filter, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the chosen file into TempPath under its own name, creating TempPath and its
        /// TempUnzip subfolder if needed, and records the copy's path in m_tempFilePath for the
        /// later steps.
        /// </summary>
        private bool CopySelectedFileToTempFolder(string filePath)
        {
            string fileName = string.Empty;
            string tempFolder = string.Empty;

            try
            {
                fileName = Path.GetFileName(filePath);

                if (!Directory.Exists(BluejaySettings.PathCollection.TempPath))
                {
                    Directory.CreateDirectory(BluejaySettings.PathCollection.TempPath);
                }

                if (!Directory.Exists(m_tempUnzipFilePath))
                {
                    Directory.CreateDirectory(m_tempUnzipFilePath);
                }

                m_tempFilePath = Path.Combine(BluejaySettings.PathCollection.TempPath, fileName);
                // A leftover read-only copy from an earlier import would make the overwriting copy
                // fail, so its attributes are reset first.
                if (File.Exists(m_tempFilePath))
                {
                    FileInfo file = new FileInfo(m_tempFilePath);
                    file.Attributes = FileAttributes.Normal;
                }
                File.Copy(filePath, m_tempFilePath, true);

                return true;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("ProtocolUpdate:CopySelectedFileToTempFolder() - Error copying bjp file to temp {0}", ex.Message));
                m_message = "Failed to copy .bjp file to temporary folder.";
                return false;
            }
        } 
        #endregion

        #region Event Handler
        /// <summary>
        /// Only a real selection (index 0 or above) checks the import button again; a cleared
        /// selection leaves the button as it was.
        /// </summary>
        void FileExplorer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (((UIFileExplorer)colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER]).SelectedIndex > -1)
            {
                UpdateImportButton();
            }
        }

        #region UI Events

        /// <summary>
        /// Bound through the event broker to the close button's click topic; switches to the form
        /// named Protocols.
        /// </summary>
        [EventSubscription("ProtocolUpdate.btnCloseProtocolUpdate.Click", typeof(UserInterface))]
        public void CloseProtocolUpdate_OnClick(object sender, EventArgs e)
        {
            LoadForm("Protocols");
        }

        /// <summary>
        /// Import button click: disables the controls, shows progress and sets ComponentLock, then
        /// hands the work to a new thread instead of running it on the UI thread.
        /// HandleProtocolUpdateStatus undoes all of these when the work ends.
        /// </summary>
        [EventSubscription("ProtocolUpdate.btnImportProtocol.Click", typeof(UserInterface))]
        public void ImportProtocol_OnClick(object sender, EventArgs e)
        {
            try
            {
                this.colControls[IMPORT_BUTTON].UIEnabled = false;
                colControls[PROTOCOL_UPDATE_PANEL_FILE_EXPLORER].Enabled = false;
                StaticControl.Instance.ShowProgressDialog();
                ComponentLock = true;

                Thread importThread = new Thread(ImportProtocol);
                importThread.Start();
            }

            catch (Exception ex)
            {
                // If the thread cannot be started, the same status routine restores the controls
                // and reports the failure.
                HandleException.Process(string.Format("ProtocolUpdate:ImportProtocol_OnClick - {0}", ex.Message));
                m_message = "Verification of protocol files failed. Import a valid BJP file.";
                HandleProtocolUpdateStatus(false);
                ComponentLock = false;
            }
        }

        /// <summary>
        /// Worker-thread body. The steps must run in this order because each reads fields the
        /// previous one set: the selection path, then the temp copy path, the unzipped files, and
        /// finally the name, version, application and target paths. A failure is logged with the
        /// step name and m_message and reported at once. On success the version selection is
        /// settled and the protocol list file is written.
        /// </summary>
        private void ImportProtocol()
        {
            bool result = false;
            try
            {
                result = GetSelectedFilePath();
                if (!result)
                {
                    ErrorLogger.Instance.AddError(string.Empty, "ProtocolUpdate:status - GetSelectedFilePath()", m_message);
                    HandleProtocolUpdateStatus(false);
                    return;
                }

                result = CopySelectedFileToTempFolder(m_selectedFilePath);
                if (!result)
                {
                    ErrorLogger.Instance.AddError(string.Empty, "ProtocolUpdate:status - CopySelectedFileToTempFolder", m_message);
                    HandleProtocolUpdateStatus(false);
                    return;
                }

                result = UnpackProtocolFile();
                if (!result)
                {
                    ErrorLogger.Instance.AddError(string.Empty, "ProtocolUpdate:status - UnpackProtocolFile", m_message);
                    HandleProtocolUpdateStatus(false);
                    return;
                }

                result = VerifySelectedProtocol();
                if (!result)
                {
                    ErrorLogger.Instance.AddError(string.Empty, "ProtocolUpdate:status - VerifySelectedProtocol", m_message);
                    HandleProtocolUpdateStatus(false);
                    return;
                }

                result = ImportSelectedProtocol();
                if (!result)
                {
                    ErrorLogger.Instance.AddError(string.Empty, "ProtocolUpdate:status - ImportSelectedProtocol", m_message);
                    HandleProtocolUpdateStatus(false);
                    return;
                }

                // Counts the versions recorded for the imported protocol. With more than one, the
                // version just imported is marked selected and every other one unselected. A
                // single version is left alone, since a new entry is already created with its
                // version selected.
                int updatedProtocolcount = 0;

                if (m_protocolDetails != null
                    && m_protocolDetails.Protocols != null
                    && m_protocolDetails.Protocols.Count > 0)
                {
                    Protocol newProtocol = m_protocolDetails.Protocols.First(x => x.ProtocolName == m_protocolName);

                    if (newProtocol != null
                        && newProtocol.Version != null
                        && newProtocol.Version.Count > 0)
                    {
                        updatedProtocolcount = newProtocol.Version.Count();
                    }
                }

                if (updatedProtocolcount > 1)
                {
                    List<ProtocolVersion> list = m_protocolDetails.Protocols.First(x => x.ProtocolName == m_protocolName).Version;

                    ProtocolVersion latestVersion = list.Find(y => y.Version == m_version);
                    List<ProtocolVersion> nonLatestVersions = m_protocolDetails.Protocols.First(x => x.ProtocolName == m_protocolName).Version.FindAll(y => y.Version != m_version);

                    if (latestVersion != null)
                    {
                        latestVersion.Selected = true;
                    }

                    if (nonLatestVersions != null)
                    {
                        for (int index = 0; index < nonLatestVersions.Count(); index++)
                        {
                            foreach (ProtocolVersion oldVersion in nonLatestVersions)
                            {
                                oldVersion.Selected = false;
                            }
                        }
                    }
                }
                // The list file is made writable only for the serialize call and set back to
                // read-only right after.
                FileInfo xmlInfo = new FileInfo(BluejaySettings.PathCollection.SupportedProtocolListFilePath);
                xmlInfo.Attributes = FileAttributes.Normal;
                m_protocolDetails.Serialize(m_protocolDetails, BluejaySettings.PathCollection.SupportedProtocolListFilePath);
                xmlInfo.Attributes = FileAttributes.ReadOnly;

                // Logs the result message as an event under the current user before the result is
                // shown.
                EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "5000", string.Format("{0} - Import Protocol", AppSetting.ProductName), this.m_message);

                HandleProtocolUpdateStatus(true);
            }
            catch (Exception ex)
            {
                // An unexpected error still ends in HandleProtocolUpdateStatus, so the controls
                // are re-enabled and the lock released.
                HandleException.Process(string.Format("ProtocolUpdate:ImportProtocol_OnClick - {0}", ex.Message));
                HandleProtocolUpdateStatus(false);
            }
        }

        #endregion 

        #endregion
    }
}
