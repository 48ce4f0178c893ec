/*
 * Loads instrument calibration and the selected protocol package, and releases event publications,
 * subscriptions and worker threads on shutdown. For calibration, the controller first loads its
 * settings; the existing calibration file is then copied to a temporary backup, the controller's
 * calibration is saved over it, and the backup is restored if saving fails; a finally block always
 * deletes the backup. For a protocol, a run data model with a ProtocolName must exist first.
 * LoadSelectedProtocol then decrypts the package into a folder per name and version, deserializes
 * FileInfo.xml and computes the run category. It then loads the deck configuration and liquid
 * class files that GetFileName picks for that category. Those steps share
 * m_selectedProtocolFolderPath, m_currentProtocolFileInfo and m_currentProtocolRunCategory, so
 * they must run in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager;
using Agilent.Common.Compact.IO;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.EventBroker;
using File = System.IO.File;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    /// <summary>
    /// All Instruments core related methods shall be put in this file
    /// </summary>
    internal partial class CoreIntergration
    {
        public bool LoadCalibrationFromEeprom(out string message)
        {
            // csvPath is the temporary backup location of the calibration file, in the temp folder
            // and named Calibration.xml; it lets a failed save be rolled back.
            string csvPath = string.Format("{0}/{1}",
                PathCollection.TempPath,
                "Calibration.xml");
            message = string.Empty;
            try
            {
                // Files are touched only when a controller exists and LoadSettingsToCalibration
                // reports success; otherwise the method returns false, though the finally block
                // still removes any leftover backup.
                if (m_controller != null && m_controller.BlueJaySystemModule.LoadSettingsToCalibration())
                {                    
                    #region CopyFile 

                    try
                    {
                        if (!Directory.Exists(PathCollection.TempPath))
                            Directory.CreateDirectory(PathCollection.TempPath);

                        // The read-only attribute is cleared on both the live file and any old
                        // backup, so that the overwriting copies and the delete below are not
                        // refused.
                        Agilent.Instrumentation.Framework.Core.FileIO.File.RemoveFileAttributes(PathCollection.CalibrationFileFullPath, FileAttributes.ReadOnly);
                        if (File.Exists(csvPath))
                            Agilent.Instrumentation.Framework.Core.FileIO.File.RemoveFileAttributes(csvPath, FileAttributes.ReadOnly);

                        // make a temporary copy of a original cal file
                        if (File.Exists(PathCollection.CalibrationFileFullPath))
                        {
                            // The backup is made only when a calibration file already exists. With
                            // no backup, a restore attempt cannot find its source, and the catch
                            // below then skips its own restore because it checks for the backup
                            // first.
                            File.Copy(PathCollection.CalibrationFileFullPath, csvPath, true);
                        }

                        // Writes the controller's Calibration object over the live calibration
                        // path and reports success as a bool rather than by throwing.
                        bool success = ProtocolConfigurationUtility.SaveCalibration(m_controller.Calibration, PathCollection.CalibrationFileFullPath);

                        if (!success)
                        {
                            // On a reported failure, the partly written file is removed and the
                            // backup is copied back, so the previous calibration stays in place.
                            // The error is logged as 8001, log only.
                            File.Delete(PathCollection.CalibrationFileFullPath);
                            File.Copy(csvPath, PathCollection.CalibrationFileFullPath, true);
                            ErrorLogger.Instance.AddError("8001", "CoreIntergration:LoadCalibrationFromEeprom", "Failed to save calibration file.",
                                LogType.LogOnly, true);
                        }
                    }
                    catch (Exception calEx)
                    {
                        // A thrown save error is reported and the backup is restored if one was
                        // made. Execution then continues, so the method still logs the load event
                        // and returns true even when the file could not be saved.
                        HandleException.Process(string.Format("Error saving calibration file: {0}", calEx.Message));
                        if (File.Exists(csvPath))
                            File.Copy(csvPath, PathCollection.CalibrationFileFullPath, true);
                    }
                    // The event is recorded whatever the outcome of the file save, under the
                    // current user's name.
                    EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "8001", "Load Calibration", "Load calibration data from Eeprom");

                    if (m_controller != null && m_controller.Configuration != null)
                    {
                        EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "8001", "Layout Version", m_controller.Configuration.LayoutVersion.ToString());
                        // The integrated-plate flag is derived from the configuration layout
                        // version. A version equal to or above INTEGRATED_PLATE_LAYOUT_VERSION
                        // sets it, and anything lower clears it.
                        m_isIntergratedPlate = m_controller.Configuration.LayoutVersion >= INTEGRATED_PLATE_LAYOUT_VERSION;
                    }

                    return true;

                    #endregion
                }

                return false;
            }

            catch (Exception ex)
            {
                // Errors from the controller load or the event logging end up here. Only these
                // exceptions fill the out message; every other false return leaves it empty.
                HandleException.Process(string.Format("CoreIntergration.cs - LoadCalibrationFromEeprom(): {0}", ex.Message));

                // ProcessException returns the error log entries for the exception; their IDs
                // become the caller's message.
                List<ErrorLogging> logIDList = ProcessException(ex);

                if (logIDList != null && logIDList.Count > 0)
                {
                    StringBuilder s = new StringBuilder();

                    // The IDs are joined with a comma and space and no trailing separator. For
                    // example, IDs 8001 and 8003 give "8001, 8003", and a single ID gives just
                    // "8001".
                    for (int x = 0; x < logIDList.Count; x++)
                    {
                        s.Append(logIDList[x].ErrorID);
                        if (x != logIDList.Count - 1)
                            s.Append(", ");
                    }

                    message = s.ToString();
                }

                return false;
            }
            finally
            {
                // Runs on every path, including the early false return and the exception path, so
                // no backup copy outlives the call.
                if (File.Exists(csvPath))
                    File.Delete(csvPath);
            }
        }
        
        /// <summary>
        /// Returns null both when the file fails VerifyCalibrationFile and when loading throws, so
        /// callers must null-check rather than catch.
        /// </summary>
        private Agilent.Exquisitor.Compact.BlueJay.Calibration LoadCalibrationFromFile(string path)
        {
            try
            {
                Agilent.Exquisitor.Compact.BlueJay.Calibration calibration = ProtocolConfigurationUtility.LoadCalibration(path);

                return VerifyCalibrationFile(calibration) ? calibration : null;
            }
            catch (Exception ex)
            {
                HandleException.Process("CoreIntegration.LoadCalibrationFromFile", ex);
                return null;
            }
        }

        /// <summary>
        /// Each publication is removed only if its delegate is set, and it is then nulled. A second
        /// CleanUp call therefore skips what is already removed.
        /// </summary>
        public void CleanUp()
        {
            if (OnUserChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("Dashboard.UserName.Changed", this, ref OnUserChanged);
                OnUserChanged = null;
            }

            if (OnChillerTemperatureChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("ChillerTemperatureChanged", this, ref OnChillerTemperatureChanged);
                OnChillerTemperatureChanged = null;
            }

            if (OnModuleExceptionReceived != null)
            {
                CEventBroker.getInstance().RemovePublication<CANDataReceivedEventArgs>("ModuleExceptionReceived", this, ref OnModuleExceptionReceived);
                OnModuleExceptionReceived = null;
            }

            if (InstrumentDoorStatusChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("Instrument.InstrumentDoorStatusChanged", this, ref InstrumentDoorStatusChanged);
                InstrumentDoorStatusChanged = null;
            }

            if (WasteBinDoorStatusChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("Instrument.WasteBinDoorStatusChanged", this, ref WasteBinDoorStatusChanged);
                WasteBinDoorStatusChanged = null;
            }

            if (SetHardwareInitFlag != null)
            {
                CEventBroker.getInstance().RemovePublication("Instrument.SetPerformHardwareInitializationFlag", this, ref SetHardwareInitFlag);
                SetHardwareInitFlag = null;
            }

            // Every topic in DOOR_STATUS_THREAD_TOPICS loses this handler before the door status
            // thread is stopped.
            foreach (string topic in DOOR_STATUS_THREAD_TOPICS)
            {
                CEventBroker.getInstance().RemoveSubscription(topic, this, StartStopGetDoorStatus_Changed);
            }
            StopGetDoorStatusThread();

            m_controlSettings = null;

            // The protocol file manager is disposed and nulled. Afterwards GetApplicationList,
            // GetProtocolList and DecrypteProtocol would dereference null until it is recreated.
            if (m_protocolFileManager != null)
            {
                m_protocolFileManager.Dispose();
                m_protocolFileManager = null;
            }

            if (m_getCurrentChillerTempThread != null)
            {
                // Thread.Abort raises ThreadAbortException in the target thread and does not wait
                // for it to finish; the reference is dropped at once. The same pattern is repeated
                // for the three run-time info threads.
                m_getCurrentChillerTempThread.Abort();
                m_getCurrentChillerTempThread = null;
            }

            if (m_pcrRunTimeInfoThread != null)
            {
                m_pcrRunTimeInfoThread.Abort();
                m_pcrRunTimeInfoThread = null;
            }

            if (m_hsmRunTimeInfoThread != null)
            {
                m_hsmRunTimeInfoThread.Abort();
                m_hsmRunTimeInfoThread = null;
            }

            if (m_chillerRunTimeInfoThread != null)
            {
                m_chillerRunTimeInfoThread.Abort();
                m_chillerRunTimeInfoThread = null;
            }
        }

        /// <summary>
        /// Gets the String value of an enum value with its customized attribute EnumValue. E.g. X_AXIS = "+X axis"
        /// </summary>
        /// <param name="value">the enum value</param>
        /// <returns>the value in string</returns>
        public string GetStringValue(Enum value)
        {
            // Finds the enum member's field by the name ToString gives and returns the Value of
            // its first EnumValue attribute. It returns "" when there is no attribute. A null
            // argument, or a combined or undefined value whose name matches no field, makes the
            // reflection calls throw, and the catch also returns "".
            string output = "";
            try
            {
                Type type = value.GetType();
                System.Reflection.FieldInfo fi = type.GetField(value.ToString());
                EnumValue[] attrs = fi.GetCustomAttributes(typeof(EnumValue), false) as EnumValue[];
                if (attrs.Length > 0)
                {
                    output = attrs[0].Value;
                }
                return output;
            }
            catch
            {

                return output = "";
            }
        }

        /// <summary>
        /// Resets the local userpref.xml from application directory to storage card.
        /// </summary>
        /// <returns>succeed or not</returns>
        public bool ResetUserPreference()
        {
            try
            {
                // The stored copy's read-only attribute is cleared only if it exists, because
                // File.Copy with overwrite fails on a read-only target.
                if (File.Exists(PathCollection.UserPreferenceStoragePath))
                {
                    Agilent.Instrumentation.Framework.Core.FileIO.File.RemoveFileAttributes(PathCollection.UserPreferenceStoragePath, FileAttributes.ReadOnly);
                }

                // The application default is copied over the storage copy before reloading. If
                // LoadUserPreference then fails, the method returns false with the file already
                // replaced.
                File.Copy(PathCollection.UserPreferenceAppPath,
                            PathCollection.UserPreferenceStoragePath, true);

                if (!LoadUserPreference())
                    return false;

                m_controller.UserPreference = m_userPreference;
                // Auto-teach settings are reset to defaults and written out as part of the same
                // factory reset.
                AutoTeachSettings.ResetDefaultSettings();
                AutoTeachSettings.Serialize();
                EventLogger.Instance.AddEvent(string.Empty, string.Empty, "Reset Factory setting", string.Empty);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing application default file, is logged and reported
                // as false.
                LogError(ex, "CoreIntergration.ResetUserPreference");
                return false;
            }
        }

        #region Run Data Model

        /// <summary>
        /// Creates the new run data model.
        /// </summary>
        public void CreateNewRunDataModel()
        {
            // The previous model is disposed first, which also resets the run category to None.
            // The next IsProtocolRunCategoryChanged check therefore reports a change once a
            // protocol applies.
            DisposeRunDataModel();

            m_runDataModel = new RunDataModel();
            m_runDataModel.ExperimentName = GetNewFileName();
            m_runDataModel.User = m_User;
        }

        /// <summary>
        /// Disposes the run data model.
        /// </summary>
        public void DisposeRunDataModel()
        {
            if (m_runDataModel != null)
            {
                m_runDataModel.Dispose();
                m_runDataModel = null;
            }

            // Resetting to None forces a category mismatch on the next comparison, because
            // GetProtocolRunCategory returns None only while no run data model exists.
            m_currentProtocolRunCategory = ProtocolCategory.None;
        }

        #endregion

        #region Prot4/Prot5 version

        // Get current protocol file for the run category
        public ProtocolCategory GetProtocolRunCategory()
        {
            // Maps sample size (4 or 8), the aliquot flag and the run mode to a package category.
            // For example, size 4 with aliquoting in Complete mode gives S4QC, and size 8 without
            // aliquoting in Post_PCROnly gives S8Post. Any combination not listed, including size
            // 8 with aliquoting in Complete mode or any other sample size, falls through to Cat96.
            if (RunDataModel == null)
                return ProtocolCategory.None;
            else if (RunDataModel.SampleSize == 4 && RunDataModel.AliquoteSample && ControlSettings.ProtocolRunMode == RunMode.Pre_PCROnly)
                return ProtocolCategory.S4QPre;
            else if (RunDataModel.SampleSize == 4 && RunDataModel.AliquoteSample && ControlSettings.ProtocolRunMode == RunMode.Post_PCROnly)
                return ProtocolCategory.S4QPost;
            else if (RunDataModel.SampleSize == 4 && RunDataModel.AliquoteSample && ControlSettings.ProtocolRunMode == RunMode.Complete)
                return ProtocolCategory.S4QC;
            else if (RunDataModel.SampleSize == 4 && !RunDataModel.AliquoteSample && ControlSettings.ProtocolRunMode == RunMode.Pre_PCROnly)
                return ProtocolCategory.S4Pre;
            else if (RunDataModel.SampleSize == 4 && !RunDataModel.AliquoteSample && ControlSettings.ProtocolRunMode == RunMode.Post_PCROnly)
                return ProtocolCategory.S4Post;
            else if (RunDataModel.SampleSize == 4 && !RunDataModel.AliquoteSample && ControlSettings.ProtocolRunMode == RunMode.Complete)
                return ProtocolCategory.S4C;
            else if (RunDataModel.SampleSize == 8 && RunDataModel.AliquoteSample && ControlSettings.ProtocolRunMode == RunMode.Pre_PCROnly)
                return ProtocolCategory.S8QPre;
            else if (RunDataModel.SampleSize == 8 && RunDataModel.AliquoteSample && ControlSettings.ProtocolRunMode == RunMode.Post_PCROnly)
                return ProtocolCategory.S8QPost;
            else if (RunDataModel.SampleSize == 8 && !RunDataModel.AliquoteSample && ControlSettings.ProtocolRunMode == RunMode.Pre_PCROnly)
                return ProtocolCategory.S8Pre;
            else if (RunDataModel.SampleSize == 8 && !RunDataModel.AliquoteSample && ControlSettings.ProtocolRunMode == RunMode.Post_PCROnly)
                return ProtocolCategory.S8Post;
            else if (RunDataModel.SampleSize == 8 && !RunDataModel.AliquoteSample && ControlSettings.ProtocolRunMode == RunMode.Complete)
                return ProtocolCategory.S8C;
            else
                return ProtocolCategory.Cat96;

        }

        // Check if the current protocol run category is changed or different protocol is selected.
        public bool IsProtocolRunCategoryChanged()
        {
            // A change is reported when the computed category differs from the one stored at load,
            // or when the model's ProtocolName no longer matches the last name passed to
            // LoadSelectedProtocol. m_runDataModel must not be null here.
            return m_currentProtocolRunCategory != GetProtocolRunCategory() ||
                   m_selectedProtocol != m_runDataModel.ProtocolName;
        }

        private void DisposeConfigurationObject()
        {
            if (m_currentProtocolConfiguration != null)
            {
                // The deck and file info collections are emptied before the reference is dropped.
                m_currentProtocolConfiguration.DeckInfo.Clear();
                m_currentProtocolConfiguration.FileInfo.Clear();

                m_currentProtocolConfiguration = null;
            }
        }

        private void DisposeLiquidClassObject()
        {
            // All three levels are null-checked before clearing. Each class's equation
            // coefficients are cleared first and then the class list itself.
            if (m_currentProtocolLiquidClassManager != null &&
                m_currentProtocolLiquidClassManager.LiquidProfile != null &&
                m_currentProtocolLiquidClassManager.LiquidProfile.LiquidClasses != null)
            {
                foreach (LiquidClass liquidClass in m_currentProtocolLiquidClassManager.LiquidProfile.LiquidClasses)
                {
                    if (liquidClass.Equation != null && liquidClass.Equation.Coefficient != null)
                        liquidClass.Equation.Coefficient.Clear();
                }
                m_currentProtocolLiquidClassManager.LiquidProfile.LiquidClasses.Clear();
            }
            // The reference is dropped even when the profile or its class list was null.
            m_currentProtocolLiquidClassManager = null;
        }

        private void DisposeFileInfoObject()
        {
            if (m_currentProtocolFileInfo != null)
            {
                m_currentProtocolFileInfo.Dispose();
                m_currentProtocolFileInfo = null;
            }
        }

        // Process the selected protocol
        public bool LoadSelectedProtocol(string selectedProtocol)
        {
            try
            {
                // The name is recorded before any step can fail, so IsProtocolRunCategoryChanged
                // compares against it even after a failed load.
                m_selectedProtocol = selectedProtocol;

                // Decryption must come first because it sets m_selectedProtocolFolderPath, which
                // the FileInfo and file lookups below build their paths from.
                bool success = DecrypteProtocol();
                if (!success)
                    return false;

                // Deserialize the Fileinfo from the file
                success = SetCurrentProtocolFileInfo();
                if (!success)
                    return false;

                // check if the protocol support aliquote sample for QC protocol.
                // If Yes, enable the option (set it as default)
                // If No, disable the option
                if (m_currentProtocolFileInfo.RunSetup != null &&
                    m_currentProtocolFileInfo.RunSetup.RunSetupMisc != null &&
                    m_currentProtocolFileInfo.RunSetup.RunSetupMisc.SupportAliquotSampleForQC == false)
                {
                    // Only an explicit false disables aliquoting, and it also clears the user's
                    // choice. A missing RunSetup or RunSetupMisc counts as supported, and the
                    // current AliquoteSample choice is kept.
                    RunDataModel.IsSupportAliquoteSample = false;
                    RunDataModel.AliquoteSample = false;
                }
                else
                {
                    RunDataModel.IsSupportAliquoteSample = true;
                }
                // The category is computed after the aliquot flag is adjusted. For example, size 4
                // with aliquoting in Complete mode would be S4QC, but if the protocol does not
                // support aliquoting the flag is cleared and the category becomes S4C.
                m_currentProtocolRunCategory = GetProtocolRunCategory();

                // The configuration and liquid class lookups both depend on the FileInfo and
                // category set above, so their order relative to them matters.
                success = SetCurrentProtocolConfigurationFile();
                if (!success)
                    return false;

                success = SetCurrentProtocolLiquidClass();
                if (!success)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                // Most steps catch and log their own errors. Anything that escapes, such as a
                // FileInfo deserialization or GetFileName failure, is logged here as 8000.
                ErrorLogger.Instance.AddError("8000", "CoreIntegration:LoadSelectedProtocol", ex.Message);
                return false;
            }
        }

        // Set the current Fileinfo object depending on the protocol run category required
        private bool SetCurrentProtocolFileInfo()
        {
            // The path is built with a forward slash inside the folder that DecrypteProtocol set.
            string fileInfoPath = string.Format("{0}/{1}", m_selectedProtocolFolderPath, "FileInfo.xml");

            if (!File.Exists(fileInfoPath))
            {
                string message = "FileInfo file is not exists in protocol unpack folder." +
                                 m_runDataModel.ProtocolName;

                ErrorLogger.Instance.AddError("8000", "CoreIntegration:SetCurrentProtocolFileInfo", message);
                return false;
            }
            else
            {
                if (m_currentProtocolFileInfo != null)
                    DisposeFileInfoObject();

                m_currentProtocolFileInfo = new Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo();
                // The deserialized object replaces the current one. Deserialization errors are not
                // caught here and reach LoadSelectedProtocol's handler.
                m_currentProtocolFileInfo = Agilent.Instrumentation.Framework.Core.XMLSerialization.Deserialize<Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileInfo>(fileInfoPath);
                return true;
            }
        }

        // Get the filePath for the Category and file type
        public string GetFileName(FileType fileType)
        {
            string message = string.Empty;

            // Requires m_currentProtocolFileInfo to be loaded. SingleOrDefault throws if two file
            // sets share the current category, and that exception goes to the calling method's
            // catch.
            PackagedProtocolFileSet packageProtocolFileSet = m_currentProtocolFileInfo.PackagedProtocolFileSets.SingleOrDefault(
                p => p.Category == m_currentProtocolRunCategory);

            if (packageProtocolFileSet == null)
            {
                message = string.Format("Category {0} not found in Protocol FileInfo xml file", m_currentProtocolRunCategory.ToString());
                ErrorLogger.Instance.AddError("8000", "CoreIntegration:GetFilePath", message);
                return null;
            }

            // The first packaged file of the requested type wins. For example, a Configuration
            // entry named deck.xml in folder P/Name/2 yields "P/Name/2/deck.xml".
            foreach (PackagedFile packageFile in packageProtocolFileSet.PackagedFiles)
            {
                if (packageFile.Type == fileType)
                    return string.Format("{0}/{1}", m_selectedProtocolFolderPath, packageFile.FileName);
            }

            message = string.Format("Unable to find filename for category {0}, type = {1} in Protocol FileInfo xml file",
                                m_currentProtocolRunCategory.ToString(), fileType);

            ErrorLogger.Instance.AddError("8000",
                            "CoreIntegration:GetFilePath", message);

            // Null means no file of that type exists for this category; the cause is already
            // logged, so callers need not log again.
            return null;
        }

        // Load the current configuration file (deck file)
        private bool SetCurrentProtocolConfigurationFile()
        {

            try
            {
                // Load Configuration file
                string filePath = GetFileName(FileType.Configuration);
                // A null or empty path was already logged by GetFileName, so this step just fails.
                if (string.IsNullOrEmpty(filePath))
                    return false;

                if (File.Exists(filePath))
                {
                    if (m_currentProtocolConfiguration != null)
                        DisposeConfigurationObject();

                    m_currentProtocolConfiguration = ProtocolConfigurationUtility.LoadConfiguration(filePath);

                    // The loaded configuration is handed to ModuleController, and
                    // ReadLayoutVersion is then called on its gantry.
                    ModuleController.Configuration = m_currentProtocolConfiguration;
                    ModuleController.GantryXYZ.ReadLayoutVersion();

                    return true;
                }

                string message = string.Format("{0} not found", filePath);

                ErrorLogger.Instance.AddError("8000",
                        "CoreIntegration:SetCurrentProtocolConfigurationFile", message);

                return false;

            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError("8000", "CoreIntegration:SetCurrentProtocolConfigurationFile", ex.Message);
                return false;
            }
        }

        // Load the current LiquidClass file
        private bool SetCurrentProtocolLiquidClass()
        {
            try
            {
                // Load LiquidClass file
                string liquidClassPath = GetFileName(FileType.LiquidClass);
                if (string.IsNullOrEmpty(liquidClassPath))
                    return false;

                if (File.Exists(liquidClassPath))
                {
                    if (m_currentProtocolLiquidClassManager != null)
                        DisposeLiquidClassObject();

                    // The loaded manager is assigned to ModuleController before the null check, so
                    // a null result is still pushed there before false is returned.
                    m_currentProtocolLiquidClassManager = ProtocolConfigurationUtility.LoadLiquidClass(liquidClassPath);
                    ModuleController.LiquidProfile = m_currentProtocolLiquidClassManager;

                    if (m_currentProtocolLiquidClassManager == null)
                        return false;

                    return true;
                }

                string message = string.Format("{0} not found", liquidClassPath);

                ErrorLogger.Instance.AddError("8000",
                        "CoreIntegration:SetCurrentProtocolConfigurationFile", message);

                return false;

            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError("8000", "CoreIntegration:SetCurrentProtocolConfigurationFile", ex.Message);
                return false;
            }
        }

        // Decryption of selected protocol file
        private bool DecrypteProtocol()
        {
            try
            {
                string errorMessage = string.Empty;

                // Get the version of the latest protocol from the DB.
                ProtocolVersion protocolVersion = m_protocolFileManager.GetSelectedProtocolVersion(m_runDataModel.ProtocolName);

                // A null version means the manager has no version for this protocol name, and
                // loading stops here.
                if (protocolVersion == null)
                {
                    errorMessage = "Error retrieving default protocol version for " + m_runDataModel.ProtocolName;
                    ErrorLogger.Instance.AddError("8000",
                                "CoreIntegration:DecrypteProtocol", errorMessage);
                    return false;
                }
                m_runDataModel.ProtocolVersion = protocolVersion.Version;
                // The package path is rooted at the application folder. For example, root App and
                // version path /p/x give "/App/p/x".
                m_runDataModel.ProtocolFilePath = "/" + AppSetting.AppRootFolder + protocolVersion.Path;

                // The unpack folder is keyed by protocol name and version, so each version is
                // decrypted once. An existing folder is reused as is, and decryption is skipped.
                m_selectedProtocolFolderPath = string.Format("{0}/{1}/{2}",
                    PathCollection.ProtocolUnzipPath, m_runDataModel.ProtocolName,
                    m_runDataModel.ProtocolVersion);

                if (!Directory.Exists(m_selectedProtocolFolderPath))
                {
                    // The folder is created before decryption; if decryption throws, the folder is
                    // removed again so that a later call decrypts afresh.
                    Directory.CreateDirectory(m_selectedProtocolFolderPath);
                    try
                    {
                        m_protocolFileManager.DecryptProtocolFile(m_runDataModel.ProtocolFilePath, m_selectedProtocolFolderPath);
                    }
                    catch
                    {
                        Directory.Delete(m_selectedProtocolFolderPath, true);
                        // After the partial folder is removed, the exception is rethrown to the
                        // outer handler, which logs it as 8000 and returns false.
                        throw;
                    }
                }

                // Update the thermal profile path
                m_controller.ThermalCycler.DefaultThermalProfileFolder = m_selectedProtocolFolderPath;

                // The variable is reused to carry the folder path into the debug log.
                errorMessage = string.Format("Selected protocol file path : {0}", m_selectedProtocolFolderPath);

                // debug message
                DebugLogger.Instance.AddDebug("CoreIntegration",
                                                "DecrypteProtocol",
                                                errorMessage);

                return true;
            }
            catch (Exception ex)
            {
                ErrorLogger.Instance.AddError("8000", "CoreIntegration:DecrypteProtocol", ex.Message);
                return false;
            }
        }

        public List<string> GetApplicationList()
        {
            // Delegates to the protocol file manager; this throws once CleanUp has nulled it.
            return m_protocolFileManager.GetApplicationList();
        }

        public List<string> GetProtocolList(string application)
        {
            return m_protocolFileManager.GetProtocolList(application);
        }
        #endregion

        public ProtocolSetting GetSettingCategory(SettingCategory category)
        {
            // Returns null when the file info, its settings or its collection are missing or
            // empty. SingleOrDefault throws if two settings share the category, and that exception
            // is not caught here.
            if (CurrentProtocolFileInfo != null && CurrentProtocolFileInfo.ProtocolSettings != null &&
                CurrentProtocolFileInfo.ProtocolSettings.SettingCollection != null && CurrentProtocolFileInfo.ProtocolSettings.SettingCollection.Count > 0)
                return CurrentProtocolFileInfo.ProtocolSettings.SettingCollection.SingleOrDefault(sc => sc.SettingCategory == category);

            return null;
        }

        /// <summary>
        /// Initialize all modules objects
        /// </summary>
        /// <returns>Succeed or not</returns>
        public bool InitModulesController(bool bypassExceptionRaisedEvent)
        {
            try
            {
                // Forwards to the two-argument overload with false as the second argument; any
                // exception is logged and reported as false.
                return InitModulesController(bypassExceptionRaisedEvent, false);
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.InitModulesController(bool)");
                return false;
            }
        }
    }
}
