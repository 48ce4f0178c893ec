/*
 * Signs files into packed form, and decrypts and verifies packed files, using a public and a
 * secret keyring read from resources embedded in the executing assembly. The constructor loads the
 * keyrings first. It then sets the writer to sign with the first secret key and the reader to
 * verify against the whole keyring. Pack writes to a file or to a new memory stream. Two Unpack
 * overloads report failures and return false, while the three-argument one lets them reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using SBPGP;
using SBPGPKeys;
using SBPGPStreams;

namespace Agilent.Instrumentation.Framework.Bluejay.PGP
{
    public class PGPHelper
    {
        /// <summary>
        /// Resource names start with this namespace, giving
        /// "Agilent.Instrumentation.Framework.Bluejay.PGP.public.pgp" and the matching
        /// ".secret.pgp", and the key files must be embedded under exactly these names.
        /// </summary>
        private readonly string PUBLIC_KEY_NAME = typeof(PGPHelper).Namespace + ".public.pgp";
        private readonly string SECRET_KEY_NAME = typeof(PGPHelper).Namespace + ".secret.pgp";
        private TElPGPKeyring keyring = new TElPGPKeyring();
        private TElPGPReader pgpReader = new TElPGPReader();
        private TElPGPWriter pgpWriter = new TElPGPWriter();
        private TElPGPKeyring secKeyring = new TElPGPKeyring();

        #region Fields

        #endregion


        #region Constructors

        public PGPHelper()
        {
            LoadKeyringPair();
            InitPGPWriter();
            InitPGPReader();
        }

        #endregion


        #region Private methods

        /// <summary>
        /// GetManifestResourceStream returns null for a missing resource, so both key files must be
        /// embedded under these names or the constructor cannot finish.
        /// </summary>
        private void LoadKeyringPair()
        {
            var emb = System.Reflection.Assembly.GetExecutingAssembly();
            var pubKeyStream = emb.GetManifestResourceStream(PUBLIC_KEY_NAME);
            var secKeyStream = emb.GetManifestResourceStream(SECRET_KEY_NAME);
            this.keyring.Load(pubKeyStream, secKeyStream, true);
            pubKeyStream.Close();
            secKeyStream.Close();

            // Only the secret key at index 0 is copied, so the keyring must hold at least one
            // secret key, and only that first one is used for signing.
            this.secKeyring.AddSecretKey(this.keyring.get_SecretKeys(0));
        }

        private void InitPGPWriter()
        {
            this.pgpWriter.Compress = true;
            this.pgpWriter.CompressionAlgorithm = 2;
            this.pgpWriter.CompressionLevel = 9;
            // Needs LoadKeyringPair to have run, since secKeyring is empty until the secret key is
            // copied into it.
            this.pgpWriter.SigningKeys = this.secKeyring;
            this.pgpWriter.SignBufferingMethod = TSBPGPSignBufferingMethod.sbmTemporaryStream;
        }


        private void InitPGPReader()
        {
            this.pgpReader.VerifyingKeys = this.keyring;
        }

        #endregion

        #region Public methods
        public void Pack(string sourceFile, string destFile, bool detached)
        {
            this.pgpWriter.SignFile(sourceFile, destFile, detached);
        }

        /// <summary>
        /// Streams and names pair by position, so streams[i] is stored as filename[i]. The file at
        /// path is created or overwritten, and path is also the output name passed to SignFiles.
        /// </summary>
        public void Pack(Stream[] streams, string[] filename, string path)
        {
            SBStringList.TElStringList filenamesList = new SBStringList.TElStringList();
            System.Collections.ArrayList streamsList = new System.Collections.ArrayList();

            filenamesList.AddRange(filename);
            streamsList.AddRange(streams);

            FileStream fileStream = new FileStream(path, FileMode.Create);

            this.pgpWriter.SignFiles(filenamesList, streamsList, path, fileStream);

            fileStream.Close();
        }

	// Pack files and write to memory stream
        // streamName is the path/file name of the output to refer to in protocol schema
        public void Pack(Stream[] streams, string[] filename, string streamName, ref MemoryStream outStream)
        {
            // The caller's outStream is replaced by a new MemoryStream that receives the signed
            // output, and any stream it held before is not written to.
            SBStringList.TElStringList filenamesList = new SBStringList.TElStringList();
            System.Collections.ArrayList streamsList = new System.Collections.ArrayList();

            filenamesList.AddRange(filename);
            streamsList.AddRange(streams);

            outStream = new MemoryStream();

            this.pgpWriter.SignFiles(filenamesList, streamsList, streamName, outStream);
        }

        /// <summary>
        /// The file stream is closed whether DecryptAndVerify succeeds or throws. Where the
        /// decrypted content goes depends on the reader's settings and on any
        /// ReaderOnCreateOutputStream handlers.
        /// </summary>
        public bool Unpack(string path)
        {
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                this.pgpReader.DecryptAndVerify(fileStream, 0L);
                fileStream.Close();
                fileStream.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                HandleException.Process("PGPHelper.cs - Unpack(path) - Unpack file unsuccessful: " + ex.Message);
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
                return false;
            }
        }

        /// <summary>
        /// inStream stays the caller's to close.
        /// </summary>
        public bool Unpack(Stream inStream)
        {
            try
            {
                this.pgpReader.DecryptAndVerify(inStream, 0L);
                return true;
            }
            catch (Exception ex)
            {
                HandleException.Process("PGPHelper.cs - Unpack(stream) - Unpack file unsuccessful: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Decrypts path into a new file at outpath and lets exceptions reach the caller. With
        /// removeTempFile set and path present, path is deleted and outpath is renamed to it, so
        /// the decrypted file takes the packed file's name. Otherwise both files remain.
        /// </summary>
        public void Unpack(string path, string outpath, bool removeTempFile)
        {
            FileStream fileStream = new FileStream(path, FileMode.Open);
            this.pgpReader.OutputStream = new FileStream(outpath, FileMode.Create);
            this.pgpReader.DecryptAndVerify(fileStream, 0L);
            fileStream.Close();
            this.pgpReader.OutputStream.Close();
            if (removeTempFile)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    File.Move(outpath, path);
                }
            }
        }

        public void Dispose()
        {
            if (this.pgpReader != null) this.pgpReader.Dispose();
            if (this.pgpWriter != null) this.pgpWriter.Dispose();
            if (this.secKeyring != null) this.secKeyring.Dispose();
            if (this.keyring != null) this.keyring.Dispose();
        }

        #endregion

        #region Events

        /// <summary>
        /// These events attach handlers straight to the writer or reader, so the handlers fire
        /// during the Pack or Unpack call that raises them.
        /// </summary>
        public event SBPGPStreams.TSBPGPKeyPassphraseEvent WriterOnKeyPassphrase
        {
            add { this.pgpWriter.OnKeyPassphrase += value; }
            remove { this.pgpWriter.OnKeyPassphrase -= value; }
        }

        public event SBPGP.TSBPGPCreateOutputStreamEvent ReaderOnCreateOutputStream
        {
            add { this.pgpReader.OnCreateOutputStream += value; }
            remove { this.pgpReader.OnCreateOutputStream -= value; }
        }

        public event SBPGPStreams.TSBPGPSignaturesEvent ReaderOnSignatures
        {
            add { this.pgpReader.OnSignatures += value; }
            remove { this.pgpReader.OnSignatures -= value; }
        } 

        #endregion
    }
}
