using System;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// Error detected by the software itself; ErrorName is the error-table key that the error
    /// library looks the handling up by. errorCode is the key's position in that table.
    /// </summary>
    public class SystemErrorException : Exception
    {
        public SystemErrorException(string message, int errorCode, string errorInfo)
            : base(message)
        {
            ErrorName = errorInfo;
        }

        public string ErrorName { get; private set; }
        public string ModuleName { get; set; }
    }
}
