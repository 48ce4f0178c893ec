/*
 * Outcomes an operation can end with: success, abort, ignore, failed retries, or errors.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public enum OperationResult
    {
        Success,
        Aborted,
        Ignored,
        RetryFailed,
        LookupErrorLibrary,
        SystemError
    }
}
