using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UIMainLayer;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using Agilent.Instrumentation.Framework.UI.UIButton;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The shell's log in and log out, through the login panel and the user pop-up bar built from
    /// their shipped dialog files.
    /// </summary>
    [TestClass]
    public class ShellUnitTest
    {
        private static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// The bars a test loaded; their screen classes answer the bars' clicks until detached.
        /// </summary>
        private static SmoothListbox[] m_bars = null;
        private static string s_savedRoot;
        private static AppBase m_savedForm = null;
        private static UIButton m_savedHomeButton = null;

        /// <summary>
        /// The tests load the shipped settings (new SettingLoader), which set the device root:
        /// the root the class found is given back at its end.
        /// </summary>
        [ClassInitialize]
        public static void SaveRoot(TestContext context)
        {
            s_savedRoot = AppSetting.AppRootFolder;
        }

        [ClassCleanup]
        public static void RestoreRoot()
        {
            AppSetting.AppRootFolder = s_savedRoot;
        }

        /// <summary>
        /// Detaches the bars a test loaded and gives StaticControl back the form and Home button it
        /// had: it shows messages on that form and hands bar work to the thread of that button.
        /// </summary>
        [TestCleanup]
        public void DetachBars()
        {
            if (m_bars != null)
            {
                foreach (SmoothListbox bar in m_bars)
                {
                    bar.Detach();
                }
                StaticControl.Instance.mForm = m_savedForm;
                StaticControl.Instance.mHomeButton = m_savedHomeButton;
            }
            m_bars = null;
        }

        /// <summary>
        /// Pumps the window messages for the given time, so work handed to this thread runs.
        /// </summary>
        private static void Pump(double seconds)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; )
            {
                Application.DoEvents();
            }
        }

        /// <summary>
        /// The status bar and the user pop-up bar built from their dialog files and loaded as
        /// CoreForm loads them at start (OnLoad, then OnDataFromPreviousForm for the status bar);
        /// the status bar's controls are returned.
        /// </summary>
        private static LoadedCollection LoadBars()
        {
            SmoothListbox popUpBar = StartUnitTest.LoadPage("PopUpBar");
            ((AppBase)popUpBar.PluginClass).OnLoad();
            SmoothListbox statusBar = StartUnitTest.LoadPage("StatusBar");
            m_bars = new SmoothListbox[] { popUpBar, statusBar };
            m_savedForm = StaticControl.Instance.mForm;
            m_savedHomeButton = StaticControl.Instance.mHomeButton;
            statusBar.CreateControl();
            ((AppBase)statusBar.PluginClass).OnLoad();
            ((AppBase)statusBar.PluginClass).OnDataFromPreviousForm(null);
            // Its clock would keep ticking through later tests.
            ((System.Windows.Forms.Timer)statusBar.PluginClass.GetType().GetField("tmrSystemTime", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(statusBar.PluginClass)).Enabled = false;
            return statusBar.CurrentLoadedControls;
        }

        /// <summary>
        /// Switch User: the login page stands in the main panel, LoadForm("Main") puts it on the
        /// history stack and Main clears the history, which disposes it, while the login check's
        /// worker is still running. The worker then closes its progress dialog and ends; it does
        /// not end the program (on the page's disposed text box).
        /// </summary>
        [TestMethod]
        public void TestSwitchUserSurvivesLoginPageDisposedByHistoryClear()
        {
            new SettingLoader();
            string savedInfoPath = InstrumentSettingsHelper.SystemInfoTextPath;
            string savedLoadingDialog = CoreSetting.loadingDialog.name;
            bool savedByPassHardware = AppSetting.IsByPassHardware;
            InstrumentSettingsHelper.SystemInfoTextPath = Path.GetTempFileName();
            // The program ends on an exception its worker leaves; the test host only reports it.
            Exception unhandled = null;
            UnhandledExceptionEventHandler onUnhandled = delegate (object sender, UnhandledExceptionEventArgs e) { unhandled = (Exception)e.ExceptionObject; };
            AppDomain.CurrentDomain.UnhandledException += onUnhandled;
            try
            {
                CoreSetting.loadingDialog.name = string.Empty;
                // Main, loaded after the login, starts no hardware (door lock, homing, health
                // check) that would outlast the test.
                AppSetting.IsByPassHardware = true;
                UserManagement.Instance.Initialize();
                CoreIntergration.Instance.OnUserChanged = delegate { };
                Assert.AreEqual(string.Empty, UserManagement.Instance.Login("Admin", "admin"));
                SmoothListbox page = StartUnitTest.LoadPage("Login");
                page.Name = "Login";
                ((AppBase)page.PluginClass).OnLoad();
                LoadedCollection colControls = page.CurrentLoadedControls;
                IntPtr handle = colControls["UsernameTextBox"].Handle;
                // The page on the history stack, as CoreForm.LoadForm leaves it; the user change
                // is where Main's arrival clears the history in the program.
                object history = typeof(CoreForm).GetField("m_HistoryStack", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                history.GetType().GetMethod("Push").Invoke(history, new object[] { page });
                CoreIntergration.Instance.OnUserChanged = delegate { CoreForm.ClearHistoryStack(); };
                colControls["UsernameTextBox"].MainText = "Service";
                colControls["PasswordTextBox"].MainText = "service";

                Click(colControls["LoginButton"]);
                DateTime end = DateTime.Now.AddSeconds(10);
                while (!page.IsDisposed && DateTime.Now < end)
                {
                    Application.DoEvents();
                }
                Pump(2);

                Assert.IsTrue(page.IsDisposed);
                Assert.AreEqual("Service", UserManagement.Instance.CurrentUser.Username);
                Assert.IsNull(unhandled, Convert.ToString(unhandled));
            }
            finally
            {
                AppDomain.CurrentDomain.UnhandledException -= onUnhandled;
                AppSetting.IsByPassHardware = savedByPassHardware;
                CoreIntergration.Instance.OnUserChanged = delegate { };
                UserManagement.Instance.Logout();
                File.Delete(InstrumentSettingsHelper.SystemInfoTextPath);
                InstrumentSettingsHelper.SystemInfoTextPath = savedInfoPath;
                CoreSetting.loadingDialog.name = savedLoadingDialog;
            }
        }

        /// <summary>
        /// With nobody logged in the login panel keeps the pages and the status bar out of reach:
        /// its page covers the whole page area (the home page behind it included), and the status
        /// bar loads with Home and Back disabled.
        /// </summary>
        [TestMethod]
        public void TestLoginPanelGuardsPagesAndStatusBar()
        {
            new SettingLoader();
            CoreIntergration.Instance.OnUserChanged = delegate { };
            UserManagement.Instance.Initialize();
            UserManagement.Instance.Logout();
            UIMainLayer login = (UIMainLayer)StartUnitTest.LoadPage("Login").Controls[0].Controls[0];
            UIMainLayer home = (UIMainLayer)StartUnitTest.LoadPage("Main").Controls[0].Controls[0];

            LoadedCollection statusBar = LoadBars();

            Assert.IsTrue(new Rectangle(login.Location, login.Size).Contains(new Rectangle(home.Location, home.Size)));
            Assert.IsFalse(statusBar["btnHome"].UIEnabled);
            Assert.IsFalse(statusBar["btnBack"].UIEnabled);
        }

        /// <summary>
        /// Back greys when it empties the history (at home); opening a page over the home page puts
        /// it on the history again (CoreForm calls its OnSavePage), and Back is offered again.
        /// </summary>
        [TestMethod]
        public void TestBackOfferedAgainWhenHomeIsPutOnHistory()
        {
            new SettingLoader();
            CoreIntergration.Instance.OnUserChanged = delegate { };
            UserManagement.Instance.Initialize();
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("Admin", "admin"));
            try
            {
                LoadedCollection statusBar = LoadBars();
                StaticControl.Instance.EnableStatusBar();
                CoreForm.ClearHistoryStack();
                AppBase home = (AppBase)StartUnitTest.LoadPage("Main").PluginClass;

                Click(statusBar["btnBack"]);
                Assert.IsFalse(statusBar["btnBack"].UIEnabled);
                home.OnSavePage();

                Assert.IsTrue(statusBar["btnBack"].UIEnabled);
            }
            finally
            {
                UserManagement.Instance.Logout();
            }
        }

        /// <summary>
        /// The status bar's job for a logged-in user: the login enables Home and Back, and a tap
        /// on the user name opens the user pop-up for that user with Log Out and Switch User.
        /// </summary>
        [TestMethod]
        public void TestStatusBarUserNameOpensUserPopup()
        {
            new SettingLoader();
            CoreIntergration.Instance.OnUserChanged = delegate { };
            UserManagement.Instance.Initialize();
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("Service", "service"));
            try
            {
                LoadedCollection statusBar = LoadBars();
                StaticControl.Instance.popupType = PopupType.None;
                StaticControl.Instance.popupTypeHide = PopupType.None;

                StaticControl.Instance.EnableStatusBar();
                Click(statusBar["CurrentUser"]);
                Pump(0.5);

                Assert.IsTrue(statusBar["btnHome"].UIEnabled);
                Assert.IsTrue(statusBar["btnBack"].UIEnabled);
                Assert.AreEqual(PopupType.UserSetting, StaticControl.Instance.popupType);
                Assert.AreEqual("Service", StaticControl.Instance.mTitle.MainText);
                Assert.AreEqual("Log Out", StaticControl.Instance.mOption1.MainText);
                Assert.AreEqual("Switch User", StaticControl.Instance.mOption2.MainText);
            }
            finally
            {
                StaticControl.Instance.popupType = PopupType.None;
                CoreForm.LockBaseComponent = false;
                UserManagement.Instance.Logout();
            }
        }

        /// <summary>
        /// A right log in on the login panel records the user as the last login user in
        /// System_Info.txt, which the panel offers again after a restart.
        /// </summary>
        [TestMethod]
        public void TestLoginWritesLastLoginUser()
        {
            new SettingLoader();
            string savedInfoPath = InstrumentSettingsHelper.SystemInfoTextPath;
            string savedLoadingDialog = CoreSetting.loadingDialog.name;
            InstrumentSettingsHelper.SystemInfoTextPath = Path.GetTempFileName();
            try
            {
                // No loading dialog container exists outside the program's window.
                CoreSetting.loadingDialog.name = string.Empty;
                File.WriteAllLines(InstrumentSettingsHelper.SystemInfoTextPath, new string[] { "DeviceVersion=RUO", "LastLoginUser=Service" });
                CoreIntergration.Instance.OnUserChanged = delegate { };
                UserManagement.Instance.Initialize();
                UserManagement.Instance.Logout();
                SmoothListbox page = StartUnitTest.LoadPage("Login");
                ((AppBase)page.PluginClass).OnLoad();
                LoadedCollection colControls = page.CurrentLoadedControls;
                // The check runs on a worker thread that hands its result to the panel's window.
                IntPtr handle = colControls["UsernameTextBox"].Handle;
                colControls["UsernameTextBox"].MainText = "admin";
                colControls["PasswordTextBox"].MainText = "admin";

                Click(colControls["LoginButton"]);
                DateTime end = DateTime.Now.AddSeconds(10);
                while (InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.LastLoginUser) != "Admin" && DateTime.Now < end)
                    Application.DoEvents();
                // The worker then hands the closing of the progress dialog to this thread too.
                for (end = DateTime.Now.AddSeconds(2); DateTime.Now < end; )
                    Application.DoEvents();

                Assert.IsTrue(UserManagement.Instance.IsLogin);
                Assert.AreEqual("Admin", InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.LastLoginUser));
                Assert.AreEqual("Admin", UserManagement.Instance.LastLoginUsername);
            }
            finally
            {
                UserManagement.Instance.Logout();
                File.Delete(InstrumentSettingsHelper.SystemInfoTextPath);
                InstrumentSettingsHelper.SystemInfoTextPath = savedInfoPath;
                CoreSetting.loadingDialog.name = savedLoadingDialog;
            }
        }

        /// <summary>
        /// Log Out on the user pop-up ends the session: no current user, no permissions, and the
        /// core's user name is cleared.
        /// </summary>
        [TestMethod]
        public void TestLogoutFromUserPopup()
        {
            new SettingLoader();
            CoreIntergration.Instance.OnUserChanged = delegate { };
            UserManagement.Instance.Initialize();
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("Admin", "admin"));
            SmoothListbox page = StartUnitTest.LoadPage("PopUpBar");
            ((AppBase)page.PluginClass).OnLoad();
            LoadedCollection colControls = page.CurrentLoadedControls;
            StaticControl.Instance.popupType = PopupType.UserSetting;
            StaticControl.Instance.UserArrow = StaticControl.Instance.mTitle;

            Click(colControls["btnOption1"]);

            Assert.IsFalse(UserManagement.Instance.IsLogin);
            Assert.IsNull(UserManagement.Instance.CurrentUser);
            Assert.IsFalse(UserManagement.Instance.GetPermission(UserPermission.ViewUserList));
            Assert.AreEqual(string.Empty, CoreIntergration.Instance.User);
        }
    }
}
