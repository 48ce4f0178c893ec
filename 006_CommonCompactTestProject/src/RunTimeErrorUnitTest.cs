using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Common.Compact.IO;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Exquisitor.Compact.ProtocolServices;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;

namespace CommonCompactTestProject
{
    /// <summary>
    /// A board error during a run, answered in the run-time error dialog. In error simulation
    /// mode the thermal cycler board is made to raise its error 57 (unique code 2057, shown in the
    /// error dialog) through the program's error trigger before the run: the board reports it at
    /// once, which, with no run going, the protocol handler lets pass, and keeps it until it is
    /// reset, so the board's first command of the run (set up through the wizard,
    /// RunSetupWizardUnitTest) fails and the run page opens the error dialog in the
    /// RunTimeErrorPanel. The chiller stays on 1 s after a run (the instrument's ChillerOnTimeout).
    /// </summary>
    [TestClass]
    public class RunTimeErrorUnitTest
    {
        private bool m_previousSimulation;
        private bool m_previousCANLogs;

        [TestInitialize]
        public void Setup()
        {
            m_previousSimulation = AppSetting.ErrorSimulationMode;
            AppSetting.ErrorSimulationMode = true;
            ProgramWindow.StartInstrument("RunTimeErrorUnitTest", "ChillerOnTimeout=1");
            // A run aborted by an error otherwise fetches every board's CAN log first (minutes).
            m_previousCANLogs = CoreIntergration.Instance.InstrumentCalibration.SystemCANLogsRetrieve;
            CoreIntergration.Instance.InstrumentCalibration.SystemCANLogsRetrieve = false;
        }

        [TestCleanup]
        public void Cleanup()
        {
            CoreIntergration.Instance.InstrumentCalibration.SystemCANLogsRetrieve = m_previousCANLogs;
            RunSetupWizardUnitTest.EndRun();
            ProgramWindow.StopInstrument();
            AppSetting.ErrorSimulationMode = m_previousSimulation;
        }

        /// <summary>
        /// The thermal cycler's error raised before the run and a run set up; returns the error
        /// dialog once it lists the error the run's first thermal cycler command met.
        /// </summary>
        private static SmoothListbox RaiseError(out SmoothListbox run)
        {
            // Observed after the program's own handlers of the board's report (subscribed first).
            BlueJayModuleBase cycler = CoreIntergration.Instance.ModuleController.ThermalCycler;
            List<CANDataReceivedEventArgs> reports = new List<CANDataReceivedEventArgs>();
            System.EventHandler<CANDataReceivedEventArgs> seen = (sender, e) => reports.Add(e);
            cycler.ExceptionRaised += seen;
            try
            {
                Assert.AreEqual(string.Empty, CoreIntergration.Instance.PopulateAndTriggerError("02.01-00-00-00.0"));
                Assert.IsTrue(ProgramWindow.WaitFor(() => reports.Count > 0, 10), "the board's error did not arrive");
            }
            finally
            {
                cycler.ExceptionRaised -= seen;
            }

            run = RunSetupWizardUnitTest.SetUpRun();
            Assert.IsTrue(ProgramWindow.WaitFor(() => ProgramWindow.Page("RunTimeErrorPanel") != null && ((UIScrollTable)ProgramWindow.Page("RunTimeErrorPanel").CurrentLoadedControls["ErrorTable"]).Items.Count > 0, 40), "no error dialog");
            SmoothListbox dialog = ProgramWindow.Page("RunTimeErrorPanel");
            StringAssert.Contains(string.Join(",", ((UIScrollTable)dialog.CurrentLoadedControls["ErrorTable"]).Items[0]), "2057");
            Assert.AreEqual(RunningState.WaitErrorDialog, CoreIntergration.Instance.ProtocolHandler.IsRunning);
            return dialog;
        }

        /// <summary>
        /// Retry resets the board's error and sends the stopped command again; the run then completes
        /// and the run page offers to collect the samples (the wait for them is cancelled).
        /// </summary>
        [TestMethod]
        public void TestRetryFinishesRun()
        {
            SmoothListbox run;
            ProgramWindow.Click(RaiseError(out run), "RetryButton");
            Assert.IsTrue(ProgramWindow.WaitFor(() => run.CurrentLoadedControls["CompleteRunPanel"].UIVisible, 60), "the run did not complete");
            Assert.AreEqual("Run is complete!", run.CurrentLoadedControls["CompleteRunText"].MainText);
            Assert.AreEqual("Ready to collect samples?", run.CurrentLoadedControls["CompleteRunSampleText"].MainText);
            // The samples are left (collecting needs a thermal cycler seal the deck stand-in does
            // not hold): the run's wait for them is cancelled.
            CoreIntergration.Instance.ProtocolHandler.AbortProtocol(Result.AbortedByUser);
            Assert.IsTrue(ProgramWindow.WaitFor(() => CoreIntergration.Instance.ProtocolHandler.IsRunning == RunningState.Idle, 10), "the run still waits for the samples");
        }

        /// <summary>
        /// Abort aborts the run: the protocol's error handler runs and the run page tells it
        /// succeeded; the run is saved as aborted.
        /// </summary>
        [TestMethod]
        public void TestAbortAbortsRun()
        {
            SmoothListbox run;
            SmoothListbox dialog = RaiseError(out run);
            List<string> messages = new List<string>();
            ProgramWindow.Answer("OK", messages);
            ProgramWindow.Click(dialog, "AbortButton");
            // The run page's end of the run saves it and lets go of the protocol handler last.
            Assert.IsTrue(ProgramWindow.WaitFor(() => CoreIntergration.Instance.ProtocolHandler.ModuleControllers.Count == 0, 30), "the run did not end");
            Assert.AreEqual("Aborted", CoreIntergration.Instance.RunDataModel.RunStatus);
            CollectionAssert.AreEqual(new string[] { "Successfully executing protocol error handler." }, messages, string.Join(" | ", messages));
            Assert.AreEqual(RunningState.Idle, CoreIntergration.Instance.ProtocolHandler.IsRunning);
        }
    }
}
