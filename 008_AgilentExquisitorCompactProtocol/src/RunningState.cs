/*
 * States of a run, including pauses and waits for user input or an error dialog.
 */
namespace Agilent.Exquisitor.Compact.ProtocolServices
{
    public enum RunningState
    {
        Idle,
        Running,
        Pause,
        WaitUserInput,
        WaitErrorDialog,
        ErrorHandlerAborted
    }
}
