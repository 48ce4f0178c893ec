using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.AutoTeach;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.SelfTests;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    /// <summary>
    /// Auto teaching as the Auto Teaching screen runs it, against the device stand-in's camera and
    /// gantry: the calibration plate formula and the tip-end pixel are measured first, then the
    /// "TipBox" item is taught and its point comes back through the teach update.
    /// </summary>
    [TestClass]
    public class AutoTeachingUnitTest
    {
        [TestMethod]
        public void TipBoxIsTaughtOnItsMark()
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
            GantryXYZModule gantry = controller.GantryXYZ;
            AutoTeachingSelfTest teaching = new AutoTeachingSelfTest(false);
            teaching.InitAutoTeachSettings();
            try
            {
                Assert.IsTrue(barcode.BuildFormulaUsingCalibrationPlateState());
                Assert.IsTrue(barcode.TipEndPixelDetectionState(false));
                Assert.IsTrue(teaching.PerformTeaching(DeckStation.TipBox3, TeachAction.TEACH, 0, 0, 0, true, false));

                // The taught point is where the gantry centred the mark, close to the factory point.
                TeachArea tipBox3 = teaching.NewTeachPointsDictionary[DeckStation.TipBox3];
                Assert.AreEqual(gantry.ReadEepromInteger(Eeprom.TEACHAREA_TIPBOX3_HOMEX, true), tipBox3.HomeX, 200);
                Assert.AreEqual(gantry.ReadEepromInteger(Eeprom.TEACHAREA_TIPBOX3_HOMEY, true), tipBox3.HomeY, 200);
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
