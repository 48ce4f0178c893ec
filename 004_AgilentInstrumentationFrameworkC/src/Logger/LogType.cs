namespace Agilent.Instrumentation.Framework.Core.Logger
{
    /// <summary>
    /// Kind of entry ErrorLogger.AddError writes. Every kind is written to the log file; only
    /// HardwareErr entries are listed and published.
    /// </summary>
    public enum LogType
    {
        AppErr,
        HardwareErr,
        Hardware,
        Error,
        Fatal,
        Trap,
        Setup,
        Software,
        General,
        LogOnly,
        LogFileWithoutPopup,
        PROTECTED,
        Permanent,
        RECOVERABLE
    }
}
