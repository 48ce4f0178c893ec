using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Agilent.Instrumentation.Framework.Bluejay;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using Ionic.Zip;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The system settings jobs: the instrument name saved to System_Info.txt, the LAN page's
    /// address check and the export of log folders to the USB drive.
    /// </summary>
    [TestClass]
    public class SystemSettingsUnitTest
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private string m_root;
        private string m_savedInfoPath;

        [TestInitialize]
        public void Setup()
        {
            m_root = Path.Combine(Path.GetTempPath(), "SystemSettingsUnitTest");
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
            Directory.CreateDirectory(m_root);

            m_savedInfoPath = InstrumentSettingsHelper.SystemInfoTextPath;
            InstrumentSettingsHelper.SystemInfoTextPath = Path.Combine(m_root, "System_Info.txt");
            File.WriteAllLines(InstrumentSettingsHelper.SystemInfoTextPath, new string[] {
                "InstrumentName=Instrument", "InstrumentSerialNumber=SN0000001", "LastLoginUser=Admin", "DeviceVersion=RUO" });
        }

        [TestCleanup]
        public void Cleanup()
        {
            InstrumentSettingsHelper.SystemInfoTextPath = m_savedInfoPath;
            Directory.Delete(m_root, true);
        }

        [TestMethod]
        public void TestInstrumentNameSavedToSystemInfo()
        {
            // As the page does: the name shown comes from the file, a new one is written back.
            InstrumentSettings page = new InstrumentSettings();
            page.SystemInfoTextPath = InstrumentSettingsHelper.SystemInfoTextPath;
            page.InstrumentName = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentName);
            typeof(InstrumentSettings).GetMethod("WriteToTxt", Private).Invoke(page, new object[] { "Bench-01" });

            Assert.AreEqual("Bench-01", InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentName));
            Assert.AreEqual("SN0000001", InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentSerialNumber));
            Assert.AreEqual(1, File.ReadAllLines(page.SystemInfoTextPath).Count(l => l.StartsWith("InstrumentName=")));
        }

        [TestMethod]
        public void TestLANSettingRefusesBadAddress()
        {
            // Apply joins the four boxes with dots and refuses what IsValidIP refuses.
            LANSetting page = new LANSetting();
            MethodInfo isValidIP = typeof(LANSetting).GetMethod("IsValidIP", Private);

            Assert.IsFalse((bool)isValidIP.Invoke(page, new object[] { "192.0.2.300" }));
            Assert.IsFalse((bool)isValidIP.Invoke(page, new object[] { "..." }));
            Assert.IsTrue((bool)isValidIP.Invoke(page, new object[] { "192.0.2.50" }));
        }

        [TestMethod]
        public void TestExportZipsChosenLogFolders()
        {
            string eventLog = Path.Combine(m_root, "EventLog");
            string errorLog = Path.Combine(m_root, "ErrorLog");
            string usb = Path.Combine(m_root, "USB Disk");
            Directory.CreateDirectory(eventLog);
            Directory.CreateDirectory(errorLog);
            Directory.CreateDirectory(usb);
            File.WriteAllText(Path.Combine(eventLog, "AppEventLogger.txt"), "event");
            File.WriteAllText(Path.Combine(errorLog, "AppErrorLogger.txt"), "error");

            // The folders chosen on ExportFileExplorer reach the dialog as name -> path.
            ExportToUSB dialog = new ExportToUSB();
            typeof(ExportToUSB).GetField("m_folderDictionary", Private).SetValue(dialog,
                new Dictionary<string, string> { { "System Log", eventLog }, { "Error Log", errorLog } });
            string zipPath = CoreIntergration.Instance.GenerateZipPath(usb, "All");
            typeof(ExportToUSB).GetMethod("ZipFolder", Private).Invoke(dialog, new object[] { zipPath });

            Assert.AreEqual(string.Empty, typeof(ExportToUSB).GetField("m_errorMessage", Private).GetValue(dialog));
            StringAssert.StartsWith(Path.GetFileName(zipPath), "SN0000001_All_");
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                Assert.AreEqual("event", new StreamReader(zip["EventLog/AppEventLogger.txt"].OpenReader()).ReadToEnd());
                Assert.AreEqual("error", new StreamReader(zip["ErrorLog/AppErrorLogger.txt"].OpenReader()).ReadToEnd());
            }
        }
    }
}
