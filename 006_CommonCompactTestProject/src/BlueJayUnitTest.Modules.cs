using System.Collections.Generic;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Comm.CANBus;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    public partial class BlueJayUnitTest
    {
        /// <summary>
        /// A module job through the CAN bus as the program opens it (the shipped CANBus connection,
        /// CANBase, the device stand-in in stubs/native): SetTemperature programs the thermal
        /// cycler's hold segment, and reading that segment back gives the temperature and the
        /// endless duration it was written with.
        /// </summary>
        [TestMethod]
        public void ThermalCyclerSetTemperatureTest()
        {
            Logger.Instance.LogData = data => { };
            CANBase can = DeviceUnitTest.OpenCANBus();

            ThermalCyclerModule thermalCycler = new ThermalCyclerModule(can, new Calibration());
            thermalCycler.SetTemperature(ThermalZone.ZoneA, 65.5f);

            PCRProfile hold = thermalCycler.ReadProfileTemperaturePlateauDuration(1, 0);
            Assert.AreEqual(1, hold.SegmentNumber);
            Assert.AreEqual(65.5, hold.Temperature, 0.001);
            Assert.AreEqual(0xFFFF, hold.Duration);
        }

        /// <summary>
        /// A pipette on the device stand-in, with tip box 3 taught and on the deck.
        /// </summary>
        private static PipetteModule TipBox3Pipette(CANBase can)
        {
            Calibration calibration = new Calibration { TeachArea = new List<Deck> { new TeachArea { ID = 7, Module = "TipBox3", HomeX = 28765, HomeY = 18815, DistanceFromHomeZ = 13200 } } };
            Configuration configuration = new Configuration { LayoutVersion = 0, DeckInfo = new List<Deck> { new TipBoxInfo { ID = 7, TipBox = new TipBox() } } };
            return new PipetteModule(can, null, configuration, calibration, new GantryXYZModule(can, null), new PowerMiscModule(can));
        }

        /// <summary>
        /// A tip pickup through the four-argument OnTips (the demo's) and the six-argument one
        /// (the camera auto teaching's) reports its completion once.
        /// </summary>
        [TestMethod]
        public void PipetteOnTipsCompletesOnceTest()
        {
            Logger.Instance.LogData = data => { };
            PipetteModule pipette = TipBox3Pipette(DeviceUnitTest.OpenCANBus());
            int completed = 0;
            pipette.OperationCompleted += (sender, e) => completed++;

            pipette.OnTips(DeckStation.TipBox3, "A", 1, "H");
            Assert.AreEqual(1, completed);
            pipette.OnTips(DeckStation.TipBox3, "A", 2, "H", false, 0);
            Assert.AreEqual(2, completed);
        }

        /// <summary>
        /// A copy of the pipette keeps its power board: the waste bin door check before a move
        /// into the tips waste reads the (closed) door through it.
        /// </summary>
        [TestMethod]
        public void PipetteCloneChecksWasteBinDoorTest()
        {
            Logger.Instance.LogData = data => { };
            PipetteModule pipette = (PipetteModule)TipBox3Pipette(DeviceUnitTest.OpenCANBus()).Clone();

            pipette.CheckWasteBinDoor(DeckStation.TipsWaste);
        }
    }
}
