using System.IO;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.AutoTeaching;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;

namespace CommonCompactTestProject
{
    /// <summary>
    /// System Settings -> Other Settings: the health check's auto verify (AutoTeachSettings.xml)
    /// and the PCR runtime information (ControlSettings.xml), ticked on the page and read back
    /// from the instrument's files, which a fresh device takes from the shipped settings. The
    /// device storage is a temporary folder.
    /// </summary>
    [TestClass]
    public class OtherSettingsUnitTest
    {
        private static readonly FieldInfo s_controlSettings = typeof(CoreIntergration).GetField("m_controlSettings", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo s_autoTeachSettings = typeof(CoreIntergration).GetField("m_autoTeachSettings", BindingFlags.NonPublic | BindingFlags.Instance);
        private string m_previousRoot;
        private object m_previousSettings;
        private object m_previousAutoTeachSettings;

        [TestInitialize]
        public void Setup()
        {
            ProgramWindow.Open();
            m_previousRoot = AppSetting.AppRootFolder;
            AppSetting.AppRootFolder = Path.Combine(Path.GetTempPath(), "OtherSettingsUnitTest");
            if (Directory.Exists(AppSetting.AppRootFolder))
            {
                Directory.Delete(AppSetting.AppRootFolder, true);
            }
            Directory.CreateDirectory(PathCollection.FilesPath);
            File.Copy(PathCollection.CurrentAppPath + "/Settings/ControlSettings.xml", PathCollection.ControlSettingsFileFullPath);
            File.Copy(PathCollection.DefaultAutoTeachSettingsXmlFullPath, PathCollection.AutoTeachSettingsXmlFullPath);
            m_previousSettings = s_controlSettings.GetValue(CoreIntergration.Instance);
            m_previousAutoTeachSettings = s_autoTeachSettings.GetValue(CoreIntergration.Instance);
            ReadSettingsAtStart();
            CoreIntergration.Instance.OnUserChanged = delegate { };
            UserManagement.Instance.Initialize();
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("Admin", "admin"));
        }

        [TestCleanup]
        public void Cleanup()
        {
            UserManagement.Instance.Logout();
            UserManagement.Instance.Initialize();
            s_controlSettings.SetValue(CoreIntergration.Instance, m_previousSettings);
            s_autoTeachSettings.SetValue(CoreIntergration.Instance, m_previousAutoTeachSettings);
            AppSetting.AppRootFolder = m_previousRoot;
            ProgramWindow.Close();
        }

        /// <summary>
        /// The settings as the program reads them after a start: ControlSettings.xml by
        /// CoreIntergration.Initialize, AutoTeachSettings.xml on first use.
        /// </summary>
        private static void ReadSettingsAtStart()
        {
            s_controlSettings.SetValue(CoreIntergration.Instance, XMLSerialization.Deserialize<ControlSettings>(PathCollection.ControlSettingsFileFullPath));
            s_autoTeachSettings.SetValue(CoreIntergration.Instance, null);
        }

        /// <summary>
        /// The Other Settings page as the System Settings button opens it.
        /// </summary>
        private static SmoothListbox OpenPage()
        {
            ProgramWindow.Click(ProgramWindow.Show("MainPanel", "SystemSettings"), "OtherSettings");
            SmoothListbox page = ProgramWindow.Page("MainPanel");
            Assert.AreEqual("OtherSettings", page.FormName);
            return page;
        }

        /// <summary>
        /// The page shows the shipped settings (auto verify on, PCR runtime information off); a
        /// tap on each box saves the other state in its file, and after a start the page shows it.
        /// </summary>
        [TestMethod]
        public void TestOtherSettingsSavedAndReadBack()
        {
            SmoothListbox page = OpenPage();
            Assert.IsTrue(page.CurrentLoadedControls["chkBoxAutoVerifyIHC"].UIChecked);
            Assert.IsFalse(page.CurrentLoadedControls["checkboxEnablePCRRuntime"].UIChecked);

            ProgramWindow.Click(page, "chkBoxAutoVerifyIHC");
            ProgramWindow.Click(page, "checkboxEnablePCRRuntime");

            Assert.IsFalse(new AutoTeachSettings().Deserializer().RunAutoVerifyOnIHC);
            Assert.IsTrue(XMLSerialization.Deserialize<ControlSettings>(PathCollection.ControlSettingsFileFullPath).IsEnablePCRRuntime);
            ProgramWindow.Click(page, "btnClose");
            ReadSettingsAtStart();
            page = OpenPage();
            Assert.IsFalse(page.CurrentLoadedControls["chkBoxAutoVerifyIHC"].UIChecked);
            Assert.IsTrue(page.CurrentLoadedControls["checkboxEnablePCRRuntime"].UIChecked);
        }
    }
}
