/*
 * Base event data for retry events, holding the error that triggered them; only subclasses can set
 * ModuleName.
 */
using System;
namespace Agilent.Exquisitor.Compact.Infrastructure.RetryManager
{
    public class RetryEventArgsBase : EventArgs
    {
        public RetryEventArgsBase(Exception ex)
        {
            InnerException = ex;
        }

        public Exception InnerException { get; private set; }
        public string ModuleName { get; protected set; }
    }
}
