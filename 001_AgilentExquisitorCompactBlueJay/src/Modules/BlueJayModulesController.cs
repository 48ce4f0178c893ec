namespace Agilent.Exquisitor.Compact.BlueJay.Modules {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Operations;

    using Agilent.Common.Compact.IO;
    using Agilent.Common.Compact.Logging;
    using Agilent.Exquisitor.Compact.Infrastructure;
    using Agilent.Exquisitor.Compact.Infrastructure.Modules;

    /// <summary>
    /// Defines a BlueJay Modules controller.
    /// </summary>
    public class BlueJayModulesController : ModuleContollerBase {
        #region Fields

        /// <summary>
        /// CAN IO communication.
        /// </summary>
        protected ICANCommunication m_communication;

        /// <summary>
        /// Defines the liquid profile which is common for all pipette modules.
        /// </summary>
        protected ILiquidProfile m_liquidProfile;

        /// <summary>
        /// Defines the configuration which is common for all modules.
        /// </summary>
        protected Configuration m_configuration;

        /// <summary>
        /// Defines the calibration which is common for all modules.
        /// </summary>
        protected Calibration m_calibration;

        /// <summary>
        /// Defines the user preference.
        /// </summary>
        protected UserPreference m_userPreference;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BlueJayModulesController"/> class.
        /// </summary>
        /// <param name="communication">CAN io communication type.</param>
        /// <param name="liquidProfile">A generic liquid profile.</param>
        /// <param name="configuration">Configuration file.</param>
        /// <param name="calibration">Calibration file.</param>
        public BlueJayModulesController(
            ICANCommunication communication,
            ILiquidProfile liquidProfile,
            Configuration configuration,
            Calibration calibration) {
            // The setters below push each value into the modules, so they run only if the modules
            // already exist; the base class is expected to have built them through Initialization
            // before this point.
            Name = "BlueJay Module Controller";
            CANCommunication = communication;
            LiquidProfile = liquidProfile;
            Configuration = configuration;
            Calibration = calibration;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BlueJayModulesController"/> class.
        /// </summary>
        public BlueJayModulesController() {
            Name = "BlueJay Module Controller";
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the CAN IO communication.
        /// </summary>
        public ICANCommunication CANCommunication {
            get {
                return m_communication;
            }

            set {
                // Reassigning the same instance is a no-op, so the controller is not marked
                // uninitialized without cause.
                if (m_communication == value) {
                    return;
                }

                m_communication = value;
                // A new bus invalidates the current connection state, so initialization must run
                // again before use.
                IsControllerInitialized = false;

                // Only BlueJayModuleBase modules hold a CAN link; other module types in the list
                // are skipped.
                for (int i = 0; i < m_modules.Count; i++) {
                    var blueJayModule = m_modules[i] as BlueJayModuleBase;

                    if (blueJayModule != null) {
                        blueJayModule.CANCommunication = value;
                    }
                }

                // The system module is also updated directly, so it must be present here or this
                // line throws.
                BlueJaySystemModule.CANCommunication = value;
            }
        }

        /// <summary>
        /// Gets or sets the liquid profile interface which is common for all pipette modules.
        /// </summary>
        public ILiquidProfile LiquidProfile {
            get {
                return m_liquidProfile;
            }

            set {
                m_liquidProfile = value;
                // Pipette is looked up by name; if no "PIPETTE" module is registered this
                // assignment throws.
                Pipette.LiquidProfile = value;
            }
        }

        /// <summary>
        /// Gets or sets the Configuration file which is common for all modules.
        /// </summary>
        public Configuration Configuration {
            get {
                return m_configuration;
            }

            set {
                // Each module receives the same instance, so later changes to the configuration
                // object are seen by all of them.
                m_configuration = value;
                Pipette.Configuration = value;
                GantryXYZ.Configuration = value;
                HSM.Configuration = value;
                Barcode.Configuration = value;
                BlueJaySystemModule.Configuration = value;
            }
        }

        public LabwareDictionary LabwareDictionary { get; set; }

        /// <summary>
        /// Gets or sets the Calibration file which is common for all modules.
        /// </summary>
        public Calibration Calibration {
            get {
                return m_calibration;
            }

            set {
                // Every named module must be registered, because any missing lookup yields null
                // and the assignment throws.
                m_calibration = value;
                Pipette.Calibration = value;
                GantryXYZ.Calibration = value;
                ThermalCycler.Calibration = value;
                HSM.Calibration = value;
                Chiller.Calibration = value;
                Barcode.Calibration = value;
                BulkReservoir.Calibration = value;
                PowerMiscModule.Calibration = value;
                BlueJaySystemModule.Calibration = value;
            }
        }

        /// <summary>
        /// Gets or sets the user preference.
        /// </summary>
        public UserPreference UserPreference {
            get {
                return m_userPreference;
            }

            set {
                m_userPreference = value;
                // Requires a calibration to be set first; the preference is stored on the
                // calibration so modules reading it see the change.
                m_calibration.UserPreference = value;
            }
        }

        /// <summary>
        /// Gets the Gantry module.
        /// </summary>
        public GantryXYZModule GantryXYZ => GetModule("GANTRY") as GantryXYZModule;

        /// <summary>
        /// Gets the bulk reservoir module.
        /// </summary>
        public EthanolReservoirModule BulkReservoir => GetModule("BULK_RESERVOIR") as EthanolReservoirModule;

        /// <summary>
        /// Gets the Chiller module.
        /// </summary>
        public ChillerModule Chiller => GetModule("CHILLER_1") as ChillerModule;

        /// <summary>
        /// Gets the barcode module.
        /// </summary>
        public BarcodeModule Barcode => GetModule("BARCODE") as BarcodeModule;

        /// <summary>
        /// Gets the Heater Shaker and Magnet module.
        /// </summary>
        public HeaterShakerMagnetModule HSM => GetModule("HSM") as HeaterShakerMagnetModule;

        /// <summary>
        /// Gets the Pipette module.
        /// </summary>
        public PipetteModule Pipette => GetModule("PIPETTE") as PipetteModule;

        /// <summary>
        /// Gets the Thermal cycler module.
        /// </summary>
        public ThermalCyclerModule ThermalCycler => GetModule("PCR") as ThermalCyclerModule;

        /// <summary>
        /// Gets the BlueJay system module.
        /// </summary>
        public BlueJaySystemModule BlueJaySystemModule => GetModule("SYSTEM") as BlueJaySystemModule;

        /// <summary>
        /// Gets the Power Misc module.
        /// </summary>
        public PowerMiscModule PowerMiscModule => GetModule("POWER_MISC") as PowerMiscModule;
        #endregion

        #region Public Methods

        /// <summary>
        /// Cleanup the resources.
        /// </summary>
        public void CleanUp() {
            // Cleanup runs before the handlers are removed, so events raised during cleanup still
            // reach this controller.
            foreach (var module in m_modules) {
                var blueJayModule = module as BlueJayModuleBase;

                if (blueJayModule != null) {
                    blueJayModule.CleanUp();
                    blueJayModule.ExceptionRaised -= Module_ExceptionRaised;
                }

                module.OperationCompleted -= Module_OperationCompleted;
            }
        }

        /// <summary>
        /// Cancel all diagnostic operations.
        /// </summary>
        public void UserStopDiagnosticOperation() {
            foreach (var module in m_modules) {
                var blueJayModule = module as BlueJayModuleBase;

                if (blueJayModule != null) {
                    blueJayModule.UserStopDiagnosticOperation();
                }
            }
        }
        /// <summary>
        /// System error handler.
        /// </summary>
        public override void SystemErrorHandler() {
            // A full CAN log is fetched only when the calibration asks for it; a null calibration
            // throws here.
            if (Calibration.SystemCANLogsRetrieve) {
                BlueJaySystemModule.RetreiveFullSystemCANLog();
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Initializes the module.
        /// </summary>
        protected override void Initialization() {
            // Operation types are registered before the modules are created and added.
            AddOperationsType();
            AddModules();
        }

        /// <summary>
        /// Initialize connection to the device.
        /// </summary>
        /// <returns>True/False.</returns>
        protected override bool InitializeConnection() {
            // The CAN link is passed in from outside, so there is nothing to open here.
            return true;
        }

        /// <summary>
        /// Close connection to the device.
        /// </summary>
        /// <returns>True/False.</returns>
        protected override bool CloseConnection() {
            // The controller disposes a CAN link it did not create, so callers must not reuse it
            // after closing.
            if (CANCommunication != null) {
                CANCommunication.Dispose();
            }

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Add all supported modules.
        /// </summary>
        private void AddModules() {
            // Modules are built in dependency order: the thermal cycler before the gantry, the
            // gantry before chiller, HSM and power, and power before pipette and barcode.
            var ethanolReservoirModule = new EthanolReservoirModule(m_communication, m_calibration);
            ethanolReservoirModule.OperationCompleted += Module_OperationCompleted;
            ethanolReservoirModule.ExceptionRaised += Module_ExceptionRaised;

            var thermalCyclerModule = new ThermalCyclerModule(m_communication, m_calibration);
            thermalCyclerModule.OperationCompleted += Module_OperationCompleted;
            thermalCyclerModule.ExceptionRaised += Module_ExceptionRaised;

            var gantryXYZModule = new GantryXYZModule(m_communication, thermalCyclerModule);
            gantryXYZModule.OperationCompleted += Module_OperationCompleted;
            // The gantry and the thermal cycler refer to each other, so this link is set after
            // both exist.
            thermalCyclerModule.Gantry = gantryXYZModule;
            gantryXYZModule.ExceptionRaised += Module_ExceptionRaised;

            var chillerModule = new ChillerModule(m_communication, m_calibration, gantryXYZModule);
            chillerModule.OperationCompleted += Module_OperationCompleted;
            chillerModule.ExceptionRaised += Module_ExceptionRaised;

            var hsmModule = new HeaterShakerMagnetModule(m_communication, m_calibration, m_configuration, gantryXYZModule);
            hsmModule.OperationCompleted += Module_OperationCompleted;
            hsmModule.ExceptionRaised += Module_ExceptionRaised;

            var powerModule = new PowerMiscModule(m_communication, gantryXYZModule, chillerModule);
            powerModule.OperationCompleted += Module_OperationCompleted;
            powerModule.ExceptionRaised += Module_ExceptionRaised;

            var pipetteModule = new PipetteModule(
                m_communication,
                m_liquidProfile,
                m_configuration,
                m_calibration,
                gantryXYZModule,
                powerModule);
            pipetteModule.OperationCompleted += Module_OperationCompleted;
            pipetteModule.ExceptionRaised += Module_ExceptionRaised;

            var barcodeModule = new BarcodeModule(m_communication, gantryXYZModule, pipetteModule);
            barcodeModule.OperationCompleted += Module_OperationCompleted;
            barcodeModule.ExceptionRaised += Module_ExceptionRaised;

            var systemModule = new BlueJaySystemModule(
                gantryXYZModule,
                pipetteModule,
                thermalCyclerModule,
                hsmModule,
                chillerModule,
                powerModule,
                barcodeModule,
                Calibration);
            // The system module gets no ExceptionRaised handler, so its errors never pass through
            // the error library filter.
            systemModule.OperationCompleted += Module_OperationCompleted;
            // The system module takes no bus in its constructor, so the link is assigned
            // afterwards.
            systemModule.CANCommunication = m_communication;

            AddModules(
                ethanolReservoirModule,
                chillerModule,
                gantryXYZModule,
                hsmModule,
                pipetteModule,
                thermalCyclerModule,
                systemModule,
                barcodeModule,
                powerModule);
        }

        /// <summary>
        /// Module exception raised event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">CAN data stream.</param>
        private void Module_ExceptionRaised(object sender, CANDataReceivedEventArgs e) {
            var myModule = sender as ModuleBase;
            string moduleName = myModule == null ? string.Empty : myModule.Name;
            BitArray bitarray = CANUtility.ConvertToBitArray(e.Data.DataBytes);
            // The indexer throws if the source address has no entry, so every address that can
            // raise an error must be listed.
            string currentModule = ModuleName.ModuleDictionary[e.Data.SourceAddress];
            List<ErrorHandlingData> errorHandling =
                ErrorLibrary.Instance.GetErrorHandling(currentModule, bitarray);

            // Only a non-empty list of retryable errors is dropped silently; a frame that maps to
            // no known error is delegated.
            bool shouldIgnored = errorHandling.Count > 0 && errorHandling.All(n => n.ActionType == ErrorAction.Retry);

            // Every matched error is logged, even when the whole set is then ignored.
            foreach (var error in errorHandling) {
                Logger.Instance.Log(new LogData {
                    Class = LogDataType.Information,
                    Description =
                        $"Error Library : {error.ActionType} - [{error.ErrorCode}]{error.Name}.{Environment.NewLine}  Details:{error.ErrorText}"
                });
            }

            if (shouldIgnored) {
                Logger.Instance.LogData.Invoke(new LogData {
                    Description =
                        $"{SystemDateTime.Now.ToString("hh:mm:ss.ffff tt")} Module {moduleName}, Silence ignore error because it is retryable error",
                    Class = LogDataType.Diagnostic
                });
                return;
            }

            // Reached only when at least one error needs an action other than retry.
            OnErrorDelegated(errorHandling, currentModule, bitarray, e.Data.DataBytes, true);
        }

        /// <summary>
        /// Add all operations type.
        /// </summary>
        private void AddOperationsType() {
            // Only these operation types are offered; bulk reservoir ones are handled by
            // EthanolReservoirModule.Execute.
            m_supportedOperationsType.Add(typeof(Operations.ThermalCycler.CloseThermalLid));
            m_supportedOperationsType.Add(typeof(Operations.ThermalCycler.OpenThermalLid));
            m_supportedOperationsType.Add(typeof(Operations.ThermalCycler.PCR));
            m_supportedOperationsType.Add(typeof(Operations.ThermalCycler.SetThermalLidTemp));
            m_supportedOperationsType.Add(typeof(Operations.ThermalCycler.SetThermalTemp));
            m_supportedOperationsType.Add(typeof(Operations.ThermalCycler.StopThermalTemp));
            m_supportedOperationsType.Add(typeof(Operations.ThermalCycler.SetThermalTempWithDuration));

            m_supportedOperationsType.Add(typeof(Operations.BulkReservoir.CloseBulkLid));
            m_supportedOperationsType.Add(typeof(Operations.BulkReservoir.OpenBulkLid));

            m_supportedOperationsType.Add(typeof(Operations.Chiller.SetChillerTemp));
            m_supportedOperationsType.Add(typeof(Operations.Chiller.StopChillerTemp));

            m_supportedOperationsType.Add(typeof(Operations.HSM.OnHeat));
            m_supportedOperationsType.Add(typeof(Operations.HSM.OffHeat));
            m_supportedOperationsType.Add(typeof(Operations.HSM.MoveUpHeater));
            m_supportedOperationsType.Add(typeof(Operations.HSM.MoveDownHeater));
            m_supportedOperationsType.Add(typeof(Operations.HSM.MoveUpMagnet));
            m_supportedOperationsType.Add(typeof(Operations.HSM.MoveDownMagnet));
            m_supportedOperationsType.Add(typeof(Operations.HSM.OnShake));
            m_supportedOperationsType.Add(typeof(Operations.HSM.OffShake));

            m_supportedOperationsType.Add(typeof(Operations.Pipette.Aspirate));
            m_supportedOperationsType.Add(typeof(Operations.Pipette.Dispense));
            m_supportedOperationsType.Add(typeof(Operations.Pipette.Home));
            m_supportedOperationsType.Add(typeof(Operations.Pipette.Mix));
            m_supportedOperationsType.Add(typeof(Operations.Pipette.OffTips));
            m_supportedOperationsType.Add(typeof(Operations.Pipette.OnTips));
            m_supportedOperationsType.Add(typeof(Operations.Pipette.EmptyTips));

            m_supportedOperationsType.Add(typeof(SystemInitialize));
        }

        /// <summary>
        /// Module operation completed event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Operation completed event data.</param>
        private void Module_OperationCompleted(object sender, OperationCompletedEventArgs e) {
            OnOperationCompleted(sender, e);
        }

        #endregion
    }
}
