using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Exquisitor.Compact.ProtocolServices;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.RunPage;
using Agilent.Instrumentation.Framework.Bluejay.RunSetup;
using Agilent.Instrumentation.Framework.UI.UIComboBox;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The run set-up wizard as the Admin goes through it from Run Protocol, in the program's
    /// window, on an instrument started as Main starts it (error library, CoreIntergration's
    /// Initialize on a fresh device under a temporary storage root, which installs the shipped
    /// protocol package) against the device stand-in, whose deck holds the tube holder lids and the
    /// reagent plate (AutoTeachingUnitTest's assembly set-up).
    /// </summary>
    [TestClass]
    public class RunSetupWizardUnitTest
    {
        private static SmoothListbox Next(SmoothListbox page, string nextForm, double seconds)
        {
            ProgramWindow.Click(page, "btnNext");
            Assert.IsTrue(ProgramWindow.WaitFor(() => ProgramWindow.Page("MainPanel").FormName == nextForm, seconds), "not on " + nextForm + " after " + page.FormName);
            return ProgramWindow.Page("MainPanel");
        }

        private static void Choose(SmoothListbox page, string comboBox, string item)
        {
            UIComboBox box = (UIComboBox)page.CurrentLoadedControls[comboBox];
            Assert.IsTrue(ProgramWindow.WaitFor(() => box.Items.Exists(i => i.MainText == item), 20), item + " is not offered");
            box.SelectedIndex = box.Items.FindIndex(i => i.MainText == item);
        }

        /// <summary>
        /// Run Protocol's new run (Main.createNewProtocol), then each page of the wizard: the shipped
        /// protocol chosen (Next without one is refused), sample type and input amount, the deck
        /// set-up steps, the labware verified on the deck (every labware passes), the sample IDs
        /// and the two summaries (Previous from the second with a post-capture cycle count that is not
        /// a number goes back to the first); Run with no post-capture PCR cycles is refused, with 12 it asks
        /// to start and, answered Yes, loads the run page, whose run starts. Returns the run page.
        /// </summary>
        public static SmoothListbox SetUpRun()
        {
            CoreIntergration.Instance.CreateNewRunDataModel();
            StaticControl.Instance.ManageExperimentTab(CoreIntergration.Instance.RunDataModel.ExperimentName, true, TabState.Active, false);
            ProgramWindow.Show("SetupProgressIndicatorPanel", "SetupProgressIndicator");
            StaticControl.Instance.SetSetupProgressIndicatorVisibility(true);
            StaticControl.Instance.LoadRunSetupForm(RunSetupStep.EnterRunInfo);
            SmoothListbox page = ProgramWindow.Page("MainPanel");
            Assert.AreEqual("RunSampleInfo", page.FormName);

            List<string> messages = new List<string>();
            ProgramWindow.Answer("OK", messages);
            ProgramWindow.Click(page, "btnNext");
            Choose(page, "dropDownListApplication", "Sample Preparation");
            Choose(page, "dropDownListProtocol", "Basic Incubation");
            Assert.IsTrue(ProgramWindow.WaitFor(() => page.CurrentLoadedControls["VersionValueLabel"].MainText == "Version 1.0" && !StaticControl.Instance.isProgressDialogON, 20), "the protocol did not load");

            page = Next(page, "PreCapturePCRCycleConfiguration", 5);
            Choose(page, "SampleTypeDropDownList", "DNA");
            Choose(page, "InputAmountDropDownList", "10");
            page = Next(page, "DeckSetup", 10);
            ProgramWindow.Answer("OK", messages);
            while (page.FormName == "DeckSetup")
            {
                ProgramWindow.Click(page, "btnNext");
                ProgramWindow.WaitFor(() => ProgramWindow.Page("MainPanel").FormName != "DeckSetup", 1);
                page = ProgramWindow.Page("MainPanel");
            }
            Assert.AreEqual("VerifyLabware", page.FormName);
            SmoothListbox verify = page;
            Assert.IsTrue(ProgramWindow.WaitFor(() => verify.CurrentLoadedControls["lblCompleted"].UIVisible || verify.CurrentLoadedControls["btnViewError"].UIVisible, 60), "the labware scan did not end");
            Assert.IsTrue(CoreIntergration.Instance.RunDataModel.LabwareInfos.Count > 0);
            Assert.IsTrue(CoreIntergration.Instance.RunDataModel.LabwareInfos.TrueForAll(l => l.IsPassed), "a labware failed");

            page = Next(page, "EnterSampleInfo", 10);
            page = Next(page, "ConfirmSetup", 10);
            page = Next(page, "ConfirmSetup_2", 10);
            ProgramWindow.Click(page, "btnEditPostPCR");
            page.CurrentLoadedControls["txtBoxPostPCR"].MainText = "abc";
            ProgramWindow.Click(page, "btnPrevious");
            Assert.IsTrue(ProgramWindow.WaitFor(() => ProgramWindow.Page("MainPanel").FormName == "ConfirmSetup", 10), "Previous with a cycle count that is not a number did not leave the page");
            page = Next(ProgramWindow.Page("MainPanel"), "ConfirmSetup_2", 10);
            ProgramWindow.Answer("OK", messages);
            ProgramWindow.Click(page, "btnRun");
            ProgramWindow.Click(page, "btnEditPostPCR");
            page.CurrentLoadedControls["txtBoxPostPCR"].MainText = "12";
            ProgramWindow.Answer("Yes", messages);
            ProgramWindow.Click(page, "btnRun");
            Assert.IsTrue(ProgramWindow.WaitFor(() => ProgramWindow.Page("MainPanel").FormName == "RunPage", 20), "the run page did not load");
            CollectionAssert.AreEqual(new string[]
            {
                "No protocol is selected.\nSelect a protocol to proceed.",
                "Verify all tip boxes have lids removed and are fully loaded with tips.",
                "The Post-Capture PCR Cycle should be a number from 1 to 99.",
                "Are you sure you want to start the protocol run?"
            }, messages, string.Join(" | ", messages));
            Assert.AreEqual(12, CoreIntergration.Instance.RunDataModel.PCRCycleNumber);
            Assert.IsTrue(ProgramWindow.WaitFor(() => CoreIntergration.Instance.ProtocolHandler.IsRunning == RunningState.Running, 20), "the run did not start");
            return ProgramWindow.Page("MainPanel");
        }

        [TestInitialize]
        public void Setup()
        {
            ProgramWindow.StartInstrument("RunSetupWizardUnitTest");
        }

        [TestCleanup]
        public void Cleanup()
        {
            EndRun();
            ProgramWindow.StopInstrument();
        }

        /// <summary>
        /// Lets the run page's own end of the run (chiller off, door unlocked, protocol handler
        /// released) finish, a run still going aborted first: it still uses the instrument, which
        /// a test stops after this.
        /// </summary>
        public static void EndRun()
        {
            SmoothListbox page = ProgramWindow.Page("MainPanel");
            RunPage run = page == null ? null : page.PluginClass as RunPage;
            ProtocolHandler handler = run == null ? null : run.ProtocolHandler;
            if (handler != null && handler.IsRunning != RunningState.Idle)
            {
                handler.AbortProtocol(string.Empty, true);
            }
            ProgramWindow.WaitFor(() => run == null || run.ProtocolHandler == null, 20);
        }

        /// <summary>
        /// The wizard leads to a started run of the chosen protocol; the run is then stopped by the
        /// user on the run page.
        /// </summary>
        [TestMethod]
        public void TestWizardChecksAndConfirm()
        {
            SmoothListbox run = SetUpRun();
            Assert.AreEqual("Basic Incubation", CoreIntergration.Instance.RunDataModel.ProtocolName);

            List<string> messages = new List<string>();
            ProgramWindow.Answer("Yes", messages);
            ProgramWindow.Click(run, "StopButton");
            Assert.IsTrue(ProgramWindow.WaitFor(() => CoreIntergration.Instance.ProtocolHandler.IsRunning == RunningState.Idle, 20), "the run did not stop");
            CollectionAssert.AreEqual(new string[] { "Are you sure you want to abort the protocol run?" }, messages);
        }

        /// <summary>
        /// The labware error list loaded again while it is shown lists each failed labware once:
        /// its name and, below it, its error.
        /// </summary>
        [TestMethod]
        public void LabwareErrorListLoadedAgainListsEachErrorOnceTest()
        {
            CoreIntergration.Instance.CreateNewRunDataModel();
            CoreIntergration.Instance.RunDataModel.LabwareInfos = new List<LabwareInfo> { new LabwareInfo { Name = "Reagent Plate", Error = "Expired", IsPassed = false } };
            StaticControl.Instance.LoadRunSetupForm(RunSetupStep.ViewLabwareErrorList);
            StaticControl.Instance.LoadRunSetupForm(RunSetupStep.ViewLabwareErrorList);
            SmoothListbox page = ProgramWindow.Page("MainPanel");
            Assert.AreEqual("ViewLabwareErrorList", page.FormName);
            UIScrollTable table = (UIScrollTable)page.CurrentLoadedControls["ErrorListTable"];
            Assert.AreEqual("Reagent Plate;Expired", string.Join(";", table.Items.ConvertAll(row => row[0])));
        }
    }
}
