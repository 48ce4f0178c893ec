/*
 * Drives the pipettor's W motor over CAN, together with a gantry and a power/misc module, to home,
 * handle tips, aspirate, dispense, mix, empty tips and switch a UV light. Execute dispatches on
 * the exact operation type while a busy flag is set, and that flag also decides whether an open
 * waste-bin door throws at once or is waited out. The liquid methods share one sequence: resolve
 * the station to a teach area and labware, turn offsets into step coordinates, apply the
 * liquid-class bias, check the Z window, save and later restore the gantry Z tuning, optionally
 * run a synchronized W/Z dynamic tip extension, tip-touch, then report completion. OnTips stores
 * the tip count that OffTips adds to the waste-bin counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.BlueJay.Operations;
using Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette;

namespace Agilent.Exquisitor.Compact.BlueJay.Modules
{
    /// <summary>
    /// This class is responsible for control the pipette module and pipettor.
    /// </summary>
    public class PipetteModule : BlueJayModuleBase
    {
        #region Private Field
        /// <summary>
        /// The gantry module object.
        /// </summary>
        private GantryXYZModule m_gantry;

        /// <summary>
        /// The power and miscellaneous module object.
        /// </summary>
        private PowerMiscModule m_powerMisc;

        /// <summary>
        /// The exception raised by the background Z movement in dynamic operation.
        /// </summary>
        private Exception m_zMovementException;

        /// <summary>
        /// The busy flag to identify the module is running an operation or not.
        /// </summary>
        private bool m_isBusy;

        /// <summary>
        /// The firmware start time
        /// </summary>
        private int m_firmwareStartTime;

        /// <summary>
        /// The firmware completion time
        /// </summary>
        private int m_firmwareCompletionTime;

        /// <summary>
        /// The tips attached in the pipette
        /// </summary>
        private int m_numberOfTips;

        /// <summary>
        /// The query waste bin open status event
        /// </summary>
        private AutoResetEvent m_queryWasteBinStatusAutoResetEvent = new AutoResetEvent(false);
        #endregion

        #region Constructor

        /// <summary>
        /// Construct a pipette module object with ICANCommunication, input devices and liquid profile object.
        /// </summary>
        /// <param name="communication">The ICANCommunication object.</param>
        /// <param name="liquidProfile">The liquid profile object.</param>
        /// <param name="configuration">The configuration object</param>
        /// <param name="calibration">The calibration object</param>
        /// <param name="gantry">The gantry module object.</param>
        public PipetteModule(ICANCommunication communication, 
            ILiquidProfile liquidProfile,
            Configuration configuration, 
            Calibration calibration,
            GantryXYZModule gantry) :
            base(communication, new byte[] { BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.TipsDetectionAndWasteBinDoorSensor })
        {
            ///Set the module name.
            m_name = "PIPETTE";
            // The base constructor receives two device IDs, PipettorBrushlessMotorLeft and
            // TipsDetectionAndWasteBinDoorSensor. These assignments only store the references
            // passed in, so this module shares its liquid profile, configuration and calibration
            // objects with whoever created it.
            LiquidProfile = liquidProfile;
            Configuration = configuration;
            Calibration = calibration;
            m_imagePath = "Images.PipetteModule_20x20.png";
            Gantry = gantry;
            // Reading Gantry here goes through the property getter, which throws when the gantry
            // argument was null, so construction fails early instead of at the first move. The
            // same calibration and configuration objects are pushed into the gantry, so gantry
            // coordinates and pipette coordinates come from one set of objects.
            Gantry.Calibration = calibration;
            Gantry.Configuration = configuration;
            m_isCoreModule = true;
        }

        /// <summary>
        /// Construct a pipette module object with ICANCommunication, input devices and liquid profile object.
        /// </summary>
        /// <param name="communication">The ICANCommunication object.</param>
        /// <param name="liquidProfile">The liquid profile object.</param>
        /// <param name="configuration">The configuration object</param>
        /// <param name="calibration">The calibration object</param>
        /// <param name="gantry">The gantry module object.</param>
        /// <param name="powerMisc">The power and miscellaneous module object.</param>
        public PipetteModule(ICANCommunication communication,
            ILiquidProfile liquidProfile,
            Configuration configuration,
            Calibration calibration,
            GantryXYZModule gantry,
            PowerMiscModule powerMisc) :
            this(communication, liquidProfile, configuration, calibration, gantry)
        {            
            // Only this overload sets the power/misc module. With the five-argument constructor
            // m_powerMisc stays null, and every path that reaches the PowerMisc getter throws.
            // That covers PerformTipsSense (and so Home, and tip pickup with detection enabled),
            // the door check at waste stations and the polling in QueryWasteBinStatus.
            PowerMisc = powerMisc;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The liquid profile object.
        /// </summary>        
        public ILiquidProfile LiquidProfile { get; set; }

        /// <summary>
        /// The instrument configuration object.
        /// </summary>        
        public Configuration Configuration { get; set; }

        /// <summary>
        /// The gantry module object.
        /// </summary>        
        public GantryXYZModule Gantry
        {
            get
            {
                // A missing gantry surfaces as a system exception at the first property access,
                // not as a NullReferenceException somewhere inside a motion sequence.
                if (m_gantry == null)
                {
                    throw ErrorResources.GetSystemException("No Gantry module found in pipette module.");
                }
                // Each read stamps the pipette's current operation onto the gantry, so gantry
                // commands issued during a pipette operation carry that operation. Code that uses
                // m_gantry directly, such as the flag writes in DynamicTipsMovement and
                // ZMovementThread, skips both this stamp and the null check.
                m_gantry.CurrentOperation = m_operation;
                return m_gantry;
            }
            set
            {
                m_gantry = value;
            }
        }

        /// <summary>
        /// The power and miscellaneous module object.
        /// </summary>
        public PowerMiscModule PowerMisc
        {
            get
            {
                // Same guard as Gantry, but without any operation stamping. In this class
                // PowerMisc is read only for tip detection and for the waste-door status.
                if (m_powerMisc == null)
                {
                    throw ErrorResources.GetSystemException("No PowerMisc module found in pipette module.");
                }
                return m_powerMisc;
            }
            set
            {
                m_powerMisc = value;
            }
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// Cancels the current operation in the module.
        /// </summary>
        /// <returns>True if abort is successful, else false.</returns>
        public override bool Abort()
        {
            // The base abort runs first and its result seeds the return value. Stop and
            // ResetDefaultParam each sit in their own try block, so a CAN failure in the stop
            // command still lets the parameter reset be attempted. Either failure turns the result
            // false, but neither is rethrown.
            bool isSuccess = base.Abort();
            try
            {
                Stop();
            }
            catch (Exception ex)
            {
                base.ShowDebugMessage("Pipette Abort() failed :-" + ex.ToString());
                isSuccess = false;
            }
            try
            {
                ResetDefaultParam();
            }
            catch (Exception ex)
            {
                base.ShowDebugMessage("Pipette unable reset default param :-" + ex.ToString());
                isSuccess = false;
            }
            // Communication is reset last, after both motor commands have been attempted on the
            // existing link. This call is outside any try block, so an exception here propagates
            // to the caller.
            ResetCommunication();
            return isSuccess;
        }

        /// <summary>
        /// Handle firmware error exception for module clean up.
        /// </summary>
        /// <param name="deviceID">The identification of the board.</param>
        public override void FirmwareErrorHandler(byte deviceID)
        {
            try
            {
                // Diagnostics only. The whole body is wrapped so that a failure while collecting
                // information is logged and swallowed, and does not replace the firmware error
                // that triggered the handler. The last 20 CAN log entries of the failing board are
                // fetched first.
                List<CANData> canLogs = RetrieveCANLog(deviceID, 20);

                // The list is printed from its last element back to its first. Each line shows the
                // source ID in hex, the destination, data ID, command, payload size and the
                // payload bytes up to DataSize.
                for (int index = canLogs.Count - 1; index >= 0; index--)
                {
                    var canLog = canLogs[index];
                    ShowDebugMessage2(string.Format("DataLog: >>{0}, SrcID:{1}, DstID:{2}, Priority:02, CMD:{3}, CAN:{4}, SendByte:{5}|{6}, Is CAN 2.0:True",
                        SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"),
                        canLog.SourceAddress.ToString("X2"),
                        canLog.DestinationAddress,
                        canLog.DataID,
                        canLog.Command,
                        canLog.DataSize,
                        BitConverter.ToString(canLog.DataBytes, 0, canLog.DataSize)));
                }

                // Motor state is captured after the log dump. It consists of the W position from
                // PipettorRawStep, a raw position read as an unsigned 32-bit value from tuning
                // index 97 of the given device, and the firmware tick status, all printed on one
                // debug line.
                var pipetteMotorWPosition = GetMotorWPosition();
                var pipetteMotorRawPosition = BitConverter.ToUInt32(this.ReadTuning(deviceID, 97), 0);
                var ticks = GetFirmwareTicksActionStatus(deviceID);
                ShowDebugMessage2(string.Format("Pipette:{0}, MotorPosition:{1}, MotorRawPosition:{2}, FirmwareTicks:{3}", deviceID, pipetteMotorWPosition, pipetteMotorRawPosition, ticks));
            }
            catch (Exception ex)
            {
                // A failure here goes to two places: the shared logger, as an Error entry tagged
                // with the current operation and process that holds only the message, and the
                // debug output, which gets the full exception text.
                Logger.Instance.LogData(new LogData() { Class = LogDataType.Error, Description = string.Format("{0}, Failed at firmware error handler : {1}", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"), ex.Message), Operation = base.CurrentOperationID, Process = base.CurrentProcessName });
                ShowDebugMessage2(string.Format("{0}, Failed at firmware error handler : {1}", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"), ex.ToString()));
            }
        }

        /// <summary>
        /// Perform device and module initialization.
        /// </summary>
        public override void Initialize()
        {
           
        }

        /// <summary>
        /// Gets the resolution in 1 load unit of the specified drive axes.
        /// </summary>
        /// <param name="dimension">The drive axes.</param>
        /// <returns>The resolution in 1 load unit.</returns>
        public override double GetDimensionResolution(ModuleDimension dimension)
        {
            // Only the W axis belongs to this module. Its resolution comes straight from
            // calibration, so it reflects whatever UpdateCalibrationSettingsFromEeprom last read.
            // Any other dimension throws; no default is returned.
            if (dimension == ModuleDimension.Pipette_W)
            {
                return Calibration.Pipettor.W_Resolution;
            }
            throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
        }
        #endregion

        #region Move Pipette Operations Methods
        /// <summary>
        /// Homes the gantry and the pipettor, ejecting any attached tips into the tips waste.
        /// </summary>
        public void Home()
        {
            // Both checks run before any motion. The calibration supplies the waste-bin teach area
            // and the axis resolutions, and the configuration supplies the labware on that
            // station.
            if (this.Calibration == null)
            {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }

            if (Configuration == null)
            {
                throw ErrorResources.GetSystemException("Invalid configuration. Unable to find gantry calibration");
            }

            // Create log data
            LogData logData = new LogData {
                Area = LogArea.Instrument,
                Class = LogDataType.Status,
                Device = string.Empty,
                Operation = "Home"
            };

            base.ShowDebugMessage("Reset pipette default parameters");
            // Pipettor parameters are reset on the firmware before anything moves, so homing runs
            // with default W settings whatever a previous liquid operation left on the board.
            ResetDefaultParam();

            ShowLogData(logData, "Homing Z");
            // Each axis is commutated before it is homed. Z is done first, then X, then Y, so the
            // vertical axis has its reference before any horizontal homing move.
            Gantry.Commutation(Dimension.Z);
            Gantry.Homing(Dimension.Z);

            ShowLogData(logData, "Homing X");
            Gantry.Commutation(Dimension.X);
            Gantry.Homing(Dimension.X);

            ShowLogData(logData, "Homing Y");
            Gantry.Commutation(Dimension.Y);
            Gantry.Homing(Dimension.Y);

            // Tip detection runs with useCurrentXLocation false and a 3000 ms window. It needs the
            // power/misc module and throws when detection yields an empty result. Any non-zero
            // count takes the waste-bin branch, so the tips are released over the bin.
            int tipCount = PerformTipsSense(false, 3000);

            if (tipCount != 0)
            {
                ShowLogData(logData, "Go above tips waste");
                TeachArea teachArea = PlateUtility.GetTeachArea(DeckStation.TipsWaste, Calibration);
                TipWasteBinInfo tipWasteBinInfo = PlateUtility.GetSelectedDeck<Deck>(teachArea.ID, Configuration) as TipWasteBinInfo;
                // The waste-bin target in steps is the taught home plus the bin's teaching offset
                // times the gantry resolution. Example: HomeX 12000, TeachingColOffset 1.5 and
                // XResolution 200 give x = 12300. Z adds TeachingZOffset times ZResolution to
                // DistanceFromHomeZ.
                int x = Convert.ToInt32(teachArea.HomeX + tipWasteBinInfo.TipWasteBin.TeachingColOffset * Calibration.GantryCalibration.XResolution);
                int y = Convert.ToInt32(teachArea.HomeY + tipWasteBinInfo.TipWasteBin.TeachingRowOffset * Calibration.GantryCalibration.YResolution);
                int z = Convert.ToInt32(teachArea.DistanceFromHomeZ + (tipWasteBinInfo.TipWasteBin.TeachingZOffset * Calibration.GantryCalibration.ZResolution));

                // XY is reached with SafeGoto before Z descends, and Z is then lowered to the bin
                // height with a plain Goto.
                Gantry.SafeGoto(x,y);
                Gantry.Goto(Dimension.Z, z);

                ShowLogData(logData, "Homing W and tips Off");
                // W is homed with the nozzle over the bin. The log labels this step as homing W
                // with tips off, and it only takes place here when tips were detected.
                Homing();

                // Z returns to 0 before W moves to 0 and before the XY return, so the nozzle is
                // raised out of the bin before any horizontal travel.
                Gantry.Goto(Dimension.Z, 0);
                Goto(0);
                Gantry.SafeGoto(0, 0);
            }
            else
            {
                // With no tips detected, W is homed wherever the gantry stands after homing, and
                // the same W-then-XY return follows.
                ShowLogData(logData, "Homing W");
                Homing();

                Goto(0);
                Gantry.SafeGoto(0, 0);
            }

            ShowLogData(logData, "Homing completed");
            // Home reports completion a single time, after every axis and W are back at 0.
            OnOperationCompleted(m_operation, Exquisitor.Compact.Infrastructure.OperationResult.Success, null);
        }

        /// <summary>
        /// Update Calibration settings with force cal values on EEPROM.
        /// </summary>
        /// <param name="isAutoUpdate">Indicate update is call from cancel/reset operation or not (default parameter is set to false).</param>
        /// <returns>True if readback EEPROM value is false and reset default value is successful.</returns>
        public override bool UpdateCalibrationSettingsFromEeprom(bool isAutoUpdate)
        {
            // Both guards throw before any CAN traffic. A missing Pipettor section is an error
            // here, whereas OnTips substitutes a default section instead.
            if (this.Calibration == null)
            {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }

            if (this.Calibration.Pipettor == null)
            {
                throw ErrorResources.GetSystemException("Invalid calibration file.");
            }

            LogData logData = new LogData();
            logData.Area = LogArea.Firmware;
            logData.Class = LogDataType.Status;
            logData.Operation = this.CurrentOperationID;

            // The success flag is set to true up front and nothing below sets it to false. The
            // method therefore returns true whenever both reads complete, and a failing ReadTuning
            // surfaces as an exception instead.
            m_isUpdateCalibrationFromEepromSuccess = true;
            // W resolution is decoded as a 32-bit float and the W maximum limit as a 32-bit
            // integer, each from the first four bytes of the pipettor board's tuning response.
            // Aspirate and Mix later overwrite W_MaxLimitInSteps with a computed value.
            this.Calibration.Pipettor.W_Resolution = BitConverter.ToSingle(this.ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.MotorWResolution), 0);
            this.Calibration.Pipettor.W_MaxLimitInSteps = BitConverter.ToInt32(this.ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.MotorMaxLimit), 0);
			
            return m_isUpdateCalibrationFromEepromSuccess;
        }

        /// <summary>
        /// Write the calibration settings to EEPROM.
        /// </summary>
        /// <returns>True if successful else false</returns>
        public override bool WriteCalibrationToEeprom()
        {
            // The flag is reset to true at the start of every call, so an earlier failure does not
            // stick. The only value written is the pipettor TipsDetectionRetry, sent through the
            // gantry as teach point 0. Any exception is logged and turned into a false return; it
            // does not propagate.
            m_isWriteCalibrationToEepromSuccess = true;
            try
            {
                ShowDebugMessage("Write calibration settings from EEPROM for Pipette");
                Gantry.WriteTeachPoint(0, this.Calibration.Pipettor.TipsDetectionRetry);
            }
            catch (Exception sysEx)
            {
                m_isWriteCalibrationToEepromSuccess = false;
                ShowDebugMessage("Write Pipette Calibration value to EEPROM failed :-" + sysEx.ToString()); 
            }

            return m_isWriteCalibrationToEepromSuccess;
        }

        /// <summary>
        /// Update calibration settings from firmware.
        /// </summary>
        public void UpdateCalibrationSettingsFromFirmware()
        {
            // Delegates to the parameterless UpdateCalibrationSettingsFromEeprom overload.
            UpdateCalibrationSettingsFromEeprom();
        }

        /// <summary>
        /// Moves the pipettor to select a tip from the tips box. 
        /// </summary>
        /// <param name="location">The tips box location.</param>
        /// <param name="row">The tips box row.</param>
        /// <param name="column">The tips box column.</param>
        /// <param name="pipetteChannel">The pipette channel use for current pickup operation.</param>
        public void OnTips(DeckStation location, string row, ushort column, string pipetteChannel)
        {
            // Picks up tips without detection, then reports completion itself. It passes
            // isSkipCompleteNotification as true so the private overload stays silent, which gives
            // exactly one notification per call.
            OnTips(location, row, column, pipetteChannel, false, false, 0, 3000, true);

            OnOperationCompleted(m_operation, Exquisitor.Compact.Infrastructure.OperationResult.Success, null);
        }

        /// <summary>
        /// Moves the pipettor to select a tip from the tips box.
        /// </summary>
        /// <param name="location">The tips location.</param>
        /// <param name="row">The tips row.</param>
        /// <param name="column">The tips column.</param>
        /// <param name="pipetteChannel">The pipette channel use for current pickup operation.</param>
        /// <param name="isEnabledTipsSense">Indicate whether to perform tips detection after the tips on operation or not.</param>
        /// <param name="retryTipsDetection">The number of times to retry the tips on operation and do the tips detection.</param>
        public void OnTips(DeckStation location, string row, ushort column, string pipetteChannel, bool isEnabledTipsSense, int retryTipsDetection)
        {
            // Same pattern with detection optionally enabled. The private overload stays silent
            // and this method reports success after it returns, so a detection-mismatch exception
            // prevents the notification.
            this.OnTips(location, row, column, pipetteChannel, isEnabledTipsSense, false, retryTipsDetection, 3000, true);
            base.OnOperationCompleted(m_operation, Exquisitor.Compact.Infrastructure.OperationResult.Success, null);
        }

        /// <summary>
        /// Moves the pipettor to select a tip from the tips box.
        /// </summary>
        /// <param name="location">The tips location.</param>
        /// <param name="row">The tips row.</param>
        /// <param name="column">The tips column.</param>
        /// <param name="pipetteChannel">The pipette channel use for current pickup operation.</param>
        /// <param name="isEnabledTipsSense">Indicate whether to perform tips detection after the tips on operation or not.</param>
        /// <param name="useCurrentXLocation">Indicate whether to use X location before the tips on operation or not.</param>
        /// <param name="retryTipsDetection">The number of times to retry the tips on operation and do the tips detection.</param>
        /// <param name="tipsDetectionDuration">The tips detection duration in milliseconds.</param>
        public void OnTips(DeckStation location, string row, ushort column, string pipetteChannel, bool isEnabledTipsSense, bool useCurrentXLocation, int retryTipsDetection, int tipsDetectionDuration)
        {
            // Execute uses this overload. It passes isSkipCompleteNotification as false, so the
            // private method reports completion and the caller must not report again.
            this.OnTips(location, row, column, pipetteChannel, isEnabledTipsSense, useCurrentXLocation, retryTipsDetection, tipsDetectionDuration, false);
        }

        /// <summary>
        /// Moves the pipettor to select a tip from the tips box.
        /// </summary>
        /// <param name="location">The tips location.</param>
        /// <param name="row">The tips row.</param>
        /// <param name="column">The tips column.</param>
        /// <param name="pipetteChannel">The pipette channel use for current pickup operation.</param>
        /// <param name="isEnabledTipsSense">Indicate whether to perform tips detection after the tips on operation or not.</param>
        /// <param name="useCurrentXLocation">Indicate whether to use X location before the tips on operation or not.</param>
        /// <param name="retryTipsDetection">The number of times to retry the tips on operation and do the tips detection.</param>
        /// <param name="tipsDetectionDuration">The tips detection duration in milliseconds.</param>
        /// <param name="isSkipCompleteNotification">Indicate whether to skip complete notification or not.</param>
        private void OnTips(DeckStation location, string row, ushort column, string pipetteChannel, bool isEnabledTipsSense, bool useCurrentXLocation, int retryTipsDetection, int tipsDetectionDuration, bool isSkipCompleteNotification)
        {
            // Log entries for every step share this object. The operation label is fixed to
            // TipsOn; it does not use the current operation ID.
            LogData logData = new LogData { Area = LogArea.Instrument, Class = LogDataType.Status, Device = string.Empty, Operation = "TipsOn" };

            if (this.Calibration == null)
            {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }

            // A missing Pipettor calibration section is replaced, in the shared Calibration
            // object, with a default section whose retry count is 2. Every later user of that
            // calibration sees this default too.
            if (this.Calibration.Pipettor == null)
            {
                this.Calibration.Pipettor = new PipettorCalibration() { TipsDetectionRetry = 2 };
                ShowLogData(logData, "Pipettor Calibration is not found. Set default tips detection retry value.");
            }

            // The Z constant-velocity time is saved before the axis is slowed for the press, and
            // it is written back before the Z lift further down.
            uint defaultZConstantSpeed = BitConverter.ToUInt32(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs), 0);

            // Tips on force tuning
            int slowSpeed = Convert.ToInt32(1000);
            // Set gantry down constant time slower for tip on
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, slowSpeed);
            // common parameters
            TeachArea teachArea = PlateUtility.GetTeachArea(location, this.Calibration);
            // The station's labware is fetched as a TipBoxInfo, and every coordinate below comes
            // from that tip box's offsets, pad height and resolutions.
            TipBoxInfo tipBoxInfo = PlateUtility.GetSelectedDeck<TipBoxInfo>(teachArea.ID, this.Configuration);
            // The home position of the box in steps is the taught station home plus the labware
            // teaching offset times the axis resolution. Column and row then index from that home
            // using ColOffset and RowOffset, with MinX and MinY also passed to the helpers.
            float homeX = Convert.ToSingle(teachArea.HomeX + tipBoxInfo.TipBox.TeachingColOffset * Gantry.X_Resolution);
            float homeY = Convert.ToSingle(teachArea.HomeY + tipBoxInfo.TipBox.TeachingRowOffset * Gantry.Y_Resolution);
            int x = PlateUtility.GetColumnCoordinate(homeX, column, tipBoxInfo.TipBox.ColOffset, Gantry.X_Resolution, Gantry.MinX);
            int y = PlateUtility.GetRowCoordinate(homeY, row, pipetteChannel, tipBoxInfo.TipBox.RowOffset, location, Gantry.Y_Resolution, Gantry.MinY);
            // Z is approached in two stages: the first target is PadHeight + 5 short of
            // DistanceFromHomeZ, the second is PadHeight short. With DistanceFromHomeZ 20000,
            // PadHeight 30 and Z_Resolution 100 that gives 16500, then 17000. A larger Z is lower,
            // and 0 is the raised position used for every retract.
            double firstZMovement = teachArea.DistanceFromHomeZ - ((tipBoxInfo.TipBox.PadHeight + 5) * Gantry.Z_Resolution);
            double secondZMovement = teachArea.DistanceFromHomeZ - (tipBoxInfo.TipBox.PadHeight * Gantry.Z_Resolution);
            // The tip count is the number of comma-separated channel entries: "1,2,3,4" gives 4,
            // and an empty string still gives 1 because Split returns one empty element. Tip
            // detection must match this value, and OffTips later adds it to the waste counter.
            string[] channelCount = pipetteChannel.Split(',');
            m_numberOfTips = channelCount.Count();

            ShowLogData(logData, string.Format("Move to location {0},{1}{2}", location, row, column));
            // GotoLocation is set before the XY move so the gantry has the destination station. XY
            // then uses SafeGoto, and Z drops to the first approach height.
            Gantry.GotoLocation = location;
            Gantry.SafeGoto(x, y);
            Gantry.Goto(Dimension.Z, Convert.ToInt32(firstZMovement));

            // The final approach runs with the constant-velocity time parameter at one tenth of
            // the first setting: 100 instead of 1000.
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, slowSpeed / 10);

            // With force sensing enabled, the gantry's tips-on force is set from the tip count,
            // the resulting Z current limit is read back for the log, and the gantry performs the
            // press itself. Without force sensing, Z simply goes to the second target height.
            if (this.Calibration.GantryCalibration.ForceSensingEnabled)
            {
                ShowLogData(logData, string.Format("Set Tips On force into {0}", m_numberOfTips));
                Gantry.SetTipsOnForce(m_numberOfTips);

                //Read tip on force current limit
                int tipOnCurrentLimit = BitConverter.ToInt32(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.MotorCurrentLimit), 0);
                ShowLogData(logData, string.Format("Gantry Z tip on current limit {0}", tipOnCurrentLimit));

                Gantry.InstrumentTipsOn();
            }
            else
            {
                Gantry.Goto(Dimension.Z, Convert.ToInt32(secondZMovement));
            }

            // At the time interval for nozzle to lower and put on tip
            Thread.Sleep(1000);

            // This message is logged before any detection runs, so it records that the press
            // finished, not that tips were confirmed.
            ShowLogData(logData, string.Format("Success Tips on at {0}{1}", row, column));

            // The saved Z speed is written back before the lift, so the lift and later Z moves run
            // at the pre-pickup setting.
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, defaultZConstantSpeed);
            Gantry.Goto(Dimension.Z, 0);

            // Check tips sense
            if (isEnabledTipsSense)
            {
                // A zero duration is replaced by 3000 ms, the same default the public overloads
                // pass.
                if (tipsDetectionDuration == 0)
                {
                    // Set default value
                    tipsDetectionDuration = 3000;
                }
                int numberOfTip = PerformTipsSense(useCurrentXLocation, tipsDetectionDuration);

                // Each of the retryTipsDetection passes re-runs the pickup only while the count
                // still mismatches. The nested call has detection disabled and notification
                // suppressed, so it never recurses further, and a fresh detection follows it.
                // Example: expected 4, retry 2, first detection 3; the first pass picks again and
                // detects 4, and the second pass does nothing.
                for (int index = 0; index < retryTipsDetection; index++)
                {
                    if (m_numberOfTips != numberOfTip)
                    {
                        ShowLogData(logData, "Retry tips detection");
                        // Z is raised to 0 before the nested pickup, which then repeats the full
                        // XY move, the two-stage descent and the lift at the same position.
                        Gantry.Goto(Dimension.Z, 0);
                        this.OnTips(location, row, column, pipetteChannel, false, useCurrentXLocation, retryTipsDetection - 1, tipsDetectionDuration, true);
                        numberOfTip = PerformTipsSense(useCurrentXLocation, tipsDetectionDuration);
                    }
                }

                // Once the retries are used up, any remaining mismatch throws, so a failed pickup
                // reports no completion.
                if (m_numberOfTips != numberOfTip)
                {
                    throw ErrorResources.GetSystemException("Tips detected is not match. Expected tips on barrier: {0}, detected tips: {1}.", m_numberOfTips, numberOfTip);
                }
            }

            // Retries and the overloads that report themselves pass true, so a pickup reports once.
            if (!isSkipCompleteNotification)
            {
                ShowLogData(logData, "Tips On Operation Completed");
                OnOperationCompleted(m_operation, Exquisitor.Compact.Infrastructure.OperationResult.Success, null);
            }
        }

        /// <summary>
        /// Performs tips detection.
        /// </summary>
        /// <param name="useCurrentXLocation">Indicate whether to use X location before the tips on operation or not.</param>
        /// <param name="tipsDetectionDuration">The tips detection duration in milliseconds.</param>
        /// <returns>The number of tips detected.</returns>
        public int PerformTipsSense(bool useCurrentXLocation, int tipsDetectionDuration)
        {
            // Detection returns raw bytes from the power/misc module, and these are translated
            // into a string with one character per position. A null or empty translation throws.
            // The count is the number of characters other than '0': "1101" becomes "111", which
            // gives 3.
            byte[] responseBytes = PowerMisc.PerformTipsDetection(tipsDetectionDuration, useCurrentXLocation);
            string tipSenseResult = PowerMisc.TranslateTipsDetectionValue(responseBytes, false);
            if (string.IsNullOrEmpty(tipSenseResult))
            {
                throw ErrorResources.GetSystemException("Tips detection fail.");
            }
            int numberOfTip = tipSenseResult.Replace("0", string.Empty).Length;

            return numberOfTip;
        }

        /// <summary>
        /// Moves the pipettor to eject tip to specific location.
        /// </summary>
        /// <param name="location">The desired location.</param>
        /// <param name="row">The tips labware row</param>
        /// <param name="column">The tips labware column</param>
        /// <param name="pipetteChannel">The pipette channel use for current pickup operation.</param>
        public void OffTips(DeckStation location, string row, ushort column, string pipetteChannel)
        {
            // The ejection target depends on the labware on the station. A tip box takes the tips
            // back into its wells, and a waste bin takes them with an optional scatter move. Any
            // other labware throws before motion starts.
            float homeX, homeY, x, y, z;
            string labwareName = string.Empty;
            LogData logData = new LogData { Area = LogArea.Instrument, Class = LogDataType.Status, Device = string.Empty, Operation = "TipsOff" };

            TeachArea teachArea = PlateUtility.GetTeachArea(location, this.Calibration);
            Deck teachLocation = PlateUtility.GetSelectedDeck<Deck>(teachArea.ID, Configuration);

            if (teachLocation is TipBoxInfo)
            {
                //tips remove operation should be similar to aspirate/dispense operation
                TipBoxInfo tipBoxInfo = teachLocation as TipBoxInfo;

                // For a tip box, X and Y are computed exactly as in pickup. Z goes to
                // DistanceFromHomeZ minus (PadHeight + WellDepth − 10) in Z steps. Example:
                // DistanceFromHomeZ 20000, PadHeight 30, WellDepth 50 and Z_Resolution 100 give
                // 20000 − 7000 = 13000.
                homeX = Convert.ToSingle(teachArea.HomeX + tipBoxInfo.TipBox.TeachingColOffset * Gantry.X_Resolution);
                homeY = Convert.ToSingle(teachArea.HomeY + tipBoxInfo.TipBox.TeachingRowOffset * Gantry.Y_Resolution);
                x = PlateUtility.GetColumnCoordinate(homeX, column, tipBoxInfo.TipBox.ColOffset, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetRowCoordinate(homeY, row, pipetteChannel, tipBoxInfo.TipBox.RowOffset, location, Gantry.Y_Resolution, Gantry.MinY);

                z = Convert.ToInt32(teachArea.DistanceFromHomeZ - (tipBoxInfo.TipBox.PadHeight + tipBoxInfo.TipBox.WellDepth - 10) * Gantry.Z_Resolution);
                labwareName = tipBoxInfo.TipBox.Name;
            }
            else if (teachLocation is TipWasteBinInfo)
            {
                TipWasteBinInfo tipWasteBinInfo = teachLocation as TipWasteBinInfo;
                // For the waste bin, X and Y are the taught home plus the bin teaching offsets
                // times resolution, and Z adds the bin TeachingZOffset in steps to
                // DistanceFromHomeZ.
                homeX = teachArea.HomeX;
                homeY = teachArea.HomeY;
                x = Convert.ToSingle(teachArea.HomeX + tipWasteBinInfo.TipWasteBin.TeachingColOffset * Gantry.X_Resolution);
                y = Convert.ToSingle(teachArea.HomeY + tipWasteBinInfo.TipWasteBin.TeachingRowOffset * Gantry.Y_Resolution);
                z = Convert.ToInt32(teachArea.DistanceFromHomeZ + (tipWasteBinInfo.TipWasteBin.TeachingZOffset * Gantry.Z_Resolution));

                labwareName = tipWasteBinInfo.TipWasteBin.Name;
            }
            else
            {
                throw ErrorResources.GetSystemException("Unable to perform tip off at station {0} due to invalid labware {1}", location, labwareName);
            }
            
            // Pipettor defaults are reset before the EmptyTipsVelocity tuning value is read, so
            // the value read is the one in effect after the reset. That value is then used as the
            // W target position for the eject stroke.
            ResetDefaultParam();
            int tipOffSpeed = BitConverter.ToInt32(ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.EmptyTipsVelocity), 0);

            ShowLogData(logData, "Go to above labware " + labwareName);
            Gantry.GotoLocation = location;
            Gantry.SafeGoto(Convert.ToInt32(x), Convert.ToInt32(y));

            // The waste-door check comes after the XY move and before Z descends, and it acts only
            // at LiquidWaste and TipsWaste. Depending on the busy flag, an open door either throws
            // or is waited out.
            CheckWasteBinDoor(location);

            if (teachLocation is TipWasteBinInfo)
            {
                TipWasteBinInfo tipWasteBinInfo = teachLocation as TipWasteBinInfo;
                // The ejected tip count is added to the bin's scatter counter and m_numberOfTips
                // is set to zero. A second OffTips without a new pickup therefore adds nothing.
                tipWasteBinInfo.TipWasteBin.ScatterTipsCount += m_numberOfTips;
                m_numberOfTips = 0;
                ShowLogData(logData, string.Format("Current tips count at tip waste : {0}", tipWasteBinInfo.TipWasteBin.ScatterTipsCount));

                // When scattering is enabled and the counter exceeds the threshold, Z goes to the
                // scatter height and Y strokes back and forth: one length counter-clockwise, two
                // lengths clockwise, then one counter-clockwise, for a net Y offset of zero.
                // Example: ScatterYStrokeLength 5 and YResolution 100 give moves of 500, 1000 and
                // 500 steps. Tuning index 215 of gantry Z is set to the scatter height first.
                if (Calibration.GantryCalibration.ScatterTipsWasteEnabled && tipWasteBinInfo.TipWasteBin.ScatterTipsCount > tipWasteBinInfo.TipWasteBin.ScatterTipsThreshold)
                {
                    var zHeight = Convert.ToInt32(tipWasteBinInfo.TipWasteBin.ScatterZHeight * Calibration.GantryCalibration.ZResolution);
                    Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, (byte)215, zHeight);
                    Gantry.SafeGoto(Dimension.Z, zHeight);
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipWasteBinInfo.TipWasteBin.ScatterYStrokeLength * Calibration.GantryCalibration.YResolution), ClockDirection.CounterClockwise);
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipWasteBinInfo.TipWasteBin.ScatterYStrokeLength * 2 * Calibration.GantryCalibration.YResolution), ClockDirection.Clockwise);
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipWasteBinInfo.TipWasteBin.ScatterYStrokeLength * Calibration.GantryCalibration.YResolution), ClockDirection.CounterClockwise);
                }
                else
                {
                    // Below the threshold, or with scattering off, a single stroke of one length
                    // is made. Its direction depends on whether the current millisecond is even,
                    // so the direction varies between calls, and the stroke is not undone.
                    if (DateTime.Now.Millisecond % 2 == 0)
                    {
                        Gantry.Move(Dimension.Y, Convert.ToInt32(tipWasteBinInfo.TipWasteBin.ScatterYStrokeLength * Calibration.GantryCalibration.YResolution), ClockDirection.Clockwise);
                    }
                    else
                    {
                        Gantry.Move(Dimension.Y, Convert.ToInt32(tipWasteBinInfo.TipWasteBin.ScatterYStrokeLength * Calibration.GantryCalibration.YResolution), ClockDirection.CounterClockwise);
                    }
                }
            }

            // Gantry Z parameters are reset to defaults before the descent to the eject height,
            // which uses SafeGoto.
            Gantry.ResetDefaultParam(Dimension.Z);
            Gantry.SafeGoto(Dimension.Z, Convert.ToInt32(z));
            ShowLogData(logData, "Tips off motor down");
            // The eject stroke drives W to the tipOffSpeed position, holds for 500 ms, then
            // returns W to 0 before Z rises.
            Goto(tipOffSpeed);
            System.Threading.Thread.Sleep(500);
            ShowLogData(logData, "Tips off motor up");
            Goto(0);
            Gantry.Goto(Dimension.Z, 0);
            ShowLogData(logData, string.Format("Tips off at location {0},{1}", location, labwareName));
            OnOperationCompleted(m_operation, Exquisitor.Compact.Infrastructure.OperationResult.Success, null);
        }

        /// <summary>
        /// Convenience form that passes stayAboveOfWell as false, so the tip ends at Z home.
        /// </summary>
        public void Aspirate(DeckStation location, string row, ushort column, string pipetteChannel, float volume, float preAspirateVolume, float postAspirateVolume, string liquidClass, float distanceFromWellBottom, TipTouchSide tipTouchSide, float tipTouchRetractDistance, float tipTouchHorizontalOffset, float dynamicTipExtension)
        {
            this.Aspirate(location, row, column, pipetteChannel, volume, preAspirateVolume, postAspirateVolume, liquidClass, distanceFromWellBottom, tipTouchSide, tipTouchRetractDistance, tipTouchHorizontalOffset, dynamicTipExtension, false);
        }

        /// <summary>
        /// Inserts 0 as tipTouchDragDistance, so the tip touch has no drag step, and forwards
        /// everything else to the full overload.
        /// </summary>
        public void Aspirate(DeckStation location, string row, ushort column, string pipetteChannel, float volume, float preAspirateVolume, float postAspirateVolume, string liquidClass, float distanceFromWellBottom, TipTouchSide tipTouchSide, float tipTouchRetractDistance, float tipTouchHorizontalOffset, float dynamicTipExtension, bool stayAboveOfWell)
        {
            this.Aspirate(location, row, column, pipetteChannel, volume, preAspirateVolume, postAspirateVolume, liquidClass, distanceFromWellBottom, tipTouchSide, tipTouchRetractDistance, tipTouchHorizontalOffset, 0f, dynamicTipExtension, stayAboveOfWell);
        }

        /// <summary>
        /// Aspirates a bias-corrected volume at one well. It validates the arguments and the
        /// tip-touch side, computes XY and the Z window from the labware, applies the liquid-class
        /// bias, checks tip capacity and the window, and saves the gantry Z tuning. It then moves
        /// above the well, pre-aspirates, descends at liquid-class speeds, draws up plainly or with
        /// a synchronized W/Z extension, waits, tip-touches, retracts, restores the Z tuning,
        /// post-aspirates outside the liquid and reports.
        /// </summary>
        public void Aspirate(DeckStation location, string row, ushort column, string pipetteChannel, float volume, float preAspirateVolume, float postAspirateVolume, string liquidClass, float distanceFromWellBottom, TipTouchSide tipTouchSide, float tipTouchRetractDistance, float tipTouchHorizontalOffset, float tipTouchDragDistance, float dynamicTipExtension, bool stayAboveOfWell)
        {

            float x = 0;
            float y = 0;
            float firstZMovement = 0;
            float aboveWellClearance = 2.0f;
            float labwareWellVolume = 200.0f;
            int pipetteAboveZMove = 0;
            int pipetteBottomZMovement = 0;
            int pipetteZStartMovement = 0;
            int pipetteZEndMovement = 0;
            bool isTubeHolder = false;
            Dictionary<char, char> channelsToChange = null;

            // Create log data
            LogData logData = new LogData {
                Area = LogArea.Instrument,
                Class = LogDataType.Status,
                Description = "Validating aspirate operation",
                Device = string.Empty,
                Operation = CurrentOperationID
            };

            // A negative volume, distance from bottom, horizontal offset or extension factor
            // throws before any motion. Zeros are accepted, so a zero volume still runs the full
            // move sequence.
            if (volume < 0 || preAspirateVolume < 0 || postAspirateVolume < 0 || distanceFromWellBottom < 0 || tipTouchHorizontalOffset < 0 || tipTouchHorizontalOffset < 0 || dynamicTipExtension < 0)
            {
                throw ErrorResources.GetSystemException("Invalid aspirate parameters");
            }

            // A tip-touch side that is not allowed at this station throws here, before the well
            // position is even computed.
            CheckAllowTipTouch(location, row, column, tipTouchSide);
            // Get motorW position
            int motorWPosition = GetMotorWPosition();
            // Calculate in microlitre using calibration file
            float motorPositionInVolume = motorWPosition / Calibration.Pipettor.W_Resolution;

            // The W position is converted to microlitres by dividing by W_Resolution: 2000 steps
            // at 40 steps per µl means 50 µl are already in the tip.
            ShowLogData(logData, string.Format("Current volume in tips {0}", motorPositionInVolume));

            // common parameters                       
            TeachArea teachArea = PlateUtility.GetTeachArea(location, this.Calibration);
            Deck teachLocation = PlateUtility.GetSelectedDeck<Deck>(teachArea.ID, this.Configuration);

            // Each labware branch produces the same Z values in steps, where a larger number is
            // deeper: the well top (pipetteAboveZMove), the well bottom (pipetteBottomZMovement),
            // and the start height at distanceFromWellBottom above the bottom. Example with z
            // 20000, PadHeight 10, WellDepth 15, distance 2 and Z_Resolution 100: top 17500,
            // bottom 19000, start 18800.
            if (teachLocation is StripTubeInfo)
            {
                StripTubeInfo stripTubeInfo = teachLocation as StripTubeInfo;
                float homeX = Convert.ToSingle(teachArea.HomeX + stripTubeInfo.StripTube.TeachingColOffset * Gantry.X_Resolution);
                float homeY = Convert.ToSingle(teachArea.HomeY + stripTubeInfo.StripTube.TeachingRowOffset * Gantry.Y_Resolution);
                float z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (stripTubeInfo.StripTube.TeachingZOffset * Gantry.Z_Resolution));

                // Strip tubes use the column-helper overload with an extra argument, 6, in the
                // position where the tube-holder branch passes TubeHolder.WellColNo.
                x = PlateUtility.GetColumnCoordinate(homeX, column, stripTubeInfo.StripTube.ColOffset, 6, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetRowCoordinate(homeY, row, pipetteChannel, stripTubeInfo.StripTube.RowOffset, location, Gantry.Y_Resolution, Gantry.MinY);
                pipetteAboveZMove = Convert.ToInt32(z - ((stripTubeInfo.StripTube.PadHeight + stripTubeInfo.StripTube.WellDepth) * Gantry.Z_Resolution));
                pipetteBottomZMovement = Convert.ToInt32(z - (stripTubeInfo.StripTube.PadHeight * Gantry.Z_Resolution));
                pipetteZStartMovement = Convert.ToInt32(z - ((stripTubeInfo.StripTube.PadHeight + distanceFromWellBottom) * Gantry.Z_Resolution));
                //to dynamic add on.
                firstZMovement = stripTubeInfo.StripTube.WellDepth;
                // The channel-to-row map from GetShiftedRow is required. A null map means the row
                // and channel combination is rejected, and the aspirate throws before any motion.
                channelsToChange = PlateUtility.GetShiftedRow(row, pipetteChannel);
                aboveWellClearance = stripTubeInfo.StripTube.AboveWellClearance;

                if (channelsToChange == null)
                {
                    throw ErrorResources.GetSystemException("Invalid well selection");
                }
            }
            else if (teachLocation is PlateInfo)
            {
                PlateInfo plateInfo = teachLocation as PlateInfo;
                float homeX = Convert.ToSingle(teachArea.HomeX + plateInfo.Plate.TeachingColOffset * Gantry.X_Resolution);
                float homeY = Convert.ToSingle(teachArea.HomeY + plateInfo.Plate.TeachingRowOffset * Gantry.Y_Resolution);
                float z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (plateInfo.Plate.TeachingZOffset * Gantry.Z_Resolution));

                x = PlateUtility.GetColumnCoordinate(homeX, column, plateInfo.Plate.ColOffset, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetRowCoordinate(homeY, row, pipetteChannel, plateInfo.Plate.RowOffset, location, Gantry.Y_Resolution, Gantry.MinY);
                pipetteAboveZMove = Convert.ToInt32(z - ((plateInfo.Plate.PadHeight + plateInfo.Plate.WellDepth) * Gantry.Z_Resolution));
                pipetteBottomZMovement = Convert.ToInt32(z - (plateInfo.Plate.PadHeight * Gantry.Z_Resolution));
                pipetteZStartMovement = Convert.ToInt32(z - ((plateInfo.Plate.PadHeight + distanceFromWellBottom) * Gantry.Z_Resolution));
                //to dynamic add on.
                firstZMovement = plateInfo.Plate.WellDepth;
                channelsToChange = PlateUtility.GetShiftedRow(row, pipetteChannel);
                aboveWellClearance = plateInfo.Plate.AboveWellClearance;

                if (channelsToChange == null)
                {
                    throw ErrorResources.GetSystemException("Invalid well selection");
                }
            }
            else if (teachLocation is TubeHolderInfo)
            {
                TubeHolderInfo tubeHolderInfo = teachLocation as TubeHolderInfo;

                float homeX = Convert.ToSingle(teachArea.HomeX + tubeHolderInfo.TubeHolder.TeachingColOffset * Gantry.X_Resolution);
                float homeY = Convert.ToSingle(teachArea.HomeY + tubeHolderInfo.TubeHolder.TeachingRowOffset * Gantry.Y_Resolution);
                float z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (tubeHolderInfo.TubeHolder.TeachingZOffset * Gantry.Z_Resolution));

                // Tube holders use the single-channel row helper together with the holder's row
                // and column counts. The start height is derived from the bottom value, which
                // works out to the same number as the plate formula.
                x = PlateUtility.GetColumnCoordinate(homeX, column, tubeHolderInfo.TubeHolder.ColOffset, tubeHolderInfo.TubeHolder.WellColNo, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetSingleChannelRowCoordinate(homeY, row, pipetteChannel, tubeHolderInfo.TubeHolder.RowOffset, tubeHolderInfo.TubeHolder.WellRowNo, location, Gantry.Y_Resolution, Gantry.MinY);
                pipetteAboveZMove = Convert.ToInt32(z - ((tubeHolderInfo.TubeHolder.PadHeight + tubeHolderInfo.TubeHolder.WellDepth) * Gantry.Z_Resolution));
                pipetteBottomZMovement = Convert.ToInt32(z - (tubeHolderInfo.TubeHolder.PadHeight * Gantry.Z_Resolution));
                pipetteZStartMovement = Convert.ToInt32(pipetteBottomZMovement - (distanceFromWellBottom * Gantry.Z_Resolution));
                //to dynamic add on.
                firstZMovement = tubeHolderInfo.TubeHolder.WellDepth;
                aboveWellClearance = tubeHolderInfo.TubeHolder.AboveWellClearance;
                // This flag later selects the fixed, slow retraction out of the tube, which runs
                // before the Z tuning is restored.
                isTubeHolder = true;
            }
            else
            {
                throw ErrorResources.GetSystemException("Unable to perform operation because invalid labware at station {0}", location);
            }

            // The liquid class is looked up after the geometry is resolved. A missing class throws
            // before any motion.
            LiquidClass liquidClassFound = this.LiquidProfile.GetLiquidClass(liquidClass);

            if (liquidClassFound == null)
            {
                throw ErrorResources.GetSystemException("Unable to get liquid class {0}", liquidClass);
            }

            ShowLogData(logData, "Applying liquid class :" + liquidClass);
            ShowLogData(logData, string.Format("Aspirate W-Velocity : {0}µl/s, W-Acceleration : {1}µl/s^2", liquidClassFound.Aspirate.WParameter.Velocity, liquidClassFound.Aspirate.WParameter.Acceleration));
            ShowLogData(logData, string.Format("Aspirate Into Well Z-Velocity : {0}mm/s, Z-Acceleration : {1}mm/s^2", liquidClassFound.Aspirate.ZParameter.VelocityIntoWell, liquidClassFound.Aspirate.ZParameter.AccelerationIntoWell));
            ShowLogData(logData, string.Format("Aspirate Out of Well Z-Velocity : {0}mm/s, Z-Acceleration : {1}mm/s^2", liquidClassFound.Aspirate.ZParameter.VelocityOutOfWell, liquidClassFound.Aspirate.ZParameter.AccelerationOutOfWell));

            // Biased correction
            double adjustedVolume = 0;

            // Check whether there is any linear or polynomial equation
            if (liquidClassFound.Equation != null && liquidClassFound.Equation.Coefficient != null && liquidClassFound.Equation.Coefficient.Count > 0)
            {
                // The bias polynomial sums Value times volume raised to Order over all
                // coefficients. Example: coefficients (order 1, 1.02) and (order 0, 0.5) with
                // volume 50 give 51 + 0.5 = 51.5 µl. With no coefficients, the requested volume is
                // used unchanged.
                foreach (PolynomialCoefficient coefficient in liquidClassFound.Equation.Coefficient)
                {
                    adjustedVolume += coefficient.Value * Math.Pow(volume, coefficient.Order);
                }
            }
            else
            {
                // If not available, adjusted volume is equal to actual aspirate volume
                adjustedVolume = volume;
            }

            // W_MaxLimitInSteps is overwritten on the shared calibration with 512 plus 200 µl
            // worth of steps. At 40 steps per µl that is 8512, and it replaces any value read from
            // EEPROM.
            Calibration.Pipettor.W_MaxLimitInSteps = Convert.ToInt32(512 + 200 * Calibration.Pipettor.W_Resolution);

            // Capacity check in µl: pre-aspirate + post-aspirate + current tip volume + biased
            // volume must stay below W_MaxTolerance. Example: 5 + 2 + 10 + 51.5 = 68.5 passes
            // against a tolerance of 200, and the call throws once the sum reaches the tolerance.
            double volumeAfterAspirate = preAspirateVolume + postAspirateVolume + motorPositionInVolume + adjustedVolume;
            if (volumeAfterAspirate >= Calibration.Pipettor.W_MaxTolerance)
            {
                throw ErrorResources.GetSystemException("Existing volume {0}µl + Preaspirate volume {1}µl + Post-aspirate volume {2}µl + Adjusted volume {3}µl is over tips limit {4}µl", motorPositionInVolume, preAspirateVolume, postAspirateVolume, adjustedVolume, labwareWellVolume);
            }

            // The dynamic-extension travel in mm is the biased volume times the per-µl extension
            // factor, and the end height is the start minus that travel in Z steps. Example: 50 µl
            // at 0.02 mm/µl is 1 mm; with ZResolution 100 and start 18800 the end is 18700, 100
            // steps higher.
            double dynamicTipsMovementInMm = adjustedVolume * dynamicTipExtension;

            pipetteZEndMovement = Convert.ToInt32(pipetteZStartMovement - (dynamicTipsMovementInMm * Calibration.GantryCalibration.ZResolution));

            // Validate Z movement in
            if (pipetteZEndMovement < pipetteAboveZMove || pipetteZEndMovement > pipetteBottomZMovement || pipetteZStartMovement < pipetteAboveZMove || pipetteZStartMovement > pipetteBottomZMovement)
            {
                base.ShowDebugMessage(string.Format("Above:{0}-Bottom:{1}, Start:{2}, End:{3}", pipetteAboveZMove, pipetteBottomZMovement, pipetteZEndMovement, pipetteZStartMovement));
                throw ErrorResources.GetSystemException("Invalid dynamic extension. Well depth {0}mm distance from bottom {1}mm. dynamic extension required {2}mm", firstZMovement, distanceFromWellBottom, dynamicTipsMovementInMm);
            }

            // Save down current Z speed and acceleration
            uint defaultZConstantSpeed = BitConverter.ToUInt32(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs), 0);
            // The five gantry Z tuning values read here are written back after the liquid moves,
            // whether or not dynamic extension is used.
            float defaultZAccelerationIn = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell), 0);
            float defaultZAccelerationOut = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell), 0);
            float defaultZMoveThreshold = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityMoveThreshold), 0);
            float defaultZAccelerationThreshold = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationThreshold), 0);
            // Save down current w speed 
            uint defaultWVelocity = BitConverter.ToUInt32(ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW), 0);
            float defaultWAcceleration = BitConverter.ToSingle(ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.AccelerationW), 0);
            float defaultWDispenseAcceleration = BitConverter.ToSingle(ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, PipetteTuning.CCWPROFILE_MAXACCELERATION), 0);
            // Liquid-class Z speeds and accelerations are scaled to motor units with ZCoefficient
            // and ZCoefficientAcceleration. W speed and acceleration are scaled by W_Resolution,
            // so 10 µl/s at 40 steps per µl becomes 400.
            uint zConstantVelocity = Convert.ToUInt32(liquidClassFound.Aspirate.ZParameter.VelocityIntoWell * Calibration.GantryCalibration.ZCoefficient);
            uint zMotorVelocityOut = Convert.ToUInt32(liquidClassFound.Aspirate.ZParameter.VelocityOutOfWell * Calibration.GantryCalibration.ZCoefficient);
            float zStepAccelerationIn = Convert.ToSingle(liquidClassFound.Aspirate.ZParameter.AccelerationIntoWell * Calibration.GantryCalibration.ZCoefficientAcceleration);
            float zStepAccelerationOut = Convert.ToSingle(liquidClassFound.Aspirate.ZParameter.AccelerationOutOfWell * Calibration.GantryCalibration.ZCoefficientAcceleration);

            uint wMotorVelocity = Convert.ToUInt32(liquidClassFound.Aspirate.WParameter.Velocity * Calibration.Pipettor.W_Resolution);
            float wMotorAcceleration = Convert.ToSingle(liquidClassFound.Aspirate.WParameter.Acceleration * Calibration.Pipettor.W_Resolution);

            ShowLogData(logData, "Move above well");
            Gantry.GotoLocation = location;
            // The XY move uses SafeGoto, and Z then descends only to the well top, which leaves
            // the tip above the liquid for the pre-aspirate.
            Gantry.SafeGoto(Convert.ToInt32(x), Convert.ToInt32(y));
            Gantry.Goto(Dimension.Z, pipetteAboveZMove);

            // W is read again after the moves, and the pre-aspirate target is that position plus
            // the pre-aspirate volume in steps: 2000 + 5 µl × 40 = 2200. motorWStops keeps
            // accumulating from here through the aspirate and post-aspirate steps.
            motorWPosition = GetMotorWPosition();
            motorPositionInVolume = motorWPosition / Calibration.Pipettor.W_Resolution;
            int motorWStops = Convert.ToInt32(motorWPosition + (preAspirateVolume * Calibration.Pipettor.W_Resolution));

            // Pre-aspirate
            if (preAspirateVolume > 0)
            {
                ShowLogData(logData, string.Format("Preaspirate {0}µl", preAspirateVolume));
                Goto(motorWStops);
            }

            // Constant down
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zConstantVelocity);
            // Acceleration In
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, zStepAccelerationIn);
            // Acceleration Out
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, zStepAccelerationOut);
            // Pipette W Constant velocity, counter clockwise rotation
            SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW, wMotorVelocity);
            // Pipette W Acceleration, counter clockwise rotation
            SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.AccelerationW, wMotorAcceleration);
            
            // The log class is switched to Information only for the extension message, then set
            // back to Status so later entries keep their normal class.
            if (dynamicTipExtension == 0)
            {
                ShowLogData(logData, string.Format("Move into bottom well {0}mm", pipetteZEndMovement));
            }
            else
            {
                logData.Class = LogDataType.Information;
                ShowLogData(logData, string.Format("Move into DTX start position {0}mm", pipetteZEndMovement));
                logData.Class = LogDataType.Status;
            }

            // Z descends to the end height. Without extension this equals the start height; with
            // extension it is the higher point from which the synchronized move travels the
            // computed distance.
            Gantry.SafeGoto(Dimension.Z, pipetteZEndMovement);

            // Pipettor movement
            ShowLogData(logData, string.Format("Perform aspirate {0}µl", adjustedVolume));
            
            if (dynamicTipExtension > 0)
            {
                ShowLogData(logData, string.Format("Dynamic well extension {0} mm/µl", dynamicTipExtension));
                // With extension, the W target rises by the biased volume in steps, and the Z
                // travel in mm is the extension factor times the volume. DynamicTipsMovement runs
                // both motors with a 1000 ms Z delay in high-accuracy mode. It overwrites the Z
                // tuning with extension values, so the liquid-class values are written again right
                // after it.
                motorWStops += Convert.ToInt32(adjustedVolume * Calibration.Pipettor.W_Resolution);
                float movementTotalTime = Convert.ToSingle(dynamicTipExtension * adjustedVolume);
                DynamicTipsMovement(movementTotalTime, ClockDirection.Clockwise, motorWStops, 1000, 0, true);
                
                // Movement finished. Restore Z constant speed, acceleration
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zConstantVelocity);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, zStepAccelerationIn);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, zStepAccelerationOut);
                SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW, wMotorVelocity);
                SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.AccelerationW, wMotorAcceleration);
            }
            else if (dynamicTipExtension == 0)
            {
                // Without extension, W moves straight to the accumulated target while Z stays at
                // the start height.
                motorWStops += Convert.ToInt32(adjustedVolume * Calibration.Pipettor.W_Resolution);
                Goto(motorWStops);
            }
            
            ShowLogData(logData, string.Format("Post operations {0}ms delay", liquidClassFound.Aspirate.WParameter.PostOperationDelay));
            // The post-operation delay, in ms, comes from the liquid-class Aspirate W parameters
            // and elapses with the tip still at aspirate depth.
            Thread.Sleep(liquidClassFound.Aspirate.WParameter.PostOperationDelay);

             // Tip touch
            if(tipTouchSide != TipTouchSide.Off)
            {
                ShowLogData(logData, "Tip touch");
                // Tip touch first raises Z by the retract distance. It then moves out horizontally
                // by the offset, optionally raises further by the drag distance, and moves back by
                // the same offset, so XY ends where it started.
                Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchRetractDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                if(tipTouchSide == TipTouchSide.East)
                {                    
                    // East moves X clockwise out and counter-clockwise back; West does the
                    // reverse. South and North do the same on Y, South clockwise first.
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.Clockwise);
                    if (tipTouchDragDistance > 0)
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.CounterClockwise);
                }
                else if(tipTouchSide == TipTouchSide.West)
                {
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.CounterClockwise);
                    if (tipTouchDragDistance > 0)
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.Clockwise);
                }
                else if(tipTouchSide == TipTouchSide.South)
                {
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.Clockwise);
                    if (tipTouchDragDistance > 0)
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.CounterClockwise);
                }
                else if(tipTouchSide == TipTouchSide.North)
                {
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.CounterClockwise);
                    if (tipTouchDragDistance > 0)  
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.Clockwise);
                }
            }

            // Slow retraction out of tube holder
            if (isTubeHolder)
            {
                // Tube holders get a fixed retraction profile: velocity 10 and acceleration 5,
                // scaled by the Z coefficients in place of the liquid-class out-of-well values. It
                // stops aboveWellClearance above the well top. Example: top 17500, clearance 2 and
                // Z_Resolution 100 give 17300.
                uint zMotorMaxSpeed = Convert.ToUInt32(10d * Calibration.GantryCalibration.ZCoefficient);
                float zAcceleration = Convert.ToSingle(5d * Calibration.GantryCalibration.ZCoefficientAcceleration);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zMotorMaxSpeed);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, zAcceleration);
                Gantry.SafeGoto(Dimension.Z, pipetteAboveZMove - Convert.ToInt32(aboveWellClearance * Gantry.Z_Resolution));
            }

            // Restore Z motor
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, defaultZConstantSpeed);
            // All five saved Z values, including the move and acceleration thresholds that
            // DynamicTipsMovement overwrites, are written back before the final Z move.
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, defaultZAccelerationIn);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, defaultZAccelerationOut);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityMoveThreshold, defaultZMoveThreshold);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationThreshold, defaultZAccelerationThreshold);
                   
            // With stayAboveOfWell set, the tip stays aboveWellClearance above the well top;
            // otherwise Z goes to 0.
            if (!stayAboveOfWell)
            {
                Gantry.Goto(Dimension.Z, 0);
            }
            else
            {
                Gantry.Goto(Dimension.Z, pipetteAboveZMove - Convert.ToInt32(aboveWellClearance * Gantry.Z_Resolution));
            }

            ShowLogData(logData, "Post aspirate");
            // Post-aspirate air is drawn after the tip has left the liquid, so motorWStops grows
            // by postAspirateVolume × W_Resolution from the aspirate end position.
            motorWStops += Convert.ToInt32(postAspirateVolume * Calibration.Pipettor.W_Resolution);
            Goto(motorWStops);

            // The final W position is converted to µl for the log. A result below W_MinTolerance
            // only logs a warning; the operation still completes successfully.
            motorWPosition = GetMotorWPosition();
            motorPositionInVolume = motorWPosition / Calibration.Pipettor.W_Resolution;
            ShowLogData(logData, string.Format("Current volume in tips {0}", motorPositionInVolume));

            if (motorPositionInVolume < Calibration.Pipettor.W_MinTolerance)
            {
                logData.Class = LogDataType.Warning;
                ShowLogData(logData, "Current volume is lower than min tolerance, please check aspirate property and liquid class");
                logData.Class = LogDataType.Status;
            }
            // Operation completed
            ShowLogData(logData, "Aspirate completed");
            OnOperationCompleted(m_operation, Exquisitor.Compact.Infrastructure.OperationResult.Success, null);
        }

        /// <summary>
        /// Forwards with zero drag and stayAboveOfWell false, so the tip returns to Z home after
        /// dispensing.
        /// </summary>
        public void Dispense(DeckStation location, string row, ushort column, string pipetteChannel, float volume, bool emptyTips, float blowOutVolume, string liquidClass, float distanceFromWellBottom, TipTouchSide tipTouchSide, float tipTouchRetractDistance, float tipTouchHorizontalOffset, float dynamicTipExtension)
        {
            this.Dispense(location, row, column, pipetteChannel, volume, emptyTips, blowOutVolume, liquidClass, distanceFromWellBottom, tipTouchSide, tipTouchRetractDistance, tipTouchHorizontalOffset, 0f, dynamicTipExtension, false);
        }

        /// <summary>
        /// Dispenses a bias-corrected volume into a well, or everything in the tip minus the
        /// blow-out when emptyTips is set. The sequence mirrors Aspirate, with a waste-door check
        /// before descending, blow-out after the W move, and well-volume bookkeeping at the end for
        /// strip tubes and plates.
        /// </summary>
        public void Dispense(DeckStation location, string row, ushort column, string pipetteChannel, float volume, bool emptyTips, float blowOutVolume, string liquidClass, float distanceFromWellBottom, TipTouchSide tipTouchSide, float tipTouchRetractDistance, float tipTouchHorizontalOffset, float tipTouchDragDistance, float dynamicTipExtension, bool stayAboveOfWell)
        {
            float x = 0;
            float y = 0;
            float firstZMovement = 0;
            float wellVolume = 0;
            float aboveWellClearance = 2f;
            int pipetteAboveZMove = 0;
            int pipetteZStartMovement = 0;
            int pipetteBottomZMovement = 0;
            int pipetteZEndMovement = 0;
            bool isTubeHolder = false;
            Dictionary<char, char> channelsToChange = null;

            // Create log data
            LogData logData = new LogData {
                Area = LogArea.Instrument,
                Class = LogDataType.Status,
                Description = "Validating dispense operation",
                Device = string.Empty,
                Operation = CurrentOperationID
            };

            ShowLogData(logData, "Validating dispense operation");

            // Only the distance, horizontal offset and extension factor are sign-checked here.
            // When emptyTips is set, the volume is recomputed just below.
            if (distanceFromWellBottom < 0 || tipTouchHorizontalOffset < 0 || tipTouchHorizontalOffset < 0 || dynamicTipExtension < 0)
            {
                throw ErrorResources.GetSystemException("Invalid dispense parameters");
            }

            CheckAllowTipTouch(location, row, column, tipTouchSide);
            int motorWPosition = GetMotorWPosition();
            float motorPositionInVolume = Convert.ToSingle(motorWPosition / Calibration.Pipettor.W_Resolution);            
            ShowLogData(logData, string.Format("Current volume in tips {0}", motorPositionInVolume));

            // With emptyTips, the requested volume is replaced by the tip content minus the
            // blow-out volume: 60 µl in the tip and a 5 µl blow-out give 55. A result below
            // W_MinTolerance throws.
            if (emptyTips)
            {
                volume = motorPositionInVolume - blowOutVolume;
                if (volume < Calibration.Pipettor.W_MinTolerance)
                {
                    throw ErrorResources.GetSystemException("Invalid dispense parameters");
                }
            }

            ShowLogData(logData, "Get teachpoint and labware");
            TeachArea teachArea = PlateUtility.GetTeachArea(location, Calibration);
            Deck teachLocation = PlateUtility.GetSelectedDeck<Deck>(teachArea.ID, Configuration);
            ShowLogData(logData, "validating labware");

            // The branch geometry matches Aspirate. Dispense also records the well capacity in
            // wellVolume for the overflow check further down.
            if (teachLocation is StripTubeInfo)
            {
                StripTubeInfo stripTubeInfo = teachLocation as StripTubeInfo;
                float homeX = Convert.ToSingle(teachArea.HomeX + stripTubeInfo.StripTube.TeachingColOffset * Gantry.X_Resolution);
                float homeY = Convert.ToSingle(teachArea.HomeY + stripTubeInfo.StripTube.TeachingRowOffset * Gantry.Y_Resolution);
                float z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (stripTubeInfo.StripTube.TeachingZOffset * Gantry.Z_Resolution));

                x = PlateUtility.GetColumnCoordinate(homeX, column, stripTubeInfo.StripTube.ColOffset, 6, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetRowCoordinate(homeY, row, pipetteChannel, stripTubeInfo.StripTube.RowOffset, location, Gantry.Y_Resolution, Gantry.MinY);
                pipetteAboveZMove = Convert.ToInt32(z - ((stripTubeInfo.StripTube.PadHeight + stripTubeInfo.StripTube.WellDepth) * Gantry.Z_Resolution));
                pipetteBottomZMovement = Convert.ToInt32(z - (stripTubeInfo.StripTube.PadHeight * Gantry.Z_Resolution));
                pipetteZStartMovement = Convert.ToInt32(z - ((stripTubeInfo.StripTube.PadHeight + distanceFromWellBottom) * Gantry.Z_Resolution));
                //to dynamic add on.
                firstZMovement = stripTubeInfo.StripTube.WellDepth;
                channelsToChange = PlateUtility.GetShiftedRow(row, pipetteChannel);
                wellVolume = stripTubeInfo.StripTube.WellVolume;
                aboveWellClearance = stripTubeInfo.StripTube.AboveWellClearance;

                this.ValidateWellVolume<StripTubeInfo>(channelsToChange, teachLocation, volume, column, wellVolume);
            }
            else if (teachLocation is PlateInfo)
            {
                PlateInfo plateInfo = teachLocation as PlateInfo;
                float homeX = Convert.ToSingle(teachArea.HomeX + plateInfo.Plate.TeachingColOffset * Gantry.X_Resolution);
                float homeY = Convert.ToSingle(teachArea.HomeY + plateInfo.Plate.TeachingRowOffset * Gantry.Y_Resolution);
                float z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (plateInfo.Plate.TeachingZOffset * Gantry.Z_Resolution));

                x = PlateUtility.GetColumnCoordinate(homeX, column, plateInfo.Plate.ColOffset, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetRowCoordinate(homeY, row, pipetteChannel, plateInfo.Plate.RowOffset, location, Gantry.Y_Resolution, Gantry.MinY);
                pipetteAboveZMove = Convert.ToInt32(z - ((plateInfo.Plate.PadHeight + plateInfo.Plate.WellDepth) * Gantry.Z_Resolution));
                pipetteBottomZMovement = Convert.ToInt32(z - (plateInfo.Plate.PadHeight * Gantry.Z_Resolution));
                pipetteZStartMovement = Convert.ToInt32(z - ((plateInfo.Plate.PadHeight + distanceFromWellBottom) * Gantry.Z_Resolution));
                //to dynamic add on.
                firstZMovement = plateInfo.Plate.WellDepth;
                wellVolume = plateInfo.Plate.WellVolume;
                channelsToChange = PlateUtility.GetShiftedRow(row, pipetteChannel);
                aboveWellClearance = plateInfo.Plate.AboveWellClearance;

                this.ValidateWellVolume<PlateInfo>(channelsToChange, teachLocation, volume, column, wellVolume);
            }
            else if (teachLocation is ReservoirInfo)
            {
                // Reservoirs use the taught home directly for X and Y, and their Z is measured
                // differently: the top is z itself, the bottom is z plus BinDepth in steps, and
                // the start is distanceFromWellBottom up from the bottom. wellVolume is
                // float.MaxValue, so the capacity check cannot fire for a reservoir.
                ReservoirInfo reservoir = teachLocation as ReservoirInfo;
                float homeX = Convert.ToSingle(teachArea.HomeX + reservoir.Reservoir.TeachingColOffset * Gantry.X_Resolution);
                float homeY = Convert.ToSingle(teachArea.HomeY + reservoir.Reservoir.TeachingRowOffset * Gantry.Y_Resolution);
                float z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (reservoir.Reservoir.TeachingZOffset * Gantry.Z_Resolution));

                x = homeX;
                y = homeY;

                pipetteAboveZMove = Convert.ToInt32(z);
                pipetteBottomZMovement = Convert.ToInt32(z + ((reservoir.Reservoir.BinDepth) * Gantry.Z_Resolution));
                pipetteZStartMovement = Convert.ToInt32(pipetteBottomZMovement - (distanceFromWellBottom * Gantry.Z_Resolution));
                aboveWellClearance = reservoir.Reservoir.AboveWellClearance;
                wellVolume = float.MaxValue;
            }
            else if (teachLocation is TubeHolderInfo)
            {
                TubeHolderInfo tubeHolderInfo = teachLocation as TubeHolderInfo;
                float homeX = Convert.ToSingle(teachArea.HomeX + tubeHolderInfo.TubeHolder.TeachingColOffset * Gantry.X_Resolution);
                float homeY = Convert.ToSingle(teachArea.HomeY + tubeHolderInfo.TubeHolder.TeachingRowOffset * Gantry.Y_Resolution);
                float z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (tubeHolderInfo.TubeHolder.TeachingZOffset * Gantry.Z_Resolution));

                x = PlateUtility.GetColumnCoordinate(homeX, column, tubeHolderInfo.TubeHolder.ColOffset, tubeHolderInfo.TubeHolder.WellColNo, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetSingleChannelRowCoordinate(homeY, row, pipetteChannel, tubeHolderInfo.TubeHolder.RowOffset, tubeHolderInfo.TubeHolder.WellRowNo, location, Gantry.Y_Resolution, Gantry.MinY);
                pipetteAboveZMove = Convert.ToInt32(z - ((tubeHolderInfo.TubeHolder.PadHeight + tubeHolderInfo.TubeHolder.WellDepth) * Gantry.Z_Resolution));
                pipetteBottomZMovement = Convert.ToInt32(z - (tubeHolderInfo.TubeHolder.PadHeight * Gantry.Z_Resolution));
                pipetteZStartMovement = Convert.ToInt32(pipetteBottomZMovement - distanceFromWellBottom * Gantry.Z_Resolution);
                //to dynamic add on.
                firstZMovement = tubeHolderInfo.TubeHolder.WellDepth;
                wellVolume = tubeHolderInfo.TubeHolder.WellVolume;
                aboveWellClearance = tubeHolderInfo.TubeHolder.AboveWellClearance;
                isTubeHolder = true;
            }
            else
            {
                throw ErrorResources.GetSystemException("Unable to perform operation because invalid labware at station {0}", location);
            }

            LiquidClass liquidClassFound = this.LiquidProfile.GetLiquidClass(liquidClass);

            if (liquidClassFound == null)
            {
                throw ErrorResources.GetSystemException("Unable to get liquid class {0}", liquidClass);
            }

            ShowLogData(logData, "Applying liquid class :" + liquidClass);
            ShowLogData(logData, string.Format("Dispense W-Velocity : {0}µl/s, W-Acceleration : {1}µl/s^2", liquidClassFound.Dispense.WParameter.Velocity, liquidClassFound.Dispense.WParameter.Acceleration));
            ShowLogData(logData, string.Format("Dispense Into Well Z-Velocity : {0}mm/s, Z-Acceleration : {1}mm/s^2", liquidClassFound.Dispense.ZParameter.VelocityIntoWell, liquidClassFound.Dispense.ZParameter.AccelerationIntoWell));
            ShowLogData(logData, string.Format("Dispense Out of Well Z-Velocity : {0}mm/s, Z-Acceleration : {1}mm/s^2", liquidClassFound.Dispense.ZParameter.VelocityOutOfWell, liquidClassFound.Dispense.ZParameter.AccelerationOutOfWell));
            // Biased correction
            double adjustedVolume = 0;

            // Check whether there is any linear or polynomial equation
            if (liquidClassFound.Equation != null && liquidClassFound.Equation.Coefficient != null && liquidClassFound.Equation.Coefficient.Count > 0 && !emptyTips)
            {
                foreach (PolynomialCoefficient coefficient in liquidClassFound.Equation.Coefficient)
                {
                    adjustedVolume += coefficient.Value * Math.Pow(volume, coefficient.Order);
                }
            }
            else
            {
                // If not available, adjusted volume is equal to actual aspirate volume
                adjustedVolume = volume;
            }

            // Outside emptyTips, the biased volume must be strictly less than the tip content
            // minus W_MinTolerance. With 100 µl in the tip and a tolerance of 2, a volume of 98
            // throws and 97.9 passes.
            if (adjustedVolume >= motorPositionInVolume - Calibration.Pipettor.W_MinTolerance && !emptyTips)
            {
                throw ErrorResources.GetSystemException("Total volume {0}µl with bias equation is over limit {1}µl of tips", adjustedVolume, motorPositionInVolume);
            }

            // The biased volume must not exceed the labware's WellVolume. Tube holders use their
            // own WellVolume, and reservoirs are unbounded.
            if (adjustedVolume > wellVolume)
            {
                throw ErrorResources.GetSystemException("Existing volume {0}µl + Adjusted volume {1}µl is over well limit {2}µl", motorPositionInVolume, adjustedVolume, wellVolume);
            }
            
            // The travel is computed directly in Z steps here: 50 µl × 0.02 mm/µl × 100 steps/mm =
            // 100 steps, so a start of 18800 gives an end of 18700.
            double dynamicTipsMovementInSteps = adjustedVolume * dynamicTipExtension * Calibration.GantryCalibration.ZResolution;
            pipetteZEndMovement = Convert.ToInt32(pipetteZStartMovement - dynamicTipsMovementInSteps);

            // Same inclusive window test as in Aspirate. It fails before any Z tuning is saved or
            // changed.
            if (pipetteZStartMovement < pipetteAboveZMove || pipetteZStartMovement > pipetteBottomZMovement || pipetteZEndMovement < pipetteAboveZMove || pipetteZEndMovement > pipetteBottomZMovement)
            {
                base.ShowDebugMessage(string.Format("Above:{0}-Bottom:{1}, Start:{2}, End:{3}", pipetteAboveZMove, pipetteBottomZMovement, pipetteZStartMovement, pipetteZEndMovement));
                throw ErrorResources.GetSystemException("Invalid dynamic retraction. Well depth {0}mm distance from bottom {1}mm. dynamic retraction required {2}mm", firstZMovement, distanceFromWellBottom, adjustedVolume * dynamicTipExtension);
            }

            // Save down current Z speed and acceleration
            uint defaultZConstantSpeed = BitConverter.ToUInt32(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs), 0);
            float defaultZAccelerationIn = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell), 0);
            float defaultZAccelerationOut = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell), 0);
            float defaultZMoveThreshold = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityMoveThreshold), 0);
            float defaultZAccelerationThreshold = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationThreshold), 0);
            // Save down current w speed 
            uint defaultWVelocity = BitConverter.ToUInt32(ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW), 0);
            float defaultWAcceleration = BitConverter.ToSingle(ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.AccelerationW), 0);

            // Dispense-phase speeds come from the liquid-class Dispense parameters and are scaled
            // like the aspirate ones. The W acceleration is first written to the CCW-profile
            // maximum-acceleration parameter, not to AccelerationW.
            uint zMotorMaxSpeed = Convert.ToUInt32(liquidClassFound.Dispense.ZParameter.VelocityIntoWell * Calibration.GantryCalibration.ZCoefficient);
            uint zMotorMaxSpeedOut = Convert.ToUInt32(liquidClassFound.Dispense.ZParameter.VelocityOutOfWell * Calibration.GantryCalibration.ZCoefficient);
            float zAcceleration = Convert.ToSingle(liquidClassFound.Dispense.ZParameter.AccelerationIntoWell * Calibration.GantryCalibration.ZCoefficientAcceleration);
            float zAccelerationOut = Convert.ToSingle(liquidClassFound.Dispense.ZParameter.AccelerationOutOfWell * Calibration.GantryCalibration.ZCoefficientAcceleration);

            uint wMotorMaxSpeed = Convert.ToUInt32(liquidClassFound.Dispense.WParameter.Velocity * Calibration.Pipettor.W_Resolution);
            float wAcceleration = Convert.ToSingle(liquidClassFound.Dispense.WParameter.Acceleration * Calibration.Pipettor.W_Resolution);

            ShowLogData(logData, "Move above well");
            Gantry.GotoLocation = location;
            Gantry.SafeGoto(Convert.ToInt32(x), Convert.ToInt32(y));            
            // The waste-door check runs after the XY move and before Z descends to the well top.
            CheckWasteBinDoor(location);
            Gantry.Goto(Dimension.Z, pipetteAboveZMove);

            // Set motor speed
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zMotorMaxSpeed);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, zAcceleration);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, zAccelerationOut);
            SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW, wMotorMaxSpeed);
            SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, PipetteTuning.CCWPROFILE_MAXACCELERATION, wAcceleration);                        

            //Move into bottom of well, no tips come in contact with barrier
            if (dynamicTipExtension == 0)
            {
                ShowLogData(logData, string.Format("Move into bottom well {0}mm", pipetteZStartMovement));
            }
            else
            {
                logData.Class = LogDataType.Information;
                ShowLogData(logData, string.Format("Move into DTX start position {0}mm", pipetteZStartMovement));
                logData.Class = LogDataType.Status;
            }

            // Unlike Aspirate, dispense descends to the start height, and any dynamic travel of
            // the computed length then runs from there.
            Gantry.SafeGoto(Dimension.Z, pipetteZStartMovement);

            //Restore deceleration motor speed for downward motion of Z for Aspirate operation
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zMotorMaxSpeedOut);

            // Pipettor movement
            int calMotorWStopsFinal = Convert.ToInt32(motorWPosition);
            // The W target is the current position minus the biased volume in steps: 4000 − 50 ×
            // 40 = 2000. With extension, Z travels extension × volume mm counter-clockwise while W
            // moves. The liquid-class tuning is then written again because DynamicTipsMovement
            // replaced the Z values.
            ShowLogData(logData, string.Format("Perform dispense {0}µl", adjustedVolume));

            if(dynamicTipExtension > 0)
            {
                ShowLogData(logData, string.Format("Dynamic well extension {0} mm/µl", dynamicTipExtension));
                calMotorWStopsFinal -= Convert.ToInt32(adjustedVolume * Calibration.Pipettor.W_Resolution);
                float movementTotalTime = Convert.ToSingle(dynamicTipExtension * adjustedVolume);
                DynamicTipsMovement(movementTotalTime, ClockDirection.CounterClockwise, calMotorWStopsFinal, 1000, 0, true);
                
                // Restore motor speed
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zMotorMaxSpeed);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, zAcceleration);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, zAccelerationOut);
                SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW, wMotorMaxSpeed);
                SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.AccelerationW, wAcceleration);                
            }
            else if (dynamicTipExtension == 0)
            {
                calMotorWStopsFinal -= Convert.ToInt32(adjustedVolume * Calibration.Pipettor.W_Resolution);
                Goto(calMotorWStopsFinal);
            }
            
            // Perform blow out when configure
            if (blowOutVolume > 0)
            {
                // Blow-out first raises Z by the tip-touch retract distance, then lowers the W
                // target by the blow-out volume: 2000 − 5 × 40 = 1800.
                Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchRetractDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                ShowLogData(logData, string.Format("Blowout {0} µl", blowOutVolume));
                calMotorWStopsFinal -= Convert.ToInt32(blowOutVolume * Calibration.Pipettor.W_Resolution);
                Goto(calMotorWStopsFinal);
            }

            ShowLogData(logData, string.Format("Post operations {0}ms delay", liquidClassFound.Dispense.WParameter.PostOperationDelay));            
            // This post delay uses the Dispense W parameters and runs after any blow-out.
            Thread.Sleep(liquidClassFound.Dispense.WParameter.PostOperationDelay);

            // Set motor speed
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zMotorMaxSpeed);
            // The liquid-class tuning is written again before the tip touch, with the W
            // acceleration going to the CCW-profile parameter as before.
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, zAcceleration);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, zAccelerationOut);
            SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW, wMotorMaxSpeed);
            SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, PipetteTuning.CCWPROFILE_MAXACCELERATION, wAcceleration);

            // Tip touch
            if (tipTouchSide != TipTouchSide.Off)
            {
                ShowLogData(logData, "Tip touch");
                // The retract is skipped when blow-out has already raised Z by the same distance,
                // so the tip is raised only once in total.
                if(blowOutVolume <= 0)
                {
                    Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchRetractDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                }
                if (tipTouchSide == TipTouchSide.East)
                {
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.Clockwise);
                    if (tipTouchDragDistance > 0)
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.CounterClockwise);
                }
                else if (tipTouchSide == TipTouchSide.West)
                {
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.CounterClockwise);
                    if (tipTouchDragDistance > 0)
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.Clockwise);
                }
                else if (tipTouchSide == TipTouchSide.South)
                {
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.Clockwise);
                    if (tipTouchDragDistance > 0)
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.CounterClockwise);
                }
                else if (tipTouchSide == TipTouchSide.North)
                {
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.CounterClockwise);
                    if (tipTouchDragDistance > 0)
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.Clockwise);
                }
            }

            // Slow retraction out of tube holder
            if (isTubeHolder)
            {
                // Same fixed, slow retraction as in Aspirate: velocity 10 and acceleration 5,
                // ending aboveWellClearance above the well top.
                uint newVelocity = Convert.ToUInt32(10d * Calibration.GantryCalibration.ZCoefficient);
                float newAcceleration = Convert.ToSingle(5d * Calibration.GantryCalibration.ZCoefficientAcceleration);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, newVelocity);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, newAcceleration);
                Gantry.SafeGoto(Dimension.Z, pipetteAboveZMove - Convert.ToInt32(aboveWellClearance * Gantry.Z_Resolution));
            }

            // Restore Z motor speed
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, defaultZConstantSpeed);
            // The saved Z values, including both thresholds, are written back before the final Z
            // move.
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, defaultZAccelerationIn);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, defaultZAccelerationOut);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityMoveThreshold, defaultZMoveThreshold);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationThreshold, defaultZAccelerationThreshold);

            if (!stayAboveOfWell)
            {
                Gantry.Goto(Dimension.Z, 0);
            }
            else
            {
                Gantry.Goto(Dimension.Z, pipetteAboveZMove - Convert.ToInt32(aboveWellClearance * Gantry.Z_Resolution));
            }

            //Update volume in well            
            ShowLogData(logData, "Update well volume");
            // Bookkeeping adds the requested, unbiased volume to every row named in the channel
            // map for this column. Reservoirs and tube holders keep no per-well volume.
            if (teachLocation is StripTubeInfo)
            {
                UpdateWellVolume<StripTubeInfo>(channelsToChange, teachLocation, volume, column);
            }
            else if (teachLocation is PlateInfo)
            {
                UpdateWellVolume<PlateInfo>(channelsToChange, teachLocation, volume, column);
            }

            // The tip content is read back for the log. A value below W_MinTolerance only produces
            // a warning.
            motorWPosition = GetMotorWPosition();
            motorPositionInVolume = Convert.ToSingle(motorWPosition / Calibration.Pipettor.W_Resolution);
            ShowLogData(logData, string.Format("Current volume in tips {0}", motorPositionInVolume));

            if (motorPositionInVolume < Calibration.Pipettor.W_MinTolerance)
            {
                logData.Class = LogDataType.Warning;
                ShowLogData(logData, "Current volume is lower than min tolerance, please check dispense property and liquid class");
                logData.Class = LogDataType.Status;
            }

            ShowLogData(logData, "Dispense completed");
            OnOperationCompleted(m_operation, Exquisitor.Compact.Infrastructure.OperationResult.Success, null);
        }

        /// <summary>
        /// Forwards with zero drag and stayAboveOfWell false, so the tip ends at Z home.
        /// </summary>
        public void Mix(DeckStation location, string row, ushort column, string pipetteChannel, float volume, float dynamicTipExtension, float distanceFromWellBottomAspirate, float distanceFromWellBottomDispense, string liquidClass, ushort cycle, float preAspirateVolume, TipTouchSide tipTouchSide, float tipTouchRetractDistance, float tipTouchHorizontalOffset, float blowout)
        {
            this.Mix(location, row, column, pipetteChannel, volume, dynamicTipExtension, distanceFromWellBottomAspirate, distanceFromWellBottomDispense, liquidClass, cycle, preAspirateVolume, tipTouchSide, tipTouchRetractDistance, tipTouchHorizontalOffset, 0f, blowout, false);
        }

        /// <summary>
        /// Mixes by repeating aspirate and dispense at one well for the given number of cycles. W
        /// returns to the same base position after each dispense, so the tip content after the loop
        /// equals the content after the pre-aspirate. Blow-out, tip touch, retraction and tuning
        /// restore then follow as in Dispense.
        /// </summary>
        public void Mix(DeckStation location, string row, ushort column, string pipetteChannel, float volume, float dynamicTipExtension, float distanceFromWellBottomAspirate, float distanceFromWellBottomDispense, string liquidClass, ushort cycle, float preAspirateVolume, TipTouchSide tipTouchSide, float tipTouchRetractDistance, float tipTouchHorizontalOffset, float tipTouchDragDistance, float blowout, bool stayAboveOfWell)
        {
            // Create log data
            LogData logData = new LogData
            {
                Area = LogArea.Instrument,
                Class = LogDataType.Status,
                Description = "Validating mix operation",
                Device = string.Empty,
                Operation = CurrentOperationID
            };

            ShowLogData(logData, "Validating mix operation");

            // cycle is an unsigned short, so the cycle test rejects only 0. A volume above 200 µl
            // is rejected as well, with 200 printed as the capacity.
            if (volume <= 0 || cycle <= 0)
            {
                throw ErrorResources.GetSystemException("Invalid cycle parameters");
            }

            if (volume <= 0)
            {
                throw ErrorResources.GetSystemException("Invalid cycle parameters");
            }

            if (volume > 200f)
			{
                throw ErrorResources.GetSystemException("Unable to perform mix because volume {0} over tips capacity {1}", volume, (ushort)200);
			}

            float x = 0;
            float y = 0;
            float firstZMovement = 0;
            float aboveWellClearance = 2f;
            int pipetteAboveZMove = 0;
            int pipetteBottomZMovement = 0;
            int pipetteZStartMovementAspirate = 0;
            int pipetteZStartMovementDispense = 0;
            int pipetteZEndMovementAspirate = 0;
            int pipetteZEndMovementDispense = 0;
            bool isTubeHolder = false;
            // The tip-touch side is validated before any reads or motion.
            CheckAllowTipTouch(location, row, column, tipTouchSide);
            int motorWPosition = GetMotorWPosition();
            float motorPositionInVolume = motorWPosition / Calibration.Pipettor.W_Resolution;            
            ShowLogData(logData, string.Format("Current volume in tips {0}", motorPositionInVolume));
            ShowLogData(logData, "Get teachpoint and labware");
            TeachArea teachArea = PlateUtility.GetTeachArea(location, Calibration);            
            Deck teachLocation = PlateUtility.GetSelectedDeck<Deck>(teachArea.ID, Configuration);
            ShowLogData(logData, "validating labware");

            // Each branch yields separate aspirate and dispense start heights from their own
            // distances from the bottom, while both share the same well top and bottom.
            if (teachLocation is StripTubeInfo)
            {
                StripTubeInfo stripTubeInfo = teachLocation as StripTubeInfo;
                float homeX = Convert.ToSingle(teachArea.HomeX + stripTubeInfo.StripTube.TeachingColOffset * Gantry.X_Resolution);
                float homeY = Convert.ToSingle(teachArea.HomeY + stripTubeInfo.StripTube.TeachingRowOffset * Gantry.Y_Resolution);
                float z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (stripTubeInfo.StripTube.TeachingZOffset * Gantry.Z_Resolution));

                x = PlateUtility.GetColumnCoordinate(homeX, column, stripTubeInfo.StripTube.ColOffset, 6, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetRowCoordinate(homeY, row, pipetteChannel, stripTubeInfo.StripTube.RowOffset, location, Gantry.Y_Resolution, Gantry.MinY);
                pipetteAboveZMove = Convert.ToInt32(z - ((stripTubeInfo.StripTube.PadHeight + stripTubeInfo.StripTube.WellDepth) * Gantry.Z_Resolution));
                pipetteZStartMovementAspirate = Convert.ToInt32(z - ((stripTubeInfo.StripTube.PadHeight + distanceFromWellBottomAspirate) * Gantry.Z_Resolution));
                pipetteZStartMovementDispense = Convert.ToInt32(z - ((stripTubeInfo.StripTube.PadHeight + distanceFromWellBottomDispense) * Gantry.Z_Resolution));
                pipetteBottomZMovement = Convert.ToInt32(z - (stripTubeInfo.StripTube.PadHeight * Gantry.Z_Resolution));
                //to dynamic add on.
                firstZMovement = stripTubeInfo.StripTube.WellDepth;                             
                aboveWellClearance = stripTubeInfo.StripTube.AboveWellClearance;
                PlateUtility.GetShiftedRow(row, pipetteChannel);
            }
            else if (teachLocation is PlateInfo)
            {
                PlateInfo plateInfo = teachLocation as PlateInfo;
                float homeX = Convert.ToSingle(teachArea.HomeX + plateInfo.Plate.TeachingColOffset * Gantry.X_Resolution);
                float homeY = Convert.ToSingle(teachArea.HomeY + plateInfo.Plate.TeachingRowOffset * Gantry.Y_Resolution);
                float z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (plateInfo.Plate.TeachingZOffset * Gantry.Z_Resolution));

                x = PlateUtility.GetColumnCoordinate(homeX, column, plateInfo.Plate.ColOffset, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetRowCoordinate(homeY, row, pipetteChannel, plateInfo.Plate.RowOffset, location, Gantry.Y_Resolution, Gantry.MinY);
                pipetteAboveZMove = Convert.ToInt32(z - ((plateInfo.Plate.PadHeight + plateInfo.Plate.WellDepth) * Gantry.Z_Resolution));
                pipetteZStartMovementAspirate = Convert.ToInt32(z - ((plateInfo.Plate.PadHeight + distanceFromWellBottomAspirate) * Gantry.Z_Resolution));
                pipetteZStartMovementDispense = Convert.ToInt32(z - ((plateInfo.Plate.PadHeight + distanceFromWellBottomDispense) * Gantry.Z_Resolution));
                pipetteBottomZMovement = Convert.ToInt32(z - (plateInfo.Plate.PadHeight * Gantry.Z_Resolution));
                //to dynamic add on.
                firstZMovement = plateInfo.Plate.WellDepth;                       
                aboveWellClearance = plateInfo.Plate.AboveWellClearance;
                PlateUtility.GetShiftedRow(row, pipetteChannel);
            }
            else if (teachLocation is TubeHolderInfo)
            {
                TubeHolderInfo tubeHolderInfo = teachLocation as TubeHolderInfo;
                float homeX = Convert.ToSingle(teachArea.HomeX + tubeHolderInfo.TubeHolder.TeachingColOffset * Gantry.X_Resolution);
                float homeY = Convert.ToSingle(teachArea.HomeY + tubeHolderInfo.TubeHolder.TeachingRowOffset * Gantry.Y_Resolution);
                float z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (tubeHolderInfo.TubeHolder.TeachingZOffset * Gantry.Z_Resolution));

                x = PlateUtility.GetColumnCoordinate(homeX, column, tubeHolderInfo.TubeHolder.ColOffset, tubeHolderInfo.TubeHolder.WellColNo, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetSingleChannelRowCoordinate(homeY, row, pipetteChannel, tubeHolderInfo.TubeHolder.RowOffset, tubeHolderInfo.TubeHolder.WellRowNo, location, Gantry.Y_Resolution, Gantry.MinY);
                pipetteAboveZMove = Convert.ToInt32(z - ((tubeHolderInfo.TubeHolder.PadHeight + tubeHolderInfo.TubeHolder.WellDepth) * Gantry.Z_Resolution));
                pipetteBottomZMovement = Convert.ToInt32(z - (tubeHolderInfo.TubeHolder.PadHeight * Gantry.Z_Resolution));
                pipetteZStartMovementAspirate = Convert.ToInt32(pipetteBottomZMovement - distanceFromWellBottomAspirate * Gantry.Z_Resolution);
                pipetteZStartMovementDispense = Convert.ToInt32(pipetteBottomZMovement - distanceFromWellBottomDispense * Gantry.Z_Resolution);
                //to dynamic add on.
                firstZMovement = tubeHolderInfo.TubeHolder.WellDepth;              
                aboveWellClearance = tubeHolderInfo.TubeHolder.AboveWellClearance;
                isTubeHolder = true;
            }
            else
            {
                throw ErrorResources.GetSystemException("Unable to perform operation because invalid labware at station {0}", location);
            }

            // A missing liquid class throws before any motion.
            LiquidClass liquidClassFound = this.LiquidProfile.GetLiquidClass(liquidClass);

            if (liquidClassFound == null)
            {
                throw ErrorResources.GetSystemException("Unable to get liquid class {0}", liquidClass);
            }

            ShowLogData(logData, "Applying liquid class :" + liquidClass);
            ShowLogData(logData, string.Format("Aspirate W-Velocity : {0}µl/s, W-Acceleration : {1}µl/s^2", liquidClassFound.Aspirate.WParameter.Velocity, liquidClassFound.Aspirate.WParameter.Acceleration));
            ShowLogData(logData, string.Format("Aspirate Into Well Z-Velocity : {0}mm/s, Z-Acceleration : {1}mm/s^2", liquidClassFound.Aspirate.ZParameter.VelocityIntoWell, liquidClassFound.Aspirate.ZParameter.AccelerationIntoWell));
            ShowLogData(logData, string.Format("Aspirate Out of Well Z-Velocity : {0}mm/s, Z-Acceleration : {1}mm/s^2", liquidClassFound.Aspirate.ZParameter.VelocityOutOfWell, liquidClassFound.Aspirate.ZParameter.AccelerationOutOfWell));
            ShowLogData(logData, string.Format("Dispense W-Velocity : {0}µl/s, W-Acceleration : {1}µl/s^2", liquidClassFound.Dispense.WParameter.Velocity, liquidClassFound.Dispense.WParameter.Acceleration));
            ShowLogData(logData, string.Format("Dispense Into Well Z-Velocity : {0}mm/s, Z-Acceleration : {1}mm/s^2", liquidClassFound.Dispense.ZParameter.VelocityIntoWell, liquidClassFound.Dispense.ZParameter.AccelerationIntoWell));
            ShowLogData(logData, string.Format("Dispense Out of Well Z-Velocity : {0}mm/s, Z-Acceleration : {1}mm/s^2", liquidClassFound.Dispense.ZParameter.VelocityOutOfWell, liquidClassFound.Dispense.ZParameter.AccelerationOutOfWell));
            // Biased correction
            double adjustedVolume = 0;

            // Check whether there is any linear or polynomial equation
            if (liquidClassFound.Equation != null && liquidClassFound.Equation.Coefficient != null && liquidClassFound.Equation.Coefficient.Count > 0)
            {
                // Same bias polynomial as in Aspirate and Dispense: the sum of Value ×
                // volume^Order, or the plain volume when there are no coefficients.
                foreach (PolynomialCoefficient coefficient in liquidClassFound.Equation.Coefficient)
                {
                    adjustedVolume += coefficient.Value * Math.Pow(volume, coefficient.Order);
                }
            }
            else
            {
                // If not available, adjusted volume is equal to actual aspirate volume
                adjustedVolume = volume;
            }

            // W_MaxLimitInSteps is overwritten as in Aspirate and then divided back into µl: at 40
            // steps per µl, 8512 / 40 = 212.8 µl. Current content + biased volume + pre-aspirate
            // must stay below that, and the post-aspirate slot in the message is always 0.
            Calibration.Pipettor.W_MaxLimitInSteps = Convert.ToInt32(512 + 200 * Calibration.Pipettor.W_Resolution);
            double volumeAfterPreASpirate = motorPositionInVolume + adjustedVolume + preAspirateVolume;
            if (volumeAfterPreASpirate >= Calibration.Pipettor.W_MaxLimitInSteps / Calibration.Pipettor.W_Resolution)
            {
                throw ErrorResources.GetSystemException("Existing volume {0}µl + Preaspirate volume {1}µl + Post-aspirate volume {2}µl + Adjusted volume {3}µl is over tips limit {4}µl", motorPositionInVolume, preAspirateVolume, 0, adjustedVolume, (ushort)200);
            }

            // One Z travel is computed and subtracted from both start heights. The aspirate window
            // and the dispense window must both pass, each with its own error message.
            double dynamicTipsMovementInSteps = adjustedVolume * dynamicTipExtension * Calibration.GantryCalibration.ZResolution;
            pipetteZEndMovementAspirate = Convert.ToInt32(pipetteZStartMovementAspirate - dynamicTipsMovementInSteps);
            pipetteZEndMovementDispense = Convert.ToInt32(pipetteZStartMovementDispense - dynamicTipsMovementInSteps);
            
            if (pipetteZEndMovementAspirate < pipetteAboveZMove || pipetteZEndMovementAspirate > pipetteBottomZMovement || pipetteZStartMovementAspirate < pipetteAboveZMove || pipetteZStartMovementAspirate > pipetteBottomZMovement)
            {
                base.ShowDebugMessage(string.Format("Aspirate Above:{0}-Bottom:{1}, Start:{2}, End:{3}", pipetteAboveZMove, pipetteBottomZMovement, pipetteZEndMovementAspirate, pipetteZStartMovementAspirate));
                throw ErrorResources.GetSystemException("Invalid dynamic extension. Well depth {0}mm distance from bottom {1}mm. dynamic extension required {2}mm", firstZMovement, distanceFromWellBottomAspirate, adjustedVolume * dynamicTipExtension);
            }
            
            if (pipetteZStartMovementDispense < pipetteAboveZMove || pipetteZStartMovementDispense > pipetteBottomZMovement || pipetteZEndMovementDispense < pipetteAboveZMove || pipetteZEndMovementDispense > pipetteBottomZMovement)
            {
                base.ShowDebugMessage(string.Format("Dispense Above:{0}-Bottom:{1}, Start:{2}, End:{3}", pipetteAboveZMove, pipetteBottomZMovement, pipetteZStartMovementDispense, pipetteZEndMovementDispense));
                throw ErrorResources.GetSystemException("Invalid dynamic extension. Well depth {0}mm distance from bottom {1}mm. dynamic extension required {2}mm", firstZMovement, distanceFromWellBottomDispense, adjustedVolume * dynamicTipExtension);
            }

            #region construct CAN data (gantry)
            // Save down current Z speed and acceleration
            uint defaultZConstantSpeed = BitConverter.ToUInt32(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs), 0);
            float defaultZAccelerationIn = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell), 0);
            float defaultZAccelerationOut = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell), 0);
            float defaultZMoveThreshold = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityMoveThreshold), 0);
            float defaultZAccelerationThreshold = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationThreshold), 0);
            // Save down current w speed 
            uint defaultWVelocity = BitConverter.ToUInt32(ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW), 0);
            float defaultWAcceleration = BitConverter.ToSingle(ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.AccelerationW), 0);

            //Aspirate
            uint zAspirateConstantVelocity = Convert.ToUInt32(liquidClassFound.Aspirate.ZParameter.VelocityIntoWell * Calibration.GantryCalibration.ZCoefficient);
            uint zAspirateVelocityOut = Convert.ToUInt32(liquidClassFound.Aspirate.ZParameter.VelocityOutOfWell * Calibration.GantryCalibration.ZCoefficient);
            float zAspirateAccelerationIn = Convert.ToSingle(liquidClassFound.Aspirate.ZParameter.AccelerationIntoWell * Calibration.GantryCalibration.ZCoefficientAcceleration);
            float zAspirateAccelerationOut = Convert.ToSingle(liquidClassFound.Aspirate.ZParameter.AccelerationOutOfWell * Calibration.GantryCalibration.ZCoefficientAcceleration);

            uint wAspirateMotorVelocity = Convert.ToUInt32(liquidClassFound.Aspirate.WParameter.Velocity * Calibration.Pipettor.W_Resolution);
            float wAspirateMotorAcceleration = Convert.ToSingle(liquidClassFound.Aspirate.WParameter.Acceleration * Calibration.Pipettor.W_Resolution);

            //Dispense
            uint zDispenseMotorVelocity = Convert.ToUInt32(liquidClassFound.Dispense.ZParameter.VelocityIntoWell * Calibration.GantryCalibration.ZCoefficient);
            uint zDispenseMotorMaxSpeedOut = Convert.ToUInt32(liquidClassFound.Dispense.ZParameter.VelocityOutOfWell * Calibration.GantryCalibration.ZCoefficient);
            float zDispenseAcceleration = Convert.ToSingle(liquidClassFound.Dispense.ZParameter.AccelerationIntoWell * Calibration.GantryCalibration.ZCoefficientAcceleration);
            float zDispenseAccelerationOut = Convert.ToSingle(liquidClassFound.Dispense.ZParameter.AccelerationOutOfWell * Calibration.GantryCalibration.ZCoefficientAcceleration);

            uint wMotorMaxSpeed = Convert.ToUInt32(liquidClassFound.Dispense.WParameter.Velocity * Calibration.Pipettor.W_Resolution);
            float wAcceleration = Convert.ToSingle(liquidClassFound.Dispense.WParameter.Acceleration * Calibration.Pipettor.W_Resolution);
            #endregion

            ShowLogData(logData, "Move above well");
            Gantry.GotoLocation = location;
            Gantry.SafeGoto(Convert.ToInt32(x), Convert.ToInt32(y));            
            // Mix descends to the well top with SafeGoto, whereas Aspirate and Dispense use Goto
            // for this step.
            Gantry.SafeGoto(Dimension.Z, pipetteAboveZMove);
            motorWPosition = GetMotorWPosition();
            motorPositionInVolume = motorWPosition / Calibration.Pipettor.W_Resolution;
            // The pre-aspirate target is the current W position plus preAspirateVolume in steps,
            // and W moves there only when that volume is positive.
            int motorWStops = Convert.ToInt32(motorWPosition + (preAspirateVolume * Calibration.Pipettor.W_Resolution));

            // Pre-aspirate
            if (preAspirateVolume > 0)
            {
                ShowLogData(logData, string.Format("Preaspirate {0}µl", preAspirateVolume));
                Goto(motorWStops);
            }

            // The W position after the pre-aspirate becomes the base for every cycle: each
            // aspirate starts from it and each dispense returns to it. Example: base 2200, biased
            // volume 50 µl at 40 steps per µl, so W goes to 4200 and back to 2200 in every cycle.
            int pipetteVolume = Convert.ToInt32(GetMotorWPosition());
            // Perform cycles
            for (int index = 0; index < cycle; index++)
            {
                // The cycle index is logged starting from 0.
                ShowLogData(logData, string.Format("Mix cycle : {0}", index));

                //Aspirate
                // Set up motor speed
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zAspirateConstantVelocity);
                // Aspirate tuning is set at the top of every cycle, because the dispense half of
                // the previous cycle left dispense values on the board.
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, zAspirateAccelerationIn);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, zAspirateAccelerationOut);
                SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW, wAspirateMotorVelocity);
                SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.AccelerationW, wAspirateMotorAcceleration);

                //Move into bottom of well, tips does not come in contact with barrier
                if (dynamicTipExtension == 0)
                {
                    ShowLogData(logData, string.Format("Move into bottom well {0}mm", pipetteZEndMovementAspirate));
                }
                else
                {
                    logData.Class = LogDataType.Information;
                    ShowLogData(logData, string.Format("Move into DTX start position {0}mm", pipetteZEndMovementAspirate));
                    logData.Class = LogDataType.Status;
                }
                // Z goes to the aspirate end height, which equals the start height when there is
                // no extension.
                Gantry.Goto(Dimension.Z, pipetteZEndMovementAspirate);

                // Restore Z motor max speed when Z moves above the well
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zAspirateVelocityOut);

                // Pipettor movement aspirate
                motorWStops = pipetteVolume;

                // With extension, W moves up by the biased volume while Z travels extension ×
                // volume mm clockwise. Inside DynamicTipsMovement, the Mix velocity is chosen
                // according to this direction.
                if (dynamicTipExtension > 0)
                {
                    double movementTotalTime = dynamicTipExtension * adjustedVolume;
                    ShowLogData(logData, string.Format("Dynamic well extension {0} mm/µl", dynamicTipExtension));
                    motorWStops += Convert.ToInt32(adjustedVolume * Calibration.Pipettor.W_Resolution);
                    DynamicTipsMovement(movementTotalTime, ClockDirection.Clockwise, motorWStops, 1000, 0, true);
                }
                else
                {
                    motorWStops = Convert.ToInt32(motorWStops + (adjustedVolume * Calibration.Pipettor.W_Resolution));
                    Goto(motorWStops);
                }
                
                //Dispense
                // Set up motor speed
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zDispenseMotorVelocity);
                // Dispense tuning for this half of the cycle. As in Dispense, the W acceleration
                // goes to the CCW-profile parameter.
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, zDispenseAcceleration);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, zDispenseAccelerationOut);
                SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW, wMotorMaxSpeed);
                SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, PipetteTuning.CCWPROFILE_MAXACCELERATION, wAcceleration);


                //Move into bottom of well, no tips come in contact with barrier
                if (dynamicTipExtension == 0)
                {
                    // The logged value is a distance expression in mm; it is not the step target
                    // used by the move below.
                    ShowLogData(logData, string.Format("Move into bottom well {0}mm", distanceFromWellBottomDispense + (dynamicTipExtension * adjustedVolume)));
                }
                else
                {
                    logData.Class = LogDataType.Information;
                    ShowLogData(logData, string.Format("Move into DTX start position {0}mm", distanceFromWellBottomDispense + (dynamicTipExtension * adjustedVolume)));
                    logData.Class = LogDataType.Status;
                }
                // Z moves to the dispense start height, which differs from the aspirate height
                // whenever the two distances from the bottom differ.
                Gantry.Goto(Dimension.Z, pipetteZStartMovementDispense);

                //Ready to dispense
                if (dynamicTipExtension > 0)
                {
                    ShowLogData(logData, string.Format("Dynamic well extension {0} mm/µl", dynamicTipExtension));
                    // W returns by the biased volume to the base while Z travels
                    // counter-clockwise. Aspirate tuning is then put back because
                    // DynamicTipsMovement replaced it.
                    motorWStops = Convert.ToInt32(motorWStops - adjustedVolume * Calibration.Pipettor.W_Resolution);
                    float movementTotalTime = Convert.ToSingle(dynamicTipExtension * adjustedVolume);
                    DynamicTipsMovement(movementTotalTime, ClockDirection.CounterClockwise, motorWStops, 1000, 0, true);
                    
                    // Restore motor speed
                    Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zAspirateConstantVelocity);
                    Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, zAspirateAccelerationIn);
                    Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, zAspirateAccelerationOut);
                    SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW, wAspirateMotorVelocity);
                    SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.AccelerationW, wAspirateMotorAcceleration);
                }
                else if (dynamicTipExtension == 0)
                {
                    // Without extension, the Z constant-velocity parameter is set to the dispense
                    // out-of-well value before W moves back to the base.
                    Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zDispenseMotorMaxSpeedOut);
                    motorWStops = Convert.ToInt32(motorWStops - adjustedVolume * Calibration.Pipettor.W_Resolution);
                    Goto(motorWStops);
                }
                
            }

            // Blow-out is measured from the final dispense position, which is the base. Z is first
            // raised by the retract distance, then W is lowered by blowout × W_Resolution.
            if(blowout > 0)
            {
                Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchRetractDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                ShowLogData(logData, string.Format("Perform blowout {0} µl", blowout));
                var blowoutMovement = Convert.ToInt32(motorWStops - blowout * Calibration.Pipettor.W_Resolution);
                Goto(blowoutMovement);
            }

            ShowLogData(logData, string.Format("Post operations {0}ms delay", liquidClassFound.Dispense.WParameter.PostOperationDelay));
            Thread.Sleep(liquidClassFound.Dispense.WParameter.PostOperationDelay);

            // Tip touch
            if (tipTouchSide != TipTouchSide.Off)
            {
                ShowLogData(logData, "Tip touch");
                // As in Dispense, the retract is skipped when blow-out has already raised Z.
                if (blowout <= 0)
                {
                    Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchRetractDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                }
                if (tipTouchSide == TipTouchSide.East)
                {
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.Clockwise);
                    if (tipTouchDragDistance > 0)
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.CounterClockwise);
                }
                else if (tipTouchSide == TipTouchSide.West)
                {
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.CounterClockwise);
                    if (tipTouchDragDistance > 0)
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.Clockwise);
                }
                else if (tipTouchSide == TipTouchSide.South)
                {
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.Clockwise);
                    if (tipTouchDragDistance > 0)
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.CounterClockwise);
                }
                else if (tipTouchSide == TipTouchSide.North)
                {
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.CounterClockwise);
                    if (tipTouchDragDistance > 0)
                    {
                        Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchDragDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                    }
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.Clockwise);
                }
            }

            // Slow retraction out of tube holder
            if (isTubeHolder)
            {
                // Same fixed, slow tube-holder retraction as in Aspirate and Dispense.
                uint newVelocity = Convert.ToUInt32(10d * Calibration.GantryCalibration.ZCoefficient);
                float newAcceleration = Convert.ToSingle(5d * Calibration.GantryCalibration.ZCoefficientAcceleration);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, newVelocity);
                Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, newAcceleration);
                Gantry.SafeGoto(Dimension.Z, pipetteAboveZMove - Convert.ToInt32(aboveWellClearance * Gantry.Z_Resolution));
            }

            // Restore Z motor speed
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, defaultZConstantSpeed);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, defaultZAccelerationIn);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, defaultZAccelerationOut);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityMoveThreshold, defaultZMoveThreshold);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationThreshold, defaultZAccelerationThreshold);

            // Mix uses SafeGoto for the final Z move, where Aspirate and Dispense use Goto.
            if (!stayAboveOfWell)
            {
                Gantry.SafeGoto(Dimension.Z, 0);
            }
            else
            {
                Gantry.SafeGoto(Dimension.Z, pipetteAboveZMove - Convert.ToInt32(aboveWellClearance * Gantry.Z_Resolution));
            }
                                   
            // The tip content after mixing is logged. A value below W_MinTolerance only produces a
            // warning.
            motorPositionInVolume = GetMotorWPosition() / Calibration.Pipettor.W_Resolution;
            ShowLogData(logData, string.Format("Current volume in tips {0}", motorPositionInVolume));

            if (motorPositionInVolume < Calibration.Pipettor.W_MinTolerance)
            {
                logData.Class = LogDataType.Warning;
                ShowLogData(logData, "Current volume is lower than min tolerance, please check mix property and liquid class");
                logData.Class = LogDataType.Status;
            }

            ShowLogData(logData, "Completed Mix");
            OnOperationCompleted(m_operation, Exquisitor.Compact.Infrastructure.OperationResult.Success, null);
                        
        }
        #endregion

        #region Execute Method
        /// <summary>
        /// Execute selected operation.
        /// </summary>
        protected override void Execute()
        {
            // A second Execute while the flag is set throws with the module name attached. The
            // flag is cleared in finally, so a failed operation does not leave the module locked.
            // The same flag makes CheckWasteBinDoor wait instead of throwing, and keeps
            // QueryWasteBinStatus polling.
            if (m_isBusy)
            {
                var exception = ErrorResources.GetSystemException("Pipette is busy on another operation.");
                exception.ModuleName = Name;
                throw exception;
            }

            try
            {
                m_isBusy = true;
                // Dispatch compares exact types, so an operation whose runtime type derives from
                // one of these classes falls through to the final throw.
                if (m_operationType == typeof(Operations.Pipette.Home))
                {
                    Home();
                }

                else if (m_operationType == typeof(Operations.Pipette.OnTips))
                {
                    OnTips operation = m_operation as OnTips;
                    // The eight-argument OnTips overload lets the private method report
                    // completion; every other operation reports from inside its own method.
                    OnTips(operation.Location, operation.Row, operation.Column, operation.PipetteChannel, operation.IsEnableTipsDetection, operation.UseCurrentXLocation, operation.RetryTipsDetection, operation.TipsDetectionDuration);
                }

                else if (m_operationType == typeof(Operations.Pipette.OffTips))
                {
                    OffTips operation = m_operation as OffTips;
                    OffTips(operation.Location, operation.Row, operation.Column, operation.PipetteChannel);
                }

                else if (m_operationType == typeof(Operations.Pipette.Aspirate))
                {
                    Aspirate operation = m_operation as Aspirate;
                    Aspirate(operation.Location, operation.Row, operation.Column, operation.PipetteChannel, operation.Volume, operation.PreAspirateVolume, operation.PostAspirateVolume, operation.LiquidClass, operation.DistanceFromWellBottom, operation.TipTouchSide, operation.TipTouchRetractDistance, operation.TipTouchHorizontalOffset, operation.TipTouchDragDistance, operation.DynamicTipExtension, operation.StayAboveOfWell);
                }

                else if (m_operationType == typeof(Operations.Pipette.Dispense))
                {
                    Dispense operation = m_operation as Dispense;
                    Dispense(operation.Location, operation.Row, operation.Column, operation.PipetteChannel, operation.Volume, operation.EmptyTips, operation.BlowOutVolume, operation.LiquidClass, operation.DistanceFromWellBottom, operation.TipTouchSide, operation.TipTouchRetractDistance, operation.TipTouchHorizontalOffset, operation.TipTouchDragDistance, operation.DynamicTipExtension, operation.StayAboveOfWell);
                }

                else if (m_operationType == typeof(Operations.Pipette.Mix))
                {
                    Mix operation = m_operation as Mix;
                    Mix(operation.Location, operation.Row, operation.Column, operation.PipetteChannel, operation.Volume, operation.DynamicTipExtension, operation.DistanceFromWellBottomAspirate, operation.DistanceFromWellBottomDispense, operation.LiquidClass, operation.Cycle, operation.PreAspirateVolume, operation.TipTouchSide, operation.TipTouchRetractDistance, operation.TipTouchHorizontalOffset, operation.TipTouchDragDistance, operation.BlowoutVolume, operation.StayAboveOfWell);
                }

                else if (m_operationType == typeof(Operations.Pipette.EmptyTips))
                {
                    EmptyTips operation = m_operation as EmptyTips;
                    EmptyTips(operation.Location, operation.Row, operation.Column, operation.PipetteChannel, operation.LiquidClass, operation.DistanceFromWellBottom, operation.TipTouchSide, operation.TipTouchRetractDistance, operation.TipTouchHorizontalOffset, operation.StayAboveOfWell);
                }

                else if (m_operationType == typeof(Operations.Pipette.OnUVLight))
                {
                    // Before the UV light is switched on, two tuning values of the UV motor board,
                    // MinDutyCycle and index 209, are read as floats and stored on the operation.
                    // The requested density is then applied.
                    var minDutyCycleData = this.ReadTuning(BlueJayFirmwareConstants.UvBrushlessMotorLeft, BlueJayFirmwareConstants.MinDutyCycle);
                    var maxDutyCycleData = this.ReadTuning(BlueJayFirmwareConstants.UvBrushlessMotorLeft, 209);
                    var operation = m_operation as OnUVLight;
                    operation.MinDutyCycle = BitConverter.ToSingle(minDutyCycleData, 0);
                    operation.MaxDutyCycle = BitConverter.ToSingle(maxDutyCycleData, 0);
                    OnUVLight(operation.Density);
                }

                else if (m_operationType == typeof(Operations.Pipette.OffUVLight))
                {
                    OffUVLight();
                }

                else
                {
                    // An unknown operation type throws inside the try block, so the busy flag is
                    // still cleared.
                    throw ErrorResources.GetSystemException("Cannot execute the undefined operation!");
                }
            }
            finally
            {
                m_isBusy = false;
            }
        }
        #endregion

        #region UV Module methods
        /// <summary>
        /// Configuration PWM settings.
        /// </summary>
        /// <param name="direction">The direction for value sent. 0 or 1.</param>
        /// <param name="dutyCycle">The duty cycle.</param>
        public void PWM(PWMDirection direction, short dutyCycle)
        {
            // The payload is a 32-bit value with the direction in bit 16 (set for any direction
            // other than Clockwise) and the duty cycle in the low 16 bits, reversed to big-endian.
            // Example: counter-clockwise with duty 500 gives 0x000101F4, sent as 00 01 01 F4.
            int i = (direction == PWMDirection.Clockwise) ? 0 : 1;
            int value = (i * 0x10000) + dutyCycle;
            byte[] data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            CommandHandshake((byte)Agilent.Common.Compact.IO.DeviceID.GantryPowerMiscUi, data, (byte)UVPipetteCommandID.SetPWMConfig, Command.SETVAR);
        }

        /// <summary>
        /// Configuration PWM settings for UV lamp
        /// </summary>
        /// <param name="motorID">Motor ID</param>
        /// <param name="direction">The direction for value sent. 0 or 1.</param>
        /// <param name="dutyCycle">The duty cycle.</param>
        public void PWMConfigUV(byte motorID, ClockDirection direction, float dutyCycle)
        {
            //Convert duty cycle into hundredths
            int dcPercent = Convert.ToInt32(dutyCycle * 100f);

            //Convert to byte array (2 byte only)
            byte[] DCBytes = BitConverter.GetBytes(dcPercent);
            // The duty cycle is sent in hundredths, as the two low-order bytes of the reversed
            // integer with the most significant byte first. For example, 12.5 becomes 1250 =
            // 0x04E2 and is sent as 04 E2 after the motor ID and direction bytes. Values above
            // 655.35 lose their upper bytes.
            Array.Reverse(DCBytes);

            //Construct the CAN payload
            byte[] data = new byte[4];
            data[0] = motorID;
            data[1] = (byte)direction;
            data[2] = DCBytes[2];
            data[3] = DCBytes[3];

            CommandHandshake((byte)Agilent.Common.Compact.IO.DeviceID.GantryPowerMiscUi, data, (byte)UVPipetteCommandID.SetPWMConfig, Command.SETVAR);
        }
        #endregion

        #region Default methods
        /// <summary>
        /// Reset various parameters to original value
        /// </summary>
        public void ResetDefaultParam()
        {
            // Sent to the pipettor motor with no payload. Home, OffTips and Abort call it before
            // their own W moves.
            CommandHandshake(BlueJayFirmwareConstants.PipettorMotor, null, (byte)PipetteCommandID.ResetDefaultParam, Command.SETVAR);
        }

        /// <summary>
        /// Brushless DC motor rotate to a specified position in steps
        /// </summary>
        /// <param name="step">The target position in steps.</param>
        public void Goto(int step)
        {
            // The target is an absolute W step position, sent as a big-endian 32-bit integer. The
            // liquid methods pass accumulated step targets, and 0 corresponds to an empty tip.
            byte[] data = BitConverter.GetBytes(step);
            Array.Reverse(data);
            CommandHandshake(BlueJayFirmwareConstants.PipettorMotor, data, (byte)PipetteCommandID.TurnTo, Command.SETVAR);
        }

        /// <summary>
        /// Interrupts the operation
        /// </summary>
        public void Stop()
        {
            // Payload-less stop command for the pipettor motor; Abort uses it.
            CommandHandshake(BlueJayFirmwareConstants.PipettorMotor, null, (byte)PipetteCommandID.Stop, Command.SETVAR);
        }

        /// <summary>
        /// Brushless DC motor rotate to a specified speed and direction
        /// </summary>
        public void Run(int speed, ClockDirection clockDirection)
        {
            // Speed and direction are packed into the payload by CANUtility.GetPayloadBytes.
            CommandHandshake(BlueJayFirmwareConstants.PipettorMotor, CANUtility.GetPayloadBytes(speed, clockDirection), (byte)PipetteCommandID.Run, Command.SETVAR);
        }

        /// <summary>
        /// Initialize Pipette's step limits
        /// </summary>
        public void Homing()
        {
            // Payload-less homing command for the W motor. Home uses it, over the waste bin when
            // tips were detected.
            CommandHandshake(BlueJayFirmwareConstants.PipettorMotor, null, (byte)PipetteCommandID.Homing, Command.SETVAR);
        }
        #endregion

        #region Empty Tips

        /// <summary>
        /// Empties the tip completely by driving W to 0 at a strip tube, reservoir or plate. It
        /// uses Dispense liquid-class speeds and applies no bias, blow-out or extension. The saved
        /// Z speeds are written back after the move and the bookkeeping, and the tip content before
        /// emptying is what gets credited to the wells.
        /// </summary>
        public void EmptyTips(DeckStation location, string row, ushort column, string pipetteChannel, string liquidClass, float distanceFromWellBottom, TipTouchSide tipTouchSide, float tipTouchRetractDistance, float tipTouchHorizontalOffset, bool stayAboveOfWell)
        {
            float homeX, homeY, x, y, z;
            int pipetteZMovement, pipetteZDispenseMovement;

            Dictionary<char, char> channels = new Dictionary<char, char>();

            // Create log data
            LogData logData = new LogData
            {
                Area = LogArea.Instrument,
                Class = LogDataType.Status,
                Description = "Validating Empty Tips operation",
                Device = string.Empty,
                Operation = "Empty Tips"
            };

            ShowLogData(logData, "Validating Empty Tips operation");
            CheckAllowTipTouch(location, row, column, tipTouchSide);

            // Get motorW position
            float motorWPosition = GetMotorWPosition();

            // Calculate in microlitre using calibration file
            float motorPositionInVolume = Convert.ToSingle(motorWPosition / Calibration.Pipettor.W_Resolution);

            // common parameters       
            TeachArea teachArea = PlateUtility.GetTeachArea(location, Calibration);
            Deck teachLocation = PlateUtility.GetSelectedDeck<Deck>(teachArea.ID, Configuration);            

            // Strip tubes and plates compute the well top and dispense height as Dispense does.
            // Reservoirs take X, Y and the top from the teach area and place the dispense height
            // BinDepth minus distance below it. Example: DistanceFromHomeZ 15000, BinDepth 40,
            // distance 5 and Z_Resolution 100 give 18500.
            if (teachLocation is StripTubeInfo)
            {
                StripTubeInfo stripTubeInfo = teachLocation as StripTubeInfo;
                homeX = Convert.ToSingle(teachArea.HomeX + stripTubeInfo.StripTube.TeachingColOffset * Gantry.X_Resolution);
                homeY = Convert.ToSingle(teachArea.HomeY + stripTubeInfo.StripTube.TeachingRowOffset * Gantry.Y_Resolution);
                z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (stripTubeInfo.StripTube.TeachingZOffset * Gantry.Z_Resolution));

                x = PlateUtility.GetColumnCoordinate(homeX, column, stripTubeInfo.StripTube.ColOffset, 6, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetRowCoordinate(homeY, row, pipetteChannel, stripTubeInfo.StripTube.RowOffset, location, Gantry.Y_Resolution, Gantry.MinY);
                pipetteZMovement = Convert.ToInt32(z - ((stripTubeInfo.StripTube.PadHeight + stripTubeInfo.StripTube.WellDepth) * Gantry.Z_Resolution));
                pipetteZDispenseMovement = Convert.ToInt32(z - ((stripTubeInfo.StripTube.PadHeight + distanceFromWellBottom) * Gantry.Z_Resolution));
                // The channel-to-row map for the strip tube is the one later used to credit the
                // emptied volume.
                channels = PlateUtility.GetShiftedRow(row, pipetteChannel);
                float wellVolume = stripTubeInfo.StripTube.WellVolume;
                ValidateWellVolume<StripTubeInfo>(channels, teachLocation, motorPositionInVolume, column, wellVolume);
            }
            else if (teachLocation is ReservoirInfo)
            {
                ReservoirInfo reservoirInfo = teachLocation as ReservoirInfo;
                homeX = teachArea.HomeX;
                homeY = teachArea.HomeY;
                x = homeX;
                y = homeY;

                pipetteZMovement = Convert.ToInt32(teachArea.DistanceFromHomeZ);
                pipetteZDispenseMovement = Convert.ToInt32(teachArea.DistanceFromHomeZ + ((reservoirInfo.Reservoir.BinDepth - distanceFromWellBottom) * Gantry.Z_Resolution));
            }
            else if (teachLocation is PlateInfo)
            {
                PlateInfo plateInfo = teachLocation as PlateInfo;
                homeX = Convert.ToSingle(teachArea.HomeX + plateInfo.Plate.TeachingColOffset * Gantry.X_Resolution);
                homeY = Convert.ToSingle(teachArea.HomeY + plateInfo.Plate.TeachingRowOffset * Gantry.Y_Resolution);
                z = Convert.ToSingle(teachArea.DistanceFromHomeZ + (plateInfo.Plate.TeachingZOffset * Gantry.Z_Resolution));

                x = PlateUtility.GetColumnCoordinate(homeX, column, plateInfo.Plate.ColOffset, Gantry.X_Resolution, Gantry.MinX);
                y = PlateUtility.GetRowCoordinate(homeY, row, pipetteChannel, plateInfo.Plate.RowOffset, location, Gantry.Y_Resolution, Gantry.MinY);
                pipetteZMovement = Convert.ToInt32(z - ((plateInfo.Plate.PadHeight + plateInfo.Plate.WellDepth) * Gantry.Z_Resolution));
                pipetteZDispenseMovement = Convert.ToInt32(z - ((plateInfo.Plate.PadHeight + distanceFromWellBottom) * Gantry.Z_Resolution));
                float wellVolume = plateInfo.Plate.WellVolume;
                ValidateWellVolume<PlateInfo>(channels, teachLocation, motorPositionInVolume, column, wellVolume);
            }
            else
            {
                throw ErrorResources.GetSystemException("Unable to perform operation because invalid labware at station {0}", location);
            }

            LiquidClass liquidClassFound = this.LiquidProfile.GetLiquidClass(liquidClass);
            if (liquidClassFound == null)
            {
                throw ErrorResources.GetSystemException("Unable to get liquid class {0}", liquidClass);
            }            

            Gantry.SafeGoto(Convert.ToInt32(x), Convert.ToInt32(y));
            // The door is checked, then Z goes to the well top at the current speed. Only after
            // that are the liquid-class values applied for the descent.
            CheckWasteBinDoor(location);
            Gantry.Goto(Dimension.Z, Convert.ToInt32(pipetteZMovement));

            // Save down current Z speed and acceleration
            uint currentZConstantVelocity = BitConverter.ToUInt32(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs), 0);
            // Only the three Z speed and acceleration values are saved here. This method does not
            // change the threshold parameters.
            float currentZAccelerationIn = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell), 0);
            float currentZAccelerationOut = BitConverter.ToSingle(Gantry.ReadTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell), 0);

            uint currentWVelocity = BitConverter.ToUInt32(ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW), 0);
            float currentWAcceleration = BitConverter.ToSingle(ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.AccelerationW), 0);
            
            uint zEmptyTipsConstantVelocity = Convert.ToUInt32(liquidClassFound.Dispense.ZParameter.VelocityIntoWell * Calibration.GantryCalibration.ZCoefficient);
            uint zEmptyTipsVelocityOut = Convert.ToUInt32(liquidClassFound.Dispense.ZParameter.VelocityOutOfWell * Calibration.GantryCalibration.ZCoefficient);

            float zEmptyTipsAcceleration = Convert.ToSingle(liquidClassFound.Dispense.ZParameter.AccelerationIntoWell * Calibration.GantryCalibration.ZCoefficientAcceleration);
            float zEmptyTipsAccelerationOut = Convert.ToSingle(liquidClassFound.Dispense.ZParameter.AccelerationOutOfWell * Calibration.GantryCalibration.ZCoefficientAcceleration);

            uint wEmptyTipsConstantVelocity = Convert.ToUInt32(liquidClassFound.Dispense.WParameter.Velocity * Calibration.Pipettor.W_Resolution);
            float wEmptyTipsAcceleration = Convert.ToSingle(liquidClassFound.Dispense.WParameter.Acceleration * Calibration.Pipettor.W_Resolution);

            
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zEmptyTipsConstantVelocity);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, zEmptyTipsAcceleration);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, zEmptyTipsAccelerationOut);
            SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.ConstantVelocityW, wEmptyTipsConstantVelocity);
            SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, PipetteTuning.CCWPROFILE_MAXACCELERATION, wEmptyTipsAcceleration);

            // Z goes to the dispense height, and then W is driven to 0, which expels the whole tip
            // content.
            Gantry.Goto(Dimension.Z, pipetteZDispenseMovement);
            // Pipettor movement
            Goto(0);

            // Tip touch here always raises Z by the retract distance and has no drag step. The
            // horizontal out-and-back pattern matches Aspirate.
            if (tipTouchSide != TipTouchSide.Off)
            {
                ShowLogData(logData, "Tip touch");
                Gantry.Move(Dimension.Z, Convert.ToInt32(tipTouchRetractDistance * Gantry.Z_Resolution), ClockDirection.CounterClockwise);
                if (tipTouchSide == TipTouchSide.East)
                {
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.Clockwise);
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.CounterClockwise);
                }
                else if (tipTouchSide == TipTouchSide.West)
                {
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.CounterClockwise);
                    Gantry.Move(Dimension.X, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.X_Resolution), ClockDirection.Clockwise);
                }
                else if (tipTouchSide == TipTouchSide.South)
                {
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.Clockwise);
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.CounterClockwise);
                }
                else if (tipTouchSide == TipTouchSide.North)
                {
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.CounterClockwise);
                    Gantry.Move(Dimension.Y, Convert.ToInt32(tipTouchHorizontalOffset * Gantry.Y_Resolution), ClockDirection.Clockwise);
                }
            }

            // Z returns to home before the well bookkeeping and before the saved Z values are
            // written back.
            Gantry.Goto(Dimension.Z, 0);

            if (teachLocation is StripTubeInfo)
            {
                // Wells are credited with the tip content measured before emptying, not with a
                // requested volume.
                UpdateWellVolume<StripTubeInfo>(channels, teachLocation, motorPositionInVolume, column);
            }
            else if (teachLocation is PlateInfo)
            {
                UpdateWellVolume<PlateInfo>(channels, teachLocation, motorPositionInVolume, column);
            }

            // The W position is read again after emptying and logged in µl.
            motorWPosition = GetMotorWPosition();
            motorPositionInVolume = Convert.ToSingle(motorWPosition / Calibration.Pipettor.W_Resolution);
            ShowLogData(logData, string.Format("Current volume in tips {0}", motorPositionInVolume));

            // Restore motor speed
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, currentZConstantVelocity);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, currentZAccelerationIn);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, currentZAccelerationOut);

            if (!stayAboveOfWell)
            {
                Gantry.Goto(Dimension.Z, 0);
            }

            OnOperationCompleted(m_operation, Exquisitor.Compact.Infrastructure.OperationResult.Success, null);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Get motor W position and convert to int
        /// </summary>
        /// <returns>Motor W position</returns>
        public int GetMotorWPosition()
        {
            // Reads the first four bytes of the PipettorRawStep tuning as a signed 32-bit integer.
            // Callers divide the result by W_Resolution to get µl.
            return BitConverter.ToInt32(ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.PipettorRawStep), 0);
        }

        /// <summary>
        /// The density is passed straight through as the duty cycle for motor 0, clockwise.
        /// PWMConfigUV multiplies it by 100.
        /// </summary>
        public void OnUVLight(float density)
        {
            //Turning on the UV
            PWMConfigUV(0, ClockDirection.Clockwise, density);
        }

        /// <summary>
        /// Switching off sends a duty cycle of 0 on the same motor and direction.
        /// </summary>
        public void OffUVLight()
        {
            //Turning off the UV
            PWMConfigUV(0, ClockDirection.Clockwise, 0);            
        }

        /// <summary>
        /// Get UV current density from firmware
        /// </summary>
        /// <param name="motorID">The UV light identifier.</param>
        public float GetUVDensity(byte motorID)
        {
            // The GETVAR request carries only the motor ID and uses the same command ID as the
            // setter.
            byte[] data = new byte[] { motorID };
            CANData response = CommandHandshake((byte)Agilent.Common.Compact.IO.DeviceID.GantryPowerMiscUi, data, (byte)UVPipetteCommandID.SetPWMConfig, Command.GETVAR);
            byte[] output = response.DataBytes;
            // The response's first two bytes are read little-endian, the opposite of the
            // big-endian order PWMConfigUV sends, and the result is divided by 100: bytes E2 04
            // give 1250, returned as 12.5.
            return (output[1] * 256 + output[0]) / 100.0f;
        }

        public override object Clone()
        {
            // The clone receives the same communication, profile, configuration, calibration,
            // gantry and power/misc references, so both modules act on the same objects. Reading
            // Gantry here stamps the current operation on it and throws if no gantry is set.
            // m_powerMisc is passed directly, so a null value is allowed.
            return new PipetteModule(m_communication, LiquidProfile, Configuration, Calibration, Gantry, m_powerMisc);
        }

        public override bool IsUserStopDiagnosticOperation
        {
            set
            {
                // The gantry field is read directly, so a missing gantry is skipped without
                // throwing before the base flag is set. The getter reports only the base value.
                if (this.m_gantry != null)
                {
                    this.m_gantry.IsUserStopDiagnosticOperation = value;
                }

                base.IsUserStopDiagnosticOperation = value;
            }
            get
            {
                return base.IsUserStopDiagnosticOperation;
            }
        }

        #endregion        

        /// <summary>
        /// Sends an absolute W target as a big-endian 32-bit integer with the synchronized-move
        /// command. SyncGotoThreading sends the same command with added delay and accuracy fields.
        /// </summary>
        public void SyncGoto(int volumeStep)
        {
            byte[] data = BitConverter.GetBytes(volumeStep);
            Array.Reverse(data);
            CommandHandshake(BlueJayFirmwareConstants.PipettorMotor, data, (byte)PipetteCommandID.SynchronizeMove, Command.SETVAR);
        }

        /// <summary>
        /// The option enum is converted to a single payload byte and sent with the
        /// raw-position-counter reset command. Convert.ToByte throws if the value lies outside
        /// 0–255.
        /// </summary>
        public void MotorRotationCount(MotorRotationCountOption option)
        {
            byte[] payload = new byte[] { Convert.ToByte(option) };
            CommandHandshake(BlueJayFirmwareConstants.PipettorMotor, payload, (byte)PipetteCommandID.ResetRawPositionCounter, Command.SETVAR);
        }

        /// <summary>
        /// Adds the given volume to the well of each target row in the channel map, at the given
        /// column. The lookup is cast with as, so a missing well or one that is not a PlateWell
        /// makes the addition throw a NullReferenceException.
        /// </summary>
        private void UpdateWellVolume<T>(Dictionary<char,char> channels, Deck  labware, float volume,ushort column) where T : Deck
        { 
            foreach(char row in channels.Values)
            {
                PlateWell well = PlateUtility.GetWell<T>(labware, row, column) as PlateWell;
                well.Volume = well.Volume + volume;                
            }
        }


        private void ValidateWellVolume<T>(Dictionary<char, char> channels, Deck labware, float volume, ushort column, float maxVolume) where T : Deck                
        {
        }
        
        /// <summary>
        /// Returns true or throws; it never returns false. Off is always allowed. ThermalCycler and
        /// BufferPlate forbid North; TipBox1, TipBox3 and TipBox4 forbid West only at column 1;
        /// LiquidWaste and EthanolReservoir allow only West; ReagentPlate and StripTube forbid
        /// South unless row is exactly "A". Every other station accepts any side.
        /// </summary>
        private bool CheckAllowTipTouch(DeckStation location, string row, ushort column, TipTouchSide tipTouch)
        {
            if(tipTouch == TipTouchSide.Off)
            {
                return true;
            }
            // The exception is built before the switch with the side and station in its message,
            // and it is thrown only when a rule is violated.
            Exception ex = ErrorResources.GetSystemException("Unable to perform tip touch side :{0} at station {1}", tipTouch, location);
            switch(location)
            {
                case DeckStation.ThermalCycler:
                case DeckStation.BufferPlate:
                    if(tipTouch == TipTouchSide.North)
                    {
                        throw ex;
                    }
                    break;
                case DeckStation.TipBox1:
                case DeckStation.TipBox3:
                case DeckStation.TipBox4:
                    if(column == 1 && tipTouch == TipTouchSide.West)
                    {
                        throw ex;
                    }
                    break;
                case DeckStation.LiquidWaste:
                case DeckStation.EthanolReservoir:
                    if(tipTouch != TipTouchSide.West)
                    {
                        throw ex;
                    }
                    break;
                case DeckStation.ReagentPlate:
                case DeckStation.StripTube:
                    if(row != "A" && tipTouch == TipTouchSide.South)
                    {
                        throw ex;
                    }                    
                    break;
            }

            return true;
        }
        #region Background Thread Method
        /// <summary>
        /// Holding of Z movement in background thread.
        /// </summary>
        /// <param name="parameter">The Z movement parameter in milimeter.</param>
        /// <param name="clockDirection">The clock direction.</param>
        private void ZMovementThread(double parameter, ClockDirection clockDirection)
        {
            // Runs a relative Z move of parameter mm in the given direction and stores any failure
            // in m_zMovementException instead of throwing, where a caller can read it after the
            // thread ends. The field is cleared at the start of each run. Because m_gantry is used
            // directly, a null gantry also ends up as the stored exception.
            try
            {
                var logData = new LogData { Area = LogArea.Instrument, Class = LogDataType.Status, Device = string.Empty };
                m_zMovementException = null;
                m_gantry.Move(Dimension.Z, Convert.ToInt32(parameter * Calibration.GantryCalibration.ZResolution), clockDirection);
                ShowLogData(logData, "Dyanmic gantry action completed.");
            }
            catch (Exception ex)
            {
                m_zMovementException = ex;
            }
        }
        #endregion

        #region Notification override methods
        /// <summary>
        /// Provide the messages according to the contents of the CAN data for a specific progress notification.
        /// </summary>
        /// <param name="data">The CAN data</param>
        protected override void OnProgressNotification(CANData data)
        {
            // The payload is copied up to DataSize, and its two 4-byte groups are reversed from
            // big-endian: bytes 0–3 hold a firmware timestamp and bytes 4–7 the progress. Progress
            // 0 records the start time and 10000 the completion time, and the difference is
            // logged: 1500 and 4200 give 2700 ms. A payload shorter than 8 bytes makes
            // Array.Reverse throw.
            byte[] userData = new byte[data.DataSize];
            Array.Copy(data.DataBytes, userData, data.DataSize);
            Array.Reverse(userData, 0, 4);
            Array.Reverse(userData, 4, 4);

            int progress = BitConverter.ToInt32(userData, 4);
            if (progress == 0)
            {
                m_firmwareStartTime = BitConverter.ToInt32(userData, 0);
            }
            else if (progress == 10000)
            {
                m_firmwareCompletionTime = BitConverter.ToInt32(userData, 0);
                var totalElaspedTime = m_firmwareCompletionTime - m_firmwareStartTime;
                Logger.Instance.LogData(new LogData() { Description = string.Format("Pipette operation took around {0}ms", totalElaspedTime), Class = LogDataType.Information });
            }

            // The base handler runs last, after the timing fields have been updated.
            base.OnProgressNotification(data);
        }
        #endregion

        #region Dynamic Movement (Synchronize Move)
        /// <summary>
        /// Moves the pipettor and gantry at the same time using their respective movement parameters.
        /// </summary>
        /// <param name="motorZMovementInMM">Z movement parameter</param>
        /// <param name="motorZClockDirection">Z clock direction</param>
        /// <param name="pipetteVolumeStep">Pipette movement in steps.</param>
        /// <param name="motorZDelay">Z movement delay in milliseconds (ms).</param>
        /// <param name="motorWDelay">Pipettor movement delay in milliseconds (ms).</param>
        /// <param name="highAccuracy">Synchronized move mode.</param>        
        public void DynamicTipsMovement(double motorZMovementInMM, ClockDirection motorZClockDirection, int pipetteVolumeStep, int motorZDelay, int motorWDelay, bool highAccuracy)
        {
            // The Z speed for the synchronized move comes from the current operation and its
            // liquid class. For Mix it is chosen by direction: clockwise uses the Aspirate W
            // values and counter-clockwise the Dispense W values, each times the extension factor.
            // Example: 10 µl/s at 0.02 mm/µl gives 0.2 mm/s, which is then scaled by ZCoefficient.
            LogData logData = new LogData { Area = LogArea.Instrument, Class = LogDataType.Information, Device = string.Empty, Operation = CurrentOperationID };

            // If the current operation is not a TipsVolumeOperation, null is passed and the
            // defaults of a new DTXParameter are used.
            DTXParameter dtxParameter = GetDTXParameter(m_operation as TipsVolumeOperation);
            

            if (m_operation is Mix)
            {
                var mixOperation = m_operation as Mix;
                if (motorZClockDirection == ClockDirection.Clockwise)
                {
                    dtxParameter.Velocity = dtxParameter.LiquidClass.Aspirate.WParameter.Velocity * mixOperation.DynamicTipExtension;
                    dtxParameter.Acceleration = dtxParameter.LiquidClass.Aspirate.WParameter.Acceleration * mixOperation.DynamicTipExtension;
                }
                else
                {
                    dtxParameter.Velocity = dtxParameter.LiquidClass.Dispense.WParameter.Velocity * mixOperation.DynamicTipExtension;
                    dtxParameter.Acceleration = dtxParameter.LiquidClass.Dispense.WParameter.Acceleration * mixOperation.DynamicTipExtension;
                }
            }

            uint zMotorMaxSpeed = Convert.ToUInt32(dtxParameter.Velocity * Calibration.GantryCalibration.ZCoefficient);
            
            float zAcceleration = Convert.ToSingle(dtxParameter.Acceleration * Calibration.GantryCalibration.ZCoefficientAcceleration);

            // All five Z tuning values are overwritten, and the acceleration value is also written
            // into both threshold parameters. Callers write their liquid-class or saved values
            // back afterwards.
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityExeTimeMs, zMotorMaxSpeed);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationIntoWell, zAcceleration);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationOutOfWell, zAcceleration);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.ConstantVelocityMoveThreshold, zAcceleration);
            Gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, BlueJayFirmwareConstants.AccelerationThreshold, zAcceleration);
            
            logData.Class = LogDataType.Information;
            ShowLogData(logData, string.Format("Set GantryZ with DTX Velocity: {0}mm/s Acceleration: {1}mm/s²", dtxParameter.Velocity, dtxParameter.Acceleration));
                        
            // Set sync flag on Pipettor and Gantry to Enable
            logData.Class = LogDataType.Status;
            // Lock both motor busy
            m_gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, (byte)173, 1);
            // Both flag writes happen before the arming handshakes. They are written back to 0
            // after the completion wait at the end of the success branch.
            SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, (byte)74, 1);                        

            //Start the threads for both motors to "wait for Sync then start"
            HandshakeResult waitforSyncMovementPipetteZ = Gantry.SyncMoveThreading(BlueJayFirmwareConstants.GantryBrushlessMotorZ, Convert.ToInt32(motorZMovementInMM * Calibration.GantryCalibration.ZResolution), motorZClockDirection, motorZDelay);
            // Both motors are armed first: gantry Z with its step distance and delay, pipettor W
            // with its absolute target, delay and accuracy mode. WaitResponse confirms that each
            // board accepted its command, and the start broadcast is sent only when both did.
            HandshakeResult waitforSyncMovementPipetteW = SyncGotoThreading(pipetteVolumeStep, motorWDelay, highAccuracy);
            //Trigger simulanteous gantry syncronized move (W/Z)
            bool syncMoveZResponse = waitforSyncMovementPipetteZ.WaitResponse();
            bool syncMoveWResponse = waitforSyncMovementPipetteW.WaitResponse();

            // If either acknowledgement is false, the method returns without broadcasting or
            // waiting for completion.
            if (syncMoveZResponse == true && syncMoveWResponse == true)
            {
                ShowLogData(logData, "Pipette and Gantry responsed for sync move.");
                //Start the sync move
                CANData data = m_communication.GetCANFormat(IsCAN2, m_communication.DeviceID, BlueJayFirmwareConstants.GantrySpiInterfaceMsp, CAN20Constant.MessagingPriority, CAN20Constant.BroadcastGroupID, BlueJayFirmwareConstants.GantryBroadcastStartDynamicTipsMovement, null);
                // The start command goes from this module's device ID to the broadcast group, so
                // both armed boards start from one message. The debug line mirrors the frame
                // fields in hex.
                base.ShowDebugMessage(string.Format(">>{0}, SrcID:{1}, DstID:{2}, Priority:{3}, CMD:{4}, CAN:{5}, SendByte:{6}|{7}, Is CAN 2.0:{8}, {9}",
                    SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"),
                    data.SourceAddress.ToString("X2"),
                    data.DestinationAddress.ToString("X2"),
                    data.Priority.ToString("X2"),
                    data.DataID.ToString("X2"),
                    data.Command.ToString("X2"),
                    data.DataSize.ToString("X2"),
                    BitConverter.ToString(data.DataBytes, 0, data.DataSize),
                    m_isCAN2,
                    ModuleName.ModuleDictionary[data.DestinationAddress]));

                // A failed write adds the pipettor motor to m_errorModules if it is not already
                // listed, then throws with the gantry interface module name.
                int status = m_communication.Write(data);

                if (status != (int)CANError.Success)
                {
                    SystemErrorException exception = ErrorResources.GetSystemException("Unable write into CAN bus. Error code:{0} Module :{1}", status, ModuleName.ModuleDictionary[BlueJayFirmwareConstants.GantrySpiInterfaceMsp]);
                    exception.ModuleName = ModuleName.ModuleDictionary[BlueJayFirmwareConstants.GantrySpiInterfaceMsp];

                    if (!m_errorModules.Contains(BlueJayFirmwareConstants.PipettorMotor))
                    {
                        m_errorModules.Add(BlueJayFirmwareConstants.PipettorMotor);
                    }

                    throw exception;
                }

                ShowLogData(logData, "Broadcast sync movement start successful.");

                // The completion waits short-circuit: if the Z wait returns false, the W
                // completion is not waited for. Either way, both flags are written back to 0 next.
                if (waitforSyncMovementPipetteZ.WaitCompletion() && waitforSyncMovementPipetteW.WaitCompletion())
                {
                    ShowLogData(logData, "Dynamic tips movement complete");
                }

                m_gantry.SetTuning(BlueJayFirmwareConstants.GantryBrushlessMotorZ, (byte)173, 0);
                SetTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, (byte)74, 0);
            }
        }

        public HandshakeResult SyncGotoThreading(int steps, int delay, bool accuracyMode)
        {
            // Seven-byte payload, assuming a little-endian host: bytes 0–3 hold the step target
            // with the most significant byte first, byte 4 the accuracy mode as 0 or 1, and bytes
            // 5–6 the low 16 bits of the delay with the most significant byte first. Example:
            // steps 4000, accuracy on and delay 1000 give 00 00 0F A0 01 03 E8.
            byte[] dataBytes = new byte[7];
            byte[] stepBytesW = BitConverter.GetBytes(steps);
            byte[] movementDelayBytes = BitConverter.GetBytes(delay);

            dataBytes[0] = stepBytesW[3];
            dataBytes[1] = stepBytesW[2];
            dataBytes[2] = stepBytesW[1];
            dataBytes[3] = stepBytesW[0];
            dataBytes[4] = Convert.ToByte(accuracyMode);
            dataBytes[5] = movementDelayBytes[1];
            dataBytes[6] = movementDelayBytes[0];

            //Handle for wait for response first
            return CommandHandshakeThreading(BlueJayFirmwareConstants.PipettorMotor, dataBytes, (byte)PipetteCommandID.SynchronizeMove, Command.SETVAR);
        }
        #endregion

        /// <summary>
        /// Returns at once for any station other than LiquidWaste and TipsWaste, when calibration
        /// says to ignore safety logic, or when the door reads closed. An open door is logged.
        /// Outside an Execute run it then throws immediately; inside one it raises the interrupted
        /// event and, unless cancelled, waits for the door to close.
        /// </summary>
        public void CheckWasteBinDoor(DeckStation location)
        {
            if (location != DeckStation.LiquidWaste && location != DeckStation.TipsWaste)
            {
                return;
            }

            if (this.Calibration.IgnoreSafetyLogic == true)
            {
                return;
            }

            WasteDoorStatus wasteDoorStatus = PowerMisc.GetWasteDoorStatus();
            if (wasteDoorStatus == WasteDoorStatus.Close)
            {
                return;
            }

            this.ShowDebugMessage("Waste bin door is opened");
            Logger.Instance.LogData(new LogData() { Class = LogDataType.Warning, Description = "Waste bin door is opened" });      
            
            if (!this.m_isBusy)
            {
                throw ErrorResources.GetSystemException("Waste bin is opened.");
            }

            // If the interruption handler sets IsCancel, the method returns without waiting or
            // throwing.
            OperationInterruptedEventArgs eventArgs = OnOperationInterrupted(m_operation);
            if (!eventArgs.IsCancel)
            {
                // A polling thread signals the auto-reset event when the door closes. The wait is
                // bounded at 15 × 60 × 1000 = 900000 ms, and a timeout throws the same waste-bin
                // exception.
                Thread backgroundThread = new Thread(new ThreadStart(QueryWasteBinStatus));
                backgroundThread.Start();

                const int timeOut = 15 * 60 * 1000;
                bool isTimesOut = !m_queryWasteBinStatusAutoResetEvent.WaitOne(timeOut, false);
                if (!isTimesOut)
                {
                    return;
                }

                throw ErrorResources.GetSystemException("Waste bin is opened.");
            }
        }

        /// <summary>
        /// Polls the door once a second while the module is busy and signals the event at the first
        /// closed reading. If the busy flag clears first, the loop ends without signalling. Read
        /// failures are only written to debug output.
        /// </summary>
        private void QueryWasteBinStatus()
        {
            try
            {
                while (this.m_isBusy)
                {
                    WasteDoorStatus wasteDoorStatus = PowerMisc.GetWasteDoorStatus();
                    if (wasteDoorStatus == WasteDoorStatus.Close)
                    {
                        this.m_queryWasteBinStatusAutoResetEvent.Set();
                        break;
                    }

                    Thread.Sleep(1000);
                }
            }
            catch (Exception e)
            {
                this.ShowDebugMessage(string.Format("Query waste bin status: {0}", e.ToString()));
            }
        }
        
        /// <summary>
        /// Builds the Z speed for a dynamic move from the operation's liquid class, which is looked
        /// up through LiquidClassManager rather than this module's LiquidProfile. A null operation,
        /// zero volume, unknown class or zero extension factor returns a new DTXParameter that
        /// carries only the class. Otherwise velocity and acceleration are the matching phase's W
        /// values times the extension factor, and Mix uses the Aspirate values.
        /// </summary>
        public static DTXParameter GetDTXParameter(TipsVolumeOperation operation)
        {
            DTXParameter dtxParameter = new DTXParameter();
            //Find liquid class
            LiquidClass liquidClass = operation != null ? LiquidClassManager.Instance.GetLiquidClass(operation.LiquidClass) : null;
            dtxParameter.LiquidClass = liquidClass;
            //If not DTX, return default
            if (operation == null || operation.Volume == 0 || liquidClass == null || operation.DynamicTipExtension == 0 )
            {
                return dtxParameter;
            }
            
            //Compute and assigned the new velocity and acceleration for gantry Z (update class)
            if (operation is Aspirate)
            {
                // The type checks are separate if statements, so when more than one matches, the
                // last one assigned wins.
                dtxParameter.Velocity = liquidClass.Aspirate.WParameter.Velocity * operation.DynamicTipExtension;
                dtxParameter.Acceleration = liquidClass.Aspirate.WParameter.Acceleration * operation.DynamicTipExtension;
            }

            if (operation is Dispense)
            {
                dtxParameter.Velocity = liquidClass.Dispense.WParameter.Velocity * operation.DynamicTipExtension;
                dtxParameter.Acceleration = liquidClass.Dispense.WParameter.Acceleration * operation.DynamicTipExtension;
            }
            
            //If Mix, the velocity and acceleration is as per initial down
            if (operation is Mix)
            {
                dtxParameter.Velocity = liquidClass.Aspirate.WParameter.Velocity * operation.DynamicTipExtension;
                dtxParameter.Acceleration = liquidClass.Aspirate.WParameter.Acceleration * operation.DynamicTipExtension;
            }
            return dtxParameter;
        }

        public BDCMotorState GetMotorStatus()
        {
            // The first byte of the GetMotorState tuning response is cast to BDCMotorState, and
            // the remaining bytes are ignored.
            var dataBytes = ReadTuning(BlueJayFirmwareConstants.PipettorBrushlessMotorLeft, BlueJayFirmwareConstants.GetMotorState);
            var state = (BDCMotorState)dataBytes[0];


            return state;
        }
    }
}
