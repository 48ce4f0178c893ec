using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.Settings;
using Ionic.Zip;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The EULA gate of the firmware update page (FirmwareUpgradePage.ShowEULAStartFirmwareUpgrade):
    /// the licence is taken from the release zip with the page's ExtractFromZipFile and, when the
    /// release index carries a checksum, checked with the page's VerifyEula. The release zips are
    /// built here from Data/Firmware.
    /// </summary>
    [TestClass]
    public class FirmwareUpgradeUnitTest
    {
        private const string ReleaseFolder = "Release_1.0.0/";

        private string m_root;
        private string m_savedRoot;
        private object m_page;

        [TestInitialize]
        public void Setup()
        {
            m_root = Path.Combine(Path.GetTempPath(), "FirmwareUpgradeUnitTest");
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
            m_savedRoot = AppSetting.AppRootFolder;
            AppSetting.AppRootFolder = m_root;
            Directory.CreateDirectory(m_root + "/Files/Temp");
            Type pageType = typeof(CoreIntergration).Assembly.GetType("Agilent.Instrumentation.Framework.Bluejay.FirmwareUpgrade.FirmwareUpgradePage");
            m_page = Activator.CreateInstance(pageType, true);
        }

        [TestCleanup]
        public void Cleanup()
        {
            AppSetting.AppRootFolder = m_savedRoot;
            Directory.Delete(m_root, true);
        }

        private object CallPage(string method, params object[] args)
        {
            return m_page.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m_page, args);
        }

        /// <summary>
        /// The licence's path in a release as the page asks for it.
        /// </summary>
        private static string EulaPathInZip()
        {
            return string.Format("Agilent.Instrumentation.Framework.Core/Settings/LicenseAgreement_{0}.html", CoreIntergration.Instance.InstrumentDeviceType);
        }

        /// <summary>
        /// A release zip of the test data: index.xml (with a licence checksum attribute when one is
        /// given) and, when asked, the licence file.
        /// </summary>
        private string BuildReleaseZip(bool withEula, string checksum)
        {
            string data = Path.Combine(Path.GetDirectoryName(typeof(FirmwareUpgradeUnitTest).Assembly.Location), "Data/Firmware");
            XmlDocument index = new XmlDocument();
            index.Load(Path.Combine(data, "index.xml"));
            if (checksum != null)
            {
                XmlAttribute attribute = index.CreateAttribute(CoreIntergration.Instance.InstrumentDeviceType.ToString().ToLower() + "LicenseChecksum");
                attribute.Value = checksum;
                index.SelectSingleNode("FWUpdates/Binary[@type='App']").Attributes.Append(attribute);
            }
            string zipPath = Path.Combine(m_root, "Release_1.0.0.zip");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry(ReleaseFolder + "index.xml", index.OuterXml);
                if (withEula)
                    zip.AddEntry(ReleaseFolder + EulaPathInZip(), File.ReadAllBytes(Path.Combine(data, "LicenseAgreement_AGILENT.html")));
                zip.Save(zipPath);
            }
            return zipPath;
        }

        /// <summary>
        /// A release with its licence and an index without a checksum passes the gate: the licence
        /// is extracted for the agreement dialog and nothing is left to verify.
        /// </summary>
        [TestMethod]
        public void TestEulaAcceptedWithoutChecksum()
        {
            string zip = BuildReleaseZip(true, null);
            string eula = (string)CallPage("ExtractFromZipFile", zip, EulaPathInZip());
            Assert.IsTrue(File.Exists(eula));
            StringAssert.Contains(File.ReadAllText(eula), "End User License Agreement");
        }

        /// <summary>
        /// A release without the licence file is refused: the page finds no licence to show.
        /// </summary>
        [TestMethod]
        public void TestEulaMissingRefused()
        {
            string zip = BuildReleaseZip(false, null);
            Assert.AreEqual(string.Empty, CallPage("ExtractFromZipFile", zip, EulaPathInZip()));
            Assert.AreNotEqual(string.Empty, CallPage("ExtractFromZipFile", zip, "index.xml"));
        }

        /// <summary>
        /// A checksum in the index that is not the licence's is refused by VerifyEula (here the SHA1 of
        /// the licence text alone, without the salt line the page adds).
        /// </summary>
        [TestMethod]
        public void TestEulaWrongChecksumRefused()
        {
            string data = Path.Combine(Path.GetDirectoryName(typeof(FirmwareUpgradeUnitTest).Assembly.Location), "Data/Firmware");
            string plainHash;
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
                plainHash = BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(Path.Combine(data, "LicenseAgreement_AGILENT.html")))).Replace("-", "").ToLower();

            string zip = BuildReleaseZip(true, plainHash);
            string eula = (string)CallPage("ExtractFromZipFile", zip, EulaPathInZip());
            Assert.IsTrue(File.Exists(eula));
            Assert.IsFalse((bool)CallPage("VerifyEula", eula, plainHash));
        }
    }
}
