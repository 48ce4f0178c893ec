// Stand-in for SecureBlackbox's SBPGP.TElPGPWriter: signs files into OpenPGP packages (one-pass
// signature, literal data and signature per file, optionally inside one compressed packet), with
// BouncyCastle doing the OpenPGP work.
using System;
using System.Collections;
using System.IO;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using SBPGPKeys;
using SBPGPStreams;
using SBStringList;

namespace SBPGP
{
    /// <summary>
    /// Writes signed OpenPGP packages with the first secret key of SigningKeys.
    /// </summary>
    public class TElPGPWriter : IDisposable
    {
        /// <summary>Wrap the signed files in a compressed packet.</summary>
        public bool Compress { get; set; }

        /// <summary>OpenPGP compression algorithm id (1 ZIP, 2 ZLIB, 3 BZIP2).</summary>
        public int CompressionAlgorithm { get; set; } = 2;

        /// <summary>Compression level, 1 (fastest) to 9 (smallest).</summary>
        public int CompressionLevel { get; set; } = 6;

        /// <summary>Keys to sign with; the first secret key signs.</summary>
        public TElPGPKeyring SigningKeys { get; set; }

        /// <summary>Where the signed data is buffered; the data is always streamed here.</summary>
        public TSBPGPSignBufferingMethod SignBufferingMethod { get; set; }

        /// <summary>Asks for the signing key's passphrase when the key is protected.</summary>
        public event TSBPGPKeyPassphraseEvent OnKeyPassphrase;

        /// <summary>
        /// Signs SourceFile into DestFile: with Detached, DestFile gets the signature alone, otherwise
        /// the package holding the file and its signature.
        /// </summary>
        public void SignFile(string SourceFile, string DestFile, bool Detached)
        {
            using (FileStream source = new FileStream(SourceFile, FileMode.Open, FileAccess.Read))
            using (FileStream dest = new FileStream(DestFile, FileMode.Create))
            {
                if (Detached)
                {
                    PgpSignatureGenerator generator = CreateSignatureGenerator();
                    Copy(source, null, generator);
                    generator.Generate().Encode(dest);
                }
                else
                {
                    WritePackage(new string[] { Path.GetFileName(SourceFile) }, new Stream[] { source },
                        new DateTime[] { File.GetLastWriteTimeUtc(SourceFile) }, dest);
                }
            }
        }

        /// <summary>
        /// Signs each stream of Streams, under the file name at the same position of Filenames, into one
        /// package written to OutputStream. Filename names the package itself and is not stored.
        /// </summary>
        public void SignFiles(TElStringList Filenames, ArrayList Streams, string Filename, Stream OutputStream)
        {
            if (Filenames.Count != Streams.Count)
            {
                throw new ArgumentException("Filenames and Streams differ in length");
            }
            string[] names = new string[Filenames.Count];
            Stream[] streams = new Stream[Streams.Count];
            DateTime[] times = new DateTime[Streams.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = (string)Filenames[i];
                streams[i] = (Stream)Streams[i];
                times[i] = DateTime.UtcNow;
            }
            WritePackage(names, streams, times, OutputStream);
        }

        /// <summary>
        /// Nothing is held between calls.
        /// </summary>
        public void Dispose()
        {
        }

        private void WritePackage(string[] names, Stream[] streams, DateTime[] times, Stream output)
        {
            Stream packets = output;
            PgpCompressedDataGenerator compressor = null;
            if (Compress)
            {
                compressor = new PgpCompressedDataGenerator((CompressionAlgorithmTag)CompressionAlgorithm, CompressionLevel);
                packets = compressor.Open(output);
            }
            for (int i = 0; i < names.Length; i++)
            {
                PgpSignatureGenerator generator = CreateSignatureGenerator();
                generator.GenerateOnePassVersion(false).Encode(packets);
                PgpLiteralDataGenerator literal = new PgpLiteralDataGenerator();
                using (Stream literalStream = literal.Open(packets, PgpLiteralData.Binary, names[i], times[i], new byte[4096]))
                {
                    Copy(streams[i], literalStream, generator);
                }
                generator.Generate().Encode(packets);
            }
            if (compressor != null)
            {
                packets.Dispose();
            }
            output.Flush();
        }

        private PgpSignatureGenerator CreateSignatureGenerator()
        {
            if (SigningKeys == null || SigningKeys.SecretCount == 0)
            {
                throw new PgpException("No signing key set");
            }
            TElPGPSecretKey key = SigningKeys.get_SecretKeys(0);
            PgpSignatureGenerator generator = new PgpSignatureGenerator(key.Key.PublicKey.Algorithm, HashAlgorithmTag.Sha256);
            generator.InitSign(PgpSignature.BinaryDocument, ExtractPrivateKey(key));
            return generator;
        }

        private PgpPrivateKey ExtractPrivateKey(TElPGPSecretKey key)
        {
            if (!key.Key.IsPrivateKeyEmpty && key.Key.KeyEncryptionAlgorithm == SymmetricKeyAlgorithmTag.Null)
            {
                return key.Key.ExtractPrivateKey(new char[0]);
            }
            string passphrase = null;
            bool cancel = (OnKeyPassphrase == null);
            if (!cancel)
            {
                OnKeyPassphrase(this, key, ref passphrase, ref cancel);
            }
            if (cancel || passphrase == null)
            {
                throw new PgpException("No passphrase for the signing key");
            }
            return key.Key.ExtractPrivateKey(passphrase.ToCharArray());
        }

        private static void Copy(Stream source, Stream dest, PgpSignatureGenerator generator)
        {
            byte[] buffer = new byte[4096];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                generator.Update(buffer, 0, read);
                if (dest != null)
                {
                    dest.Write(buffer, 0, read);
                }
            }
        }
    }
}
