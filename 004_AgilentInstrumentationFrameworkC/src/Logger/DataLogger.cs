using Agilent.Instrumentation.Framework;
using Agilent.Instrumentation.Framework.Core;

namespace Agilent.Instrumentation.Framework.Core.Logger
{
    /// <summary>
    /// Specific Data Logger 
    /// - the implementation pump to the (abstract) DataLogger
    /// </summary>
    public class DataLogger : DataLoggerBase
    {
        /// <summary>
        /// Kept here as well as in the base so that AddLog and AddDebugLog can name the location
        /// explicitly on each write.
        /// </summary>
        string m_logDirectory;
        string m_logFileName;

        /// <summary>
        /// This constructor set up the directory and file where the logger will log to
        /// </summary>
        /// <param name="logDirectory">m_logDirectory</param>
        /// <param name="logFileName">The actual 'name of the file' we want to param log into.
        ///                     We doesnt provide the 'relative path' of this file tho</param>
        public DataLogger(string logDirectory, string logFileName, bool isUseQueue)
            : base(logDirectory, logFileName,isUseQueue)
        {
            this.m_logDirectory = logDirectory;
            this.m_logFileName = logFileName;
        }

        public string LogDirectory
        {
            get { return m_logDirectory; }
            private set { m_logDirectory = value; }
        }

        /// <summary>
        /// Writes to the location passed in, not to the one set in the constructor.
        /// </summary>
        public void AddDebugLogToSpecificLocation(string logDirectory, string logFileName, string message)
        {
            LogInfo tmp = new LogInfo();
            tmp.logDirectory = logDirectory;
            tmp.logFileName = logFileName;
            tmp.message = message;

            WriteLog(tmp);
        }

        public void AddLog(string message)
        {
            AddDebugLogToSpecificLocation(m_logDirectory, m_logFileName, message);
        }

        /// <summary>
        /// For example, ("Pump", "Start", "ok") is logged as "Pump|Start|ok".
        /// </summary>
        public void AddDebugLog(string className, string methodName, string message)
        {
            string log = string.Format("{0}|{1}|{2}", className, methodName, message);
            AddDebugLogToSpecificLocation(m_logDirectory, m_logFileName, log);
        }

    }
}
