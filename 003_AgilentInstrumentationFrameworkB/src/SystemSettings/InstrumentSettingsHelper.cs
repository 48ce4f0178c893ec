/*
 * Reads and updates single values in System_Info.txt, a text file of "Key=Value" lines under the
 * application root folder. ReadFromTxt scans for the line holding the requested key and returns
 * the text after the key's fixed-length prefix. WriteToTxt rewrites the whole file with the key's
 * lines replaced, appending the key when absent. Both methods report exceptions through
 * HandleException and return an empty string or false instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Bluejay.SystemSettings
{
    internal class InstrumentSettingsHelper
    {
        /// <summary>
        /// Path for the System_Info.txt file 
        /// </summary>
        public static string SystemInfoTextPath = @"/" + AppSetting.AppRootFolder + @"/System_Info.txt";
        /// <summary>
        /// Characters an instrument name may not contain; InstrumentSettings checks names against
        /// this list and prints it in its error message.
        /// </summary>
        public static readonly char[] INVALID_CHAR = {'~', '`', '!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '+', '=', '/', '|', '\'', '\"', ':', ';', '’', '{', '}', '[', ']'};

        /// <summary>
        /// Read a value from the System_Info.txt
        /// </summary>
        /// <param name="info">info to read</param>
        /// <returns>instrument information based on instrumentinformation</returns>
        public static string ReadFromTxt(InstrumentInformation info)
        {
            try
            {
                // A missing file yields an empty string, the same result as a missing key.
                if (!File.Exists(SystemInfoTextPath)) return string.Empty;

                string strInfo = string.Empty;
                
                string strLine = string.Empty;
                
                //Open the file and read it back.
                using (StreamReader appReader = new StreamReader(SystemInfoTextPath))
                {
                    while ((strLine = appReader.ReadLine()) != null)
                    {
                        // The key is matched anywhere in the line, and the first matching line
                        // wins because of the break.
                        if (info == InstrumentInformation.InstrumentName)
                        {
                            if (strLine.IndexOf("InstrumentName") != -1)
                            {
                                // 15 is the length of "InstrumentName=", so "InstrumentName=Lab1"
                                // gives "Lab1"; a shorter matching line makes Substring throw,
                                // which the catch turns into an empty string.
                                strInfo = strLine.Substring(15);
                                break;
                            }
                        }

                        if (info == InstrumentInformation.InstrumentSerialNumber)
                        {
                            if (strLine.IndexOf("InstrumentSerialNumber") != -1)
                            {
                                // 23 is the length of "InstrumentSerialNumber=", the 22-letter key
                                // plus the equals sign.
                                strInfo = strLine.Substring(23);
                                break;
                            }
                        }

                        if (info == InstrumentInformation.LastLoginUser)
                        {
                            if (strLine.IndexOf("LastLoginUser") != -1)
                            {
                                // 14 is the length of "LastLoginUser=".
                                strInfo = strLine.Substring(14);
                                break;
                            }
                        }

                        if (info == InstrumentInformation.DeviceVersion)
                        {
                            if (strLine.IndexOf("DeviceVersion") != -1)
                            {
                                // 14 is the length of "DeviceVersion=", the same as for
                                // LastLoginUser.
                                strInfo = strLine.Substring(14);
                                break;
                            }
                        }
                    }
                }
                return strInfo;
            }
            catch (Exception ex)
            {
                HandleException.Process("Read from System_Info.txt : " + ex.Message);

                return string.Empty;
            }    
        }

        /// <summary>
        /// Replace the value in an existing text file; the key is appended when it is not found.
        /// </summary>
        /// <param name="info">instrument info</param>
        /// <param name="newValue">new value to replace</param>
        /// <returns>true: if the new value successfully replace the existing value; otherwise, false</returns>
        public static bool WriteToTxt(InstrumentInformation info, string newValue)
        {            
            bool blnResult = false;
            try
            {
                string line = null;
                // The key text is the enum member's name, so the lines written here have the same
                // "Key=" prefixes that ReadFromTxt strips.
                string infoString = info.ToString();
                StringBuilder strBody = new StringBuilder();
                bool blnFound = false;
                
                // A missing file makes the reader throw, the catch returns false, and no file is
                // created.
                using (StreamReader appReader = new StreamReader(SystemInfoTextPath))
                {
                    while ((line = appReader.ReadLine()) != null)
                    {
                        // Every line containing the key is rewritten; there is no break, unlike
                        // ReadFromTxt.
                        if (line.IndexOf(infoString) != -1)
                        {
                            line = string.Format("{0}={1}", infoString, newValue);
                            blnFound = true;
                        }
                        strBody.AppendLine(line);
                    }
                }                

                FileInfo file = new FileInfo(SystemInfoTextPath);
                // Attributes are cleared to Normal before writing and are not set back afterwards.
                file.Attributes = FileAttributes.Normal;

                if (!blnFound)
                {
                    strBody.AppendLine(string.Format("{0}={1}", infoString, newValue));
                }

                // This constructor overwrites the file with the rebuilt body.
                using (StreamWriter appWriter = new StreamWriter(SystemInfoTextPath))
                {
                    appWriter.Write(strBody.ToString());
                }
                    
                // true is returned only after the rewrite completes without an exception.
                blnResult = true;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("InstrumentSettingsHelper: WriteToTxt: {0}",ex.Message));
            }
            
            return blnResult;
        }
    }
}
