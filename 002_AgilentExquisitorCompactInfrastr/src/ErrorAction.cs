/*
 * Names the responses that can be picked for an error, from ignoring or retrying to pausing,
 * stopping, or running a handler, script or dialog.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public enum ErrorAction
    {
        NotApplicable,
        Ignore,
        Retry,
        PauseProtocol,
        StopProtocol,
        RunErrorHandler,
        RunInterruptHandler,
        RunScript,
        ShowErrorDialog
    }
}
