using System.IO;
using System.Xml.Serialization;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Comm.CANBus;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    [TestClass]
    public class LayoutScratchUnitTest
    {
        [TestMethod]
        public void LayoutScratchScan()
        {
            Logger.Instance.LogData = data => { };
            CANBase can = DeviceUnitTest.OpenCANBus();
            Calibration calibration = new Calibration();
            calibration.TeachArea = new System.Collections.Generic.List<Deck> { new TeachArea { ID = 3, Module = "ReagentPlate", HomeX = 9800, HomeY = 35000, DistanceFromHomeZ = 14490 }, new TeachArea { ID = 5, Module = "TipBox1", HomeX = 28765, HomeY = 9710, DistanceFromHomeZ = 13200 } };
            GantryXYZModule gantry = new GantryXYZModule(can, null) { Calibration = calibration, Configuration = new Configuration() };
            BarcodeModule barcode = new BarcodeModule(can, gantry, null) { Calibration = calibration, Configuration = gantry.Configuration };
            gantry.ReadLayoutVersion();
            Assert.AreEqual("R123456", barcode.RetrieveBarcodeAt(BarcodeStationEnum.ReagentPlate, false));
            Assert.AreEqual("", barcode.RetrieveBarcodeAt(BarcodeStationEnum.TipBox1, false));
        }
    }
}
