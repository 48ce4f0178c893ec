namespace Agilent.Exquisitor.Compact.BlueJay.Modules {
    using System;
    using System.Reflection;

    using Operations.BulkReservoir;

    using Agilent.Common.Compact.IO;
    using Agilent.Exquisitor.Compact.Infrastructure;

    /// <summary>
    /// Defines Ethanol Reservoir module in BlueJay device.
    /// </summary>
    public class EthanolReservoirModule : BlueJayModuleBase {
        #region Fields

        /// <summary>
        /// Defines wether the ethanol module has been sent to its Home position.
        /// </summary>
        private bool m_isEthanolHoming;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EthanolReservoirModule"/> class.
        /// </summary>
        /// <param name="communication">communication method.</param>
        /// <param name="calibration">Calibration object.</param>
        public EthanolReservoirModule(ICANCommunication communication, Calibration calibration)
            : base(communication, new byte[] { 41 }) {
            // Node 41 is the bus address of the reservoir and is used by every command in this
            // class.
            m_name = "BULK_RESERVOIR";
            m_imagePath = "Images.BulkReservoirModule_20x20.png";
            Calibration = calibration;
        }

        /// <summary>
        /// Abort current operation.
        /// </summary>
        public override bool Abort() {
            return base.Abort();
        }

        /// <summary>
        /// Firmware error event handler.
        /// </summary>
        /// <param name="deviceID">Device Id.</param>
        public override void FirmwareErrorHandler(byte deviceID) {
        }

        /// <summary>
        /// Initializes the module.
        /// </summary>
        public override void Initialize() {
        }

        /// <summary>
        /// Gets the resolution value of dimension parameter in the module.
        /// </summary>
        /// <param name="dimension"> Dimension resolution defined in Ethanol Module Class.</param>
        /// <returns>The resolution value.</returns>
        public override double GetDimensionResolution(ModuleDimension dimension) {
            // This module has no dimensions, so any request fails.
            throw ErrorResources.GetSystemException("Cannot find the appropriate module to execute the operation.");
        }

        /// <summary>
        /// Updates Calibration from EEPROm.
        /// </summary>
        /// <param name="isAutoUpdate">Wether to update EEPROM automatically.</param>
        /// <returns>Operation success or not.</returns>
        public override bool UpdateCalibrationSettingsFromEeprom(bool isAutoUpdate) {
            // The reservoir keeps no calibration in EEPROM, so reading always reports success.
            m_isUpdateCalibrationFromEepromSuccess = true;
            return m_isUpdateCalibrationFromEepromSuccess;
        }

        /// <summary>
        /// Write current calibration to EEPROM.
        /// </summary>
        /// <returns>Operation success or not.</returns>
        public override bool WriteCalibrationToEeprom() {
            // Writing is likewise a no-op that always reports success.
            m_isWriteCalibrationToEepromSuccess = true;

            return m_isWriteCalibrationToEepromSuccess;
        }

        /// <summary>
        /// Module instructed to move to home postion.
        /// </summary>
        public void Home() {
            CommandHandshake(Resources.BULK_RESERVOIR, null, CANFlags.INSTR_HOMING, Command.SETVAR);
            // The flag is set after the first home command and never cleared, so homing happens
            // once per instance.
            m_isEthanolHoming = true;
        }

        /// <summary>
        /// Module instructed to move to the designated target position.
        /// </summary>
        /// <param name="step">Target position in steps.</param>
        public void Goto(int step) {
            byte[] bytes = BitConverter.GetBytes(step);
            // The step is sent most significant byte first; on a little-endian host 1000 becomes
            // 00 00 03 E8.
            Array.Reverse(bytes);
            CommandHandshake(Resources.BULK_RESERVOIR, bytes, CANFlags.INSTR_GOTO, Command.SETVAR);
        }

        /// <summary>
        /// Module instructed to move to the specified Dcmotor PWM.
        /// </summary>
        /// <param name="motorID">Target motor Id.</param>
        /// <param name="direction">Target clock wise.</param>
        /// <param name="dutyCycle">Target dutyCycle.</param>
        public void PWMConfig(byte motorID, ClockDirection direction, float dutyCycle) {
            // The duty cycle goes as hundredths, so 0.35 is sent as 35.
            int dutyCycleValue = Convert.ToInt32(dutyCycle * 100);
            byte[] bytes = BitConverter.GetBytes(dutyCycleValue);

            Array.Reverse(bytes);

            byte[] dataBytes = new byte[4];
            dataBytes[0] = motorID;
            dataBytes[1] = (byte)direction;
            // After reversal the low 16 bits are the last two bytes; values above 65535 lose their
            // upper bits.
            dataBytes[2] = bytes[2];
            dataBytes[3] = bytes[3];

            CommandHandshake(Resources.BULK_RESERVOIR, dataBytes, CANFlags.INSTR_PWM_CONFIG, Command.SETVAR);
        }

        /// <summary>
        /// Module instructed to stop moving.
        /// </summary>
        public void Stop() {
            CommandHandshake(Resources.BULK_RESERVOIR, null, CANFlags.INSTR_STOP, Command.SETVAR);
        }

        /// <summary>
        /// Get Current Position.
        /// </summary>
        /// <returns>current position in step.</returns>
        public int GetCurrentPosition() {
            byte[] result = ReadTuning(Resources.BULK_RESERVOIR, 49);
            // The reply is read in host byte order, unlike the reversed bytes Goto sends.
            return BitConverter.ToInt32(result, 0);
        }

        /// <summary>
        /// Let the Bulk Ethanol Lid to be opened at a fixed position only.
        /// The Gantry doesn't move; while the Lid will be pushed forward to cover under the Gantry.
        /// </summary>
        public void OpenLid() {
            // Homing comes before the calibration checks, so the motor may move even when the
            // operation then fails.
            if (m_isEthanolHoming == false) {
                Home();
            }

            if (Calibration == null) {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }

            if (Calibration.EthanolReservoirCalibration == null) {
                throw ErrorResources.GetSystemException("Invalid calibration file.");
            }

            // Completion is reported right after the move command, not when the lid reaches the
            // position.
            Goto(Calibration.EthanolReservoirCalibration.OpenLidPosition);

            OnOperationCompleted(m_operation, OperationResult.Success, null);
        }

        /// <summary>
        /// Let the Bulk Ethanol Lid to be closed.
        /// </summary>
        public void CloseLid() {
            if (m_isEthanolHoming == false) {
                Home();
            }

            if (Calibration == null) {
                throw ErrorResources.GetSystemException("No calibration file is loaded.");
            }

            if (Calibration.EthanolReservoirCalibration == null) {
                throw ErrorResources.GetSystemException("Invalid calibration file.");
            }

            Goto(Calibration.EthanolReservoirCalibration.CloseLidPosition);
            // A zero duty cycle turns off the motor drive once the close position is commanded.
            PWMConfig(0, ClockDirection.Clockwise, 0.00f);

            OnOperationCompleted(m_operation, OperationResult.Success, null);
        }

        /// <summary>
        /// Execute operation.
        /// </summary>
        protected override void Execute() {
            if (m_operationType == typeof(OpenBulkLid)) {
                OpenLid();
                return;
            }

            if (m_operationType == typeof(CloseBulkLid)) {
                CloseLid();
                return;
            }

            throw ErrorResources.GetSystemException("Cannot execute the undefined operation!");
        }

        /// <summary>
        /// Clone module.
        /// </summary>
        /// <returns>Return a clone module.</returns>
        public override object Clone() {
            // The clone has no bus, so a bus must be assigned before it sends commands.
            return new EthanolReservoirModule(null, Calibration);
        }

        #endregion
    }
}
