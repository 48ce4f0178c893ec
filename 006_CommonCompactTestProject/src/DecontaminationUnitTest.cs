using System.IO;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using InstrumentStatus = Agilent.Instrumentation.Framework.Bluejay.Bar.InstrumentStatus;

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
        private static readonly FieldInfo s_controlSettings = typeof(CoreIntergration).GetField("m_controlSettings", BindingFlags.NonPublic | BindingFlags.Instance);
        private static string s_previousRoot;
        private static object s_previousSettings;
        private static InstrumentStatus s_previousStatus;

        /// <summary>
        /// The instrument as Main's start leaves it, with the Admin logged in, on a storage root of
        /// its own whose ControlSettings.xml (the shipped one, as the start copies it) has the
        /// given "Element=value" settings; a test ends it with Stop.
        /// </summary>
        private static void Start(string root, params string[] settings)
        {
            ProgramWindow.Open();
            s_previousRoot = AppSetting.AppRootFolder;
            AppSetting.AppRootFolder = Path.Combine(Path.GetTempPath(), root);
            if (Directory.Exists(AppSetting.AppRootFolder))
            {
                Directory.Delete(AppSetting.AppRootFolder, true);
            }
            object main = System.Activator.CreateInstance(typeof(CoreIntergration).Assembly.GetType("Agilent.Instrumentation.Framework.Bluejay.Main"), true);
            Assert.IsTrue((bool)main.GetType().GetMethod("VerifySettingsFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, null));
            foreach (string setting in settings)
            {
                string[] pair = setting.Split('=');
                string xml = File.ReadAllText(PathCollection.ControlSettingsFileFullPath);
                xml = System.Text.RegularExpressions.Regex.Replace(xml, "<" + pair[0] + ">[^<]*<", "<" + pair[0] + ">" + pair[1] + "<");
                File.WriteAllText(PathCollection.ControlSettingsFileFullPath, xml);
            }
            s_previousSettings = s_controlSettings.GetValue(CoreIntergration.Instance);
            // The program loads its CAN connection before CoreIntergration is built; an earlier
            // test may have built it first.
            DeviceUnitTest.OpenCANBus();
            CoreIntergration.Instance.m_conn = Agilent.Instrumentation.Framework.Comm.Connection.ConnectionLoader.Connection["CANBus"];
            Assert.IsTrue(CoreIntergration.Instance.InitErrorLibrary());
            string message;
            Assert.IsTrue(CoreIntergration.Instance.Initialize(out message), message);
            s_previousStatus = StaticControl.Instance.InstrumentStatus;
            StaticControl.Instance.InstrumentStatus = InstrumentStatus.Ready;
            UserManagement.Instance.Initialize();
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("Admin", "admin"));
        }

        /// <summary>
        /// Drops the run and the instrument's threads and puts back what Start changed.
        /// </summary>
        private static void Stop()
        {
            StaticControl.Instance.ResetRun();
            UserManagement.Instance.Logout();
            UserManagement.Instance.Initialize();
            CoreIntergration.Instance.UnSubscribeExceptionRaisedEvent();
            CoreIntergration.Instance.CleanUp();
            // Initialize set up the module controller for this instrument: later tests get a new one.
            CoreIntergration.Instance.CleanModulesController();
            CoreIntergration.Instance.OnUserChanged = delegate { };
            s_controlSettings.SetValue(CoreIntergration.Instance, s_previousSettings);
            StaticControl.Instance.InstrumentStatus = s_previousStatus;
            AppSetting.AppRootFolder = s_previousRoot;
            ProgramWindow.Close();
        }

        [TestInitialize]
        public void Setup()
        {
            Start("DecontaminationUnitTest", "DecontaminationQuickCycle=3");
        }

        [TestCleanup]
        public void Cleanup()
        {
            Stop();
        }

        /// <summary>
        /// The UV lamp's seconds the power board has counted.
        /// </summary>
        private static uint UVSeconds()
        {
            return System.BitConverter.ToUInt32(CoreIntergration.Instance.ModuleController.PowerMiscModule.ReadTuning(8, 242), 0);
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
    }
}
