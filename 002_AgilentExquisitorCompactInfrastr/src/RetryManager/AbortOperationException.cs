/*
 * Exception thrown by RetryManager when a failed task is aborted or ignored instead of retried; it
 * carries the caller's ID and name and wraps the original error as InnerException.
 */
using System;
namespace Agilent.Exquisitor.Compact.Infrastructure.RetryManager
{
    public class AbortOperationException : Exception
    {
        public AbortOperationException(string message, Exception ex, object callerID, string moduleName) : base(message, ex)
        {
            ModuleID = callerID;
            ModuleName = moduleName;
        }

        public string ErrorName
        {
            // Fixed error key, identical for every instance.
            get { return "ABORTED_OPERATION"; }
        }

        public object ModuleID { get; private set; }
        public string ModuleName { get; private set; }
    }
}
