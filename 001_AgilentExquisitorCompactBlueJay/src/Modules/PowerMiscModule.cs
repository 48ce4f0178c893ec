/*
 * Drives the power and miscellaneous board over CAN. Each frame this class builds for the board
 * goes through CommandHandshake to one device ID: SETVAR frames for outputs, PWM duty cycles and
 * reboot, and GETVAR frames for input pins and tip sensing. Higher-level features build on those
 * primitives. LED colours come from a calibration colour table that is filled with defaults
 * whenever a calibration is assigned, and the door lock state is read from input bits and cached
 * in a field. For tip detection the gantry is positioned first; a worker thread then runs the
 * blocking sense request while the calling thread sweeps the Y axis, and the two meet at Join with
 * the result left in a shared field. The auto-teach search repeats that sweep at stepped Z heights
 * and reports the found position through a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.IO.Codec;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.RetryManager;
using Agilent.Exquisitor.Compact.BlueJay.AutoTeach;

namespace Agilent.Exquisitor.Compact.BlueJay.Modules
{
    /// <summary>
	/// Class implementing the power and miscellaneous module, which controls the LED,
	/// UV light, door lock, door sensors and tip sensing.
	/// </summary>
	public class PowerMiscModule : BlueJayModuleBase
    {
        /// <summary>
        /// Needed by the tip-detection paths and read only through the Gantry property, which
        /// throws while this is null.
        /// </summary>
        private GantryXYZModule m_gantry;
        /// <summary>
        /// Backing store for Calibration; the property setter also seeds default LED colours into
        /// whatever object is assigned.
        /// </summary>
        private Calibration m_calibration;
        /// <summary>
        /// Sensing duration handed to the DetectTips worker thread, whose entry method takes no
        /// arguments; both detection methods set it before starting the thread.
        /// </summary>
        private int m_milliseconds;
        /// <summary>
        /// Y-axis maximum speed that RestoreGantrySpeed writes back to the gantry tuning.
        /// </summary>
        private uint m_defaultYSpeed;
        /// <summary>
        /// Written by the worker thread in StartDetectTips and read by the caller after Join; it is
        /// reset to null before each run, so a failed sense returns null rather than the previous
        /// result.
        /// </summary>
        private byte[] m_detectedTipsResult;

        /// <summary>
        /// Cached lock state, refreshed by GetDoorStatus and QueryLockState; SafeLockDoor and
        /// SafeUnlockDoor decide from this value right after querying.
        /// </summary>
        private LockStatusOfInstrumentDoor m_instrumentDoorLockState;   //Instrument Door State

        /// <summary>
        /// Constructor for power and misc channels.
        /// </summary>
        public PowerMiscModule(ICANCommunication communication)
            : base(communication, new byte[] { (byte)PowerMiscHandledDeviceID.POWER_MISC_DEVICE_ID_INITIAL })
        {
            /// initialize defaults
            m_name = "POWER_MISC";
            m_imagePath = @"Images.PowerMiscModule_20x20.png";
            m_isCoreModule = true;
        }

        /// <summary>
        /// Same defaults as the single-argument constructor, plus the gantry that tip detection
        /// requires.
        /// </summary>
        public PowerMiscModule(ICANCommunication communication, GantryXYZModule gantry)
            : base(communication, new byte[] { (byte)PowerMiscHandledDeviceID.POWER_MISC_DEVICE_ID_INITIAL })
        {
            /// initialize defaults
            m_name = "POWER_MISC";
            m_imagePath = @"Images.PowerMiscModule_20x20.png";
            Gantry = gantry;
            m_isCoreModule = true;
        }

        /// <summary>
        /// Sets the same state as the two-argument constructor.
        /// </summary>
        public PowerMiscModule(ICANCommunication communication, GantryXYZModule gantry, ChillerModule chiller)
            : base(communication, new byte[] { (byte)PowerMiscHandledDeviceID.POWER_MISC_DEVICE_ID_INITIAL })
        {
            /// initialize defaults
            m_name = "POWER_MISC";
            m_imagePath = @"Images.PowerMiscModule_20x20.png";
            Gantry = gantry;
            m_isCoreModule = true;
        }

        /// <summary>
        /// Gets the gantry module required to control this module.
        /// </summary>
        public GantryXYZModule Gantry
        {
            // Throws instead of returning null, so every gantry-dependent method fails at once
            // with a system exception when no gantry was supplied.
            get
            {
                // If there is no reference to a gantry throw exception.
                if (m_gantry == null)
                {
                    throw ErrorResources.GetSystemException("No Gantry module found in power misc module.");
                }
                return m_gantry;
            }
            set
            {
                m_gantry = value;
            }
        }

        /// <summary>
        /// Sets/Gets the arm calibration
        /// </summary>
        public override Agilent.Exquisitor.Compact.BlueJay.Calibration Calibration
        {
            get
            {
                return m_calibration;
            }
            // Assigning also runs GetDefaultColor, which fills an empty colour table. Assigning
            // null ends with a fresh Calibration object, because GetDefaultColor assigns a new one
            // back through this setter.
            set
            {
                m_calibration = value;
                GetDefaultColor();
            }
        }

        /// <summary>
        /// Reading this does not query the board, and setting it only changes the cache; call
        /// QueryLockState or GetDoorStatus for a fresh value.
        /// </summary>
        public LockStatusOfInstrumentDoor InstrumentDoorLockState
        {
            get
            {
                return m_instrumentDoorLockState;
            }
            set 
            {
                m_instrumentDoorLockState = value;
            }
        }

        /// <summary>
        /// Listener raised through OnUpdateAutoTeachData; AutoSearchTipSenseLocation uses it to
        /// hand over the found teach point.
        /// </summary>
        public Action<AutoTeachUpdateData> UpdateAutoTeachData { get; set; }

        public override void Initialize()
        {
        }

        protected override void Execute()
        {
        }

        public override bool Abort()
        {
            return base.Abort();
        }

        /// <summary>
        /// Diagnostic dump for deviceID: prints up to the last 20 logged CAN frames, then the
        /// firmware version and tick count. Failures inside the try are logged and printed here
        /// rather than propagated to the caller.
        /// </summary>
        public override void FirmwareErrorHandler(byte deviceID)
        {
            try
            {
                List<CANData> dataLog = RetrieveCANLog(deviceID, 20);
                // Walks the list from the highest index down, so entries print in reverse of their
                // stored order.
                for (int i = dataLog.Count - 1; i >= 0; i--)
                {
                    CANData data = dataLog[i];
                    ShowDebugMessage2(String.Format("DataLog: >>{0}", CANCodec.FormatCANLog(data)));
                    
                }
                string firmwareVersion=string.Empty;
                GetFirmwareVersion(deviceID, out firmwareVersion);
                uint ticks = GetFirmwareTicksActionStatus(deviceID);
                ShowDebugMessage2(string.Format("PowerModule:{0}, FirmwareVersion:{1}, FirmwareTicks:{2}",
                    deviceID.ToString("X2"), firmwareVersion, ticks));
            }
            catch (Exception e)
            {
                Logger.Instance.LogData(new LogData()
                {
                    Class = LogDataType.Error,
                    Description = String.Format("{0}, Failed at firmware error handler : {1}",
                    Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"),
                    e.Message),
                    Operation = CurrentOperationID,
                    Process = CurrentProcessName
                });
                ShowDebugMessage2(String.Format("{0}, Failed at firmware error handler : {1}",
                    Agilent.Exquisitor.Compact.Infrastructure.SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"), e.ToString()));
            }
        }

        /// <summary>
        /// Get the resolution of the specified dimension of the specified module.
        /// </summary>
        /// <param name="dimension">Specifies the dimension (i.e. X, Y, Z etc...)</param>
        /// <returns>Resolution in steps per mm or degree</returns>
        public override double GetDimensionResolution(ModuleDimension dimension)
        {
            // Throws for every dimension; no resolution is provided by this module.
            throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
        }

        /// <summary>
        /// Only checks that a calibration with a PowerMisc section is loaded, then reports success;
        /// no EEPROM frame is sent by this method.
        /// </summary>
        public override bool UpdateCalibrationSettingsFromEeprom(bool isAutoUpdate)
        {
            if(Calibration == null)
            {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }

            if (Calibration.PowerMiscCalibration == null)
            {
                throw ErrorResources.GetSystemException("Invalid calibration file.");
            }

            LogData logData = new LogData();
            logData.Area = LogArea.Hardware;
            logData.Class = LogDataType.Information;
            logData.Operation = this.CurrentOperationID;
            m_isUpdateCalibrationFromEepromSuccess = true;

            return m_isUpdateCalibrationFromEepromSuccess;
        }

        public override bool WriteCalibrationToEeprom()
        {
            // Reports success without sending anything to the board.
            m_isWriteCalibrationToEepromSuccess = true;
            return m_isWriteCalibrationToEepromSuccess;
        }

        /// <summary>
        /// Frame layout: byte 0 is the PWM channel, byte 1 the direction, and bytes 2 and 3 the
        /// duty cycle times 100 as a big-endian 16-bit value.
        /// </summary>
        public void PWMConfig(PowerDeviceId nDeviceId, ClockDirection direction, float dutyCycle)
        {
            // Scales percent to hundredths, so 50.0 becomes 5000 (0x1388).
            int setDCValue = Convert.ToInt32(dutyCycle * 100);
            byte[] dcValue = BitConverter.GetBytes(setDCValue);
            // BitConverter gives little-endian bytes on the usual hosts, and reversing makes them
            // big-endian. For example, 5000 becomes {0x00, 0x00, 0x13, 0x88}, so indices 2 and 3
            // carry 0x13 then 0x88. Inputs above 655.35 lose their upper bits.
            Array.Reverse(dcValue);
            byte[] data = new byte[4];
            data[0] = (byte)nDeviceId;      // PWM ID
            data[1] = 0;                    // Direction (1-Clockwise, 0-Anti closewise)
            data[2] = dcValue[2];           // Duty cycle
            data[3] = dcValue[3];           // Duty cycle
            CommandHandshake((byte)PowerMiscChannels.POWER_MISC_DEVICE_ID_INITIAL,
                data, (byte)InputPort2.PWM_CONFIG, Command.SETVAR);
        }

        /// <summary>
        /// Sets all three LED channels in one 6-byte frame, each channel a big-endian unsigned
        /// 16-bit duty cycle in hundredths of a percent.
        /// </summary>
        public void LedPwmConfig(float rDutyCycle, float gDutyCycle, float bDutyCycle)
        {
            // Convert.ToUInt16 throws OverflowException for negative inputs or inputs above about
            // 655.35, so such values fail before anything is sent. For example, 65 gives 6500 =
            // 0x1964, which becomes {0x19, 0x64}.
            byte[] r_value = BitConverter.GetBytes(Convert.ToUInt16(rDutyCycle * 100f)).Reverse().ToArray();
            byte[] g_value = BitConverter.GetBytes(Convert.ToUInt16(gDutyCycle * 100f)).Reverse().ToArray();
            byte[] b_value = BitConverter.GetBytes(Convert.ToUInt16(bDutyCycle * 100f)).Reverse().ToArray();

            // The resulting byte order is R high, R low, G high, G low, B high, B low.
            byte[] data = r_value.Concat(g_value).Concat(b_value).ToArray();

            CommandHandshake((byte)PowerMiscChannels.POWER_MISC_DEVICE_ID_INITIAL,
                data, (byte)InputPort2.PWM_RGB_CONFIG, Command.SETVAR);
        }

        /// <summary>
        /// Output pin configuration status. 
        /// 1: Output Pin configured as Output Mode - Set Output State Only 
        /// 0: Output Pin not configured - No operation
        /// </summary>
        /// <param name="outputPinMask"></param>
        /// <param name="outputPinState">
        /// Output Pin State	Data
        /// Output Pin OFF - 0x00
        /// Output Pin ON - 0xFF
        /// </param>
        public void IoOutput(byte outputPinMask, byte outputPinState)
        {
            // The mask selects which pins the state byte applies to, as the summary above
            // describes.
            CommandHandshake((byte)PowerMiscChannels.POWER_MISC_DEVICE_ID_INITIAL,
                new byte[] { outputPinMask, outputPinState }, (byte)InputPort2.IO_OUTPUT, Command.SETVAR);
        }

        /// <summary>
        /// Typed overload: for the pins in the mask, true maps to 0xFF and false to 0x00.
        /// </summary>
        public void IoOutput(IoOutputPin outputPinMask, bool outputPinState)
        {
            CommandHandshake((byte)PowerMiscChannels.POWER_MISC_DEVICE_ID_INITIAL,
                new byte[] { (byte)outputPinMask, (byte)(outputPinState ? 0xFF : 0x00) }, (byte)InputPort2.IO_OUTPUT, Command.SETVAR);
        }

        /// <summary>
        /// Sends the mask as a GETVAR on the first input port. It returns true if any masked bit is
        /// set in the first reply byte; for a single-pin mask that is just that pin's level.
        /// </summary>
        public bool IoInput(IoInputPin inputPinMask)
        {
            byte inputpin = (byte)inputPinMask;
            CANData fdbk = CommandHandshake((byte)PowerMiscChannels.POWER_MISC_DEVICE_ID_INITIAL,
                new byte[] { inputpin }, (byte)InputPort2.IO_INPUT, Command.GETVAR);
            return ((fdbk.DataBytes[0] & inputpin) != 0x00);
        }

        /// <summary>
        /// Raw variant that returns the whole reply, so callers can test several pins from one
        /// read, as GetDoorStatus does.
        /// </summary>
        public byte[] IoInput(byte inputPinMask)
        {
            CANData fdbk = CommandHandshake((byte)PowerMiscChannels.POWER_MISC_DEVICE_ID_INITIAL,
                new byte[] { inputPinMask }, (byte)InputPort2.IO_INPUT, Command.GETVAR);
            return fdbk.DataBytes;
        }

        /// <summary>
        /// Same test as IoInput(IoInputPin), but it reads the second input port through
        /// IO_INPUT_2Pin.
        /// </summary>
        public bool IoInput2(IoInput2Pin inputPinMask)
        {
            byte inputpin = (byte)inputPinMask;
            CANData fdbk = CommandHandshake((byte)PowerMiscChannels.POWER_MISC_DEVICE_ID_INITIAL,
                new byte[] { inputpin }, (byte)InputPort2.IO_INPUT_2Pin, Command.GETVAR);
            return ((fdbk.DataBytes[0] & inputpin) != 0x00);
        }

        public byte[] IoInput2(byte inputPinMask)
        {
            CANData fdbk = CommandHandshake((byte)PowerMiscChannels.POWER_MISC_DEVICE_ID_INITIAL,
                new byte[] { inputPinMask }, (byte)InputPort2.IO_INPUT_2Pin, Command.GETVAR);
            return fdbk.DataBytes;
        }

        /// <summary>
        /// Sends the low 16 bits of sensingTime in big-endian order, so 3000 ms becomes {0x0B,
        /// 0xB8}, and returns the reply bytes holding the sensed tips. The handshake waits for that
        /// reply, which is why PerformTipsDetection runs it on a worker thread while the gantry
        /// moves.
        /// </summary>
        public byte[] IoTipSense(int sensingTime)
        {
            byte[] time = BitConverter.GetBytes(sensingTime);
            Array.Reverse(time);
            byte[] data = new byte[] { time[2], time[3] };

            CANData fdbk = CommandHandshake((byte)PowerMiscChannels.POWER_MISC_DEVICE_ID_INITIAL,
                data, (byte)InputPort2.IO_TIP_SENSE, Command.GETVAR);

            return fdbk.DataBytes;
        }

        #region UV Light
        /// <summary>
        /// The UV light is driven through output pin 8.
        /// </summary>
        public void OnUVLight()
        {
            IoOutput(IoOutputPin.OUTPUT8, true);
        }

        public void OffUVLight()
        {
            IoOutput(IoOutputPin.OUTPUT8, false);
        }

        #endregion

        #region Door lock
        /// <summary>
        /// Drives output pin 2 without confirming the result; SafeLockDoor and SafeUnlockDoor wrap
        /// these calls with a read-back of the lock sensor.
        /// </summary>
        public void LockDoor()
        {
            IoOutput(IoOutputPin.OUTPUT2, true);
        }

        public void UnlockDoor()
        {
            IoOutput(IoOutputPin.OUTPUT2, false);
        }

        #endregion

        #region Teach Mode
        /// <summary>
        /// Teach mode maps to output pin 1.
        /// </summary>
        public void TeachModeEnable()
        {
            IoOutput(IoOutputPin.OUTPUT1, true);
        }

        public void TeachModeDisable()
        {
            IoOutput(IoOutputPin.OUTPUT1, false);
        }

        #endregion

        /// <summary>
        /// Set Led Red color.
        /// </summary>
        /// <param name="value">Value: 0 - 100, representing 0-100% duty cycle.</param>
        public void SetRValue(float value)
        {
            // Each single-channel setter goes through PWMConfig with its own PWM ID, so it changes
            // one colour and leaves the others alone, unlike LedPwmConfig.
            PWMConfig(PowerDeviceId.PWM_LED_R, ClockDirection.Clockwise, value);
        }

        /// <summary>
        /// Set Led Green color.
        /// </summary>
        /// <param name="value">Value: 0 - 100, representing 0-100% duty cycle.</param>
        public void SetGValue(float value)
        {
            PWMConfig(PowerDeviceId.PWM_LED_G, ClockDirection.Clockwise, value);
        }

        /// <summary>
        /// Set Led Blue color.
        /// </summary>
        /// <param name="value">Value: 0 - 100, representing 0-100% duty cycle.</param>
        public void SetBValue(float value)
        {
            PWMConfig(PowerDeviceId.PWM_LED_B, ClockDirection.Clockwise, value);
        }

        /// <summary>
        /// Set Led color to a color defined in the calibration.
        /// </summary>
        /// <param name="colorName"></param>
        public void SetColor(string colorName)
        {
            if (Calibration == null)
            {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }

            if (Calibration == null || Calibration.PowerMiscCalibration == null || Calibration.PowerMiscCalibration.ColorRGB == null || Calibration.PowerMiscCalibration.ColorRGB.Count == 0)
            {
                throw ErrorResources.GetSystemException("Invalid calibration file.");
            }

            // Looks up the name exactly and case-sensitively and takes the first match; with the
            // default table, "Orange" sends 100, 65 and 0.
            WhiteLedRGB wlrgb = Calibration.PowerMiscCalibration.ColorRGB.FirstOrDefault(x => x.ColorName == colorName);
            // A null or empty name is rejected even if the table held an entry with that name, and
            // a name missing from the table also throws.
            if (string.IsNullOrEmpty(colorName) || wlrgb == null)
            {
                throw ErrorResources.GetSystemException("Invalid color name.");
            }
            LedPwmConfig(wlrgb.R, wlrgb.G, wlrgb.B);
        }

        /// <summary>
        /// To detect all (charged) tips on the positive sense probe.
        /// </summary>
        /// <returns>Return all tips sense (0 and 1) in the form of byte array.</returns>
        public byte[] DetectTips(int milliseconds)
        {
            // Blocks for the whole sensing call; the worker thread in StartDetectTips calls this.
            byte[] result = IoTipSense(milliseconds);
            return result;
        }

        public byte[] PerformTipsDetection()
        {
            // Uses a default sensing window of 3000 ms.
            return PerformTipsDetection(3000);
        }

        public byte[] PerformTipsDetection(int milliseconds)
        {
            return PerformTipsDetection(milliseconds, false);
        }

        /// <summary>
        /// Raises Z to 0, then moves the gantry to X (TipBox1 HomeX, or the current X when
        /// useCurrentXLocation is set) and to HomeY less 9 × YResolution, then lowers it to
        /// TipBox1's Z. The sense request runs on a worker thread while this thread sweeps Y, and
        /// Join waits for the result. Any exception is logged as a warning and the method returns
        /// whatever the worker stored, possibly null.
        /// </summary>
        public byte[] PerformTipsDetection(int milliseconds, bool useCurrentXLocation)
        {
            m_milliseconds = milliseconds;
            // Validates the gantry, the calibration and a duration above 500 ms, and returns the
            // TipBox1 teach area; any failure throws before the gantry moves.
            TeachArea area = TipsSenseValidation(milliseconds);
            int xLocation = area.HomeX;

            if (Calibration.TeachArea == null || Calibration.GantryCalibration == null || area == null)
            {
                throw ErrorResources.GetSystemException("Invalid calibration file.");
            }

            try
            {
                m_detectedTipsResult = null;
                // Z goes to 0 before the XY move and comes back down only after it.
                Gantry.Goto(Dimension.Z, 0);
                if (useCurrentXLocation)
                { 
                    // The gantry's present X replaces the teach-area X, so the sweep runs along
                    // the current position.
                    int currentX = Gantry.GetCurrentAxisLocation(Dimension.X);
                    xLocation = currentX;
                }
                // With HomeY 20000 and YResolution 100, for example, the sweep starts at Y =
                // 19100.
                Gantry.SafeGoto(xLocation, area.HomeY - (int)(9 * this.Calibration.GantryCalibration.YResolution));
                Gantry.Goto(Dimension.Z, area.DistanceFromHomeZ);
                Thread detectThread = new Thread(StartDetectTips);
                detectThread.Name = "DetectTips";
                // Registers the worker thread's name in the retry manager's filter list before the
                // thread starts.
                RetryManagerConfiguration.FilterThreadList.Add(detectThread.Name);
                detectThread.Start();
                // Runs on this thread while the sense request is in flight; it first waits 500 ms
                // so sensing is under way before Y moves.
                MoveGantryAcross(milliseconds);
                // Join waits for the worker, so m_detectedTipsResult holds its final value
                // afterwards. If MoveGantryAcross throws, control jumps to the catch without
                // joining, and the returned value may still be null while the worker keeps
                // sensing.
                detectThread.Join();
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(new LogData()
                {
                    Class = LogDataType.Warning,
                    Description = String.Format("{0} {1}.", "Tips detection fail.", ex.Message)
                });
            }
            return m_detectedTipsResult;
        }

        /// <summary>
        /// Follows the same sequence as PerformTipsDetection with caller-supplied start X, Y and Z
        /// and end Y, but with no TipBox1 validation; AutoSearchTipSenseLocation calls it at
        /// stepped Z heights. Nothing here checks milliseconds, while MoveGantryAcrossCustom sleeps
        /// milliseconds − 500, so callers pass more than 500.
        /// </summary>
        public byte[] PerformTipsDetectionCustom(int milliseconds, 
                                                 int startX, 
                                                 int startY, 
                                                 int startZ, 
                                                 int endY)
        {
            m_milliseconds = milliseconds;

            try
            {
                m_detectedTipsResult = null;
                Gantry.Goto(Dimension.Z, 0);
                Gantry.SafeGoto(startX, startY);
                Gantry.Goto(Dimension.Z, startZ);

                Thread detectThread = new Thread(StartDetectTips);
                detectThread.Name = "DetectTips";
                RetryManagerConfiguration.FilterThreadList.Add(detectThread.Name);
                detectThread.Start();
                MoveGantryAcrossCustom(milliseconds, endY);
                detectThread.Join();
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(new LogData()
                {
                    Class = LogDataType.Warning,
                    Description = String.Format("{0} {1}.", "Tips detection fail.", ex.Message)
                });
            }
            return m_detectedTipsResult;
        }

        public string TranslateTipsDetectionValue(byte[] data)
        {
            return TranslateTipsDetectionValue(data, true);
        }

        /// <summary>
        /// Decodes only data[0] into an 8-character string of 0s and 1s, least significant bit
        /// first, so 0x05 gives "10100000". A null array gives an empty string, and an empty array
        /// throws on the index.
        /// </summary>
        public string TranslateTipsDetectionValue(byte[] data, bool showLog)
        {
            if (data == null)
                return string.Empty;

            // Convert to binary array.
            BitArray binary = new BitArray(new byte[] { data[0] });
            string result = string.Empty;
            foreach (object obj in binary)
            {
                // Each BitArray element is a boxed bool, and Convert.ToSByte maps true to 1 and
                // false to 0.
                result += Convert.ToString(Convert.ToSByte(obj));
            }

            if (showLog == true)
            {
                Logger.Instance.Log(new LogData()
                {
                    Description = string.Format("Detected tips: {0}.", result)
                });
            }

            return result;
        }

        public override object Clone()
        {
            // The clone gets only the communication object; gantry and calibration are not carried
            // over, so its Gantry getter throws until one is assigned.
            return new PowerMiscModule(m_communication);
        }

        #region Instrument door control
        /// <summary>
        /// Report the instrument door status.
        /// </summary>
        /// <returns></returns>
        public InstrumentDoorStatus GetDoorStatus()
        {
            // A single read returns all the masked bits of the first port, so the closed and
            // locked tests below see the same snapshot.
            byte[] input = IoInput(Convert.ToByte(IoInputPin.INPUT1 | IoInputPin.INPUT2 | IoInputPin.INPUT3 | IoInputPin.INPUT5));	//Get both sensor value at the same time

            bool doorSensor2 = IoInput2(IoInput2Pin.DOOR_SENSE2);   //Get sensor value seperately
            
            byte firstbyte = input[0];

            // Closed needs both the INPUT2 and INPUT3 bits set and DOOR_SENSE2 on the second port
            // reading clear. With both bits set and DOOR_SENSE2 true, the door still reports as
            // open.
            bool IsClosed = (IsDoorClosed(firstbyte) && !doorSensor2);
            bool IsLocked = IsDoorLocked(firstbyte);

            // Also refreshes the cached lock state as a side effect, so InstrumentDoorLockState
            // reflects this read.
            if(IsLocked)
            {
                m_instrumentDoorLockState = LockStatusOfInstrumentDoor.Locked;
                if (IsClosed)
                    return InstrumentDoorStatus.ClosedLocked;
                else
                    return InstrumentDoorStatus.OpenedLocked;
            }
            else
            {

                m_instrumentDoorLockState = LockStatusOfInstrumentDoor.Unlocked;
                if (IsClosed)
                    return InstrumentDoorStatus.ClosedUnlocked;
                else
                    return InstrumentDoorStatus.OpenedUnlocked;
            }
        }

        /// <summary>
        /// Check if instrument door is closed.
        /// </summary>
        /// <returns></returns>
        public bool IsDoorClosed()
        {
            // Reads the first port with a raw mask and applies the same INPUT2-and-INPUT3 test as
            // GetDoorStatus, without the second-port sensor.
            byte[] input = IoInput(6);
            return IsDoorClosed(input[0]);
        }

        /// <summary>
        /// Check if instrument door is locked.
        /// </summary>
        /// <returns></returns>
        public bool IsDoorLocked()
        {
            // Reads with a raw mask, then applies the INPUT5 test that GetDoorStatus uses for the
            // locked state.
            byte[] input = IoInput(16);
            return IsDoorLocked(input[0]);

        }

        /// <summary>
        /// Check status of Door Sensor 1.
        /// </summary>
        /// <returns></returns>
        public bool GetDoorSensor1Input()
        {
            return IoInput(IoInputPin.INPUT2);
        }

        /// <summary>
        /// Check status of Door Sensor 2.
        /// </summary>
        /// <returns></returns>
        public bool GetDoorSensor2Input()
        {
            return IoInput(IoInputPin.INPUT3);
        }

        /// <summary>
        /// Check status of Door Lock Sense.
        /// </summary>
        /// <returns></returns>
        public bool GetDoorLockSenseInput()
        {
            return IoInput(IoInputPin.INPUT5);
        }

        /// <summary>
        /// Report the instrument waste door status.
        /// SENSE1       SENSE2
        /// 1                1                 WasteDoorClosed
        /// otherwise                          WasteDoorOpened
        /// </summary>
        /// <returns></returns>
        public WasteDoorStatus GetWasteDoorStatus()
        {
            // Returns Close only when both waste door sensors read set; every other combination,
            // including both clear, reports Opened. A failed read is printed and reported as
            // Unknown instead of throwing.
            try
            {
                bool IsSenseOne = IoInput2(IoInput2Pin.WASTE_DOOR_SENSE1);
                bool IsSenseTwo = IoInput2(IoInput2Pin.WASTE_DOOR_SENSE2);

                if (IsSenseOne && IsSenseTwo)
                {
                    return WasteDoorStatus.Close;
                }
                else if (!IsSenseOne && IsSenseTwo)
                {
                    return WasteDoorStatus.Opened;
                }
               return WasteDoorStatus.Opened;
            }
            catch (Exception ex)
            {
                ShowDebugMessage(ex.ToString());
                return WasteDoorStatus.Unknown;
            }
        }

        /// <summary>
        /// Returns true at once if the door is already locked. If it is unlocked, the method drives
        /// the lock output and polls QueryLockState until it reports Locked or DoorLockTimeout
        /// milliseconds pass, returning false on timeout. QueryLockState throws on a failed read,
        /// so such errors propagate rather than becoming false.
        /// </summary>
        public bool SafeLockDoor()
        {
            QueryLockState();

            if (m_instrumentDoorLockState == LockStatusOfInstrumentDoor.Locked)
                return true;

            if (m_instrumentDoorLockState == LockStatusOfInstrumentDoor.Unlocked)
            {
                // The lock output is switched before the calibration checks, so a missing
                // calibration throws after the lock command has already been sent.
                LockDoor();

                if (Calibration == null)
                {
                    throw ErrorResources.GetSystemException("No calibration file is loaded.");
                }

                if (Calibration.PowerMiscCalibration == null)
                {
                    throw ErrorResources.GetSystemException("Calibration file does not contain info for module {0}", Name);
                }

                // DoorLockTimeout is taken as milliseconds; the loop has no pause, so it sends
                // lock queries back to back until the deadline.
                TimeSpan timeout = new TimeSpan(0, 0, 0, 0, Calibration.PowerMiscCalibration.DoorLockTimeout);
                DateTime start = DateTime.Now;
                while (DateTime.Now.Subtract(start) < timeout)
                {
                    QueryLockState();
                    if (m_instrumentDoorLockState == LockStatusOfInstrumentDoor.Locked)
                        return true;

                }

                return false;        
            }
            return false;     
        }

        /// <summary>
        /// Unlike SafeLockDoor, this sends the unlock, waits once for DoorUnlockDelay milliseconds,
        /// and makes a single check instead of polling.
        /// </summary>
        public bool SafeUnlockDoor()
        {
            QueryLockState();

            if (m_instrumentDoorLockState == LockStatusOfInstrumentDoor.Unlocked)
                return true;
            if (m_instrumentDoorLockState == LockStatusOfInstrumentDoor.Locked)
            {
                UnlockDoor();

                if (Calibration == null)
                {
                    throw ErrorResources.GetSystemException("No calibration file is loaded.");
                }

                if (Calibration.PowerMiscCalibration == null)
                {
                    throw ErrorResources.GetSystemException("Calibration file does not contain info for module {0}", Name);
                }

                Thread.Sleep(Calibration.PowerMiscCalibration.DoorUnlockDelay);

                QueryLockState();
                return m_instrumentDoorLockState == LockStatusOfInstrumentDoor.Unlocked;
            }
            return false;
        }

        /// <summary>
        /// Sets the cached state from IsDoorLocked. On any failure it sets Unknown, logs the cause
        /// and rethrows wrapped, so callers never continue with a stale Locked or Unlocked value.
        /// </summary>
        public void QueryLockState()
        {
            try
            {
                if (IsDoorLocked())
                {
                    m_instrumentDoorLockState = LockStatusOfInstrumentDoor.Locked;
                }
                else
                {
                    m_instrumentDoorLockState = LockStatusOfInstrumentDoor.Unlocked;
                }
            }
            catch (Exception ex)
            {
                m_instrumentDoorLockState = LockStatusOfInstrumentDoor.Unknown;
                Logger.Instance.Log(new LogData()
                {
                    Class = LogDataType.Error,
                    Description = String.Format("Unknown LockStatusOfInstrumentDoor caused by {0}", ex.Message),
                });

                throw ErrorResources.GetSystemException("Unable to query lock status", ex);
            }
        }
        #endregion

        /// <summary>
        /// Sends 0 for all three channels in one frame.
        /// </summary>
        public void TurnOffLED()
        {
            LedPwmConfig(0, 0, 0);
        }

        /// <summary>
        /// Raises the callback only when a listener is set; otherwise the data is dropped.
        /// </summary>
        public void OnUpdateAutoTeachData(AutoTeachUpdateData autoTeachData)
        {
            if (UpdateAutoTeachData != null)
            {
                UpdateAutoTeachData(autoTeachData);
            }
        }

        /// <summary>
        /// Finds the tip-sense Z height relative to TipBox1 with a two-phase search. It starts from
        /// TipBox1's Z minus the configured offset and 3 × ZResolution; DOWN steps Z by one
        /// ZResolution per attempt until the sensor returns 0xFF. UP then steps back by ZResolution
        /// / 10 until the reading changes, and the last Z that still read 0xFF is reported. Each
        /// attempt is a full sweep through PerformTipsDetectionCustom, and if either phase uses up
        /// MaxRetry attempts, an error is logged and the search ends without reporting a point.
        /// </summary>
        public void AutoSearchTipSenseLocation(StationProperty TipDetectProperty)
        {
            TeachArea TBox_0 = PlateUtility.GetTeachArea(DeckStation.TipBox1, this.Calibration);
            TeachArea TipSenseTeachArea = PlateUtility.GetTeachArea(DeckStation.TipDetection, this.Calibration);
            int timeToDetectTips = 3000;
            int TipSenseX = TBox_0.HomeX + TipDetectProperty.X_OffsetFromTB1;
            // Uses the same 9 × YResolution offset as PerformTipsDetection; STORE_TEACHPOINT adds
            // it back.
            int TipSenseY = TBox_0.HomeY + TipDetectProperty.Y_OffsetFromTB1 - (int)(9 * this.Calibration.GantryCalibration.YResolution);
            int TipSenseZ = TBox_0.DistanceFromHomeZ - TipDetectProperty.Z_OffsetFromTB1 - (int)(this.Calibration.GantryCalibration.ZResolution * 3);
            // The sweep ends 81 × YResolution (18 + 63) past the offset home Y, the same span
            // MoveGantryAcross uses beyond HomeY.
            int endY = TBox_0.HomeY + TipDetectProperty.Y_OffsetFromTB1 + (int)(18 * this.Calibration.GantryCalibration.YResolution) + (int)(63 * this.Calibration.GantryCalibration.YResolution);
            bool keepLooping = true;
            byte[] tipSenseResult = new byte[2];
            ushort tipSenseResult2B = 0;
            int NewZ = 0;
            int j = 0;
            // Allows 20 attempts per phase unless UserPreference supplies
            // TipsSenseLocationMaxRetry.
            int MaxRetry = 20;

            if(this.Calibration != null && this.Calibration.UserPreference != null)
            {
                MaxRetry = this.Calibration.UserPreference.TipsSenseLocationMaxRetry;
            }

            TipDetectState doState = TipDetectState.DOWN;
            while (keepLooping)
            {
                switch (doState)
                {
                    case TipDetectState.DOWN:
                        Logger.Instance.LogData(new LogData()
                        {
                            Description = "------TipDetectState DOWN------",
                            Class = LogDataType.Debug
                        });

                        for (j = 0; j < MaxRetry; j++)
                        {
                            NewZ = TipSenseZ + (int)(j * this.Calibration.GantryCalibration.ZResolution);

                            tipSenseResult = PerformTipsDetectionCustom(timeToDetectTips,
                                                                             TipSenseX,
                                                                             TipSenseY,
                                                                             NewZ,
                                                                             endY);
                            // Reads the first two reply bytes as a ushort in host order, so on the
                            // usual little-endian hosts 0xFF means a first byte of 0xFF and a
                            // second of 0. A null result from a failed sweep makes this throw and
                            // ends the whole search with that exception.
                            tipSenseResult2B = BitConverter.ToUInt16(tipSenseResult, 0);

                            Logger.Instance.LogData(new LogData()
                            {
                                Description = string.Format("Attempt = {0}, New_Z = {1}, TipsDetectResult= {2}", j, NewZ, tipSenseResult2B),
                                Class = LogDataType.Debug
                            });

                            // With ZResolution 100 and a start of 5000, the attempts try 5000,
                            // 5100, 5200 and so on; if 5300 reads 0xFF, UP starts from there.
                            if (tipSenseResult2B == 0xFF)
                            {
                                doState = TipDetectState.UP;
                                TipSenseZ = NewZ;

                                Logger.Instance.LogData(new LogData()
                                {
                                    Description = string.Format("Down Stop at Attempt = {0}, New_Z = {1}, TipsDetectResult={2}", j, NewZ, tipSenseResult2B),
                                    Class = LogDataType.Debug
                                });

                                break;
                            }
                        }
                        // j reaches MaxRetry only when the loop ran out without a break, because
                        // break leaves j at the matching attempt.
                        if (j >= MaxRetry)
                        {
                            Logger.Instance.LogData(new LogData()
                            {
                                Description = "Error when searching downwards",
                                Class = LogDataType.Error
                            });
                            doState = TipDetectState.END;
                        }

                        break;

                    case TipDetectState.UP:
                        Logger.Instance.LogData(new LogData()
                        {
                            Description = "------TipDetectState UP------",
                            Class = LogDataType.Debug
                        });

                        for (j = 0; j < MaxRetry; j++)
                        {
                            // Uses finer steps: with ZResolution 100 each step is 10, so from 5300
                            // the attempts are 5300, 5290, 5280 and so on. The first attempt
                            // repeats the Z where DOWN stopped.
                            NewZ = TipSenseZ - (int)(j * (this.Calibration.GantryCalibration.ZResolution / 10));

                            tipSenseResult = PerformTipsDetectionCustom(timeToDetectTips,
                                                                             TipSenseX,
                                                                             TipSenseY,
                                                                             NewZ,
                                                                             endY);
                            tipSenseResult2B = BitConverter.ToUInt16(tipSenseResult, 0);

                            Logger.Instance.LogData(new LogData()
                            {
                                Description = string.Format("Attempt = {0}, New_Z = {1}, TipsDetectResult= {2}", j, NewZ, tipSenseResult2B),
                                Class = LogDataType.Debug
                            });

                            if (tipSenseResult2B != 0xFF)
                            {
                                doState = TipDetectState.STORE_TEACHPOINT;
                                // Adds one fine step back, which picks the last Z that still read
                                // 0xFF; if 5280 differs, TipSenseZ becomes 5290.
                                TipSenseZ = NewZ + (int)(this.Calibration.GantryCalibration.ZResolution / 10);

                                Logger.Instance.LogData(new LogData()
                                {
                                    Description = string.Format("Up Stop at Attempt = {0}, New_Z = {1}, TipsDetectResult={2}", j, NewZ, tipSenseResult2B),
                                    Class = LogDataType.Debug
                                });

                                break;
                            }
                        }
                        if (j >= MaxRetry)
                        {
                            Logger.Instance.LogData(new LogData()
                            {
                                Description = "Error when searching upwards",
                                Class = LogDataType.Error
                            });
                            doState = TipDetectState.END;
                        }

                        break;

                    case TipDetectState.STORE_TEACHPOINT:
                        Logger.Instance.LogData(new LogData()
                        {
                            Description = "------TipDetectState STORE_TEACHPOINT------",
                            Class = LogDataType.Debug
                        });

                        Logger.Instance.LogData(new LogData()
                        {
                            Description = string.Format("Found Barrel bottm at X = {0}, Y = {1}, Z={2}", TipSenseX, TipSenseY, TipSenseZ),
                            Class = LogDataType.Debug
                        });

                        TipSenseTeachArea.HomeX = TipSenseX;
                        // Adds back the 9 × YResolution offset that was subtracted from the start
                        // Y.
                        TipSenseTeachArea.HomeY = TipSenseY + (int)(9 * this.Calibration.GantryCalibration.YResolution);
                        // The reported Z is the found Z less DistanceBarrelToFilter.
                        TipSenseTeachArea.DistanceFromHomeZ = TipSenseZ - TipDetectProperty.DistanceBarrelToFilter;
                        // Hands the point to the listener with the SaveCalibration state; with no
                        // listener set, the point only appears in the debug log above.
                        this.OnUpdateAutoTeachData(new AutoTeachUpdateData()
                        {
                            Description = string.Format("X final = {0} , Y final = {1}, Z final = {2}, location = {3}", 
                                                        TipSenseTeachArea.HomeX, 
                                                        TipSenseTeachArea.HomeY, 
                                                        TipSenseTeachArea.DistanceFromHomeZ,
                                                        DeckStation.TipDetection),
                            AutoTeachState = AutoTeachState.SaveCalibration,
                            SelectedDeckTeachArea = TipSenseTeachArea
                        });
                        doState = TipDetectState.END;

                        break;

                    case TipDetectState.END:
                    default: keepLooping = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Sends waitTime as two big-endian bytes; 1000, for example, becomes {0x03, 0xE8}.
        /// </summary>
        public void PowerReboot(ushort waitTime)
        {
            byte[] time = BitConverter.GetBytes(waitTime);
            Array.Reverse(time);

            CommandHandshake((byte)PowerMiscChannels.POWER_MISC_DEVICE_ID_INITIAL,
                time, (byte)InputPort2.POWER_REBOOT, Command.SETVAR);
        }

        #region Private Methods
        /// <summary>
        /// The final sleep makes the whole call last about milliseconds in total; for 3000 that is
        /// 500 ms before the move and 2500 ms after it.
        /// </summary>
        private void MoveGantryAcross(int milliseconds)
        {
            // Runs the validation again to get TipBox1, so the Y target comes from calibration
            // even when PerformTipsDetection started from the current X.
            TeachArea area = TipsSenseValidation(milliseconds);
            Thread.Sleep(500);

            int distanceToWell1 = Convert.ToInt32(area.HomeY + 18 * this.Calibration.GantryCalibration.YResolution + 63 * this.Calibration.GantryCalibration.YResolution);
            int gantryMaxLocationY = Gantry.ReadMaxMotorRange(Dimension.Y);
            // A target beyond ReadMaxMotorRange throws before Y moves, while the worker thread
            // keeps sensing regardless.
            if (distanceToWell1 > gantryMaxLocationY)
            {
                throw ErrorResources.GetSystemException("Gantry Y go to location's value is over Gantry Y motor max range value.");
            }

            Gantry.Goto(Dimension.Y, distanceToWell1);
            Thread.Sleep(milliseconds - 500);
        }

        /// <summary>
        /// Uses the same timing as MoveGantryAcross, but with an explicit end Y and no calibration
        /// lookup.
        /// </summary>
        private void MoveGantryAcrossCustom(int milliseconds, int end_Y)
        {
            Thread.Sleep(500);

            int distanceToWell1 = Convert.ToInt32(end_Y);
            int gantryMaxLocationY = Gantry.ReadMaxMotorRange(Dimension.Y);
            if (distanceToWell1 > gantryMaxLocationY)
            {
                throw ErrorResources.GetSystemException("Gantry Y go to location's value is over Gantry Y motor max range value.");
            }

            Gantry.Goto(Dimension.Y, distanceToWell1);
            Thread.Sleep(milliseconds - 500);
        }

        private void RestoreGantrySpeed()
        {
            Gantry.SetTuning((byte)DeviceID.GantryY, GantryTuning.PROFILE_MAX_SPEED, m_defaultYSpeed);
        }

        /// <summary>
        /// Checks the gantry, the calibration, a duration above 500 ms, and then the TipBox1 teach
        /// area and gantry calibration, in that order; the first failure throws. The 500 ms floor
        /// matches the fixed pause in MoveGantryAcross.
        /// </summary>
        private TeachArea TipsSenseValidation(int milliseconds)
        {
            if (Gantry == null)
            {
                throw ErrorResources.GetSystemException("No Gantry module found in power misc module.");
            }

            if (Calibration == null)
            {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }

            if (milliseconds <= 500)
            {
                throw ErrorResources.GetSystemException("Invalid tips detection duration. Duration must be more than {0} seconds.", 500);
            }

            // Picks the first teach area whose ID equals TipBox1.
            TeachArea area = Calibration.TeachArea.FirstOrDefault(x => x.ID == (int)DeckStation.TipBox1) as TeachArea;
            GantryCalibration gantryCalibration = Calibration.GantryCalibration;

            if (Calibration.TeachArea == null || Calibration.GantryCalibration == null || area == null || gantryCalibration == null)
            {
                throw ErrorResources.GetSystemException("Invalid calibration file.");
            }

            return area;
        }

        /// <summary>
        /// Thread entry point: it takes the duration from m_milliseconds, stores the raw reply in
        /// m_detectedTipsResult, then logs its decoded form. Exceptions are logged as warnings, and
        /// if the sense itself failed the result stays null.
        /// </summary>
        private void StartDetectTips()
        {
            try
            {
                m_detectedTipsResult = DetectTips(m_milliseconds);
                TranslateTipsDetectionValue(m_detectedTipsResult);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(new LogData()
                {
                    Class = LogDataType.Warning,
                    Description = String.Format("{0} {1}.", "Tips detection fail.", ex.Message)
                });
            }
        }

        /// <summary>
        /// Fills gaps without replacing anything: a non-empty colour table is left alone; otherwise
        /// eight named defaults in percent duty cycle are installed for SetColor to look up.
        /// </summary>
        private void GetDefaultColor()
        {
            if (Calibration == null)
            {
                // Goes through the property setter, which re-enters this method once with the new
                // object before this call continues with it.
                Calibration = new Calibration();
            }
            if(Calibration.PowerMiscCalibration == null)
            {
                Calibration.PowerMiscCalibration = new PowerMiscCalibration();
            }
            if (Calibration.PowerMiscCalibration.ColorRGB == null || Calibration.PowerMiscCalibration.ColorRGB.Count == 0)
            {
                Calibration.PowerMiscCalibration.ColorRGB = new List<WhiteLedRGB>();   
                Calibration.PowerMiscCalibration.ColorRGB.Add(new WhiteLedRGB() { ColorName = "Red", R = 100f, G = 0f, B = 0f });
                Calibration.PowerMiscCalibration.ColorRGB.Add(new WhiteLedRGB() { ColorName = "Orange", R = 100f, G = 65f, B = 00f });
                Calibration.PowerMiscCalibration.ColorRGB.Add(new WhiteLedRGB() { ColorName = "Yellow", R = 100f, G = 100f, B = 0f });
                Calibration.PowerMiscCalibration.ColorRGB.Add(new WhiteLedRGB() { ColorName = "Green", R = 0f, G = 100f, B = 0f });
                Calibration.PowerMiscCalibration.ColorRGB.Add(new WhiteLedRGB() { ColorName = "Blue", R = 0f, G = 0f, B = 100f });
                Calibration.PowerMiscCalibration.ColorRGB.Add(new WhiteLedRGB() { ColorName = "Indigo", R = 30f, G = 0f, B = 51f });
                Calibration.PowerMiscCalibration.ColorRGB.Add(new WhiteLedRGB() { ColorName = "Violet", R = 93f, G = 51f, B = 93f });
                Calibration.PowerMiscCalibration.ColorRGB.Add(new WhiteLedRGB() { ColorName = "White", R = 100f, G = 100f, B = 100f });
            }
        }

        /// <summary>
        /// Returns true only when both the INPUT2 and INPUT3 bits are set; either bit clear means
        /// open.
        /// </summary>
        private bool IsDoorClosed(byte value)
        {
            byte door_closed = Convert.ToByte(IoInputPin.INPUT2 | IoInputPin.INPUT3);
            return (value & door_closed) == door_closed;
        }

        /// <summary>
        /// Returns true when the INPUT5 bit is set, whatever the other bits hold.
        /// </summary>
        private bool IsDoorLocked(byte value)
        {
            byte door_locked = Convert.ToByte(IoInputPin.INPUT5);
            return (value & door_locked) == door_locked;
        }

        #endregion
    }
}
