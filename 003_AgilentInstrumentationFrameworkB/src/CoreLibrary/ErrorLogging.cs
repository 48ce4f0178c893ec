using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    /// <summary>
    /// One error entry written by CoreIntergration.LogError: the error ID, the module, the end user
    /// text and the error type from the error library.
    /// </summary>
    internal class ErrorLogging
    {
        public ErrorLogging(string errorID, string moduleName, string errorMessage, ErrorType errorType)
        {
            ErrorID = errorID;
            ModuleName = moduleName;
            ErrorMessage = errorMessage;
            ErrorType = errorType;
        }

        public string ErrorID { get; private set; }

        public string ModuleName { get; private set; }

        public string ErrorMessage { get; private set; }

        public ErrorType ErrorType { get; private set; }
    }
}
