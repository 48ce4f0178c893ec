/*
 * Connects the module controller to the rest of CoreIntergration and wraps its hardware commands.
 * InitModulesController hands shared objects to ModuleController and hooks module exceptions and
 * module log output, and CleanModulesController and DeInitModulesController undo this. Most
 * hardware wrappers return success at once when AppSetting.IsByPassHardware is set. On failure
 * they pass the exception to LogError, which maps it through ErrorLibrary into ErrorLogger entries
 * and returns them so callers such as SystemInitialize can build messages. Two polling loops, for
 * chiller temperature and for the doors, run while their flags are set, sit in the retry manager's
 * filter list while alive, and clear their thread field on exit so a later start can create a new
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Modules;
using Agilent.Exquisitor.Compact.Infrastructure.RetryManager;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.EventBroker;
using File = System.IO.File;
using LogType = Agilent.Instrumentation.Framework.Core.Logger.LogType;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    /// <summary>
    /// Module controller set-up, error logging and the chiller, UV, LED and door commands the
    /// screens call; each goes through the module controller like its neighbours.
    /// </summary>
    internal partial class CoreIntergration
    {
        /// <summary>
        /// These names are set as Thread.Name and used as keys in the retry manager filter list.
        /// Each finally block removes its thread by the constant, so the two must stay the same.
        /// </summary>
        private const string CURRENT_CHILLER_TEMP_THREAD = "GetCurrentChillerTempThread";
        private const string DOOR_STATUS_THREAD = "GetDoorStatusThread";
        /// <summary>
        /// The screens that query the modules themselves stop the door status polling and start it
        /// again (StartStopGetDoorStatusEvent).
        /// </summary>
        private static readonly string[] DOOR_STATUS_THREAD_TOPICS = { "RunDiagnostic.StartStopGetDoorStatusThread",
            "CanStressTest.StartStopGetDoorStatusThread", "CompleteNotificationTest.StartStopGetDoorStatusThread" };
        /// <summary>
        /// Upper bound on how long TriggerError blocks its caller, which is 10 seconds.
        /// </summary>
        private const int TRIGGER_ERROR_TIMEOUT_MSEC = 10000;
        /// <summary>
        /// Error ID given to any exception the error library has no entry for.
        /// </summary>
        private const string UNKNOWN_ERROR_ID = "1";

        /// <summary>
        /// While set, every module log entry goes to the SystemCANLog folder.
        /// SubscribeForSystemCANLog sets it and SystemInitialize clears it.
        /// </summary>
        private bool m_isSystemCANLog = false;
        /// <summary>
        /// Read at each pass of the door loop. Clearing it stops polling after the current
        /// one-second sleep.
        /// </summary>
        private bool m_isRunningGetDoorStatusThread;
        private Thread m_getDoorStatusThread;

        #region Error Logging

        /// <summary>
        /// Logs the exception to the error log, through the error library where it names a module
        /// error, and returns the logged entries.
        /// </summary>
        public List<ErrorLogging> LogError(Exception ex, string source)
        {
            try
            {
                // The plain message is written first, so it reaches the log even if the library
                // lookup below throws.
                HandleException.Process(string.Format("{0}: {1}", source, ex.Message));
                return ProcessException(ex);
            }
            catch (Exception e)
            {
                HandleException.Process(string.Format("CoreIntergration.LogError({0}): {1}", source, e.Message));
                // A failure while logging is swallowed and returns an empty list. SystemInitialize
                // then falls back to the bare failure text.
                return new List<ErrorLogging>();
            }
        }

        /// <summary>
        /// Looks the exception up in the error library, as the module controller does, and adds
        /// each match to the error log.
        /// </summary>
        private List<ErrorLogging> ProcessException(Exception ex)
        {
            List<ErrorLogging> logList = new List<ErrorLogging>();
            // Used whenever the exception carries no module name of its own.
            string moduleName = "System";
            List<ErrorHandlingData> dataList = null;

            // An abort or over-retry wraps the module's own error.
            if ((ex is AbortOperationException || ex is OverRetryLimitException) && ex.InnerException != null)
            {
                // The wrapper's module name is kept, then the inner exception becomes the one
                // classified. A firmware inner error replaces the name again with its own.
                moduleName = ex is AbortOperationException ? ((AbortOperationException)ex).ModuleName : ((OverRetryLimitException)ex).ModuleName;
                ex = ex.InnerException;
            }

            // Firmware errors and warnings are looked up by error bits, system errors by error
            // name, and anything else by message text.
            if (ex is FirmwareErrorException)
            {
                FirmwareErrorException fwException = (FirmwareErrorException)ex;
                moduleName = fwException.ModuleName;
                dataList = ErrorLibrary.Instance.GetErrorHandling(fwException.ModuleName, fwException.ErrorBits);
            }
            else if (ex is FirmwareWarningException)
            {
                FirmwareWarningException warningException = (FirmwareWarningException)ex;
                moduleName = warningException.ModuleName;
                dataList = ErrorLibrary.Instance.GetWarningHandling(warningException.ModuleName, warningException.ErrorBits);
            }
            else if (ex is SystemErrorException)
            {
                SystemErrorException systemException = (SystemErrorException)ex;
                // An empty module name keeps the earlier one, either "System" or the wrapper's
                // name.
                if (!string.IsNullOrEmpty(systemException.ModuleName))
                {
                    moduleName = systemException.ModuleName;
                }
                dataList = ErrorLibrary.Instance.GetSystemHandling(moduleName, systemException.ErrorName);
            }
            else if (ErrorLibrary.Instance != null)
            {
                // The text lookup runs only when the library instance exists. Otherwise dataList
                // stays null and the error is logged as unknown below.
                dataList = ErrorLibrary.Instance.GetErrorHandlingByText(moduleName, ex.Message);
            }

            // Each library match gives one error log line and one returned entry. The text is
            // chosen in order: end-user text, then error text, then the exception's own message.
            if (dataList != null && dataList.Count > 0)
            {
                foreach (ErrorHandlingData data in dataList)
                {
                    // An error the library does not define carries only the module's own text.
                    string text = !string.IsNullOrEmpty(data.EndUserErrorText) ? data.EndUserErrorText
                        : !string.IsNullOrEmpty(data.ErrorText) ? data.ErrorText : ex.Message;
                    ErrorLogger.Instance.AddError(data.UniqueErrorCode, moduleName, text, LogType.HardwareErr);
                    logList.Add(new ErrorLogging(data.UniqueErrorCode, moduleName, text, data.ErrorType));
                }
            }
            else
            {
                // With no match the entry is logged as a Software error. For example, a plain
                // InvalidOperationException with no library entry gives one entry with ID "1",
                // module "System" and its message, typed UNDEFINED.
                ErrorLogger.Instance.AddError(UNKNOWN_ERROR_ID, moduleName, ex.Message, LogType.Software);
                logList.Add(new ErrorLogging(UNKNOWN_ERROR_ID, moduleName, ex.Message, ErrorType.UNDEFINED));
            }

            return logList;
        }

        /// <summary>
        /// Adds one error line to the audit trail of the current run.
        /// </summary>
        public void AddErrorToAuditTrailLog(string processName, string operationName, string errorCode, string errorName, string moduleName, string message, string action)
        {
            try
            {
                // The audit trail is written only while a run data model exists, but the event log
                // entry is added every time. The audit line has the form "Error: process:operation
                // code name [module] message - action".
                if (m_runDataModel != null)
                {
                    m_runDataModel.WriteLogToAuditTrail(string.Format("Error: {0}:{1} {2} {3} [{4}] {5} - {6}",
                        processName, operationName, errorCode, errorName, moduleName, message, action));
                }
                EventLogger.Instance.AddEvent(m_User, errorCode, string.Format("{0}:{1}", processName, operationName),
                    string.Format("{0} {1} {2} {3}", moduleName, errorName, message, action));
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("CoreIntergration.AddErrorToAuditTrailLog: {0}", ex.Message));
            }
        }

        #endregion

        #region Modules Controller

        /// <summary>
        /// Hands the CAN bus, configuration, calibration and preferences to the module controller
        /// and initialises its modules.
        /// </summary>
        public bool InitModulesController(bool bypassExceptionRaisedEvent, bool bypassInitializeController)
        {
            // Runs outside any try. If the receiver's handler is not an ICANCommunication, the
            // cast throws to the caller.
            ModuleController.CANCommunication = (ICANCommunication)m_conn.Protocol.Receiver.Handler;
            ModuleController.Configuration = m_currentProtocolConfiguration;
            ModuleController.Calibration = m_instrumentCalibration;
            ModuleController.UserPreference = m_userPreference;
            ModuleController.Device = "CANBus";

            // Only the callback is set here. m_isSystemCANLog keeps its value, so the folder
            // routing is unchanged.
            Agilent.Common.Compact.Logging.Logger.Instance.LogData = LogModuleData;

            if (!bypassExceptionRaisedEvent)
            {
                SubscribeExceptionRaisedEvent();
            }

            // While hardware is bypassed, or when the caller asks, the controller is configured
            // but not initialised. An exception from InitializeController reaches the caller.
            if (!bypassInitializeController && !AppSetting.IsByPassHardware)
            {
                ModuleController.InitializeController();
                // The instrument's layout version goes with the deck the controller now has, as
                // SetCurrentProtocolConfigurationFile reads it again after each deck change. Left
                // unread it stays 9999999, which CheckXYLimit reports as FAIL_GET_LAYOUT_VERSION.
                try
                {
                    ModuleController.GantryXYZ.ReadLayoutVersion();
                }
                catch (Exception ex)
                {
                    // A failed layout read is only logged, so initialisation still returns true.
                    LogError(ex, "CoreIntergration.InitModulesController");
                }
            }

            return true;
        }

        /// <summary>
        /// Drops the module controller, so the next use builds a new one.
        /// </summary>
        public void CleanModulesController()
        {
            try
            {
                // Handlers are removed before the field is cleared, because
                // UnSubscribeExceptionRaisedEvent works through m_controller and does nothing once
                // it is null.
                if (m_controller != null)
                {
                    UnSubscribeExceptionRaisedEvent();
                    m_controller.CleanUp();
                    m_controller = null;
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.CleanModulesController");
            }
        }

        /// <summary>
        /// Closes the module controller, optionally stopping the CAN receiver as well.
        /// </summary>
        public void DeInitModulesController(bool closeController, bool unsubscribeExceptionRaisedEvent)
        {
            try
            {
                // Unlike CleanModulesController, this keeps m_controller set after closing it.
                if (m_controller == null)
                {
                    return;
                }

                if (unsubscribeExceptionRaisedEvent)
                {
                    UnSubscribeExceptionRaisedEvent();
                }

                if (closeController)
                {
                    m_controller.CloseController();
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.DeInitModulesController");
            }
        }

        public void SubscribeExceptionRaisedEvent()
        {
            // Removed first so a second call does not subscribe twice.
            UnSubscribeExceptionRaisedEvent();
            // Only BlueJayModuleBase modules raise ExceptionRaised, so other modules are skipped.
            // The earlier removal works because removing a handler that is not attached does
            // nothing.
            foreach (ModuleBase module in ModuleController.GetModules())
            {
                BlueJayModuleBase blueJayModule = module as BlueJayModuleBase;
                if (blueJayModule != null)
                {
                    blueJayModule.ExceptionRaised += Module_ExceptionRaised;
                }
            }
        }

        public void UnSubscribeExceptionRaisedEvent()
        {
            // With no controller there are no handlers to remove.
            if (m_controller == null)
            {
                return;
            }

            foreach (ModuleBase module in m_controller.GetModules())
            {
                BlueJayModuleBase blueJayModule = module as BlueJayModuleBase;
                if (blueJayModule != null)
                {
                    blueJayModule.ExceptionRaised -= Module_ExceptionRaised;
                }
            }
        }

        /// <summary>
        /// Passes a module's exception on to the screens as "ModuleExceptionReceived".
        /// </summary>
        private void Module_ExceptionRaised(object sender, CANDataReceivedEventArgs e)
        {
            if (OnModuleExceptionReceived != null)
            {
                // The sender and arguments are passed through unchanged, so screens see the module
                // as the sender.
                OnModuleExceptionReceived(sender, e);
            }
        }

        /// <summary>
        /// Resets the communication of the module with the given name.
        /// </summary>
        private void ResetCommunication(string moduleName)
        {
            try
            {
                // A result that is not a BlueJayModuleBase becomes null through the as cast and is
                // skipped. A failing reset is only logged.
                BlueJayModuleBase module = ModuleController.GetModule(moduleName) as BlueJayModuleBase;
                if (module != null)
                {
                    module.ResetCommunication();
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.ResetCommunication");
            }
        }

        /// <summary>
        /// Adds or removes a thread whose module calls fail without asking the user to retry.
        /// </summary>
        private void UpdateRetryManagerFilterList(string threadName, bool add)
        {
            // The polling threads add and remove their names from their own threads, so the shared
            // list is locked. The Contains check keeps one copy per name, so a single Remove is
            // enough to clear it.
            lock (RetryManagerConfiguration.FilterThreadList)
            {
                if (add)
                {
                    if (!RetryManagerConfiguration.FilterThreadList.Contains(threadName))
                    {
                        RetryManagerConfiguration.FilterThreadList.Add(threadName);
                    }
                }
                else
                {
                    RetryManagerConfiguration.FilterThreadList.Remove(threadName);
                }
            }
        }

        /// <summary>
        /// Writes the module library's log entries to the debug log, one folder per module; while
        /// a system CAN log is retrieved they go to the SystemCANLog folder.
        /// </summary>
        private void LogModuleData(LogData data)
        {
            // Anything not matched below goes to the others folder. System CAN log mode overrides
            // the device routing, and the first matching device wins.
            string folder = OTHERS_FOLDER_NAME;
            if (m_isSystemCANLog)
            {
                folder = SYSTEM_CAN_LOG_FOLDER_NAME;
            }
            else if (data.Device == ModuleName.GANTRY_XYZ)
            {
                folder = GANTRY_FOLDER_NAME;
            }
            else if (data.Device == ModuleName.THERMAL_CYCLER)
            {
                folder = PCR_FOLDER_NAME;
            }
            else if (data.Device == ModuleName.HEATER_SHAKER_MAGHET)
            {
                folder = HSM_FOLDER_NAME;
            }
            else if (data.Device == ModuleName.CHILLER)
            {
                folder = CHILLER_FOLDER_NAME;
            }
            else if (data.Device == ModuleName.POWER_MISC)
            {
                folder = POWERMISC_FOLDER_NAME;
            }

            // The path joins LOG_DIRECTORY, CAN_LOG_FOLDER_NAME and the chosen folder directly.
            // Each line has the form Class|Device|Operation|Description.
            DebugLogger.Instance.AddDebugLog(DebugLogger.LOG_DIRECTORY + CAN_LOG_FOLDER_NAME + folder, LOG_FILE_NAME,
                string.Format("{0}|{1}|{2}|{3}", data.Class, data.Device, data.Operation, data.Description));
        }

        /// <summary>
        /// Sends the module log of the system CAN log retrieval to the SystemCANLog folder.
        /// </summary>
        public void SubscribeForSystemCANLog()
        {
            // The flag stays set until SystemInitialize clears it, so every module log entry until
            // then goes to SystemCANLog.
            m_isSystemCANLog = true;
            Agilent.Common.Compact.Logging.Logger.Instance.LogData = LogModuleData;
        }

        /// <summary>
        /// Runs the system initialisation of all modules; returns an error text, empty on success.
        /// </summary>
        public string SystemInitialize()
        {
            // An empty return means success, so a bypassed system always reports success.
            if (AppSetting.IsByPassHardware)
            {
                return string.Empty;
            }

            try
            {
                // The flag is cleared before initialisation, so its log entries go back to the
                // per-module folders.
                m_isSystemCANLog = false;
                ModuleController.BlueJaySystemModule.SystemInitialize();
                return string.Empty;
            }
            catch (Exception ex)
            {
                List<ErrorLogging> logList = LogError(ex, "CoreIntergration.SystemInitialize");
                if (logList.Count > 0)
                {
                    // Only the first logged entry goes into the message, after a newline. Any
                    // further entries appear only in the error log.
                    return string.Format("{0}\n{1}: {2}", HARDWARE_INITIALIZATION_FAILED, logList[0].ErrorID, logList[0].ErrorMessage);
                }
                return HARDWARE_INITIALIZATION_FAILED;
            }
        }

        /// <summary>
        /// Makes the given module report the error bits after the delay, for error simulation.
        /// </summary>
        public void TriggerError(byte deviceID, byte[] errorCode, ushort delay)
        {
            // The shared event is reset before the thread starts, so only a signal after this
            // point ends the wait. WaitOne's result is discarded, so a timeout and a signal look
            // the same to the caller.
            AutoResetEvent.Reset();
            Thread thread = new Thread(() => delTriggerError(deviceID, errorCode, delay));
            thread.Start();
            AutoResetEvent.WaitOne(TRIGGER_ERROR_TIMEOUT_MSEC, false);
        }

        /// <summary>
        /// Clears the error code report of the module with the given CAN ID.
        /// </summary>
        public void ResetModuleError(byte deviceID)
        {
            try
            {
                // The IDs are CAN device IDs. 4, 5 and 7 match GANTRYX/Y/Z in DeviceID, 38 (0x26)
                // matches PIPETTE, 34 and 66 (0x22, 0x42) match PCRX and PCRZ, and 14, 15 and 47
                // match SHAKERSIDE, MAGNETSIDE and MAGNETX. The leading zero in 02 is plain
                // decimal, as C# has no octal literals. An unsupported ID throws and is only
                // logged.
                switch (deviceID)
                {
                    case 4:
                    case 5:
                    case 7:
                        m_controller.GantryXYZ.ResetErrorCode(deviceID);
                        break;
                    case 3:
                        m_controller.Barcode.ResetErrorCode(deviceID);
                        break;
                    case 38:
                        m_controller.Pipette.ResetErrorCode(deviceID);
                        break;
                    case 10:
                        m_controller.Chiller.ResetErrorCode(deviceID);
                        break;
                    case 13:
                    case 14:
                    case 15:
                    case 47:
                        m_controller.HSM.ResetErrorCode(deviceID);
                        break;
                    case 02:
                    case 34:
                    case 66:
                        m_controller.ThermalCycler.ResetErrorCode(deviceID);
                        break;
                    case 8:
                        m_controller.PowerMiscModule.ResetErrorCode(deviceID);
                        break;
                    default:
                        throw new Exception("Failed to reset error due to device ID not supported.");
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.ResetModuleError");
            }
        }

        #endregion

        #region Chiller

        public bool TurnOnChiller()
        {
            if (AppSetting.IsByPassHardware)
            {
                return true;
            }

            try
            {
                // The target is always the chiller temperature from the control settings. Callers
                // cannot pass a different value.
                m_controller.Chiller.SetTemperature(m_controlSettings.ChillerTemperature);
                return true;
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.TurnOnChiller");
                return false;
            }
        }

        public bool TurnOffChiller()
        {
            if (AppSetting.IsByPassHardware)
            {
                return true;
            }

            try
            {
                m_controller.Chiller.StopTemperature();
                return true;
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.TurnOffChiller");
                return false;
            }
        }

        /// <summary>
        /// True when the last chiller reading is within the tolerance of the set temperature.
        /// </summary>
        public bool IsChillerReachPredefinedTemperature()
        {
            // Uses the last polled reading, so the answer is current only while the polling thread
            // runs. For example, a set point of 4.0 and a reading of 3.5 differ by 0.5, which
            // counts as reached only if CHILLER_TOLERANCE is at least 0.5.
            return Math.Abs(CurrentChillerTemperature - m_controlSettings.ChillerTemperature) <= CHILLER_TOLERANCE;
        }

        public void StartGetCurrentChillerTemperatureThread()
        {
            // Nothing happens while a thread object still exists. The name is added to the filter
            // list before Start, so the very first read already fails without a retry prompt.
            if (m_getCurrentChillerTempThread == null)
            {
                m_isRunningGetChillerTempThread = true;
                m_getCurrentChillerTempThread = new Thread(GetCurrentChillerTemperature);
                m_getCurrentChillerTempThread.Name = CURRENT_CHILLER_TEMP_THREAD;
                m_getCurrentChillerTempThread.Priority = ThreadPriority.BelowNormal;
                UpdateRetryManagerFilterList(m_getCurrentChillerTempThread.Name, true);
                m_getCurrentChillerTempThread.Start();
            }
        }

        public void StopGetCurrentChillerTemperatureThread()
        {
            // This only clears the flag. The thread exits after its current sleep and then clears
            // its own field.
            m_isRunningGetChillerTempThread = false;
        }

        /// <summary>
        /// Reads the chiller temperature once a second and publishes it; a simulated chiller reads
        /// as the set temperature.
        /// </summary>
        private void GetCurrentChillerTemperature()
        {
            try
            {
                while (m_isRunningGetChillerTempThread)
                {
                    // A simulated or bypassed chiller reports the set temperature, so
                    // IsChillerReachPredefinedTemperature is then always true.
                    if (m_controlSettings.SimulatingChillerTemperature || AppSetting.IsByPassHardware)
                    {
                        CurrentChillerTemperature = m_controlSettings.ChillerTemperature;
                    }
                    else
                    {
                        CurrentChillerTemperature = (float)GetCurrentChillerTemp();
                    }

                    if (OnChillerTemperatureChanged != null)
                    {
                        // Raised every second on the polling thread, even when the value has not
                        // changed.
                        OnChillerTemperatureChanged(this, new ModuleTemperatureEvent(ModuleName.CHILLER, CurrentChillerTemperature));
                    }

                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop for good. It is logged only if polling was still
                // meant to run, so errors raised while stopping are dropped.
                if (m_isRunningGetChillerTempThread)
                {
                    LogError(ex, "CoreIntergration.GetCurrentChillerTemperature");
                }
            }
            finally
            {
                // Runs however the loop ends. Clearing the field lets
                // StartGetCurrentChillerTemperatureThread create a new thread.
                UpdateRetryManagerFilterList(CURRENT_CHILLER_TEMP_THREAD, false);
                m_getCurrentChillerTempThread = null;
            }
        }

        #endregion

        #region UV, LED and Door

        public bool TurnOnUV()
        {
            return TurnOnUVLight();
        }

        public bool TurnOffUV(out string message)
        {
            return TurnOffUVLight(out message);
        }

        public bool TurnOnUVLight()
        {
            if (AppSetting.IsByPassHardware)
            {
                return true;
            }

            try
            {
                m_controller.PowerMiscModule.OnUVLight();
                return true;
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.TurnOnUVLight");
                return false;
            }
        }

        /// <summary>
        /// Switches the UV light off; a UV elapsed-time overflow warning is reported in message.
        /// </summary>
        public bool TurnOffUVLight(out string message)
        {
            message = string.Empty;
            if (AppSetting.IsByPassHardware)
            {
                return true;
            }

            try
            {
                m_controller.PowerMiscModule.OffUVLight();
                return true;
            }
            catch (Exception ex)
            {
                if (HandleMotorRotationException(ex))
                {
                    message = OVERFOLOW_UV_ELAPSED_TIME;
                    return true;
                }
                LogError(ex, "CoreIntergration.TurnOffUVLight");
                return false;
            }
        }

        /// <summary>
        /// Sets the status light to one of the calibrated colours.
        /// </summary>
        public void SetLightColor(StatusLightColor color)
        {
            if (AppSetting.IsByPassHardware || m_controller == null)
            {
                return;
            }

            try
            {
                lock (m_lockObject)
                {
                    if (color == StatusLightColor.None)
                    {
                        m_controller.PowerMiscModule.TurnOffLED();
                    }
                    else
                    {
                        m_controller.PowerMiscModule.SetColor(color.ToString());
                    }
                    m_statusLightColor = color;
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.SetLightColor");
            }
        }

        public void OffLED()
        {
            SetLightColor(StatusLightColor.None);
        }

        public bool LockInstrumentDoor()
        {
            if (AppSetting.IsByPassHardware)
            {
                return true;
            }

            try
            {
                return m_controller.PowerMiscModule.SafeLockDoor();
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.LockInstrumentDoor");
                return false;
            }
        }

        public bool UnLockInstrumentDoor()
        {
            if (AppSetting.IsByPassHardware)
            {
                return true;
            }

            try
            {
                return m_controller.PowerMiscModule.SafeUnlockDoor();
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.UnLockInstrumentDoor");
                return false;
            }
        }

        public InstrumentDoorStatus GetInstrumentDoorStatus()
        {
            try
            {
                return m_controller.PowerMiscModule.GetDoorStatus();
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.GetInstrumentDoorStatus");
                return InstrumentDoorStatus.Unknown;
            }
        }

        /// <summary>
        /// Starts polling the instrument door and the waste bin door (none while hardware is
        /// bypassed).
        /// </summary>
        public void StartGetDoorStatusThread()
        {
            // The flag is set even when a thread already exists. A stop followed quickly by a
            // start therefore keeps the old loop running instead of ending it.
            m_isRunningGetDoorStatusThread = true;
            if (m_getDoorStatusThread == null && !AppSetting.IsByPassHardware)
            {
                m_getDoorStatusThread = new Thread(GetDoorStatus);
                m_getDoorStatusThread.Name = DOOR_STATUS_THREAD;
                // A background thread, so an open poll does not keep the process alive at exit.
                m_getDoorStatusThread.IsBackground = true;
                m_getDoorStatusThread.Priority = ThreadPriority.BelowNormal;
                UpdateRetryManagerFilterList(m_getDoorStatusThread.Name, true);
                m_getDoorStatusThread.Start();
            }
        }

        public void StopGetDoorStatusThread()
        {
            m_isRunningGetDoorStatusThread = false;
        }

        private void StartStopGetDoorStatus_Changed(object sender, EventArgs e)
        {
            // The cast assumes the event arguments are always a StartStopGetDoorStatusEvent. Any
            // other type throws InvalidCastException.
            if (((StartStopGetDoorStatusEvent)e).isStart)
            {
                StartGetDoorStatusThread();
            }
            else
            {
                StopGetDoorStatusThread();
            }
        }

        /// <summary>
        /// Reads the doors once a second and raises Instrument.InstrumentDoorStatusChanged or
        /// Instrument.WasteBinDoorStatusChanged when the instrument door or the waste bin door is
        /// opened or closed; a status that cannot be read changes nothing.
        /// </summary>
        private void GetDoorStatus()
        {
            // Both states start unknown, so the first readable status of each door raises its
            // event once and reports the starting state.
            bool? isDoorOpened = null;
            bool? isWasteBinOpen = null;
            try
            {
                while (m_isRunningGetDoorStatusThread)
                {
                    InstrumentDoorStatus door = m_controller.PowerMiscModule.GetDoorStatus();
                    // Only the two opened states count as open. Any other readable status counts
                    // as closed.
                    bool opened = door == InstrumentDoorStatus.OpenedLocked || door == InstrumentDoorStatus.OpenedUnlocked;
                    // An Unknown reading keeps the last known state. For example, the sequence
                    // closed, Unknown, closed raises nothing.
                    if (door != InstrumentDoorStatus.Unknown && isDoorOpened != opened)
                    {
                        isDoorOpened = opened;
                        if (InstrumentDoorStatusChanged != null)
                        {
                            InstrumentDoorStatusChanged(this, new InstrumentDoorStatusChangedEvent() { DoorIsOpened = opened });
                        }
                    }

                    WasteDoorStatus wasteDoor = m_controller.PowerMiscModule.GetWasteDoorStatus();
                    bool open = wasteDoor == WasteDoorStatus.Opened;
                    // Same rule for the waste bin door: only Opened counts as open, and Unknown
                    // changes nothing.
                    if (wasteDoor != WasteDoorStatus.Unknown && isWasteBinOpen != open)
                    {
                        isWasteBinOpen = open;
                        if (WasteBinDoorStatusChanged != null)
                        {
                            WasteBinDoorStatusChanged(this, new WasteBinDoorStatusChangedEvent() { IsOpen = open });
                        }
                    }

                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends polling. It is logged only when the stop was not requested.
                if (m_isRunningGetDoorStatusThread)
                {
                    LogError(ex, "CoreIntergration.GetDoorStatus");
                }
            }
            finally
            {
                UpdateRetryManagerFilterList(DOOR_STATUS_THREAD, false);
                m_getDoorStatusThread = null;
            }
        }

        /// <summary>
        /// Moves the gantry over the tip waste, where decontamination runs.
        /// </summary>
        public bool MoveGantryToTipWastePosition()
        {
            if (AppSetting.IsByPassHardware)
            {
                return true;
            }

            try
            {
                // The position is worked out as CheckTipwaste does: the teach area home plus the
                // teach offset of the tip waste bin.
                TeachArea teachArea = PlateUtility.GetTeachArea(DeckStation.TipsWaste, InstrumentCalibration);
                // If the selected deck is not a TipWasteBinInfo, infor is null and the move fails
                // through the catch.
                TipWasteBinInfo infor = PlateUtility.GetSelectedDeck<Deck>(teachArea.ID, m_currentProtocolConfiguration) as TipWasteBinInfo;
                // Offsets are converted to motor units with the gantry resolution and rounded by
                // Convert.ToInt32 when fractional. For example, HomeX 1000, offset 2.5 and
                // XResolution 100 give 1250.
                int x = Convert.ToInt32(teachArea.HomeX + infor.TipWasteBin.TeachingColOffset * m_instrumentCalibration.GantryCalibration.XResolution);
                int y = Convert.ToInt32(teachArea.HomeY + infor.TipWasteBin.TeachingRowOffset * m_instrumentCalibration.GantryCalibration.YResolution);

                // Z goes to 0 before any horizontal move, and X moves before Y.
                m_controller.GantryXYZ.Goto(Dimension.Z, 0);
                m_controller.GantryXYZ.Goto(Dimension.X, x);
                m_controller.GantryXYZ.Goto(Dimension.Y, y);
                return true;
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.MoveGantryToTipWastePosition");
                return false;
            }
        }

        #endregion

        #region Network and Run

        /// <summary>
        /// True when a network interface other than loopback is up.
        /// </summary>
        public bool CheckNetwork()
        {
            try
            {
                // Loopback is excluded, so a machine with only loopback up reports no network. Any
                // exception while listing interfaces also gives false.
                return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("CoreIntergration.CheckNetwork: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Names a new run after the date and the run number of the day, the first number whose
        /// run data file the current user does not have yet.
        /// </summary>
        private string GetNewFileName()
        {
            DateTime today = DateTime.Now;
            // The month is written without zero padding, so March uses folder 3, under the user's
            // folder and the four-digit year.
            string folderPath = string.Format("{0}{1}/{2}/{3}", PathCollection.RunDataFullPath, m_User, today.ToString("yyyy"), today.Month);
            string fileName;
            // Reset and left at the chosen number, so the caller can read the run number
            // afterwards.
            m_runNumber = 0;
            do
            {
                m_runNumber++;
                // Counting starts at 1 for each new date in the name. For example, if Run_yyMMdd_1
                // and Run_yyMMdd_2 already exist for today, the result is Run_yyMMdd_3.
                fileName = string.Format("Run_{0}_{1}", today.ToString("yyMMdd"), m_runNumber);
            }
            while (File.Exists(string.Format("{0}/{1}.xml", folderPath, fileName)));

            return fileName;
        }

        #endregion
    }
}
