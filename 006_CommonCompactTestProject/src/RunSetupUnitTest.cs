using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.Settings;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ProtocolDetails = Agilent.Instrumentation.Framework.Bluejay.Model.ProtocolDetails;
using Protocol = Agilent.Instrumentation.Framework.Bluejay.Model.Protocol;
using ProtocolVersion = Agilent.Instrumentation.Framework.Bluejay.Model.ProtocolVersion;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The protocol import of the ProtocolUpdate page (a .bjp chosen on the USB drive) and the
    /// sample-ID import of the ImportSampleInfo dialog (a .csv chosen on the USB drive), each
    /// through the page's own steps in the order its Import button runs them. The device storage
    /// is a temporary folder.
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
        /// The protocol file manager the app creates at start, on an empty protocol list; its own
        /// list check runs on a thread and is let end.
        /// </summary>
        private static ProtocolFileManager StartProtocolFileManager()
        {
            ProtocolDetails empty = new ProtocolDetails { Protocols = new List<Protocol>() };
            empty.Serialize(empty, PathCollection.SupportedProtocolListFilePath);
            ProtocolFileManager manager = new ProtocolFileManager();
            Thread.Sleep(200);
            for (int i = 0; i < 50 && manager.IsChecking; i++)
                Thread.Sleep(100);
            CoreIntergration.Instance.ProtocolFileManager = manager;
            return manager;
        }

        /// <summary>
        /// ProtocolUpdate.ImportProtocol's steps for one file: copy to the temp folder, unpack,
        /// verify, import. Returns the step that failed (or "imported") and the page's message.
        /// </summary>
        private static string ImportProtocol(string file, out string message)
        {
            object page = CreatePage("Agilent.Instrumentation.Framework.Bluejay.ProtocolUpdate.ProtocolUpdate");
            string result = "imported";
            foreach (string step in new string[] { "UnpackProtocolFile", "VerifySelectedProtocol", "ImportSelectedProtocol" })
            {
                if (step == "UnpackProtocolFile")
                    Assert.IsTrue((bool)Call(page, "CopySelectedFileToTempFolder", file));
                if (!(bool)Call(page, step))
                {
                    result = step;
                    break;
                }
            }
            message = (string)Field(page, "m_message");
            return result;
        }

        /// <summary>
        /// The shipped package imports: it is kept under the protocols folder by name and version and
        /// listed with its application and the list's storage-rooted path, selected as the only
        /// version. A file that is not a signed package is refused at verification with its message,
        /// and nothing is added.
        /// </summary>
        [TestMethod]
        public void ProtocolImportTest()
        {
            ProtocolFileManager manager = StartProtocolFileManager();

            string notAPackage = Path.Combine(m_root, "Broken.bjp");
            File.WriteAllText(notAPackage, "not a package");
            string message;
            Assert.AreEqual("VerifySelectedProtocol", ImportProtocol(notAPackage, out message));
            Assert.AreEqual("FileInfo.xml does not exist in the BJP file. Import a valid BJP file.", message);
            Assert.AreEqual(0, manager.ProtocolDetails.Protocols.Count);
            Assert.IsFalse(Directory.Exists(Path.Combine(PathCollection.ProtocolFilesPath, PROTOCOL_NAME)));

            Assert.AreEqual("imported", ImportProtocol(Path.Combine(PathCollection.TemplateFolderPath, PROTOCOL_NAME + "_v1.0.bjp"), out message));
            Assert.AreEqual("Successfully imported the .bjp file Basic Incubation_v1.0.", message);
            Assert.IsTrue(File.Exists(Path.Combine(PathCollection.ProtocolFilesPath, PROTOCOL_NAME + "/" + PROTOCOL_NAME + "_v1.0.bjp")));
            Protocol imported = manager.ProtocolDetails.Protocols.Find(p => p.ProtocolName == PROTOCOL_NAME);
            Assert.AreEqual("Sample Preparation", imported.Application);
            ProtocolVersion version = manager.GetSelectedProtocolVersion(PROTOCOL_NAME);
            Assert.AreEqual("1.0", version.Version);
            Assert.AreEqual("/Files/Protocols/Basic Incubation/Basic Incubation_v1.0.bjp", version.Path);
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
