using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Menu;
using Agilent.Instrumentation.Framework.Core.Remote;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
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
        /// <summary>
        /// The screen shown in a container of the program's window (the main panel by default).
        /// </summary>
        private static SmoothListbox Page(string container = "MainPanel")
        {
            return (SmoothListbox)((frmMain)CoreForm.getMainApp()).GetContainer(container).Controls[0];
        }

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
            SettingLoader settings = new SettingLoader();
            string savedLoadingDialog = CoreSetting.loadingDialog.name;
            Logger.Instance.LogData = data => { };
            BlueJayModulesController controller = CoreIntergration.Instance.ModuleController;
            controller.CANCommunication = DeviceUnitTest.OpenCANBus();
            // The door and the hardware initialisation need the instrument's calibration, as the
            // application loads it.
            Calibration calibration = controller.Calibration;
            Configuration configuration = controller.Configuration;
            controller.Calibration = ProtocolConfigurationUtility.LoadCalibration(PathCollection.DefaultCalibrationFileFullPath);
            controller.Calibration.TravelPath = new TravelPath();
            controller.Configuration = ProtocolConfigurationUtility.LoadConfiguration(PathCollection.CanConfigurationFileFullPath);
            List<string> messages = new List<string>();
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer() { Interval = 100 };
            answer.Tick += delegate
            {
                // A message box waits in its container until it is answered: Yes to the stop
                // question, OK to the report.
                if (!CoreForm.MsgBoxShowed)
                    return;
                string text = Page(CoreForm.DEFAULT_MSGBOX_CONTAINER).CurrentLoadedControls["Text"].MainText;
                messages.Add(text);
                CoreForm.CloseDialog(text.StartsWith("Are you sure") ? DialogResult.Yes : DialogResult.OK);
            };
            try
            {
                // The program's window as Main builds it: screens, message box, remote interface.
                string exeFolder = System.IO.Path.GetDirectoryName(typeof(SettingLoader).Assembly.Location);
                if (ContainerLoader.Container["MainPanel"] == null)
                {
                    using (frmSplash splash = new frmSplash(settings.StartupInit.SplashScreen))
                    {
                        Loader.Instance.LoadUI(exeFolder + AppSetting.AppFolder, splash);
                    }
                }
                Loader.Instance.LoadMessageBox(exeFolder + CoreSetting.MessageBox.MessageBoxFolder);
                if (RemoteAccessLoader.remote == null)
                    RemoteAccessLoader.getInstance().CreateRemoteAccessClass();
                CoreSetting.loadingDialog.name = string.Empty;
                IntPtr main = CoreForm.getMainApp().Handle;
                CoreForm.LoadForm("MainPanel", "CanTest", false);
                Click((Control)Page().CurrentLoadedControls["btnCanStressTest"]);
                Assert.AreEqual("CanStressTest", Page().Name);
                LoadedCollection colControls = Page().CurrentLoadedControls;
                answer.Start();

                Click((Control)colControls["btnAll"]);
                colControls["txtBoxHour"].MainText = "0";
                colControls["txtBoxMinute"].MainText = "1";
                Click((Control)colControls["btnStart"]);
                // The module loops start once the door is locked and the hardware initialised.
                FieldInfo running = Page().PluginClass.GetType().GetField("m_isRunning", BindingFlags.Instance | BindingFlags.NonPublic);
                DateTime end = DateTime.Now.AddSeconds(30);
                while (!(bool)running.GetValue(Page().PluginClass) && DateTime.Now < end)
                    Application.DoEvents();
                Assert.AreEqual(InstrumentDoorStatus.Locked, StaticControl.Instance.InstrumentDoorStatus);
                int replies = 0;
                EventHandler<CANDataReceivedEventArgs> count = (sender, e) => Interlocked.Increment(ref replies);
                controller.CANCommunication.CANResponseReceived += count;
                for (end = DateTime.Now.AddSeconds(3); DateTime.Now < end; )
                    Application.DoEvents();
                controller.CANCommunication.CANResponseReceived -= count;
                Click((Control)colControls["btnStop"]);
                for (end = DateTime.Now.AddSeconds(30); StaticControl.Instance.InstrumentDoorStatus != InstrumentDoorStatus.Unlocked && DateTime.Now < end; )
                    Application.DoEvents();

                Assert.IsTrue(replies > 100, replies + " replies");
                CollectionAssert.AreEqual(new string[] { "Are you sure you want to stop the test?", "Test is stopped by user." }, messages);
                Assert.IsTrue(((Control)colControls["btnStart"]).Enabled);
                Assert.AreEqual(InstrumentDoorStatus.Unlocked, StaticControl.Instance.InstrumentDoorStatus);
            }
            finally
            {
                answer.Dispose();
                // Other tests run without the window and its message box, which would wait for an
                // answer.
                for (int i = ContainerLoader.Container.Count - 1; i >= 0; i--)
                {
                    if (ContainerLoader.Container[i].ContainerName == CoreForm.DEFAULT_MSGBOX_CONTAINER)
                        ContainerLoader.Container.RemoveAt(i);
                }
                CoreForm.getMainApp().Dispose();
                typeof(CoreForm).GetField("_frmMain", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                CoreForm.CurrentActiveContainer = string.Empty;
                CoreSetting.loadingDialog.name = savedLoadingDialog;
                controller.Calibration = calibration;
                controller.Configuration = configuration;
                controller.CANCommunication = null;
            }
        }
    }
}
