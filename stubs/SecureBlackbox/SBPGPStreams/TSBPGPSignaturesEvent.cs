// Stand-in for SecureBlackbox's SBPGPStreams unit: the reader reports the signatures it checked.
namespace SBPGPStreams
{
    /// <summary>
    /// Raised by TElPGPReader after checking the signatures over one file: the signers' key ids and
    /// whether each signature is valid.
    /// </summary>
    public delegate void TSBPGPSignaturesEvent(object Sender, long[] KeyIDs, bool[] Validities);
}
