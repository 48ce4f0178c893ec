// Stand-in for SecureBlackbox's SBPGP.TElPGPReader: reads signed OpenPGP packages and hands each file
// on only after its signature verified against VerifyingKeys; BouncyCastle does the OpenPGP work.
using System;
using System.IO;
using Org.BouncyCastle.Bcpg.OpenPgp;
using SBPGPKeys;
using SBPGPStreams;

namespace SBPGP
{
    /// <summary>
    /// Verifies signed packages. Each file in a package is buffered until its signature has been
    /// checked, then written to the stream OnCreateOutputStream supplies, or to OutputStream.
    /// A file without a signature, a signer not in VerifyingKeys or a bad signature throws.
    /// </summary>
    public class TElPGPReader : IDisposable
    {
        /// <summary>Keys whose signatures are accepted.</summary>
        public TElPGPKeyring VerifyingKeys { get; set; }

        /// <summary>Where file content goes when OnCreateOutputStream supplies no stream.</summary>
        public Stream OutputStream { get; set; }

        /// <summary>Asks for the output stream of each verified file.</summary>
        public event TSBPGPCreateOutputStreamEvent OnCreateOutputStream;

        /// <summary>Reports the signatures checked over each file.</summary>
        public event TSBPGPSignaturesEvent OnSignatures;

        /// <summary>
        /// Reads the package from Source (Count bytes, or to its end when Count is 0), verifies it and
        /// writes out its files. Encrypted packages are refused: this reader has no decrypting keys.
        /// </summary>
        public void DecryptAndVerify(Stream Source, long Count)
        {
            Stream input = Source;
            if (Count > 0)
            {
                byte[] data = new byte[Count];
                int total = 0;
                int read;
                while (total < Count && (read = Source.Read(data, total, (int)(Count - total))) > 0)
                {
                    total += read;
                }
                input = new MemoryStream(data, 0, total);
            }
            int files = ReadPackets(new PgpObjectFactory(PgpUtilities.GetDecoderStream(input)));
            if (files == 0)
            {
                throw new PgpException("The package holds no signed data");
            }
        }

        /// <summary>
        /// Nothing is held between calls.
        /// </summary>
        public void Dispose()
        {
        }

        private int ReadPackets(PgpObjectFactory factory)
        {
            int files = 0;
            PgpOnePassSignatureList pending = null;
            MemoryStream content = null;
            PgpLiteralData literal = null;
            PgpObject packet;
            while ((packet = factory.NextPgpObject()) != null)
            {
                if (packet is PgpCompressedData)
                {
                    // A compressed packet holds the rest of the message, and reading it to its end may
                    // close the source, so nothing is read after it.
                    files += ReadPackets(new PgpObjectFactory(((PgpCompressedData)packet).GetDataStream()));
                    break;
                }
                else if (packet is PgpEncryptedDataList)
                {
                    throw new PgpException("The package is encrypted and no decrypting key is set");
                }
                else if (packet is PgpOnePassSignatureList)
                {
                    pending = (PgpOnePassSignatureList)packet;
                    for (int i = 0; i < pending.Count; i++)
                    {
                        pending[i].InitVerify(GetVerifyingKey(pending[i].KeyId));
                    }
                }
                else if (packet is PgpLiteralData)
                {
                    literal = (PgpLiteralData)packet;
                    if (pending == null)
                    {
                        throw new PgpException("File " + literal.FileName + " is not signed");
                    }
                    content = new MemoryStream();
                    Stream data = literal.GetInputStream();
                    byte[] buffer = new byte[4096];
                    int read;
                    while ((read = data.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < pending.Count; i++)
                        {
                            pending[i].Update(buffer, 0, read);
                        }
                        content.Write(buffer, 0, read);
                    }
                }
                else if (packet is PgpSignatureList)
                {
                    PgpSignatureList signatures = (PgpSignatureList)packet;
                    if (content == null || signatures.Count < pending.Count)
                    {
                        throw new PgpException("Signature without signed data");
                    }
                    Verify(pending, signatures, literal.FileName);
                    WriteOut(literal.FileName, literal.ModificationTime, content);
                    files++;
                    pending = null;
                    content = null;
                }
            }
            if (content != null)
            {
                throw new PgpException("File " + literal.FileName + " has no signature");
            }
            return files;
        }

        private Org.BouncyCastle.Bcpg.OpenPgp.PgpPublicKey GetVerifyingKey(long keyId)
        {
            PgpPublicKey key = (VerifyingKeys == null) ? null : VerifyingKeys.FindPublicKey(keyId);
            if (key == null)
            {
                throw new PgpException("No verifying key for signer " + keyId.ToString("X16"));
            }
            return key;
        }

        private void Verify(PgpOnePassSignatureList pending, PgpSignatureList signatures, string fileName)
        {
            // One-pass signature packets are nested, so the last one matches the first signature.
            long[] keyIds = new long[pending.Count];
            bool[] validities = new bool[pending.Count];
            for (int i = 0; i < pending.Count; i++)
            {
                keyIds[i] = pending[i].KeyId;
                validities[i] = pending[i].Verify(signatures[pending.Count - 1 - i]);
            }
            if (OnSignatures != null)
            {
                OnSignatures(this, keyIds, validities);
            }
            foreach (bool valid in validities)
            {
                if (!valid)
                {
                    throw new PgpException("Signature over " + fileName + " is not valid");
                }
            }
        }

        private void WriteOut(string fileName, DateTime timeStamp, MemoryStream content)
        {
            Stream output = OutputStream;
            bool freeOnExit = false;
            if (OnCreateOutputStream != null)
            {
                OnCreateOutputStream(this, fileName, timeStamp, ref output, ref freeOnExit);
            }
            if (output == null)
            {
                return;
            }
            content.WriteTo(output);
            output.Flush();
            if (freeOnExit)
            {
                output.Close();
            }
        }
    }
}
