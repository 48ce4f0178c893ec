/*
 * Outcome of a run, with each value numbered explicitly starting from Passed as zero.
 */
namespace Agilent.Exquisitor.Compact.ProtocolServices
{
    public enum Result
    {
        Passed = 0,
        Failed = 1,
        Aborted = 2,
        AbortedByUser = 3,
        FatalError = 4
    }
}
