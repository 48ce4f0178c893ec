// Stand-in for SecureBlackbox's SBPGPKeys.TElPGPSecretKey: one OpenPGP secret key (BouncyCastle PgpSecretKey).
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace SBPGPKeys
{
    /// <summary>
    /// A secret key held by a TElPGPKeyring.
    /// </summary>
    public class TElPGPSecretKey
    {
        internal TElPGPSecretKey(PgpSecretKey key)
        {
            Key = key;
        }

        internal PgpSecretKey Key { get; private set; }

        /// <summary>
        /// The OpenPGP key id.
        /// </summary>
        public long KeyID
        {
            get { return Key.KeyId; }
        }
    }
}
