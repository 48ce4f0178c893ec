/*
 * Drives a thermal cycler over CAN. The hardware is a thermal controller that runs temperature
 * profiles and heats a hot top, plus X and Z stepper axes that open and close its lid. Execute
 * dispatches the public operations (set temperature, set lid temperature, open or close the lid,
 * run a profile file, stop), and each one ends with OnOperationCompleted. Every command is a byte
 * payload sent through CommandHandshake, either straight to the thermal device or to an axis
 * through ThermalCommonCommand. A profile is always written in the same order: reset the config,
 * write the general config, write each segment's plateau and cycle counts, write each plateau's
 * temperature and duration, then start. SetLidTemperature caches the hot-top temperature and its
 * start/stop state in fields, and later profile writes reuse them, while CompatibilityMode, which
 * homing may refresh from the firmware version, picks whether lid positions come from firmware
 * tuning or the calibration file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.IO.Codec;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.BlueJay.Operations.ThermalCycler; 

namespace Agilent.Exquisitor.Compact.BlueJay.Modules
{
    /// <summary>
    /// Module bound to three CAN devices: the thermal controller and the X and Z lid axes.
    /// Multi-byte values in its payloads are sent high byte first.
    /// </summary>
    public class ThermalCyclerModule : BlueJayModuleBase
    {
        /// <summary>
        /// Sentinel compared with the gantry's X and Y reading in ValidateGantryPosition. If either
        /// coordinate equals it, the check throws because the gantry reports an uninitialized
        /// position.
        /// </summary>
        private const int c_firmwareUninitializedPosition = 679945665;
        /// <summary>
        /// Number of CAN log entries requested from a device when a firmware error is dumped.
        /// </summary>
        private const int PCR_MAX_ERROR_RESULT = 20;
        /// <summary>
        /// Value MaxRetry is set to when Abort finishes. Abort drops it to zero while it sends its
        /// own stop commands.
        /// </summary>
        private const uint DEVICE_MAX_RETRIES = 3;
        /// <summary>
        /// Added to the timeout extracted from the start reply in InstructionStart before it is
        /// returned.
        /// </summary>
        private const int FW_COMPLETION_TIMEOUT_BUFFER = 5000;
        /// <summary>
        /// Default thermal block threshold, sent as the PCR_StayInSuitableConditionTemperature
        /// tuning when SetLidTemperature is called without one.
        /// </summary>
        private const float c_firmwareThermistorTemperatureThreshold = 30f;

        /// <summary>
        /// Cached hot-top temperature, written into every general config. Zero means unset:
        /// GetHotTopTemperature then loads the calibration's Zone A value, and SetLidTemperature
        /// with Start overwrites it.
        /// </summary>
        private int m_hotTopTemperature;
        /// <summary>
        /// Last state passed to SetLidTemperature. GetHotTopPreheat turns Start into preheat Enable
        /// for later profile writes.
        /// </summary>
        private HotTopState m_startStopHotTop;
        /// <summary>
        /// Backing field for Gantry. It must be assigned before any method that reads Gantry, or
        /// the getter throws.
        /// </summary>
        private GantryXYZModule m_gantry; 
        /// <summary>
        /// Firmware version threshold, compared byte by byte (first byte most significant) against
        /// the reversed version reply. A version at or above it selects USE_FW_FLOAT.
        /// </summary>
        private byte[] FW_VERSION_FLOAT = new byte[]         {1,0, 6,0x44,5,0x1F,0,0};     // [1, 0, 6, 68, 05, 31]
        /// <summary>
        /// A version at or above this one but below FW_VERSION_FLOAT selects USE_FW_INT. A version
        /// below both falls back to USE_XML.
        /// </summary>
        private byte[] FW_VERSION_INT = new byte[]           {1,0, 6,0x43,1,0x9C,0,0};     // [1, 0, 6, 67, 01, 156]
        /// <summary>
        /// While true, each OperationHoming re-reads the thermal firmware version and resets
        /// CompatibilityMode.
        /// </summary>
        private bool m_autoSetCompatibilityMode = true;
        

        /// <summary>
        /// Creates the module without calibration. Calibration must be assigned before the lid,
        /// profile or gantry validation methods run, because they throw or dereference it.
        /// </summary>
        public ThermalCyclerModule(ICANCommunication communication)
            : base(communication, new byte[] { ActuatorID.THERMAL, ActuatorID.PCR_X, ActuatorID.PCR_Z })
        {
            m_name = "PCR";
            m_imagePath = "Images.ThermalCyclerModule_20x20.png";
        }

        /// <summary>
        /// Same device set as the other constructor, with calibration attached so
        /// ValidateGantryPosition, CloseLid and the hot-top default can read it.
        /// </summary>
        public ThermalCyclerModule(ICANCommunication communication, Calibration calibration)
            : base(communication, new byte[] { ActuatorID.THERMAL, ActuatorID.PCR_X, ActuatorID.PCR_Z })
        {
            m_name = "PCR"; 
            m_imagePath = "Images.ThermalCyclerModule_20x20.png";
            Calibration = calibration;
        }
         
        /// <summary>
        /// Each read sets the gantry's CurrentOperation to this module's current operation before
        /// returning it. Reading it throws when no gantry was assigned.
        /// </summary>
        public GantryXYZModule Gantry
        {
            get
            {
                if (m_gantry == null)
                    throw ErrorResources.GetSystemException("No Gantry module found in pipette module.");

                m_gantry.CurrentOperation = m_operation;
                return m_gantry;
            }
            set { m_gantry = value; }
        }

        /// <summary>
        /// Folder that Execute joins with the file name of a PCR operation.
        /// </summary>
        public string DefaultThermalProfileFolder { get; set; }

        /// <summary>
        /// Chooses where steps per millimetre and close-lid positions come from: float firmware
        /// tuning, integer firmware tuning, or the calibration XML. OperationHoming overwrites it
        /// when AutoSetCompatibilityMode is true.
        /// </summary>
        public ThermalCyclerCompatibilityMode CompatibilityMode { get; set; }

        public bool AutoSetCompatibilityMode
        {
            get { return m_autoSetCompatibilityMode; }
            set { m_autoSetCompatibilityMode = value; }
        }

        /// <summary>
        /// Sends nothing; no device setup is done for this module at initialization.
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// PCR update calibration not applicable
        /// </summary>
        public override bool UpdateCalibrationSettingsFromEeprom(bool isAutoUpdate)
        {
            // Only checks that a calibration with a thermal cycler section is loaded. Nothing is
            // read from EEPROM, and success is reported whenever both checks pass.
            if (Calibration == null)
                throw ErrorResources.GetSystemException("No calibration file is loaded.");

            if (Calibration.ThermalCyclerConfig == null)
                throw ErrorResources.GetSystemException("Invalid calibration file.");

            m_isUpdateCalibrationFromEepromSuccess = true;
            return m_isUpdateCalibrationFromEepromSuccess;
        }

        /// <summary>
        /// Thermal write calibration settings to EEPROM
        /// </summary> 
        public override bool WriteCalibrationToEeprom()
        {
            // Starts as success, and the catch clears it. The four writes run in order and stop at
            // the first exception, so earlier writes stay on the device when a later one fails.
            m_isWriteCalibrationToEepromSuccess = true;

            try
            {
                ShowDebugMessage("Write calibration settings to EEPROM for PCR"); 
                // Teach points and hot-top temperatures are written through the gantry module's
                // EEPROM helpers. A missing gantry or calibration throws inside the try, and the
                // catch below reports it only as a failed write.
                Gantry.WriteTeachPoint(Eeprom.PCR_CLOSE_THERMAL_LID_X_POSITION, Calibration.ThermalCyclerConfig.CloseThermalLidPositionXAxis);
                Gantry.WriteTeachPoint(Eeprom.PCR_CLOSE_THERMAL_LID_Z_POSITION, Calibration.ThermalCyclerConfig.CloseThermalLidPositionZAxis);
                Gantry.WriteEepromFloat(Eeprom.PCR_ZONE_A_HOT_TOP_TEMPERATURE, Calibration.ThermalCyclerConfig.ZoneAHotTopTemperature);
                Gantry.WriteEepromFloat(Eeprom.PCR_ZONE_B_HOT_TOP_TEMPERATURE, Calibration.ThermalCyclerConfig.ZoneBHotTopTemperature);
            }
            catch (Exception ex)
            {
                m_isWriteCalibrationToEepromSuccess = false;
                ShowDebugMessage("Write PCR Calibration value to EEPROM failed :-" + ex.ToString());
            }

            return m_isWriteCalibrationToEepromSuccess;
        }

        /// <summary>
        /// Abort the module when error
        /// Log when any device IO is faulted
        /// </summary>
        public override bool Abort()
        {
            // The base abort runs first. Its result is kept unless the module-specific stops below
            // throw.
            bool result = base.Abort();

            try
            {
                // Retries are disabled while the stop commands are sent. The finally block sets
                // MaxRetry to DEVICE_MAX_RETRIES (3), not to whatever value it held before.
                MaxRetry = 0;
                // Hard stops on both lid axes; MotorStop would throw for the soft stop types.
                MotorStop(SteppperMotorDimension.X, StopType.HardStop);   // X
                MotorStop(SteppperMotorDimension.Z, StopType.HardStop);  // Z

                // set status to stop
                PCRCurrentlyRunningInfo pcrInfo = GetCurrentlyRunningInfo();

                // A stop status is sent only when the cycler reports a non-idle state. The hot top
                // is stopped either way, unless an earlier step threw.
                if (pcrInfo.ThermalCyclerStatus != ThermalCyclerStatus.Idle)
                {
                    SetPCRStatus(ThermalCyclerStatus.Stop);
                }
                StartStopHotTop(HotTopState.Stop);
            }
            catch (Exception ex)
            {
                // Any failure in the stop sequence, including the status read, is logged as a
                // warning and makes the result false. The steps after the failing one are skipped.
                Logger.Instance.LogData(new LogData
                {
                    Class = LogDataType.Warning,
                    Description = String.Format("{0} - {1}", Name, ex.ToString())
                });
                result = false;
            }
            finally
            {
                MaxRetry = DEVICE_MAX_RETRIES;              // Restore current max retry.
            }            

            // Runs after the try block whether or not the stops succeeded. An exception thrown
            // here is not caught.
            ResetCommunication();
            return result;
        }

        /// <summary>
        /// Runs the base handler, then tries to recover the lid axes through OpenLidErrorHandler.
        /// </summary>
        public override void FirmwareErrorHandler()
        {            
            base.FirmwareErrorHandler();
            OpenLidErrorHandler();
        }

        /// <summary>
        /// Firmware error handler
        /// </summary>
        /// <param name="deviceID"></param>
        public override void FirmwareErrorHandler(byte deviceID)
        {
            // All diagnostics here are best-effort. Any exception, including GetDimension
            // rejecting an unknown device, is logged with a timestamp and swallowed.
            try
            {
                // The thermal controller gets its own fuller dump. Only the two axis ids get past
                // GetDimension below.
                if (deviceID == ActuatorID.THERMAL)
                {
                    FirmwareThermalErrorHandler(deviceID);
                    return;
                }

                SteppperMotorDimension dimension = GetDimension(deviceID);
                // Requests up to PCR_MAX_ERROR_RESULT (20) log entries for this device.
                List<CANData> datalogList = RetrieveCANLog(deviceID, PCR_MAX_ERROR_RESULT);

                // Entries are printed from the last list element back to the first, unlike the
                // thermal dump, which prints in list order.
                for (int i = datalogList.Count - 1; i >= 0; i--)
                {
                    CANData datalog = datalogList[i];
                    ShowDebugMessage2(String.Format("DataLog: >>{0}", CANCodec.FormatCANLog(datalog)));
                }

                // Motor state, firmware version, hardware version and firmware tick counter are
                // gathered into one debug line after the log.
                StepperMotorState statusState = GetMotorStatus(dimension);
                String version = String.Empty;
                GetFirmwareVersion(deviceID, out version);
                Byte[] pcrVersion = GetHardwareVersion(deviceID);
                UInt32 ticks = GetFirmwareTicksActionStatus(deviceID);

                ShowDebugMessage2(String.Format("Module:{0}, MotorStatus:{1}, FirmwareVersion:{2}, HardwareVersion:{3}, FirmwareTicks:{4}",
                                                dimension, statusState, version, BitConverter.ToString(pcrVersion, 0), ticks)); 
            }
            catch (Exception ex)
            {
                Logger.Instance.LogData(new LogData()
                {
                    Class = LogDataType.Error,
                    Description = String.Format("{0}, Failed at firmware error handler : {1}", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"), ex.Message),
                    Operation = CurrentOperationID,
                    Process = CurrentProcessName
                });

                // Debug output gets the full exception text, while the log entry holds only the
                // message.
                ShowDebugMessage2(String.Format("{0}, Failed at firmware error handler : {1}", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"), ex.ToString()));
            }
        }

        /// <summary>
        /// Recovers in three stages, each with its own catch so a failure in one never stops the
        /// next. First it checks both axes for reported errors. Second, it reboots when errors were
        /// found or could not be read. Third, it validates the gantry position and homes Z, then X.
        /// </summary>
        public void OpenLidErrorHandler()
        {
            LogData log = new LogData { Class = LogDataType.Error };

            ShowLogData(log, "Open PCR Lid handler started...");

            bool isErrorFound = false;

            try
            {
                // Errors on either axis count.
                ErrorCodeReportData pcrXFault = GetErrorCodeReportCode(ActuatorID.PCR_X);
                ErrorCodeReportData pcrZFault = GetErrorCodeReportCode(ActuatorID.PCR_Z);                
                isErrorFound = pcrXFault.ErrorHandlingData.Count > 0 || pcrZFault.ErrorHandlingData.Count > 0;                
            }
            catch (Exception ex)
            {
                // An unreadable report is treated as an error, so the reboot step still runs.
                isErrorFound = true;
                ShowLogData(log, "Unable retreive error report code");
                ShowDebugMessage(ex.ToString());
            }

            try
            {
                if (isErrorFound)
                {
                    // The reboot is sent with the PCR_X actuator id only, even when only Z
                    // reported errors.
                    Reboot(ActuatorID.PCR_X);
                    isErrorFound = false;                     
                }
            }
            catch(Exception ex)
            {
                isErrorFound = true;
                ShowLogData(log, "Unable reboot PCR");
                ShowDebugMessage(ex.ToString());

            }

            try
            {
                // Validation throws when the gantry is uninitialized, sits in an undefined or
                // ZoneB area, or calibration is missing. Homing is then skipped and only logged.
                ValidateGantryPosition();
                // Z is homed before X, the same order OpenLid uses.
                OperationHoming(SteppperMotorDimension.Z);
                OperationHoming(SteppperMotorDimension.X);

                ShowLogData(log, "Open PCR Lid handler completed...");
            }
            catch (Exception ex)
            {
                ShowLogData(log, "Unable to open PCR lid");
                ShowDebugMessage(ex.ToString());
            }
        } 

        /// <summary>
        /// Maps only the two axis ids. The thermal device id and any other id throw.
        /// </summary>
        private SteppperMotorDimension GetDimension(byte deviceID)
        {
            switch (deviceID)
            {
                case ActuatorID.PCR_X: return SteppperMotorDimension.X;
                case ActuatorID.PCR_Z: return SteppperMotorDimension.Z;
                default: throw ErrorResources.GetSystemException("Invalid thermal dimension.");
            }
        }

        /// <summary>
        /// Dumps the thermal controller in this order: CAN log, running info, all thermistor
        /// readings, general config, every programmed plateau, then Peltier currents and voltages.
        /// It has no catch of its own, so a failing read ends the dump and the exception reaches
        /// the catch in FirmwareErrorHandler.
        /// </summary>
        private void FirmwareThermalErrorHandler(byte deviceID)
        {
            List<CANData> datalogList = RetrieveCANLog(deviceID, PCR_MAX_ERROR_RESULT);

            foreach (CANData datalog in datalogList)
            {
                ShowDebugMessage2(String.Format("DataLog: >>{0}", CANCodec.FormatCANLog(datalog)));
            }

            // Running state and thermistors are read live, after the log has been printed.
            PCRCurrentlyRunningInfo pcr = GetCurrentlyRunningInfo();
            PCRPeltierThermistorReading peltier = GetPeltierInfo();
            PCRPeltierHotTopHeatSinkThermistorReading hotTopHeatSink = GetPeltierHotTopHeatSinkInfo();
            ShowDebugMessage2(String.Format("SegmentNumber:{0}, PlateauNumber:{1}, Zone:{2}, CycleNumber:{3}, Temperature:{4}, \r\nThermalCyclerStatus:{5}, RampStatus:{6}",
                                           pcr.SegmentNumber, pcr.PlateauNumber, pcr.Zone, pcr.CycleNumber, pcr.Temperature, pcr.ThermalCyclerStatus, pcr.RampStatus));
            ShowDebugMessage2(String.Format("Thermistor1:{0}, Thermistor2:{1}, Thermistor3:{2}, Thermistor4:{3}, Thermistor5:{4}, \r\nThermistor6:{5}, HotTopThermistor:{6}, HeatSinkThermistor:{7}",
                                           peltier.Thermistor1, peltier.Thermistor2, peltier.Thermistor3, peltier.Thermistor4, hotTopHeatSink.Thermistor5, hotTopHeatSink.Thermistor6, hotTopHeatSink.HotTopThermistor, hotTopHeatSink.HeatSinkThermistor));


            // The general config is printed together with the thermal device's firmware version,
            // hardware version and tick counter.
            PCRGeneralConfig generalConfig = ReadGeneralConfig();
            String firmwareVersionThermal = String.Empty;
            GetFirmwareVersion(deviceID, out firmwareVersionThermal);
            Byte[] versionThermal = GetHardwareVersion(deviceID);
            UInt32 firmwareTicks = GetFirmwareTicksActionStatus(deviceID);
            ShowDebugMessage2(String.Format("PCR :{0}, HotTopPreheat:{1}, HotTopTemperature:{2}, MaximumSegment:{3}, Zone:{4}, FirmwareVersion:{5}, HardwareVersion:{6}, FirmwareTicks:{7}",
                                             deviceID, generalConfig.HotTopPreheat, generalConfig.HotTopTemperature, generalConfig.MaximumSegment, generalConfig.Zone,
                                             firmwareVersionThermal, BitConverter.ToString(versionThermal, 0), firmwareTicks));


            // Walks segments 0 to MaximumSegment-1 as the device reports them, reading each
            // segment's plateau count and then each of its plateaus. For example, MaximumSegment 2
            // with plateau counts 1 and 3 gives four profile reads.
            for (int i = 0; i < generalConfig.MaximumSegment; i++)
            {
                PCRPlateauConfig plateauConfig = ReadPlateauCycleNumber(i);
                for (int j = 0; j < plateauConfig.PlateauNumber; j++)
                {
                    PCRProfile profile = ReadProfileTemperaturePlateauDuration(i, j);
                    ShowDebugMessage2(String.Format("SegmentIndex:{0}, PlateauIndex:{1},Duration:{2},Temperature:{3}", i, j, profile.Duration, profile.Temperature));
                }
            }

            // The current and voltage readings reuse the thermistor reading types, and the same
            // divide-by-100 scaling used for temperatures is applied to them.
            PCRPeltierThermistorReading peltierConfig2 = ReadZoneAPeltierCurrent();
            ShowDebugMessage2(String.Format("ZoneAPeltierCurrent T1:{0}, T2:{1}, T3:{2}, T4:{3}", peltierConfig2.Thermistor1, peltierConfig2.Thermistor2, peltierConfig2.Thermistor3, peltierConfig2.Thermistor4));

            PCRPeltierHotTopHeatSinkThermistorReading hotTopHeatSink2 = ReadZoneBPeltierHotTopHeatSinkCurrent();
            ShowDebugMessage2(String.Format("ZoneBPeltierCurrent T5:{0}, T6:{1}, HeatSink:{2}, HotTop:{3}", hotTopHeatSink2.Thermistor5, hotTopHeatSink2.Thermistor6, hotTopHeatSink2.HeatSinkThermistor, hotTopHeatSink2.HotTopThermistor));

            PCRPeltierThermistorReading peltierConfig3 = ReadZoneAPeltierVoltage();
            ShowDebugMessage2(String.Format("ZoneAPeltierVoltage T1:{0}, T2:{1}, T3:{2}, T4:{3}", peltierConfig3.Thermistor1, peltierConfig3.Thermistor2, peltierConfig3.Thermistor3, peltierConfig3.Thermistor4));

            PCRPeltierHotTopHeatSinkThermistorReading hotTopHeatSink3 = ReadZoneBPeltierHotTopHeatSinkVoltage();
            ShowDebugMessage2(String.Format("ZoneBPeltierVoltage T5:{0}, T6:{1}, HeatSink:{2}, HotTop:{3}", hotTopHeatSink3.Thermistor5, hotTopHeatSink3.Thermistor6, hotTopHeatSink3.HeatSinkThermistor, hotTopHeatSink3.HotTopThermistor));
        }

        /// <summary>
        /// Both lid dimensions resolve through the compatibility mode. This throws in USE_XML mode,
        /// because GetCompatibleStepsPerMm has no case for it.
        /// </summary>
        public override double GetDimensionResolution(ModuleDimension dimension)
        {
            switch (dimension)
            {
                case ModuleDimension.Thermal_X: return GetCompatibleStepsPerMm(SteppperMotorDimension.X );
                case ModuleDimension.Thermal_Z: return GetCompatibleStepsPerMm(SteppperMotorDimension.Z );
                default: throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
            }
        }

        /// <summary>
        /// Obtains the standard issue compatible micro-steps per mm
        /// </summary>
        /// <param name="dimension">The actuator dimension you wish to retrieve data from.</param>
        /// <returns>The number of micro-steps per mm</returns>
        public int GetCompatibleStepsPerMm(SteppperMotorDimension dimension)
        {
            // Tuning is read from the axis that matches the dimension.
            byte actuatorId;
            switch (dimension)
            {
                case SteppperMotorDimension.X: actuatorId = ActuatorID.PCR_X; break;
                case SteppperMotorDimension.Z: actuatorId = ActuatorID.PCR_Z; break;
                default: throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
            }

            // USE_FW_FLOAT reads a float tuning and rounds it with Convert.ToInt32 (to nearest,
            // ties to even, so 80.5 becomes 80). USE_FW_INT reads the integer tuning directly.
            // USE_XML and any other mode throw.
            switch (CompatibilityMode)
            {
                case ThermalCyclerCompatibilityMode.USE_FW_FLOAT:
                    return Convert.ToInt32(BitConverter.ToSingle(ReadTuning(actuatorId, TuningID.PCRXZ_StepsPerMillimeter), 0));

                case ThermalCyclerCompatibilityMode.USE_FW_INT:
                    return BitConverter.ToInt32(ReadTuning(actuatorId, TuningID.PCRXZ_StepsPerMillimeterInt), 0);
                default: throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
            }
        }

        /// <summary>
        /// Write General Configurations.
        /// </summary>
        /// <param name="zone"></param>
        /// <param name="maxSegment"></param>
        /// <param name="preheat"></param>
        /// <param name="hotTopTemperature"></param>
        public void WriteGeneralConfig(ThermalZone zone, int maxSegment, HotTopPreheat preheat, int hotTopTemperature)
        {            
            // Zone A is sent as 1 and Zone B as 2, the values ReadGeneralConfig decodes.
            Byte zoneByte;
            switch (zone)
            {
                case ThermalZone.ZoneA: zoneByte = 0x01; break;
                case ThermalZone.ZoneB: zoneByte = 0x02; break;
                default: throw new ArgumentException("Invalid thermal zone");
            }
           
            // Four one-byte fields. Convert.ToByte throws OverflowException for a segment count or
            // hot-top temperature outside 0 to 255, while the preheat enum is cast without a range
            // check.
            Byte[] payload = new Byte[]
                {
                    zoneByte,
                    Convert.ToByte(maxSegment),
                    (byte) preheat,
                    Convert.ToByte(hotTopTemperature)
                };
            // Written with SETVAR to PCR_GENERAL_CONFIG; ReadGeneralConfig reads the same variable
            // with GETVAR.
            CommandHandshake(ActuatorID.THERMAL, payload, ThermalCommand.PCR_GENERAL_CONFIG, Command.SETVAR);
        }

        /// <summary>
        /// Read Thermal Config
        /// </summary>
        /// <returns></returns>
        public PCRGeneralConfig ReadGeneralConfig()
        {
            // The reply holds the fields in reverse order of the written payload: byte 3 is the
            // zone, 2 the segment count, 1 the preheat flag and 0 the hot-top temperature. An
            // unknown zone byte becomes ThermalZone.None instead of throwing.
            CANData data = CommandHandshake(ActuatorID.THERMAL, null, ThermalCommand.PCR_GENERAL_CONFIG, Command.GETVAR);
            Byte[] response = data.DataBytes;

            ThermalZone zone;
            switch (response[0x03])
            {
                case 0x01: zone = ThermalZone.ZoneA; break;
                case 0x02: zone = ThermalZone.ZoneB; break;
                default: zone = ThermalZone.None; break;
            }

            PCRGeneralConfig result = new PCRGeneralConfig
            {
                Zone = zone,
                MaximumSegment = response[0x02],
                HotTopPreheat = (HotTopPreheat)response[0x01],
                HotTopTemperature = response[0x00]
            };

            return result;
        }

        /// <summary>
        /// Sets how many plateaus one segment holds and how many times it repeats. Each value must
        /// fit in a byte, or Convert.ToByte throws.
        /// </summary>
        public void WritePlateauCycleNumber(int segmentNumber, int plateauNumber, int totalCycle)
        {
            Byte[] payload ={ 
                Convert.ToByte(segmentNumber),
                Convert.ToByte(plateauNumber),
                Convert.ToByte(totalCycle)
            };
            CommandHandshake(ActuatorID.THERMAL, payload, ThermalCommand.PCR_PROGRAM_PLATEAUS, Command.SETVAR);
        }

        public PCRPlateauConfig ReadPlateauCycleNumber(int segmentNumber)
        {
            // This cast truncates instead of throwing, unlike Convert.ToByte in the writers, so
            // segment 256 would be sent as 0.
            Byte[] payload ={ (byte)segmentNumber };
            CANData resultCanData = CommandHandshake(ActuatorID.THERMAL, payload, ThermalCommand.PCR_PROGRAM_PLATEAUS, Command.GETVAR);
            Byte[] response = resultCanData.DataBytes;

            // Reply bytes are reversed relative to the write: index 2 is the segment, 1 the
            // plateau count, 0 the cycle count.
            PCRPlateauConfig result = new PCRPlateauConfig
            {
                SegmentNumber = response[0x02],
                PlateauNumber = response[0x01],
                TotalCycle = response[0x00]
            };

            return result;
        }

        public void WriteProfileTemperaturePlateauDuration(int segmentNumber, int plateauNumber, double temperature, int duration)
        {
            // Temperature is sent in hundredths of a degree as two bytes, high first. On a
            // little-endian host, reversing the four-byte int makes it big-endian, so indices 2
            // and 3 hold the high and low byte of the low 16 bits. For example, 95.5 becomes 9550
            // = 0x254E, sent as 0x25, 0x4E. Values above 655.35 or below zero lose their upper
            // bits.
            int temp = Convert.ToInt32(temperature * 100);
            Byte[] temperatureInByteArray = BitConverter.GetBytes(temp);
            Array.Reverse(temperatureInByteArray);

            // Duration uses the same low-16-bit, high-first encoding, so its range is 0 to 65535.
            // Larger values wrap, so 65536 is sent as 0.
            Byte[] durationInByteArray = BitConverter.GetBytes(duration);
            Array.Reverse(durationInByteArray);

            Byte[] payload = 
                {
                    Convert.ToByte(segmentNumber),
                    Convert.ToByte(plateauNumber),
                    temperatureInByteArray[0x02],
                    temperatureInByteArray[0x03],
                    durationInByteArray[0x02],
                    durationInByteArray[0x03]
                };
            // Sent to PCR_TEMPERATURE_PLATEAU_DURATION; ReadProfileTemperaturePlateauDuration
            // reads it back with the same segment and plateau index.
            CommandHandshake(ActuatorID.THERMAL, payload, ThermalCommand.PCR_TEMPERATURE_PLATEAU_DURATION, Command.SETVAR);
        }

        public PCRProfile ReadProfileTemperaturePlateauDuration(int segmentNumber, int plateauNumber)
        {
            Byte[] payload ={
                Convert.ToByte(segmentNumber) ,
                Convert.ToByte(plateauNumber) 
            };
            CANData resultCanData = CommandHandshake(ActuatorID.THERMAL, payload, ThermalCommand.PCR_TEMPERATURE_PLATEAU_DURATION, Command.GETVAR);
            Byte[] response = resultCanData.DataBytes;

            // The reply is reversed: bytes 5 and 4 are segment and plateau, 3 and 2 the
            // temperature's high and low byte, 1 and 0 the duration's high and low byte. For
            // example, 0x25, 0x4E decodes to 95.5 and 0x00, 0x3C to 60.
            PCRProfile result = new PCRProfile
            {
                SegmentNumber = response[0x05],
                PlateauNumber = response[0x04],                
                Temperature = ComputeActualTemperature(response[0x03], response[0x02]),
                Duration = response[0x01] * 256 + response[0x00]
            };

            return result;
        }

        /// <summary>
        /// Same as InstructionStart(false): the handshake is not told to skip the completion wait.
        /// </summary>
        public int InstructionStart()
        {
            return InstructionStart(false);
        }

        /// <summary>
        /// Sends the start command, with isSkipWaitCompletionNotification passed through to the
        /// handshake. Returns the timeout that GetOperationTimeout extracts from the reply plus
        /// FW_COMPLETION_TIMEOUT_BUFFER; a reply timeout of 60000 returns 65000.
        /// </summary>
        public int InstructionStart(bool isSkipWaitCompletionNotification)
        {
            CANData resultCanData = CommandHandshake(ActuatorID.THERMAL, null, ThermalCommand.PCR_INSTRUCTION_START, Command.SETVAR, isSkipWaitCompletionNotification);
            Byte[] timeout = GetOperationTimeout(resultCanData.DataBytes, false);
            return BitConverter.ToInt32(timeout, 0) + FW_COMPLETION_TIMEOUT_BUFFER;
        }

        /// <summary>
        /// Sends the PCR_RESET_COMPLETION_NOTIFICATION command to the thermal device and ignores
        /// the reply.
        /// </summary>
        public void IntsructionStartNoCompletion()
        {
            CommandHandshake(ActuatorID.THERMAL, null, ThermalCommand.PCR_RESET_COMPLETION_NOTIFICATION, Command.SETVAR);
        }

        /// <summary>
        /// Get PCR Currently Running Info
        /// </summary>
        /// <returns></returns>
        public PCRCurrentlyRunningInfo GetCurrentlyRunningInfo()
        {
            CANData resultCanData = CommandHandshake(ActuatorID.THERMAL, null, ThermalCommand.PCR_CURRENTLY_RUNNING_INFO, Command.GETVAR);
            Byte[] response = resultCanData.DataBytes;

            // Fields arrive in reverse order. Any zone byte other than 1 reads as Zone B, and the
            // status and ramp bytes are cast to their enums unchecked.
            PCRCurrentlyRunningInfo result = new PCRCurrentlyRunningInfo
            {
                SegmentNumber = response[0x07],
                PlateauNumber = response[0x06],
                Zone = response[0x05] == 0x01 ? ThermalZone.ZoneA : ThermalZone.ZoneB,
                CycleNumber = response[0x04],
                Temperature = ComputeActualTemperature(response[0x03], response[0x02]),                
                ThermalCyclerStatus = (ThermalCyclerStatus)response[0x01],
                RampStatus = (RampStatus)response[0x00]
            };

            return result;
        }

        /// <summary>
        /// Get Peltier Information
        /// </summary>
        /// <returns></returns>
        public PCRPeltierThermistorReading GetPeltierInfo()
        {
            // Four readings of two bytes each, with the high byte at the higher index, so the
            // first thermistor sits in bytes 7 and 6. All the Peltier and thermistor readers below
            // use the same layout.
            CANData resultCanData = CommandHandshake(ActuatorID.THERMAL, null, ThermalCommand.READ_THERMISTOR1_AND_4, Command.GETVAR);
            Byte[] response = resultCanData.DataBytes;

            PCRPeltierThermistorReading result = new PCRPeltierThermistorReading
            {
                Thermistor1 = ComputeActualTemperature(response[0x07], response[0x06]),
                Thermistor2 = ComputeActualTemperature(response[0x05], response[0x04]),
                Thermistor3 = ComputeActualTemperature(response[0x03], response[0x02]),
                Thermistor4 = ComputeActualTemperature(response[0x01], response[0x00]),                           
            };

            return result;
        }

        public PCRPeltierHotTopHeatSinkThermistorReading GetPeltierHotTopHeatSinkInfo()
        {
            // Same eight-byte layout as GetPeltierInfo: thermistors 5 and 6, then hot top, then
            // heat sink.
            CANData resultCanData = CommandHandshake(ActuatorID.THERMAL, null, ThermalCommand.READ_THERMISTOR5_AND_8, Command.GETVAR);
            Byte[] response = resultCanData.DataBytes;

            PCRPeltierHotTopHeatSinkThermistorReading result = new PCRPeltierHotTopHeatSinkThermistorReading
            {                
                Thermistor5 = ComputeActualTemperature(response[0x07], response[0x06]),
                Thermistor6 = ComputeActualTemperature(response[0x05], response[0x04]),
                HotTopThermistor = ComputeActualTemperature(response[0x03], response[0x02]),
                HeatSinkThermistor = ComputeActualTemperature(response[0x01], response[0x00]),
            };

            return result;
        }


        /// <summary>
        /// Start or Stop Hot Top
        /// </summary>
        /// <param name="hotTopState"></param>
        public void StartStopHotTop(HotTopState hotTopState)
        {
            // Convert.ToByte on the enum uses its numeric value and throws if that exceeds 255.
            Byte[] payload ={
                Convert.ToByte(hotTopState)
            };
            CommandHandshake(ActuatorID.THERMAL, payload, ThermalCommand.PCR_START_STOP_HOTTOP, Command.SETVAR);
        }

        /// <summary>
        /// Set PCR Status
        /// </summary>
        /// <param name="thermalCyclerStatus"></param>
        public void SetPCRStatus(ThermalCyclerStatus thermalCyclerStatus)
        {
            // Only the four command states can be set. Any other status, Idle included, throws
            // before anything is sent.
            switch (thermalCyclerStatus)
            {
                case ThermalCyclerStatus.Pause:
                case ThermalCyclerStatus.Resume:
                case ThermalCyclerStatus.Stop:
                case ThermalCyclerStatus.ResetConfig:
                    Byte[] payload ={
                        Convert.ToByte(thermalCyclerStatus)
                    };
                    CommandHandshake(ActuatorID.THERMAL, payload, ThermalCommand.PCR_THERMAL_CYCLER_STATUS, Command.SETVAR);
                    break;
                default: throw new ArgumentException("Unable to set thermal status due to invalid parameters.");
            }
        }

        /// <summary>
        /// Configure the PWM for the title cooler
        /// </summary>
        /// <param name="peltier"> 1 = PeltierA, 2 = PeltierB</param>
        /// <param name="peltierState">PeltierShutdown = 0, PeltierInitial = 1, PeltierEnable = 2,Debug3 = 3</param>
        /// <param name="pwmPercentage"> (% x 100)</param>
        public void PeltierPWMConfig(Byte peltier, PeltierState peltierState, Double pwmPercentage)
        {
            // The percentage is sent in hundredths as two bytes, high first. For example, 37.5
            // becomes 3750 = 0x0EA6, sent as 0x0E, 0xA6. Values above 655.35 wrap in the 16-bit
            // field.
            int temp = Convert.ToInt32(pwmPercentage * 100);
            Byte[] temperatureInByteArray = BitConverter.GetBytes(temp);
            Array.Reverse(temperatureInByteArray);

            Byte[] payload ={
                peltier,
                (byte)peltierState,
                temperatureInByteArray[0x02],
                temperatureInByteArray[0x03] 
            };
            CommandHandshake(ActuatorID.THERMAL, payload, ThermalCommand.PCR_PELTIER_PWM, Command.SETVAR);
        }

        /// <summary>
        /// Configure the Hot Top PWM
        /// </summary>
        /// <param name="pwmPercentage"> (% x 100)</param>
        public void HotTopPWMConfig(Double pwmPercentage)
        {
            // Same two-byte hundredths encoding as PeltierPWMConfig, without the Peltier and state
            // bytes.
            int temp = Convert.ToInt32(pwmPercentage * 100);
            Byte[] temperatureInByteArray = BitConverter.GetBytes(temp);
            Array.Reverse(temperatureInByteArray);

            Byte[] payload ={
                temperatureInByteArray[0x02],
                temperatureInByteArray[0x03]
            };
            CommandHandshake(ActuatorID.THERMAL, payload, ThermalCommand.PCR_HOT_TOP_PWM, Command.SETVAR);
        }

        /// <summary>
        /// Configure the Fan PWM
        /// </summary>
        /// <param name="pwmPercentage"> (% x 100)</param>
        public void FanPWMConfig(Double pwmPercentage)
        {
            // Same two-byte hundredths encoding as HotTopPWMConfig, sent to the fan PWM variable.
            int temp = Convert.ToInt32(pwmPercentage * 100);
            Byte[] temperatureInByteArray = BitConverter.GetBytes(temp);
            Array.Reverse(temperatureInByteArray);

            Byte[] payload ={
            	temperatureInByteArray[0x02],
                temperatureInByteArray[0x03] 
            };
            CommandHandshake(ActuatorID.THERMAL, payload, ThermalCommand.PCR_FAN_PWM, Command.SETVAR);
        }

        /// <summary>
        /// Read Zone A Peltier Voltage
        /// </summary>
        /// <returns></returns>
        public PCRPeltierThermistorReading ReadZoneAPeltierVoltage()
        {
            // The voltage and current readers share the thermistor types and divide each raw
            // 16-bit value by 100, the same scale used for temperatures.
            CANData resultCanData = CommandHandshake(ActuatorID.THERMAL, null, ThermalCommand.PCR_PELTIER_CURRENT_VOLTAGE1_AND_4, Command.GETVAR);
            Byte[] response = resultCanData.DataBytes;

            PCRPeltierThermistorReading result = new PCRPeltierThermistorReading
            {
                Thermistor1 = ComputeActualTemperature(response[0x07], response[0x06]),
                Thermistor2 = ComputeActualTemperature(response[0x05], response[0x04]),
                Thermistor3 = ComputeActualTemperature(response[0x03], response[0x02]),
                Thermistor4 = ComputeActualTemperature(response[0x01], response[0x00]),                           
            };

            return result;
        }

        /// <summary>
        /// Read Zone B Peltier HotTop HeatSink Voltage
        /// </summary>
        /// <returns></returns>
        public PCRPeltierHotTopHeatSinkThermistorReading ReadZoneBPeltierHotTopHeatSinkVoltage()
        {
            CANData resultCanData = CommandHandshake(ActuatorID.THERMAL, null, ThermalCommand.PCR_PELTIER_CURRENT_VOLTAGE5_AND_8, Command.GETVAR);
            Byte[] response =  resultCanData.DataBytes;

            PCRPeltierHotTopHeatSinkThermistorReading result = new PCRPeltierHotTopHeatSinkThermistorReading
            {                
                Thermistor5 = ComputeActualTemperature(response[0x07], response[0x06]),
                Thermistor6 = ComputeActualTemperature(response[0x05], response[0x04]),
                HotTopThermistor = ComputeActualTemperature(response[0x03], response[0x02]),
                HeatSinkThermistor = ComputeActualTemperature(response[0x01], response[0x00]),
            };

            return result;
        }

        /// <summary>
        /// Read Zone A Peltier Current
        /// </summary>
        /// <returns></returns>
        public PCRPeltierThermistorReading ReadZoneAPeltierCurrent()
        {
            CANData resultCanData = CommandHandshake(ActuatorID.THERMAL, null, ThermalCommand.PCR_PELTIER_CURRENT1_AND_4, Command.GETVAR);
            Byte[] response = resultCanData.DataBytes;

            PCRPeltierThermistorReading result = new PCRPeltierThermistorReading
            {
                Thermistor1 = ComputeActualTemperature(response[0x07], response[0x06]),
                Thermistor2 = ComputeActualTemperature(response[0x05], response[0x04]),
                Thermistor3 = ComputeActualTemperature(response[0x03], response[0x02]),
                Thermistor4 = ComputeActualTemperature(response[0x01], response[0x00]),                           
            };

            return result;
        }

        public int ReadFanPWM()
        {
            // Requests variable 0x11 from the thermal device and returns only the first reply
            // byte, 0 to 255.
            CANData resultCanData = CommandHandshake(ActuatorID.THERMAL, null, 0x11, Command.GETVAR);
            Byte[] response = resultCanData.DataBytes;

            return response[0x00];
        }

        /// <summary>
        /// Read Zone B Peltier HotTop HeatSink Current
        /// </summary>
        /// <returns></returns>
        public PCRPeltierHotTopHeatSinkThermistorReading ReadZoneBPeltierHotTopHeatSinkCurrent()
        {
            CANData resultCanData = CommandHandshake(ActuatorID.THERMAL, null, ThermalCommand.PCR_PELTIER_CURRENT5_AND_8, Command.GETVAR);
            Byte[] response = resultCanData.DataBytes;

            PCRPeltierHotTopHeatSinkThermistorReading result = new PCRPeltierHotTopHeatSinkThermistorReading
            {                
                Thermistor5 = ComputeActualTemperature(response[0x07], response[0x06]),
                Thermistor6 = ComputeActualTemperature(response[0x05], response[0x04]),
                HotTopThermistor = ComputeActualTemperature(response[0x03], response[0x02]),
                HeatSinkThermistor = ComputeActualTemperature(response[0x01], response[0x00]),
            };

            return result;
        }

        /// <summary>
        /// Moves the thermal cycler motor the specified number of steps.
        /// </summary>
        /// <param name="steppperMotorDimension">The thermal actuator dimension</param>
        /// <param name="clockDirection">The direction of travel</param>
        /// <param name="steps">The number of steps to move from the original position.</param>
        public void Move(SteppperMotorDimension steppperMotorDimension, ClockDirection clockDirection, int steps)
        {
            // The payload is the direction byte followed by the low three bytes of steps, high
            // first, so steps wrap beyond 24 bits. For example, 1000 = 0x0003E8 is sent as
            // direction, 0x00, 0x03, 0xE8.
            Byte clockDirectionByteValue = (Byte)clockDirection;

            Byte[] stepsIn4BytesArray = BitConverter.GetBytes(steps);
            Array.Reverse(stepsIn4BytesArray);

            Byte[] payload = new Byte[4];
            payload[0] = clockDirectionByteValue;
            payload[1] = stepsIn4BytesArray[0x01];
            payload[2] = stepsIn4BytesArray[0x02];
            payload[3] = stepsIn4BytesArray[0x03];
            ThermalCommonCommand(steppperMotorDimension, payload, ThermalCommand.MOVEXYZ_STEPS_TO_MOVE, Command.SETVAR);
        }

        /// <summary>
        /// Move along the axis to a specific position based on the steps specified.
        /// </summary>
        /// <param name="steppperMotorDimension">The thermal actuator dimension</param>
        /// <param name="steps">The position in steps to move to.</param>    		
        public void Goto(SteppperMotorDimension steppperMotorDimension, int steps)
        {
            // The target position goes as the full four-byte int, high byte first on a
            // little-endian host, so 1000 is sent as 0x00, 0x00, 0x03, 0xE8.
            Byte[] payload = BitConverter.GetBytes(steps);
            Array.Reverse(payload);

            ThermalCommonCommand(steppperMotorDimension, payload, ThermalCommand.MOVEXYZ_GOTO, Command.SETVAR);
        }

        /// <summary>
        /// Execute Operation Homing
        /// </summary>
        /// <param name="steppperMotorDimension"></param>
        public void OperationHoming(SteppperMotorDimension steppperMotorDimension)
        {
            // Homing is sent first. With AutoSetCompatibilityMode on, the firmware version is then
            // re-read and CompatibilityMode reset, so lid position lookups that follow use the
            // mode of the firmware just homed.
            ThermalCommonCommand(steppperMotorDimension, null, ThermalCommand.MOVEXYZ_HOMING, Command.SETVAR);

            if (AutoSetCompatibilityMode)
            {
                SetCompatibilityModeByFirmwareVersion();
            }
        }


        /// <summary>
        /// Sets CompatibilityMode from the thermal firmware version. A reply of exactly six data
        /// bytes is reversed in place over those six bytes and compared against FW_VERSION_FLOAT,
        /// then FW_VERSION_INT. Any other size selects USE_XML.
        /// </summary>
        private void SetCompatibilityModeByFirmwareVersion()
        {
            var firmwareVersion = CommandHandshake(ActuatorID.THERMAL, null, (byte)ModuleCommand.GET_MODULE_FW_VERSION, Command.GETVAR);

            if (firmwareVersion.DataSize == 6)
            {
                Array.Reverse(firmwareVersion.DataBytes, 0, firmwareVersion.DataSize);

                // CompareFirmware compares the whole DataBytes array, so its length must equal the
                // eight-byte thresholds. Otherwise an ArgumentException propagates out of
                // OperationHoming.
                if (CompareFirmware(firmwareVersion.DataBytes, FW_VERSION_FLOAT) >= 0)
                    CompatibilityMode = ThermalCyclerCompatibilityMode.USE_FW_FLOAT;
                else if (CompareFirmware(firmwareVersion.DataBytes, FW_VERSION_INT) >= 0)
                    CompatibilityMode = ThermalCyclerCompatibilityMode.USE_FW_INT;
                else
                    CompatibilityMode = ThermalCyclerCompatibilityMode.USE_XML;
            }
            else
                CompatibilityMode = ThermalCyclerCompatibilityMode.USE_XML;
        }

        /// <summary>
        /// Lexicographic comparison: returns the difference at the first differing byte, or 0 when
        /// all bytes match. For example, {1,0,6,0x44,5,0x20,0,0} against FW_VERSION_FLOAT first
        /// differs at index 5, giving 0x20 - 0x1F = 1, so it counts as at or above.
        /// </summary>
        private int CompareFirmware(byte[] first, byte[] second)
        {
            if (first.Length != second.Length) throw new ArgumentException("Arrays must be same length for comparison");

            for (int i = 0; i < first.Length; i++)
            {
                int result = first[i] - second[i];
                if (result != 0) return result;
            }
            return 0;
        }

        /// <summary>
        /// Reset the position of the thermal cycler motor
        /// </summary>
        /// <param name="steppperMotorDimension"></param>
        public void ResetPosition(SteppperMotorDimension steppperMotorDimension)
        {
            // Sends the reset-position command to the axis with no payload.
            ThermalCommonCommand(steppperMotorDimension, null, ThermalCommand.MOVEXYZ_RESET_POSITION, Command.SETVAR);
        }

        /// <summary>
        /// Reboot the thermal cycler motor
        /// </summary>
        /// <param name="steppperMotorDimension"></param>
        public void Reboot(SteppperMotorDimension steppperMotorDimension)
        {
            ThermalCommonCommand(steppperMotorDimension, null, ThermalCommand.MOVEXYZ_REBOOT, Command.SETVAR);
        }

        /// <summary>
        /// Stop the thermal cycler motor.
        /// </summary>
        /// <param name="steppperMotorDimension">The thermal actuator</param>
        /// <param name="stopType">The type of stop required.</param> 
        public void MotorStop(SteppperMotorDimension steppperMotorDimension, StopType stopType)
        {
            // Only the non-soft stop types reach the device; SoftHiz and SoftStop throw.
            if (stopType == StopType.SoftHiz || stopType == StopType.SoftStop)
                throw new ArgumentException("Unable to perform stop operation due to invalid stop type.");

            Byte[] payload ={
                (byte)stopType
            };
            ThermalCommonCommand(steppperMotorDimension, payload, ThermalCommand.MOVEXYZ_STOP_TYPE, Command.SETVAR);
        }

        /// <summary>
        /// Obtains the current status of the specified actuators
        /// </summary>
        /// <param name="steppperMotorDimension">The thermal actuator to retrieve data from.</param>
        /// <returns>The current state of the stepper motor.</returns>
        public StepperMotorState GetMotorStatus(SteppperMotorDimension steppperMotorDimension)
        {
            // The state is the first reply byte, cast to StepperMotorState without a range check.
            CANData resultCanData = ThermalCommonCommand(steppperMotorDimension, null, ThermalCommand.MOVEXYZ_MOTOR_STATUS, Command.GETVAR);
            Byte[] response = resultCanData.DataBytes;

            return (StepperMotorState)response[0x00];
        }

        public void MotorRotationCount(SteppperMotorDimension dimension, MotorRotationCountOption option)
        {
            // The option is sent as a single byte; Convert.ToByte throws for enum values above
            // 255.
            Byte[] payload = new[] { Convert.ToByte(option) };
            ThermalCommonCommand(dimension, payload, ThermalCommand.THERMAL_MOVEXYZ_ROTATION_COUNT, Command.SETVAR);
        }


        /// <summary>
        /// Compute Actual Temperature
        /// </summary>
        /// <param name="firstValue"></param>
        /// <param name="secondValue"></param>
        /// <returns></returns>
        private double ComputeActualTemperature(Byte firstValue, Byte secondValue)
        {
            // Joins a high and a low byte into an unsigned 16-bit value in hundredths: 0x25 and
            // 0x4E give 9550 / 100 = 95.5. The range is 0 to 655.35, so negative values cannot be
            // represented.
            return ((firstValue * 256) + secondValue) / (double)100;
        }

        /// <summary>
        /// Validate thermal gantry position before operation start
        /// </summary>
        public void ValidateGantryPosition()
        {
            // With IgnoreSafetyLogic set, the gantry is never consulted, so the check passes even
            // without a gantry.
            if (Calibration == null)
                throw ErrorResources.GetSystemException("No calibration file is loaded.");

            if (Calibration.IgnoreSafetyLogic)
                return;

            if (Gantry == null)
                throw ErrorResources.GetSystemException("No Gantry module found in Thermal module");

            // Only X and Y are used, both for the sentinel test and for the zone lookup.
            Point position = Gantry.GetAllAxesLocation();
            ZoneType currentZone = ZoneType.ZoneUndefined;

            // Checked before the zone lookup, so an uninitialized gantry is reported as such even
            // if the sentinel value falls inside a zone.
            if (position.X == c_firmwareUninitializedPosition || position.Y == c_firmwareUninitializedPosition)
                throw ErrorResources.GetSystemException("Unable perform operation due to gantry haven't initialize.");

            if (Calibration == null)
                throw ErrorResources.GetSystemException("No calibration file is loaded.");

            // The first zone whose inclusive rectangle contains the point wins, so list order
            // settles overlaps. With start (0,0) and end (100,50), position (100,50) is inside. A
            // zone missing either corner throws when the loop reaches it, and zones after the
            // first match are never checked.
            foreach (Zone zone in Calibration.Zone)
            {
                if (zone.Start == null || zone.End == null)
                    throw ErrorResources.GetSystemException("Invalid configuration. Unable to read illegal zones");

                if (position.X >= zone.Start.X && position.X <= zone.End.X && position.Y >= zone.Start.Y && position.Y <= zone.End.Y)
                {
                    currentZone = zone.ZoneType;
                    break;
                }
            }

            // A position outside every configured zone is an error, and a position in ZoneB is
            // refused too. Any other zone type passes.
            if (currentZone == ZoneType.ZoneUndefined)
            {
                throw ErrorResources.GetSystemException("Unable to move Gantry because it is in illegal zone");
            }

            if (currentZone == ZoneType.ZoneB)
                throw ErrorResources.GetSystemException("Unable move to that location due to gantry is blocking");
        }

        /// <summary>
        /// Routes an axis command to PCR_X or PCR_Z; the thermal device is never addressed through
        /// here.
        /// </summary>
        private CANData ThermalCommonCommand(SteppperMotorDimension steppperMotorDimension, Byte[] payload, Byte moduleCommand, Command setGet)
        {
            Byte deviceID = 0;
            switch (steppperMotorDimension)
            {
                case SteppperMotorDimension.X: deviceID = ActuatorID.PCR_X; break;
                case SteppperMotorDimension.Z: deviceID = ActuatorID.PCR_Z; break;
                default: throw new ArgumentException("Invalid Stepper Motor Dimension");
            }

            return CommandHandshake(deviceID, payload, moduleCommand, setGet);
        }

        #region Thermal Operations
        /// <summary>
        /// Start the ordinary thermal cycler temperature.
        /// </summary>
        /// <param name="temperature"></param>
        public void SetTemperature(ThermalZone zone, float temperature, int duration)
        {
            // Programs one segment with one plateau, run once at the given temperature and
            // duration, then starts it. The timeout returned by InstructionStart is not used.
            GetHotTopTemperature();
            SetPCRStatus(ThermalCyclerStatus.ResetConfig);
            WriteGeneralConfig(zone, 1, GetHotTopPreheat(), m_hotTopTemperature);
            WritePlateauCycleNumber(0, 1, 1);
            WriteProfileTemperaturePlateauDuration(0, 0, temperature, duration);
            InstructionStart();
            // Success is reported as soon as the program starts.
            OnOperationCompleted(m_operation, OperationResult.Success);
        }

        /// <summary>
        /// Start the ordinary thermal cycler temperature.
        /// Changing the temperature to the new temperature will max x seconds. 
        /// Check the X seconds elapsed, the thermal cycler will set the next
        /// temperature automatically.
        /// </summary>
        /// <param name="zone"> A or B</param>
        /// <param name="temperature">The temperature to be set.</param>
        public void SetTemperature(ThermalZone zone, float temperature)
        {
            // Checked up front because GetHotTopTemperature dereferences the thermal section when
            // no hot-top value is cached.
            if (Calibration == null || Calibration.ThermalCyclerConfig == null)
                throw ErrorResources.GetSystemException("Invalid calibration file.");

            GetHotTopTemperature();
            SetPCRStatus(ThermalCyclerStatus.ResetConfig);
            // Programs two segments. Segment 0 holds the temperature for a duration of 1, and
            // segment 1 holds it for 0xFFFF, the largest value the two-byte duration field
            // carries.
            WriteGeneralConfig(zone, 2, GetHotTopPreheat(), m_hotTopTemperature);
            WritePlateauCycleNumber(0, 1, 1);
            WriteProfileTemperaturePlateauDuration(0, 0, temperature, 1);
            WritePlateauCycleNumber(1, 1, 1);
            WriteProfileTemperaturePlateauDuration(1, 0, temperature, 0xFFFF);
            InstructionStart();
            OnOperationCompleted(m_operation, OperationResult.Success);
        }

        public void SetLidTemperature(float temperature, HotTopState startStopHotTop)
        {
            SetLidTemperature(temperature, startStopHotTop, c_firmwareThermistorTemperatureThreshold);
        }

        /// <summary>
        /// Start the thermal lid on or off.
        /// </summary>
        /// <param name="temperature">The temperature to be set. The temperature will remain unchange during stop operation.</param>
        /// <param name="startStopHotTop">start or stop the thermal lid.</param>
        public void SetLidTemperature(float temperature, HotTopState startStopHotTop, float thermalblockTemperatureThreshold)
        {
            // Convert.ToInt32 rounds to nearest with ties to even, so 104.5 becomes 104.
            // WriteGeneralConfig then requires the result to be 0 to 255.
            int virtualPositiveHoldTemperature = Convert.ToInt32(temperature);

            // The threshold tuning is written on every call, for both start and stop.
            SetTuning(ActuatorID.THERMAL, TuningID.PCR_StayInSuitableConditionTemperature, thermalblockTemperatureThreshold);

            // Only Start rewrites the config: it resets the program and writes a one-segment Zone
            // A config with preheat enabled, which clears any profile already written. Stop leaves
            // the cached temperature unchanged.
            if (startStopHotTop == HotTopState.Start)
            {
                SetPCRStatus(ThermalCyclerStatus.ResetConfig);
                WriteGeneralConfig(ThermalZone.ZoneA, 1, HotTopPreheat.Enable, virtualPositiveHoldTemperature);
                m_hotTopTemperature = virtualPositiveHoldTemperature;
            }

            // The state is cached after the command, so if the command throws, GetHotTopPreheat
            // keeps seeing the previous state.
            StartStopHotTop(startStopHotTop);
            m_startStopHotTop = startStopHotTop;
            OnOperationCompleted(m_operation, OperationResult.Success);
        }

        /// <summary>
        /// Open thermal lid
        /// </summary>
        public void OpenLid()
        {
            // The gantry position is validated only while an axis is still in its Initial state;
            // otherwise the lid is homed directly.
            StepperMotorState statusStateZ = GetMotorStatus(SteppperMotorDimension.Z);
            StepperMotorState statusStateX = GetMotorStatus(SteppperMotorDimension.X);

            if (statusStateZ == StepperMotorState.Initial || statusStateX == StepperMotorState.Initial)
                ValidateGantryPosition();

            // Z homes first, then a fixed two-second pause, then X.
            OperationHoming(SteppperMotorDimension.Z);
            Thread.Sleep(2000);
            OperationHoming(SteppperMotorDimension.X);

            OnOperationCompleted(m_operation, OperationResult.Success);
        }

        /// <summary>
        /// Close the thermal lid.
        /// </summary>
        public void CloseLid()
        {
            // Unlike OpenLid, the position is validated on every close.
            ValidateGantryPosition();

            StepperMotorState motorStatus = GetMotorStatus(SteppperMotorDimension.Z);
            StepperMotorState statusStateX = GetMotorStatus(SteppperMotorDimension.X);

            // Axes still in Initial state are homed first. With AutoSetCompatibilityMode on, this
            // also refreshes CompatibilityMode before the goto positions are computed.
            if (motorStatus == StepperMotorState.Initial)
            {
                OperationHoming(SteppperMotorDimension.Z);
            }
               

            if (statusStateX == StepperMotorState.Initial)
                OperationHoming(SteppperMotorDimension.X);


            // A non-zero PCRXZ_AlwaysHomeBeforeGoto tuning on Z homes Z again, even if it was just
            // homed above.
            if (BitConverter.ToInt32(ReadTuning(ActuatorID.PCR_Z, TuningID.PCRXZ_AlwaysHomeBeforeGoto), 0) != 0)
                OperationHoming(SteppperMotorDimension.Z);

            if (Calibration == null || Calibration.ThermalCyclerConfig == null)
                throw ErrorResources.GetSystemException("Invalid calibration file.");

            // X moves to its close position before Z.
            Goto(SteppperMotorDimension.X, GetCompatibleCloseThermalLidPosition(SteppperMotorDimension.X));
            Goto(SteppperMotorDimension.Z, GetCompatibleCloseThermalLidPosition(SteppperMotorDimension.Z));

            OnOperationCompleted(m_operation, OperationResult.Success);
        }

        public int GetCompatibleCloseThermalLidPosition(SteppperMotorDimension dimension)
        {
            byte actuatorId;
            switch (dimension)
            {
                case SteppperMotorDimension.X: actuatorId = ActuatorID.PCR_X; break;
                case SteppperMotorDimension.Z: actuatorId = ActuatorID.PCR_Z; break;
                default: throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
            }

            // Float mode multiplies the close-position tuning by the float steps per millimetre
            // and rounds: 12.5 × 80 = 1000 steps. Int mode multiplies two integer tunings, for
            // example 12 × 80 = 960. XML mode returns the calibration value directly, which Goto
            // then uses as a step position.
            switch (CompatibilityMode)
            {
                case ThermalCyclerCompatibilityMode.USE_FW_FLOAT:
                    float mm = BitConverter.ToSingle(ReadTuning(actuatorId, TuningID.PCRXZ_StepsPerMillimeter), 0);
                    int mm2 = Convert.ToInt32(BitConverter.ToSingle(ReadTuning(actuatorId, TuningID.PCRXZ_CloseThelmalLid), 0) * mm);
                    return mm2;

                case ThermalCyclerCompatibilityMode.USE_FW_INT:
                    int mm_a = BitConverter.ToInt32(ReadTuning(actuatorId, TuningID.PCRXZ_StepsPerMillimeterInt), 0);
                    int mm2_a = Convert.ToInt32(BitConverter.ToInt32(ReadTuning(actuatorId, TuningID.PCRXZ_CloseThelmalLidInt), 0) * mm_a);
                    return mm2_a;

                case ThermalCyclerCompatibilityMode.USE_XML:
                    // Only XML mode needs calibration here; the firmware modes read tuning from
                    // the axis.
                    if (Calibration == null || Calibration.ThermalCyclerConfig == null)
                        throw ErrorResources.GetSystemException("Invalid calibration file.");

                    switch (dimension)
                    {
                        case SteppperMotorDimension.X: return Calibration.ThermalCyclerConfig.CloseThermalLidPositionXAxis;
                        case SteppperMotorDimension.Z: return Calibration.ThermalCyclerConfig.CloseThermalLidPositionZAxis;
                        default: throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
                    }


                default: throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
            }
        }

        /// <summary>
        /// Run PCR.
        /// </summary> 
        public void RunPCR(string pcrFile, ThermalZone zone)
        {
            // Keeps the cycle counts from the file.
            RunPCR(pcrFile, zone, false, 0);
        }
        /// <summary>
        /// Reads a profile XML, writes it into the thermal controller and starts it. Segments are
        /// validated while being written, so an invalid later segment can throw after earlier ones
        /// were already sent.
        /// </summary>
        public void RunPCR(string pcrFile, ThermalZone zone, bool useCustomCycles, int customCycles)
        {
            LogData log = new LogData
            {
                Class = LogDataType.PCR,
                Device = "",
                Operation = CurrentOperationID
            };

            ShowLogData(log, string.Format("Setup thermal profile : {0}", pcrFile));

            ThermalCyclerProfileSetup setup = null;

            try
            {
                XDocument doc;
                // DTDs are rejected and no resolver is set, so external resources are not fetched
                // while loading.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(pcrFile, settings))
                {
                    doc = XDocument.Load(reader);
                }

                // Only the first Setup element is used, and each ProtocolSegment descendant
                // becomes a Segment. Each ProtocolPlateau inside it takes LeftTemperature and
                // Duration from its first Plateau descendant, and the segment's cycle count comes
                // from its first Segment descendant. A missing element or attribute, or a number
                // that fails to parse in the current culture, throws.
                setup = (from thermal in doc.Descendants("Setup")
                         select new ThermalCyclerProfileSetup
                         {
                             ProtocolSegment = (from segment in thermal.Descendants("ProtocolSegment")
                                                select new Segment
                                                {
                                                    ProtocolPlateau = (from plateaus in segment.Descendants("ProtocolPlateau")
                                                                       select new Plateau
                                                                       {
                                                                           Temperature = Convert.ToDouble((
                                                                                         from temperature in plateaus.Descendants("Plateau")
                                                                                         select temperature.Attribute("LeftTemperature").Value).First()),
                                                                           Duration = Convert.ToInt32((
                                                                                      from temperature in plateaus.Descendants("Plateau")
                                                                                      select temperature.Attribute("Duration").Value).First())

                                                                       }).ToList(),
                                                    RequestedCycleCount = Convert.ToInt32((
                                                                          from cycle in segment.Descendants("Segment")
                                                                          select cycle.Attribute("RequestedCycleCount").Value).First())
                                                }).ToList()
                         }).FirstOrDefault();
            }
            catch (Exception)
            {
                // The caught exception is dropped; the new error names only the file.
                throw ErrorResources.GetSystemException("Unable to read xml file: {0} due to invalid xml format", Path.GetFileName(pcrFile));
            }

            // Without a Setup element, setup stays null and the else branch throws the
            // invalid-format error.
            if (setup != null)
            {
                List<Segment> segments = setup.ProtocolSegment;

                // A profile with no segments is rejected before anything is sent to the device.
                if (setup.ProtocolSegment == null || setup.ProtocolSegment.Count == 0)
                    throw ErrorResources.GetSystemException("Unable to set profile: {0} due to invalid profile value", Path.GetFileName(pcrFile));

                if (Calibration == null || Calibration.ThermalCyclerConfig == null)
                    throw ErrorResources.GetSystemException("Invalid calibration file.");

                // The hot-top default is resolved after the calibration check, so
                // GetHotTopTemperature can read the thermal section.
                GetHotTopTemperature();

                SetPCRStatus(ThermalCyclerStatus.ResetConfig);
                // The segment count goes into the general config, so more than 255 segments
                // overflows Convert.ToByte.
                WriteGeneralConfig(zone, segments.Count, GetHotTopPreheat(), m_hotTopTemperature);

                // The first pass writes each segment's plateau count and cycle count. A second
                // pass then writes every plateau's temperature and duration.
                for (int segmentIndex = 0; segmentIndex < segments.Count; segmentIndex++)
                {
                    Segment segment = segments[segmentIndex];
                    if (segment == null || segment.ProtocolPlateau == null || segment.ProtocolPlateau.Count == 0)
                        throw ErrorResources.GetSystemException("Unable to set profile: {0} due to invalid profile value", Path.GetFileName(pcrFile));

                    int newRequestedCycleCount = segment.RequestedCycleCount;
                    // Custom cycles replace only counts above one, so single-pass segments stay
                    // single. With file counts 1, 40, 1 and customCycles 30, the device gets 1,
                    // 30, 1. Counts of zero or below pass through unchanged and are not logged.
                    if (useCustomCycles)
                    {
                        if (newRequestedCycleCount > 1)
                        {
                            ShowLogData(log, string.Format("Segment {0} using custom number of cycles {1} instead of {2}", segmentIndex.ToString(),
                                                           customCycles.ToString(), newRequestedCycleCount.ToString()));
                            newRequestedCycleCount = customCycles;
                        }
                        else if (newRequestedCycleCount == 1)
                        {
                            ShowLogData(log, string.Format("Segment {0} not using custom number of cycles because original number of cycles is 1",
                                                           segmentIndex));
                        }
                    }

                    // The plateau count is the number of parsed ProtocolPlateau entries.
                    WritePlateauCycleNumber(segmentIndex, segment.ProtocolPlateau.Count, newRequestedCycleCount);
                }

                for (int segmentIndex = 0; segmentIndex < segments.Count; segmentIndex++)
                {
                    Segment segment = segments[segmentIndex];

                    if (segment == null || segment.ProtocolPlateau == null || segment.ProtocolPlateau.Count == 0)
                        throw ErrorResources.GetSystemException("Unable to set profile: {0} due to invalid profile value", Path.GetFileName(pcrFile));

                    for (int plateauIndex = 0; plateauIndex < segment.ProtocolPlateau.Count; plateauIndex++)
                    {
                        WriteProfileTemperaturePlateauDuration(segmentIndex, plateauIndex,
                             segment.ProtocolPlateau[plateauIndex].Temperature, segment.ProtocolPlateau[plateauIndex].Duration);
                    }
                }

                ShowLogData(log, string.Format("Thermal profile :{0} started...", pcrFile));
                // Called without skipping the completion wait; the returned timeout is not used.
                InstructionStart();
            }
            else
                throw ErrorResources.GetSystemException("Invalid xml format", Path.GetFileName(pcrFile));
            // Success is reported once the profile is started, not when it finishes.
            OnOperationCompleted(m_operation, OperationResult.Success);
        }

        /// <summary>
        /// Stop the thermal cycler temperature.
        /// </summary>
        public void StopTemperature()
        {
            // Sends Stop regardless of the current status. Unlike Abort, it neither checks for
            // Idle nor stops the hot top.
            SetPCRStatus(ThermalCyclerStatus.Stop);
            OnOperationCompleted(m_operation, OperationResult.Success);
        }

        #endregion Operations

        /// <summary>
        /// Clear all notification queues
        /// </summary>
        public void ClearNotificationQueue()
        {
            // For each device in m_moduleDevices, resets its completion wait handle and empties
            // its notification queue, discarding anything left over from earlier commands.
            foreach (byte deviceId in m_moduleDevices)
            {
                m_handshakeUtility.WaitCompleteAutoResetEvent(deviceId).Reset();
                m_handshakeUtility.NotificationQueue(deviceId).Clear();
            }
        }

        #region Execute
        /// <summary>
        /// Dispatch compares exact types, so a subclass of one of these operations falls through to
        /// the final throw.
        /// </summary>
        protected override void Execute()
        {
            if (m_operationType == typeof(SetThermalTemp))
            {
                var operation = m_operation as SetThermalTemp;
                SetTemperature(operation.Zone, operation.Temperature);
            }
            else if (m_operationType == typeof(SetThermalLidTemp))
            {
                var operation = m_operation as SetThermalLidTemp;
                SetLidTemperature(operation.Temperature, operation.HotTopState, operation.ThermalBlockThreshold);
            }
            else if (m_operationType == typeof(OpenThermalLid))
            {
                OpenLid();
            }
            else if (m_operationType == typeof(CloseThermalLid))
            {
                CloseLid();
            }
            else if (m_operationType == typeof(Operations.ThermalCycler.PCR))
            {
                var operation = m_operation as Operations.ThermalCycler.PCR;
                // Only the file-name part of the operation's path is joined to
                // DefaultThermalProfileFolder. Path.Combine throws ArgumentNullException if that
                // folder is null.
                RunPCR(Path.Combine(DefaultThermalProfileFolder, Path.GetFileName(operation.PCRFile)), operation.Zone, 
                       operation.UseCustomCycles, operation.CustomCycles);
            }
            else if (m_operationType == typeof(StopThermalTemp))
            {
                StopTemperature();
            }
            else if (m_operationType == typeof(SetThermalTempWithDuration))
            {
                var operation = m_operation as SetThermalTempWithDuration;
                SetTemperature(operation.Zone, operation.Temperature, operation.Duration);
            }
            else
                throw ErrorResources.GetSystemException("Cannot execute the undefined operation!");
        }
        #endregion

        #region IClonable
        public override object Clone()
        {
            // Returns a fresh module with no communication, calibration, gantry or cached hot-top
            // state.
            return new ThermalCyclerModule(null);
        }
        #endregion IClonable

        /// <summary>
        /// Preheat is enabled only when the last SetLidTemperature call started the hot top.
        /// </summary>
        private HotTopPreheat GetHotTopPreheat()
        {
            HotTopPreheat preheat = HotTopPreheat.Disable;
            if (m_startStopHotTop == HotTopState.Start)
            {
                preheat = HotTopPreheat.Enable;
            }
            return preheat;
        }

        /// <summary>
        /// Fills the cache from the calibration's Zone A hot-top value, rounded by Convert.ToInt32,
        /// only while it is 0; Zone A is used whatever zone the profile targets. Calibration and
        /// its thermal section must be present at that point.
        /// </summary>
        private void GetHotTopTemperature()
        {
            if (m_hotTopTemperature == 0)
                m_hotTopTemperature = Convert.ToInt32(Calibration.ThermalCyclerConfig.ZoneAHotTopTemperature);
        }

        /// <summary>
        /// Sends the reset command to PCR_X only.
        /// </summary>
        public void ResetIC()
        {
            StepperMotorResetICCommand(ActuatorID.PCR_X);
        }
    }
}
