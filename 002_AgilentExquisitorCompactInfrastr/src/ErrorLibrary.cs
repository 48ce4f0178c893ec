using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// Looks up how an error is handled: firmware error and warning bits by their one-based code,
    /// system errors by name, anything else by text, and an unknown entry when nothing matches.
    /// </summary>
    public class ErrorLibrary
    {
        private static ErrorLibrary s_instance = new ErrorLibrary();

        private ErrorList m_errorList;
        private string m_fileName;

        public ErrorLibrary()
        {
            m_errorList = new ErrorList();
        }

        /// <summary>
        /// Library used by the modules and the protocol handler.
        /// </summary>
        public static ErrorLibrary Instance
        {
            get { return s_instance; }
            set { s_instance = value; }
        }

        /// <summary>
        /// Module names by device ID.
        /// </summary>
        public static Dictionary<byte, string> ModuleDictionary { get; set; }

        /// <summary>
        /// Loads the entries from an XML file; errors reach the caller.
        /// </summary>
        public void Load(string fileName)
        {
            ErrorList errorList = new FileManager<ErrorList>().Load(fileName);
            lock (this)
            {
                m_errorList = errorList ?? new ErrorList();
                if (m_errorList.ErrorDataList == null)
                {
                    m_errorList.ErrorDataList = new List<ErrorHandlingData>();
                }
                m_fileName = fileName;
            }
        }

        /// <summary>
        /// Adds an entry and saves the library to the file it was loaded from.
        /// </summary>
        public void AddErrorHandlingData(ErrorHandlingData errorHandlingData)
        {
            lock (this)
            {
                m_errorList.ErrorDataList.Add(errorHandlingData);
                if (!string.IsNullOrEmpty(m_fileName))
                {
                    new FileManager<ErrorList>().Write(m_errorList, m_fileName);
                }
            }
        }

        /// <summary>
        /// One entry per set bit of a firmware error report.
        /// </summary>
        public List<ErrorHandlingData> GetErrorHandling(string moduleName, BitArray errorIndex)
        {
            return GetHandling(moduleName, errorIndex, ErrorType.FIRMWARE_ERROR, "Received error from {0} :{1}");
        }

        /// <summary>
        /// One entry per set bit of a firmware warning (system condition) report.
        /// </summary>
        public List<ErrorHandlingData> GetWarningHandling(string moduleName, BitArray errorIndex)
        {
            return GetHandling(moduleName, errorIndex, ErrorType.FIRMWARE_WARNING, "Received warning from {0} :{1}");
        }

        /// <summary>
        /// Entries of a system error of the module by its name, else the unknown entry.
        /// </summary>
        public List<ErrorHandlingData> GetSystemHandling(string moduleName, string errorName)
        {
            List<ErrorHandlingData> list;
            lock (this)
            {
                list = m_errorList.ErrorDataList.Where(error => error != null
                                                                && error.Name == errorName
                                                                && error.ExactModuleName.Contains(moduleName)
                                                                && error.ErrorType == ErrorType.SYSTEM_ERROR).ToList();
                list.ForEach(n => n.OriginModuleName = moduleName);
            }
            if (list.Count == 0)
            {
                list.Add(GetUnknownErrorHandlingData(moduleName, errorName));
            }
            return list;
        }

        /// <summary>
        /// Entries of the module whose error text or end-user text equals the text.
        /// </summary>
        public List<ErrorHandlingData> GetErrorHandlingByText(string moduleName, string errorText)
        {
            lock (this)
            {
                List<ErrorHandlingData> list = m_errorList.ErrorDataList.Where(error => error != null
                                                                                     && (error.ErrorText == errorText || error.EndUserErrorText == errorText)
                                                                                     && error.ExactModuleName.Contains(moduleName)).ToList();
                list.ForEach(n => n.OriginModuleName = moduleName);
                return list;
            }
        }

        /// <summary>
        /// Stand-alone entry for an error the library does not know; code 0, reported as warning.
        /// </summary>
        public ErrorHandlingData GetUnknownErrorHandlingData(string moduleName, string errorText)
        {
            ErrorHandlingData errorHandlingData = new ErrorHandlingData();
            errorHandlingData.ActionLevel = ErrorActionLevel.None;
            errorHandlingData.ActionType = ErrorAction.NotApplicable;
            errorHandlingData.ErrorCode = 0;
            errorHandlingData.IsUndefinedError = true;
            errorHandlingData.ModuleName = moduleName;
            errorHandlingData.OriginModuleName = moduleName;
            errorHandlingData.ErrorText = errorText;
            errorHandlingData.ErrorType = ErrorType.FIRMWARE_WARNING;
            return errorHandlingData;
        }

        private List<ErrorHandlingData> GetHandling(string moduleName, BitArray errorIndex, ErrorType errorType, string textFormat)
        {
            List<ErrorHandlingData> list = new List<ErrorHandlingData>();
            if (errorIndex == null)
            {
                return list;
            }

            lock (this)
            {
                for (int index = 0; index < errorIndex.Length; index++)
                {
                    if (errorIndex[index])
                    {
                        // Bit index is zero-based while error codes start at 1.
                        ErrorHandlingData first = m_errorList.ErrorDataList.FirstOrDefault(error => error != null
                                                                                                     && error.ErrorCode == (index + 1)
                                                                                                     && error.ExactModuleName.Contains(moduleName)
                                                                                                     && error.ErrorType == errorType);
                        if (first != null)
                        {
                            first.OriginModuleName = moduleName;
                            list.Add(first);
                        }
                        else
                        {
                            // The text shows the whole bit field, highest byte first.
                            byte[] bytes = new byte[(errorIndex.Length - 1) / 8 + 1];
                            errorIndex.CopyTo(bytes, 0);
                            Array.Reverse(bytes);
                            string errorText = string.Format(textFormat, moduleName, BitConverter.ToString(bytes));
                            List<ErrorHandlingData> handlingByText = GetErrorHandlingByText(moduleName, errorText);
                            if (handlingByText.Count > 0)
                            {
                                list.Add(handlingByText[0]);
                            }
                            else
                            {
                                list.Add(GetUnknownErrorHandlingData(moduleName, errorText));
                            }
                        }
                    }
                }
            }
            return list;
        }
    }
}
