using System.Collections.Generic;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Common.Compact.Logging;
using Agilent.Common.Compact.IO;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;

namespace CommonCompactTestProject
{
    /// <summary>
    /// Hardware Usage Tracking: the UV tube's hours read from the power board (the device stand-in
    /// counts the seconds its UV lamp is on), reset on the page, and read back.
    /// </summary>
    [TestClass]
    public class HardwareUsageUnitTest
    {
        private string m_previousRoot;
        private ICANCommunication m_previousBus;

        [TestInitialize]
        public void Setup()
        {
            m_previousRoot = AppSetting.AppRootFolder;
            ProgramWindow.Open();
            m_previousBus = CoreIntergration.Instance.ModuleController.CANCommunication;
            CoreIntergration.Instance.ModuleController.CANCommunication = DeviceUnitTest.OpenCANBus();
            Logger.Instance.LogData = data => { };
            CoreIntergration.Instance.OnUserChanged = delegate { };
            // A Standard user's page reads the UV tube only (not the motors and parts).
            UserManagement.Instance.Initialize();
            UserManagement.Instance.AddUser("hutuser", "hut", AccessLevel.Standard, null, false, false);
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("hutuser", "hut"));
        }

        [TestCleanup]
        public void Cleanup()
        {
            UserManagement.Instance.Logout();
            UserManagement.Instance.Initialize();
            CoreIntergration.Instance.ModuleController.CANCommunication = m_previousBus;
            AppSetting.AppRootFolder = m_previousRoot;
            ProgramWindow.Close();
        }

        /// <summary>
        /// The page's UV value once its board read has ended (the read's worker then closes the
        /// progress dialog through the window).
        /// </summary>
        private static SmoothListbox OpenPage(out string uv)
        {
            SmoothListbox page = ProgramWindow.Show("MainPanel", "HardwareUsageTracking");
            Assert.IsTrue(ProgramWindow.WaitFor(() => page.CurrentLoadedControls["UVValue"].MainText.Length > 0, 20), "the UV value was not read");
            ProgramWindow.WaitFor(() => false, 0.5);
            uv = page.CurrentLoadedControls["UVValue"].MainText;
            return page;
        }

        /// <summary>
        /// Two seconds of UV light show on the page; Reset (confirmed) sets the board's count to 0,
        /// which the page shows again when it is opened anew.
        /// </summary>
        [TestMethod]
        public void TestUVUsageResetAndReadBack()
        {
            string message;
            Assert.IsTrue(CoreIntergration.Instance.TurnOnUV());
            Thread.Sleep(2100);
            Assert.IsTrue(CoreIntergration.Instance.TurnOffUV(out message));
            string uv;
            SmoothListbox page = OpenPage(out uv);
            Assert.AreNotEqual("0h 00m 00s", uv);

            page.CurrentLoadedControls["UVCheckBox"].UIChecked = true;
            List<string> messages = new List<string>();
            ProgramWindow.Answer("Yes", messages);
            ProgramWindow.Click(page, "ResetButton");
            CollectionAssert.AreEqual(new string[] { "Are you sure you want to reset the value?" }, messages);
            Assert.AreEqual("0h 00m 00s", page.CurrentLoadedControls["UVValue"].MainText);

            page.CurrentLoadedControls["UVValue"].MainText = string.Empty;
            ProgramWindow.Show("MainPanel", "Settings");
            OpenPage(out uv);
            Assert.AreEqual("0h 00m 00s", uv);
        }
    }
}
