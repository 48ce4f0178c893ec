using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core.Menu;
using Agilent.Instrumentation.Framework.Core.PersistentBuffer;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Internals.CoreTimer;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The framework core's start: the settings it reads first and the core timers it starts.
    /// </summary>
    [TestClass]
    public class CoreUnitTest
    {
        /// <summary>
        /// SettingLoader reads Settings/AppSetting.xml beside the core assembly; the test puts its
        /// own copy (Data/Core/AppSetting.xml) there and restores the shipped file afterwards.
        /// </summary>
        [TestMethod]
        public void TestSettingLoaderReadsAppSetting()
        {
            string settingsFolder = Path.Combine(Path.GetDirectoryName(typeof(SettingLoader).Assembly.Location), "Settings");
            string settingsFile = Path.Combine(settingsFolder, "AppSetting.xml");
            string backup = settingsFile + ".bak";
            string root = AppSetting.AppRootFolder;
            Directory.CreateDirectory(settingsFolder);
            if (File.Exists(settingsFile))
                File.Copy(settingsFile, backup, true);
            try
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data/Core/AppSetting.xml"), settingsFile, true);

                SettingLoader loader = new SettingLoader();

                Assert.AreEqual("TestApp", AppName.Name);
                Assert.AreEqual("Test.dll", AppDll.Name);
                CollectionAssert.AreEqual(new string[] { "GenesisStartup", "Other" }, loader.StartupInit.StartupRoutine);
                Assert.AreEqual(25, loader.StartupInit.DelayStartup);
                Assert.AreEqual(new Size(320, 240), loader.StartupInit.SplashScreen.Size);
                // Only the timer carrying Interval, EventID and Enabled is read.
                Assert.AreEqual(1, loader.CoreSetting.CoreTimer.List.Count);
                Assert.AreEqual("Test.Poll", loader.CoreSetting.CoreTimer.List[0].EventID);
                Assert.AreEqual("TestMessageBox", CoreSetting.MessageBox.DefaultForm);
                // KontronBoard is disabled, so the Lobster board's folders are used.
                Assert.AreEqual("TestLobsterRoot", AppSetting.AppRootFolder);
                Assert.AreEqual("TestLobsterUSB", AppSetting.USBRootFolder);
                Assert.AreEqual("/Comm/", CommSetting.CommFolder);
                Assert.IsTrue(AppSetting.IsByPassHardware);
                Assert.AreEqual(string.Empty, LicenseKey.Key);
            }
            finally
            {
                if (File.Exists(backup))
                {
                    File.Copy(backup, settingsFile, true);
                    File.Delete(backup);
                }
                else
                    File.Delete(settingsFile);
                // The settings every other class reads, and the run's device storage, as they were.
                new SettingLoader();
                AppSetting.AppRootFolder = root;
            }
        }

        /// <summary>
        /// Each enabled core timer raises its EventID through the broker; a disabled one never does.
        /// </summary>
        [TestMethod]
        public void TestTimerLoaderRaisesOnlyEnabledTimers()
        {
            int enabledTicks = 0;
            int disabledTicks = 0;
            EventHandler onEnabled = delegate(object sender, EventArgs e) { enabledTicks++; };
            EventHandler onDisabled = delegate(object sender, EventArgs e) { disabledTicks++; };
            CEventBroker.getInstance().AddSubscription("CoreTest.Timer.Enabled", this, onEnabled, new Publisher());
            CEventBroker.getInstance().AddSubscription("CoreTest.Timer.Disabled", this, onDisabled, new Publisher());

            TimerSettingCollection timers = new TimerSettingCollection();
            timers.Add(new TimerSetting() { TimerName = "Enabled", Interval = 10, EventID = "CoreTest.Timer.Enabled", Enabled = true });
            timers.Add(new TimerSetting() { TimerName = "Disabled", Interval = 10, EventID = "CoreTest.Timer.Disabled", Enabled = false });
            TimerLoader.LoadTimers(timers);

            // The timers tick on this thread's message loop.
            DateTime end = DateTime.Now.AddMilliseconds(500);
            while (DateTime.Now < end && enabledTicks < 2)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }

            Assert.IsTrue(enabledTicks >= 2);
            Assert.AreEqual(0, disabledTicks);
        }

        /// <summary>
        /// The splash opens centred on the screen at its settings size, with the loading label
        /// along its bottom edge.
        /// </summary>
        [TestMethod]
        public void TestSplashCentredWithLoadingLabelInside()
        {
            new SettingLoader();
            SplashScreen settings = new SplashScreen();
            settings.Size = new Size(400, 240);
            settings.Image = "Splash.png";
            using (frmSplash splash = new frmSplash(settings))
            {
                splash.Show();
                Application.DoEvents();

                Assert.AreEqual(new Point((Screen.PrimaryScreen.Bounds.Width - 400) / 2, (Screen.PrimaryScreen.Bounds.Height - 240) / 2), splash.Location);
                // The loading label is the first control added.
                Assert.IsTrue(splash.ClientRectangle.Contains(splash.Controls[0].Bounds));
            }
        }

        /// <summary>
        /// A line appended straight after Recover follows the text recovered from the file.
        /// </summary>
        [TestMethod]
        public void TestPersistentStringKeepsAppendAfterRecover()
        {
            string path = Path.Combine(Path.GetTempPath(), "coreunittest.persistentstring.txt");
            File.WriteAllText(path, "first\n");
            ManualResetEvent recovered = new ManualResetEvent(false);
            PersistentString text = new PersistentString(path);
            text.OnStringRecovered += delegate(object sender, EventArgs e) { recovered.Set(); };
            try
            {
                text.Recover();
                text.AppendLine("second");

                Assert.IsTrue(recovered.WaitOne(5000), "not recovered");
                Assert.AreEqual("first\nsecond" + Environment.NewLine, text.ToString());
            }
            finally
            {
                text.Clear();
            }
        }

        /// <summary>
        /// Text appended to a persistent string reaches its file, so Recover reads it back.
        /// </summary>
        [TestMethod]
        public void TestPersistentStringAppendReachesFile()
        {
            PersistentString text = new PersistentString(Path.Combine(Path.GetTempPath(), "coreunittest.persistentappend.txt"));
            try
            {
                text.Create().Append("first");
                text.Recover();

                Assert.AreEqual("first", text.ToString());
            }
            finally
            {
                text.Clear();
            }
        }
    }
}
