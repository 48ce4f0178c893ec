/*
 * Sends debug messages either to a self-test log file or to the shared DebugLogger, depending on a
 * flag that a "SelfTest.EnableLogChanged" broker event switches. The constructor creates three
 * DataLogger instances and subscribes to that event. The handler stores the event's value in the
 * flag, and the AddDebugLog and specific-location methods read it on every call. IsLoggerEmpty
 * checks whether all three loggers have finished their queued writes.
 */
using System;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Bluejay;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    class LoggerManager
    {
        /// <summary>
        /// Starts false, so messages go to DebugLogger until the first enable event arrives.
        /// </summary>
        private bool m_isEnableLogForSelfTest = false;
        /// <summary>
        /// Used as the directory prefix in the specific-location methods while self-test logging is
        /// off.
        /// </summary>
        private string m_debugLogPath = DebugLogger.LOG_DIRECTORY;
        private DataLogger m_selfTestLogger, m_gantryCANLogger, m_commonCANLogger;
        static LoggerManager s_instance;
        
        /// <summary>
        /// Creates the instance on first access and returns the same object after that.
        /// </summary>
        public static LoggerManager Instance
        {
            get 
            {
                if (s_instance == null)
                    s_instance = new LoggerManager();

                return s_instance; 
            }
        }

        public LoggerManager()
        {
            // This logger's LogDirectory is also used as the prefix for the CAN logs while
            // self-test logging is on.
            m_selfTestLogger  = new DataLogger(Bluejay.BluejaySettings.PathCollection.SelfTestLogPath, "DebugLog.txt", true);
            
            #region Subscribe events...
            CEventBroker.getInstance().AddSubscription(
                "SelfTest.EnableLogChanged",
                this,
                new EventHandler(SelfTestEnableLogChanged),
                new Handlers.Background());
            #endregion

            // Both CAN loggers get the same directory and file here, but each call to the
            // specific-location methods gives its own target.
            m_gantryCANLogger = new DataLogger(m_debugLogPath, "AppDebugLogger.txt", true);
            m_commonCANLogger = new DataLogger(m_debugLogPath, "AppDebugLogger.txt", true);
        }

        private void SelfTestEnableLogChanged(object sender, EventArgs e)
        {
            // The cast with "as" yields null for any other EventArgs type, and the next line reads
            // EnableLog from it.
            SelfTestEnableLogChangedEvent evtSelfTestChanged = e as SelfTestEnableLogChangedEvent;
            m_isEnableLogForSelfTest = evtSelfTestChanged.EnableLog;
            DebugLogger.Instance.AddDebug("LoggerManager", "SelfTestEnableLogChanged", string.Format("receive event EnableLog = {0}", m_isEnableLogForSelfTest));
        }

        /// <summary>
        /// The flag is checked on each call, so switching it redirects the very next message.
        /// </summary>
        public void AddDebugLog(string message)
        {
            if (m_isEnableLogForSelfTest)
                m_selfTestLogger.AddLog(message);
            else
                DebugLogger.Instance.AddDebug(message);
        }

        public void AddDebugLog(string className, string methodName, string message)
        {
            if (m_isEnableLogForSelfTest)
                m_selfTestLogger.AddDebugLog(className, methodName, message);
            else
                DebugLogger.Instance.AddDebug(className, methodName, message);
        }

        public void AddDebugLogToSpecificLocation(string logDirectory, string fileName, string message)
        {
            if (m_isEnableLogForSelfTest)
            {
                // The prefix and logDirectory are joined with no separator. For example, a
                // LogDirectory of "D:\ST\" and "CAN\" give "D:\ST\CAN\", so the caller must supply
                // any separators.
                m_commonCANLogger.AddDebugLogToSpecificLocation(string.Format("{0}{1}", m_selfTestLogger.LogDirectory, logDirectory), fileName, message);
            }
            else
                m_commonCANLogger.AddDebugLogToSpecificLocation(string.Format("{0}{1}", m_debugLogPath, logDirectory), fileName, message);
        }

        public void AddGantryDebugLogToSpecificLocation(string logDirectory, string fileName, string message)
        {
            if (m_isEnableLogForSelfTest)
                m_gantryCANLogger.AddDebugLogToSpecificLocation(string.Format("{0}{1}", m_selfTestLogger.LogDirectory, logDirectory), fileName, message); //Adding the CAN log message into log file
            else
                m_gantryCANLogger.AddDebugLogToSpecificLocation(string.Format("{0}{1}", m_debugLogPath, logDirectory), fileName, message); //Adding the CAN log message into log file

        }
        
        /// <summary>
        /// Always writes to DebugLogger and ignores the self-test flag.
        /// </summary>
        public void AddToDebugLogger(string message)
        {
            DebugLogger.Instance.AddDebug(message);
        }

        public void AddToDebugLogger( string className, string methodName, string message)
        {
            DebugLogger.Instance.AddDebug(className, methodName, message);
        }

        /// <summary>
        /// Returns true only when all three queues are empty. If the gantry queue still holds one
        /// entry, the result is false whatever the others hold.
        /// </summary>
        public bool IsLoggerEmpty()
        {
            const bool LOGGER_STATUS = true;
            var gantryEmpty = LOGGER_STATUS == m_gantryCANLogger.IsQueueEmpty;
            var commonEmpty = LOGGER_STATUS == m_commonCANLogger.IsQueueEmpty;
            var selfTestEmpty = LOGGER_STATUS == m_selfTestLogger.IsQueueEmpty;

            return gantryEmpty && commonEmpty && selfTestEmpty;
        }
    }

}
