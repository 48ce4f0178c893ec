using System;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.AutoTeach;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.SelfTests;
using Agilent.Instrumentation.Framework.Core.Settings;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    /// <summary>
    /// Auto teaching as the Auto Teaching screen runs it, against the device stand-in's camera and
    /// gantry: the calibration plate formula and the tip-end pixel are measured first, then a
    /// station is taught and its point (or its failure) comes back through the teach update.
    /// </summary>
    [TestClass]
    public class AutoTeachingUnitTest
    {
        /// <summary>
        /// The stand-in's deck, read once at its first camera use: a plate in the thermal cycler
        /// (barcode station 15), which no other test looks at. The run's device storage is a
        /// temporary folder; a class that points it elsewhere puts it back.
        /// </summary>
        [AssemblyInitialize]
        public static void PlaceDeckLabware(TestContext context)
        {
            Environment.SetEnvironmentVariable("CE_DECK_BARCODES", "8=THA,9=THB,15=PCRPLATE,20=R123456");
            // The device's storage at the drive root (the shipped settings' root, the USB drive, the
            // storage card RemoteCAN logs to), linked as start.sh links it; a link another checkout
            // left is pointed here.
            foreach (string name in new[] { "Hard Disk", "USB Disk", "Storage Card" })
            {
                string storage = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device", name);
                System.IO.Directory.CreateDirectory(storage);
                System.Diagnostics.Process.Start("ln", string.Format("-sfnT \"{0}\" \"/{1}\"", storage, name)).WaitForExit();
            }
            AppSetting.AppRootFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CommonCompactTestProject");
            System.IO.Directory.CreateDirectory(AppSetting.AppRootFolder);
            // The error log keeps the folder of the root it is first used under, and an error it
            // cannot write there it logs again, without end: it is made under this run's root,
            // which no test deletes, before any test changes the root.
            Assert.IsNotNull(Agilent.Instrumentation.Framework.Core.Logger.ErrorLogger.Instance);
        }

        [TestMethod]
        public void TipBoxIsTaughtOnItsMark()
        {
            RunTeaching(teaching =>
            {
                Assert.IsTrue(teaching.PerformTeaching(DeckStation.TipBox3, TeachAction.TEACH, 0, 0, 0, true, false));

                // The taught point is where the gantry centred the mark, close to the factory point.
                TeachArea tipBox3 = teaching.NewTeachPointsDictionary[DeckStation.TipBox3];
                GantryXYZModule gantry = CoreIntergration.Instance.ModuleController.GantryXYZ;
                Assert.AreEqual(gantry.ReadEepromInteger(Eeprom.TEACHAREA_TIPBOX3_HOMEX, true), tipBox3.HomeX, 200);
                Assert.AreEqual(gantry.ReadEepromInteger(Eeprom.TEACHAREA_TIPBOX3_HOMEY, true), tipBox3.HomeY, 200);
            });
        }

        /// <summary>
        /// A station whose mark the camera cannot find ends in the engine's maximum retries, which
        /// the teaching screen reports as a failed station (Auto Teaching Result).
        /// </summary>
        [TestMethod]
        public void StationUnderLabwareFailsTeaching()
        {
            RunTeaching(teaching =>
                Assert.IsFalse(teaching.PerformTeaching(DeckStation.ThermalCycler, TeachAction.TEACH, 0, 0, 0, true, false)));
        }

        private static void RunTeaching(Action<AutoTeachingSelfTest> teach)
        {
            Logger.Instance.LogData = data => { };
            BlueJayModulesController controller = CoreIntergration.Instance.ModuleController;
            controller.CANCommunication = DeviceUnitTest.OpenCANBus();
            // The instrument's calibration and deck configuration, as the application loads them.
            Calibration calibration = controller.Calibration;
            Configuration configuration = controller.Configuration;
            controller.Calibration = ProtocolConfigurationUtility.LoadCalibration(PathCollection.DefaultCalibrationFileFullPath);
            controller.Calibration.TravelPath = new TravelPath();
            controller.Configuration = ProtocolConfigurationUtility.LoadConfiguration(PathCollection.CanConfigurationFileFullPath);
            BarcodeModule barcode = controller.Barcode;
            AutoTeachingSelfTest teaching = new AutoTeachingSelfTest(false);
            teaching.InitAutoTeachSettings();
            try
            {
                Assert.IsTrue(barcode.BuildFormulaUsingCalibrationPlateState());
                Assert.IsTrue(barcode.TipEndPixelDetectionState(false));
                teach(teaching);
            }
            finally
            {
                teaching.DeInitAutoTeachSettings();
                controller.Calibration = calibration;
                controller.Configuration = configuration;
                // Off the bus again, so later tests that open their own modules get every reply.
                controller.CANCommunication = null;
            }
        }
    }
}
