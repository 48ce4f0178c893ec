/*
 * Routes injected device errors to hardware modules, runs background loggers that sample thermal
 * module state once a second, exposes a few hardware checks and settings, and prepares folders and
 * zip archives for log export. PopulateAndTriggerError parses a text command into bytes and passes
 * them to TriggerError, while delTriggerError dispatches by device ID and sets AutoResetEvent
 * whether or not the dispatch failed. Each runtime logger is started by a Start method that
 * creates a thread only when its thread field is null. It is stopped by clearing a running flag,
 * and the thread clears its own field on exit so it can be started again. Log zipping runs on a
 * worker that sets m_autoWaitEvent_Zip, while the caller waits with a timeout and can cancel the
 * worker through m_isZipAbort.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Agilent.Common.Compact.IO;
    using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
    using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
    using Agilent.Instrumentation.Framework.Core;
    using Agilent.Instrumentation.Framework.Core.Exceptions;
    using Agilent.Instrumentation.Framework.Core.Logger;
    using Agilent.Instrumentation.Framework.Core.Settings;
    using Agilent.Instrumentation.Framework.Core.Utility;
    using Agilent.Exquisitor.Compact.BlueJay;
    using Ionic.Zip;
    using Directory = Agilent.Instrumentation.Framework.Core.FileIO.Directory;

    /// <summary>
    /// Class to handle all integration function with Core Exquisitor.Framework
    /// </summary>
    internal partial class CoreIntergration
    {
        #region Method

        /// <summary>
        /// Sends the error report to the module object listed for the device ID, and several IDs
        /// share one module: for example 13, 14, 15 and 47 all go to HSM, and 4, 5 and 7 go to
        /// GantryXYZ. An ID with no case throws into the catch block, where it is logged.
        /// AutoResetEvent is set on both paths, so a thread waiting on it is released after a
        /// failed dispatch too, not only after a successful one.
        /// </summary>
        private void delTriggerError(byte deviceID, byte[] errorCode, ushort delay )
        {
            try
            {

                switch (deviceID)
                {
                    case 4:
                    case 5:
                    case 7:
                        m_controller.GantryXYZ.ErrorCodeReport(deviceID, errorCode, delay);
                        break;
                    case 3:
                        m_controller.Barcode.ErrorCodeReport(deviceID, errorCode, delay);
                        break;
                    case 38:
                        m_controller.Pipette.ErrorCodeReport(deviceID, errorCode, delay);                        
                        break;
                    case 10:
                        m_controller.Chiller.ErrorCodeReport(deviceID, errorCode, delay);
                        break;
                    case 13:
                    case 14:
                    case 15:
                    case 47:
                        m_controller.HSM.ErrorCodeReport(deviceID, errorCode, delay);
                        break;
                    // 02 is the same integer as 2, because a leading zero does not change a C#
                    // integer literal.
                    case 02:
                    case 34:
                    case 66:
                        m_controller.ThermalCycler.ErrorCodeReport(deviceID, errorCode, delay);
                        break;
                    case 8:
                        m_controller.PowerMiscModule.ErrorCodeReport(deviceID, errorCode, delay);
                        break;
                    default:
                        throw new Exception("Failed to trigger error due to device ID not supported.");
                }
                this.AutoResetEvent.Set();
            }
            catch (Exception ex)
            {
                this.AutoResetEvent.Set();
                LogError(ex, "CoreIntergration.delTriggerError");               
            }
        }

        /// <summary>
        /// Method to populate device ID and error bits and trigger the error.
        /// </summary>
        /// <param name="errorText">bluejay error device id, error bit code in hex string and delay</param>
        /// <returns></returns>
        public string PopulateAndTriggerError(string errorText) //format of error text is "DeviceID.ErrorCode.Delay"
        {

            // Parses text of the form DeviceID.ErrorCode.Delay. For example, "26.01-0A.500" gives
            // device byte 0x26 (38, the Pipette case), error bytes 0x01 and 0x0A, and a delay of
            // decimal 500. An empty string return means the error was triggered, and any other
            // string is a message for the caller.
            try
            {
                string[] arrErrorText;
                byte byteDeviceId;
                List<string> lstErrorBit = new List<string>();
                List<byte> lstErrorBitByte = new List<byte>();
                // Splitting on every '.' means an extra dot, such as a decimal point in the delay,
                // makes the piece count differ from three, and the format message is returned.
                arrErrorText = errorText.Split('.');
                if (arrErrorText.Length == 3)
                {
                    // The device ID is read as hexadecimal, so "10" becomes 16 rather than 10. A
                    // value above FF overflows Convert.ToByte and ends in the catch block.
                    byteDeviceId = Convert.ToByte(arrErrorText[0], 16); //Device
                    // Error codes are separated by '-', and a single code with no dash becomes a
                    // one-element list.
                    if (arrErrorText[1].Contains('-'))
                    {
                        lstErrorBit = arrErrorText[1].Split('-').ToList<string>();
                    }
                    else
                    {
                        lstErrorBit.Add(arrErrorText[1]);
                    }

                    if (lstErrorBit != null && lstErrorBit.Count > 0)
                    {
                        // More than four codes are rejected before any of them is parsed, so
                        // "1-2-3-4-5" returns the limit message and triggers nothing.
                        if (lstErrorBit.Count > 4)
                        {
                            return "Maximum error bit allowed is 4 only!";
                        }

                        foreach (string strErrorBit in lstErrorBit)
                        {
                            // Each code is read as a hexadecimal byte. A piece that is not valid
                            // hex or exceeds FF throws, and the whole request then returns the
                            // generic error message.
                            lstErrorBitByte.Add(Convert.ToByte(strErrorBit, 16));
                        }
                    }
                    //Delay time
                    UInt16 delayCount = Convert.ToUInt16(arrErrorText[2]);

                    if (lstErrorBitByte.Count > 0)
                    {
                        // The delay was parsed above as a decimal UInt16, so a negative value or
                        // one above 65535 throws before this call is reached.
                        TriggerError(byteDeviceId, lstErrorBitByte.ToArray(), delayCount);
                    }
                }
                else
                {
                    return "Please input correct error text format!";
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Any parsing failure, such as a bad device ID, code or delay, lands here and is
                // reported through HandleException rather than LogError.
                HandleException.Process("CoreIntergration.cs - PopulateAndTriggerError() : " + ex.Message);
                return "Error occurred. Cannot trigger error";
            }
        }

        #region RunTimeInfo Method

        # region Log PCR Runtime Info

        /// <summary>
        /// The PCR sampler starts only when the feature setting is on and no sampler thread is
        /// recorded, so a second call while one is running does nothing. The thread name is
        /// registered through UpdateRetryManagerFilterList(true) before the start, and the thread
        /// removes it itself when it exits.
        /// </summary>
        public void StartPCRRunTimeInfoThread()
        {
            if (ControlSettings.IsEnablePCRRuntime && m_pcrRunTimeInfoThread == null)
            {
                m_isRunningPcrRunTimeInfoThread = true;
                m_pcrRunTimeInfoThread = new Thread(LogPCRRunTimeInfo);
                m_pcrRunTimeInfoThread.Name = PCR_RUN_TIME_INFO_THREAD;
                m_pcrRunTimeInfoThread.Priority = ThreadPriority.BelowNormal;
                UpdateRetryManagerFilterList(m_pcrRunTimeInfoThread.Name, true);
                m_pcrRunTimeInfoThread.Start();
            }
        }

        /// <summary>
        /// Only the flag is cleared. The thread sees it at the top of its next loop, so it can
        /// still finish one sample and up to one second of sleep afterwards. When the setting is
        /// off the flag is left alone, matching the start guard.
        /// </summary>
        public void StopPCRRunTimeInfoThread()
        {
            if (ControlSettings.IsEnablePCRRuntime)
            {
                m_isRunningPcrRunTimeInfoThread = false;
            }
        }

        /// <summary>
        /// Writes one pipe-separated line per second from three thermal cycler queries. Each line
        /// holds the run-state fields, four peltier thermistors, two more thermistors, and the hot
        /// top and heat sink readings. Floating readings use two decimals, so 94.867 is written as
        /// 94.87, and the last field has no trailing pipe.
        /// </summary>
        private void LogPCRRunTimeInfo()
        {
            PCRCurrentlyRunningInfo currentInfo = null;
            PCRPeltierThermistorReading pcrReading = null;
            PCRPeltierHotTopHeatSinkThermistorReading hotStepReading = null;
            StringBuilder sbBuffer = new StringBuilder();
            DataLogger logger = null;
            try
            {
                logger = new DataLogger(PathCollection.PCRRuntimeInfoLogPath, RUNTIME_INFO_TXT, true);
                while (m_isRunningPcrRunTimeInfoThread)
                {
                    currentInfo = m_controller.ThermalCycler.GetCurrentlyRunningInfo();
                    pcrReading = m_controller.ThermalCycler.GetPeltierInfo();
                    hotStepReading = m_controller.ThermalCycler.GetPeltierHotTopHeatSinkInfo();
                    // Setting Length to zero reuses a single buffer for every sample instead of
                    // allocating a new builder each second.
                    sbBuffer.Length = 0;
                    sbBuffer.AppendFormat("{0}|", currentInfo.SegmentNumber);
                    sbBuffer.AppendFormat("{0}|", currentInfo.PlateauNumber);
                    sbBuffer.AppendFormat("{0}|", currentInfo.Zone);
                    sbBuffer.AppendFormat("{0}|", currentInfo.CycleNumber);
                    sbBuffer.AppendFormat("{0}|", currentInfo.Temperature);
                    sbBuffer.AppendFormat("{0}|", currentInfo.ThermalCyclerStatus);
                    sbBuffer.AppendFormat("{0}|", currentInfo.RampStatus);
                    sbBuffer.AppendFormat("{0:F2}|", pcrReading.Thermistor1);
                    sbBuffer.AppendFormat("{0:F2}|", pcrReading.Thermistor2);
                    sbBuffer.AppendFormat("{0:F2}|", pcrReading.Thermistor3);
                    sbBuffer.AppendFormat("{0:F2}|", pcrReading.Thermistor4);
                    sbBuffer.AppendFormat("{0:F2}|", hotStepReading.Thermistor5);
                    sbBuffer.AppendFormat("{0:F2}|", hotStepReading.Thermistor6);
                    sbBuffer.AppendFormat("{0:F2}|", hotStepReading.HotTopThermistor);
                    sbBuffer.AppendFormat("{0:F2}", hotStepReading.HeatSinkThermistor);
                    logger.AddLog(sbBuffer.ToString());
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // An exception thrown after Stop has cleared the flag is not logged, so errors
                // during shutdown stay quiet. An exception while the flag is still set is logged,
                // and in both cases the loop ends.
                if (m_isRunningPcrRunTimeInfoThread)
                    LogError(ex, "CoreIntergration.LogPCRRunTimeInfo");
            }
            finally
            {
                if (logger != null)
                {
                    logger.Dispose(false);
                    logger = null;
                }
                // The thread field must still be set here because its Name is read first. Clearing
                // it afterwards is what lets StartPCRRunTimeInfoThread create a new thread later.
                UpdateRetryManagerFilterList(m_pcrRunTimeInfoThread.Name, false);
                currentInfo = null;
                pcrReading = null;
                hotStepReading = null;
                sbBuffer.Length = 0;
                sbBuffer = null;
                m_pcrRunTimeInfoThread = null;
                GC.Collect();
            }
        }

        #endregion Log PCR Runtime Info

        #region Log HSM Runtime Info

        /// <summary>
        /// Follows the same start pattern as the PCR sampler but has no settings check, so the HSM
        /// sampler starts whenever no thread is recorded.
        /// </summary>
        public void StartHSMRunTimeInfoThread()
        {
            if (m_hsmRunTimeInfoThread == null)
            {
                m_isRunningHsmRunTimeInfoThread = true;
                m_hsmRunTimeInfoThread = new Thread(LogHSMRunTimeInfo);
                m_hsmRunTimeInfoThread.Name = HSM_RUN_TIME_INFO_THREAD;
                m_hsmRunTimeInfoThread.Priority = ThreadPriority.BelowNormal;
                UpdateRetryManagerFilterList(m_hsmRunTimeInfoThread.Name, true);
                m_hsmRunTimeInfoThread.Start();
            }
        }

        public void StopHSMRunTimeInfoThread()
        {
            m_isRunningHsmRunTimeInfoThread = false;
        }

        /// <summary>
        /// Samples the HSM heater once a second. Each line holds six run-state fields, with no zone
        /// field, followed by the two heater thermistor temperatures at two decimals, for example
        /// ...|37.25|37.31.
        /// </summary>
        private void LogHSMRunTimeInfo()
        {
            PCRCurrentlyRunningInfo currentInfo = null;
            HeaterThermistorInfo heaterReading = null;
            double thermistor1 = 0.0;
            double thermistor2 = 0.0;
            StringBuilder sbBuffer = new StringBuilder();
            DataLogger logger = null;
            try
            {
                logger = new DataLogger(PathCollection.HSMRuntimeInfoLogPath, RUNTIME_INFO_TXT, true);
                while (m_isRunningHsmRunTimeInfoThread)
                {
                    currentInfo = m_controller.HSM.HeaterGetCurrentlyRunningInfo();
                    heaterReading = m_controller.HSM.HeaterGetPeltierInfo();
                    thermistor1 = heaterReading.Thermistor1Temperature;
                    thermistor2 = heaterReading.Thermistor2Temperature;
                    sbBuffer.Length = 0;
                    sbBuffer.AppendFormat("{0}|", currentInfo.SegmentNumber);
                    sbBuffer.AppendFormat("{0}|", currentInfo.PlateauNumber);
                    sbBuffer.AppendFormat("{0}|", currentInfo.CycleNumber);
                    sbBuffer.AppendFormat("{0}|", currentInfo.Temperature);
                    sbBuffer.AppendFormat("{0}|", currentInfo.ThermalCyclerStatus);
                    sbBuffer.AppendFormat("{0}|", currentInfo.RampStatus);
                    sbBuffer.AppendFormat("{0:F2}|", thermistor1);
                    sbBuffer.AppendFormat("{0:F2}", thermistor2);
                    logger.AddLog(sbBuffer.ToString());
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                if (m_isRunningHsmRunTimeInfoThread)
                    LogError(ex, "CoreIntergration.LogHSMRunTimeInfo");
            }
            finally
            {
                if (logger != null)
                {
                    logger.Dispose(false);
                    logger = null;
                }
                // Unregisters the thread name and then clears the field, which allows a later
                // StartHSMRunTimeInfoThread call to create a fresh thread.
                UpdateRetryManagerFilterList(m_hsmRunTimeInfoThread.Name, false);
                currentInfo = null;
                heaterReading = null;
                sbBuffer.Length = 0;
                sbBuffer = null;
                m_hsmRunTimeInfoThread = null;
                GC.Collect();
            }
        }

        #endregion Log HSM Runtime Info

        #region Log Chiller Runtime Info

        /// <summary>
        /// Follows the same start pattern as the HSM sampler: a thread is created only when the
        /// field is null, and there is no settings check.
        /// </summary>
        public void StartChillerRunTimeInfoThread()
        {
            if (m_chillerRunTimeInfoThread == null)
            {
                m_isRunningChillerRunTimeInfoThread = true;
                m_chillerRunTimeInfoThread = new Thread(LogChillerRunTimeInfo);
                m_chillerRunTimeInfoThread.Name = CHILLER_RUN_TIME_INFO_THREAD;
                m_chillerRunTimeInfoThread.Priority = ThreadPriority.BelowNormal;
                UpdateRetryManagerFilterList(m_chillerRunTimeInfoThread.Name, true);
                m_chillerRunTimeInfoThread.Start();
            }
        }

        public void StopChillerRunTimeInfoThread()
        {
            m_isRunningChillerRunTimeInfoThread = false;
        }

        /// <summary>
        /// Run state and heat sink temperature are queried for board 1. The three peltier
        /// thermistors come from a call that takes no board argument, and the heat sink value is
        /// the last field on each line.
        /// </summary>
        private void LogChillerRunTimeInfo()
        {
            PCRCurrentlyRunningInfo currentInfo = null;
            PCRPeltierThermistorReading peltierReading = null;
            double heatSinkTemp = 0.0;
            StringBuilder sbBuffer = new StringBuilder();
            DataLogger logger = null;
            try
            {
                logger = new DataLogger(PathCollection.ChillerRuntimeInfoLogPath, RUNTIME_INFO_TXT, true);
                while (m_isRunningChillerRunTimeInfoThread)
                {
                    currentInfo = m_controller.Chiller.GetChillerCurrentlyRunningInfo(ChillerBoardType.ChillerBoard1);
                    peltierReading = m_controller.Chiller.GetChillerPeltierInfo();
                    heatSinkTemp = m_controller.Chiller.GetChillerHeatSinkInfo(ChillerBoardType.ChillerBoard1);
                    sbBuffer.Length = 0;
                    sbBuffer.AppendFormat("{0}|", currentInfo.SegmentNumber);
                    sbBuffer.AppendFormat("{0}|", currentInfo.PlateauNumber);
                    sbBuffer.AppendFormat("{0}|", currentInfo.CycleNumber);
                    sbBuffer.AppendFormat("{0}|", currentInfo.Temperature);
                    sbBuffer.AppendFormat("{0}|", currentInfo.ThermalCyclerStatus);
                    sbBuffer.AppendFormat("{0}|", currentInfo.RampStatus);
                    sbBuffer.AppendFormat("{0:F2}|", peltierReading.Thermistor1);
                    sbBuffer.AppendFormat("{0:F2}|", peltierReading.Thermistor2);
                    sbBuffer.AppendFormat("{0:F2}|", peltierReading.Thermistor3);
                    sbBuffer.AppendFormat("{0:F2}", heatSinkTemp);
                    logger.AddLog(sbBuffer.ToString());
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                if (m_isRunningChillerRunTimeInfoThread)
                    LogError(ex, "CoreIntergration.LogChillerRunTimeInfo");
            }
            finally
            {
                if (logger != null)
                {
                    logger.Dispose(false);
                    logger = null;
                }
                // Clearing the field after unregistering the name allows
                // StartChillerRunTimeInfoThread to start the sampler again.
                UpdateRetryManagerFilterList(m_chillerRunTimeInfoThread.Name, false);
                currentInfo = null;
                peltierReading = null;
                sbBuffer.Length = 0;
                sbBuffer = null;
                m_chillerRunTimeInfoThread = null;
                GC.Collect();
            }
        }

        #endregion Log Chiller Runtime Info

        /// <summary>
        /// Reports the chiller's first peltier thermistor as its current temperature, reached
        /// through Instance.ModuleController rather than m_controller. Any failure is logged and
        /// returns -1.
        /// </summary>
        public double GetCurrentChillerTemp()
        {
            Double temperature = 0;
            try
            {
                PCRPeltierThermistorReading peltierReading = null;
                peltierReading = Instance.ModuleController.Chiller.GetChillerPeltierInfo();
                temperature= peltierReading.Thermistor1;
                return temperature;
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.GetCurrentChillerTemp");
                return temperature = -1;
            }
        }

        /// <summary>
        /// Returns the ramp status of chiller board 1 as text. An empty string means the query
        /// threw and was logged.
        /// </summary>
        public string GetChillerRampStatus()
        {
            String status = String.Empty;
            try
            {
                PCRCurrentlyRunningInfo currentingInfo = null;
                currentingInfo = Instance.ModuleController.Chiller.GetChillerCurrentlyRunningInfo(ChillerBoardType.ChillerBoard1);
                return currentingInfo.RampStatus.ToString();
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.GetChillerRampStatus");
                return String.Empty;
            }
        }
        /// <summary>
        /// Determine if waste bin is close fully.
        /// </summary>
        /// <returns></returns>
        public bool IsWasteBinClose()
        {
            // The result defaults to false, so a null controller, a missing module or a failed
            // query all read as not closed. Only the exact Close status returns true.
            bool isClose = false;
            try
            {
                if (m_controller != null && m_controller.PowerMiscModule != null)
                {
                    WasteDoorStatus statusDoor = m_controller.PowerMiscModule.GetWasteDoorStatus();
                    isClose = statusDoor == WasteDoorStatus.Close;
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.IsWasteBinClose");
            }
            return isClose;
        }

        /// <summary>
        /// Check PCR Cover and Heat Sink position, if not in Origin then will send send Homing command
        /// </summary>
        /// <returns></returns>
        public bool CheckandHomePCR()
        {
            // When hardware is bypassed, no motor is read or moved and success is reported.
            if (AppSetting.IsByPassHardware) return true;
            else
            {
                bool isSuccess = false;
                // Each axis is homed only when the first four bytes of its current-position
                // tuning, read as an Int32, are nonzero, and position 0 is treated as already at
                // origin. The cover (PCR_HOTTOP_Z) is handled before the heat sink (PCR_HOTTOP_X).
                try
                {
                    //Check and Home PCR Cover
                    if (BitConverter.ToInt32(m_controller.ThermalCycler.ReadTuning(Resources.PCR_HOTTOP_Z, StepperTuning.CURRENT_POSITION), 0) != 0)
                        m_controller.ThermalCycler.OperationHoming(SteppperMotorDimension.ColdTophat);

                    //Check and Home PCR Heat Sink
                    if (BitConverter.ToInt32(m_controller.ThermalCycler.ReadTuning(Resources.PCR_HOTTOP_X, StepperTuning.CURRENT_POSITION), 0) != 0)
                        m_controller.ThermalCycler.OperationHoming(SteppperMotorDimension.Heatsink);

                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    // A failed read or homing leaves isSuccess false. If the cover step throws,
                    // the heat sink is never checked.
                    LogError(ex, "CoreIntergration.CheckandHomePCR");
                }
                return isSuccess;
            }
        }

        /// <summary>
        /// To reset Integrated Circuit Chip for stepper motor Thermal cycler
        /// </summary>
        /// <returns></returns>
        public bool ResetICForMotor()
        {
            bool isSuccess = false;
            try
            {
                // Any exception from ResetIC is logged under the name ResetICForStepperMotor and
                // reported as false.
                m_controller.BlueJaySystemModule.ResetIC();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                LogError(ex, "CoreIntergration.ResetICForStepperMotor");
            }
            return isSuccess;
        }

        /// <summary>
        /// Enable or Disable adc force sensor for thermal cycler
        /// </summary>
        /// <param name="isEnable">Determine whether to enable or disable force sesnor</param>
        /// <returns></returns>
        public bool SetPCRForceSensor(bool isEnable)
        {
            // When hardware is bypassed, the sensor setting is neither read nor written and true
            // is returned.
            if (AppSetting.IsByPassHardware) return true;
            else
            {
                bool isSuccess = false;
                try
                {
                    byte[] data = Instance.ModuleController.ThermalCycler.ReadTuning(Resources.PCR_HOTTOP_Z, 0xFD); //Cover //read the tuning can get motor default setting on whether the motor is stall guard enabled
                    // The first four bytes of tuning 0xFD are read as an Int32. A write happens
                    // only when this value differs from the requested one (1 to enable, 0 to
                    // disable), so asking for the state already set sends nothing.
                    Int32 intData = BitConverter.ToInt32(data, 0);
                    if (isEnable && intData != 1)
                    {
                        //set value enable
                        Instance.ModuleController.ThermalCycler.SetTuning(Resources.PCR_HOTTOP_Z, 0xFD, 1);
                    }
                    else if (!isEnable && intData != 0)
                    {
                        //Set value disable
                        Instance.ModuleController.ThermalCycler.SetTuning(Resources.PCR_HOTTOP_Z, 0xFD, 0);
                    }
                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    LogError(ex, "CoreIntergration.SetPCRForceSensor");
                }
                return isSuccess;
            }
        }

        /// <summary>
        /// Check Travel Teaching Mode off and turn on force sensor enable
        /// </summary>
        /// <returns></returns>
        public bool RunProtocolPreSettings()
        {
            // Teaching mode is turned off first if it is on, and then the PCR force sensor is
            // enabled. The returned value comes only from SetPCRForceSensor, because the
            // teaching-mode step has no try block and any exception from it reaches the caller.
            bool isSuccess = false;
            if (m_controller.Calibration.TravelPath.TeachingMode)
                m_controller.Calibration.TravelPath.TeachingMode = false;
            if (SetPCRForceSensor(true))
            {
                isSuccess = true;
            }
            return isSuccess;
        }

        #endregion RunTimeInfo Method

        #region Export Logs Method

        /// <summary>
        /// Create a zip file includes all folders inside the folders parameter & export to destination folder.
        /// </summary>
        /// <param name="folders"></param>
        /// <param name="destinationFolder"></param>
        /// <returns></returns>
        public bool ZipFolder(string[] folders, string destinationFolder)
        {
            try
            {
                // Each folder is added under an entry named by its last path segment, so
                // C:/Data/Logs is stored as Logs. A null or empty array returns false and no
                // archive is written.
                if (folders != null && folders.Length > 0)
                {
                    using (ZipFile zipFile = new ZipFile())
                    {
                        foreach (string folder in folders)
                        {
                            zipFile.AddDirectory(folder, Path.GetFileName(folder));
                        }

                        // destinationFolder is passed to Save as the full path of the archive
                        // file, not as a folder to place it in.
                        zipFile.Save(destinationFolder);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("CoreIntergration.cs - ZipFolder(): {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Runs ZipLogFiles on a new thread, which adds directories to the caller's zipFile but
        /// never saves it, so saving and disposing stay with the caller. m_isZipAbort is reset on
        /// every call so that an earlier timeout does not cancel this run.
        /// </summary>
        public bool StartZipResultFiles(ZipFile zipFile) 
        {
            Thread thread=null;
            bool IsComplete=false;
            m_isZipAbort = false;
            ThreadStart threadStart = null;
            try
            {
                if (threadStart == null)
                    threadStart = delegate()
                    {
                        // IsComplete is captured by the delegate, so the worker's assignment
                        // becomes visible here once Join returns.
                        IsComplete=ZipLogFiles(zipFile);
                    };
                thread = new Thread(threadStart);                
                thread.Start();               
                // The wait is released by ZipLogFiles on success or error, and the worker is then
                // joined so its result is stored before it is read. On timeout the worker
                // is told to abort through m_isZipAbort, but this method returns false without
                // waiting for the worker to finish.
                if (!m_autoWaitEvent_Zip.WaitOne(ZIP_FILE_TIME_OUT_DURATION, false)) //timeOut
                {
                    m_isZipAbort = true;
                    HandleException.Process("CoreIntergration.StartZipResultFiles : Failed to zip file completely.");
                    IsComplete = false;
                }                     
                else
                    thread.Join();
            }
            catch (Exception ex)
            {
                // A failure while starting or waiting also sets the abort flag, so a running
                // worker stops at its next check.
                HandleException.Process("CoreIntergration.StartZipResultFiles", ex);
                IsComplete = false;
                m_isZipAbort = true;
            }
            finally
            {
                thread = null;
            }
            return IsComplete;           
        }

        /// <summary>
        /// Polls once a second until LoggerManager reports empty or an abort is requested, then
        /// adds the self-test log folder and the ErrorLog folder. The wait handle is set on success
        /// and on exception. After an abort the method returns false without adding anything.
        /// </summary>
        private bool ZipLogFiles(ZipFile zipFile) 
        {
            try
            {
                while (!LoggerManager.Instance.IsLoggerEmpty() && !m_isZipAbort)
                     Thread.Sleep(1000); //wait till atomic logger finish the backup.
                LoggerManager.Instance.AddDebugLog("Finish query logger");
                if(m_isZipAbort)
                    return false;
                zipFile.AddDirectory(PathCollection.SelfTestLogPath, "SelfTestLog");
                // The ErrorLog path is formed by appending "/ErrorLog" to AppRootFolder, so a root
                // of C:/App gives C:/App/ErrorLog.
                zipFile.AddDirectory(string.Format("{0}{1}", AppSetting.AppRootFolder, "/ErrorLog"), "ErrorLog");
                m_autoWaitEvent_Zip.Set();
                return true;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}", "CoreIntergration.ZipLogFiles : ", ex.Message));
                m_autoWaitEvent_Zip.Set();
                return false;
            }
        }

        /// <summary>
        /// Filter file in a folder and store the result in temp folder.
        /// </summary>
        /// <param name="srcPath">Folder selected to be filtered.</param>
        /// <returns>
        /// Output folder for filtered resut
        /// </returns>
        /// <remarks>if subfolder exceeded 10 number of files, only 10 newest file will be copied into temp folder.</remarks>
        public string[] FilterDiagFolder(string srcPath)
        {
            // The export temp folder is emptied first, so each call starts from nothing, and a
            // failure there propagates before any copying. The source folder's own name picks the
            // case: a DIAGNOSTIC folder is walked one level, a DIAGNOSTIC_RESULTS folder goes
            // straight through the report limit, and any other folder is copied whole. One path is
            // returned, made by joining the temp folder and the source folder name.
            DeleteDiagTempFolder();
            DirectoryInfo tGlobalFolder = new DirectoryInfo(srcPath);
            switch (tGlobalFolder.Name)
            {
                case DIAGNOSTIC:
                    DirectoryInfo[] subDirectories = tGlobalFolder.GetDirectories();
                    // Only subdirectories of the DIAGNOSTIC folder are visited, so files stored
                    // directly in it are not copied. Each subdirectory goes under the temp
                    // folder's DIAGNOSTIC subfolder.
                    string dstPath = string.Format("{0}/{1}", PathCollection.ExportDiagTempPath, DIAGNOSTIC);
                    foreach (DirectoryInfo directory in subDirectories)
                    {
                        if (directory.Name.Equals(DIAGNOSTIC_RESULTS))
                        {
                            this.CopySelfDiagReports(directory, dstPath);
                        }
                        else
                        {
                            this.CreateUnfilteredTempFolder(directory.FullName, dstPath);
                        }
                    }
                    break;
                case DIAGNOSTIC_RESULTS:
                    this.CopySelfDiagReports(tGlobalFolder, PathCollection.ExportDiagTempPath);
                    break;
                default:
                    this.CreateUnfilteredTempFolder(srcPath, PathCollection.ExportDiagTempPath);
                    break;
            }
            return new string[] { string.Format("{0}/{1}", PathCollection.ExportDiagTempPath, tGlobalFolder.Name) };
        }

        /// <summary>
        /// Only files matching RES_EXTENSION are counted. Above MAX_SELF_DIAG_REPORTS they are
        /// sorted newest first by creation time, and just that many are copied into a
        /// DIAGNOSTIC_RESULTS subfolder, overwriting files of the same name. For a limit of 10 and
        /// 15 reports, the 10 newest are copied. At or below the limit, the whole directory is
        /// copied, including files of other types.
        /// </summary>
        private void CopySelfDiagReports(DirectoryInfo srcDirectory, string dstPath)
        {
            try
            {
                FileInfo[] reports = srcDirectory.GetFiles(RES_EXTENSION);
                if (reports.Length > MAX_SELF_DIAG_REPORTS)
                {
                    reports = reports.OrderByDescending(x => x.CreationTime).ToArray();
                    dstPath = string.Format("{0}/{1}", dstPath, DIAGNOSTIC_RESULTS);
                    if (!System.IO.Directory.Exists(dstPath))
                    {
                        Directory.Create(dstPath);
                    }
                    for (int i = 0; i < MAX_SELF_DIAG_REPORTS; i++)
                    {
                        //copy n latest files
                        reports[i].CopyTo(string.Format("{0}/{1}", dstPath, reports[i].Name), true);
                    }
                }
                else
                {
                    this.CreateUnfilteredTempFolder(srcDirectory.FullName, dstPath);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("CoreIntergration.cs - CopySelfDiagReports(): SourcePath = {0}: DestinationPath = {1}: {2}", srcDirectory.FullName, dstPath, ex.Message));
                // Rethrowing after the report lets the failure pass through FilterDiagFolder to
                // its caller.
                throw;
            }
        }

        /// <summary>
        /// Creates the destination if it is missing, then copies srcPath into it through CopyPaste
        /// with its third argument set to true. Errors are reported and then rethrown.
        /// </summary>
        private void CreateUnfilteredTempFolder(string srcPath, string dstPath)
        {
            try
            {
                if (!System.IO.Directory.Exists(dstPath))
                {
                    Directory.Create(dstPath);
                }
                Directory.CopyPaste(srcPath, dstPath, true);
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("CoreIntergration.cs - CreateUnfilteredTempFolder(): SourcePath = {0}: DestinationPath = {1}: {2}", srcPath, dstPath, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Delete temp folder in Diagnostic folder
        /// </summary>
        public void DeleteDiagTempFolder()
        {
            try
            {
                // Removes the temp folder through DeleteDirectory with recursion enabled. An error
                // is reported and rethrown, which also stops FilterDiagFolder before any copying.
                Directory.DeleteDirectory(new DirectoryInfo(PathCollection.ExportDiagTempPath), true);
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("CoreIntergration.cs - DeleteDiagTempFolder(): {0}", ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Generate Export file path.
        /// </summary>
        /// <param name="directoryName">Directory address of file to be saved</param>
        /// <param name="folderName">Folder name to be chosen to save as the file name</param>
        /// <returns>
        /// path for the file to be generated.
        /// </returns>
        public string GenerateZipPath(string directoryName, string folderName)
        {
            // The serial number is read from the settings text on every call. The result has the
            // form directory/serial_folder_timestamp.zip, so folder Logs exported at 14:05:09
            // gives a name ending in Logs, the date and 14-05-09. Two exports of the same folder
            // in the same second get the same name.
            string intrumentSerialNum = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentSerialNumber);
            string today = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            return string.Format("{0}/{1}_{2}_{3}.zip", directoryName, intrumentSerialNum, folderName, today);
        }

        /// <summary>
        /// Process folders selected by User and return the final list of folders to be exported.
        /// </summary>
        /// <param name="folderDictionary">User-selection dictionary in the form [folder address]=[folder name]</param>
        /// <returns>
        /// List of folders to be exported.
        /// </returns>
        /// <remarks>Logs, Diagnostic Report have additional step as part of the process</remarks>
        public string[] ProcessFoldersForExport(Dictionary<String, String> folderDictionary)
        {
            // Each entry adds its paths in dictionary enumeration order. A value equal to the log
            // directory goes through LogCalibrationAndHUT, a key equal to DIAGNOSTIC_REPORT goes
            // through FilterDiagFolder, and every other entry goes through UserManagement's
            // FilterSelectedFolder with both value and key. The log test compares the value, while
            // the diagnostic test compares the key.
            List<String> foldersToExport = new List<String>();
            foreach (KeyValuePair<string, string> tFolder in folderDictionary)
            {
                //For Logs, copy calibration historyto log folder first
                //For Diagnostic, filter if subfolder DiagnosticResults exists, copy only 10 newest files to temp folder.
                foldersToExport.AddRange(tFolder.Value == DebugLogger.LOG_DIRECTORY ? LogCalibrationAndHUT(tFolder.Value) : tFolder.Key == DIAGNOSTIC_REPORT ? FilterDiagFolder(tFolder.Value) : UserManagement.Instance.FilterSelectedFolder(tFolder.Value, tFolder.Key));
            }
            return foldersToExport.ToArray<string>();
        }
        #endregion Export Logs Method
        #endregion Method
    }
}
