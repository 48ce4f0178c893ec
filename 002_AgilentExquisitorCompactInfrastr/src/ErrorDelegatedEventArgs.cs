/*
 * Carries one delegated error to ErrorDelegated subscribers: the exception, the matched
 * error-library entries, the module, operation and process identity, and any firmware error bits.
 * Everything but IsRetry is fixed at construction. Handlers set IsRetry so the raiser can read the
 * chosen retry action back.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public class ErrorDelegatedEventArgs : EventArgs
    {
        /// <summary>
        /// Only this overload lets the caller mark an error as raised while idle; the others set
        /// IsIdleErrors to false.
        /// </summary>
        public ErrorDelegatedEventArgs(Exception exception, List<ErrorHandlingData> data, string moduleName, int operationID, string operationName, string processName, BitArray errorBits, bool isIdleError)
        {
            Exception = exception;
            ErrorData = data;
            OperationID = operationID;
            OperationName = operationName;
            ModuleName = moduleName;
            ErrorBits = errorBits;
            ProcessName = processName;
            IsIdleErrors = isIdleError;
        }

        public ErrorDelegatedEventArgs(Exception exception, List<ErrorHandlingData> data, string moduleName, int operationID, string operationName, string processName, BitArray errorBits)
        {
            Exception = exception;
            ErrorData = data;
            OperationID = operationID;
            OperationName = operationName;
            ModuleName = moduleName;
            ErrorBits = errorBits;
            ProcessName = processName;
            IsIdleErrors = false;
        }

        /// <summary>
        /// For errors that carry no error bits.
        /// </summary>
        public ErrorDelegatedEventArgs(Exception exception, List<ErrorHandlingData> data, string moduleName, int operationID, string operationName, string processName)
            : this(exception, data, moduleName, operationID, operationName, processName, null)
        {
        }

        /// <summary>
        /// Null when the error came without firmware error bits, as with the shortest constructor.
        /// </summary>
        public BitArray ErrorBits { get; private set; }
        public Exception Exception { get; private set; }
        public List<ErrorHandlingData> ErrorData { get; private set; }
        public string ModuleName { get; private set; }
        /// <summary>
        /// Written by a handler and then copied back by the raiser, as
        /// ModuleContollerBase.OnErrorDelegated does into the completion event's IsRetry.
        /// </summary>
        public RetryManager.RetryAction IsRetry { get; set; }

        public int OperationID { get; private set; }
        public string OperationName { get; private set; }
        public string ProcessName { get; private set; }
        public bool IsIdleErrors { get; private set; }
    }
}
