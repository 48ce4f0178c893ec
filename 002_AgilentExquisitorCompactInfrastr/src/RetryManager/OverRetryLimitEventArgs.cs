/*
 * Event data passed to overRetryLimitAction when retries run out, holding the retry limit and the
 * error from the final attempt.
 */
using System;

namespace Agilent.Exquisitor.Compact.Infrastructure.RetryManager
{
    public class OverRetryLimitEventArgs : RetryEventArgsBase
    {
        public OverRetryLimitEventArgs(uint maxRetry, Exception ex) : base(ex)
        {
            MaxRetry = maxRetry;
        }

        public UInt32 MaxRetry { get; set; }
    }
}
