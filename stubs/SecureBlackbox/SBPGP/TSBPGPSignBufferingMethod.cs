// Stand-in for SecureBlackbox's SBPGP unit: where TElPGPWriter keeps the data it signs.
namespace SBPGP
{
    /// <summary>
    /// How the writer buffers the data it signs.
    /// </summary>
    public enum TSBPGPSignBufferingMethod
    {
        /// <summary>Through a temporary stream.</summary>
        sbmTemporaryStream,
        /// <summary>In memory.</summary>
        sbmMemory
    }
}
