/*
 * Writes free-form debug text through the base logger, always to one fixed directory under the
 * application root and one fixed file name. A lazily created shared instance is reached through
 * Instance, and every AddDebug overload ends in AddDebugLog, which wraps directory, file and
 * message in a LogInfo and hands it to WriteLog.
 */
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Core.Logger
{
    /// <summary>
    /// Log for FOR DEBUG PURPOSES ONLY
    /// </summary>
    public class DebugLogger : DataLoggerBase
    {
        public static readonly string LOG_DIRECTORY = string.Format("{0}/DebugLog", AppSetting.AppRootFolder);
        static readonly string LOG_FILE_NAME = "AppDebugLogger.txt";
        static DebugLogger mInstance = null;

        /// <summary>
        /// Return the singleton instance of the logger
        /// </summary>
        public static DebugLogger Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new DebugLogger(LOG_DIRECTORY, LOG_FILE_NAME);
                }

                return mInstance;
            }
        }

        /// <summary>
        /// Passes true as the third base-constructor argument, where ErrorLogger passes false.
        /// </summary>
        public DebugLogger(string logDirectory, string logFileName)
            : base(logDirectory, logFileName, true)
        {
        }

        #region "AddDebug Function"
        public void AddDebug(string className, string methodName, string message)
        {
            // Joins the parts with '|', so ("Main", "Init", "done") becomes "Main|Init|done".
            string log = string.Format("{0}|{1}|{2}", className, methodName, message);
            AddDebugLog(LOG_DIRECTORY, LOG_FILE_NAME, log);
        }

        public void AddDebug(string username, string ActionID, string ActionName, string AdditionalInfo)
        {
            // The username is dropped, and the other three fill the class, method and message
            // slots.
            AddDebug (ActionID , ActionName , AdditionalInfo) ;
        }

        public void AddDebugLog(string logDirectory, string logFileName, string message)
        {
            LogInfo tmp = new LogInfo();
            tmp.logDirectory = logDirectory;
            tmp.logFileName = logFileName;
            tmp.message = message;

            WriteLog(tmp);
        }

        public void AddDebug( string message)
        {
            AddDebugLog(LOG_DIRECTORY, LOG_FILE_NAME, message);
        }
        #endregion
    }
}
