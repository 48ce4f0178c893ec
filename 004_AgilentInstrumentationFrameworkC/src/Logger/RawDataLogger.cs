using Agilent.Instrumentation.Framework;
using Agilent.Instrumentation.Framework.Core.Settings;


namespace Agilent.Instrumentation.Framework.Core.Logger
{
    /// <summary>
    /// DATA LOGGER BASED ON THE BASE CLASS -> DATALOGGER
    /// - THIS CLASS IS USED TO LOG RAW DATA
    /// - SUCH DATA ARE COMING IN FROM EXTERNAL SOURCES 
    /// </summary>
    public class RawDataLogger : DataLoggerBase
    {
        /// <summary>
        /// Fixed for the life of the process. The folder is computed from AppSetting.AppRootFolder
        /// when the type is first used.
        /// </summary>
        static readonly string LOG_DIRECTORY = string.Format("{0}/RawDataLog", AppSetting.AppRootFolder);
        static readonly string LOG_FILE_NAME = "RawDataLogger.txt";
        static RawDataLogger mInstance = null;

        /// <summary>
        /// Return the singleton instance of the logger
        /// </summary>
        public static RawDataLogger Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new RawDataLogger(LOG_DIRECTORY, LOG_FILE_NAME);
                }

                return mInstance;
            }
        }

        /// <summary>
        /// Uses the queued path (true), like DebugLogger. EventLogger and ErrorLogger pass false.
        /// </summary>
        public RawDataLogger(string logDirectory, string logFileName)
            : base(logDirectory, logFileName,true)
        {
        }

        /// <summary>
        /// Add to the designated log in the designated path
        /// </summary>
        /// <param name="logDirectory"></param>
        /// <param name="logFileName"></param>
        /// <param name="message"></param>
        public void AddLog(string logDirectory, string logFileName, string message)
        {
            LogInfo tmp = new LogInfo();
            tmp.logDirectory = logDirectory;
            tmp.logFileName = logFileName;
            tmp.message = message;

            WriteLog(tmp);
        }

        /// <summary>
        /// Add to the data log in the default path
        /// </summary>
        /// <param name="message"></param>
        public void AddLog(string message)
        {
            // The message is logged as given, with no separators added.
            AddLog(LOG_DIRECTORY, LOG_FILE_NAME, message);
            
        }
    }
}
