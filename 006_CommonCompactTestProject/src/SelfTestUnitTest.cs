using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ChillerBoardType = Agilent.Exquisitor.Compact.BlueJay.ChillerBoardType;
using Module = Agilent.Instrumentation.Framework.Bluejay.Model.Module;
using RampStatus = Agilent.Exquisitor.Compact.BlueJay.RampStatus;
using ThermalCyclerStatus = Agilent.Exquisitor.Compact.BlueJay.ThermalCyclerStatus;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The instrument health check as the application runs it: the SelfTest orchestrator runs a
    /// test case of the shipped Settings/SelfTestList.xml on its SelfTests module against the device
    /// stand-in behind the CAN bus, then saves the report and the last-run status.
    /// </summary>
    [TestClass]
    public class SelfTestUnitTest
    {
        private const byte GANTRY_X = 4;

        /// <summary>
        /// Gantry homing answers on every axis: the test case passes, a report is written to the
        /// IHC results and Diag_Info.txt records the run as passed.
        /// </summary>
        [TestMethod]
        public void HealthCheckPassWritesReport()
        {
            SelfTestList list = RunGantryHoming();

            Assert.AreEqual(DiagUserTestStatus.Passed.ToString(), Homing(list).Result);
            Assert.AreEqual(1, list.DiagResList.PassCount);
            string report = Directory.GetFiles(PathCollection.IHCResultsPath, "IHCResult_*.res").OrderBy(f => File.GetLastWriteTime(f)).Last();
            Assert.IsTrue(File.GetLastWriteTime(report) > DateTime.Now.AddMinutes(-1));
            StringAssert.Contains(File.ReadAllText(PathCollection.DiagnosticInfoFileFullPath), "InstrumentHealthCheckStatus=Passed");
        }

        /// <summary>
        /// The gantry X board reports an error code through ErrorCodeReport (the call the home
        /// screen's error trigger makes): homing then fails with that firmware error and the run
        /// is recorded as failed.
        /// </summary>
        [TestMethod]
        public void HealthCheckFailsOnModuleError()
        {
            var gantry = CoreIntergration.Instance.ModuleController.GantryXYZ;
            OpenModules();
            try
            {
                // The idle board's report goes to the controller's exception event, which clears it.
                using (ManualResetEvent reported = new ManualResetEvent(false))
                {
                    EventHandler<CANDataReceivedEventArgs> watch = (sender, e) => { if (e.Data.SourceAddress == GANTRY_X && e.Data.Command == 0x01) reported.Set(); };
                    DeviceUnitTest.OpenCANBus().CANResponseReceived += watch;
                    gantry.ErrorCodeReport(GANTRY_X, new byte[] { 0x00, 0x00, 0x00, 0x01 }, 0);
                    Assert.IsTrue(reported.WaitOne(5000), "the board did not report its error");
                    DeviceUnitTest.OpenCANBus().CANResponseReceived -= watch;
                }
                for (int i = 0; i < 50 && gantry.IsModuleError(GANTRY_X); i++)
                    Thread.Sleep(100);

                SelfTestList list = RunGantryHoming();

                TestCase homing = Homing(list);
                Assert.AreEqual(DiagUserTestStatus.Error.ToString(), homing.Result);
                StringAssert.Contains(homing.ErrDiscription, "Received error from");
                StringAssert.Contains(File.ReadAllText(PathCollection.DiagnosticInfoFileFullPath), "InstrumentHealthCheckStatus=Failed");
            }
            finally
            {
                gantry.ResetErrorCode(GANTRY_X);
            }
        }

        /// <summary>
        /// The HSM heater ramp of the shipped list loads its plateau with a status the heater accepts
        /// and waits for the ramp state the heater reports at its set-point: the test case passes
        /// within the shipped spec instead of being refused or waiting for good.
        /// </summary>
        [TestMethod]
        [Timeout(120000)]
        public void HeaterRampingReachesPlateau()
        {
            SelfTestList list = RunShippedCase("HSM", "HeaterRamping");

            TestCase ramping = list.ModuleList.Find(m => m.Name == "HSM").TestCaseList.Find(t => t.Name == "HeaterRamping");
            Assert.AreEqual(DiagUserTestStatus.Passed.ToString(), ramping.Result, ramping.ErrDiscription);
        }

        /// <summary>
        /// The chiller stops part-way through the chiller ramp of the shipped list: the test case
        /// fails instead of waiting for good for a completion the chiller no longer reports.
        /// </summary>
        [TestMethod]
        [Timeout(60000)]
        public void ChillerRampingFailsWhenChillerStops()
        {
            var chiller = CoreIntergration.Instance.ModuleController.Chiller;
            OpenModules();
            chiller.SetChillerStatus(ChillerBoardType.ChillerBoard1, ThermalCyclerStatus.Stop);
            StopOnceRunning(() => chiller.GetChillerCurrentlyRunningInfo(ChillerBoardType.ChillerBoard1).RampStatus != RampStatus.Idle,
                () => chiller.SetChillerStatus(ChillerBoardType.ChillerBoard1, ThermalCyclerStatus.Stop));

            SelfTestList list = RunShippedCase("Chiller", "Ramping");

            TestCase ramping = list.ModuleList.Find(m => m.Name == "Chiller").TestCaseList.Find(t => t.Name == "Ramping");
            Assert.AreEqual(DiagUserTestStatus.Error.ToString(), ramping.Result);
        }

        /// <summary>
        /// The HSM heater stops before it reaches its plateau in the heater ramp of the shipped
        /// list: the test case fails instead of waiting for good for the plateau.
        /// </summary>
        [TestMethod]
        [Timeout(60000)]
        public void HeaterRampingFailsWhenHeaterStops()
        {
            var hsm = CoreIntergration.Instance.ModuleController.HSM;
            OpenModules();
            hsm.HeaterSetHeaterStatus(ThermalCyclerStatus.Stop);
            StopOnceRunning(() => hsm.HeaterGetCurrentlyRunningInfo().RampStatus != RampStatus.Idle,
                () => hsm.HeaterSetHeaterStatus(ThermalCyclerStatus.Stop));

            SelfTestList list = RunShippedCase("HSM", "HeaterRamping");

            TestCase ramping = list.ModuleList.Find(m => m.Name == "HSM").TestCaseList.Find(t => t.Name == "HeaterRamping");
            Assert.AreEqual(DiagUserTestStatus.Error.ToString(), ramping.Result);
        }

        /// <summary>
        /// Sends the stop on a thread of its own once the device reports that it runs.
        /// </summary>
        private static void StopOnceRunning(Func<bool> isRunning, Action stop)
        {
            new Thread(() =>
            {
                while (!isRunning())
                    Thread.Sleep(100);
                stop();
            }) { IsBackground = true }.Start();
        }

        private static void OpenModules()
        {
            Logger.Instance.LogData = data => { };
            CoreIntergration.Instance.ModuleController.CANCommunication = DeviceUnitTest.OpenCANBus();
        }

        /// <summary>
        /// Off the bus again, so later classes that open their own modules get every reply.
        /// </summary>
        [ClassCleanup]
        public static void CloseModules()
        {
            CoreIntergration.Instance.ModuleController.CANCommunication = null;
        }

        /// <summary>
        /// The shipped Settings/SelfTestList.xml run as the health check, with only the named
        /// test case enabled on IHC.
        /// </summary>
        private static SelfTestList RunShippedCase(string module, string testCase)
        {
            OpenModules();
            SelfTestList list = new SelfTestList().Deserializer(PathCollection.CurrentAppPath + "/Settings/SelfTestList.xml");
            foreach (Module m in list.ModuleList)
            {
                m.TestCaseList.ForEach(t => t.EnableOnIHC = m.Name == module && t.Name == testCase);
            }
            list.Reset();
            list.Initialize(true);
            new SelfTest().PerformInstrumentHealthCheck(true, list, false, false);
            return list;
        }

        /// <summary>
        /// Gantry Homing of the shipped list run as the health check.
        /// </summary>
        private static SelfTestList RunGantryHoming()
        {
            return RunShippedCase("Gantry", "Homing");
        }

        private static TestCase Homing(SelfTestList list)
        {
            return list.ModuleList.Find(m => m.Name == "Gantry").TestCaseList.Find(t => t.Name == "Homing");
        }
    }
}
