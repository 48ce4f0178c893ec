using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.FirmwareUpgrade;
using Agilent.Instrumentation.Framework.Comm.Connection;
using Agilent.Instrumentation.Framework.Core.Settings;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The boards' firmware update (FirmwareUpgrade.UpgradeFlash), the step UpgradeFirmware takes
    /// once the release has passed its checks: fw.bin sent over CAN to the instrument's boards, the
    /// boards rebooted into it and their versions checked against the release's, then the release's
    /// NK image and application folder put in place for the restart. UpgradeFirmware ends in a
    /// device reset (the stand-in restarts the process), so the test starts after it has read the
    /// release: the FW version, NK file and application folder it takes from it are set as it sets them.
    /// </summary>
    [TestClass]
    public class FirmwareFlashUnitTest
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private string m_root;
        private string m_savedRoot;
        private ICANCommunication m_previousBus;
        private ConnectionBase m_previousConn;
        private Action<LogData> m_savedLogData;

        [TestInitialize]
        public void Setup()
        {
            ProgramWindow.Open();
            m_root = Path.Combine(Path.GetTempPath(), "FirmwareFlashUnitTest");
            if (Directory.Exists(m_root))
            {
                Directory.Delete(m_root, true);
            }
            m_savedRoot = AppSetting.AppRootFolder;
            AppSetting.AppRootFolder = m_root;
            Directory.CreateDirectory(m_root + "/Files/SoftwareUpdate");
            File.WriteAllText(PathCollection.AppManifestFileFullPath, "<AppManifest />");
            m_savedLogData = Logger.Instance.LogData;
            m_previousBus = CoreIntergration.Instance.ModuleController.CANCommunication;
            m_previousConn = CoreIntergration.Instance.m_conn;
            CoreIntergration.Instance.ModuleController.CANCommunication = DeviceUnitTest.OpenCANBus();
            CoreIntergration.Instance.m_conn = ConnectionLoader.Connection["CANBus"];
        }

        /// <summary>
        /// Off the bus again (the update built a new module controller on it), so later classes
        /// that open their own modules get every reply.
        /// </summary>
        [TestCleanup]
        public void Cleanup()
        {
            CoreIntergration.Instance.UnSubscribeExceptionRaisedEvent();
            CoreIntergration.Instance.ModuleController.CANCommunication = m_previousBus;
            CoreIntergration.Instance.m_conn = m_previousConn;
            Logger.Instance.LogData = m_savedLogData;
            ProgramWindow.Close();
            AppSetting.AppRootFolder = m_savedRoot;
            Directory.Delete(m_root, true);
        }

        /// <summary>
        /// A firmware image of several CAN blocks and a remainder, broadcast to the boards of the
        /// shipped module list: each board reports the version record the image starts with once
        /// rebooted, UpgradeFlash succeeds, and the NK image and application folder are in place.
        /// The record's first byte keeps the thermal cycler on its XML tuning for later tests.
        /// </summary>
        [TestMethod]
        [Timeout(60000)]
        public void TestBoardsFlashed()
        {
            string release = PathCollection.TempPath + "/TempUnzip/Release_1.0.1";
            Directory.CreateDirectory(release + "/Agilent.Instrumentation.Framework.Core");
            File.WriteAllText(release + "/Agilent.Instrumentation.Framework.Core/App.txt", "new application");
            File.WriteAllText(release + "/NK.NB0", "new boot image");
            byte[] image = new byte[600];
            for (int i = 0; i < image.Length; i++)
            {
                image[i] = (byte)(i * 7 + 1);
            }
            Buffer.BlockCopy(new byte[] { 0, 9, 3, 0x21, 7, 0 }, 0, image, 0, 6);
            File.WriteAllBytes(release + "/fw.bin", image);

            FirmwareUpgrade upgrade = new FirmwareUpgrade();
            typeof(FirmwareUpgrade).GetField("m_selectedFWVersion", Private).SetValue(upgrade, "0.9.0801.1792");
            typeof(FirmwareUpgrade).GetField("m_newNKFile", Private).SetValue(upgrade, release + "/NK.NB0");
            typeof(FirmwareUpgrade).GetField("m_newAppGuiFileFolder", Private).SetValue(upgrade, release + "/Agilent.Instrumentation.Framework.Core");
            bool flashed = false;
            Thread flash = new Thread(() => flashed = upgrade.UpgradeFlash(release + "/fw.bin", "Release_1.0.1.zip"));
            flash.Start();
            ProgramWindow.WaitFor(() => !flash.IsAlive, 50);

            Assert.IsTrue(flashed, "UpgradeFlash failed");
            byte[] version = CoreIntergration.Instance.ModuleController.Pipette.GetFirmwareVersion((byte)CoreIntergration.BlueJayModuleID.Pipette);
            CollectionAssert.AreEqual(new byte[] { 0, 9, 3, 0x21, 7, 0 }, version.Take(6).ToArray());
            Assert.AreEqual("new boot image", File.ReadAllText(m_root + "/NK.NB0"));
            Assert.AreEqual("new application", File.ReadAllText(m_root + "/FirmwareUpgrade/Agilent.Instrumentation.Framework.Core/App.txt"));
        }
    }
}
