using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Ionic.Zip;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using CoreForms = Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The firmware update page as the user runs it in the program's window: a release zip picked
    /// on the USB drive, Update, the EULA gate (FirmwareUpgradePage.ShowEULAStartFirmwareUpgrade)
    /// with its licence dialog and message boxes, then the upgrade. The release zips are built
    /// here from Data/Firmware.
    /// </summary>
    [TestClass]
    public class FirmwareUpgradeUnitTest
    {
        private const string ReleaseFolder = "Release_1.0.0/";

        private string m_root;
        private string m_savedRoot;
        private SmoothListbox m_page;

        [TestInitialize]
        public void Setup()
        {
            ProgramWindow.Open();
            m_root = Path.Combine(Path.GetTempPath(), "FirmwareUpgradeUnitTest");
            if (Directory.Exists(m_root))
            {
                Directory.Delete(m_root, true);
            }
            m_savedRoot = AppSetting.AppRootFolder;
            AppSetting.AppRootFolder = m_root;
            Directory.CreateDirectory(m_root + "/Files/Temp");
            Directory.CreateDirectory(m_root + "/USB");
            m_page = ProgramWindow.Show("MainPanel", "FirmwareUpgradePage");
        }

        [TestCleanup]
        public void Cleanup()
        {
            ProgramWindow.Close();
            AppSetting.AppRootFolder = m_savedRoot;
            Directory.Delete(m_root, true);
        }

        /// <summary>
        /// The licence's path in a release as the page asks for it.
        /// </summary>
        private static string EulaPathInZip()
        {
            return string.Format("Agilent.Instrumentation.Framework.Core/Settings/LicenseAgreement_{0}.html", CoreIntergration.Instance.InstrumentDeviceType);
        }

        private static string DataFile(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(FirmwareUpgradeUnitTest).Assembly.Location), "Data/Firmware/" + name);
        }

        /// <summary>
        /// A release zip of the test data on the USB drive: index.xml (with a licence checksum
        /// attribute when one is given) and, when asked, the licence file.
        /// </summary>
        private void BuildReleaseZip(bool withEula, string checksum)
        {
            XmlDocument index = new XmlDocument();
            index.Load(DataFile("index.xml"));
            if (checksum != null)
            {
                XmlAttribute attribute = index.CreateAttribute(CoreIntergration.Instance.InstrumentDeviceType.ToString().ToLower() + "LicenseChecksum");
                attribute.Value = checksum;
                index.SelectSingleNode("FWUpdates/Binary[@type='App']").Attributes.Append(attribute);
            }
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry(ReleaseFolder + "index.xml", index.OuterXml);
                if (withEula)
                {
                    zip.AddEntry(ReleaseFolder + EulaPathInZip(), File.ReadAllBytes(DataFile("LicenseAgreement_AGILENT.html")));
                }
                zip.Save(Path.Combine(m_root, "USB/Release_1.0.0.zip"));
            }
        }

        /// <summary>
        /// Picks the release on the page's USB explorer and clicks Update, answering the licence
        /// dialog with the given button and the message box that follows with OK; returns the texts
        /// shown, once as many as expected have shown and the page's threads have cleaned up.
        /// </summary>
        private List<string> Update(string eulaButton, int expected)
        {
            List<string> shown = new List<string>();
            UIFileExplorer explorer = (UIFileExplorer)m_page.CurrentLoadedControls["PanelFileExplorer"];
            explorer.AddRoot(m_root + "/USB");
            explorer.SelectedIndex = 1;
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    SmoothListbox eula = ProgramWindow.Page(CoreForms.DEFAULT_DIALOG_CONTAINER);
                    if (CoreForms.DialogBoxShowed && eula != null && eula.FormName == "EndUserLicenseAgreement")
                    {
                        timer.Stop();
                        shown.Add(eula.CurrentLoadedControls["txtEULA"].MainText);
                        ProgramWindow.Click(eula, eulaButton);
                    }
                };
                timer.Start();
                if (expected > (eulaButton == null ? 0 : 1))
                {
                    ProgramWindow.Answer("OK", shown);
                }
                ProgramWindow.Click(m_page, "btnFwUpdate");
                ProgramWindow.WaitFor(() => shown.Count == expected, 20);
            }
            // The gate's own clean-up of the licence it extracted, and the upgrade's end.
            ProgramWindow.WaitFor(() => !Directory.Exists(PathCollection.TempPath + "/" + ReleaseFolder) && !File.Exists(PathCollection.UnplannedRebootFilePath), 10);
            ProgramWindow.WaitFor(() => false, 0.5);
            return shown;
        }

        private static string Sha1(string text)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// A release without its licence, or whose index gives a checksum that is not the
        /// licence's, is refused with a message before any licence is shown. With the right
        /// checksum (SHA1 of the text and the salt line) the licence is shown: declined, no upgrade
        /// starts (FirmwareUpgradeStage.txt, where the upgrade records its steps, stays absent);
        /// accepted, the upgrade copies, unzips and reads the release, then refuses it at the file
        /// size check (it holds no firmware files), before any module is touched.
        /// </summary>
        [TestMethod]
        public void TestEulaGate()
        {
            BuildReleaseZip(false, null);
            CollectionAssert.AreEqual(new string[] { "EULA not found. Please select a valid zip file for upgrade." }, Update(null, 1));

            string licence = File.ReadAllText(DataFile("LicenseAgreement_AGILENT.html"));
            BuildReleaseZip(true, Sha1(licence));
            CollectionAssert.AreEqual(new string[] { "Error while verifying EULA. Please select a valid zip file for upgrade." }, Update(null, 1));

            BuildReleaseZip(true, Sha1(licence + "EULA_CHECKSUM_SALT_PLACEHOLDER" + Environment.NewLine));
            List<string> shown = Update("btnDecline", 1);
            Assert.AreEqual(1, shown.Count);
            StringAssert.Contains(shown[0], "End User License Agreement");
            Assert.IsFalse(File.Exists(PathCollection.FirmwareUpgradeStage));

            shown = Update("btnAccept", 2);
            Assert.AreEqual(2, shown.Count);
            StringAssert.Contains(shown[0], "End User License Agreement");
            Assert.AreEqual("Invalid firmware file.", shown[1]);
            CollectionAssert.AreEqual(new string[] { "Copy Selected Path.", "Unzip zip file.", "Read index xml.", "Check file size" }, File.ReadAllLines(PathCollection.FirmwareUpgradeStage));
        }
    }
}
