/*
 * Writes memory log messages through DataLoggerBase, which is built with MemoryLogPath and
 * "MemoryLogger.txt". Each AddLog call packs a directory, file name and message into a LogInfo and
 * passes it to WriteLog. The single-argument overload fills in the default path and file name.
 */
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Bluejay;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    public class MemoryLogger : DataLoggerBase
    {
        static readonly string s_logFileName = "MemoryLogger.txt";

        public MemoryLogger() 
            : base(BluejaySettings.PathCollection.MemoryLogPath, s_logFileName, true)
        {   
        }

        public void AddLog(string logDirectory, string logFileName, string message)
        {
            LogInfo logInfo = new LogInfo();
            logInfo.logDirectory = logDirectory;
            logInfo.logFileName = logFileName;
            logInfo.message = message;
            WriteLog(logInfo);
        }

        public void AddLog(string message)
        {
            AddLog(BluejaySettings.PathCollection.MemoryLogPath, MemoryLogger.s_logFileName, message);
        }

    }
}
