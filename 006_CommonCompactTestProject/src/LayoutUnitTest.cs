using System;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Comm.CANBus;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The deck layout as the modules load it: the layout version the instrument reports (gantry
    /// EEPROM, through the device stand-in) picks a layout of Layout.xml, whose teaching info goes
    /// to the gantry/barcode module and whose barcode stations go to the configuration.
    /// </summary>
    [TestClass]
    public class LayoutUnitTest
    {
        [TestMethod]
        public void LayoutLoadingTest()
        {
            Logger.Instance.LogData = data => { };
            CANBase can = DeviceUnitTest.OpenCANBus();
            GantryXYZModule gantry = new GantryXYZModule(can, null) { Calibration = new Calibration(), Configuration = new Configuration() };
            BarcodeModule barcode = new BarcodeModule(can, gantry, null);

            // As auto teaching / the health check load it.
            barcode.LoadAutoTeachingInfo(null);
            Assert.AreEqual(0, gantry.Calibration.LayoutVersion);
            Assert.AreEqual(18815, barcode.GetStationProperties(DeckStation.TipBox3).Y_FindZHeight);
            Assert.AreEqual(BarcodeStationEnum.ReagentPlate, gantry.Configuration.BarcodeInfo.Find(n => n.LabwareID == (int)DeckStation.ReagentPlate).Location);

            // A layout version Layout.xml does not define is refused.
            gantry.WriteTeachPoint(Eeprom.LAYOUT_VERSION, 77);
            try
            {
                Exception ex = Assert.ThrowsException<SystemErrorException>(() => gantry.ReadLayoutVersion());
                StringAssert.Contains(ex.Message, "Fail to get layout definition for layout #77");
                ex = Assert.ThrowsException<SystemErrorException>(() => barcode.AutoTeachingInfo);
                StringAssert.Contains(ex.Message, "Fail to get teaching info for this layout.");
            }
            finally
            {
                gantry.WriteTeachPoint(Eeprom.LAYOUT_VERSION, 0);
            }
        }
    }
}
