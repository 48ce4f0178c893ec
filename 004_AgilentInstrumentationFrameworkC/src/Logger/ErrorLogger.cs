/*
 * Records errors both as '|'-joined lines written through the base logger and, for hardware
 * errors, as AppError entries in an in-memory list. The AddError overloads funnel into the LogType
 * overload, and a numeric ID from 1 to 7999 counts as a hardware error, anything else as an
 * application error. Each hardware entry that is added raises OnErrorOccured with an ErrorInfo,
 * while clearing or removing entries raises it with null arguments. The constructor registers the
 * event with the event broker under "ErrorLogger.Error.Occured".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.Core.Logger
{
    /// <summary>
    /// ERROR LOGGER MAINLY TO -> LOG ERROR HARDWARE IN THE SYSTEM
    /// </summary>
    public class ErrorLogger : DataLoggerBase
    {
        public static ErrorLogger mInstance = null;

        /// <summary>
        /// Only HardwareErr entries are added here, and ClearAllErrors and RemoveError shrink it.
        /// </summary>
        List<AppError> m_lstAppError = new List<AppError>();

        /// <summary>
        /// Return the singleton instance of the logger
        /// </summary>
        public static ErrorLogger Instance
        {
            get
            {
                if (mInstance == null)
                {
                    string logDirectory = string.Format("{0}/ErrorLog", AppSetting.AppRootFolder);
                    mInstance = new ErrorLogger(logDirectory, "AppErrorLogger.txt");
                }

                return mInstance;
            }
        }

        /// <summary>
        /// THIS LOGGER IS MAINLY EXTENDING FROM BASE DATALOGGER CLASS
        /// BUT IT PUMPS DIRECT DATA -> NO QUEUE
        /// </summary>
        public ErrorLogger (string logDirectory, string logFileName)
            : base(logDirectory, logFileName,false)
        {
            // ADD FOR PUBLISHER
            CEventBroker.getInstance().AddPublication("ErrorLogger.Error.Occured", this, ref OnErrorOccured);


        }

        public int ErrorCount
        {
            get { return m_lstAppError.Count; }
        }

        /// <summary>
        /// Returns the live list itself, so callers can change it without the event firing.
        /// </summary>
        public List<AppError> AppError
        {
            get { return m_lstAppError; }
        }

        #region "AddDebug Function"

        /// <summary>
        /// THIS ADD ERROR IN HARDWARE IN THE SYSTEM 
        /// </summary>
        public void AddError(string ID, string Title, string Description)
        {
            AddError(ID, Title, Description, String.Empty);
        }

        public void AddError(string ID, string Title, string Description, string Type)
        {
            AddError(ID, Title, Description, Type, false);
        }
       
        public void AddError(string ID, string Title, string Description, string Type, bool repeat)
        {
            LogType logType = LogType.AppErr;
            // A null or empty ID keeps the AppErr default.
            if (!String.IsNullOrEmpty(ID))
            {
                try
                {
                    // Int32.Parse throws on non-numeric text or values outside the int range, and
                    // the catch maps both to AppErr. For example, "42" gives HardwareErr, while
                    // "8000", "0" or "E12" give AppErr.
                    int errorId = Int32.Parse(ID);
                    if (errorId > 0 && errorId < 8000)
                        logType = LogType.HardwareErr;
                }
                catch (Exception)
                {
                    logType = LogType.AppErr;
                }
            }

            AddError(ID, Title, Description, logType, repeat);
        }

        public void AddError(string ID, string module, string description, LogType logType)
        {
            AddError(ID, module, description, logType, false);
        }

        public void AddError(string ID, string module, string description, LogType logType, bool repeat)
        {
            //Add to the log
            string log = string.Format("{0}|{1}|{2}", ID, module, description);
            
            LogInfo tmp = new LogInfo();
            tmp.logDirectory = string.Empty;
            tmp.logFileName = string.Empty;
            tmp.message = log;

            // Every call is written to the log, including duplicates and AppErr entries that never
            // reach the list.
            WriteLog(tmp);

            // Unless repeat is true, an entry already listed with the same ID and title is not
            // added again and raises no event, though the line above is still logged.
            if (!repeat)
            {
                List<AppError> filteredBySameId = m_lstAppError.Where(n => n.ErrorID == ID).ToList();
                if (filteredBySameId.Count > 0 && filteredBySameId.Exists(x => x.ErrorTitle == module))
                    return;
            }

            switch (logType)
            {
                case LogType.HardwareErr:
                    AppError appErr = new AppError();
                    appErr.ErrorID = ID;
                    appErr.ErrorTitle = module;
                    appErr.ErrorDescription = description;
                    appErr.ErrorDateTime = DateTime.Now.ToString();
                    appErr.ErrorType = logType.ToString();
                    m_lstAppError.Add(appErr);
                    
                    if (OnErrorOccured != null)
                        OnErrorOccured(this, new ErrorInfo(ID, module, description, logType.ToString() ));

                    break;

                // Application errors stop after the log line and never enter the list or raise the
                // event.
                case LogType.AppErr:

                    break;

                default:
                    
                    break;
            }


        }

        #endregion
        #region "Publisher"

        /// <summary>
        /// Public field rather than a C# event, passed by ref to AddPublication in the constructor.
        /// </summary>
        public EventHandler OnErrorOccured;

        #endregion

        public void ClearAllErrors()
        {
            try
            {
                // Returns early so an empty list raises no event.
                if (m_lstAppError.Count == 0)
                    return;

                m_lstAppError.Clear();

                // Raised with null arguments, so handlers must accept a null e and read the list
                // themselves.
                if (OnErrorOccured != null)
                    OnErrorOccured(this, null);

            }
            catch (Exception ex)
            {
                HandleException.Process( "Logger:ClearAllErrors - " + ex.Message);
            }
        }

        public void RemoveError(int id, string type)
        {
            try
            {
                // IDs are compared as text, so a stored "007" does not match id 7. The type
                // argument is not used.
                if (!m_lstAppError.Exists(x => x.ErrorID == id.ToString()))
                    return;
                m_lstAppError.RemoveAll(x => x.ErrorID == id.ToString());

                if (OnErrorOccured != null)
                    OnErrorOccured(this, null);
            }
            catch (Exception ex)
            {
                HandleException.Process( "Logger.cs - RemoveError(): " + ex.Message );
            }
        }
    }

    public class LogInfo
    {
        public string logDirectory;
        public string logFileName;
        public string message;
    }
}
