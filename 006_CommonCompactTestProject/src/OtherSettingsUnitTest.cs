using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.AutoTeaching;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;

namespace CommonCompactTestProject
{
    /// <summary>
    /// System Settings -> Other Settings: the health check's auto verify (AutoTeachSettings.xml)
    /// and the PCR runtime information (ControlSettings.xml), ticked on the page and read back
    /// from the instrument's files, which a fresh device takes from the shipped settings (the
    /// instrument started as Main starts it).
    /// </summary>
    [TestClass]
    public class OtherSettingsUnitTest
    {
        [TestInitialize]
        public void Setup()
        {
            ProgramWindow.StartInstrument("OtherSettingsUnitTest");
        }

        [TestCleanup]
        public void Cleanup()
        {
            ProgramWindow.StopInstrument();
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
        /// tap on each box saves the other state in its file, and the page opened again shows it.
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
            page = OpenPage();
            Assert.IsFalse(page.CurrentLoadedControls["chkBoxAutoVerifyIHC"].UIChecked);
            Assert.IsTrue(page.CurrentLoadedControls["checkboxEnablePCRRuntime"].UIChecked);
        }
    }
}
