/*
 * Writes timestamped text log entries to files, rolls a file over once it reaches a size limit,
 * and prunes the folder to a maximum file count. The abstract DataLogger holds one current target
 * path. Every write resets that path from the entry's directory and file name, then runs the
 * rollover check before appending. Queued loggers hand entries to a background thread that drains
 * the queue every 100 ms and joins consecutive entries for the same file; unqueued loggers append
 * on the caller's thread. The subclasses expose lazily created shared instances over folders under
 * AppSetting.AppRootFolder, and ErrorLogger also keeps an in-memory list of hardware errors and
 * raises an event when it changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Exquisitor.Compact.RemoteCAN
{
    /// <summary>
    /// Base for all loggers here; each instance owns its own current path fields, queue and locks,
    /// so separate subclasses never share a target file through these fields.
    /// </summary>
    public abstract class DataLogger
    {

        /// <summary>
        /// Serialises rollover and appending, so the queue thread and direct writers never rename
        /// and append to the current file at the same time.
        /// </summary>
        private object lockWriteLog = new object();

        /// <summary>
        /// Upper bound on files kept in a log folder after a rollover; with 205 files present, the
        /// 4 oldest by last write time are deleted.
        /// </summary>
        private const int MAX_FILE_COUNT = 201;
        /// <summary>
        /// Size in bytes at or above which the current log is moved aside before the next append.
        /// </summary>
        private const int MAX_FILE_SIZE = 20000;
        private string m_LogDirectory;
        private string m_logFullPath;
        private string m_logFileNameWOExt;
        private bool m_isUseQueue;

        /// <summary>
        /// Filled by WriteLog and drained by CheckLogMessage; only touched under m_lockObject.
        /// </summary>
        private Queue<LogInfo> m_logMessageQueue = new Queue<LogInfo>();
        private object m_lockObject = new object();


        /// <summary>
        /// Order matters: the path must be set before ProcessLogFile can check its size, and the
        /// background thread starts last so it never writes before the path exists.
        /// </summary>
        public DataLogger(string logDirectory, string logFileName, bool isUseQueue)
        {
            m_isUseQueue = isUseQueue;

            SetLogFilePathInfo(logDirectory, logFileName);

            ProcessLogFile();

            if (m_isUseQueue)
            {
                Thread threadCheckLog = new Thread(CheckLogMessage);
                threadCheckLog.Name = "CheckLogMessage";
                threadCheckLog.IsBackground = true;
                threadCheckLog.Start();
            }
        }

        /// <summary>
        /// Replaces the current target only when both arguments are non-empty; empty arguments keep
        /// the previous path, which is how entries with empty directory and file go to the file
        /// given to the constructor.
        /// </summary>
        private void SetLogFilePathInfo(string logDirectory, string logFileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(logDirectory) && !string.IsNullOrEmpty(logFileName))
                {
                    m_LogDirectory = logDirectory;
                    m_logFullPath = string.Format("{0}/{1}", logDirectory, logFileName);

                    // Strips only the last extension, so "AppDebugLogger.txt" gives
                    // "AppDebugLogger"; with no dot the previous stem is kept and is reused for
                    // rollover names.
                    int index = logFileName.LastIndexOf(".");

                    if (index != -1)
                    {
                        m_logFileNameWOExt = logFileName.Substring(0, index);
                    }

                    // Creates the folder up front so the later append with FileMode.Append can
                    // create the file inside it.
                    if (!Directory.Exists(m_LogDirectory))
                    {
                        Directory.CreateDirectory(m_LogDirectory);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("DataLogger::SetLogFilePathInfo:{0}:{1}", logDirectory, logFileName), ex.ToString());
            }
        }

        /// <summary>
        /// Rollover check run before every append; it moves an oversized current file to a
        /// timestamped name so the append starts a new file.
        /// </summary>
        protected void ProcessLogFile()
        {
            string newLogFileName = string.Empty;

            string fileDirectory = System.IO.Path.GetDirectoryName(m_logFullPath);
            // Timestamp to ten-thousandths of a second, used only in the rolled-over file name.
            string currentDateTime = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-ffff");
            long logFileSize;

            try
            {
                logFileSize = 0;
                // Check Whether that file exist
                if (File.Exists(m_logFullPath))
                {
                    // Check for file size
                    
                    FileInfo logFile = new FileInfo(m_logFullPath);
                    logFileSize = logFile.Length;
                    logFile = null;

                    // Example: a 20000-byte file is rolled over, a 19999-byte file is appended to.
                    if (logFileSize >= MAX_FILE_SIZE)
                    {
                        // Just Rename It
                        newLogFileName = string.Format("{0}/{1}_{2}.txt", fileDirectory, m_logFileNameWOExt, currentDateTime); // Create New File Name

                        // On a name clash the suffix _1, _2 and so on is added after the timestamp
                        // until a free name is found.
                        int renameCount = 1;
                        while (File.Exists(newLogFileName)) // Create New File Name 
                        {
                            newLogFileName = string.Format("{0}/{1}_{2}_{3}.txt", fileDirectory, m_logFileNameWOExt, currentDateTime, renameCount); // Create New File Name
                            renameCount++;
                        }

                        // Copy then delete rather than move; the rolled-over name always ends in
                        // .txt whatever the current file's extension.
                        File.Copy(m_logFullPath, newLogFileName); // Copy File

                        // Remove the file
                        File.Delete(m_logFullPath);

                        // Remove the oldest files if the total file count exceeds the limit
                        CheckRuntimeInfoFileCount(fileDirectory);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("DataLogger::ProcessLogFile:{0}:{1}", m_logFullPath, ex.ToString()));
            }
        }

        /// <summary>
        /// Check current log count and perform some action if exceeded
        /// </summary>
        private void CheckRuntimeInfoFileCount(string fileDirectory)
        {
            try
            {
                DirectoryInfo Dinfo = new DirectoryInfo(fileDirectory);
                List<FileInfo> files = Dinfo.GetFiles().OrderBy(n => n.LastWriteTime).ToList();

                if (files != null)
                {
                    if (files.Count > MAX_FILE_COUNT)
                    {
                        // k is fixed once as the surplus, so deleting does not shift the loop
                        // bound.
                        for (int i = 0, k = files.Count - MAX_FILE_COUNT; i < k; i++)
                        {
                            File.Delete(files[i].FullName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("DataLogger:CheckRuntimeInfoFileCount():{0}", ex.Message));
            }
        }

        #region Queue methods
        /// <summary>
        /// Runs forever on the background thread; each pass takes a snapshot of the queue under
        /// m_lockObject, releases it so producers are not blocked, and only then does file work
        /// under lockWriteLog.
        /// </summary>
        private void CheckLogMessage()
        {
            while (true)
            {
                try
                {
                    LogInfo messageObject = null;
                    StringBuilder message = new StringBuilder();
                    List<LogInfo> entries = new List<LogInfo>();

                    lock (m_lockObject)
                    {
                        // Takes everything queued at this moment; null entries are dropped.
                        while (m_logMessageQueue.Count > 0)
                        {
                            messageObject = m_logMessageQueue.Dequeue();

                            if (messageObject != null)
                            {
                                entries.Add(messageObject);
                            }
                        }
                    }

                    try
                    {
                        lock (lockWriteLog)
                        {
                            // Consecutive entries naming the same directory and file are joined
                            // and written to the file named by those entries.
                            for (int i = 0; i < entries.Count; i++)
                            {
                                messageObject = entries[i];
                                message.Append(string.Format("{0}{1}", messageObject.message, Environment.NewLine));

                                // Example: entries for file A, A, B append both A messages in one
                                // write to A, then the B message to B; a later A entry starts a
                                // new group.
                                if (i + 1 < entries.Count
                                    && entries[i + 1].logDirectory == messageObject.logDirectory
                                    && entries[i + 1].logFileName == messageObject.logFileName)
                                {
                                    continue;
                                }

                                // Retargets the logger at this group's file, so m_logFullPath
                                // keeps pointing there until the next write changes it.
                                SetLogFilePathInfo(messageObject.logDirectory, messageObject.logFileName);
                                ProcessLogFile();

                                using (FileStream eventLogFS = new FileStream(m_logFullPath, FileMode.Append, FileAccess.Write, FileShare.Write))
                                {
                                    using (TextWriter eventLogTW = new StreamWriter(eventLogFS))
                                    {
                                        eventLogTW.WriteLine(message.ToString());
                                        eventLogTW.Close();
                                    }
                                    eventLogFS.Close();

                                    messageObject = null;
                                }

                                // Clears the buffer so the next group starts empty.
                                message.Length = 0;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one pass loses the rest of that snapshot, since the
                        // dequeued entries are not put back.
                        HandleException.Process(string.Format("DataLogger:WriteLog(): {0}", m_logFullPath), ex);
                    }

                    // Sets the batching interval: entries wait up to about 100 ms before reaching
                    // disk.
                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    HandleException.Process("CheckLogMessage Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Prefixes the message with a "dd-MMM-yyyy HH:mm:ss:ffff|" stamp taken from
        /// SystemDateTime.Now, changing the caller's LogInfo object, then either queues it or
        /// writes it at once.
        /// </summary>
        protected void WriteLog(LogInfo messageObject)
        {
            messageObject.message = string.Format("{0}|{1}", SystemDateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss:ffff"), messageObject.message);
            if (m_isUseQueue)
            {
                lock (m_lockObject)
                {
                    m_logMessageQueue.Enqueue(messageObject);
                }
            }
            else
            {
                WriteMessageToFile(messageObject);
            }
        }

        /// <summary>
        /// Synchronous path used when the queue is off: retarget, rollover check and append happen
        /// as one step under lockWriteLog.
        /// </summary>
        private void WriteMessageToFile(LogInfo messageObject)
        {
            try
            {
                lock (lockWriteLog)
                {
                    SetLogFilePathInfo(messageObject.logDirectory, messageObject.logFileName);
                    ProcessLogFile();

                    using (FileStream eventLogFS = new FileStream(m_logFullPath, FileMode.Append, FileAccess.Write, FileShare.Write))
                    {
                        using (TextWriter eventLogTW = new StreamWriter(eventLogFS))
                        {
                            eventLogTW.WriteLine(messageObject.message);
                            eventLogTW.Close();
                        }
                        eventLogFS.Close();

                        messageObject = null;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("DataLogger:WriteLog(): {0}", m_logFullPath), ex);
            }
        }
        #endregion

    }

	/// <summary>
	/// Logger dedicated for Raw data log only
	/// </summary>
	public class RawDataLogger: DataLogger
	{
		/// <summary>
		/// Default target for AddLog(message); the forward slash separator matches the one used in
		/// SetLogFilePathInfo.
		/// </summary>
		static readonly string LOG_DIRECTORY = string.Format("{0}/{1}", AppSetting.AppRootFolder, "RawDataLog");
		static readonly string LOG_FILE_NAME = "RawDataLogger.txt";

		private static RawDataLogger mInstance = null;

		/// <summary>
		/// Creates the instance on first access, which also starts its background writer thread.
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

		public RawDataLogger(string logDirectory, string logFileName)
			: base(logDirectory, logFileName, true)
		{
        }

        /// <summary>
        /// Lets callers route a raw-data entry to any folder and file; entries for the same file
        /// that are consecutive in the queue are written together.
        /// </summary>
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
			AddLog(LOG_DIRECTORY, LOG_FILE_NAME, message);
		}

    }

	/// <summary>
	/// Logger dedicated for Debug only
	/// </summary>
	public class DebugLogger: DataLogger
	{
		/// <summary>
		/// Default folder and file used by every AddDebug overload.
		/// </summary>
		static readonly string LOG_DIRECTORY = string.Format("{0}/{1}", AppSetting.AppRootFolder, "DebugLog");
		static readonly string LOG_FILE_NAME = "AppDebugLogger.txt";

		private static DebugLogger mInstance = null;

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

        public DebugLogger(string logDirectory, string logFileName)
            : base(logDirectory, logFileName, true)
        {
        }

        /// <summary>
        /// Write debug entry
        /// </summary>
        /// <param name="className">Name of the class writing the entry</param>
        /// <param name="methodName">Name of the method doing the action</param>
        /// <param name="message">Message to log</param>
        public void AddDebug(string className, string methodName, string message)
        {
            // Produces "class|method|message", which WriteLog then prefixes with the timestamp.
            string formattedMessage = string.Format("{0}|{1}|{2}", className, methodName, message);

            AddDebugLog(LOG_DIRECTORY, LOG_FILE_NAME, formattedMessage);
        }

        /// <summary>
        /// Maps ActionID into the class-name slot and ActionName into the method-name slot; the
        /// username is not written.
        /// </summary>
        public void AddDebug(string username, string ActionID, string ActionName, string AdditionalInfo)
        {
            this.AddDebug(ActionID, ActionName, AdditionalInfo);
        }

        public void AddDebugLog(string logDirectory, string logFileName, string message)
        {
			LogInfo logInfo = new LogInfo();
			logInfo.logDirectory = logDirectory;
			logInfo.logFileName = logFileName;
            logInfo.message = message;
            WriteLog(logInfo);
        }

		public void AddDebug(string message)
		{
			AddDebugLog(LOG_DIRECTORY, LOG_FILE_NAME, message);
		}
	}

	/// <summary>
	/// Logger dedicated for Event log only
	/// </summary>
	public class EventLogger: DataLogger
	{
		/// <summary>
		/// Unqueued, so AddEvent writes on the caller's thread.
		/// </summary>
		public static EventLogger mInstance;

		public static EventLogger Instance
		{
			get
			{
				if (mInstance == null)
				{
					string logDirectory = string.Format("{0}/{1}", AppSetting.AppRootFolder, "EventLog");
					mInstance = new EventLogger(logDirectory, "AppEventLogger.txt");
				}
				return mInstance;
			}
		}

        public EventLogger(string logDirectory, string logFileName)
            : base(logDirectory, logFileName, false)
        {

        }

		/// <summary>
		/// Produces "user|actionID|actionName|info"; empty directory and file keep the path given
		/// to the constructor.
		/// </summary>
		public void AddEvent(string username, string actionID, string actionName, string additionalInfo)
		{
			string message = string.Format("{0}|{1}|{2}|{3}", username, actionID, actionName, additionalInfo);

			LogInfo logInfo = new LogInfo();
			logInfo.logDirectory = string.Empty;
			logInfo.logFileName = string.Empty;
			logInfo.message = message;
			WriteLog(logInfo);
		}

	}

	/// <summary>
	/// Logger dedicated for Runtime info log only
	/// </summary>
	public class RuntimeInfoLogger: DataLogger
	{
		/// <summary>
		/// Unqueued logger; each AddRuntimeInfoLog call writes before returning.
		/// </summary>
		public static RuntimeInfoLogger mInstance;

		public static RuntimeInfoLogger Instance
		{
			get
			{
				if (mInstance == null)
				{
					string logDirectory = string.Format("{0}/{1}", AppSetting.AppRootFolder, "RuntimeInfoLog");
					mInstance = new RuntimeInfoLogger(logDirectory, "RuntimeInfoLog.txt");
				}
				return mInstance;
			}
        }

        public RuntimeInfoLogger(string logDirectory, string logFileName)
            : base(logDirectory, logFileName, false)
        {
        }

		/// <summary>
		/// Empty directory and file leave the target at RuntimeInfoLog.txt under the RuntimeInfoLog
		/// folder.
		/// </summary>
		public void AddRuntimeInfoLog(string output)
		{
			LogInfo eventLogInfo = new LogInfo();
			eventLogInfo.logDirectory = string.Empty;
			eventLogInfo.logFileName = string.Empty;
			eventLogInfo.message = output;
			WriteLog(eventLogInfo);
		}
	}

	/// <summary>
	/// Logger dedicated for Error log only
	/// </summary>
    public class ErrorLogger : DataLogger
    {
        /// <summary>
        /// Shared instance; OnErrorOccured receives ErrorInfo when a hardware error is added and
        /// null args when errors are cleared or removed.
        /// </summary>
        public static ErrorLogger mInstance;
		public EventHandler OnErrorOccured;
		
		public static ErrorLogger Instance
		{
			get
			{
				if (mInstance == null)
				{
					string logDirectory = string.Format("{0}/{1}", AppSetting.AppRootFolder, "ErrorLog");
					mInstance = new ErrorLogger(logDirectory, "AppErrorLogger.txt");
				}
				return mInstance;
			}
		}

        /// <summary>
        /// Only HardwareErr entries are stored here; other types go to the log file only.
        /// </summary>
        private List<AppError> m_lstAppError = new List<AppError>();

        public ErrorLogger(string logDirectory, string logFileName)
            : base(logDirectory, logFileName, false)
        {
        }

		public int ErrorCount
		{
			get
			{
				return m_lstAppError.Count;
			}
		}

		/// <summary>
		/// Returns the live list, so changes made through it are seen by ErrorCount, RemoveError
		/// and ClearAllErrors.
		/// </summary>
		public List<AppError> AppError
		{
			get
			{
				return m_lstAppError;
			}
		}

		public void AddError(string ID, string Title, string Description)
		{
			AddError(ID, Title, Description, string.Empty);
		}

		public void AddError(string ID, string Title, string Description, string Type)
		{
			AddError(ID, Title, Description, Type, false);
		}

		/// <summary>
		/// Classifies by ID alone: "1234" is HardwareErr, "8000" or "0" is AppErr, and a
		/// non-numeric ID such as "E1" fails int.Parse and stays AppErr.
		/// </summary>
		public void AddError(string ID, string Title, string Description, string Type, bool repeat)
		{
			LogType errorType = LogType.AppErr;
			if (!string.IsNullOrEmpty(ID))
			{
				try
				{
					int code = int.Parse(ID);
					if ((code > 0) && (code < 8000))
					{
						errorType = LogType.HardwareErr;
					}
				}
				catch (Exception)
				{
					errorType = LogType.AppErr;
				}
			}

			AddError(ID, Title, Description, errorType, repeat);
		}

        public void AddError(string ID, string module, string description, LogType logType)
        {
			AddError(ID, module, description, logType, false);
        }

		/// <summary>
		/// Add Error
		/// </summary>
		/// <param name="ID">Error ID</param>
		/// <param name="module">Module name</param>
		/// <param name="description">Description of the error</param>
		/// <param name="logType">Type of the log entry</param>
		/// <param name="repeat">Repeat the error or not</param>
		public void AddError(string ID, string module, string description, LogType logType, bool repeat)
        {
            string message = string.Format("{0}|{1}|{2}", ID, module, description);

			LogInfo logInfo = new LogInfo();
			logInfo.logDirectory = string.Empty;
			logInfo.logFileName = string.Empty;
			logInfo.message = message;
			WriteLog(logInfo);

			// Skip an error already in the list unless repeating is allowed.
            if (repeat == false)
            {
				// A duplicate needs both the same ID and the same title; the same ID under a
				// different module is still added.
				var queryid = (from n in m_lstAppError
								where n.ErrorID == ID
							   select n).ToList();


				if (queryid.Count > 0)
				{
					if(queryid.Exists(x => x.ErrorTitle == module))
						return;
				}
			}

			// Only hardware errors reach the in-memory list and the event; ErrorDateTime uses
			// DateTime.Now in the current culture's default format.
			if (logType == LogType.HardwareErr)
			{
				AppError errorObj = new AppError();
				errorObj.ErrorID = ID;
				errorObj.ErrorTitle = module;
				errorObj.ErrorDescription = description;
				errorObj.ErrorDateTime = DateTime.Now.ToString();
				errorObj.ErrorType = logType.ToString();
				m_lstAppError.Add(errorObj);

				if (this.OnErrorOccured != null)
				{
					this.OnErrorOccured(this, new ErrorInfo(ID, module, description, logType.ToString()));
				}
			}
        }

		/// <summary>
		/// Does nothing on an empty list, so listeners are notified only when something was
		/// actually removed.
		/// </summary>
		public void ClearAllErrors()
        {
            try
            {
                if (m_lstAppError.Count == 0)
                {
                    return;
                }

                m_lstAppError.Clear();

                if (this.OnErrorOccured != null)
				{
					this.OnErrorOccured(this, null);
				}
            }
            catch (Exception ex)
            {
				HandleException.Process("Logger:ClearAllErrors - " + ex.Message);
            }
        }

        /// <summary>
        /// Method to remove error
        /// </summary>
        /// <param name="id">error ID</param>
        /// <param name="type">device type error is associated to</param>
        public void RemoveError(int id, string type)
        {
            try
            {
				if (m_lstAppError.Exists(x => x.ErrorID == id.ToString()) == false)
				{
					return;
				}

				m_lstAppError.RemoveAll(x => x.ErrorID == id.ToString());
				
				if (this.OnErrorOccured != null)
				{
					this.OnErrorOccured(this, null);
				}
            }
            catch (Exception ex)
            {
				HandleException.Process("Logger.cs - RemoveError(): " + ex.Message);
			}
        }

    }

	/// <summary>
	/// One pending log entry: target folder, file name and message text; empty folder or file means
	/// keep the logger's current target.
	/// </summary>
	public class LogInfo
	{
		public string logDirectory;
		public string logFileName;
		public string message;
	}
	
	/// <summary>
	/// Entry in ErrorLogger's list; all fields are stored as text, including the time and the
	/// LogType name.
	/// </summary>
	public class AppError
    {
        public string ErrorID;
        public string ErrorTitle;
        public string ErrorDescription;
        public string ErrorDateTime;
		public string ErrorType;
    }	

	/// <summary>
	/// Event argument raised for a newly listed hardware error.
	/// </summary>
	public class ErrorInfo: EventArgs
	{
		public string ErrorID;
		public string ErrorTitle;
		public string ErrorDescription;
		public string ErrorType;

		/// <summary>
		/// ErrorType is set to empty rather than left null.
		/// </summary>
		public ErrorInfo(string ID, string Title, string Description)
		{
			this.ErrorID = ID;
			this.ErrorTitle = Title;
			this.ErrorDescription = Description;
			this.ErrorType = string.Empty;
		}

		public ErrorInfo(string ID, string Title, string Description, string Type)
		{
			this.ErrorID = ID;
			this.ErrorTitle = Title;
			this.ErrorDescription = Description;
			this.ErrorType = Type;
		}
	}

	/// <summary>
	/// Event argument carrying a list of AppError; it stores the given list reference, not a copy.
	/// </summary>
	public class ErrorList: EventArgs
	{
		public List<AppError> ErrList;
		public ErrorList(List<AppError> _errList)
		{
			this.ErrList = _errList;
		}
	}
}
