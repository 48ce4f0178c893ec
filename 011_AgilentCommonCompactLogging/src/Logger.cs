using System;

namespace Agilent.Common.Compact.Logging
{
    /// <summary>
    /// Singleton logger used for logging information.
    /// </summary>
    public class Logger : ILogger
    {
        /// <summary>
        /// Volatile so a thread reading outside the lock never sees a reference to a Logger that is
        /// not fully constructed.
        /// </summary>
        private static volatile Logger s_instance; //singleton instance
        private static readonly object s_syncObject = new object();

        /// <summary>
        /// Private so Instance is the only way to get a Logger.
        /// </summary>
        private Logger() { }

        /// <summary>
        /// Singleton instance of the logger.
        /// </summary>
        public static Logger Instance
        {
            get
            {
                // Checking first without the lock skips locking on every call once the instance
                // exists; the second check inside the lock stops two threads that both saw null
                // from creating two loggers.
                if (s_instance == null)
                {
                    lock (s_syncObject)
                    {
                        if (s_instance == null)
                            s_instance = new Logger();
                    }
                }

                return s_instance;
            }
        }

        /// <summary>
        /// This method will save a log event.
        /// </summary>
        /// <param name="message"></param>
        public void Log(string message)
        {
            OnLogMessage(message);
        }

        /// <summary>
        /// This method will save a log event.
        /// </summary>
        /// <param name="data"></param>
        public void Log(LogData data)
        {
            OnLogMessage(data);
        }

        /// <summary>
        /// This method will save a log event.
        /// </summary>
        /// <param name="ex"></param>
        public void Log(Exception ex)
        {
            // Throws NullReferenceException when ex is null. StackTrace is null for an exception
            // that was never thrown.
            Log(new LogData()
            {
                TimeStamp = DateTime.Now,
                Class = LogDataType.Error,
                Description = ex.Message,
                StackTrace = ex.StackTrace
            });

        }

        /// <summary>
        /// Action called when the log is called with log data
        /// </summary>
        public Action<LogData> LogData { get; set; }
        /// <summary>
        /// Action called when the log is called with just a string
        /// </summary>
        public Action<string> LogMessage { get; set; }

        private void OnLogMessage(LogData data)
        {
            // Reads the property twice, so a handler cleared on another thread between the check
            // and the call gives a NullReferenceException. With no handler attached, the entry is
            // dropped without error.
            if (LogData != null)
                LogData(data);
        }

        private void OnLogMessage(string message)
        {
            if (LogMessage != null)
                LogMessage(message);
        }
    }
}
