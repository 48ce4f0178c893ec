// Stand-in for SecureBlackbox's SBPGPStreams unit: the writer asks for a protected signing key's passphrase.
namespace SBPGPStreams
{
    /// <summary>
    /// Raised when the signing key is protected: the handler sets Passphrase, or Cancel to give up.
    /// </summary>
    public delegate void TSBPGPKeyPassphraseEvent(object Sender, SBPGPKeys.TElPGPSecretKey Key, ref string Passphrase, ref bool Cancel);
}
