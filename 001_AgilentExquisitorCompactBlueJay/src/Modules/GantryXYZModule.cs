using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay.AutoTeach;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay.Modules
{
    /// <summary>
    /// The XYZ gantry: three brushless axes (X 0x04, Y 0x05, Z 0x07) that carry the pipettor, and
    /// the instrument EEPROM kept on the gantry X board (slot map in Eeprom).
    /// </summary>
    public class GantryXYZModule : BlueJayModuleBase
    {
        private const int c_gantryLogLength = 20;

        private ThermalCyclerModule m_thermalCycler;

        public GantryXYZModule(ICANCommunication communication, ThermalCyclerModule thermalCycler)
            : base(communication, new byte[] { (byte)DeviceID.GantryX, (byte)DeviceID.GantryY, (byte)DeviceID.GantryZ })
        {
            m_name = ModuleName.GANTRY_XYZ;
            m_imagePath = "Images.GantryXYZModule_20x20.png";
            m_thermalCycler = thermalCycler;
        }

        #region Properties
        public Configuration Configuration { get; set; }

        public AutoTeachingInfo AutoTeachingInfo { get; set; }

        /// <summary>
        /// Station the next SafeGoto moves to; set by the caller before the move.
        /// </summary>
        public DeckStation GotoLocation { get; set; }

        /// <summary>
        /// Steps per millimetre of each axis, from the calibration.
        /// </summary>
        public double X_Resolution
        {
            get { return GantryCalibration.XResolution; }
        }

        public double Y_Resolution
        {
            get { return GantryCalibration.YResolution; }
        }

        public double Z_Resolution
        {
            get { return GantryCalibration.ZResolution; }
        }

        public int MinX
        {
            get { return GantryCalibration.MinX; }
        }

        public int MinY
        {
            get { return GantryCalibration.MinY; }
        }

        private GantryCalibration GantryCalibration
        {
            get
            {
                if (Calibration == null)
                {
                    throw ErrorResources.GetSystemException("No calibration file is loaded.");
                }

                if (Calibration.GantryCalibration == null)
                {
                    throw ErrorResources.GetSystemException("Invalid configuration. Unable to find gantry calibration");
                }

                return Calibration.GantryCalibration;
            }
        }
        #endregion

        #region Module overrides
        public override void Initialize()
        {
        }

        public override double GetDimensionResolution(ModuleDimension dimension)
        {
            switch (dimension)
            {
                case ModuleDimension.Gantry_X: return X_Resolution;
                case ModuleDimension.Gantry_Y: return Y_Resolution;
                case ModuleDimension.Gantry_Z: return Z_Resolution;
                default: throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
            }
        }

        /// <summary>
        /// Reads the gantry settings kept in the EEPROM into the calibration: tips-on current
        /// limit, Z coefficient, taught positions, illegal zones and layout version.
        /// </summary>
        public override bool UpdateCalibrationSettingsFromEeprom(bool isAutoUpdate)
        {
            m_isUpdateCalibrationFromEepromSuccess = true;

            try
            {
                ShowDebugMessage("Update calibration settings from EEPROM for Gantry");
                GantryCalibration.TipsOnCurrentLimit = ReadEepromInteger(Eeprom.GANTRY_TIPS_ON_CURRENT_LIMIT, true);
                GantryCalibration.ZCoefficient = ReadEepromInteger(Eeprom.GANTRY_Z_COEFFICIENT, true);
                UpdateTeachAreaToCalibration();
                UpdateIllegalZoneToCalibration();
                ReadLayoutVersion();
            }
            catch (Exception ex)
            {
                m_isUpdateCalibrationFromEepromSuccess = false;
                ShowDebugMessage("Update Gantry calibration from EEPROM failed :-" + ex.ToString());
            }

            return m_isUpdateCalibrationFromEepromSuccess;
        }

        public override bool WriteCalibrationToEeprom()
        {
            m_isWriteCalibrationToEepromSuccess = true;

            try
            {
                ShowDebugMessage("Write calibration settings to EEPROM for Gantry");
                WriteTeachPoint(Eeprom.GANTRY_TIPS_ON_CURRENT_LIMIT, GantryCalibration.TipsOnCurrentLimit);
                WriteTeachPoint(Eeprom.GANTRY_Z_COEFFICIENT, Convert.ToInt32(GantryCalibration.ZCoefficient));
            }
            catch (Exception ex)
            {
                m_isWriteCalibrationToEepromSuccess = false;
                ShowDebugMessage("Write Gantry Calibration value to EEPROM failed :-" + ex.ToString());
            }

            return m_isWriteCalibrationToEepromSuccess;
        }

        /// <summary>
        /// Stops the three axes (one try each), then resets communication.
        /// </summary>
        public override bool Abort()
        {
            bool result = base.Abort();

            try
            {
                MaxRetry = 0;
                Stop(Dimension.Z);
                Stop(Dimension.X);
                Stop(Dimension.Y);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogData(new LogData
                {
                    Class = LogDataType.Warning,
                    Description = String.Format("{0} - {1}", Name, ex.ToString())
                });
                result = false;
            }
            finally
            {
                MaxRetry = 3;
            }

            ResetCommunication();
            return result;
        }

        public override void FirmwareErrorHandler(byte deviceID)
        {
            try
            {
                List<CANData> canLogs = RetrieveCANLog(deviceID, c_gantryLogLength);
                foreach (CANData canLog in canLogs)
                {
                    ShowDebugMessage2(String.Format("DataLog: >>{0}", Agilent.Common.Compact.IO.Codec.CANCodec.FormatCANLog(canLog)));
                }

                String version = String.Empty;
                GetFirmwareVersion(deviceID, out version);
                ShowDebugMessage2(String.Format("Module:{0}, MotorStatus:{1}, FirmwareVersion:{2}",
                                                ModuleName.ModuleDictionary[deviceID], GetMotorStatus(GetDimension(deviceID)), version));
            }
            catch (Exception ex)
            {
                ShowDebugMessage2(String.Format("{0}, Failed at firmware error handler : {1}", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"), ex.ToString()));
            }
        }

        protected override void Execute()
        {
            throw ErrorResources.GetSystemException("Cannot execute the undefined operation!");
        }
        #endregion

        #region Motion
        /// <summary>
        /// Aligns the brushless motor of an axis to its rotor; needed once before Homing.
        /// </summary>
        public void Commutation(Dimension dimension)
        {
            CommandHandshake(GetDeviceID(dimension), null, CommunicationConstants.Commutation, Command.SETVAR);
        }

        /// <summary>
        /// Homes one axis; Dimension.All homes Z (pipettor up) first, then X, then Y.
        /// </summary>
        public void Homing(Dimension dimension)
        {
            if (dimension == Dimension.All)
            {
                Homing(Dimension.Z);
                Homing(Dimension.X);
                Homing(Dimension.Y);
                return;
            }

            CommandHandshake(GetDeviceID(dimension), null, CommunicationConstants.Homing, Command.SETVAR);
        }

        /// <summary>
        /// Homes Y only when it will not run into the thermal cycler: with isCheckThermalCycler
        /// set, a gantry standing in zone B (over the thermal cycler) refuses Y homing.
        /// </summary>
        public void SafeHoming(Dimension dimension, bool isCheckThermalCycler)
        {
            if (dimension == Dimension.Y && isCheckThermalCycler && !Calibration.IgnoreSafetyLogic
                && GetZone(GetAllAxesLocation()) == ZoneType.ZoneB)
            {
                throw ErrorResources.GetSystemException(ErrorResources.SAFEHOME_UNABLE_TO_HOME_Y);
            }

            Homing(dimension);
        }

        /// <summary>
        /// Homes the whole gantry: Z first so the pipettor is lifted, then X, then Y.
        /// </summary>
        public void Home()
        {
            foreach (Dimension dimension in new[] { Dimension.Z, Dimension.X, Dimension.Y })
            {
                Commutation(dimension);
                SafeHoming(dimension, true);
            }
        }

        /// <summary>
        /// Moves an axis to an absolute position in steps.
        /// </summary>
        public void Goto(Dimension dimension, int steps)
        {
            byte[] payload = BitConverter.GetBytes(steps);
            Array.Reverse(payload);

            CommandHandshake(GetDeviceID(dimension), payload, CommunicationConstants.GotoAbsolutePosition, Command.SETVAR);
        }

        /// <summary>
        /// Moves an axis by a number of steps in the given direction.
        /// </summary>
        public void Move(Dimension dimension, int steps, ClockDirection clockDirection)
        {
            CommandHandshake(GetDeviceID(dimension), CANUtility.GetPayloadBytes(steps, clockDirection), CommunicationConstants.MoveNumberOfStepsWithDirection, Command.SETVAR);
        }

        public void Stop(Dimension dimension)
        {
            CommandHandshake(GetDeviceID(dimension), null, CommunicationConstants.Stop, Command.SETVAR);
        }

        /// <summary>
        /// Moves X then Y to a position after the safety checks of CheckSafeMove.
        /// </summary>
        public void SafeGoto(int x, int y)
        {
            CheckSafeMove(x, y);
            Goto(Dimension.X, x);
            Goto(Dimension.Y, y);
        }

        /// <summary>
        /// Moves one axis after the safety checks of CheckSafeMove for the resulting position.
        /// </summary>
        public void SafeGoto(Dimension dimension, int steps)
        {
            Point position = GetAllAxesLocation();
            switch (dimension)
            {
                case Dimension.X: CheckSafeMove(steps, position.Y); break;
                case Dimension.Y: CheckSafeMove(position.X, steps); break;
                case Dimension.Z: CheckSafeMove(position.X, position.Y); break;
                default: throw ErrorResources.GetSystemException(ErrorResources.GANTRY_ALL_DIRECTION_NOTSUPPORTED);
            }

            Goto(dimension, steps);
        }

        /// <summary>
        /// Moves Z of the given device with the next synchronised start broadcast (see
        /// PipetteModule.DynamicTipsMovement). The payload is the direction, the steps (4 bytes)
        /// and the delay in ms (2 bytes), big-endian.
        /// </summary>
        public HandshakeResult SyncMoveThreading(byte deviceID, int steps, ClockDirection clockDirection, int delay)
        {
            byte[] stepBytes = BitConverter.GetBytes(steps);
            byte[] delayBytes = BitConverter.GetBytes(delay);
            Array.Reverse(stepBytes);

            byte[] payload = new byte[7];
            payload[0] = (byte)clockDirection;
            Array.Copy(stepBytes, 0, payload, 1, 4);
            payload[5] = delayBytes[1];
            payload[6] = delayBytes[0];

            return CommandHandshakeThreading(deviceID, payload, (byte)PipetteCommandID.SynchronizeMove, Command.SETVAR);
        }

        /// <summary>
        /// Sets the Z current limit for pressing on the given number of tips.
        /// </summary>
        public void SetTipsOnForce(int numberOfTips)
        {
            SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.MotorCurrentLimit, GantryCalibration.TipsOnCurrentLimit * numberOfTips);
        }

        /// <summary>
        /// Presses Z down until the current limit set by SetTipsOnForce stops it.
        /// </summary>
        public void InstrumentTipsOn()
        {
            CommandHandshake(BlueJayFirmwareConstants.GantryBrushlessMotorZ, null, (byte)GeniusWaveAPI.C_WAV_CMD_FIND_MOTOR_HARD_STOP, Command.SETVAR);
        }

        public void ResetDefaultParam(Dimension dimension)
        {
            CommandHandshake(GetDeviceID(dimension), null, (byte)PipetteCommandID.ResetDefaultParam, Command.SETVAR);
        }

        public void MotorRotationCount(Dimension dimension, MotorRotationCountOption option)
        {
            byte[] payload = new byte[] { Convert.ToByte(option) };
            CommandHandshake(GetDeviceID(dimension), payload, CommunicationConstants.BLDMEncoderCounter, Command.SETVAR);
        }

        public BLDCMotorState GetMotorStatus(Dimension dimension)
        {
            CANData result = CommandHandshake(GetDeviceID(dimension), null, CommunicationConstants.GetMotorState, Command.GETVAR);
            return (BLDCMotorState)result.DataBytes[0];
        }

        public int GetCurrentAxisLocation(Dimension dimension)
        {
            return BitConverter.ToInt32(ReadTuning(GetDeviceID(dimension), GantryTuning.MOTOR_POSITION), 0);
        }

        public Point GetAllAxesLocation()
        {
            return new Point(GetCurrentAxisLocation(Dimension.X), GetCurrentAxisLocation(Dimension.Y), GetCurrentAxisLocation(Dimension.Z));
        }

        public int ReadMaxMotorRange(Dimension dimension)
        {
            return BitConverter.ToInt32(ReadTuning(GetDeviceID(dimension), (byte)GeniusWaveTuning.WAVE_MotorMaxPosition), 0);
        }

        public int ReadMinMotorRange(Dimension dimension)
        {
            return BitConverter.ToInt32(ReadTuning(GetDeviceID(dimension), (byte)GeniusWaveTuning.WAVE_MotorMinPosition), 0);
        }

        public int GetGantryMaxX()
        {
            return ReadMaxMotorRange(Dimension.X);
        }

        public int GetGantryMaxY()
        {
            return ReadMaxMotorRange(Dimension.Y);
        }
        #endregion

        #region EEPROM
        /// <summary>
        /// Writes a 4-byte integer into an EEPROM slot (teach points and other integer settings).
        /// </summary>
        public void WriteTeachPoint(int index, int value)
        {
            byte[] data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            Eeprom_Write((byte)DeviceID.GantryX, index, data);
        }

        public void WriteEepromFloat(int index, float value)
        {
            byte[] data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            Eeprom_Write((byte)DeviceID.GantryX, index, data);
        }

        /// <summary>
        /// Writes a string 4 characters a slot, from index on.
        /// </summary>
        public void WriteEepromString(int index, string value)
        {
            byte[] text = Encoding.ASCII.GetBytes(value);
            for (int offset = 0; offset < text.Length; offset += 4)
            {
                byte[] data = new byte[4];
                Array.Copy(text, offset, data, 0, Math.Min(4, text.Length - offset));
                Array.Reverse(data);
                Eeprom_Write((byte)DeviceID.GantryX, index + offset / 4, data);
            }
        }

        /// <summary>
        /// Reads the 4 bytes of a slot in host order. With isThrowException false a failed read
        /// gives null.
        /// </summary>
        public byte[] ReadEepromByte(int index, bool isThrowException)
        {
            try
            {
                byte[] data = new byte[4];
                Array.Copy(Eeprom_Read((byte)DeviceID.GantryX, index), data, 4);
                return data;
            }
            catch (Exception ex)
            {
                if (isThrowException)
                {
                    throw;
                }

                ShowDebugMessage(String.Format("Read EEPROM {0} failed :-{1}", index, ex.Message));
                return null;
            }
        }

        public int ReadEepromInteger(int index, bool isThrowException)
        {
            byte[] data = ReadEepromByte(index, isThrowException);
            return data == null ? 0 : BitConverter.ToInt32(data, 0);
        }

        public float ReadEepromFloat(int index)
        {
            return ReadEepromFloat(index, true);
        }

        public float ReadEepromFloat(int index, bool isThrowException)
        {
            byte[] data = ReadEepromByte(index, isThrowException);
            return data == null ? 0f : BitConverter.ToSingle(data, 0);
        }

        /// <summary>
        /// Reads a string written by WriteEepromString from the given slots.
        /// </summary>
        public string ReadEepromString(List<int> indexes, bool isThrowException)
        {
            StringBuilder text = new StringBuilder();
            foreach (int index in indexes)
            {
                byte[] data = ReadEepromByte(index, isThrowException);
                if (data == null)
                {
                    return string.Empty;
                }

                text.Append(Encoding.ASCII.GetString(data, 0, data.Length));
            }

            return text.ToString().Replace("\0", "");
        }

        /// <summary>
        /// Stamps a preventive maintenance slot with today's date (UTC ticks as a float).
        /// </summary>
        public void SetCOCDate(int index)
        {
            WriteEepromFloat(index, DateTime.UtcNow.Ticks);
        }

        /// <summary>
        /// Reads the instrument's layout version into the calibration and configuration, and hands
        /// that layout's teaching info (Layout.xml) to the gantry and its barcode stations to the
        /// configuration. A version the layout file does not define is refused.
        /// </summary>
        public void ReadLayoutVersion()
        {
            int layoutVersion = ReadEepromInteger(Eeprom.LAYOUT_VERSION, true);

            if (Calibration != null)
            {
                Calibration.LayoutVersion = layoutVersion;
            }

            if (Configuration != null)
            {
                Configuration.LayoutVersion = layoutVersion;
            }

            AutoTeachingInfo = null;
            LayoutInfo layoutInfo = LayoutManager.GetLayoutInfo(layoutVersion);
            AutoTeachingInfo = layoutInfo.AutoTeachingInfo;

            if (Configuration != null)
            {
                Configuration.BarcodeInfo = layoutInfo.BarcodeInfo;
            }
        }

        /// <summary>
        /// Reads the four zones (A to D, six slots each: start X Y Z, end X Y Z) from the EEPROM
        /// into the calibration.
        /// </summary>
        public void UpdateIllegalZoneToCalibration()
        {
            try
            {
                List<Zone> zones = new List<Zone>();
                ZoneType[] zoneTypes = new[] { ZoneType.ZoneA, ZoneType.ZoneB, ZoneType.ZoneC, ZoneType.ZoneD };
                for (int i = 0; i < zoneTypes.Length; i++)
                {
                    int index = Eeprom.ZONE_A_START_X + (i * 6);
                    zones.Add(new Zone
                    {
                        ZoneType = zoneTypes[i],
                        Start = new Point(ReadEepromInteger(index, true), ReadEepromInteger(index + 1, true), ReadEepromInteger(index + 2, true)),
                        End = new Point(ReadEepromInteger(index + 3, true), ReadEepromInteger(index + 4, true), ReadEepromInteger(index + 5, true))
                    });
                }

                Calibration.Zone = zones;
            }
            catch (Exception ex)
            {
                ShowDebugMessage(ex.ToString());
                throw ErrorResources.GetSystemException(ErrorResources.FAIL_UPDATE_ILLEGAL_ZONE);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Reads the taught position (X, Y, Z distance from home) of each calibration teach area
        /// from its three EEPROM slots: station n (ThermalCycler = 1 ... TubeHolder = 15, the
        /// DeckStation order) starts at Eeprom.TEACHAREA_THERMAL_CYCLER_HOMEX + 3 (n - 1).
        /// </summary>
        private void UpdateTeachAreaToCalibration()
        {
            foreach (TeachArea area in Calibration.TeachArea.OfType<TeachArea>())
            {
                if (!Enum.IsDefined(typeof(DeckStation), area.Module ?? string.Empty))
                {
                    continue;
                }

                DeckStation station = (DeckStation)Enum.Parse(typeof(DeckStation), area.Module);
                if (station < DeckStation.ThermalCycler || station > DeckStation.TubeHolder)
                {
                    continue;
                }

                int index = Eeprom.TEACHAREA_THERMAL_CYCLER_HOMEX + (3 * (station - DeckStation.ThermalCycler));
                area.HomeX = ReadEepromInteger(index, true);
                area.HomeY = ReadEepromInteger(index + 1, true);
                area.DistanceFromHomeZ = ReadEepromInteger(index + 2, true);
            }
        }

        private byte GetDeviceID(Dimension dimension)
        {
            switch (dimension)
            {
                case Dimension.X: return (byte)DeviceID.GantryX;
                case Dimension.Y: return (byte)DeviceID.GantryY;
                case Dimension.Z: return (byte)DeviceID.GantryZ;
                case Dimension.All: throw ErrorResources.GetSystemException(ErrorResources.GANTRY_ALL_DIRECTION_NOTSUPPORTED);
                default: throw ErrorResources.GetSystemException(ErrorResources.GANTRY_DIRECTION_NOTSUPPORTED);
            }
        }

        private Dimension GetDimension(byte deviceID)
        {
            switch (deviceID)
            {
                case (byte)DeviceID.GantryX: return Dimension.X;
                case (byte)DeviceID.GantryY: return Dimension.Y;
                case (byte)DeviceID.GantryZ: return Dimension.Z;
                default: throw ErrorResources.GetSystemException(ErrorResources.GANTRY_DIRECTION_NOTSUPPORTED);
            }
        }

        /// <summary>
        /// The first calibration zone holding the X/Y position (bounds inclusive), else
        /// ZoneUndefined.
        /// </summary>
        private ZoneType GetZone(Point position)
        {
            foreach (Zone zone in Calibration.Zone)
            {
                if (zone.Start != null && zone.End != null
                    && position.X >= zone.Start.X && position.X <= zone.End.X && position.Y >= zone.Start.Y && position.Y <= zone.End.Y)
                {
                    return zone.ZoneType;
                }
            }

            return ZoneType.ZoneUndefined;
        }

        /// <summary>
        /// Checks a move to x/y: the target must not be short of MinX/MinY, and unless the
        /// calibration ignores safety logic, the thermal cycler must be homed and its lid open
        /// (lid X at home) before the gantry enters zone B over it.
        /// </summary>
        private void CheckSafeMove(int x, int y)
        {
            if (x < MinX)
            {
                throw ErrorResources.GetSystemException(ErrorResources.LESS_THAN_X_MIN);
            }

            if (y < MinY)
            {
                throw ErrorResources.GetSystemException(ErrorResources.LESS_THAN_Y_MIN);
            }

            if (Calibration.IgnoreSafetyLogic)
            {
                return;
            }

            if (GetZone(new Point(x, y, 0)) != ZoneType.ZoneB && GotoLocation != DeckStation.ThermalCycler)
            {
                return;
            }

            if (m_thermalCycler == null)
            {
                throw ErrorResources.GetSystemException(ErrorResources.THERMAL_NULL_OF_GANTRY);
            }

            StepperMotorState lidX = m_thermalCycler.GetMotorStatus(SteppperMotorDimension.X);
            StepperMotorState lidZ = m_thermalCycler.GetMotorStatus(SteppperMotorDimension.Z);

            if (lidX == StepperMotorState.Initial || lidZ == StepperMotorState.Initial)
            {
                throw ErrorResources.GetSystemException(ErrorResources.THERMAL_CYCLER_NOT_INITIALIZE);
            }

            if (lidX != StepperMotorState.Home)
            {
                throw ErrorResources.GetSystemException(ErrorResources.SAFEMOVE_FAIL_LID_BLOCKING);
            }
        }
        #endregion
    }
}
