/*
 * Drives a heater, shaker and magnet unit over CAN, turning high-level operations into command
 * frames for its four virtual devices. Execute reads the pending operation's type and calls one
 * operation method, and each of those finishes by reporting success through OnOperationCompleted.
 * The operation methods build on low-level helpers. ShakerCommand, MagnetCommand and HeaterCommand
 * pick a target device ID and pass the payload to CommandHandshake. Payload values are written
 * most significant byte first. The Calibration values loaded from EEPROM set the home positions
 * and resolutions that Home, MoveUpHeater, MoveUpMagnet and OffShake use for motor targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Common.Compact.IO;
using System.IO;
using Agilent.Common.Compact.Logging;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Agilent.Exquisitor.Compact.BlueJay.Operations.HSM;
using Agilent.Common.Compact.IO.Codec;

namespace Agilent.Exquisitor.Compact.BlueJay.Modules
{
    /// <summary>
    /// One module object owns the shaker, the magnet X and Z stepper axes and the thermal cycler.
    /// Each part is reached through its own virtual device ID, which is passed to the base class.
    /// </summary>
    public class HeaterShakerMagnetModule : BlueJayModuleBase
    {
        #region Fields
        /// <summary>
        /// Backing field for GantryXYZ. It stays null unless the four-argument constructor or the
        /// property setter supplies a gantry.
        /// </summary>
        private GantryXYZModule m_gantry;
        #endregion

        #region Constructors
        /// <summary>
        /// Chains to the three-argument constructor with null calibration and configuration. Home,
        /// the move methods and HeaterRunPCR need those, so they must be set before any of these
        /// run.
        /// </summary>
        public HeaterShakerMagnetModule(ICANCommunication communication)
            : this(communication, null, null) { }

        /// <summary>
        /// Constructor that takes CAN communicator
        /// </summary>
        /// <param name="communication">The ICANCommunication interface for the module to communicate</param>
        public HeaterShakerMagnetModule(ICANCommunication communication, Calibration calibration, Configuration configuration)
            : base(communication, new byte[] { CommunicationConstants.ShakerVirtualDeviceID, CommunicationConstants.MagnetSingleActionVirtualDeviceID, CommunicationConstants.MagnetVirtualDeviceID, CommunicationConstants.HeaterVirtualDeviceID })
        {
            this.m_name = "HSM";
            this.m_imagePath = "Images.HeatShakeMagnetModule_20x20.png";
            Calibration = calibration;
            Configuration = configuration;
        }

        /// <summary>
        /// Same setup as the three-argument constructor, and also links the gantry module that the
        /// GantryXYZ property returns.
        /// </summary>
        public HeaterShakerMagnetModule(ICANCommunication communication, Calibration calibration, Configuration configuration, GantryXYZModule gantry)
            : base(communication, new byte[] { CommunicationConstants.ShakerVirtualDeviceID, CommunicationConstants.MagnetSingleActionVirtualDeviceID, CommunicationConstants.MagnetVirtualDeviceID, CommunicationConstants.HeaterVirtualDeviceID })
        {
            this.m_name = "HSM";
            this.m_imagePath = "Images.HeatShakeMagnetModule_20x20.png";
            Calibration = calibration;
            Configuration = configuration;
            GantryXYZ = gantry;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Deck layout that GetSelectedDeck searches by location ID. Clone passes it to the new
        /// instance.
        /// </summary>
        public Configuration Configuration { get; set; }

        /// <summary>
        /// Gives access to the linked gantry and keeps its current operation in step with this
        /// module's operation.
        /// </summary>
        public GantryXYZModule GantryXYZ
        {
            get
            {
                // With no gantry linked, any read throws. Callers cannot test this property for
                // null.
                if (m_gantry == null)
                {
                    throw ErrorResources.GetSystemException("No Gantry module found in pipette module.");
                }
                // Each read copies this module's current operation onto the gantry before
                // returning it, so gantry work is logged and completed under the same operation.
                m_gantry.CurrentOperation = m_operation;
                return m_gantry;
            }
            set
            {
                m_gantry = value;
            }
        }
        #endregion

        #region Abort
        /// <summary>
        /// Stops the hardware in three independent groups: shaker, then heater, then both magnet
        /// axes. Each group has its own try/catch, so a failure in one is logged and makes the
        /// result false while the later groups still run.
        /// </summary>
        public override bool Abort()
        {
            // The base abort result is the starting value. Any group that throws below changes it
            // to false.
            bool isAbortSucceed = base.Abort();
            IsUserStopDiagnosticOperation = false;
            try
            {
                // Retries are turned off so a stop command that gets no reply fails at once
                // instead of holding up the abort. The finally block sets the count back to 3
                // whether or not the stop succeeded.
                MaxRetry = 0;
                //Stop Shaker
                ShakerStop();
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex);
                isAbortSucceed = false;
            }
            finally
            {
                MaxRetry = 3;
            }
            try
            {
                MaxRetry = 0;
                // The heater is asked for its state first, and Stop is sent only when the cycler
                // is not Idle. If that status query fails, the same catch runs and no stop is
                // sent.
                PCRCurrentlyRunningInfo pcrCurrentlyRunningInfo = HeaterGetCurrentlyRunningInfo();
                if (pcrCurrentlyRunningInfo.ThermalCyclerStatus != ThermalCyclerStatus.Idle)
                {
                    HeaterSetHeaterStatus(ThermalCyclerStatus.Stop);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex);
                isAbortSucceed = false;
            }
            finally
            {
                MaxRetry = 3;
            }
            //Stop Magnet, Lifter X and Z
            try
            {
                MaxRetry = 0;
                // Hard stops go to X before Z. If the X stop throws, the Z stop in the same try
                // block is skipped.
                MagnetMotorStop(SteppperMotorDimension.X, StopType.HardStop);
                MagnetMotorStop(SteppperMotorDimension.Z, StopType.HardStop);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex);
                isAbortSucceed = false;
            }
            finally
            {
                MaxRetry = 3;
            }
            // The communication layer is reset only after all three groups have been tried, so a
            // reset cannot cut off a stop command.
            ResetCommunication();

            return isAbortSucceed;
        }
        #endregion
        #region FirmwareErrorHandler
        /// <summary>
        /// Called with the ID of the device that reported a firmware error, and writes diagnostic
        /// data for it to the debug output. The heater gets its program dump, the shaker gets its
        /// execution log, and the magnet axes get motor state and version details. Any exception is
        /// logged with a timestamp and is not rethrown.
        /// </summary>
        public override void FirmwareErrorHandler(byte deviceID)
        {
            try
            {
                if (deviceID == CommunicationConstants.HeaterVirtualDeviceID)//Thermal
                {
                    FirmwareThermalErrorHandler(deviceID);
                }
                else if (deviceID == CommunicationConstants.ShakerVirtualDeviceID)//Shaker
                {
                    List<CANData> canLogs = RetrieveCANLog(deviceID, CommunicationConstants.ShakerExecutionLogLength);

                    // The shaker log is printed from the last entry back to the first, so the
                    // debug lines come out in the reverse of the order RetrieveCANLog returned
                    // them.
                    for (int indexCanLog = canLogs.Count - 1; indexCanLog >= 0; indexCanLog--)
                    {
                        CANData canLog = canLogs[indexCanLog];
                        ShowDebugMessage2(string.Format("DataLog: >>{0}", CANCodec.FormatCANLog(canLog)));
                    }
              
                }
                else
                {
                    // Every other ID is treated as a magnet axis. GetDimension throws for an ID
                    // that is neither magnet device, and the outer catch then logs that failure.
                    SteppperMotorDimension dimension = GetDimension(deviceID);
                    StepperMotorState state = MagnetGetMotorStatus(dimension);
                    string firmwareVersion = string.Empty;
                    GetFirmwareVersion(deviceID, out firmwareVersion);
                    byte[] hardwareVersion = GetHardwareVersion(deviceID);
                    // The array holds one tick reading, so the StringBuilder loop gives a single
                    // number with a trailing space, which Trim removes.
                    uint[] firmwareTicks = new uint[] { GetFirmwareTicksActionStatus(deviceID) };
                    StringBuilder ticks = new StringBuilder();
                    foreach (uint tick in firmwareTicks)
                    {
                        ticks.AppendFormat("{0} ", tick);
                    }
                    ShowDebugMessage2(String.Format("HSM:{0}, MotorStatus:{1}, FirmwareVersion:{2}, HardwareVersion:{3}, FirmwareTicks:{4}", dimension, state, firmwareVersion, BitConverter.ToString(hardwareVersion, 0), ticks.ToString().Trim()));
                }

            }
            catch (Exception ex)
            {
                // The text log gets only the exception message, while the debug output below gets
                // the full exception with its stack trace.
                Logger.Instance.LogData(new LogData()
                {
                    Class = LogDataType.Exception,
                    Description = String.Format("{0}, Failed at firmware error handler : {1}", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"), ex.Message),
                    Operation = CurrentOperationID,
                    Process = CurrentProcessName
                });
                ShowDebugMessage2(String.Format("{0}, Failed at firmware error handler : {1}", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"), ex.ToString()));
            }
        }
        #endregion
        #region FirmwareThermwalErrorHandler
        /// <summary>
        /// Dumps what the heater holds for diagnosis: its execution log in retrieved order, then
        /// the segment count and versions, then every stored plateau's temperature and duration.
        /// </summary>
        private void FirmwareThermalErrorHandler(byte deviceID)
        {
            List<CANData> canLogs = RetrieveCANLog(deviceID, CommunicationConstants.HeaterExecutionLogLength);

            foreach (CANData canLog in canLogs)
            {
                ShowDebugMessage2(string.Format("DataLog: >>{0}", CANCodec.FormatCANLog(canLog)));
            }
            // The general config value is the segment count that OnHeat and HeaterRunPCR write. It
            // bounds the segment loop below, so a count of 0 prints no profile lines.
            int general = HeaterReadGeneralConfig();
            string firmwareVersion = string.Empty;
            GetFirmwareVersion(deviceID, out firmwareVersion);
            byte[] hardwareVersion = GetHardwareVersion(deviceID);
            ShowDebugMessage2(String.Format("Heater :{0}, HeaterGeneralConfig:{1}, FirmwareVersion:{2}, HardwareVersion:{3}", deviceID, general, firmwareVersion, BitConverter.ToString(hardwareVersion, 0)));
          
            for (int indexSegment = 0; indexSegment < general; indexSegment++)
            {
                PCRPlateauConfig plateauConfig = HeaterReadPlateauCycleNumber(indexSegment);

                // The plateau count comes from each segment's own config read. For each segment
                // the plateau queries rely on that count, so they run after it.
                for (int indexPlateau = 0; indexPlateau < plateauConfig.PlateauNumber; indexPlateau++)
                {
                    PCRProfile profile = HeaterReadProfileTemperaturePlateauDuration(indexSegment, indexPlateau);
                    ShowDebugMessage2(String.Format("SegmentIndex:{0}, PlateauIndex:{1},Duration:{2},Temperature:{3}", indexSegment, indexPlateau, profile.Duration, profile.Temperature));
                }
            }
        }
        #endregion

        #region Initialize
        public override void Initialize()
        {
        }
        #endregion

        #region GetDimensionResolution
        /// <summary>
        /// Returns the steps-per-unit value from HSM calibration for X or Z. Any other dimension
        /// throws, so callers must pass HSM_X or HSM_Z.
        /// </summary>
        public override double GetDimensionResolution(ModuleDimension dimension)
        {
            switch (dimension)
            {
                case ModuleDimension.HSM_X:
                    return Calibration.HSMCalibration.X_Resolution;
                case ModuleDimension.HSM_Z:
                    return Calibration.HSMCalibration.Z_Resolution;
                default:
                    throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
            }
        }
        #endregion

        #region Diagnostic Mode
        /// <summary>
        /// Maps a magnet device ID to its axis: single-action to X, magnet to Z. This is the
        /// reverse of the mapping in MagnetCommand.
        /// </summary>
        private SteppperMotorDimension GetDimension(byte deviceID)
        {
            switch (deviceID)
            {
                case CommunicationConstants.MagnetSingleActionVirtualDeviceID:
                    return SteppperMotorDimension.X;

                case CommunicationConstants.MagnetVirtualDeviceID:
                    return SteppperMotorDimension.Z;
            }
            // Reached for the shaker, heater or any unknown ID.
            throw ErrorResources.GetSystemException("Only X or Z directions supported");
        }
        #endregion
        #region Home
        /// <summary>
        /// Homes the unit in a fixed order: Z axis, then X axis, then shaker commutation, shaker
        /// homing and a move to the calibrated shaker home position. It throws before any motion if
        /// HSM calibration is missing, and reports success only after the final shaker move.
        /// </summary>
        public void Home()
        {
            LogData logData = new LogData
            {
                Area = LogArea.Hardware,
                Class = LogDataType.Production,
                Device = "",
                Operation = "Homing HSM Module",
            };

            if (Calibration == null || Calibration.HSMCalibration == null)
            {
                throw ErrorResources.GetSystemException("Invalid calibration file.");
            }
            ShowLogData(logData, "Homing BufferPlate Z");
            // Without EEPROM calibration, Z first moves to absolute step 1000 before homing. X
            // does the same at step 500 below. With EEPROM enabled the axes home from wherever
            // they are.
            if (!Calibration.HSMCalibration.IsEnabledEEPROM)
            {
                MagnetGoto(SteppperMotorDimension.Z, 1000);
            }
            // Z is homed before X is moved.
            MagnetOperationHoming(SteppperMotorDimension.Z);

            ShowLogData(logData, "Homing BufferPlate X");
            if (!Calibration.HSMCalibration.IsEnabledEEPROM)
            {
                MagnetGoto(SteppperMotorDimension.X, 500);
            }
            MagnetOperationHoming(SteppperMotorDimension.X);

            ShowLogData(logData, "Commutation Shaker");

            // Commutation is sent before shaker homing. OffShake uses the same commutation, homing
            // and move order.
            ShakerCommutation();

            ShowLogData(logData, string.Format("Homing Shaker to position : {0}", Calibration.HSMCalibration.HomeShaker));

            ShakerHoming();

            // Add goto in Home function
            ShakerGoto(Calibration.HSMCalibration.HomeShaker);

            ShowLogData(logData, "Homing completed");
            base.OnOperationCompleted(m_operation, OperationResult.Success);
        }
        #endregion 

        #region Update Calibration and Write to Eeprom
        /// <summary>
        /// When HSM calibration exists and is marked EEPROM-enabled, reads tuning values from the
        /// devices and copies six of them into HSMCalibration. Otherwise nothing changes. The
        /// success flag is set to true at the start and nothing here sets it to false, so a read
        /// failure shows up as an exception, not a false result.
        /// </summary>
        public override bool UpdateCalibrationSettingsFromEeprom(bool isAutoUpdate)
        {
            m_isUpdateCalibrationFromEepromSuccess = true;
            if (Calibration != null && Calibration.HSMCalibration != null && Calibration.HSMCalibration.IsEnabledEEPROM)
            {
                LogData logData = new LogData
                {
                    Area = LogArea.Hardware,
                    Class = LogDataType.Production,
                    Operation = CurrentOperationID,
                };
                ShowLogData(logData, "Updating calibration settings from EEPROM for Heater Shaker Magnet");
                // Each ReadTuning call takes a device ID and a parameter index. The returned bytes
                // are decoded with BitConverter, which uses the host byte order. This differs from
                // the byte-reversed payloads this class sends.
                int IBufferXOffsetFromOpticalSensor = BitConverter.ToInt32(ReadTuning(CommunicationConstants.MagnetSingleActionVirtualDeviceID, 239), 0);
                int IBufferZOffsetFromOpticalSensor = BitConverter.ToInt32(ReadTuning(CommunicationConstants.ShakerVirtualDeviceID, 238), 0);
                int ZPositionTolerance = BitConverter.ToInt32(ReadTuning(CommunicationConstants.MagnetVirtualDeviceID, 239), 0);
                uint SingleDetentResolution = BitConverter.ToUInt32(ReadTuning(CommunicationConstants.MagnetSingleActionVirtualDeviceID, 240), 0);//Only for Buffer X
                int MagnetResolutionPerStep = BitConverter.ToInt32(ReadTuning(CommunicationConstants.MagnetVirtualDeviceID, 240), 0);
                uint IBufferXMinimumLimitDistance = BitConverter.ToUInt32(ReadTuning(CommunicationConstants.MagnetSingleActionVirtualDeviceID, 241), 0);
                uint IBufferXMaximumZeroConstrainDistance = BitConverter.ToUInt32(ReadTuning(CommunicationConstants.MagnetSingleActionVirtualDeviceID, 242), 0);
                uint IBufferZMaximumLimitDistance = BitConverter.ToUInt32(ReadTuning(CommunicationConstants.MagnetVirtualDeviceID, 242), 0);
                int MinimumX = BitConverter.ToInt32(ReadTuning(CommunicationConstants.MagnetSingleActionVirtualDeviceID, 229), 0);
                // Only these six values are stored. They set the home offsets used by Home,
                // MoveUpHeater, MoveUpMagnet and OffShake, the X/Z resolutions returned by
                // GetDimensionResolution, and the MinX limit used for column positions.
                Calibration.HSMCalibration.HomeX = IBufferXOffsetFromOpticalSensor;
                Calibration.HSMCalibration.HomeShaker = IBufferZOffsetFromOpticalSensor;
                Calibration.HSMCalibration.HomeZ = ZPositionTolerance;
                Calibration.HSMCalibration.X_Resolution = SingleDetentResolution;
                Calibration.HSMCalibration.Z_Resolution = MagnetResolutionPerStep;
                Calibration.HSMCalibration.MinX = MinimumX;
            }
            return m_isUpdateCalibrationFromEepromSuccess;
        }

        /// <summary>
        /// Sends nothing to the device. It sets the success flag to true and returns it.
        /// </summary>
        public override bool WriteCalibrationToEeprom()
        {
            m_isWriteCalibrationToEepromSuccess = true;
            return m_isWriteCalibrationToEepromSuccess;
        }
        #endregion 

        #region Heater

        #region OnHeat
        /// <summary>
        /// Heats with no end time by loading a two-segment program. Segment 0 holds the temperature
        /// for 1 second and segment 1 holds it for 65535 seconds, the most the 16-bit duration
        /// field allows. The program is then started without waiting for completion.
        /// </summary>
        public void OnHeat(float temperature)
        {
            // ResetConfig clears the stored program before the new segment count and plateaus are
            // written. The writes that follow must come after it.
            HeaterSetHeaterStatus(ThermalCyclerStatus.ResetConfig);
            HeaterWriteGeneralConfig(2);
            // Arguments are segment index, plateau count and cycle count, so each segment has one
            // plateau run once.
            HeaterWritePlateauCycleNumber(0,1,1);
            HeaterWriteProfileTemperaturePlateauDuration(0, 0, temperature, 1);
            HeaterWritePlateauCycleNumber(1, 1, 1);
            HeaterWriteProfileTemperaturePlateauDuration(1, 0, temperature, 65535);
            // This start does not wait for a completion notice. The operation is reported as
            // successful once the start command is sent, while the heater keeps running.
            HeaterInstructionStartNoCompletion();
            Logger.Instance.Log(new LogData()
            {
                Description = String.Format("Successfully turn on heat to {0}°C", temperature)
            });
            base.OnOperationCompleted(m_operation, OperationResult.Success);
        }

        /// <summary>
        /// Heats for a set time using one segment with one plateau and one cycle. Zero-based
        /// indexes are computed from the 1-based counts, so segment 1 becomes index 0.
        /// </summary>
        public void OnHeat(float temperature, uint duration)
        {
            // Duration must fit in the 16-bit field that
            // HeaterWriteProfileTemperaturePlateauDuration sends. A value of 0 passes this check,
            // but Execute sends zero durations to the single-argument overload.
            if (duration > 65535)
            {
                throw ErrorResources.GetSystemException("Invalid thermal duration.Valid range {0} - {1} seconds", 1, 65535);
            }
            ushort segment = 1;
            ushort plateauNumber = 1;
            ushort cycle = 1;

            HeaterSetHeaterStatus(ThermalCyclerStatus.ResetConfig);
            HeaterWriteGeneralConfig(segment);
            // With segment = 1 this writes index 0, holding 1 plateau for 1 cycle. The profile
            // write then targets segment 0, plateau 0.
            HeaterWritePlateauCycleNumber(segment - 1, plateauNumber, cycle);
            HeaterWriteProfileTemperaturePlateauDuration(segment - 1, plateauNumber - 1, temperature, duration);
            HeaterInstructionStartNoCompletion();
            Logger.Instance.Log(new LogData()
            {
                Description = String.Format("Successfully turn on heat to {0}°C", temperature)
            });
            base.OnOperationCompleted(m_operation, OperationResult.Success);
        }
        #endregion

        #region OffHeat
        public void OffHeat()
        {
            HeaterSetHeaterStatus(ThermalCyclerStatus.Stop);
            Logger.Instance.Log(new LogData()
            {
                Description = String.Format("Successfully turn off heater")
            });
            base.OnOperationCompleted(m_operation, OperationResult.Success);
        }
        #endregion

        #region MoveUpHeater
        /// <summary>
        /// Moves the magnet carrier to a column of the plate on deck location 2: X goes to the
        /// computed column position, then Z goes to the calibrated HomeZ height. Column values of
        /// 12 and above are logged and rejected before any motion.
        /// </summary>
        public void MoveUpHeater(ushort column)
        {
            if (column >= 12)
            {
                Logger.Instance.Log(new LogData()
                {
                    Description = String.Format("Unable to reach column {0}", column),
                    Class = LogDataType.Exception
                });
                throw ErrorResources.GetSystemException("Unable to reach column {0}", column);
            }

            // Location 2 must hold a Deck. The result is then cast to PlateInfo to read the
            // plate's column offset.
            Deck deck = GetSelectedDeck<Deck>(2);
            var plateInfo = deck as PlateInfo;

            // X reference is HomeX plus the taught column offset. For example, HomeX 1000 and
            // TeachingColOffset 50 give 1050.
            float deckOffsetX = Convert.ToSingle(Calibration.HSMCalibration.HomeX  + Calibration.HSMCalibration.TeachingColOffset);
            // Adds the plate's column offset converted to steps. With ColOffset 2 and X_Resolution
            // 100, 1050 becomes 1250.
            float offsetX = deckOffsetX + plateInfo.Plate.ColOffset * Calibration.HSMCalibration.X_Resolution;
            float offsetZ = Convert.ToSingle(Calibration.HSMCalibration.HomeZ);

            int newX = PlateUtility.GetColumnCoordinate(offsetX, Convert.ToUInt16(column), plateInfo.Plate.ColOffset, (double)Calibration.HSMCalibration.X_Resolution, Calibration.HSMCalibration.MinX);
            // Tuning parameter 78 on the X device is compared with the target, and X is moved only
            // when they differ, so a carrier already in place does not move on X.
            int samePositionX = BitConverter.ToInt32(ReadTuning(CommunicationConstants.MagnetSingleActionVirtualDeviceID, 78), 0);

            if (samePositionX != newX)
            {
                MagnetGoto(SteppperMotorDimension.X, Convert.ToInt32(newX));
            }
            // Z always moves, and only after any X move.
            MagnetGoto(SteppperMotorDimension.Z, Convert.ToInt32(offsetZ));

            base.OnOperationCompleted(m_operation, OperationResult.Success);
        }
        #endregion

        #region MoveUpMagnet
        /// <summary>
        /// Moves the magnet to a plate column on deck location 2. Columns 1 to 12 are accepted and
        /// anything else is logged and rejected. X is computed from HomeX plus TeachingColOffset
        /// alone, without the plate-offset step term that MoveUpHeater adds before the column
        /// calculation.
        /// </summary>
        public void MoveUpMagnet(ushort column)
        {
            if (column < 1 || column > 12)
            {
                Logger.Instance.Log(new LogData()
                {
                    Description = String.Format("Unable to reach column {0}", column),
                    Class = LogDataType.Exception
                });
                throw ErrorResources.GetSystemException("Unable to reach column {0}", column);
            }

            Deck deck = GetSelectedDeck<Deck>(2);
            var plateInfo = deck as PlateInfo;

            float deckOffsetX = Convert.ToSingle(Calibration.HSMCalibration.HomeX + Calibration.HSMCalibration.TeachingColOffset);
            float offsetZ = Convert.ToSingle(Calibration.HSMCalibration.HomeZ);

            // PlateUtility turns the reference offset, column, plate column offset, resolution and
            // MinX into an absolute X step position.
            int newOffsetX = PlateUtility.GetColumnCoordinate(deckOffsetX, column, plateInfo.Plate.ColOffset, (double)Calibration.HSMCalibration.X_Resolution, Calibration.HSMCalibration.MinX);
            int samePositionX = BitConverter.ToInt32(ReadTuning(CommunicationConstants.MagnetSingleActionVirtualDeviceID, 78), 0);

            if (samePositionX != newOffsetX)
            {
                MagnetGoto(SteppperMotorDimension.X, Convert.ToInt32(newOffsetX));
            }
            MagnetGoto(SteppperMotorDimension.Z, Convert.ToInt32(offsetZ));

            base.OnOperationCompleted(m_operation, OperationResult.Success);
        }
        #endregion

        #region MoveDownHeater
        /// <summary>
        /// Lowers Z to absolute step 0 and leaves X where it is. Execute uses this for both
        /// MoveDownMagnet and MoveDownHeater.
        /// </summary>
        public void MoveDownMagnet()
        {
            MagnetGoto(SteppperMotorDimension.Z, 0);
            base.OnOperationCompleted(m_operation, OperationResult.Success);
        }
        #endregion

        #region GetSelectedDeck
        /// <summary>
        /// Returns the first deck in the configuration whose ID matches. Throws if that deck is not
        /// of type T or if no deck matches. Once an ID matches, later decks with the same ID are
        /// never checked.
        /// </summary>
        private T GetSelectedDeck<T>(int locationID) where T : Deck
        {
            foreach (Deck deck in Configuration.DeckInfo)
            {
                if (deck.ID == locationID)
                {
                    if (deck is T)
                    {
                        return (T)deck;
                    }
                    throw ErrorResources.GetSystemException("Unable to detect proper labware on at station {0}", locationID);
                }
            }
            throw ErrorResources.GetSystemException("Unable to detect proper labware on at station {0}", locationID);
        }
        #endregion

        #region RunHeater
        /// <summary>
        /// Runs a thermal profile read from an XML file. It parses the first Setup element into
        /// segments and plateaus, writes the segment count, then every segment's plateau and cycle
        /// counts, then every plateau's temperature and duration, and starts the cycler and waits
        /// for it. Any parse error becomes one "invalid xml format" exception.
        /// </summary>
        private void HeaterRunPCR(string pcrFile)
        {
            ThermalCyclerProfileSetup thermalCyclerProfileSetup = null;
           
            try
            {
                //prase xml
                XDocument doc;
                // DTD processing is prohibited, so a file that contains a DTD fails to load and
                // ends in the catch below.
                using (XmlReader reader = XmlReader.Create(pcrFile, new XmlReaderSettings { ProhibitDtd = true }))
                {
                    doc = XDocument.Load(reader);
                }
                // Each plateau takes LeftTemperature and Duration from its first Plateau
                // descendant. Each segment takes RequestedCycleCount from its first Segment
                // descendant. A missing element or attribute throws inside the query.
                thermalCyclerProfileSetup = doc.Descendants("Setup")
                   .Select(thermal => new ThermalCyclerProfileSetup
                   {
                       ProtocolSegment = thermal.Descendants("ProtocolSegment")
                           .Select(segment => new Segment
                           {
                               ProtocolPlateau = segment.Descendants("ProtocolPlateau")
                                   .Select(plateaus => new Plateau
                                   {
                                       Temperature = Convert.ToDouble(plateaus.Descendants("Plateau")
                                           .Select(temperature => temperature.Attribute("LeftTemperature").Value).First()),
                                       Duration = Convert.ToInt32(plateaus.Descendants("Plateau")
                                           .Select(temperature => temperature.Attribute("Duration").Value).First()),
                                   }).ToList(),
                               RequestedCycleCount = Convert.ToInt32(segment.Descendants("Segment")
                                   .Select(cycle => cycle.Attribute("RequestedCycleCount").Value).First()),
                           }).ToList(),
                   }).FirstOrDefault();
            }
            catch (Exception)
            {
                // Every parse failure, including a missing attribute or a bad number, is reported
                // as a format error naming only the file name.
                throw ErrorResources.GetSystemException("Unable to read xml file: {0} due to invalid xml format", Path.GetFileName(pcrFile));
            }

            // The result is null when the document has no Setup element, and the else branch then
            // throws.
            if (thermalCyclerProfileSetup != null)
            {
                List<Agilent.Exquisitor.Compact.BlueJay.Segment> protocolSegments = thermalCyclerProfileSetup.ProtocolSegment;
                //Validate file
                if (thermalCyclerProfileSetup.ProtocolSegment == null || thermalCyclerProfileSetup.ProtocolSegment.Count == 0)
                {
                    throw ErrorResources.GetSystemException("Unable to set profile: {0} due to invalid profile value", Path.GetFileName(pcrFile));
                }

                if (Calibration == null || Calibration.ThermalCyclerConfig == null)
                {
                    throw ErrorResources.GetSystemException("Invalid calibration file.");
                }
                int zoneATemperature = Convert.ToInt32(Calibration.ThermalCyclerConfig.ZoneAHotTopTemperature);
                // Convert.ToByte inside HeaterWriteGeneralConfig throws for more than 255
                // segments.
                HeaterWriteGeneralConfig(protocolSegments.Count);

                // First pass writes plateau and cycle counts for every segment. Each segment is
                // checked to have at least one plateau before its counts are written.
                for (int index = 0; index < protocolSegments.Count; index++)
                {
                    Segment segment = protocolSegments[index];

                    //Validate file
                    if (segment == null || segment.ProtocolPlateau == null || segment.ProtocolPlateau.Count == 0)
                    {
                        throw ErrorResources.GetSystemException("Unable to set profile: {0} due to invalid profile value", Path.GetFileName(pcrFile));
                    }
                    HeaterWritePlateauCycleNumber(index, segment.ProtocolPlateau.Count, segment.RequestedCycleCount);
                }

                // Second pass writes each plateau's temperature and duration, only after all
                // segment counts are stored. Durations go through Convert.ToUInt32, which throws
                // for negative values.
                for (int index = 0; index < protocolSegments.Count; index++)
                {
                    Segment segment = protocolSegments[index];

                    //Validate file
                    if (segment == null || segment.ProtocolPlateau == null || segment.ProtocolPlateau.Count == 0)
                    {
                        throw ErrorResources.GetSystemException("Unable to set profile: {0} due to invalid profile value", Path.GetFileName(pcrFile));
                    }
                    for (int indexPlateau = 0; indexPlateau < segment.ProtocolPlateau.Count; indexPlateau++)
                    {
                        HeaterWriteProfileTemperaturePlateauDuration(index, indexPlateau, segment.ProtocolPlateau[indexPlateau].Temperature, Convert.ToUInt32(segment.ProtocolPlateau[indexPlateau].Duration));
                    }
                }

                // This overload waits for the completion notice, so success is reported only after
                // the program has run.
                HeaterInstructionStart();
            }
            else
            {
                throw ErrorResources.GetSystemException("Invalid xml format", Path.GetFileName(pcrFile));
            }
            
            base.OnOperationCompleted(m_operation, OperationResult.Success);
        }
        #endregion

        #endregion

        #region Shaker

        #region Diagnostic methods
        #region ShakerCommutation
        /// <summary>
        /// Commutation sends no payload. Home and OffShake send it before shaker homing.
        /// </summary>
        public void ShakerCommutation()
        {
            ShakerCommand(null, CommunicationConstants.Commutation, Command.SETVAR);
        }
        #endregion

        #region ShakerTrapezoidalRampRun
        /// <summary>
        /// Runs the shaker continuously. The payload layout for speed and direction is built by
        /// CANUtility.GetPayloadBytes.
        /// </summary>
        public void ShakerRun(int speed, ClockDirection clockDirection)
        {
            ShakerCommand(CANUtility.GetPayloadBytes(speed, clockDirection), CommunicationConstants.RunAtSpeed, Command.SETVAR);  
        }
        #endregion

        #region ShakerTrapezoidalRampRunWithTiming
        public void ShakerRunWithTiming(int speed, ClockDirection clockDirection, uint time)
        {
            ShakerCommand(CANUtility.GetPayloadBytes(speed, clockDirection, time), CommunicationConstants.RunAndStopAfterSpecifiedTiming, Command.SETVAR);  
        }
        #endregion

        #region ShakerMove
        public void ShakerMove(int steps, ClockDirection clockDirection)
        {
            ShakerCommand(CANUtility.GetPayloadBytes(steps, clockDirection), CommunicationConstants.MoveNumberOfSteps, Command.SETVAR);  
        }
        #endregion

        #region ShakerGoto(int position)
        /// <summary>
        /// Sends an absolute shaker position as four bytes.
        /// </summary>
        public void ShakerGoto(int position)
        {
            // BitConverter gives host-order bytes and the reverse puts the most significant byte
            // first on a little-endian host. For example, position 1000 (0x3E8) is sent as 00 00
            // 03 E8.
            byte[] buffer = BitConverter.GetBytes(position);
            Array.Reverse(buffer);
            ShakerCommand(buffer, CommunicationConstants.GotoAbsolutePosition, Command.SETVAR);  
        }
        #endregion

        #region ShakerHoming
        public void ShakerHoming()
        {
            ShakerCommand(null, CommunicationConstants.Homing, Command.SETVAR);  
        }
        #endregion

        #region ShakerStop with stop type
        /// <summary>
        /// Sends the stop type as a one-byte payload.
        /// </summary>
        public void ShakerStop(StopType stopType)
        {
            byte[] payload = new byte[] { (byte)stopType };
            ShakerCommand(payload, CommunicationConstants.Stop, Command.SETVAR);  
        }
        #endregion

        #region ShakerStop
        public void ShakerStop()
        {
            // A new one-byte array is zero, so this sends the stop type whose value is 0. Abort
            // and OffShake both use this overload.
            byte[] payload = new byte[1];
            ShakerCommand(payload, CommunicationConstants.Stop, Command.SETVAR);  
        }
        #endregion

        #region ShakerMotorPower
        /// <summary>
        /// Convert.ToByte turns the power value into the single payload byte.
        /// </summary>
        public void ShakerMotorPower(MotorPower OnOff)
        {
            byte[] payload = new byte[] { System.Convert.ToByte(OnOff) };
            ShakerCommand(payload, CommunicationConstants.MotorPower, Command.SETVAR);  
        }
        #endregion

        #region ShakerMotorRotationCount
        public void ShakerMotorRotationCount(MotorRotationCountOption option)
        {
            byte[] payload = new byte[] { System.Convert.ToByte(option) };
            ShakerCommand(payload, CommunicationConstants.BLDMEncoderCounter, Command.SETVAR);  
        }
        #endregion

        #region ShakerCommand
        /// <summary>
        /// Every shaker command goes to the shaker virtual device. The reply is discarded.
        /// </summary>
        public void ShakerCommand(byte[] payload, byte moduleCommand, Command setget)
        {
            CommandHandshake(CommunicationConstants.ShakerVirtualDeviceID, payload, moduleCommand, setget);
        }
        #endregion
        #endregion
        #region ShakerGetMotorStatus
        /// <summary>
        /// Only the first reply byte is used, cast to the motor state value.
        /// </summary>
        public BLDCMotorState ShakerGetMotorStatus()
        {
            CANData result = CommandHandshake(CommunicationConstants.ShakerVirtualDeviceID, null, CommunicationConstants.GetMotorState, Command.GETVAR);
            return (BLDCMotorState)result.DataBytes[0];
        }
        #endregion

        #region Shaker Diagnostic methods

        #region MagnetRun with running speed
        /// <summary>
        /// Runs a magnet axis at a speed, with the direction in the first payload byte. Speeds
        /// above HSMMaximumSpeed are rejected.
        /// </summary>
        public void MagnetRun(SteppperMotorDimension steppperMotorDimension, int speed, ClockDirection clockDirection)
        {
            if (speed > CommunicationConstants.HSMMaximumSpeed)
            {
                throw ErrorResources.GetSystemException("Magnet RUN speed parameter valid range is from 0 to 1048575(0x000FFFFF). Got: {0}", speed);
            }

            // After the reverse, buffer[0] is the speed's most significant byte, and the next line
            // overwrites it with the direction. Only three bytes of speed remain, which holds
            // speeds up to 0xFFFFF. For example, speed 0x012345 is sent as dir 01 23 45.
            byte[] buffer = BitConverter.GetBytes(speed);
            Array.Reverse(buffer);
            buffer[0] = (byte)clockDirection;
            MagnetCommand(steppperMotorDimension, buffer, CommunicationConstants.RunAtSpeed, Command.SETVAR);  
        }
        #endregion

        #region MagnetStepClock
        public void MagnetStepClock(SteppperMotorDimension steppperMotorDimension, ClockDirection clockDirection)
        {
            byte[] payload = new byte[] { (byte)clockDirection };
            MagnetCommand(steppperMotorDimension, payload, CommunicationConstants.StepClockWithDirection, Command.SETVAR);  
        }
        #endregion
        #region MagnetMove
        /// <summary>
        /// Moves a magnet axis by a relative step count in the given direction. Step counts above
        /// HSMMaximumSteps are cut down to that limit.
        /// </summary>
        public void MagnetMove(SteppperMotorDimension steppperMotorDimension, ClockDirection clockDirection, uint steps)
        {
            byte bClocks = (byte)clockDirection;

            uint limitSteps = steps > CommunicationConstants.HSMMaximumSteps ? CommunicationConstants.HSMMaximumSteps : steps;

            //going to use 3 byte
            byte[] stepdata = BitConverter.GetBytes(limitSteps);
            Array.Reverse(stepdata);

            // Payload is the direction byte followed by the low three bytes of the count, most
            // significant first. For example, 1000 steps (0x3E8) gives dir 00 03 E8.
            byte[] payload = new byte[4];

            payload[0] = bClocks;
            payload[1] = stepdata[1];
            payload[2] = stepdata[2];
            payload[3] = stepdata[3];

            MagnetCommand(steppperMotorDimension, payload, CommunicationConstants.MoveNumberOfStepsWithDirection, Command.SETVAR);  
        }
        #endregion
        #region MagnetGoto
        /// <summary>
        /// Sends a full four-byte absolute step target, most significant byte first, with no
        /// clamping. Home and the move methods use this to position X and Z.
        /// </summary>
        public void MagnetGoto(SteppperMotorDimension steppperMotorDimension, int steps)
        {
            byte[] payload = BitConverter.GetBytes(steps);
            Array.Reverse(payload);
            MagnetCommand(steppperMotorDimension, payload, CommunicationConstants.GotoAbsolutePosition, Command.SETVAR);  
        }
        #endregion
        #region MagnetGotoDirection
        /// <summary>
        /// Absolute move with an explicit direction. It uses the same payload layout as MagnetMove:
        /// direction byte, then the low three bytes of the clamped step count, most significant
        /// first.
        /// </summary>
        public void MagnetGotoDirection(SteppperMotorDimension steppperMotorDimension, ClockDirection clockDirection, int steps)
        {
            byte bClocks = (byte)clockDirection;
            int limitSteps = steps > CommunicationConstants.HSMMaximumSteps ? CommunicationConstants.HSMMaximumSteps : steps;

            //going to use 3 byte
            byte[] stepdata = BitConverter.GetBytes(limitSteps);
            Array.Reverse(stepdata);
            byte[] payload = new byte[4];

            payload[0] = bClocks;
            payload[1] = stepdata[1];
            payload[2] = stepdata[2];
            payload[3] = stepdata[3];
            MagnetCommand(steppperMotorDimension, payload, CommunicationConstants.GotoAbsolutePositionWithDirection, Command.SETVAR);  
        }
        #endregion
        #region MagnetGotoMilimeter
        /// <summary>
        /// The float position is sent as its four IEEE 754 single-precision bytes, reversed so the
        /// most significant byte leads on a little-endian host.
        /// </summary>
        public void MagnetGotoMilimeter(SteppperMotorDimension steppperMotorDimension, float milimeter)
        {
            byte[] payload = BitConverter.GetBytes(milimeter);
            Array.Reverse(payload);
            MagnetCommand(steppperMotorDimension, payload, CommunicationConstants.GotoAbsolutePositionMilimeter, Command.SETVAR);  
        }
        #endregion
        #region MagnetGoHome
        public void MagnetGoHome(SteppperMotorDimension steppperMotorDimension)
        {
            MagnetCommand(steppperMotorDimension, null, CommunicationConstants.GotoPositionZero, Command.SETVAR);  
        }
        #endregion
        #region MagnetGoMark
        public void MagnetGoMark(SteppperMotorDimension steppperMotorDimension)
        {
            MagnetCommand(steppperMotorDimension, null, CommunicationConstants.GotoPositionMark, Command.SETVAR);  
        }
        #endregion
        #region MagnetOperationHoming
        public void MagnetOperationHoming(SteppperMotorDimension steppperMotorDimension)
        {
            MagnetCommand(steppperMotorDimension, null, CommunicationConstants.Homing, Command.SETVAR);  
        }
        #endregion
        #region MagnetOperationHoming
        /// <summary>
        /// Sends the reset-relative-position command to the axis. It has no payload.
        /// </summary>
        public void MagnetResetPosition(SteppperMotorDimension steppperMotorDimension)
        {
            MagnetCommand(steppperMotorDimension, null, CommunicationConstants.ResetRelativePosition, Command.SETVAR);  
        }
        #endregion
        #region MagnetReboot
        public void MagnetReboot(SteppperMotorDimension steppperMotorDimension)
        {
            MagnetCommand(steppperMotorDimension, null, CommunicationConstants.SystemReset, Command.SETVAR);  
        }
        #endregion
        #region MagnetMotorStop
        /// <summary>
        /// Sends the stop type as one byte to the chosen axis. Abort sends a hard stop to X and
        /// then Z.
        /// </summary>
        public void MagnetMotorStop(SteppperMotorDimension steppperMotorDimension, StopType stopType)
        {
            byte[] payload = new byte[] { (byte)stopType };
            MagnetCommand(steppperMotorDimension, payload, CommunicationConstants.MagnetStop, Command.SETVAR);  
        }
        #endregion
        #region MagnetGetMotorStatus
        /// <summary>
        /// Returns the first reply byte cast to the stepper state. FirmwareErrorHandler uses this
        /// to report an axis's state.
        /// </summary>
        public StepperMotorState MagnetGetMotorStatus(SteppperMotorDimension steppperMotorDimension)
        {
            CANData result = MagnetCommand(steppperMotorDimension, null, CommunicationConstants.GetMotorState, Command.GETVAR);
            byte[] data = result.DataBytes;
            return (StepperMotorState)data[0];
        }
        #endregion
        #region MagnetMotorRotationCount
        public void MagnetMotorRotationCount(SteppperMotorDimension dimension, MotorRotationCountOption option)
        {
            byte[] payload = new byte[] { System.Convert.ToByte(option) };
            MagnetCommand(dimension, payload, CommunicationConstants.BLDMEncoderCounter, Command.SETVAR);  
        }
        #endregion
        #region MagnetCommand
        /// <summary>
        /// Routes an axis command to its device: X to the single-action magnet device, Z to the
        /// magnet device. Returns the reply from CommandHandshake.
        /// </summary>
        public CANData MagnetCommand(SteppperMotorDimension steppperMotorDimension, byte[] payload, byte moduleCommand, Command setget)
        {
            byte dimensionDeviceID = 0;
            switch (steppperMotorDimension)
            {
                case SteppperMotorDimension.X:
                    dimensionDeviceID = CommunicationConstants.MagnetSingleActionVirtualDeviceID;
                    break;
                case SteppperMotorDimension.Z:
                    dimensionDeviceID = CommunicationConstants.MagnetVirtualDeviceID;
                    break;
                default:
                    // Any other axis throws ArgumentException before anything is sent.
                    throw new ArgumentException("Only X or Z directions supported");
            }
            return CommandHandshake(dimensionDeviceID, payload, moduleCommand, setget);
        }
        #endregion
        #endregion

        #endregion

        #region Heater
        #region ComputeActualTemperature
        /// <summary>
        /// Joins a high byte and a low byte into hundredths of a degree. For example, 0x0E and 0x10
        /// give 14*256+16 = 3600, which is 36.00.
        /// </summary>
        public double ComputeActualTemperature(byte firstValue, byte secondValue)
        {
            return (((firstValue * 256) + secondValue) / 100.0);
        }
        #endregion

        #region HeaterWriteGeneralConfig
        /// <summary>
        /// Writes the number of program segments. The heater error dump later reads this value back
        /// as its segment loop bound.
        /// </summary>
        public void HeaterWriteGeneralConfig(int maxSegment)
        {
            // Convert.ToByte throws OverflowException for counts outside 0 to 255.
            byte[] payload = new byte[] { Convert.ToByte(maxSegment) };
            HeaterCommand(payload, CommunicationConstants.GeneralConfig, Command.SETVAR);  
        }
        #endregion

        #region HeaterReadGeneralConfig
        public int HeaterReadGeneralConfig()
        {
            CANData result = HeaterCommand(null, CommunicationConstants.GeneralConfig, Command.GETVAR);
            byte[] data = result.DataBytes;
            return Convert.ToInt32(data[0]);
        }
        #endregion

        #region HeaterWritePlateauCycleNumber
        /// <summary>
        /// Writes, for one segment index, how many plateaus it holds and how many times it repeats.
        /// Each value takes one byte, so Convert.ToByte throws for any value above 255.
        /// </summary>
        public void HeaterWritePlateauCycleNumber(int segmentNumber, int plateauNumber, int totalCycle)
        {
            byte[] payload = new byte[3];
            payload[0] = Convert.ToByte(segmentNumber);
            payload[1] = Convert.ToByte(plateauNumber);
            payload[2] = Convert.ToByte(totalCycle);

            HeaterCommand(payload, CommunicationConstants.PlateauCycleNumber, Command.SETVAR);  
        }
        #endregion

        #region HeaterReadPlateauCycleNumber
        /// <summary>
        /// Reads back one segment's counts. The reply bytes come in the reverse of the write order:
        /// byte 2 is the segment, byte 1 the plateau count and byte 0 the cycle count.
        /// </summary>
        public PCRPlateauConfig HeaterReadPlateauCycleNumber(int segmentNumber)
        {
            byte[] payload = new byte[] { (byte)segmentNumber };
            CANData result = HeaterCommand(payload, CommunicationConstants.PlateauCycleNumber, Command.GETVAR);
            byte[] data = result.DataBytes;
            PCRPlateauConfig pcrPlateauConfig = new PCRPlateauConfig
            {
                SegmentNumber = data[2],
                PlateauNumber = data[1],
                TotalCycle = data[0]
            };
            return pcrPlateauConfig;
        }
        #endregion

        #region TemperaturePlateauDuration
        /// <summary>
        /// Writes one plateau's setpoint and hold time into a six-byte payload: segment, plateau,
        /// then two temperature bytes and two duration bytes, most significant first.
        /// </summary>
        public void HeaterWriteProfileTemperaturePlateauDuration(int segmentNumber, int plateauNumber, double temperature, uint duration)
        {
            // Temperature is sent in hundredths of a degree. For example, 95.5 becomes 9550
            // (0x254E), which after the reverse is 00 00 25 4E.
            int tempC = Convert.ToInt32(temperature * 100);
            byte[] tempBuffer = BitConverter.GetBytes(tempC);
            Array.Reverse(tempBuffer);
            byte[] durationBuffer = BitConverter.GetBytes(duration);
            Array.Reverse(durationBuffer);
            byte[] payload = new byte[6];
            payload[0] = Convert.ToByte(segmentNumber);
            payload[1] = Convert.ToByte(plateauNumber);
            // Only the low two bytes of each value are placed, so temperature times 100 and
            // duration must fit in 16 bits. For example, 60 seconds is sent as 00 3C.
            payload[2] = tempBuffer[2];
            payload[3] = tempBuffer[3];
            payload[4] = durationBuffer[2];
            payload[5] = durationBuffer[3];
            HeaterCommand(payload, CommunicationConstants.PlateauTemperatureDuration, Command.SETVAR);  
        }
        #endregion

        #region HeaterReadPlateauCycleNumber
        /// <summary>
        /// Reads one plateau back. In this reply the duration is low byte first (bytes 0 and 1) and
        /// the temperature is high byte first (byte 3 then byte 2).
        /// </summary>
        public PCRProfile HeaterReadProfileTemperaturePlateauDuration(int segmentNumber, int plateauNumber)
        {
            byte[] payload = new byte[2];
            payload[0] = Convert.ToByte(segmentNumber);
            payload[1] = Convert.ToByte(plateauNumber);
            CANData result = HeaterCommand(payload, CommunicationConstants.PlateauTemperatureDuration, Command.GETVAR);
            byte[] data = result.DataBytes;

            // For example, bytes 3C 00 4E 25 decode to Duration 0x003C = 60 and Temperature
            // (0x25*256+0x4E)/100 = 95.5.
            PCRProfile pcrProfile = new PCRProfile
            {
                SegmentNumber = data[5],
                PlateauNumber = data[4],
                Duration = data[1] * 256 + data[0],
                Temperature = ComputeActualTemperature(data[3], data[2])
            };

            return pcrProfile;
        }
        #endregion

        #region HeaterInstructionStart
        /// <summary>
        /// Starts the loaded program and waits for the completion notice.
        /// </summary>
        public int HeaterInstructionStart()
        {
            return HeaterInstructionStart(false);
        }

        /// <summary>
        /// Starts the program and returns a timeout estimate. When the flag is true,
        /// CommandHandshake is told to skip waiting for completion.
        /// </summary>
        public int HeaterInstructionStart(bool isSkipWaitCompletionNotification)
        {
            CANData result = CommandHandshake(CommunicationConstants.HeaterVirtualDeviceID, null, CommunicationConstants.InstructionStart, Command.SETVAR, isSkipWaitCompletionNotification);
            // The timeout bytes come from the start reply, and the second argument tells
            // GetOperationTimeout whether the communication device ID is 0.
            var timeout = GetOperationTimeout(result.DataBytes, m_communication.DeviceID == 0);
            var retVal = BitConverter.ToInt32(timeout, 0);
            // Adds a fixed margin of 5000 to the decoded timeout. For example, a decoded 60000
            // returns 65000.
            return retVal + 5000;
        }
        #endregion

        #region HeaterInstructionStart
        /// <summary>
        /// Sends the start command that needs no completion. The OnHeat overloads use it so they
        /// can return while the heater keeps running.
        /// </summary>
        public void HeaterInstructionStartNoCompletion()
        {
            HeaterCommand(null, CommunicationConstants.InstructionStartNoCompletion, Command.SETVAR);  
        }
        #endregion

        #region HeaterGetCurrentlyRunningInfo
        /// <summary>
        /// Decodes the running status from the reply. Byte 7 is the segment, byte 6 the plateau,
        /// byte 4 the cycle, bytes 3 and 2 the temperature (high byte first), byte 1 the cycler
        /// status and byte 0 the ramp status. Zone is always set to None.
        /// </summary>
        public PCRCurrentlyRunningInfo HeaterGetCurrentlyRunningInfo()
        {
            CANData result = HeaterCommand(null, CommunicationConstants.CurrentlyRunningInfo, Command.GETVAR);
            byte[] data = result.DataBytes;

            PCRCurrentlyRunningInfo pcrCurrentlyRunningInfo = new PCRCurrentlyRunningInfo
            {
                SegmentNumber = data[7],
                PlateauNumber = data[6],
                Zone = ThermalZone.None,
                CycleNumber = data[4],
                Temperature = ComputeActualTemperature(data[3], data[2]),
                ThermalCyclerStatus = ((ThermalCyclerStatus)data[1]),
                RampStatus = ((RampStatus)data[0]),
            };
            return pcrCurrentlyRunningInfo;
        }
        #endregion

        #region HeaterGetPeltierInfo
        /// <summary>
        /// Reads both zone temperatures from one reply. Bytes 3 and 2 are zone A and bytes 1 and 0
        /// are zone B, each high byte first and in hundredths of a degree.
        /// </summary>
        public HeaterThermistorInfo HeaterGetPeltierInfo()
        {
            CANData result = HeaterCommand(null, CommunicationConstants.PeltierInfo, Command.GETVAR);
            byte[] data = result.DataBytes;

            // Actual Temperatures
            double zoneAMeasuredTemperature = ComputeActualTemperature(data[3], data[2]);
            double zoneBMeasuredTemperature = ComputeActualTemperature(data[1], data[0]);

            return new HeaterThermistorInfo(zoneAMeasuredTemperature, zoneBMeasuredTemperature);
        }
        #endregion

        #region HeaterSetHeaterStatus
        /// <summary>
        /// Sends a heater status change as one byte.
        /// </summary>
        public void HeaterSetHeaterStatus(ThermalCyclerStatus thermalCyclerStatus)
        {
            // Only Pause, Resume, Stop and ResetConfig are sent. Any other status, such as Idle,
            // throws and nothing is sent.
            if (thermalCyclerStatus == ThermalCyclerStatus.Pause || thermalCyclerStatus == ThermalCyclerStatus.Resume
                || thermalCyclerStatus == ThermalCyclerStatus.Stop || thermalCyclerStatus == ThermalCyclerStatus.ResetConfig)
            {
                byte[] payload = new byte[] { (byte)thermalCyclerStatus };
                HeaterCommand(payload, CommunicationConstants.HeaterStatus, Command.SETVAR);  
            }
            else
            {
                throw ErrorResources.GetSystemException("Unable to set thermal status due to invalid parameters.");
            }
        }
        #endregion

        #region HeaterPeltierPwmConfig
        /// <summary>
        /// Sets a peltier's state and PWM duty, where the duty is given as a percentage with two
        /// decimal places.
        /// </summary>
        public void HeaterPeltierPwmConfig(byte peltier, PeltierState peltierState, double pwmPercentage)
        {
            // The percentage is scaled by 100 into 16 bits. For example, 37.5 becomes 3750
            // (0x0EA6), sent as 0E A6. Convert.ToUInt16 throws for negative values or values above
            // 655.35.
            ushort value = Convert.ToUInt16(pwmPercentage * 100);
            byte[] pwmBuffer = BitConverter.GetBytes(value);
            Array.Reverse(pwmBuffer);
            byte[] payload = new byte[4];
            payload[0] = peltier;
            payload[1] = ((byte)peltierState);
            payload[2] = pwmBuffer[0];
            payload[3] = pwmBuffer[1];
            HeaterCommand(payload, CommunicationConstants.PeltierPwmPower, Command.SETVAR);  
        }
        #endregion

        #region HeaterCommand
        /// <summary>
        /// Every heater command goes to the heater device and waits in the usual way, returning the
        /// reply frame.
        /// </summary>
        public CANData HeaterCommand(byte[] payload, byte moduleCommand, Command setget)
        {
            return CommandHandshake(CommunicationConstants.HeaterVirtualDeviceID, payload, moduleCommand, setget);
        }
        #endregion

        #region HeaterCommandNoWait
        /// <summary>
        /// Same as HeaterCommand, except it passes true so CommandHandshake skips waiting for
        /// completion.
        /// </summary>
        public CANData HeaterCommandNoWait(byte[] payload, byte moduleCommand, Command setget)
        {
            return CommandHandshake(CommunicationConstants.HeaterVirtualDeviceID, payload, moduleCommand, setget, true);
        }
        #endregion
        #endregion

        #region Clone
        /// <summary>
        /// The copy has no communication object and no gantry, so reading GantryXYZ on it throws.
        /// It gets this instance's Calibration and Configuration.
        /// </summary>
        public override object Clone()
        {
            return new HeaterShakerMagnetModule(null, Calibration, Configuration);
        }
        #endregion

        #region Stepper Motors
        /// <summary>
        /// Resets the stepper driver IC first, then the BLDC driver IC.
        /// </summary>
        public void ResetIC()
        {
            StepperMotorResetIC();
            BLDCMotorResetIC();
        }

        /// <summary>
        /// Only the single-action magnet device, the X axis, gets the stepper reset command.
        /// </summary>
        public void StepperMotorResetIC()
        {
            StepperMotorResetICCommand(CommunicationConstants.MagnetSingleActionVirtualDeviceID);
        }
        #endregion

        #region BLDC Motor
        /// <summary>
        /// The BLDC reset goes to the shaker device.
        /// </summary>
        public void BLDCMotorResetIC()
        {
            BLDCMotorResetICCommand(CommunicationConstants.ShakerVirtualDeviceID);
        }
        #endregion

        #region Execute
        /// <summary>
        /// Dispatches the current operation by its exact type to one operation method. Each method
        /// reports completion itself. An unknown type throws.
        /// </summary>
        protected override void Execute()
        {
            if (m_operationType == typeof(OnHeat))
            {
                var onHeat = m_operation as OnHeat;
                // A zero duration means heat with no end time, using the two-segment OnHeat
                // program. Any other duration uses the one-segment timed program.
                if (onHeat.Duration <= 0)
                {
                    OnHeat(onHeat.Temperature);
                }
                else
                {
                    OnHeat(onHeat.Temperature, onHeat.Duration);
                }

            }
            else if (m_operationType == typeof(OffHeat))
            {
                OffHeat();
            }
            else if (m_operationType == typeof(MoveUpHeater))
            {
                var moveUpHeater = m_operation as MoveUpHeater;
                MoveUpHeater(moveUpHeater.Column);
            }
            else if (m_operationType == typeof(MoveUpMagnet))
            {
                var moveUpMagnet = m_operation as MoveUpMagnet;
                MoveUpMagnet(moveUpMagnet.Column);
            }
            else if (m_operationType == typeof(MoveDownMagnet) || m_operationType == typeof(MoveDownHeater))
            {
                // Both move-down operations lower only the Z axis.
                MoveDownMagnet();
            }
            else if (m_operationType == typeof(OnShake))
            {
                var onShake = m_operation as OnShake;

                // A positive duration runs the shaker for that time. Zero runs it until OffShake.
                // Both calls pass the Clockwise direction.
                if (onShake.Duration > 0)
                {
                    OnShake(onShake.RotationSpeed, ClockDirection.Clockwise, onShake.Duration);
                }
                else
                {
                    OnShake(onShake.RotationSpeed, ClockDirection.Clockwise);
                }
            }
            else if (m_operationType == typeof(OffShake))
            {
                OffShake();
            }
            else if (m_operationType == typeof(RunHeaterProfile))
            {
                // The operation supplies the path of the XML profile that HeaterRunPCR parses and
                // runs.
                var runHeaterProfile = m_operation as RunHeaterProfile;
                HeaterRunPCR(runHeaterProfile.PCRFile);
            }
            else
            {
                // Reached for any operation type not matched above.
                throw ErrorResources.GetSystemException("Cannot execute the undefined operation!");
            }
        }
        #endregion

        #region New Operation Methods
        #region OnShake
        /// <summary>
        /// Starts continuous shaking and reports success once the run command is sent.
        /// </summary>
        public void OnShake(int speed, ClockDirection clockDirection)
        {
            ShakerRun(speed, clockDirection);
            base.OnOperationCompleted(m_operation, OperationResult.Success);
        }
        #endregion

        #region OnShake
        /// <summary>
        /// Starts timed shaking and reports success once the command is sent, without waiting for
        /// the time to pass. The direction sent is always Clockwise.
        /// </summary>
        public void OnShake(int speed, ClockDirection clockDirection, uint duration)
        {
            ShakerRunWithTiming(speed, ClockDirection.Clockwise, duration);
            base.OnOperationCompleted(m_operation, OperationResult.Success);
        }
        #endregion

        #region OffShake
        /// <summary>
        /// Stops the shaker and brings it back to its calibrated home position. It runs the same
        /// commutation, homing and move sequence as Home.
        /// </summary>
        public void OffShake()
        {
            // The stop comes before commutation and homing, so the rotor is halted before it is
            // re-homed.
            ShakerStop();
            ShakerCommutation();
            ShakerHoming();
            // Add goto in Offshake function
            ShakerGoto(Calibration.HSMCalibration.HomeShaker);
            base.OnOperationCompleted(m_operation, OperationResult.Success);
        }
        #endregion  
        #endregion 
    }
}
