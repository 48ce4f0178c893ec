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
    }
}
