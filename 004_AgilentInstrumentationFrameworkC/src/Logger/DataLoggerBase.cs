/*
 * Appends timestamped lines to a log file, either directly on each call or through a queue that a
 * low-priority thread drains. Before each write, the path carried by the message is applied. If
 * the file has reached MAX_FILE_SIZE bytes, it is copied to a timestamped name and then deleted,
 * and the directory is cut down to MAX_FILE_COUNT files. In queue mode the thread keeps one stream
 * open while a backlog remains and closes it once the queue is empty. Subclasses write through
 * WriteLog, and Dispose(bool) ends the thread either at once or after the queue drains.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;

using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Instrumentation.Framework.Core.Logger
{
    public abstract class DataLoggerBase
    {
        /// <summary>
        /// The newest 201 files by creation time are kept in a log directory.
        /// </summary>
        private const int MAX_FILE_COUNT = 201;
        /// <summary>
        /// The size in bytes at or above which the current log file is rotated.
        /// </summary>
        private const int MAX_FILE_SIZE = 20000;
        private readonly object lockWriteLog = new object();    // For legacy DataLogger compatible
        private Queue<LogInfo> m_logMessageQueue = new Queue<LogInfo>();
        private object m_lockObject = new object();
        private bool m_isRunningThread = true;
        private bool m_stopAfterEmptyQueue = false;
        private string m_LogDirectory;
        private string m_logFullPath;
        private string m_logFileNameWOExt;
        private bool m_isUseQueue;
        private TextWriter m_textWriter = null;
        private FileStream m_fileStream = null;

        /// <summary>
        /// The mode is set first because SetLogFilePathInfo reads it. The path is set before
        /// ProcessLogFile rotates the file, and old files are then pruned in the directory and all
        /// of its subdirectories. The queue thread runs as a foreground thread until Dispose(bool)
        /// ends its loop.
        /// </summary>
        public DataLoggerBase(string logDirectory, string logFileName, bool isUseQueue)
        {
            m_isUseQueue = isUseQueue;
            SetLogFilePathInfo(logDirectory, logFileName);
            this.ProcessLogFile();
            this.CheckDirectory(logDirectory);
            if (m_isUseQueue)
            {
                Thread thread = new Thread(CheckLogMessage) { Priority = ThreadPriority.Lowest };
                thread.Start();
            }
        }

        public bool IsQueueEmpty
        {
            // Reads the count without taking the queue lock.
            get { return m_logMessageQueue.Count == 0; }
        }

        private void SetLogFilePathInfo(string logDirectory, string logFileName)
        {
            try
            {
                // If either value is empty, the previous path stays in use.
                if (!string.IsNullOrEmpty(logDirectory) && !string.IsNullOrEmpty(logFileName))
                {
                    m_LogDirectory = logDirectory;
                    string tempLogFullPath = string.Format("{0}/{1}", logDirectory, logFileName);
                    if (m_logFullPath != tempLogFullPath)
                    {
                        // When the path changes in queue mode, the open stream is closed so that
                        // the next write opens the new file.
                        if (m_isUseQueue) CloseFile();
                        m_logFullPath = tempLogFullPath;
                        // The base name is only updated when the file name has a dot. For example,
                        // "app.log" gives "app", and this is used in rotated file names.
                        int dotIndex = logFileName.LastIndexOf(".");
                        if (dotIndex != -1)
                        {
                            m_logFileNameWOExt = logFileName.Substring(0, dotIndex);
                        }
                    }
                    if (!Directory.Exists(m_LogDirectory)) Directory.CreateDirectory(m_LogDirectory);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("DataLogger::SetLogFilePathInfo:{0}:{1}", logDirectory, logFileName), ex);
            }
        }


        protected void ProcessLogFile()
        {
            try
            {
                string path = Path.GetDirectoryName(m_logFullPath);

                long fileLength = 0;
                if (File.Exists(m_logFullPath))
                {
                    FileInfo fi = new FileInfo(m_logFullPath);
                    fileLength = fi.Length;
                    fi = null;
                    if (fileLength >= MAX_FILE_SIZE)
                    {
                        if (m_isUseQueue) CloseFile();
                        string timeStamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                        // For example, "app.log" becomes "app_<yyyy-MM-dd_HH-mm-ss>.txt". If that
                        // name exists, "_2", "_3" and so on are appended until a free name is
                        // found.
                        string destFileName = string.Format("{0}/{1}_{2}.txt", path, m_logFileNameWOExt, timeStamp);
                        int i = 2;
                        while (File.Exists(destFileName))
                        {
                            destFileName = string.Format("{0}/{1}_{2}_{3}.txt", path, m_logFileNameWOExt, timeStamp, i);
                            i++;
                        }
                        // The copy completes before the delete, so the content stays on disk if
                        // the copy fails. Writing afterwards starts a new file.
                        File.Copy(m_logFullPath, destFileName);
                        File.Delete(m_logFullPath);
                        CheckFileCount(path);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("DataLogger::ProcessLogFile:{0}", m_logFullPath), ex);
            }
        }

        private void CheckDirectory(String directory)
        {
            try
            {
                String[] subDirectories = Directory.GetDirectories(directory);
                if (subDirectories != null && subDirectories.Length > 0)
                {
                    foreach (String subDirectory in subDirectories)
                    {
                        CheckDirectory(subDirectory);
                    }
                }

                CheckFileCount(directory);
            }
            catch (Exception ex)
            {
                HandleException.Process("DataLoggerBase.CheckDirectory", ex);
            }
        }

        /// <summary>
        /// Sorts all files in the directory by creation time, oldest first, and deletes the oldest
        /// ones beyond the limit. For example, with 205 files the loop deletes indexes 0 to 3,
        /// which leaves 201.
        /// </summary>
        private void CheckFileCount(String fileDirectory)
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(fileDirectory);
                FileInfo[] fileinfo = dirInfo.GetFiles();

                var orderbyfilesortlist =
                    from files in fileinfo
                    orderby files.CreationTime
                    select new { file = files };

                List<FileInfo> filesortlist = orderbyfilesortlist.Select(sortlist => sortlist.file).ToList();

                if (filesortlist.Count > MAX_FILE_COUNT)
                {
                    for (int i = 0; i < filesortlist.Count - MAX_FILE_COUNT; i++)
                    {
                        File.Delete(filesortlist[i].FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("DataLoggerBase.CheckFileCount", ex);
            }
        }


        /// <summary>
        /// Body of the queue thread. A hard stop ends the loop after the current pass, leaving any
        /// queued messages unwritten. A soft stop returns only once the queue is empty.
        /// </summary>
        private void CheckLogMessage()
        {
            while (m_isRunningThread)
            {
                try
                {
                    //when process should stop and queue is empty, close open file and return,
                    //so thread will stop.
                    if (m_logMessageQueue.Count == 0 && m_stopAfterEmptyQueue)
                    {
                        CloseFile();
                        return;
                    }

                    LogInfo logInfo = null;

                    // Only the dequeue holds the queue lock, so producers are not blocked while
                    // the file is being written.
                    lock (this.m_lockObject)
                    {
                        if (m_logMessageQueue.Count > 0) logInfo = m_logMessageQueue.Dequeue();
                    }

                    if (logInfo != null) WriteMessageToFile(logInfo);

                    // When All Messages Are Written to Log File, Close the File
                    if (m_logMessageQueue.Count == 0) CloseFile();
                    // Sleeps 50 ms only when nothing was dequeued, so a backlog is drained without
                    // pauses.
                    if (logInfo == null) Thread.Sleep(50);
                }
                catch (Exception ex)
                {
                    HandleException.Process("CheckLogMessage Error: ", ex);
                }
            }

            CloseFile();
        }

        protected void WriteLog(LogInfo messageObject)
        {
            // Changes the caller's object: its message gets a "dd-MMM-yyyy HH:mm:ss:ffff|"
            // timestamp prefix before it is queued or written.
            messageObject.message = string.Format("{0}|{1}", SystemDateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss:ffff"), messageObject.message);
            if (m_isUseQueue)
            {
                lock (this.m_lockObject)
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
        /// Each message carries its own directory and file name, so one logger can write to
        /// different files from one message to the next. Path updates, rotation and the write run
        /// under one lock.
        /// </summary>
        private void WriteMessageToFile(LogInfo messageObject)
        {
            try
            {
                lock (lockWriteLog)  // For legacy DataLogger compatible
                {
                    this.SetLogFilePathInfo(messageObject.logDirectory, messageObject.logFileName);
                    this.ProcessLogFile();

                    if (m_isUseQueue) WriteIntoFile(messageObject.message);
                    else
                    {
                        // In direct mode, each line opens and closes its own append stream with
                        // read/write sharing.
                        using (FileStream fs = new FileStream(m_logFullPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        {
                            using (TextWriter textWriter = new StreamWriter(fs))
                            {
                                textWriter.WriteLine(messageObject.message);
                                textWriter.Close();
                            }
                            fs.Close();
                        }
                    }

                    messageObject = null; // release memory
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("DataLogger:WriteMessageToFile(): {0}", m_logFullPath), ex);
            }
        }

        private void WriteIntoFile(string message)
        {
            try
            {
                // The stream opens lazily on the first queued write after any close.
                if (m_fileStream == null) OpenFile();
                m_textWriter.WriteLine(message);
            }
            catch (Exception ex)
            {
                HandleException.Process("DataLoggerBase.WriteIntoFile", ex);
            }

        }

        /// <summary>
        /// Open File, Don't Clear the File If Exist
        /// </summary>
        private void OpenFile()
        {
            try
            { 
                // Before Open the File Steam,  Close It If Opened.
                if (m_fileStream != null) CloseFile();

                // Open the File Stream, Appending to the File When It Exist
                m_fileStream = new FileStream(m_logFullPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                // Create the Text Write that Append Text to the File if It Exist
                m_textWriter = new StreamWriter(m_fileStream);
            }
            catch (Exception ex)
            {
                HandleException.Process("DataLoggerBase.OpenFile", ex);
            }
        }

        /// <summary>
        /// Close File
        /// </summary>
        private void CloseFile()
        {
            // The writer is closed before the stream so that its buffered text is flushed into the
            // stream.
            if (m_textWriter != null)
            {
                m_textWriter.Close();
                m_textWriter.Dispose();
                m_textWriter = null;
            }
            if (m_fileStream != null)
            {
                m_fileStream.Close();
                m_fileStream.Dispose();
                m_fileStream = null;
            }
        }


        /// <summary>
        /// A hard stop ends the queue loop after its current pass. Otherwise, in queue mode, the
        /// thread writes out the remaining messages first. In direct mode a soft stop does nothing.
        /// </summary>
        public void Dispose(bool hardStop)
        {
            if (hardStop)
            {
                m_isRunningThread = false;
            }
            else if (m_isUseQueue) m_stopAfterEmptyQueue = true;
        }
    }
}
