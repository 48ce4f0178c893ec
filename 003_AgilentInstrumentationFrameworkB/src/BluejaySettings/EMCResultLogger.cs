/*
 * Wraps a directory, file name and message in a LogInfo and passes it to the inherited WriteLog.
 */
using Agilent.Instrumentation.Framework.Core.Logger;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    public class EMCResultLogger : DataLoggerBase
    {
        public EMCResultLogger(string logDirectory, string logFileName)
            : base(logDirectory, logFileName, true)
        {

        }

        /// <summary>
        /// Each call puts its own directory and file name into the LogInfo, apart from those given
        /// to the constructor.
        /// </summary>
        public void AddLog(string logDirectory, string logFileName, string message)
        {
            LogInfo info = new LogInfo();
            info.logDirectory = logDirectory;

            info.logFileName = logFileName;

            info.message = message;

            WriteLog(info);
        }


    }
}
