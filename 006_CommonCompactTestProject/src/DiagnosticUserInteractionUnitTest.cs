using System;
using System.IO;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The user-interaction checks of Diagnostics, handed the shipped Settings/SelfTestList.xml as
    /// Run Diagnostic hands it on (IHC flag, UI flag, list, abort flag), in the program's window on
    /// an instrument started as Main starts it. The user opens and closes the doors of the device
    /// stand-in (listed in the file CE_DOORS names) and presses Check.
    /// </summary>
    [TestClass]
    public class DiagnosticUserInteractionUnitTest
    {
        /// <summary>
        /// With the instrument door open, the chiller door check asks for the chiller door opened,
        /// then closed; the chiller board's readings pass both steps, the case passes and the
        /// diagnostic goes on to its report.
        /// </summary>
        [TestMethod]
        public void ChillerDoorSensorPasses()
        {
            string doors = Path.Combine(Path.GetTempPath(), "DiagnosticUserInteractionUnitTest.doors");
            File.WriteAllText(doors, "door");
            Environment.SetEnvironmentVariable("CE_DOORS", doors);
            ProgramWindow.StartInstrument("DiagnosticUserInteractionUnitTest");
            try
            {
                SelfTestList list = new SelfTestList().Deserializer(PathCollection.CurrentAppPath + "/Settings/SelfTestList.xml");
                TestCase chiller = list.ModuleList.Find(m => m.Name == "UserInteraction").TestCaseList.Find(t => t.Name == "Chiller Door Sensor");
                chiller.IsSelected = true;
                list.Initialize(false);
                SmoothListbox page = ProgramWindow.Show("MainPanel", "DiagnosticUserInteractionTest", false, true, list, false);

                Check(page, "Open the chiller door then press \"Check\".", doors, "door chiller");
                Check(page, "Close the chiller door then press \"Check\".", doors, "door");
                Assert.IsTrue(ProgramWindow.WaitFor(() => ProgramWindow.Page("MainPanel").FormName == "DiagnosticTestReport", 60), "no report");
                Assert.AreEqual(DiagUserTestStatus.Passed.ToString(), chiller.Result);
            }
            finally
            {
                ProgramWindow.StopInstrument();
                Environment.SetEnvironmentVariable("CE_DOORS", null);
                File.Delete(doors);
            }
        }

        /// <summary>
        /// Waits for the step's prompt, opens the doors listed and presses Check.
        /// </summary>
        private static void Check(SmoothListbox page, string prompt, string doors, string open)
        {
            Assert.IsTrue(ProgramWindow.WaitFor(() => page.CurrentLoadedControls["TestCaseDescriptionText"].MainText == prompt, 30), "no prompt: " + prompt);
            File.WriteAllText(doors, open);
            ProgramWindow.Click(page, "btnCheck");
        }
    }
}
