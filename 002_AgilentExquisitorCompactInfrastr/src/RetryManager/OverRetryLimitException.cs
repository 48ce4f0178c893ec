/*
 * Exception for a task that went over its retry limit, carrying a module name and the underlying
 * error as InnerException.
 */
using System;

namespace Agilent.Exquisitor.Compact.Infrastructure.RetryManager
{
    public class OverRetryLimitException : Exception
    {
        public OverRetryLimitException(string message, Exception ex, string moduleName)
            : base(message, ex)
        {
            ModuleName = moduleName;
        }

        #region Properties

        public string ErrorName
        {
            // Constant key returned for every instance.
            get { return "OVER_RETRY_LIMIT_1"; }
        }

        public string ModuleName { get; private set; }

        #endregion Properties
    }
}
