using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Bluejay.PGP;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Utilities.IO;

namespace CommonCompactTestProject
{
    /// <summary>
    /// Tests of the application's settings side: protocol packages signed and verified through
    /// PGPHelper with the key pair embedded in the application assembly.
    /// </summary>
    [TestClass]
    public class AppSettingsUnitTest
    {
        private const string PROTOCOL_FILE = "Protocol/ProtocolDetails.xml";
        private const string PROTOCOL_TEXT = "<ProtocolDetails><Protocol Name=\"Test\" /></ProtocolDetails>";

        private Dictionary<string, string> m_unpackedFiles = new Dictionary<string, string>();

        /// <summary>
        /// Collects each file PGPHelper hands out, as ProtocolFileManager writes them to disk.
        /// </summary>
        private void OnCreateOutputStream(object sender, string fileName, DateTime timeStamp, ref Stream stream, ref bool freeOnExit)
        {
            stream = new UnpackedFileStream(m_unpackedFiles, fileName);
            freeOnExit = true;
        }

        private byte[] PackProtocol()
        {
            PGPHelper helper = new PGPHelper();
            MemoryStream package = null;
            helper.Pack(new Stream[] { new MemoryStream(Encoding.UTF8.GetBytes(PROTOCOL_TEXT)) }, new string[] { PROTOCOL_FILE }, "Test.bjp", ref package);
            helper.Dispose();
            return package.ToArray();
        }

        private bool UnpackProtocol(byte[] package)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bjp");
            File.WriteAllBytes(path, package);
            try
            {
                PGPHelper helper = new PGPHelper();
                helper.ReaderOnCreateOutputStream += OnCreateOutputStream;
                bool result = helper.Unpack(path);
                helper.Dispose();
                return result;
            }
            finally
            {
                File.Delete(path);
            }
        }

        [TestMethod]
        public void TestSignedProtocolPackageUnpacks()
        {
            Assert.IsTrue(UnpackProtocol(PackProtocol()));
            Assert.AreEqual(PROTOCOL_TEXT, m_unpackedFiles[PROTOCOL_FILE]);
        }

        [TestMethod]
        public void TestTamperedProtocolPackageIsRefused()
        {
            // Change the protocol text inside the signed package and compress it again, so only
            // the signature can tell.
            PgpCompressedData compressed = (PgpCompressedData)new PgpObjectFactory(PackProtocol()).NextPgpObject();
            byte[] packets = Streams.ReadAll(compressed.GetDataStream());
            string text = Encoding.GetEncoding("iso-8859-1").GetString(packets);
            packets[text.IndexOf("Test")] = (byte)'B';
            MemoryStream package = new MemoryStream();
            using (Stream output = new PgpCompressedDataGenerator(CompressionAlgorithmTag.ZLib).Open(package))
            {
                output.Write(packets, 0, packets.Length);
            }

            Assert.IsFalse(UnpackProtocol(package.ToArray()));
            Assert.AreEqual(0, m_unpackedFiles.Count);
        }

        /// <summary>
        /// Memory stream that records its text under the file name when the reader closes it.
        /// </summary>
        private class UnpackedFileStream : MemoryStream
        {
            private Dictionary<string, string> m_files;
            private string m_fileName;

            public UnpackedFileStream(Dictionary<string, string> files, string fileName)
            {
                m_files = files;
                m_fileName = fileName;
            }

            public override void Close()
            {
                m_files[m_fileName] = Encoding.UTF8.GetString(ToArray());
                base.Close();
            }
        }
    }
}
