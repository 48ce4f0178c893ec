// Stand-in for SecureBlackbox's SBPGPKeys.TElPGPKeyring: public and secret OpenPGP keys loaded from
// streams (binary or armoured), read by BouncyCastle.
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace SBPGPKeys
{
    /// <summary>
    /// A set of public and secret keys; readers verify with its public keys (the public halves of its
    /// secret keys included) and writers sign with its first secret key.
    /// </summary>
    public class TElPGPKeyring : IDisposable
    {
        private List<PgpPublicKey> m_PublicKeys = new List<PgpPublicKey>();
        private List<TElPGPSecretKey> m_SecretKeys = new List<TElPGPSecretKey>();

        /// <summary>
        /// Adds the keys read from the public and secret keyring streams (either may be null);
        /// Clear first drops the keys already held.
        /// </summary>
        public void Load(Stream PublicKeys, Stream SecretKeys, bool Clear)
        {
            if (PublicKeys == null && SecretKeys == null)
            {
                throw new ArgumentNullException("PublicKeys", "No keyring stream to load");
            }
            if (Clear)
            {
                m_PublicKeys.Clear();
                m_SecretKeys.Clear();
            }
            if (PublicKeys != null)
            {
                PgpPublicKeyRingBundle bundle = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(PublicKeys));
                foreach (PgpPublicKeyRing ring in bundle.GetKeyRings())
                {
                    m_PublicKeys.AddRange(ring.GetPublicKeys());
                }
            }
            if (SecretKeys != null)
            {
                PgpSecretKeyRingBundle bundle = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(SecretKeys));
                foreach (PgpSecretKeyRing ring in bundle.GetKeyRings())
                {
                    foreach (PgpSecretKey key in ring.GetSecretKeys())
                    {
                        m_SecretKeys.Add(new TElPGPSecretKey(key));
                    }
                }
            }
        }

        /// <summary>
        /// The secret key at index, in load order.
        /// </summary>
        public TElPGPSecretKey get_SecretKeys(int index)
        {
            return m_SecretKeys[index];
        }

        /// <summary>
        /// Number of secret keys held.
        /// </summary>
        public int SecretCount
        {
            get { return m_SecretKeys.Count; }
        }

        /// <summary>
        /// Adds a secret key (from another keyring) and returns its index.
        /// </summary>
        public int AddSecretKey(TElPGPSecretKey Key)
        {
            m_SecretKeys.Add(Key);
            return m_SecretKeys.Count - 1;
        }

        /// <summary>
        /// The public key with keyId, from the public keys or the public halves of the secret keys;
        /// null when this keyring holds none.
        /// </summary>
        internal PgpPublicKey FindPublicKey(long keyId)
        {
            foreach (PgpPublicKey key in m_PublicKeys)
            {
                if (key.KeyId == keyId)
                {
                    return key;
                }
            }
            foreach (TElPGPSecretKey key in m_SecretKeys)
            {
                if (key.KeyID == keyId)
                {
                    return key.Key.PublicKey;
                }
            }
            return null;
        }

        /// <summary>
        /// Drops every key held.
        /// </summary>
        public void Dispose()
        {
            m_PublicKeys.Clear();
            m_SecretKeys.Clear();
        }
    }
}
