/*
 * Exception type whose message constructors also write their message to the debug log through
 * Logger.LogDebug; the parameterless constructor logs nothing.
 */
namespace Agilent.Instrumentation.Framework.Core.Exceptions
{
    using System;
    using Agilent.Instrumentation.Framework.Core;

    public class CoreException : Exception
    {
        #region Constructors (3)

        public CoreException() { }

        /// <summary>
        /// The unformatted format string is what gets logged. string.Format throws FormatException
        /// if the placeholders do not match args.
        /// </summary>
        public CoreException(string format, params object[] args)
            : base(string.Format(format, args))
        { 
            Logger.LogDebug(format);
        }

        public CoreException(string message, Exception innerException)
            : base(message, innerException) 
        {
            Logger.LogDebug(message);
        }

        #endregion Constructors
    }
}
