using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Common.Compact.IO;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The service CAN Test pages: the CAN stress test screen built from its shipped dialog file,
    /// run through its own buttons against the device stand-in behind the CAN bus.
    /// </summary>
    [TestClass]
    public class CanTestUnitTest
    {
        private static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// From the CAN Test page to the stress test: All checks every module and Start locks the
        /// door, initialises the hardware and runs every module's loop on the bus; after a few
        /// seconds Stop (confirmed) ends the run, which reports the user's stop and no module
        /// failure, then the screen takes input again and the door answers unlocked.
        /// </summary>
        [TestMethod]
        public void StressTestRunsUntilStoppedAndReports()
        {
            ProgramWindow.StartInstrument("CanTestUnitTest");
            BlueJayModulesController controller = CoreIntergration.Instance.ModuleController;
            List<string> messages = new List<string>();
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer() { Interval = 100 };
            answer.Tick += delegate
            {
                // A message box waits in its container until it is answered: Yes to the stop
                // question, OK to the report.
                if (!CoreForm.MsgBoxShowed)
                    return;
                string text = ProgramWindow.Page(CoreForm.DEFAULT_MSGBOX_CONTAINER).CurrentLoadedControls["Text"].MainText;
                messages.Add(text);
                CoreForm.CloseDialog(text.StartsWith("Are you sure") ? DialogResult.Yes : DialogResult.OK);
            };
            try
            {
                ProgramWindow.Click(ProgramWindow.Show("MainPanel", "CanTest"), "btnCanStressTest");
                SmoothListbox page = ProgramWindow.Page("MainPanel");
                Assert.AreEqual("CanStressTest", page.Name);
                LoadedCollection colControls = page.CurrentLoadedControls;
                answer.Start();

                Click(colControls["btnAll"]);
                colControls["txtBoxHour"].MainText = "0";
                colControls["txtBoxMinute"].MainText = "1";
                Click(colControls["btnStart"]);
                // The module loops start once the door is locked and the hardware initialised.
                FieldInfo running = page.PluginClass.GetType().GetField("m_isRunning", BindingFlags.Instance | BindingFlags.NonPublic);
                DateTime end = DateTime.Now.AddSeconds(30);
                while (!(bool)running.GetValue(page.PluginClass) && DateTime.Now < end)
                    Application.DoEvents();
                Assert.AreEqual(InstrumentDoorStatus.Locked, StaticControl.Instance.InstrumentDoorStatus);
                int replies = 0;
                EventHandler<CANDataReceivedEventArgs> count = (sender, e) => Interlocked.Increment(ref replies);
                controller.CANCommunication.CANResponseReceived += count;
                for (end = DateTime.Now.AddSeconds(3); DateTime.Now < end; )
                    Application.DoEvents();
                controller.CANCommunication.CANResponseReceived -= count;
                Click(colControls["btnStop"]);
                for (end = DateTime.Now.AddSeconds(30); StaticControl.Instance.InstrumentDoorStatus != InstrumentDoorStatus.Unlocked && DateTime.Now < end; )
                    Application.DoEvents();

                Assert.IsTrue(replies > 100, replies + " replies");
                CollectionAssert.AreEqual(new string[] { "Are you sure you want to stop the test?", "Test is stopped by user." }, messages);
                Assert.IsTrue(colControls["btnStart"].Enabled);
                Assert.AreEqual(InstrumentDoorStatus.Unlocked, StaticControl.Instance.InstrumentDoorStatus);
            }
            finally
            {
                answer.Dispose();
                ProgramWindow.StopInstrument();
            }
        }
    }
}
