using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;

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
                IntPtr handle = ((Control)colControls["UsernameTextBox"]).Handle;
                colControls["UsernameTextBox"].MainText = "admin";
                colControls["PasswordTextBox"].MainText = "admin";

                Click((Control)colControls["LoginButton"]);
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

            Click((Control)colControls["btnOption1"]);

            Assert.IsFalse(UserManagement.Instance.IsLogin);
            Assert.IsNull(UserManagement.Instance.CurrentUser);
            Assert.IsFalse(UserManagement.Instance.GetPermission(UserPermission.ViewUserList));
            Assert.AreEqual(string.Empty, CoreIntergration.Instance.User);
        }
    }
}
