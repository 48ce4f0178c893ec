using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Core.Logger
{
    /// <summary>
    /// Logger for user activity
    /// </summary>
    public class EventLogger : DataLoggerBase
    {
        /// <summary>
        /// Public and writable, so code outside this class can replace or reset the instance that
        /// Instance returns.
        /// </summary>
        public static EventLogger mInstance = null;

        /// <summary>
        /// Return the singleton instance of the logger
        /// </summary>
        public static EventLogger Instance
        {
            get
            {
                if (mInstance == null)
                {
                    // Instance always uses this folder and file name. The public constructor still
                    // allows other locations.
                    string logDirectory = string.Format("{0}/EventLog", AppSetting.AppRootFolder);
                    mInstance = new EventLogger(logDirectory, "AppEventLogger.txt");
                }

                return mInstance;
            }
        }
        /// <summary>
        /// LOGGER TO LOG EVETBASED INFORMATION IN APPLICATION
        /// - THIS LOGGER IS EXTENDED FROM -> DATALOGGER IMPLEMENTATION
        /// </summary>
        public EventLogger(string logDirectory, string logFileName)
            : base(logDirectory, logFileName,false)
        {
        }

        #region "AddDebug Function"
        /// <summary>
        /// THIS ADD EVEN FOR EVEN BASED RECORDS.
        /// EVENT ARE BASICALLY -> ACTION INFO 
        ///                     -> KEY WHICH IS REQUIRED BY BUSINESS LOGICAL IS RECORDED HERE
        /// AVOID RECORD LOW LEVEL STUFF INTO EVENT LOGGER
        /// SINCE IT WILL JAM THE SYSTEM PERFORMANCE!
        /// </summary>
        /// <param name="username">THIS INFORMATION CAN BE OBTAINED THROUGH '.ToString() FUNCTION FROM CPERSONNEL CLASS</param>
        public void AddEvent(string username, string actionID, string actionName, string additionalInfo)
        {
            // For example, ("Guest", "0", "System clock initialized", "") is logged as
            // "Guest|0|System clock initialized|".
            string log = string.Format("{0}|{1}|{2}|{3}", username, actionID, actionName, additionalInfo);

            LogInfo tmp = new LogInfo();
            // Only the message is set. The directory and file name are left empty.
            tmp.logDirectory = string.Empty;
            tmp.logFileName = string.Empty;
            tmp.message = log;

            WriteLog(tmp);

        }
        #endregion
    }
}
