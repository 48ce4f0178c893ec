using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Common.Compact.IO;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using InstrumentStatus = Agilent.Instrumentation.Framework.Bluejay.Bar.InstrumentStatus;

namespace CommonCompactTestProject
{
    /// <summary>
    /// System Settings -> Chiller Settings: the set-point entered on the page is saved in the
    /// instrument's ControlSettings.xml, which a fresh device takes from the shipped settings and
    /// the program reads at start. The device storage is a temporary folder.
    /// </summary>
    [TestClass]
    public class ChillerSettingUnitTest
    {
        private static readonly FieldInfo s_controlSettings = typeof(CoreIntergration).GetField("m_controlSettings", BindingFlags.NonPublic | BindingFlags.Instance);
        private string m_previousRoot;
        private object m_previousSettings;
        private ICANCommunication m_previousBus;
        private InstrumentStatus m_previousStatus;

        [TestInitialize]
        public void Setup()
        {
            ProgramWindow.Open();
            m_previousRoot = AppSetting.AppRootFolder;
            AppSetting.AppRootFolder = Path.Combine(Path.GetTempPath(), "ChillerSettingUnitTest");
            if (Directory.Exists(AppSetting.AppRootFolder))
            {
                Directory.Delete(AppSetting.AppRootFolder, true);
            }
            Directory.CreateDirectory(PathCollection.FilesPath);
            File.Copy(PathCollection.CurrentAppPath + "/Settings/ControlSettings.xml", PathCollection.ControlSettingsFileFullPath);
            m_previousSettings = s_controlSettings.GetValue(CoreIntergration.Instance);
            ReadSettingsAtStart();
            m_previousBus = CoreIntergration.Instance.ModuleController.CANCommunication;
            CoreIntergration.Instance.ModuleController.CANCommunication = DeviceUnitTest.OpenCANBus();
            m_previousStatus = StaticControl.Instance.InstrumentStatus;
            StaticControl.Instance.InstrumentStatus = InstrumentStatus.Ready;
            CoreIntergration.Instance.OnUserChanged = delegate { };
            UserManagement.Instance.Initialize();
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("Admin", "admin"));
        }

        [TestCleanup]
        public void Cleanup()
        {
            UserManagement.Instance.Logout();
            UserManagement.Instance.Initialize();
            StaticControl.Instance.InstrumentStatus = m_previousStatus;
            CoreIntergration.Instance.ModuleController.CANCommunication = m_previousBus;
            s_controlSettings.SetValue(CoreIntergration.Instance, m_previousSettings);
            AppSetting.AppRootFolder = m_previousRoot;
            ProgramWindow.Close();
        }

        /// <summary>
        /// The settings as CoreIntergration.Initialize reads them at the program's start.
        /// </summary>
        private static void ReadSettingsAtStart()
        {
            s_controlSettings.SetValue(CoreIntergration.Instance, XMLSerialization.Deserialize<ControlSettings>(PathCollection.ControlSettingsFileFullPath));
        }

        /// <summary>
        /// The Chiller Settings page as the System Settings button opens it.
        /// </summary>
        private static SmoothListbox OpenPage()
        {
            ProgramWindow.Click(ProgramWindow.Show("MainPanel", "SystemSettings"), "ChillerSettings");
            SmoothListbox page = ProgramWindow.Page("MainPanel");
            Assert.AreEqual("ChillerSetting", page.FormName);
            return page;
        }

        /// <summary>
        /// A set-point typed in and left, as the user leaves the box.
        /// </summary>
        private static void Enter(SmoothListbox page, string value)
        {
            Control box = page.CurrentLoadedControls["ChillerTemperatureTextBox"];
            box.Text = value;
            typeof(Control).GetMethod("OnLostFocus", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box.Controls[0], new object[] { System.EventArgs.Empty });
        }

        /// <summary>
        /// The page shows the stored set-point; 10 is accepted and saved, 15 (above the 12 limit)
        /// shows the error label and is not saved; after the settings are read again as at start,
        /// the page shows 10.
        /// </summary>
        [TestMethod]
        public void TestChillerSetPointSavedAndReadBack()
        {
            SmoothListbox page = OpenPage();
            Assert.AreEqual("4", page.CurrentLoadedControls["ChillerTemperatureTextBox"].MainText);
            Assert.IsTrue(page.CurrentLoadedControls["ChillerTemperatureTextBox"].UIEnabled);

            Enter(page, "10");
            Assert.IsFalse(page.CurrentLoadedControls["ErrorLabel"].UIVisible);
            Enter(page, "15");
            Assert.IsTrue(page.CurrentLoadedControls["ErrorLabel"].UIVisible);

            ReadSettingsAtStart();
            Assert.AreEqual(10f, CoreIntergration.Instance.ControlSettings.ChillerTemperature);
            ProgramWindow.Click(page, "CloseButton");
            Assert.AreEqual("10", OpenPage().CurrentLoadedControls["ChillerTemperatureTextBox"].MainText);
        }
    }
}
