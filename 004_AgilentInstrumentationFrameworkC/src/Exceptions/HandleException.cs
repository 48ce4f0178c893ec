/*
 * Writes error messages to the application error log through ErrorLogger, cutting each message at
 * the marker "StackTrace:". The object-array overload stores the text from the marker onward as
 * the trace, while the Exception overload drops that text and stores exception.ToString() instead.
 */
namespace Agilent.Instrumentation.Framework.Core.Exceptions
{
    using System;
    using Agilent.Exquisitor.Compact.Infrastructure.Exceptions;
    using Agilent.Instrumentation.Framework.Core.Logger;

    public static class HandleException
    {
        #region Fields (1)

        /// <summary>
        /// Read by Logger.LogDebug: while this is false, each LogDebug call first deletes the
        /// existing debug log file.
        /// </summary>
        public  static bool  internalErrorOccured = false;

        #endregion Fields

        #region Methods (2)

        // Public Methods (2) 

        public static void Process(string Message, params object[] objParam)
        {
            String strMessage = String.Empty;
            String strStackTrace = String.Empty;

            // Example: "Bad value StackTrace: at X" gives the message "Bad value " and the trace
            // "StackTrace: at X", so the marker stays with the trace. A message without the marker
            // is logged with an empty trace.
            int lMessageLength = Message.IndexOf("StackTrace:");

            // SplitMessage
            if (lMessageLength == -1)
            {
                strMessage = Message;
            }
            else
            {
                strMessage = Message.Substring(0, lMessageLength);
                strStackTrace = Message.Substring(lMessageLength, Message.Length - lMessageLength);
            }
            
            // Log into AppErr.txt
            Agilent.Instrumentation.Framework.Core.Logger.ErrorLogger.Instance.AddError(
                "8000",
                strMessage,
                strStackTrace,
                LogType.AppErr);
        }

        public static void Process(string Message, Exception exception)
        {
            String strMessage = "";

            // Only the text before the marker is kept. exception must not be null, because its
            // ToString supplies the trace.
            if(Message.IndexOf("StackTrace:")==-1)
                strMessage = Message;
            else
                strMessage = Message.Substring(0, Message.IndexOf("StackTrace:"));

            // Log into AppErr.txt
            Agilent.Instrumentation.Framework.Core.Logger.ErrorLogger.Instance.AddError(
                "8000", 
                strMessage,
                exception.ToString(), 
                LogType.AppErr);
        }

        #endregion Methods
    }
}
