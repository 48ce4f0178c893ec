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
using Module = Agilent.Instrumentation.Framework.Bluejay.Model.Module;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The instrument health check as the application runs it: the SelfTest orchestrator runs a
    /// test case of the self-test list on its SelfTests module against the device stand-in behind
    /// the CAN bus, then saves the report and the last-run status.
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

            Assert.AreEqual(DiagUserTestStatus.Passed.ToString(), list.ModuleList[0].TestCaseList[0].Result);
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

                TestCase homing = list.ModuleList[0].TestCaseList[0];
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
        /// The HSM heater ramp loads its 65 °C plateau with a status the heater accepts and waits
        /// for the ramp state the heater reports at its set-point: the heater reaches 65 °C (within
        /// 1 °C) and the test case passes instead of being refused or waiting for good.
        /// </summary>
        [TestMethod]
        [Timeout(120000)]
        public void HeaterRampingReachesPlateau()
        {
            OpenModules();
            SelfTestList list = new SelfTestList()
            {
                ModuleList = new List<Module>() { new Module() { Name = "HSM", Id = "700", TestCaseList = new List<TestCase>() { new TestCase() { Name = "HeaterRamping", ID = "707", HiSpec = 300, EnableOnIHC = true } } } },
                AdjustmentSpec = new List<AdjustmentSpec>() { new AdjustmentSpec() { ItemList = new List<Item>() { new Item() { Name = "therm1TargetSpec", Value = "1" } } } },
                DiagResList = new DiagnosticResult()
            };
            list.Initialize(true);
            new SelfTest().PerformInstrumentHealthCheck(true, list, false, false);

            TestCase ramping = list.ModuleList[0].TestCaseList[0];
            Assert.AreEqual(DiagUserTestStatus.Passed.ToString(), ramping.Result, ramping.ErrDiscription);
        }

        private static void OpenModules()
        {
            Logger.Instance.LogData = data => { };
            CoreIntergration.Instance.ModuleController.CANCommunication = DeviceUnitTest.OpenCANBus();
        }

        /// <summary>
        /// A one-case list (Gantry Homing, enabled on IHC) run as the health check.
        /// </summary>
        private static SelfTestList RunGantryHoming()
        {
            OpenModules();
            SelfTestList list = new SelfTestList()
            {
                ModuleList = new List<Module>() { new Module() { Name = "Gantry", Id = "300", TestCaseList = new List<TestCase>() { new TestCase() { Name = "Homing", ID = "302", EnableOnIHC = true } } } },
                DiagResList = new DiagnosticResult()
            };
            list.Initialize(true);
            new SelfTest().PerformInstrumentHealthCheck(true, list, false, false);
            return list;
        }
    }
}
