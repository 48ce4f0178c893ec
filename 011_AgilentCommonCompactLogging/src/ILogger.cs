using System;
namespace Agilent.Common.Compact.Logging
{
    /// <summary>
    /// Interface used for logging information.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// This method will save a log event.
        /// </summary>
        /// <param name="message">Log message </param>
        void Log(string message);

        /// <summary>
        /// This method will save a log event.
        /// </summary>
        /// <param name="data">Log data</param>
        void Log(LogData data);

        /// <summary>
        /// This method will save an exception as log event
        /// </summary>
        /// <param name="ex">Exception to be logged.</param>
        void Log(Exception ex);

        /// <summary>
        /// Action called when the log is called with log data
        /// </summary>
        Action<LogData> LogData { get; set; }

        /// <summary>
        /// Action called when the log is called with just a string
        /// </summary>
        Action<string> LogMessage { get; set; }
    }
}
