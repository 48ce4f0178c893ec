using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.IO;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The run page's record of a run (the protocol run itself is ProtocolRunUnitTest's). When a run
    /// ends the run page saves the run data model; the run data viewer (Run Data Explorer) lists the
    /// files under the user's folder and opens the one chosen in its run data pages. The instrument
    /// is started as Main starts it (the shipped settings copied to a fresh device under a temporary
    /// storage root, then CoreIntergration's Initialize, which reads the control settings a new
    /// model takes its run mode from) against the device stand-in.
    /// </summary>
    [TestClass]
    public class RunPageUnitTest
    {
        [TestInitialize]
        public void Setup()
        {
            ProgramWindow.StartInstrument("RunPageUnitTest");
        }

        [TestCleanup]
        public void Cleanup()
        {
            ProgramWindow.StopInstrument();
        }

        /// <summary>
        /// A run record saved as the run page saves it lands at
        /// &lt;root&gt;/RunData/&lt;user&gt;/&lt;yyyy&gt;/&lt;M&gt;/&lt;Experiment&gt;.xml; in the explorer the month
        /// folder opened and the record chosen, Open shows it in the run data pages: the protocol
        /// on Run Setup, the run's status, user and instrument on Run Info.
        /// </summary>
        [TestMethod]
        public void RunRecordWrittenAndReadBackTest()
        {
            RunDataModel model = new RunDataModel();
            model.ExperimentName = "Run_1";
            model.User = "Admin";
            model.ProtocolName = "Basic Incubation";
            model.ProtocolVersion = "1.0";
            model.StartRunTime = "14 Dec 2026 07:00:00";
            model.ElapsedTime = "00:42:00";
            model.PCRCycleNumber = 12;
            model.Samples.Add("S1");
            model.RunStatus = "Completed";
            model.WriteLogToAuditTrail("Run is complete!");
            DateTime today = DateTime.Now;
            model.SavePostRunInfo();
            string record = Path.Combine(PathCollection.RunDataFullPath, "Admin", today.ToString("yyyy"), today.Month.ToString(), "Run_1.xml");
            Assert.IsTrue(File.Exists(record), "no run record at " + record);

            List<string> messages = new List<string>();
            SmoothListbox explorer = ProgramWindow.Show("MainPanel", "RunDataExplorer");
            UIFileExplorer files = (UIFileExplorer)explorer.CurrentLoadedControls["RunDataFileExplorer"];
            files.SelectedIndex = 1;
            files.SelectedIndex = files.CurrentDirectoryContent.FindIndex(entry => entry.Name == "Run_1.xml");
            Assert.IsTrue(explorer.CurrentLoadedControls["OpenButton"].UIEnabled, "Open is off with " + record + " chosen");
            ProgramWindow.Answer("OK", messages);
            ProgramWindow.Click(explorer, "OpenButton");
            SmoothListbox runSetup = ProgramWindow.Page("MainPanel");
            Assert.AreEqual("RunDataRunSetup", runSetup.FormName, string.Join(" ", messages));
            Assert.AreEqual("Basic Incubation,", runSetup.CurrentLoadedControls["ProtocolInfo"].MainText);

            ProgramWindow.Click(ProgramWindow.Page("RunDataCategoriesPanel"), "RunInfo");
            SmoothListbox runInfo = ProgramWindow.Page("MainPanel");
            Assert.AreEqual("RunDataRunInfo", runInfo.FormName);
            Assert.AreEqual("Completed", runInfo.CurrentLoadedControls["RunStatusInfo"].MainText);
            Assert.AreEqual("Admin", runInfo.CurrentLoadedControls["UserInfo"].MainText);
            Assert.AreEqual("Instrument", runInfo.CurrentLoadedControls["InstrumentNameInfo"].MainText);
        }

        /// <summary>
        /// The Run Setup page given another run's model while it is shown lists that run's samples
        /// only: its eight rows, the first naming the new run's sample.
        /// </summary>
        [TestMethod]
        public void RunSetupPageShownAgainListsOnlyNewSamplesTest()
        {
            RunDataModel first = new RunDataModel();
            first.ProtocolName = "Basic Incubation";
            first.SampleSize = 1;
            first.Samples.Add("S1");
            RunDataModel second = new RunDataModel();
            second.ProtocolName = "Basic Incubation";
            second.SampleSize = 1;
            second.Samples.Add("S2");
            ProgramWindow.Show("MainPanel", "RunDataRunSetup", first);
            SmoothListbox runSetup = ProgramWindow.Show("MainPanel", "RunDataRunSetup", second);
            UIScrollListBox samples = (UIScrollListBox)runSetup.CurrentLoadedControls["SamplesScrollListBox"];
            Assert.AreEqual(8, samples.ItemCount);
            Assert.AreEqual("S2", samples.Items[0].MainText);
        }
    }
}
