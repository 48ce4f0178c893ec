/*
 * Describes how one operation ended, for OperationCompleted handlers. Everything except
 * ProtocolArea and IsRetry is fixed when constructed, and handlers write IsRetry for the raiser to
 * read back.
 */
using System;
using System.Collections;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public class OperationCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Passes no error bits, so ErrorBits comes only from a firmware exception.
        /// </summary>
        public OperationCompletedEventArgs(Operation operation, OperationResult result, Exception exception, string moduleName)
            : this(operation, result, 0, exception, moduleName, null)
        {
        }

        public OperationCompletedEventArgs(Operation operation, OperationResult result, int errorCode, Exception exception, string moduleName, BitArray errorBits)
        {
            Operation = operation;
            Result = result;
            // Explicit bits take precedence. Otherwise they are taken from a
            // FirmwareErrorException or FirmwareWarningException, and they stay null for any other
            // exception or a null one.
            if (errorBits == null)
            {
                if (exception is FirmwareErrorException)
                {
                    FirmwareErrorException fwEx = exception as FirmwareErrorException;
                    ErrorBits = fwEx.ErrorBits;
                }
                else if (exception is FirmwareWarningException)
                {
                    FirmwareWarningException fwEx = exception as FirmwareWarningException;
                    ErrorBits = fwEx.ErrorBits;
                }
            }
            else
            {
                ErrorBits = errorBits;
            }

            Exception = exception;
            ModuleName = moduleName;
            this.ProtocolArea = ProtocolArea.Undefined;
            if (operation != null)
            {
                // ID mirrors operation.ID and stays 0 when there is no operation.
                ID = operation.ID;
            }
        }

        public string ModuleName { get; private set; }
        public Operation Operation { get; private set; }
        public OperationResult Result { get; private set; }
        public Exception Exception { get; private set; }
        public BitArray ErrorBits { get; private set; }
        public int ID { get; private set; }
        public ProtocolArea ProtocolArea { get; set; }
        
        /// <summary>
        /// The retry action chosen by a handler; ModuleBase.OnOperationCompleted returns this value
        /// to the module after raising the event.
        /// </summary>
        public RetryManager.RetryAction IsRetry { get; set; }
    }
}
