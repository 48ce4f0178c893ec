/*
 * Drives one chiller board over CAN: each public method packs its arguments into a small byte
 * payload, sends it with a numbered module command as a set or get through ChillerCommand, and
 * decodes the reply bytes into numbers or profile objects. ChillerCommand turns the board type
 * into a bus address and hands off to the base class's CommandHandshake. Temperatures and PWM
 * values travel as hundredths packed into two bytes, high byte first, and ComputeActualTemperature
 * reverses that. The base class calls Execute for queued operations, which map onto SetTemperature
 * or StopTemperature, and both report success through OnOperationCompleted. The Calibration board
 * list drives SetTemperature, while the gantry reference is only needed for writing calibration to
 * EEPROM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.IO.Codec;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay.Operations.Chiller;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay.Modules
{
    /// <summary>
    /// Chiller module class for BlueJay compact
    /// </summary>
    public class ChillerModule : BlueJayModuleBase
    {
        /// <summary>
        /// Backing field for Gantry; it stays null when the two-argument constructor or Clone
        /// created the module.
        /// </summary>
        private GantryXYZModule m_gantry;

        /// <summary>
        /// Constructor (Unit test purpose)
        /// </summary>
        /// <param name="communication"></param>
        /// <param name="calibration"></param>
        public ChillerModule(ICANCommunication communication, Calibration calibration)
            : base(communication, new byte[] { 10 })
        {
            // This constructor never sets the gantry, so any later read of Gantry (for example in
            // WriteCalibrationToEeprom) hits the null check and throws.
            m_name = "CHILLER_1";
            m_imagePath = "Images.ChillerModule_20x20.png";

            Calibration = calibration;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="communication"></param>
        /// <param name="calibration"></param>
        /// <param name="gantry"></param>
        public ChillerModule(ICANCommunication communication, Calibration calibration, GantryXYZModule gantry)
            : base(communication, new byte[] { 10 })
        {
            // Same name and image as the test constructor; the only difference is the gantry
            // reference stored below.
            m_name = "CHILLER_1";
            m_imagePath = "Images.ChillerModule_20x20.png";

            // Must be set for WriteCalibrationToEeprom to succeed, because that method writes
            // through the gantry.
            Gantry = gantry;
            Calibration = calibration;
        }

        /// <summary>
        /// Gantry module reference
        /// </summary>
        public GantryXYZModule Gantry
        {
            get
            {
                // A missing gantry is reported as a system exception instead of a null reference
                // surfacing later.
                if (m_gantry == null)
                {
                    throw ErrorResources.GetSystemException("No Gantry module found in chiller module.");
                }
                return m_gantry;
            }
            set { m_gantry = value; }
        }

        /// <summary>
        /// Handles abort process on all relevant devices in Chiller
        /// </summary>
        /// <returns></returns>
        public override bool Abort()
        {
            // Adds no chiller-specific steps; abort handling is entirely the base class's.
            return base.Abort();
        }

        /// <summary>
        /// Firmware Error Handling
        /// </summary>
        public override void FirmwareErrorHandler(byte deviceID)
        {
            try
            {
                // Pulls the board's recent CAN traffic (20 entries are requested) so the messages
                // leading up to the firmware error show in the debug output.
                List<CANData> retCmdLog = RetrieveCANLog(deviceID, 20);
                foreach (CANData s in retCmdLog)
                {
                    ShowDebugMessage2(string.Format("DataLog: >>{0}", CANCodec.FormatCANLog(s)));
                }

                // The general config value is the segment count, and it sets how many segments the
                // loop below walks. The read always targets board 1, whatever deviceID was passed.
                int ChillerGeneralConfig = ReadChillerGeneralConfig(ChillerBoardType.ChillerBoard1);
                string FirmwareVersion = string.Empty;
                GetFirmwareVersion(deviceID, out FirmwareVersion);
                byte[] HardwareVersion = GetHardwareVersion(deviceID);
                uint FimrwareTicks = GetFirmwareTicksActionStatus(deviceID);
                ShowDebugMessage2(
                    String.Format(
                        "Chiller :{0}, ChillerGeneralConfig:{1}, FirmwareVersion:{2}, HardwareVersion:{3}, FimrwareTicks:{4}",
                        deviceID, ChillerGeneralConfig, FirmwareVersion, BitConverter.ToString(HardwareVersion, 0),
                        FimrwareTicks));

                // Walks every stored segment and, inside it, every plateau, so the whole
                // programmed profile is dumped. With a config of 2 and one plateau per segment,
                // that is two profile reads: (0,0) and (1,0).
                for (int i = 0; i < ChillerGeneralConfig; i++)
                {
                    PCRPlateauConfig target = ReadChillerPlateauCycleNumber(ChillerBoardType.ChillerBoard1, i);
                    for (int j = 0; j < target.PlateauNumber; j++)
                    {
                        PCRProfile ChillerProfileTemperaturePlateauDuration =
                            ReadChillerProfileTemperaturePlateauDuration(ChillerBoardType.ChillerBoard1, i, j);
                        ShowDebugMessage2(String.Format(
                            "SegmentIndex:{0}, PlateauIndex:{1},Duration:{2},Temperature:{3}", i, j,
                            ChillerProfileTemperaturePlateauDuration.Duration,
                            ChillerProfileTemperaturePlateauDuration.Temperature));
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during the dump, including a failed bus read, is caught here so the
                // error handler itself never throws. The log entry gets only the message, while
                // the debug output below gets the full exception text.
                Logger.Instance.LogData(new LogData
                {
                    Operation = CurrentOperationID,
                    Process = CurrentProcessName,
                    Class = LogDataType.Error,
                    Description =
                        string.Format("{0}, Failed at firmware error handler : {1}",
                                      SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"),
                                      e.Message)
                });
                ShowDebugMessage2(String.Format("{0}, Failed at firmware error handler : {1}",
                                SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"), e));
            }
        }

        /// <summary>
        /// Initializes the Chiller; does nothing for now
        /// </summary>
        public override void Initialize()
        {            
        }

        /// <summary>
        /// Returns the chiller resolutions
        /// </summary>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public override double GetDimensionResolution(ModuleDimension dimension)
        {
            // This module has no motion axes, so every dimension request ends in this exception.
            throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
        }

        /// <summary>
        /// Updates chiller calibration settings from EEPROM
        /// </summary>
        public override bool UpdateCalibrationSettingsFromEeprom(bool isAutoUpdate)
        {
            // Both checks run before anything else, so a missing or malformed calibration throws
            // instead of returning false.
            if (Calibration == null)
            {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }
            if (Calibration.ChillerBoardTypes == null)
            {
                throw ErrorResources.GetSystemException("Invalid calibration file.");
            }

                // Once the board list exists, success is reported without any further bus traffic;
                // isAutoUpdate is not consulted.
                m_isUpdateCalibrationFromEepromSuccess = true;
            
            return m_isUpdateCalibrationFromEepromSuccess;
        }

        /// <summary>
        /// Writes calibration settings to EEPROM
        /// </summary>
        public override bool WriteCalibrationToEeprom()
        {
            // Starts optimistic and is cleared only by the catch below, so the return value
            // reflects whether the single EEPROM write threw.
            m_isWriteCalibrationToEepromSuccess = true;
            
            try
            {
                ShowDebugMessage("Write calibration settings to EEPROM for Chiller");

                // Only the first board type is stored, as its enum name text. An empty list gives
                // the enum default through FirstOrDefault. A null list, null calibration or
                // missing gantry throws inside the try, so the method then returns false instead
                // of throwing.
                Gantry.WriteEepromString(Eeprom.CHILLER_BOARD_TYPES_1, Calibration.ChillerBoardTypes.FirstOrDefault().ToString());
            }
            catch (Exception e)
            {
                m_isWriteCalibrationToEepromSuccess = false;
                ShowDebugMessage("Write Chiller Calibration value to EEPROM failed :-" + e);
            }

            return m_isWriteCalibrationToEepromSuccess;
        }

        /// <summary>
        /// Writes the general config for a chiller board.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="maxSegment"></param>
        public void WriteChillerGeneralConfig(ChillerBoardType chillerBoardType, int maxSegment)
        {
            // Convert.ToByte throws OverflowException for a segment count outside 0 to 255, so the
            // value must fit one byte.
            byte[] payload = new byte[] { Convert.ToByte(maxSegment) };
            ChillerCommand(chillerBoardType, payload, 6, Command.SETVAR);
        }

        /// <summary>
        /// Reads the general config.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <returns></returns>
        public int ReadChillerGeneralConfig(ChillerBoardType chillerBoardType)
        {
            // Command 6 is the same variable that WriteChillerGeneralConfig sets; the first reply
            // byte is taken as the segment count.
            CANData retData = ChillerCommand(chillerBoardType, null, 6, Command.GETVAR);
            byte[] data = retData.DataBytes;
            return Convert.ToInt32(data[0]);
        }

        /// <summary>
        /// Writes the chiller cycling profile.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="segmentNumber"></param>
        /// <param name="plateauNumber"></param>
        /// <param name="totalCycle"></param>
        public void WriteChillerPlateauCycleNumber(ChillerBoardType chillerBoardType, int segmentNumber, int plateauNumber, int totalCycle)
        {
            // Payload order is segment, plateau count, cycle count, one byte each; Convert.ToByte
            // throws on any value outside 0 to 255.
            byte[] payload = new byte[3];
            payload[0] = Convert.ToByte(segmentNumber);
            payload[1] = Convert.ToByte(plateauNumber);
            payload[2] = Convert.ToByte(totalCycle);
            // Command 7 is shared with ReadChillerPlateauCycleNumber, which sends a GET instead.
            ChillerCommand(chillerBoardType, payload, 7, Command.SETVAR);
        }

        /// <summary>
        /// Reads the chiller cycling profile.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="segmentNumber"></param>
        /// <returns></returns>
        public PCRPlateauConfig ReadChillerPlateauCycleNumber(ChillerBoardType chillerBoardType, int segmentNumber)
        {
            // The cast wraps instead of throwing in an unchecked context (256 becomes 0), unlike
            // the Convert.ToByte used by the write methods.
            byte[] payload = new byte[] { (byte)segmentNumber };
            CANData retData = ChillerCommand(chillerBoardType, payload, 7, Command.GETVAR);
            byte[] data = retData.DataBytes;

            // Reply fields are read from the end of the reply: data[2] is the segment, data[1] the
            // plateau count and data[0] the cycle count, so the reply must hold at least three
            // bytes.
            PCRPlateauConfig profileSegment = new PCRPlateauConfig
            {
                SegmentNumber = data[2],
                PlateauNumber = data[1],
                TotalCycle = data[0]
            };

            return profileSegment;
        }

        /// <summary>
        /// Writes the chiller temperature profile.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="segmentNumber"></param>
        /// <param name="plateauNumber"></param>
        /// <param name="temperature"></param>
        /// <param name="duration"></param>
        public void WriteChillerProfileTemperaturePlateauDuration(ChillerBoardType chillerBoardType, int segmentNumber, int plateauNumber, double temperature, int duration)
        {
            // Convert temperature to value in 1/100 C
            int tempValue = Convert.ToInt32(temperature * 100.0);

            // Convert to two bytes
            byte[] tempValuebytes = BitConverter.GetBytes(tempValue);
            // BitConverter gives little-endian bytes on the usual platforms, so reversing puts the
            // most significant byte first; indexes 2 and 3 are then the high and low bytes of the
            // low 16 bits. Example: 4.5 C gives 450 (0x01C2), sent as 0x01 then 0xC2.
            Array.Reverse(tempValuebytes);

            // Duration gets the same big-endian packing. Only its low two bytes are sent, so
            // durations run from 0 to 65535.
            byte[] tempDurationbytes = BitConverter.GetBytes(duration);
            Array.Reverse(tempDurationbytes);

            // Layout: segment, plateau, temperature high and low, duration high and low. Anything
            // above the low 16 bits of temperature or duration is dropped.
            byte[] payload = new byte[6];
            payload[0] = Convert.ToByte(segmentNumber);
            payload[1] = Convert.ToByte(plateauNumber);
            payload[2] = tempValuebytes[2];
            payload[3] = tempValuebytes[3];
            payload[4] = tempDurationbytes[2];
            payload[5] = tempDurationbytes[3];

            // Command 8 carries one plateau's temperature and duration; the read counterpart uses
            // the same number.
            ChillerCommand(chillerBoardType, payload, 8, Command.SETVAR);
        }

        /// <summary>
        /// Reads the chiller temperature profile.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="segmentNumber"></param>
        /// <param name="plateauNumber"></param>
        /// <returns></returns>
        public PCRProfile ReadChillerProfileTemperaturePlateauDuration(ChillerBoardType chillerBoardType, int segmentNumber, int plateauNumber)
        {
            // The two index bytes select which segment and plateau the board reports.
            byte[] payload = new byte[2];
            payload[0] = Convert.ToByte(segmentNumber);
            payload[1] = Convert.ToByte(plateauNumber);

            CANData retData = ChillerCommand(chillerBoardType, payload, 8, Command.GETVAR);
            byte[] data = retData.DataBytes;

            // The reply is decoded from the end: data[5] segment, data[4] plateau, data[3] and
            // data[2] temperature high and low, data[1] and data[0] duration high and low.
            // Example: duration bytes 0xFF, 0xFF give 65535, the value SetTemperature writes for
            // its hold plateau.
            PCRProfile profileSegment = new PCRProfile
            {
                SegmentNumber = data[5],
                PlateauNumber = data[4],
                Temperature = ComputeActualTemperature(data[3], data[2]),
                Duration = data[1] * 256 + data[0],
            };

            return profileSegment;
        }

        /// <summary>
        /// Start the chiller device.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        public int InstructionStartChiller(ChillerBoardType chillerBoardType)
        {
            // Waits for the completion notification by default.
            return InstructionStartChiller(chillerBoardType,false);
        }

        /// <summary>
        /// Start the chiller device.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="isSkipWaitCompletionNotification"></param>
        public int InstructionStartChiller(ChillerBoardType chillerBoardType,bool isSkipWaitCompletionNotification)
        {
            // Command 10 is the start instruction that returns a timeout; the skip flag is passed
            // through so callers can return without waiting for completion.
            CANData retData = ChillerCommand(chillerBoardType, null, 10, Command.SETVAR, isSkipWaitCompletionNotification);
            byte[] data = retData.DataBytes;
            // The reply is turned into a timeout by the base class, and the flag says whether the
            // bus device ID is 0. The result must hold at least four bytes for ToInt32.
            var ret = GetOperationTimeout(data, m_communication.DeviceID == 0);
            var timeout = BitConverter.ToInt32(ret, 0);
            // Example: a reported 60000 becomes 65000 as the caller's wait budget.
            return timeout + 5000;  // Additional 5 second for delay process
        }

        /// <summary>
        /// Start the chiller device without waiting for completion. This should only be used if you
        /// need to start the chiller and then interrupt it with another command.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        public void ChillerInstructionStartNoCompletion(ChillerBoardType chillerBoardType)
        {
            // Command 9 is a separate start instruction with no timeout reply, and the result is
            // discarded. SetTemperature uses it so the chiller keeps holding while the operation
            // completes.
            ChillerCommand(chillerBoardType, null, 9, Command.SETVAR);
        }

        /// <summary>
        /// Read chiller currently running info.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <returns></returns>
        public PCRCurrentlyRunningInfo GetChillerCurrentlyRunningInfo(ChillerBoardType chillerBoardType)
        {
            CANData retData = ChillerCommand(chillerBoardType, null, 12, Command.GETVAR);
            byte[] data = retData.DataBytes;
            // The reply needs at least eight bytes. data[5] is not used, and the zone is always
            // None because the chiller reply carries no zone.
            PCRCurrentlyRunningInfo currentlyRunInfo = new PCRCurrentlyRunningInfo
            {
                SegmentNumber = data[7],
                PlateauNumber = data[6],
                Zone = ThermalZone.None,
                CycleNumber = data[4],
                Temperature = ComputeActualTemperature(data[3], data[2]),
                ThermalCyclerStatus = (ThermalCyclerStatus)data[1],
                RampStatus = (RampStatus)data[0]
            };
            return currentlyRunInfo;
        }

        /// <summary>
        /// Get chiller peltier info.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <returns></returns>
        public double GetChillerPeltierInfo(ChillerBoardType chillerBoardType)
        {
            // Only the first two reply bytes are decoded, as one temperature in hundredths.
            CANData retData = ChillerCommand(chillerBoardType, null, 13, Command.GETVAR);
            byte[] data = retData.DataBytes;
            return ComputeActualTemperature(data[1], data[0]);
        }
        
        /// <summary>
        /// Get chiller peltier info.
        /// </summary>
        /// <returns></returns>
        public PCRPeltierThermistorReading GetChillerPeltierInfo()
        {
            // Always asks board 1, and the reply length decides how many readings are filled.
            CANData retData = ChillerCommand(ChillerBoardType.ChillerBoard1, null, 13, Command.GETVAR);

            byte[] data = retData.DataBytes;
            PCRPeltierThermistorReading thermistorList = new PCRPeltierThermistorReading();

            // Six bytes mean three readings, taken from the end (data[5] and data[4] first). Two
            // bytes mean one. Any other length returns the object with no reading assigned.
            if (retData.DataSize == 6)
            {
                thermistorList.Thermistor1 = ComputeActualTemperature(data[5], data[4]);
                thermistorList.Thermistor2 = ComputeActualTemperature(data[3], data[2]);
                thermistorList.Thermistor3 = ComputeActualTemperature(data[1], data[0]);
            }
            else if (retData.DataSize == 2)
            {
                thermistorList.Thermistor1 = ComputeActualTemperature(data[1], data[0]);
            }

            return thermistorList;
        }

        /// <summary>
        /// Gets chiller heatsink info.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <returns></returns>
        public double GetChillerHeatSinkInfo(ChillerBoardType chillerBoardType)
        {
            // Command 14 returns a single two-byte heat sink temperature in the same hundredths
            // scale.
            CANData retData = ChillerCommand(chillerBoardType, null, 14, Command.GETVAR);
            byte[] data = retData.DataBytes;
            return ComputeActualTemperature(data[1], data[0]);
        }

        /// <summary>
        /// Set chiller status.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="chillerStatus"></param>
        public void SetChillerStatus(ChillerBoardType chillerBoardType, ThermalCyclerStatus chillerStatus)
        {
            // The status enum goes out as one byte. SetTemperature sends ResetConfig through here
            // before reprogramming, and StopTemperature sends Stop.
            byte[] payload = new byte[] { (byte)chillerStatus };
            
            ChillerCommand(chillerBoardType, payload, 20, Command.SETVAR);
        }

        /// <summary>
        /// Set Fan PWM Percent.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="percent"></param>
        public void SetChillerFanPWM(ChillerBoardType chillerBoardType, int percent)
        {
            // Sends the raw percent as a big-endian 16-bit value. Example: 75 becomes 0x00, 0x4B.
            byte[] payload = BitConverter.GetBytes((short)percent);
            Array.Reverse(payload);

            ChillerCommand(chillerBoardType, payload, 24, Command.SETVAR);
        }

        /// <summary>
        /// Peltier PWM Configuration.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="peltier"></param>
        /// <param name="peltierState"></param>
        /// <param name="pwmPercentage"></param>
        public void PeltierPWMConfig(ChillerBoardType chillerBoardType, byte peltier, PeltierState peltierState, double pwmPercentage)
        {
            // The percentage is scaled to hundredths and only its low 16 bits are sent high byte
            // first. Example: 37.5 becomes 3750 (0x0EA6), sent as 0x0E, 0xA6.
            int pwmValueWithDecimals = Convert.ToInt32(pwmPercentage * 100);
            byte[] pwmValue = BitConverter.GetBytes(pwmValueWithDecimals);
            Array.Reverse(pwmValue);

            byte[] payload = new byte[4];
            // Layout: peltier index, state byte, then the two PWM bytes; command 22 sets this.
            payload[0] = peltier;
            payload[1] = (byte)peltierState;
            payload[2] = pwmValue[2];
            payload[3] = pwmValue[3];

            ChillerCommand(chillerBoardType, payload, 22, Command.SETVAR);
        }

        /// <summary>
        /// FanPWM Configuration.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="pwmPercentage"></param>
        public void FanPWMConfig(ChillerBoardType chillerBoardType, double pwmPercentage)
        {
            // Uses the same command 24 as SetChillerFanPWM, but sends hundredths of a percent
            // instead of a whole percent. Example: 50.0 goes out as 5000 (0x13, 0x88), not as 50.
            int pwmValueWithDecimals = Convert.ToInt32(pwmPercentage * 100);
            byte[] pwmValue = BitConverter.GetBytes(pwmValueWithDecimals);
            Array.Reverse(pwmValue);

            byte[] payload = new byte[2];
            payload[0] = pwmValue[2];
            payload[1] = pwmValue[3];

            ChillerCommand(chillerBoardType, payload, 24, Command.SETVAR);
        }

        /// <summary>
        /// Get chiller door status.
        /// </summary>
        /// <returns></returns>
        public DoorStatus GetChillerDoorStatus()
        {
            // Always queries board 1; the first reply byte is cast straight to DoorStatus.
            CANData retData = ChillerCommand(ChillerBoardType.ChillerBoard1, null, 16, Command.GETVAR);
            byte[] data = retData.DataBytes;
            return (DoorStatus)data[0];
        }

        /// <summary>
        /// Read Chiller peltier current.
        /// </summary>
        /// <returns></returns>
        public PCRPeltierThermistorReading ReadChillerPeltierCurrent()
        {
            // Addresses the chiller by its DeviceID value through CommandHandshake directly,
            // bypassing the board-type mapping in ChillerCommand.
            CANData retData = CommandHandshake((byte)DeviceID.Chiller, null, 44,
                                         Command.GETVAR);
            byte[] data = retData.DataBytes;
            // Each pair of reply bytes is decoded with the temperature helper, that is as a
            // high-then-low 16-bit value divided by 100; the reply must hold six bytes.
            PCRPeltierThermistorReading thermistorList = new PCRPeltierThermistorReading
            {
                Thermistor1 = ComputeActualTemperature(data[5], data[4]),
                Thermistor2 = ComputeActualTemperature(data[3], data[2]),
                Thermistor3 = ComputeActualTemperature(data[1], data[0])
            };

            return thermistorList;
        }

        /// <summary>
        /// Get Chiller peltier voltage list.
        /// </summary>
        /// <returns></returns>
        public PCRPeltierThermistorReading ReadChillerPeltierVoltage()
        {
            // Command 42 is read the same way as the current reading, with the same six-byte
            // layout and hundredths scale.
            CANData retData = CommandHandshake((byte)DeviceID.Chiller, null, 42,
                                         Command.GETVAR);
            byte[] data = retData.DataBytes;
            PCRPeltierThermistorReading thermistorList = new PCRPeltierThermistorReading
            {
                Thermistor1 = ComputeActualTemperature(data[5], data[4]),
                Thermistor2 = ComputeActualTemperature(data[3], data[2]),
                Thermistor3 = ComputeActualTemperature(data[1], data[0])
            };

            return thermistorList;
        }

        /// <summary>
        /// Read Fan PWM.
        /// </summary>
        /// <returns></returns>
        public int ReadFanPWM()
        {
            // Command 17 returns the fan PWM as a single byte, so values run 0 to 255.
            CANData retData = CommandHandshake((byte)DeviceID.Chiller, null, 17, Command.GETVAR);
            byte[] data = retData.DataBytes;
            byte fanPWM = data[0];

            return fanPWM;
        }

        /// <summary>
        /// Converts from fixed 2 byte value to double.
        /// </summary>
        /// <param name="firstValue"></param>
        /// <param name="secondValue"></param>
        /// <returns></returns>
        private double ComputeActualTemperature(byte firstValue, byte secondValue)
        {
            // firstValue is the high byte. Example: 0x01 and 0xC2 give 256 + 194 = 450, so 4.5.
            // Results range from 0 to 655.35, and no negative value is ever produced.
            return (firstValue * 256 + secondValue) / 100.0;
        }


        /// <summary>
        /// Issue a command to the chiller board.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="payload"></param>
        /// <param name="moduleCommand"></param>
        /// <param name="setget"></param>
        /// <returns></returns>
        private CANData ChillerCommand(ChillerBoardType chillerBoardType, byte[] payload, byte moduleCommand, Command setget)
        {
            // Defaults to waiting for the completion notification.
            return ChillerCommand(chillerBoardType, payload, moduleCommand, setget, false);
        }

        /// <summary>
        /// Issue a command to the chiller board.
        /// </summary>
        /// <param name="chillerBoardType"></param>
        /// <param name="payload"></param>
        /// <param name="moduleCommand"></param>
        /// <param name="setget"></param>
        /// <param name="isSkipWaitCompletionNotification"></param>
        /// <returns></returns>
        private CANData ChillerCommand(ChillerBoardType chillerBoardType, byte[] payload, byte moduleCommand, Command setget, bool isSkipWaitCompletionNotification)
        {
            // Only ChillerBoard1 is mapped, to address 10, the same address given to the base
            // constructor. Any other board type throws ArgumentException before anything is sent.
            byte boardAddress = 0;

            switch (chillerBoardType)
            {
                case ChillerBoardType.ChillerBoard1:
                    boardAddress = 10;
                    break;
                
                default:
                    throw new ArgumentException("Unsupported chiller board.");
            }

            // The base class does the actual send and reply handling; its reply is returned as is
            // to the caller that decodes it.
            return CommandHandshake(boardAddress, payload, moduleCommand, setget, isSkipWaitCompletionNotification);
        }

        /// <summary>
        /// Custom method to set the fixed temperature of the chillers
        /// </summary>
        /// <param name="temperature">target temperature value</param>
        public void SetTemperature(float temperature)
        {
            // Both checks run before any board is touched, so a bad calibration never leaves a
            // board half programmed.
            if (Calibration == null)
            {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }
            if (Calibration.ChillerBoardTypes == null)
            {
                throw ErrorResources.GetSystemException("Invalid calibration file.");
            }

            // Each board is reset and then programmed with two segments of one plateau and one
            // cycle each. Segment 0 runs at the target for duration 1, and segment 1 holds the
            // same temperature for the largest two-byte duration, 65535. The chiller is then
            // started without waiting.
            foreach (ChillerBoardType chillerBoardType in Calibration.ChillerBoardTypes)
            {
                // Resetting first clears the previous profile, so the segment writes that follow
                // start from an empty configuration.
                SetChillerStatus(chillerBoardType, ThermalCyclerStatus.ResetConfig);
                WriteChillerGeneralConfig(chillerBoardType, 2);
                WriteChillerPlateauCycleNumber(chillerBoardType, 0, 1, 1);
                WriteChillerProfileTemperaturePlateauDuration(chillerBoardType, 0, 0, temperature, 1);

                WriteChillerPlateauCycleNumber(chillerBoardType, 1, 1, 1);
                WriteChillerProfileTemperaturePlateauDuration(chillerBoardType, 1, 0, temperature, 65535);
                // Starting without completion lets the loop move on to the next board while this
                // one is still running its hold segment.
                ChillerInstructionStartNoCompletion(chillerBoardType);
            }

            // Success is reported as soon as every board has been started, not when the target
            // temperature is reached.
            OnOperationCompleted(m_operation, OperationResult.Success);
        }

        /// <summary>
        /// Stop the temperature at all slots
        /// </summary>
        public void StopTemperature()
        {
            // Stops board 1 only, whatever boards the calibration lists, and reports success once
            // the status write returns.
            SetChillerStatus(ChillerBoardType.ChillerBoard1, ThermalCyclerStatus.Stop);

            OnOperationCompleted(m_operation, OperationResult.Success);
        }

        #region Override Methods

        /// <summary>
        /// The Chiller module specific operation that is called from the base class.
        /// </summary>
        protected override void Execute()
        {
            // Dispatches on the queued operation's type: a SetChillerTemp supplies the target
            // temperature, a StopChillerTemp needs no data, and any other type throws.
            if (m_operationType == typeof(SetChillerTemp))
            {
                SetChillerTemp temp = m_operation as SetChillerTemp;
                SetTemperature(temp.Temperature);
            }
            else if (m_operationType == typeof(StopChillerTemp))
            {
                StopTemperature();
            }
            else
            {
                throw ErrorResources.GetSystemException("Cannot execute the undefined operation!");
            }
        }

        /// <summary>
        /// Create a new instance of this module and return it as a generic object.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Built with the test constructor, so the copy shares the communication and
            // calibration but has no gantry.
            return new ChillerModule(m_communication, Calibration);
        }

        #endregion

    }
}
