/*
 * Defines two event-argument types: ErrorInfo carries the fields of one error, and ErrorList wraps
 * a list of AppError records.
 */
using System;
using System.Collections.Generic;

namespace Agilent.Instrumentation.Framework.Core.Logger
{
    public class ErrorInfo : EventArgs
    {
        // Error ID
        public string ErrorID;
        // Module Name
        public string ErrorTitle;
        // Error Description
        public string ErrorDescription;
        //Hardware, Application
        public string ErrorType;

        /// <summary>
        /// Leaves ErrorType empty rather than null when no type is given.
        /// </summary>
        public ErrorInfo(string ID, string Title, string Description)
        {
            ErrorID = ID;
            ErrorTitle = Title;
            ErrorDescription = Description;
            ErrorType = string.Empty;
        }

        public ErrorInfo(string ID, string Title, string Description, string Type)
        {
            ErrorID = ID;
            ErrorTitle = Title;
            ErrorDescription = Description;
            ErrorType = Type;
        }
    }

    public class ErrorList : EventArgs
    {
        public List<AppError> ErrList;

        public ErrorList(List<AppError> _errList)
        {
            // Keeps the caller's list reference, so later changes to that list show through
            // ErrList.
            ErrList = _errList;
        }
    }
}
