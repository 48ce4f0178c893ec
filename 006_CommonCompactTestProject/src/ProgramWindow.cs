using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.Menu;
using Agilent.Instrumentation.Framework.Core.Remote;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using CoreForms = Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm;
using InstrumentStatus = Agilent.Instrumentation.Framework.Bluejay.Bar.InstrumentStatus;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The program's window built as Main builds it (shipped settings, the dialog folder of this
    /// screen size, the soft keyboard and message boxes, the main form and its containers), so screens
    /// load in their containers, open message boxes and hand on to each other as in the program. Its
    /// start screen (Main, which starts the instrument) is not loaded: a test loads the screen it
    /// tests. Tests run on the 1024x600 screen the dialogs are made for.
    /// </summary>
    internal static class ProgramWindow
    {
        private static Timer m_answer;
        private static int m_containersBefore;
        private static System.Collections.Generic.Dictionary<ContainerBase, bool> m_startUpLoad = new System.Collections.Generic.Dictionary<ContainerBase, bool>();
        private static string m_previousRoot;
        private static string m_previousInfoPath;
        private static InstrumentStatus m_previousStatus;

        /// <summary>
        /// Builds and shows the window; a test closes it again with Close.
        /// </summary>
        internal static void Open()
        {
            SettingLoader settings = new SettingLoader();
            string exeFolder = Path.GetDirectoryName(typeof(SettingLoader).Assembly.Location);
            m_containersBefore = ContainerLoader.Container.Count;
            if (ContainerLoader.Container[CoreForms.DEFAULT_MSGBOX_CONTAINER] == null)
            {
                if (RemoteAccessLoader.remote == null)
                {
                    RemoteAccessLoader.getInstance().CreateRemoteAccessClass();
                }
                using (frmSplash splash = new frmSplash(settings.StartupInit.SplashScreen))
                {
                    Loader.Instance.LoadUI(exeFolder + AppSetting.AppFolder, splash);
                    Loader.Instance.LoadSoftKeyboard(exeFolder + CoreSetting.SoftKeyboard.SoftKeyboardFolder, splash);
                }
                Loader.Instance.LoadMessageBox(exeFolder + CoreSetting.MessageBox.MessageBoxFolder);
            }
            // A window built by an earlier test before the containers were loaded has no panels
            // for them: the window is built again.
            Form window = CoreForms.getMainApp();
            if (((frmMain)window).GetContainer(CoreForms.DEFAULT_MSGBOX_CONTAINER) == null)
            {
                typeof(CoreForms).GetField("_frmMain", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                window = CoreForms.getMainApp();
            }
            if (!window.Visible)
            {
                // The window's start loads no screen (Main would start the instrument); then no
                // container loads its default screen when first shown.
                foreach (ContainerBase container in ContainerLoader.Container)
                {
                    m_startUpLoad[container] = container.StartUpLoad;
                    container.StartUpLoad = false;
                }
                window.Visible = true;
                WaitFor(() => false, 1);
                foreach (ContainerBase container in ContainerLoader.Container)
                {
                    container.StartUpLoad = true;
                }
            }
        }

        /// <summary>
        /// Closes the window and drops the containers and kept screens Open added (and an answer
        /// still waiting for a message box), so a later test finds the framework as it was.
        /// </summary>
        internal static void Close()
        {
            if (m_answer != null)
            {
                m_answer.Dispose();
            }
            UnloadPages();
            CoreForms.getMainApp().Dispose();
            typeof(CoreForms).GetField("_frmMain", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            ((System.Collections.IList)typeof(CoreForms).GetField("_SingletonCols", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            foreach (ContainerBase container in m_startUpLoad.Keys)
            {
                container.StartUpLoad = m_startUpLoad[container];
            }
            m_startUpLoad.Clear();
            while (ContainerLoader.Container.Count > m_containersBefore)
            {
                ContainerLoader.Container.RemoveAt(m_containersBefore);
            }
            CoreForms.CurrentActiveContainer = string.Empty;
        }

        /// <summary>
        /// Opens the window and starts the instrument as Main's start leaves it, with the Admin
        /// logged in: the shipped settings put on a fresh device under a temporary storage root of
        /// this name (its ControlSettings.xml given the "Element=value" settings), the CAN
        /// connection, the error library and CoreIntergration's Initialize, against the device
        /// stand-in. A test ends it with StopInstrument.
        /// </summary>
        internal static void StartInstrument(string root, params string[] settings)
        {
            Open();
            m_previousRoot = AppSetting.AppRootFolder;
            m_previousInfoPath = InstrumentSettingsHelper.SystemInfoTextPath;
            AppSetting.AppRootFolder = Path.Combine(Path.GetTempPath(), root);
            if (Directory.Exists(AppSetting.AppRootFolder))
            {
                Directory.Delete(AppSetting.AppRootFolder, true);
            }
            // Read once from the root the program starts on.
            InstrumentSettingsHelper.SystemInfoTextPath = PathCollection.SystemInfoFileFullPath;
            object main = Activator.CreateInstance(typeof(CoreIntergration).Assembly.GetType("Agilent.Instrumentation.Framework.Bluejay.Main"), true);
            Assert((bool)main.GetType().GetMethod("VerifySettingsFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, null), "settings files not verified");
            foreach (string setting in settings)
            {
                string[] pair = setting.Split('=');
                string xml = File.ReadAllText(PathCollection.ControlSettingsFileFullPath);
                xml = System.Text.RegularExpressions.Regex.Replace(xml, "<" + pair[0] + ">[^<]*<", "<" + pair[0] + ">" + pair[1] + "<");
                File.WriteAllText(PathCollection.ControlSettingsFileFullPath, xml);
            }
            // The program loads its CAN connection before CoreIntergration is built; an earlier
            // test may have built it first.
            DeviceUnitTest.OpenCANBus();
            CoreIntergration.Instance.m_conn = Agilent.Instrumentation.Framework.Comm.Connection.ConnectionLoader.Connection["CANBus"];
            Assert(CoreIntergration.Instance.InitErrorLibrary(), "no error library");
            string message;
            Assert(CoreIntergration.Instance.Initialize(out message), message);
            m_previousStatus = StaticControl.Instance.InstrumentStatus;
            StaticControl.Instance.InstrumentStatus = InstrumentStatus.Ready;
            UserManagement.Instance.Initialize();
            message = UserManagement.Instance.Login("Admin", "admin");
            Assert(message == string.Empty, message);
        }

        /// <summary>
        /// Drops the run, the user and the instrument's threads and module controller (a later
        /// start gets a new one), puts back what StartInstrument changed and closes the window.
        /// </summary>
        internal static void StopInstrument()
        {
            UnloadPages();
            StaticControl.Instance.ResetRun();
            UserManagement.Instance.Logout();
            UserManagement.Instance.Initialize();
            CoreIntergration.Instance.UnSubscribeExceptionRaisedEvent();
            CoreIntergration.Instance.CleanUp();
            CoreIntergration.Instance.CleanModulesController();
            CoreIntergration.Instance.OnUserChanged = delegate { };
            StaticControl.Instance.InstrumentStatus = m_previousStatus;
            InstrumentSettingsHelper.SystemInfoTextPath = m_previousInfoPath;
            AppSetting.AppRootFolder = m_previousRoot;
            Close();
        }

        /// <summary>
        /// Unloads the screens shown in the window's containers and those kept on the history as
        /// the program unloads them (each leaves the event broker and gets its OnDispose), so none
        /// stays subscribed to the instrument's events in a later test.
        /// </summary>
        private static void UnloadPages()
        {
            foreach (ContainerBase container in ContainerLoader.Container)
            {
                if (((frmMain)CoreForms.getMainApp()).GetContainer(container.ContainerName) != null)
                {
                    CoreForms.ClearForm(container.ContainerName);
                }
            }
            CoreForms.ClearHistoryStack();
        }

        /// <summary>
        /// Loads a screen in its container the way a screen loads the next one, and returns it.
        /// </summary>
        internal static SmoothListbox Show(string container, string form, params object[] args)
        {
            CoreForms.LoadForm(container, form, false, false, args);
            return Page(container);
        }

        /// <summary>
        /// The screen shown in a container, or null.
        /// </summary>
        internal static SmoothListbox Page(string container)
        {
            foreach (Control c in ((frmMain)CoreForms.getMainApp()).GetContainer(container).Controls)
            {
                if (c is SmoothListbox)
                {
                    return (SmoothListbox)c;
                }
            }
            return null;
        }

        /// <summary>
        /// A touch on a control of a screen.
        /// </summary>
        internal static void Click(SmoothListbox page, string control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page.CurrentLoadedControls[control], new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Answers the next message box with the button of this caption once it shows; its text is
        /// added to messages.
        /// </summary>
        internal static void Answer(string caption, System.Collections.Generic.List<string> messages)
        {
            m_answer = new Timer();
            m_answer.Interval = 50;
            m_answer.Tick += delegate
            {
                if (!CoreForms.MsgBoxShowed)
                {
                    return;
                }
                m_answer.Stop();
                SmoothListbox box = Page(CoreForms.DEFAULT_MSGBOX_CONTAINER);
                messages.Add(box.CurrentLoadedControls["Text"].MainText);
                foreach (string button in new string[] { "LeftButton", "MiddleButton", "RightButton" })
                {
                    if (box.CurrentLoadedControls[button].MainText == caption)
                    {
                        Click(box, button);
                        return;
                    }
                }
                Assert(false, "no button " + caption);
            };
            m_answer.Start();
        }

        private static void Assert(bool condition, string message)
        {
            Microsoft.VisualStudio.TestTools.UnitTesting.Assert.IsTrue(condition, message);
        }

        /// <summary>
        /// Lets the window work (workers hand their results to it) until the condition holds or
        /// the seconds pass.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, double seconds)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !condition(); )
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }
    }
}
