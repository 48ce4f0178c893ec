using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.Menu;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UITextBox;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The program's start as shipped, to its home screen with the login panel; a shipped screen
    /// then works on the controls its dialog file gives it.
    /// </summary>
    [TestClass]
    public class StartUnitTest
    {
        /// <summary>
        /// The program started by its start command (start.sh) on this display: its window comes up
        /// with the home screen (Main, which shows the login panel when it loads) covered by the
        /// login panel (grey over the page area, the Log In title bar over the white box in the
        /// middle), as the screen shows them.
        /// </summary>
        [TestMethod]
        [Timeout(120000)]
        public void TestProgramStartsToMainWithLoginPanel()
        {
            string repository = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(StartUnitTest).Assembly.Location), "../.."));
            string display = Environment.GetEnvironmentVariable("DISPLAY");
            // A start killed mid-operation leaves this file, and the next start reports it first.
            File.Delete(Path.Combine(repository, "build/bin/device/Hard Disk/UnplannedReboot.txt"));
            ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + Path.Combine(repository, "start.sh") + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["KEEP_X"] = "1";
            start.EnvironmentVariables["DISPLAY_NUM"] = display.Substring(display.IndexOf(':') + 1).Split('.')[0];
            Process program = Process.Start(start);
            bool shown = false;
            try
            {
                using (Bitmap screen = new Bitmap(1024, 600))
                using (Graphics graphics = Graphics.FromImage(screen))
                {
                    for (DateTime end = DateTime.Now.AddSeconds(90); !shown && DateTime.Now < end && !program.HasExited; Thread.Sleep(500))
                    {
                        graphics.CopyFromScreen(0, 0, 0, 0, screen.Size);
                        Color cover = screen.GetPixel(150, 200), title = screen.GetPixel(512, 156), panel = screen.GetPixel(512, 300);
                        shown = cover.R > 200 && cover.R < 240 && cover.B == cover.R && title.B > title.R + 40 && title.G < 100
                            && panel.R > 240 && panel.G > 240 && panel.B > 240;
                    }
                }
            }
            finally
            {
                // start.sh waits for the program it started: end that child, then the script.
                if (!program.HasExited)
                {
                    Process.Start("pkill", "-P " + program.Id).WaitForExit();
                    program.WaitForExit(10000);
                }
            }
            Assert.IsTrue(shown, "no home screen with the login panel on " + display);
        }

        /// <summary>
        /// The add-user screen built from its shipped dialog file, with its screen class joined the
        /// way CoreForm joins it: a confirmation that differs from the password is refused with a
        /// message, and no user is added.
        /// </summary>
        [TestMethod]
        public void TestAddUserWithMismatchedPasswordRefused()
        {
            string root = AppSetting.AppRootFolder;
            new SettingLoader();
            AppSetting.AppRootFolder = root;
            UserManagement.Instance.Initialize();
            LoadedCollection colControls = LoadPage("AddEditUser").CurrentLoadedControls;

            colControls["txtUserName"].MainText = "operator1";
            colControls["txtPassword"].MainText = "abc123";
            colControls["txtConfirmPassword"].MainText = "abc124";
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(colControls["btnOKAddEditUser"], new object[] { EventArgs.Empty });

            StringAssert.StartsWith(colControls["lblErrorMessage"].MainText, "Passwords do not match");
            Assert.IsFalse(UserManagement.Instance.UserList.Exists(u => u.Username == "operator1"));
        }

        /// <summary>
        /// A screen built from its shipped dialog file (the 1024x600 folder the tests' screen is
        /// made for), with its screen class joined the way CoreForm joins it.
        /// </summary>
        internal static SmoothListbox LoadPage(string formName)
        {
            string folder = Path.GetDirectoryName(typeof(SettingLoader).Assembly.Location) + "/UI/1024x600/";
            Type appLoader = typeof(Loader).Assembly.GetType("Agilent.Instrumentation.Framework.Core.App.AppLoader");
            appLoader.GetMethod("CreateApp").Invoke(null, new object[] { formName });
            Loader.Instance.LoadUIProperties(folder + "1024x600_" + formName + ".dlg.xml");
            object apps = appLoader.GetProperty("Apps").GetValue(null, null);
            object form = apps.GetType().GetProperty("Item", new Type[] { typeof(string) }).GetValue(apps, new object[] { formName });
            object controls = form.GetType().GetProperty("Controls").GetValue(form, null);
            SmoothListbox page = (SmoothListbox)controls.GetType().GetMethod("LoadBegin", Type.EmptyTypes).Invoke(controls, null);
            page.CreatePluginClass(formName);
            return page;
        }
    }
}
