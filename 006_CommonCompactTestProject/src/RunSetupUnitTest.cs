using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.UI.UIFileExplorer;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Utilities.IO;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Settings;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ProtocolDetails = Agilent.Instrumentation.Framework.Bluejay.Model.ProtocolDetails;
using Protocol = Agilent.Instrumentation.Framework.Bluejay.Model.Protocol;
using ProtocolVersion = Agilent.Instrumentation.Framework.Bluejay.Model.ProtocolVersion;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The protocol import of the ProtocolUpdate page (a .bjp chosen on the USB drive, through the
    /// page's Import button) and the sample-ID import of the ImportSampleInfo dialog (a .csv chosen
    /// on the USB drive, through the dialog's own steps). The device storage is a temporary folder.
    /// </summary>
    [TestClass]
    public class RunSetupUnitTest
    {
        private const string PROTOCOL_NAME = "Basic Incubation";

        private string m_root;
        private string m_previousRoot;
        private ProtocolFileManager m_previousManager;

        [TestInitialize]
        public void Setup()
        {
            m_previousRoot = AppSetting.AppRootFolder;
            m_previousManager = CoreIntergration.Instance.ProtocolFileManager;
            m_root = Path.Combine(Path.GetTempPath(), "RunSetupUnitTest");
            // The screens are built with the shipped settings; no loading dialog container exists
            // outside the program's window.
            new SettingLoader();
            CoreSetting.loadingDialog.name = string.Empty;
            AppSetting.AppRootFolder = m_root;
            // Only the files folder is emptied: the error logger keeps writing under the root (a
            // refused package is logged), and its folder vanishing makes the test host crash on Mono.
            if (Directory.Exists(m_root + "/Files"))
                Directory.Delete(m_root + "/Files", true);
            Directory.CreateDirectory(PathCollection.ProtocolFilesPath);
            Directory.CreateDirectory(PathCollection.TempPath);
        }

        [TestCleanup]
        public void Cleanup()
        {
            CoreIntergration.Instance.ProtocolFileManager = m_previousManager;
            AppSetting.AppRootFolder = m_previousRoot;
        }

        private static object CreatePage(string typeName)
        {
            return Activator.CreateInstance(typeof(CoreIntergration).Assembly.GetType(typeName), true);
        }

        private static object Call(object page, string method, params object[] args)
        {
            return page.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, args);
        }

        private static object Field(object page, string field)
        {
            return page.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
        }

        /// <summary>
        /// The protocol file manager the app creates at start, on a device that holds version 0.9 of
        /// the shipped protocol (selected); its own list check runs on a thread and is let end.
        /// </summary>
        private static ProtocolFileManager StartProtocolFileManager()
        {
            ProtocolDetails listed = new ProtocolDetails { Protocols = new List<Protocol>() };
            listed.Protocols.Add(new Protocol { ProtocolName = PROTOCOL_NAME, Application = "Sample Preparation", Version = new List<ProtocolVersion>
                { new ProtocolVersion { Version = "0.9", Selected = true, Path = "/Files/Protocols/Basic Incubation/Basic Incubation_v0.9.bjp" } } });
            Directory.CreateDirectory(Path.Combine(PathCollection.ProtocolFilesPath, PROTOCOL_NAME));
            File.Copy(Path.Combine(PathCollection.TemplateFolderPath, PROTOCOL_NAME + "_v1.0.bjp"), Path.Combine(PathCollection.ProtocolFilesPath, PROTOCOL_NAME + "/" + PROTOCOL_NAME + "_v0.9.bjp"));
            listed.Serialize(listed, PathCollection.SupportedProtocolListFilePath);
            ProtocolFileManager manager = new ProtocolFileManager();
            Thread.Sleep(200);
            for (int i = 0; i < 50 && manager.IsChecking; i++)
                Thread.Sleep(100);
            CoreIntergration.Instance.ProtocolFileManager = manager;
            return manager;
        }

        /// <summary>
        /// The ProtocolUpdate page built from its dialog file, with the file chosen in its file
        /// explorer and its Import button clicked; the import runs on the page's thread until the
        /// page hands its result back to this (the UI) thread. Returns the page's message.
        /// </summary>
        private static string ImportProtocol(string file)
        {
            SmoothListbox screen = StartUnitTest.LoadPage("ProtocolUpdate");
            LoadedCollection colControls = screen.CurrentLoadedControls;
            UIFileExplorer explorer = (UIFileExplorer)colControls["PanelFileExplorer"];
            explorer.Root = Path.GetDirectoryName(file);
            explorer.SelectedIndex = explorer.CurrentDirectoryContent.FindIndex(entry => entry.Path == file);
            Control import = colControls["btnImportProtocol"];
            AppBase page = (AppBase)screen.PluginClass;
            // The page hands its result to this thread through the button's window.
            IntPtr handle = import.Handle;
            page.GetType().GetField("m_message", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, null);
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(import, new object[] { EventArgs.Empty });
            // The page's thread sets its message and releases the component lock when it has
            // handed its result back (the result's message box needs the program's window, which
            // this test has not). The lock alone is not enough: an earlier import's thread may
            // release it late.
            for (DateTime end = DateTime.Now.AddSeconds(20); (page.ComponentLock || string.IsNullOrEmpty((string)Field(page, "m_message"))) && DateTime.Now < end; )
                Application.DoEvents();
            Assert.IsFalse(page.ComponentLock, "the import did not end");
            // The message box releases the lock before it fails; the page's thread then ends.
            for (DateTime end = DateTime.Now.AddMilliseconds(500); DateTime.Now < end; )
                Application.DoEvents();
            return (string)Field(page, "m_message");
        }

        /// <summary>
        /// The shipped package imports through the page's Import button: it is kept under the
        /// protocols folder by name and version and listed with its application and the list's
        /// storage-rooted path; being the newest version it becomes the selected one and the older
        /// version is deselected, in the list on disk too. A file that is not a signed package and
        /// a signed package whose content was changed are refused, and nothing is added.
        /// </summary>
        [TestMethod]
        public void ProtocolImportTest()
        {
            ProtocolFileManager manager = StartProtocolFileManager();
            string shipped = Path.Combine(PathCollection.TemplateFolderPath, PROTOCOL_NAME + "_v1.0.bjp");
            string usb = Path.Combine(m_root, "USB");
            Directory.CreateDirectory(usb);

            string package = Path.Combine(usb, PROTOCOL_NAME + "_v1.0.bjp");
            File.Copy(shipped, package, true);
            Assert.AreEqual("Successfully imported the .bjp file Basic Incubation_v1.0.", ImportProtocol(package));
            Assert.IsTrue(File.Exists(Path.Combine(PathCollection.ProtocolFilesPath, PROTOCOL_NAME + "/" + PROTOCOL_NAME + "_v1.0.bjp")));
            Protocol imported = manager.ProtocolDetails.Protocols.Find(p => p.ProtocolName == PROTOCOL_NAME);
            Assert.AreEqual("Sample Preparation", imported.Application);
            ProtocolVersion version = manager.GetSelectedProtocolVersion(PROTOCOL_NAME);
            Assert.AreEqual("1.0", version.Version);
            Assert.AreEqual("/Files/Protocols/Basic Incubation/Basic Incubation_v1.0.bjp", version.Path);
            List<ProtocolVersion> onDisk = new ProtocolDetails().Deserializer(PathCollection.SupportedProtocolListFilePath).Protocols[0].Version;
            Assert.AreEqual("0.9=False 1.0=True", string.Join(" ", onDisk.ConvertAll(v => v.Version + "=" + v.Selected)));

            string notAPackage = Path.Combine(usb, "Broken.bjp");
            File.WriteAllText(notAPackage, "not a package");
            StringAssert.Matches(ImportProtocol(notAPackage), new System.Text.RegularExpressions.Regex("^(Unable to unpack|.* does not exist in the BJP file)"));
            string tampered = Path.Combine(usb, "Tampered.bjp");
            File.WriteAllBytes(tampered, Tamper(File.ReadAllBytes(shipped)));
            StringAssert.Matches(ImportProtocol(tampered), new System.Text.RegularExpressions.Regex("^(Unable to unpack|.* does not exist in the BJP file)"));
            Assert.AreEqual(2, manager.ProtocolDetails.Protocols[0].Version.Count);
        }

        /// <summary>
        /// The Protocols page lists each protocol with its default version: a protocol none of
        /// whose versions is selected is listed with an empty version, and the protocols after it
        /// are listed too.
        /// </summary>
        [TestMethod]
        public void ProtocolWithoutSelectedVersionListedTest()
        {
            ProtocolFileManager manager = StartProtocolFileManager();
            manager.ProtocolDetails.Protocols[0].Version[0].Selected = false;
            manager.ProtocolDetails.Protocols[0].Version.Add(new ProtocolVersion { Version = "1.0", Selected = false });
            manager.ProtocolDetails.Protocols.Add(new Protocol { ProtocolName = "Other", Version = new List<ProtocolVersion>
                { new ProtocolVersion { Version = "2.0", Selected = true } } });
            SmoothListbox screen = StartUnitTest.LoadPage("Protocols");
            UIScrollTable table = (UIScrollTable)screen.CurrentLoadedControls["stProtocolsTable"];
            screen.PluginClass.GetType().GetField("stProtocolsTable", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(screen.PluginClass, table);
            Call(screen.PluginClass, "InitializeProtocolsList");
            Assert.AreEqual("Basic Incubation,;Other,2.0", string.Join(";", table.Items.ConvertAll(row => string.Join(",", row))));
        }

        /// <summary>
        /// The package with one byte of its signed content changed (the first file's XML declaration
        /// in its literal data, inside the compressed stream, compressed again), so only the
        /// signature can tell.
        /// </summary>
        private static byte[] Tamper(byte[] package)
        {
            PgpCompressedData compressed = (PgpCompressedData)new PgpObjectFactory(package).NextPgpObject();
            byte[] packets = Streams.ReadAll(compressed.GetDataStream());
            packets[System.Text.Encoding.GetEncoding("iso-8859-1").GetString(packets).IndexOf("<?xml") + 2] ^= 0x01;
            MemoryStream tampered = new MemoryStream();
            using (Stream output = new PgpCompressedDataGenerator(CompressionAlgorithmTag.ZLib).Open(tampered))
            {
                output.Write(packets, 0, packets.Length);
            }
            return tampered.ToArray();
        }

        /// <summary>
        /// ImportSampleInfo.Import_OnClick's steps: the chosen file is copied to the temp folder and
        /// read there. A file whose header names a sampleid column gives the run's IDs from that
        /// column; one without a sample-ID column is refused with its message.
        /// </summary>
        [TestMethod]
        public void SampleIdImportTest()
        {
            object dialog = CreatePage("Agilent.Instrumentation.Framework.Bluejay.RunSetup.ImportSampleInfo");
            dialog.GetType().GetField("m_sampleSize", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dialog, 4);

            string samples = Path.Combine(m_root, "samples.csv");
            File.WriteAllText(samples, "Well,SampleID\nA1,S-001\nA2,S-002\nA3,S-003\nA4,S-004\nA5,S-005\n");
            Assert.IsTrue((bool)Call(dialog, "CopySelectedFileToTempFolder", samples));
            Assert.IsTrue((bool)Call(dialog, "ReadSampleID", Field(dialog, "m_tempFilePath")));
            CollectionAssert.AreEqual(new string[] { "S-001", "S-002", "S-003", "S-004" }, (List<string>)Field(dialog, "m_sampleIDList"));

            string noHeader = Path.Combine(m_root, "wells.csv");
            File.WriteAllText(noHeader, "Well,Barcode\nA1,X1\nA2,X2\nA3,X3\nA4,X4\n");
            Assert.IsTrue((bool)Call(dialog, "CopySelectedFileToTempFolder", noHeader));
            Assert.IsFalse((bool)Call(dialog, "ReadSampleID", Field(dialog, "m_tempFilePath")));
            Assert.AreEqual("Cannot find sample id information from the file. Please choose another file", Field(dialog, "m_errorMessage"));
        }
    }
}
