using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;

namespace CommonCompactTestProject
{
    /// <summary>
    /// Decontamination as the Admin runs it from Main, in the program's window, on an instrument
    /// started as Main starts it (settings files put on a fresh device under a temporary storage
    /// root, the error library, CoreIntergration's Initialize) against the device stand-in, whose
    /// power board counts the seconds its UV lamp is on. The instrument's quick cycle is 3 s (its
    /// ControlSettings.xml).
    /// </summary>
    [TestClass]
    public class DecontaminationUnitTest
    {
        [TestInitialize]
        public void Setup()
        {
            ProgramWindow.StartInstrument("DecontaminationUnitTest", "DecontaminationQuickCycle=3");
        }

        [TestCleanup]
        public void Cleanup()
        {
            ProgramWindow.StopInstrument();
        }

        /// <summary>
        /// The UV lamp's seconds the power board has counted.
        /// </summary>
        private static uint UVSeconds()
        {
            return System.BitConverter.ToUInt32(CoreIntergration.Instance.ModuleController.PowerMiscModule.ReadTuning(Resources.POWER_MISC, PowerMiscTuning.UV_ELAPSED_TIME), 0);
        }

        /// <summary>
        /// Start on the page Main's Decontamination button opens, once the UV lamp is on (the Abort
        /// button shows).
        /// </summary>
        private static SmoothListbox StartCycle()
        {
            SmoothListbox page = ProgramWindow.Show("MainPanel", "Decontamination");
            Assert.AreEqual("00:00:03", page.CurrentLoadedControls["TimeLabel"].MainText);
            ProgramWindow.Click(page, "StartButton");
            Assert.IsTrue(ProgramWindow.WaitFor(() => page.CurrentLoadedControls["AbortButton"].UIVisible, 30), "the UV did not turn on");
            return page;
        }

        /// <summary>
        /// A quick cycle counts down with the lamp on and then turns it off: the page is back to
        /// Start and the board counted the cycle's seconds. A second cycle aborted after a second
        /// turns the lamp off then, before the cycle's time.
        /// </summary>
        [TestMethod]
        public void TestCycleAndAbort()
        {
            uint before = UVSeconds();
            SmoothListbox page = StartCycle();
            Assert.IsTrue(ProgramWindow.WaitFor(() => page.CurrentLoadedControls["StartButton"].UIVisible && page.CurrentLoadedControls["CloseButton"].UIVisible, 20), "the cycle did not end");
            Assert.AreEqual("00:00:03", page.CurrentLoadedControls["TimeLabel"].MainText);
            uint cycle = UVSeconds() - before;
            Assert.IsTrue(cycle >= 3 && cycle <= 5, "UV on for " + cycle + " s");

            before = UVSeconds();
            page = StartCycle();
            ProgramWindow.WaitFor(() => false, 1);
            ProgramWindow.Click(page, "AbortButton");
            Assert.IsTrue(ProgramWindow.WaitFor(() => page.CurrentLoadedControls["StartButton"].UIVisible && page.CurrentLoadedControls["CloseButton"].UIVisible, 20), "the abort did not end the cycle");
            Assert.IsFalse(page.CurrentLoadedControls["AbortButton"].UIVisible);
            Assert.AreEqual("Duration", page.CurrentLoadedControls["DurationLabel"].MainText);
            // Past the cycle's time, the board has counted only the second before the abort.
            ProgramWindow.WaitFor(() => false, 2.5);
            uint aborted = UVSeconds() - before;
            Assert.IsTrue(aborted >= 1 && aborted <= 2, "UV on for " + aborted + " s");
        }

        /// <summary>
        /// With the UV tube past its lifespan (1 hour, and the board has counted 3601 s) Start warns
        /// of it, and OK goes on with the cycle: the UV turns on.
        /// </summary>
        [TestMethod]
        public void TestUVTubePastLifespan()
        {
            CoreIntergration.Instance.ControlSettings.UVTubeLifeSpan = 1;
            CoreIntergration.Instance.ModuleController.PowerMiscModule.SetTuning(Resources.POWER_MISC, PowerMiscTuning.UV_ELAPSED_TIME, 3601u);
            System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();
            ProgramWindow.Answer("OK", messages);
            SmoothListbox page = StartCycle();
            StringAssert.StartsWith(messages[0], "The UV tube has exceeded its recommended lifespan of 1 hours.");
            Assert.IsTrue(ProgramWindow.WaitFor(() => page.CurrentLoadedControls["StartButton"].UIVisible, 20), "the cycle did not end");
        }
    }
}
