using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;

namespace CommonCompactTestProject
{
    /// <summary>
    /// System Settings -> Chiller Settings: the set-point entered on the page is saved in the
    /// instrument's ControlSettings.xml, which a fresh device takes from the shipped settings and
    /// the program reads at start (the instrument started as Main starts it).
    /// </summary>
    [TestClass]
    public class ChillerSettingUnitTest
    {
        [TestInitialize]
        public void Setup()
        {
            ProgramWindow.StartInstrument("ChillerSettingUnitTest");
        }

        [TestCleanup]
        public void Cleanup()
        {
            ProgramWindow.StopInstrument();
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
        /// shows the error label and is not saved: the file holds 10 and the page opened again
        /// shows it.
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

            Assert.AreEqual(10f, XMLSerialization.Deserialize<ControlSettings>(PathCollection.ControlSettingsFileFullPath).ChillerTemperature);
            ProgramWindow.Click(page, "CloseButton");
            Assert.AreEqual("10", OpenPage().CurrentLoadedControls["ChillerTemperatureTextBox"].MainText);
        }
    }
}
