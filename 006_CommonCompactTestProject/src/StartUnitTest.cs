using System;
using System.IO;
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
    /// The program's start as shipped: the core reads Settings/AppSetting.xml beside itself, then
    /// its loader builds the containers and the start screens from the application's dialog folder;
    /// a shipped screen then works on the controls its dialog file gives it.
    /// </summary>
    [TestClass]
    public class StartUnitTest
    {
        /// <summary>
        /// Containers the application shows and loads by name.
        /// </summary>
        private static readonly string[] AppContainers =
        {
            "MainPanel", "LoginPanel", "PopupPanel", "BottomPanel", "SetupProgressIndicatorPanel",
            "RunDataCategoriesPanel", "RunTimeErrorPanel", "FWUpgradeStatusPanel"
        };

        /// <summary>
        /// The loader reads &lt;folder&gt;&lt;W&gt;x&lt;H&gt;/&lt;W&gt;x&lt;H&gt;_*.xml for the size of this display; the
        /// shipped 1024x600 files are put under that name in a copy of the application folder.
        /// </summary>
        internal static string CopyDialogFolder()
        {
            string exeFolder = Path.GetDirectoryName(typeof(SettingLoader).Assembly.Location);
            string prefix = Screen.PrimaryScreen.Bounds.Width + "x" + Screen.PrimaryScreen.Bounds.Height;
            string folder = Path.Combine(Path.GetTempPath(), "StartUnitTest") + "/";
            Directory.CreateDirectory(folder + prefix);
            foreach (string file in Directory.GetFiles(exeFolder + AppSetting.AppFolder + "1024x600"))
                File.Copy(file, folder + prefix + "/" + Path.GetFileName(file).Replace("1024x600", prefix), true);
            return folder;
        }

        /// <summary>
        /// The settings of a form the loader registered (AppLoader.Apps[form].Controls[name]).
        /// </summary>
        private static UIPropertiesBase GetControl(string formName, string controlName)
        {
            Type appLoader = typeof(Loader).Assembly.GetType("Agilent.Instrumentation.Framework.Core.App.AppLoader");
            object apps = appLoader.GetProperty("Apps").GetValue(null, null);
            object form = apps.GetType().GetProperty("Item", new Type[] { typeof(string) }).GetValue(apps, new object[] { formName });
            object controls = form.GetType().GetProperty("Controls").GetValue(form, null);
            return (UIPropertiesBase)controls.GetType().GetProperty("Item", new Type[] { typeof(string) }).GetValue(controls, new object[] { controlName });
        }

        /// <summary>
        /// Loads the shipped settings and the dialog folder of the shipped screen size (1024x600) the
        /// way Main does, then checks what the start needs: every container the application names,
        /// a screen class in the application assembly for each form loaded at start, and the
        /// controls the home and login screens look up with the types they cast to.
        /// </summary>
        [TestMethod]
        public void TestShippedSettingsAndStartDialogsLoad()
        {
            string exeFolder = Path.GetDirectoryName(typeof(SettingLoader).Assembly.Location);
            SettingLoader settings = new SettingLoader();

            CollectionAssert.Contains(settings.StartupInit.StartupRoutine, "GenesisStartup");
            Assembly app = Assembly.LoadFrom(Path.Combine(exeFolder, AppDll.Name));

            using (frmSplash splash = new frmSplash(settings.StartupInit.SplashScreen))
            {
                Loader.Instance.LoadUI(CopyDialogFolder(), splash);
            }

            foreach (string name in AppContainers)
                Assert.IsNotNull(ContainerLoader.Container[name], name);
            Assert.AreEqual("MainPanel", ContainerLoader.Container.DefaultContainer);
            Assert.AreEqual("Main", ContainerLoader.Container["MainPanel"].DefaultForm);
            if (CoreSetting.loadingDialog.name != "")
                Assert.IsNotNull(ContainerLoader.Container[CoreSetting.loadingDialog.name]);

            // A container loaded at start needs the screen class named after its form (CoreForm's
            // CreatePluginClass), or the start thread waits for it forever.
            foreach (ContainerBase container in ContainerLoader.Container)
            {
                if (!container.StartUpLoad)
                    continue;
                Type screen = Array.Find(app.GetTypes(), t => t.IsClass && t.Name == container.DefaultForm);
                Assert.IsNotNull(screen, container.DefaultForm);
                Assert.IsTrue(typeof(AppBase).IsAssignableFrom(screen), container.DefaultForm);
            }

            Assert.IsInstanceOfType(GetControl("Main", "RunProtocol"), typeof(UIButtonProperties));
            Assert.IsInstanceOfType(GetControl("Login", "UsernameTextBox"), typeof(UITextBoxProperties));
            Assert.IsInstanceOfType(GetControl("Login", "PasswordTextBox"), typeof(UITextBoxProperties));
            Assert.IsInstanceOfType(GetControl("Login", "ErrorMessageLabel"), typeof(UILayerProperties));
        }

        /// <summary>
        /// The add-user screen built from its shipped dialog file, with its screen class joined the
        /// way CoreForm joins it: a confirmation that differs from the password is refused with a
        /// message, and no user is added.
        /// </summary>
        [TestMethod]
        public void TestAddUserWithMismatchedPasswordRefused()
        {
            new SettingLoader();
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
        /// A screen built from its shipped dialog file, with its screen class joined the way
        /// CoreForm joins it.
        /// </summary>
        internal static SmoothListbox LoadPage(string formName)
        {
            string prefix = Screen.PrimaryScreen.Bounds.Width + "x" + Screen.PrimaryScreen.Bounds.Height;
            Type appLoader = typeof(Loader).Assembly.GetType("Agilent.Instrumentation.Framework.Core.App.AppLoader");
            appLoader.GetMethod("CreateApp").Invoke(null, new object[] { formName });
            Loader.Instance.LoadUIProperties(CopyDialogFolder() + prefix + "/" + prefix + "_" + formName + ".dlg.xml");
            object apps = appLoader.GetProperty("Apps").GetValue(null, null);
            object form = apps.GetType().GetProperty("Item", new Type[] { typeof(string) }).GetValue(apps, new object[] { formName });
            object controls = form.GetType().GetProperty("Controls").GetValue(form, null);
            SmoothListbox page = (SmoothListbox)controls.GetType().GetMethod("LoadBegin", Type.EmptyTypes).Invoke(controls, null);
            page.CreatePluginClass(formName);
            return page;
        }
    }
}
