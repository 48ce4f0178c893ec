/*
 * Acts as a system-level module that holds the gantry, pipette, thermal cycler,
 * heater-shaker-magnet, chiller, power and barcode modules and drives them together. It covers
 * initialization, door locking, teach mode, error and firmware reports, calibration loading and
 * CAN log download. Every module property stamps the current operation onto its module before
 * returning it, so work done through those properties is tied to the operation this module is
 * executing. Initialization runs the gantry axes first, then the pipette, then the thermal cycler
 * and last the HSM. CAN log download depends on a subscription to the communication object's
 * response event, which fills a shared list that the download loop clears and reads for each
 * device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay.Operations;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Modules;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.IO.Codec;

namespace Agilent.Exquisitor.Compact.BlueJay.Modules
{
    /// <summary>
    /// Reports the name SYSTEM and runs no motion of its own: Abort, Initialize and both firmware
    /// error handlers do nothing, and all hardware work goes through the held modules.
    /// </summary>
    public class BlueJaySystemModule : ModuleBase
    {
        private GantryXYZModule m_gantry;
        private PipetteModule m_pipette;
        private HeaterShakerMagnetModule m_hsm;
        private ThermalCyclerModule m_thermal;
        private ChillerModule m_chiller;
        private PowerMiscModule m_powerMisc;
        private BarcodeModule m_barcode;
        /// <summary>
        /// Holds the modules that the door, teach-mode and abort loops walk through, in the order
        /// they were added. Loops that need BlueJayModuleBase skip entries of any other type.
        /// </summary>
        private List<ModuleBase> m_allModule;
        /// <summary>
        /// Overall result of LoadSettingsToCalibration; ResetLayoutToDefault sets it back to false.
        /// </summary>
        private bool m_isUpdateCalibrationSuccess;
        private bool m_isUpdateCalibrationFromEepromSuccess;
        private bool m_isWriteCalibrationToEepromSuccess;
        /// <summary>
        /// Filled by Communication_CANResponseReceived. RetreiveFullSystemCANLog clears it before
        /// each device and reads it after that device's requests and wait.
        /// </summary>
        private List<CANData> m_sysLogList = new List<CANData>();
        /// <summary>
        /// Assigned only through the CANCommunication property, which wires its response event to
        /// Communication_CANResponseReceived.
        /// </summary>
        private ICANCommunication m_communication;

        #region Constructor, Disposable
        public BlueJaySystemModule(GantryXYZModule gantry, PipetteModule pipette, ThermalCyclerModule thermal,
            HeaterShakerMagnetModule hsm, ChillerModule chiller, PowerMiscModule powerMisc, BarcodeModule barcodeModule,
            Calibration calibration)
        {
            m_name = "SYSTEM";

            this.Gantry = gantry;
            this.Pipette = pipette;
            this.ThermalModule = thermal;
            this.HSMModule = hsm;
            this.ChillerModule = chiller;
            this.PowerMisc = powerMisc;
            this.BarcodeModule = barcodeModule;

            // The order used here sets the order in which modules are aborted and told about door
            // and teach-mode changes.
            m_allModule = new List<ModuleBase>();
            m_allModule.Add(gantry);
            m_allModule.Add(pipette);
            m_allModule.Add(thermal);
            m_allModule.Add(hsm);
            m_allModule.Add(chiller);
            m_allModule.Add(powerMisc);
            m_allModule.Add(barcodeModule);

            this.Calibration = calibration;
        }

        /// <summary>
        /// Unlike the other constructor, this one sets no barcode module and adds nothing to
        /// m_allModule. It also takes the power module before the chiller.
        /// </summary>
        public BlueJaySystemModule(GantryXYZModule gantry, PipetteModule pipette, ThermalCyclerModule thermal,
            HeaterShakerMagnetModule hsm, PowerMiscModule powerMisc, ChillerModule chiller, Calibration calibration)
        {
            m_name = "SYSTEM";

            this.Gantry = gantry;
            this.Pipette = pipette;
            this.ThermalModule = thermal;
            this.HSMModule = hsm;
            this.PowerMisc = powerMisc;
            // Chiller and ChillerModule both write m_chiller, so setting either one is enough.
            this.Chiller = chiller;

            this.Calibration = calibration;
        }

        /// <inheritdoc cref="ICANCommunication"/>
        public ICANCommunication CANCommunication
        {
            get { return m_communication; }
            set
            {
                // Detaching the old source first means that replacing it, or assigning the same
                // object again, leaves exactly one handler subscription. Assigning null only
                // detaches.
                if (m_communication != null)
                {
                    m_communication.CANResponseReceived -= Communication_CANResponseReceived;
                    m_communication = null;
                }
                if (value != null)
                {
                    m_communication = value;
                    m_communication.CANResponseReceived += Communication_CANResponseReceived;                    
                }
            }
        }
        #endregion

        #region Calibration and Configuration instance
        /// <summary>
        /// Supplies the door unlock delay, tips-waste teach data and gantry resolutions, and
        /// receives module sections in LoadSettingsToCalibration.
        /// </summary>
        public Calibration Calibration { get; set; }
        /// <summary>
        /// Read by PipetteInitialize to find the tips-waste deck entry; nothing in this class
        /// assigns it.
        /// </summary>
        public Configuration Configuration { get; set; }
        #endregion

        #region Module Properties

        /// <summary>
        /// Every module property below follows the same pattern. It throws a system exception when
        /// its field is unset; otherwise it copies m_operation into the module's CurrentOperation
        /// before returning it. Code that uses an m_ field directly skips both the check and the
        /// stamping.
        /// </summary>
        private PowerMiscModule PowerMisc
        {
            get
            {
                if (m_powerMisc == null)
                {
                    throw ErrorResources.GetSystemException("No Power Misc module found in System module");
                }
                m_powerMisc.CurrentOperation = m_operation;
                return m_powerMisc;
            }
            set { m_powerMisc = value; }
        }

        /// <summary>
        /// Flag to indecate calibration version and resembly version are matched or not
        /// </summary>
        public bool IsUpdateCalibrationSuccess
        {
            get { return m_isUpdateCalibrationSuccess; }
            set { m_isUpdateCalibrationSuccess = value; }
        }

        /// <summary>
        /// Reset layout of configuration and calibration to default,
        /// and set flag IsUpdateCalibrationSuccess to false
        /// </summary>
        public void ResetLayoutToDefault()
        {
            // Clearing the flag first means LoadSettingsToCalibration must run again before
            // calibration counts as updated.
            m_isUpdateCalibrationSuccess = false;
            if (this.Calibration != null)
            {
                // Both layout versions get the same fixed value; a null calibration or
                // configuration is left alone.
                this.Calibration.LayoutVersion = 9999999;
            }
            if (this.Configuration != null)
            {
                this.Configuration.LayoutVersion = 9999999;
            }
        }

        /// <summary>
        /// Flag to indicate the all module updated success for it's calibration power from EEPROM
        /// </summary>
        public bool IsAllModuleUpdateCalibrationSuccess
        {
            get
            {
                // Only the gantry, chiller, pipette, power and thermal modules are checked; HSM
                // and barcode results do not affect this value. Each property getter throws when
                // its field is unset, so a missing module raises an exception here rather than
                // yielding false.
                return ((Gantry != null) && (Gantry.IsUpdateCalibrationFromEepromSuccess) &&
                    (Chiller != null) && (Chiller.IsUpdateCalibrationFromEepromSuccess) &&
                    (Pipette != null) && (Pipette.IsUpdateCalibrationFromEepromSuccess) &&
                    (PowerMisc != null) && (PowerMisc.IsUpdateCalibrationFromEepromSuccess) &&
                    (ThermalModule != null) && (ThermalModule.IsUpdateCalibrationFromEepromSuccess));
            }
        }

        /// <summary>
        /// Reflects only this module's own override below, which sets the flag without reading any
        /// EEPROM.
        /// </summary>
        public override bool IsUpdateCalibrationFromEepromSuccess
        {
            get { return m_isUpdateCalibrationFromEepromSuccess; }
        }

        public override bool IsWriteCalibrationToEepromSuccess
        {
            get { return m_isWriteCalibrationToEepromSuccess; }
        }

        private GantryXYZModule Gantry
        {
            get
            {
                if (m_gantry == null)
                {
                    throw ErrorResources.GetSystemException("No Gantry module found in System module");
                }
                m_gantry.CurrentOperation = m_operation;                
                return m_gantry;
            }
            set { m_gantry = value; }
        }

        private BarcodeModule BarcodeModule
        {
            get
            {
                if (m_barcode == null)
                {
                    throw ErrorResources.GetSystemException("No Barcode module found in System module");
                }
                m_barcode.CurrentOperation = m_operation;
                return m_barcode;
            }
            set { m_barcode = value; }
        }

        private PipetteModule Pipette
        {
            get
            {
                if (m_pipette == null)
                {
                    throw ErrorResources.GetSystemException("No Pipette module found in System module");
                }
                m_pipette.CurrentOperation = m_operation;
                return m_pipette;
            }
            set { m_pipette = value; }
        }

        private ThermalCyclerModule ThermalModule
        {
            get
            {
                if (m_thermal == null)
                {
                    throw ErrorResources.GetSystemException("No Thermal module found in System module");
                }
                m_thermal.CurrentOperation = m_operation;
                return m_thermal;
            }
            set { m_thermal = value; }
        }

        private HeaterShakerMagnetModule HSMModule
        {
            get
            {
                if (m_hsm == null)
                {
                    throw ErrorResources.GetSystemException("No HSM module found in System module");
                }
                m_hsm.CurrentOperation = m_operation;
                return m_hsm;
            }
            set { m_hsm = value; }
        }

        private ChillerModule ChillerModule
        {
            get
            {
                if (m_chiller == null)
                {
                    throw ErrorResources.GetSystemException("No Chiller module found in System module");
                }
                m_chiller.CurrentOperation = m_operation;
                return m_chiller;
            }
            set { m_chiller = value; }
        }

        private ChillerModule Chiller
        {
            get
            {
                if (m_chiller == null)
                {
                    throw ErrorResources.GetSystemException("No Chiller module found in System module");
                }
                m_chiller.CurrentOperation = m_operation;
                return m_chiller;
            }
            set { m_chiller = value; }
        }
        #endregion

        #region ModuleBase Methods

        public override bool Abort()
        {
            return true;
        }

        public override void FirmwareErrorHandler(byte deviceID)
        {
            
        }

        public override void FirmwareErrorHandler()
        {
            
        }

        public override void Initialize()
        {
            
        }

        protected override void Execute(Operation operation)
        {
            // An operation passed in as an argument is rejected; system work is dispatched only
            // through the parameterless Execute below.
            throw ErrorResources.GetSystemException("Cannot execute the undefined operation!");
        }

        protected override void Execute()
        {
            // Only SystemInitialize operations are handled. Any other operation type, or a mode
            // other than Smart or All, returns without doing anything or raising completion.
            if (m_operationType == typeof(SystemInitialize))
            {
                SystemInitialize op = m_operation as SystemInitialize;
                switch (op.Mode)
                {
                    case InitializationMode.Smart:
                        // The operation's skip flag is passed through, so tips sense can be
                        // bypassed during initialization.
                        this.SmartSystemInitialize(op.IsSkipTipSense);
                        break;

                    case InitializationMode.All:
                        this.SystemInitialize(op.IsSkipTipSense);
                        break;
                }
            }
        }

        #region Test ONLY method
        /// <summary>
        /// Unlock the door of the system and notify all modules about the door has unlocked.
        /// </summary>
        public void SystemDoorUnlock()
        {
            // Keeps a failure from the module notifications so that the power module still unlocks
            // the door. The stored exception is rethrown only after the unlock steps finish; if
            // the unlock itself fails, that exception propagates instead.
            Exception exc = null;

            LogData log = new LogData();
            log.Area = LogArea.Device;
            log.Class = LogDataType.Information;
            log.Device = "";
            ShowLogData(log, "Prepare door unlock with all modules...");
            try
            {
                // Modules are told PrepareOpen before the door is unlocked. A throw from one
                // module stops notification of the modules after it in the list.
                foreach (ModuleBase module in m_allModule)
                {
                    var blueJayModule = module as BlueJayModuleBase;
                    if (blueJayModule != null)
                        blueJayModule.SetDoorActionStatusOneTime(MainDoorAction.PrepareOpen);
                }
            }
            catch (Exception ex)
            {
                exc = ex;
            }
            try
            {
                ShowLogData(log, "Power module unlock door");
                PowerMisc.UnlockDoor();
                // Writes chiller tuning 222 with the option that disables the chiller's door error
                // checking; SystemDoorLock writes the enabling option back.
                this.ChillerModule.SetTuning((byte)DeviceID.Chiller, 222, Convert.ToInt32(ChillerDoorOption.DisabledErrorChecking));
                // Waits the calibrated unlock delay in milliseconds before reporting done.
                // Calibration and its PowerMiscCalibration must be set.
                Thread.Sleep(this.Calibration.PowerMiscCalibration.DoorUnlockDelay);
                log.Class = LogDataType.Debug;
                ShowLogData(log, "Done. Door unlocked");
            }
            catch (Exception ex)
            {
                throw ex;
            }

            if (exc != null) throw exc;
        }

        /// <summary>
        /// Lock the door of the system and notify all modules about the door was closed.
        /// </summary>
        public void SystemDoorLock()
        {
            // Defaults to asking modules to reset their IC as part of the close notification.
            SystemDoorLock(true);
        }

        /// <summary>
        /// Lock the door of the system and notify all modules about the door was closed.
        /// Allow the ability to supress the need to reset the IC in the device modules (true=Yes)
        /// </summary>
        public void SystemDoorLock(bool needToResetIC)
        {
            LogData log = new LogData();
            log.Area = LogArea.Device;
            log.Class = LogDataType.Information;
            log.Device = "";
            ShowLogData(log, "Power module lock door");
            // The door is locked before modules are told PrepareClose, the reverse of the unlock
            // sequence. Unlike unlock, a module failure here propagates at once and later modules
            // are not notified.
            PowerMisc.LockDoor();
            this.ChillerModule.SetTuning((byte)DeviceID.Chiller, 222, Convert.ToInt32(ChillerDoorOption.EnableErrorChecking));
            ShowLogData(log, "Set all modules to locked door state...");
            foreach (ModuleBase module in m_allModule)
            {
                var blueJayModule = module as BlueJayModuleBase;
                if (blueJayModule != null)
                    blueJayModule.SetDoorActionStatusOneTime(MainDoorAction.PrepareClose, needToResetIC);
            }
            log.Class = LogDataType.Debug;
            ShowLogData(log, "Done. Door locked");
        }

        /// <summary>
        /// Enable the teach mode of the BlueJay system for module/ component teaching.
        /// This method will call all modules to abort before enter teaching mode.
        /// </summary>
        public void SystemTeachModeEnable()
        {
            LogData log = new LogData();
            log.Area = LogArea.Device;
            log.Class = LogDataType.Information;
            log.Device = "";

            ShowLogData(log, "Aborting all modules...");
            // If a module's Abort returns false, the method logs the failure and returns. Teach
            // mode, the door and the chiller setting are left unchanged, and modules earlier in
            // the list stay aborted.
            foreach (ModuleBase module in m_allModule)
            {
                var result = module.Abort();
                if (!result)
                {
                    ShowLogData(log, "Error while aborting module :" + module.Name);
                    return;
                }
            }

            this.EnableAllModulesTeachMode();

            // Uses the field directly, so it skips the null check and operation stamping done by
            // the PowerMisc property.
            m_powerMisc.UnlockDoor();
            this.ChillerModule.SetTuning((byte)DeviceID.Chiller, 222, Convert.ToInt32(ChillerDoorOption.DisabledErrorChecking));
           
            ShowLogData(log, "Done. Teach mode enabled");
        }

        /// <summary>
        /// Set the teaching mode status flag of  all modules of bluejay platform to TeachModeOn.
        /// </summary>
        public void EnableAllModulesTeachMode()
        {
            LogData log = new LogData();
            log.Area = LogArea.Device;
            log.Class = LogDataType.Information;
            log.Device = "";

            // Reads the power module's teaching state and sends TeachModeEnable only when it is
            // off, so repeated calls send the enable once. Every BlueJay module is then set to
            // TeachModeOn, with true as the second argument.
            TeachingModeAction teachingActionStatus = m_powerMisc.GetTeachingActionStatus((byte)DeviceID.PowerMisc);
            if (teachingActionStatus == TeachingModeAction.TeachModeOff)
                m_powerMisc.TeachModeEnable();

            ShowLogData(log, "Set teaching mode ON with all modules...");
            foreach (ModuleBase module in m_allModule)
            {
                var blueJayModule = module as BlueJayModuleBase;
                if (blueJayModule != null)
                    blueJayModule.SetTeachingActionStatusOneTime(TeachingModeAction.TeachModeOn, true);
            }
        }

        /// <summary>
        /// Disable the teach mode of the BlueJay system for normal operation usage.
        /// This method will call all modules to abort before exit from teaching mode.
        /// </summary>
        public void SystemTeachModeDisable()
        {
            LogData log = new LogData();
            log.Area = LogArea.Device;
            log.Class = LogDataType.Information;
            log.Device = "";

            ShowLogData(log, "Aborting all modules...");
            // Same abort check as enabling: the first module that fails to abort stops the method,
            // and teach mode stays on for every module.
            foreach (ModuleBase module in m_allModule)
            {
                var result = module.Abort();
                if (!result)
                {
                    ShowLogData(log,"Disable teach mode aborted, due encounter error at module :" + module.Name);
                    return;
                }
            }

            this.DisabledAllModulesTeachMode();
        }

        /// <summary>
        /// Reset the teaching mode status flag of all modules of bluejay platform to TeachModeOff.
        /// </summary>
        public void DisabledAllModulesTeachMode()
        {
            LogData log = new LogData();
            log.Area = LogArea.Device;
            log.Class = LogDataType.Information;
            log.Device = "";

            ShowLogData(log, "Set teaching mode OFF with all modules...");
            // Modules are switched off first and the power module last, the reverse of
            // EnableAllModulesTeachMode. The power module's disable is sent without checking its
            // current state.
            foreach (ModuleBase module in m_allModule)
            {
                var blueJayModule = module as BlueJayModuleBase;
                if (blueJayModule != null)
                    blueJayModule.SetTeachingActionStatusOneTime(TeachingModeAction.TeachModeOff);
            }
            m_powerMisc.TeachModeDisable();
            ShowLogData(log, "Done. Teach mode disabled");
        }

        /// <summary>
        /// Perform homing operation at initialization of verification host.
        /// Vetrification host only required HSM, PCR, gantry, pipette and power misc modules to be on-line.
        /// If the some modules are not on-line, they will not be homed.
        /// </summary>
        public void VerificationInitialize()
        {
            #region Enable teaching mode for all modules
            // Each device runs in its own try block, so a device that fails is logged as offline
            // and the remaining devices still get teach mode and homing.
            try
            {
                TeachingModeAction powerMiscTW = PowerMisc.GetTeachingActionStatus((byte)DeviceID.PowerMisc);
                if (powerMiscTW == TeachingModeAction.TeachModeOff)
                {
                    PowerMisc.SetTeachingActionStatus(TeachingModeAction.TeachModeOn);
                }
            }
            catch (Exception ex)
            {
                ShowDebugMessage("WARNING:  Power module is offline." + ex.Message);    
            }
            try
            {
                // Z is handled before X and Y. Teach mode is turned on only if it is off. Defaults
                // are reset every time, but commutation and homing run only while the axis reports
                // MOTOR_INITIAL, so an axis that has left that state keeps its position.
                TeachingModeAction gantryZTW = Gantry.GetTeachingActionStatus((byte)DeviceID.GantryZ);
                if (gantryZTW == TeachingModeAction.TeachModeOff)
                {
                    Gantry.SetTeachingActionStatus((byte)DeviceID.GantryZ, TeachingModeAction.TeachModeOn);
                }
                ShowDebugMessage("Reset gantry Z default parameters");
                Gantry.ResetDefaultParam(Dimension.Z);
                BLDCMotorState motorStatus = Gantry.GetMotorStatus(Dimension.Z);
                if (motorStatus == BLDCMotorState.MOTOR_INITIAL)
                {
                    ShowDebugMessage("Homing Z");
                    Gantry.Commutation(Dimension.Z);
                    Gantry.Homing(Dimension.Z);
                }
            }
            catch (Exception ex)
            {
                ShowDebugMessage("WARNING:  Gantry Z is offline." + ex.Message);
            }
            try
            {
                TeachingModeAction gantryXTW = Gantry.GetTeachingActionStatus((byte)DeviceID.GantryX);
                if (gantryXTW == TeachingModeAction.TeachModeOff)
                {
                    Gantry.SetTeachingActionStatus((byte)DeviceID.GantryX, TeachingModeAction.TeachModeOn);
                }
                ShowDebugMessage("Reset gantry X default parameters");
                Gantry.ResetDefaultParam(Dimension.X);
                BLDCMotorState motorStatus = Gantry.GetMotorStatus(Dimension.X);
                if (motorStatus == BLDCMotorState.MOTOR_INITIAL)
                {
                    ShowDebugMessage("Homing X");
                    Gantry.Commutation(Dimension.X);
                    Gantry.Homing(Dimension.X);
                }
            }
            catch (Exception ex)
            {
                ShowDebugMessage("WARNING:  Gantry X is offline." + ex.Message);
            }
            try
            {
                TeachingModeAction gantryYTW = Gantry.GetTeachingActionStatus((byte)DeviceID.GantryY);
                if (gantryYTW == TeachingModeAction.TeachModeOff)
                {
                    Gantry.SetTeachingActionStatus((byte)DeviceID.GantryY, TeachingModeAction.TeachModeOn);
                }
                ShowDebugMessage("Reset gantry Y default parameters");
                Gantry.ResetDefaultParam(Dimension.Y);
                BLDCMotorState motorStatus = Gantry.GetMotorStatus(Dimension.Y);
                if (motorStatus == BLDCMotorState.MOTOR_INITIAL)
                {
                    ShowDebugMessage("Homing Y");
                    Gantry.Commutation(Dimension.Y);
                    Gantry.Homing(Dimension.Y);
                }
            }
            catch (Exception ex)
            {
                ShowDebugMessage("WARNING:  Gantry Y is offline." + ex.Message);
            }
            try
            {
                // Status, reset and position reads use the m_pipette field, skipping the
                // property's checks, while homing goes through Pipette. W is homed and sent to 0
                // only when the position read back equals 679945665; any other value leaves W
                // where it is.
                TeachingModeAction pipetteTW = m_pipette.GetTeachingActionStatus((byte)DeviceID.PipetteW);
                if (pipetteTW == TeachingModeAction.TeachModeOff)
                {
                    m_pipette.SetTeachingActionStatus((byte)DeviceID.PipetteW, TeachingModeAction.TeachModeOn);
                }
                ShowDebugMessage("Reset pipette default parameters");
                m_pipette.ResetDefaultParam();
                int motorPosition = m_pipette.GetMotorWPosition();
                if (motorPosition == 679945665)
                {
                    ShowDebugMessage("Homing W");
                    Pipette.Homing();
                    Pipette.Goto(0);
                }
            }
            catch (Exception ex)
            {
                ShowDebugMessage("WARNING:  Pipette is offline." + ex.Message);
            }
            try
            {
                TeachingModeAction tmTW = m_thermal.GetTeachingActionStatus((byte)DeviceID.ThermalZ);
                if (tmTW == TeachingModeAction.TeachModeOff)
                {
                    m_thermal.SetTeachingActionStatus((byte)DeviceID.ThermalZ, TeachingModeAction.TeachModeOn);
                }
                // Z is homed before X, and each one only while its stepper still reports Initial.
                StepperMotorState motStat = m_thermal.GetMotorStatus(SteppperMotorDimension.Z);
                if (motStat == StepperMotorState.Initial)
                {
                    ShowDebugMessage("Homing Thermal Z");
                    this.ThermalModule.OperationHoming(SteppperMotorDimension.Z);
                }
                StepperMotorState motStat2 = m_thermal.GetMotorStatus(SteppperMotorDimension.X);
                if (motStat2 == StepperMotorState.Initial)
                {
                    ShowDebugMessage("Homing Thermal X");
                    this.ThermalModule.OperationHoming(SteppperMotorDimension.X);
                }
            }
            catch
            {
                // The bare catch discards the exception text, unlike the gantry and pipette
                // blocks.
                ShowDebugMessage("WARNING:  PCR is offline.");
            }
            try
            {
                TeachingModeAction hsmTW = HSMModule.GetTeachingActionStatus((byte)DeviceID.HSM);
                if (hsmTW == TeachingModeAction.TeachModeOff)
                {
                    HSMModule.SetTeachingActionStatus((byte)DeviceID.HSM, TeachingModeAction.TeachModeOn);
                }
                ShowDebugMessage("Initializing HSM");
                StepperMotorState zMot = m_hsm.MagnetGetMotorStatus(SteppperMotorDimension.Z);
                StepperMotorState xMot = m_hsm.MagnetGetMotorStatus(SteppperMotorDimension.X);
                BLDCMotorState shakMot = m_hsm.ShakerGetMotorStatus();
                // Home runs once if any one of the magnet Z, magnet X or shaker motors is still in
                // its initial state.
                if (xMot == StepperMotorState.Initial || zMot == StepperMotorState.Initial || shakMot == BLDCMotorState.MOTOR_INITIAL)
                {
                    HSMModule.Home();
                }
            }
            catch
            {
                ShowDebugMessage("WARNING:  HSM is offline.");
            }
            #endregion

            ShowDebugMessage("Homing completed");

        }
        #endregion

        /// <summary>
        /// SmartSystemInitialize will initialize the available module by check the motor 
        /// status/encoder values to determine either the module need move to home or goto home position.
        /// If some axis has unknown position, it will move to physical home with default direction.
        /// If the motor is lock, and the motor position is not 0, the motor will be moved to 0 position.
        /// </summary>
        public void SmartSystemInitialize()
        {
            // Runs tips sense by default.
            SmartSystemInitialize(false);
        }

        /// <summary>
        /// SmartSystemInitialize will initialize the available module by check the motor 
        /// status/encoder values to determine either the module need move to home or goto home position.
        /// If some axis has unknown position, it will move to physical home with default direction.
        /// If the motor is lock, and the motor position is not 0, the motor will be moved to 0 position.
        /// </summary>
        /// <param name="IsSkipTipsSense">Optional argument for skip performing tips sense operation</param>
        public void SmartSystemInitialize(bool IsSkipTipsSense)
        {
            LogData log = new LogData();
            log.Area = LogArea.Device;
            log.Class = LogDataType.Debug;
            log.Device = "";
            ShowLogData(log, "Smart Initializing...");

            #region Gantry
            // Gantry axes are handled in the order Z, X, Y. An axis reporting READY or SUSPEND
            // skips commutation and is only driven to position 0. Any other state gets commutation
            // followed by SafeHoming.
            try
            {
                ShowLogData(log, "Reset gantry Z default parameters");
                Gantry.ResetDefaultParam(Dimension.Z);
                BLDCMotorState motorStatus = Gantry.GetMotorStatus(Dimension.Z);
                if ((motorStatus == BLDCMotorState.MOTOR_READY) || (motorStatus == BLDCMotorState.MOTOR_SUSPEND))
                {
                    // no need more homing operation, the only motor positon is lose, then haming to move to  0 position
                    Gantry.Goto(Dimension.Z, 0);
                }
                else
                {
                    ShowLogData(log, "Homing Z");
                    Gantry.Commutation(Dimension.Z);
                    Gantry.SafeHoming(Dimension.Z, true);
                }
            }
            catch (Exception ex)
            {
                // Each section logs the failure at Error level, puts the shared log object back to
                // Debug, and rethrows. The first failing module therefore ends the whole sequence,
                // and OnOperationCompleted is never raised.
                log.Class = LogDataType.Error;
                ShowLogData(log, ex.Message);
                log.Class = LogDataType.Debug;
                throw ex;
            }
            try
            {
                ShowLogData(log, "Reset gantry X default parameters");
                Gantry.ResetDefaultParam(Dimension.X);
                BLDCMotorState motorStatus = Gantry.GetMotorStatus(Dimension.X);
                if ((motorStatus == BLDCMotorState.MOTOR_READY) || (motorStatus == BLDCMotorState.MOTOR_SUSPEND))
                {
                    // no need Commutation operation, the only motor position losed, then homing to move to  0 position
                    Gantry.Goto(Dimension.X, 0);
                }
                else
                {
                    ShowLogData(log, "Homing X");
                    Gantry.Commutation(Dimension.X);
                    Gantry.SafeHoming(Dimension.X, true);
                }
            }
            catch (Exception ex)
            {
                log.Class = LogDataType.Error;
                ShowLogData(log, ex.Message);
                log.Class = LogDataType.Debug;
                throw ex;
            }
            try
            {
                ShowLogData(log, "Reset gantry Y default parameters");
                Gantry.ResetDefaultParam(Dimension.Y);
                BLDCMotorState motorStatus = Gantry.GetMotorStatus(Dimension.Y);
                // Only Y uses SafeGoto for the return to 0; Z and X use plain Goto.
                if (motorStatus == BLDCMotorState.MOTOR_READY || motorStatus == BLDCMotorState.MOTOR_SUSPEND)
                {
                    // This motor position might been record not properly, do safe goto by using 0 position, which not suppose to break anything
                    Gantry.SafeGoto(Dimension.Y, 0);
                }
                else
                {
                    ShowLogData(log, "Homing Y");
                    Gantry.Commutation(Dimension.Y);
                    Gantry.SafeHoming(Dimension.Y, true);
                }
            }
            catch (Exception ex)
            {
                log.Class = LogDataType.Error;
                ShowLogData(log, ex.Message);
                log.Class = LogDataType.Debug;
                throw ex;
            }
            #endregion

            #region Pipettor
            try
            {
                // The pipette step moves the gantry to the tips waste and back to 0,0, so it
                // relies on the gantry axes above having been initialized.
                this.PipetteInitialize(log, IsSkipTipsSense);
            }
            catch (Exception ex)
            {
                log.Class = LogDataType.Error;
                ShowLogData(log, ex.Message);
                log.Class = LogDataType.Debug;
                throw ex;
            }
            #endregion

            #region Thermal Cycler
            try
            {
                StepperMotorState tMMotorStatus = m_thermal.GetMotorStatus(SteppperMotorDimension.Z);
                // Reads the hot-top Z current position tuning and converts its first four bytes to
                // an int with BitConverter; any nonzero value counts as away from 0.
                int isClamping = BitConverter.ToInt32(this.ThermalModule.ReadTuning(Resources.PCR_HOTTOP_Z, StepperTuning.CURRENT_POSITION), 0);
                // If Z is still Initial, or is Ready but not at 0, Z is homed and then X.
                // Otherwise only X is checked by the same rule. Example: Z Ready at 0 and X Ready
                // at 1500 gives a single X homing; Z Initial homes both axes whatever X reports.
                if ((tMMotorStatus == StepperMotorState.Initial)
                    || (tMMotorStatus == StepperMotorState.Ready && isClamping != 0))
                {
                    ShowLogData(log, "Homing Thermal Z");
                    this.ThermalModule.OperationHoming(SteppperMotorDimension.Z);

                    ShowLogData(log, "Homing Thermal X");
                    this.ThermalModule.OperationHoming(SteppperMotorDimension.X);
                }
                else
                {
                    StepperMotorState xMotorStatus = m_thermal.GetMotorStatus(SteppperMotorDimension.X);
                    int isclampingX = BitConverter.ToInt32(this.ThermalModule.ReadTuning(Resources.PCR_HOTTOP_X, StepperTuning.CURRENT_POSITION), 0);
                    if (xMotorStatus == StepperMotorState.Initial
                         || (xMotorStatus == StepperMotorState.Ready && isclampingX != 0))
                    {
                        ShowLogData(log, "Homing Thermal X");
                        this.ThermalModule.OperationHoming(SteppperMotorDimension.X);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Class = LogDataType.Error;
                ShowLogData(log, ex.Message);
                log.Class = LogDataType.Debug;
                throw ex;
            }
            #endregion

            #region HSM Module
            try
            {
                ShowLogData(log, "Initializing HSM");
                // Unlike the other modules, the HSM is homed on every call, whatever its motor
                // states.
                this.HSMModule.Home();
            }
            catch (Exception ex)
            {
                log.Class = LogDataType.Error;
                ShowLogData(log, ex.Message);
                log.Class = LogDataType.Debug;
                throw ex;
            }
            #endregion
            ShowLogData(log, "Smart intialize completed");
            // Success is raised only after every section has completed.
            OnOperationCompleted(m_operation, OperationResult.Success, null);
        }

        /// <summary>
        /// Get all errror code from all modules:(gantry, pipette, HSM, PCR, chiller)
        /// </summary>
        public List<ErrorHandlingData> GetSystemErrorReport()
        {
            // Collects reports in a fixed order, from the gantry axes to the power module. Barcode
            // is not queried. Nothing is caught, so one module failing to report throws to the
            // caller and the reports gathered so far are lost.
            List<ErrorHandlingData> returnlist = new List<ErrorHandlingData>();

            //Gantry
            returnlist.AddRange(Gantry.GetErrorCodeReportCode((byte)DeviceID.GantryX).ErrorHandlingData);
            returnlist.AddRange(Gantry.GetErrorCodeReportCode((byte)DeviceID.GantryY).ErrorHandlingData);
            returnlist.AddRange(Gantry.GetErrorCodeReportCode((byte)DeviceID.GantryZ).ErrorHandlingData);

            //Pipette
            returnlist.AddRange(Pipette.GetErrorCodeReportCode((byte)DeviceID.PipetteW).ErrorHandlingData);

            //HSM
            returnlist.AddRange(HSMModule.GetErrorCodeReportCode((byte)DeviceID.HSM).ErrorHandlingData);
            returnlist.AddRange(HSMModule.GetErrorCodeReportCode((byte)DeviceID.HSMMagnet).ErrorHandlingData);
            returnlist.AddRange(HSMModule.GetErrorCodeReportCode((byte)DeviceID.HSMShaker).ErrorHandlingData);

            //PCR
            returnlist.AddRange(ThermalModule.GetErrorCodeReportCode((byte)DeviceID.ThermalZ).ErrorHandlingData);
            returnlist.AddRange(ThermalModule.GetErrorCodeReportCode((byte)DeviceID.ThermalX).ErrorHandlingData);
            returnlist.AddRange(ThermalModule.GetErrorCodeReportCode((byte)DeviceID.Clamping).ErrorHandlingData);

            //Chiller
            returnlist.AddRange(Chiller.GetErrorCodeReportCode((byte)DeviceID.Chiller).ErrorHandlingData);

            //PowerMisc
            returnlist.AddRange(PowerMisc.GetErrorCodeReportCode((byte)DeviceID.PowerMisc).ErrorHandlingData);            
            return returnlist;
        }

        /// <summary>
        /// Get the firmware version number of all modules and sub-modules
        /// </summary>
        /// <returns>a list of version number</returns>
        public List<string> GetSystemFirmwareVersion()
        {
            List<string> returnList = new List<string>();

            // Create list of module(including submodule) deviceID, nodeId could be used if need device instance
            byte[] deviceIDList = new byte[] 
            { 
                (byte)DeviceID.GantryX,
                (byte)DeviceID.GantryY,
                (byte)DeviceID.GantryZ, 
                (byte)DeviceID.PipetteW, 
                (byte)DeviceID.ThermalZ,
                (byte)DeviceID.ThermalX,
                (byte)DeviceID.Clamping,
                (byte)DeviceID.HSMShaker,
                (byte)DeviceID.HSM,
                (byte)DeviceID.HSMMagnet,
                (byte)DeviceID.Chiller,
                (byte)DeviceID.Barcode,                
                (byte)DeviceID.PowerMisc
            };
            // Tracks the device currently being queried so that the catch can name it.
            byte currentDeviceId = (byte)DeviceID.GantryX;
            // One try covers the whole loop. The first failure appends a warning line and ends the
            // loop, keeping the lines already added. Example: if the chiller fails, the list holds
            // ten version lines and then one warning, and barcode and power are never queried.
            try
            {
                foreach (var deviceId in deviceIDList)
                {
                    currentDeviceId = deviceId;
                    string version = string.Empty;
                    int hwVersion = -1;
                    switch (deviceId)
                    {
                        case (byte)DeviceID.GantryZ:
                        case (byte)DeviceID.GantryX:
                        case (byte)DeviceID.GantryY:
                            Gantry.GetFirmwareVersion(deviceId, out version);
                            // The hardware version is taken from the first four returned bytes as
                            // a 32-bit int.
                            hwVersion = BitConverter.ToInt32(Gantry.GetHardwareVersion(deviceId), 0);
                            break;
                        case (byte)DeviceID.PipetteW:
                            Pipette.GetFirmwareVersion(deviceId, out version);
                            hwVersion = BitConverter.ToInt32(Pipette.GetHardwareVersion(deviceId), 0);
                            break;
                        case (byte)DeviceID.ThermalZ:
                        case (byte)DeviceID.ThermalX:
                        case (byte)DeviceID.Clamping:
                            ThermalModule.GetFirmwareVersion(deviceId, out version);
                            hwVersion = BitConverter.ToInt32(ThermalModule.GetHardwareVersion(deviceId), 0);
                            break;
                        case (byte)DeviceID.HSM:
                        case (byte)DeviceID.HSMMagnet:
                        case (byte)DeviceID.HSMShaker:
                            HSMModule.GetFirmwareVersion(deviceId, out version);
                            hwVersion = BitConverter.ToInt32(HSMModule.GetHardwareVersion(deviceId), 0);
                            break;
                        case (byte)DeviceID.Chiller:
                            ChillerModule.GetFirmwareVersion(deviceId, out version);
                            hwVersion = BitConverter.ToInt32(ChillerModule.GetHardwareVersion(deviceId), 0);
                            break;
                        case (byte)DeviceID.Barcode:
                            BarcodeModule.GetFirmwareVersion(deviceId, out version);
                            hwVersion = BitConverter.ToInt32(BarcodeModule.GetHardwareVersion(deviceId), 0);
                            break;
                        case (byte)DeviceID.PowerMisc:
                            PowerMisc.GetFirmwareVersion(deviceId, out version);
                            hwVersion = BitConverter.ToInt32(PowerMisc.GetHardwareVersion(deviceId), 0);
                            break;
                    }
                    // The device name comes from ModuleName.ModuleDictionary. An ID missing from
                    // the dictionary throws there and is reported through the warning path.
                    returnList.Add(String.Format("{0} - Version: {1}, HWVersion : {2}", ModuleName.ModuleDictionary[deviceId], version, hwVersion));
                }
            }
            catch (Exception ex)
            {
                returnList.Add(String.Format("WARNING: {0} - {1}", ModuleName.ModuleDictionary[currentDeviceId], ex.Message));
            }
            return returnList;
        }

        /// <summary>
        /// Home all physical axes to the front left corner of the deck (motors and actuators).
        /// This method also initiatiat Thermal and HSM to their physical home.
        /// </summary>
        public void SystemInitialize()
        {
            SystemInitialize(false);
        }

        /// <summary>
        /// Home all physical axes to the front left corner of the deck (motors and actuators).
        /// This method also initiatiat Thermal and HSM to their physical home.
        /// </summary>
        /// <param name="IsSkipTipSense">Optional argument for skip performing tips sense operation</param>
        public void SystemInitialize(bool IsSkipTipSense)
        {
            LogData log = new LogData();
            log.Area = LogArea.Device;
            log.Class = LogDataType.Debug;
            log.Device = "";

            // When an operation is current, its ID is attached to the log entries so these
            // messages can be matched to it.
            if (CurrentOperation != null)
            {
                log.Operation = CurrentOperation.ID.ToString();
            }

            // Runs in a fixed order: gantry, pipette, thermal Z then X, then HSM. No step checks
            // motor state and nothing is caught, so any failure stops the sequence before
            // OnOperationCompleted.
            Gantry.Home();
            PipetteInitialize(log, IsSkipTipSense);
            ShowLogData(log, "Homing Thermal Z");
            ThermalModule.OperationHoming(SteppperMotorDimension.Z);
            ShowLogData(log, "Homing Thermal X");
            ThermalModule.OperationHoming(SteppperMotorDimension.X);
            HSMModule.Home();
            ShowLogData(log, "Homing completed");
            OnOperationCompleted(m_operation, OperationResult.Success, null);
        }

        public bool LoadSettingsToCalibration()
        {
            // Starts true so that the gantry's result alone decides the flag on the first step.
            m_isUpdateCalibrationSuccess = true;
            LogData log = new LogData();
            log.Area = LogArea.Device;
            log.Class = LogDataType.Debug;
            log.Device = "";
            // This is an assignment, not a comparison: the flag takes the gantry's result, and the
            // gantry sections are copied only on success.
            if (m_isUpdateCalibrationSuccess = Gantry.UpdateCalibrationSettingsFromEeprom(false))
            {
                this.Calibration.GantryCalibration = Gantry.Calibration.GantryCalibration;
                this.Calibration.TeachArea = Gantry.Calibration.TeachArea;
                this.Calibration.Zone = Gantry.Calibration.Zone;
            }

            // Because = binds more loosely than &&, each line sets the flag to this module's
            // result && the previous flag. The module's EEPROM update is always attempted, but its
            // section is copied only if it and every earlier module succeeded. Example: gantry
            // true and pipette false gives false; thermal then returns true, but true && false is
            // false, so thermal data is not copied.
            if (m_isUpdateCalibrationSuccess = Pipette.UpdateCalibrationSettingsFromEeprom(false)
                && m_isUpdateCalibrationSuccess)
            {
                this.Calibration.Pipettor = Pipette.Calibration.Pipettor;
            }

            if (m_isUpdateCalibrationSuccess = ThermalModule.UpdateCalibrationSettingsFromEeprom(false)
                && m_isUpdateCalibrationSuccess)
            {
                this.Calibration.ThermalCyclerConfig = ThermalModule.Calibration.ThermalCyclerConfig;
            }

            if (m_isUpdateCalibrationSuccess = HSMModule.UpdateCalibrationSettingsFromEeprom(false)
                && m_isUpdateCalibrationSuccess)
            {
                this.Calibration.HSMCalibration = HSMModule.Calibration.HSMCalibration;
            }

            if (m_isUpdateCalibrationSuccess = PowerMisc.UpdateCalibrationSettingsFromEeprom(false)
                && m_isUpdateCalibrationSuccess)
            {
                this.Calibration.PowerMiscCalibration = PowerMisc.Calibration.PowerMiscCalibration;
            }

            if (m_isUpdateCalibrationSuccess)
            {
                // LastModified is stamped only when every module succeeded.
                this.Calibration.LastModified = DateTime.Now.ToString("yyyyMMdd hh:mm:ss");
                ShowLogData(log, "Success to update calibration settings from EEPROM");
            }
            else
            {
                log.Class = LogDataType.Error;
                ShowLogData(log, "Failed to update calibration settings from EEPROM");
            }
            return m_isUpdateCalibrationSuccess;
        }

        public override bool UpdateCalibrationSettingsFromEeprom()
        {
            return UpdateCalibrationSettingsFromEeprom(false);
        }

        public override bool UpdateCalibrationSettingsFromEeprom(bool isAutoUpdate)
        {
            // No EEPROM is touched at system level. The flag is set to true and returned whatever
            // isAutoUpdate is; per-module loading happens in LoadSettingsToCalibration.
            m_isUpdateCalibrationFromEepromSuccess = true;

            return m_isUpdateCalibrationFromEepromSuccess;
        }

        public override bool WriteCalibrationToEeprom()
        {
            // Writes nothing to any device and reports success.
            m_isWriteCalibrationToEepromSuccess = true;

            return m_isWriteCalibrationToEepromSuccess;
        }

        protected void ShowLogData(LogData log, string description)
        {
            // Logging is skipped entirely when no LogData sink is attached or when log is null.
            if (Logger.Instance.LogData != null)
            {
                if (log != null)
                {
                    // TimeStamp and Description are written onto the caller's object, which
                    // callers reuse and change between entries. For that reason the logger
                    // receives log.Clone() rather than the object itself.
                    log.TimeStamp = DateTime.Now;
                    log.Description = description;
                    Logger.Instance.LogData(log.Clone());
                }
            }
        }
        #endregion

        #region CleanUp

        public override void CleanUp()
        {
            // Detaches the same handler that the CANCommunication setter attaches, so no further
            // frames are added to m_sysLogList after cleanup.
            if (m_communication != null)
            {
                m_communication.CANResponseReceived -= Communication_CANResponseReceived;
                m_communication = null;
            }
        }
        private void Communication_CANResponseReceived(object sender, CANDataReceivedEventArgs e)
        {
            // Frames from source 0x99 are dropped outright.
            if (e.Data.SourceAddress == 0x99)
                return;

            // Only sources of 0x80 and above are kept as log entries. The 0x80 offset is removed,
            // the destination byte is moved into Command, and the destination is set to 0xFF.
            // Example: source 0x83 with destination 0x10 becomes source 0x03, Command 0x10,
            // destination 0xFF. Lower sources are ignored.
            if (e.Data.SourceAddress >= 0x80)
            {
                e.Data.SourceAddress -= 0x80;
                e.Data.Command = e.Data.DestinationAddress;
                e.Data.DestinationAddress = 0xFF;
                m_sysLogList.Add(e.Data);
            }
        }
        #endregion

        #region CAN Log Retrivel
        public void RetreiveFullSystemCANLog()
        {
            // Holds the same thirteen device IDs as the firmware query, in a slightly different
            // order.
            byte[] allModules = new byte[]
            {
                (byte)DeviceID.GantryZ,
                (byte)DeviceID.GantryX,
                (byte)DeviceID.GantryY, 
                (byte)DeviceID.PipetteW, 
                (byte)DeviceID.ThermalZ,
                (byte)DeviceID.ThermalX,
                (byte)DeviceID.Clamping,
                (byte)DeviceID.HSM,
                (byte)DeviceID.HSMMagnet,
                (byte)DeviceID.HSMShaker,
                (byte)DeviceID.Chiller,
                (byte)DeviceID.Barcode,                
                (byte)DeviceID.PowerMisc
            };
            RetreiveFullSystemCANLog(allModules);

        }
        public void RetreiveFullSystemCANLog(byte[] allModules)
        {
            // Destination filtering is switched off for the whole download and switched back on in
            // finally, even after a failure. This line sits outside the try and uses
            // m_communication directly, so CANCommunication must be set before calling.
            m_communication.IsFilteringDestinationAddress = false;
            try
            {
                foreach (byte deviceId in allModules)
                {
                    Logger.Instance.Log(new LogData() { Description = string.Format("Downloading sysLog from {0}...",
                        ModuleName.ModuleDictionary[deviceId]), Area = LogArea.Device, Class = LogDataType.Information });
                    // Cleared for each device so that the count and printout cover only that
                    // device's frames.
                    m_sysLogList.Clear();
                    // Sends 400 requests, each preceded by a 100 ms pause inside
                    // RetrieveSystemCANLog. One device therefore takes at least about 40 seconds,
                    // plus the 1 second wait for late responses.
                    for (int i = 0; i < 400; i++)
                    {
                        RetrieveSystemCANLog(deviceId);
                    }

                    Thread.Sleep(1000);
                    // The count covers the frames that arrived by the end of the 1 second wait.
                    Logger.Instance.Log(new LogData() { Description = string.Format("Downloaded #{0} sysLog from {1}", m_sysLogList.Count,
                        ModuleName.ModuleDictionary[deviceId]), Area = LogArea.Device, Class = LogDataType.Information });

                    // Prints from the last entry received back to the first.
                    for (int i = m_sysLogList.Count - 1; i > -1; i--)
                    {
                        string sentReceiveCommand = string.Empty;
                        var data = m_sysLogList[i];
                        // Command holds the destination byte moved there by the response handler.
                        // Exec and GetStatus are marked >>, and anything else <<.
                        if (data.Command == (byte)CANCommands.Exec || data.Command == (byte)CANCommands.GetStatus)
                            sentReceiveCommand = ">>";
                        else
                            sentReceiveCommand = "<<";

                        string deviceIdString = string.Empty;
                        // A source missing from the name dictionary is printed as two hex digits,
                        // for example 0x0A as 0A.
                        if (ModuleName.ModuleDictionary.ContainsKey(data.SourceAddress))
                        {
                            deviceIdString = ModuleName.ModuleDictionary[data.SourceAddress];
                        }
                        else
                        {
                            deviceIdString = data.SourceAddress.ToString("X2");
                        }
                        ShowDebugMessage2(string.Format("SysLog:{0}, {1}{2},{3}", ModuleName.ModuleDictionary[deviceId], sentReceiveCommand, CANCodec.FormatCANLog(data), deviceIdString));
                    }

                    Logger.Instance.Log(new LogData()
                    {
                        Description = string.Format("Download completed {0}",
                        ModuleName.ModuleDictionary[deviceId]),
                        Area = LogArea.Device,
                        Class = LogDataType.Information
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the download for the remaining devices; it is logged, not
                // rethrown.
                ShowDebugMessage2("Download sysLog failed. " + ex.ToString());
            }
            finally
            {
                // Filtering is switched back on only if a communication object is still attached.
                if (m_communication != null)
                    m_communication.IsFilteringDestinationAddress = true;
            }
        }

        private void RetrieveSystemCANLog(byte deviceID)
        {
            // Each call sends one ClearOldestMessage request with no payload. Any reply frames are
            // gathered by the response handler rather than returned here.
            byte command = (byte)CANCommands.ClearOldestMessage;
            // The priority byte is taken from the value of the PipetteW device ID.
            byte priority = (byte)DeviceID.PipetteW;
            CANData data = m_communication.GetCANFormat(true, (byte)0, deviceID, priority, command, (byte)0, null);

            ShowDebugMessage(string.Format(">>{0}, SrcID:{1}, DstID:{2}, Priority:{3}, CMD:{4}, CAN:{5}, SendByte:{6}|{7}, Is CAN 2.0:{8}, {9}",
                    SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"),
                    data.SourceAddress.ToString("X2"),
                    data.DestinationAddress.ToString("X2"),
                    data.Priority.ToString("X2"),
                    data.DataID.ToString("X2"),
                    data.Command.ToString("X2"),
                    data.DataSize.ToString("X2"),
                    BitConverter.ToString(data.DataBytes, 0, data.DataSize),
                    true,
                    ModuleName.ModuleDictionary[deviceID]));
            Thread.Sleep(100);
            // A status of 1 is treated as success; any other value is only logged, and the
            // caller's loop carries on.
            int status = m_communication.Write(data);
            if (status != 1)
            {
                ShowDebugMessage2("RetrieveSystemCANLog retval:" + status);
            }
        }        
        #endregion

        #region Pipette Initialize
        /// <summary>
        /// Shared by smart and full initialization; messages go out through the caller's log
        /// object.
        /// </summary>
        private void PipetteInitialize(LogData log, bool isSkipTipSense)
        {
            ShowDebugMessage("Reset pipette default parameters");
            this.Pipette.ResetDefaultParam();
            // Stays 0 when tips sense is skipped, which sends control to the plain homing branch.
            int performTipsSense = 0;
            if (isSkipTipSense == false)
            {
                ShowLogData(log, "Performing tips sense");
                // Tips sense is called with 3000 as its second argument; a nonzero result leads to
                // the tips-waste branch below.
                performTipsSense = Pipette.PerformTipsSense(false, 3000);
            }
            if (performTipsSense != 0)
            {
                ShowLogData(log, "Go above tips waste");
                // Looks up the tips-waste teach area from Calibration and its deck entry from
                // Configuration, so both must be set. A deck entry that is not a TipWasteBinInfo
                // yields null from the as cast.
                TeachArea teachA51 = PlateUtility.GetTeachArea(DeckStation.TipsWaste, this.Calibration);
                TipWasteBinInfo tipWasteBin = PlateUtility.GetSelectedDeck<Deck>(teachA51.ID, this.Configuration) as TipWasteBinInfo;

                // Each offset is scaled by its axis resolution, added to the teach origin and
                // rounded by Convert.ToInt32. Example: HomeX 1000, column offset 2.5 and
                // XResolution 100 give x = 1250.
                int x = Convert.ToInt32(teachA51.HomeX + tipWasteBin.TipWasteBin.TeachingColOffset * Calibration.GantryCalibration.XResolution);
                int y = Convert.ToInt32(teachA51.HomeY + tipWasteBin.TipWasteBin.TeachingRowOffset * Calibration.GantryCalibration.YResolution);
                int z = Convert.ToInt32(teachA51.DistanceFromHomeZ + tipWasteBin.TipWasteBin.TeachingZOffset * Calibration.GantryCalibration.ZResolution);
                // X and Y move before Z goes to the waste height.
                Gantry.SafeGoto(x, y);
                Gantry.SafeGoto(Dimension.Z, z);
                bool ignoreSafetyCheck = false;
                if (Pipette.Calibration != null)
                {
                    ignoreSafetyCheck = Pipette.Calibration.IgnoreSafetyLogic;
                }
                // The waste door is checked after the move and before W homes. An open door throws
                // unless the pipette calibration sets IgnoreSafetyLogic; with no pipette
                // calibration, the check always runs.
                if (ignoreSafetyCheck == false && PowerMisc.GetWasteDoorStatus() == WasteDoorStatus.Opened)
                {
                    throw ErrorResources.GetSystemException("Waste bin is opened.");
                }
                ShowLogData(log, "Homing W and tips Off");
                // This homing is logged as tips off. Z then returns to 0 before W goes to 0 and
                // the gantry returns to 0,0.
                Pipette.Homing();
                Gantry.Goto(Dimension.Z, 0);
                Pipette.Goto(0);
                Gantry.SafeGoto(0, 0);
            }
            else
            {
                // Covers a zero tips-sense result or a skipped sense: W is homed and the gantry
                // returns to 0,0 without visiting the waste.
                ShowLogData(log, "Homing W");
                Pipette.Homing();
                Pipette.Goto(0);
                Gantry.SafeGoto(0, 0);
            }
        }
        #endregion

        /// <summary>
        /// Resets the IC of the thermal cycler and then the HSM; no other module is reset.
        /// </summary>
        public void ResetIC()
        {
            LogData log = new LogData();
            log.Area = LogArea.Device;
            log.Class = LogDataType.Information;
            log.Device = "";
            ShowLogData(log, "Reset IC for PCR");
            ThermalModule.ResetIC();
            ShowLogData(log, "Reset IC for HSM");
            HSMModule.ResetIC();
        }
    }
}
