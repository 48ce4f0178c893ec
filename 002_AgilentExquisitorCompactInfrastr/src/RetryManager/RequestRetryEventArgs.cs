/*
 * Event data RetryManager passes to its requestRetryAction after a task's first failure. The
 * handler writes its choice into IsRetry, and RetryManager reads it back once the action returns.
 */
using System;

namespace Agilent.Exquisitor.Compact.Infrastructure.RetryManager
{
    public enum RetryAction
    {
        /// <summary>
        /// Ignore is zero, so IsRetry reads Ignore unless the handler sets it, and RetryManager
        /// then aborts the call.
        /// </summary>
        Ignore = 0,
        Retry = 1,
        Abort = 2
    }

    #region RequestRetryEventArgs

    public class RequestRetryEventArgs : RetryEventArgsBase
    {
        #region Constructor

        public RequestRetryEventArgs(Exception ex, string moduleName, object moduleID) :
            base(ex)
        {
            // Goes through the base class's protected setter.
            ModuleName = moduleName;
            ModuleID = moduleID;
        }

        #endregion Constructor

        #region Public Properties

        public RetryAction IsRetry { get; set; }
        public object ModuleID { get; private set; }

        #endregion Public Properties
    }

    #endregion RequestRetryEventArgs
}
