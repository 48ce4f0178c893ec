/*
 * Appends lines to text files under AppSetting.AppRootFolder, and every exception raised inside is
 * caught and dropped, so logging never fails the caller. LogDebug writes timestamped lines to one
 * fixed file. LogPerformance writes plain lines to a file named after its argument. LogFWDebug
 * writes timestamped lines to a named file that it resets once the file has been idle for more
 * than 12 hours.
 */
namespace Agilent.Instrumentation.Framework.Core.Exceptions
{
    using System;
    using System.IO;
    using Agilent.Instrumentation.Framework.Core;
    using Agilent.Instrumentation.Framework.Core.Settings;

    public static class Logger
    {
        #region Methods (3)

        // Public Methods (3) 

        public static void LogDebug(string Message)
        {
            StreamWriter sw = null;

            try
            {
                // While the flag is false, every call deletes the file and then appends, so the
                // file holds only the most recent message until HandleException sets the flag.
                if (Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.internalErrorOccured == false)
                {
                    if (File.Exists(AppSetting.AppRootFolder + "/Agilent.Instrumentation.Framework.ErrorLogger.txt"))
                    {
                        try
                        {
                            File.Delete(AppSetting.AppRootFolder + "/Agilent.Instrumentation.Framework.ErrorLogger.txt");
                        }
                        catch
                        { }
                    }
                }

                // Date time
                string date = System.DateTime.Now.ToString();
              
                // The lock serialises appends from different threads in this process. The delete
                // above runs outside the lock.
                lock (lockLogDebug)
                {
                    sw = new StreamWriter(AppSetting.AppRootFolder + "/Agilent.Instrumentation.Framework.ErrorLogger.txt", true);
                    sw.WriteLine(date + " : " + Message);
                    sw.Close();
                }
                date = null;
                sw = null;
            }
            catch (Exception e)
            {
                e = null;
                // sw is non-null here only if the writer opened and then WriteLine or Close
                // failed; closing it releases the file handle.
                if (sw != null)
                {
                    sw.Close();
                    sw = null;
                }
            }
        }

        /// <summary>
        /// Guards only LogDebug; LogPerformance and LogFWDebug write to their files without
        /// locking.
        /// </summary>
        private static object lockLogDebug = new object();

        public static void LogPerformance(string FileName, string Message)
        {
            StreamWriter sw = null;
            try
            {
                
                // The file name is built as a prefix plus FileName plus ".txt", and no timestamp
                // is added to the line.
                sw = new StreamWriter(AppSetting.AppRootFolder + "/Agilent.Instrumentation.Framework." + FileName + ".txt", true);          
                sw.WriteLine(Message);
                sw.Close();
                sw = null;
            }
            catch (Exception e)
            {
                e = null;
                if (sw != null)
                {
                    sw.Close();
                    sw = null;
                }
            }
        }

        public static void LogFWDebug(string FileName, string Message)
        {
            StreamWriter sw = null;

            try
            {
                String strLogFilePath = AppSetting.AppRootFolder + "\\\\" + FileName + ".txt";

                DateTime nowTime = System.DateTime.Now;
                String date = System.DateTime.Now.ToString();

                if (File.Exists(strLogFilePath))
                {
                    FileInfo fi = new FileInfo(strLogFilePath);
                    DateTime dt = File.GetLastWriteTime(strLogFilePath);
                    TimeSpan ts = nowTime.Subtract(dt);
                    // The file is reset once its last write is more than 12 hours old. For
                    // example, a file last written 13 hours ago is deleted and the append below
                    // starts a new one, while a file written 11 hours ago is appended to.
                    if (ts.TotalHours > 12)
                        fi.Delete();
                }

                sw = new StreamWriter(strLogFilePath, true);
                sw.WriteLine(date + " : " + Message);
                sw.Close();
                date = null;
                sw = null;
            }
            catch (Exception)
            {
                if (sw != null)
                {
                    sw.Close();
                    sw = null;
                }
            }
        }

        #endregion Methods
    }
}
