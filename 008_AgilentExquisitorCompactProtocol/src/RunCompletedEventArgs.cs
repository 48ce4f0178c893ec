/*
 * Carries the outcome, start and stop times, total execution time and area of a finished run to
 * event handlers, with every value set once by the constructor.
 */
using System;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.ProtocolServices
{
    public class RunCompletedEventArgs : EventArgs
    {
        public RunCompletedEventArgs(Result result, DateTime startTime, DateTime stopTime, TimeSpan totalExecutionTime, ProtocolArea protocolArea)
        {
            Result = result;
            // The total is passed in separately and not computed from StopTime minus StartTime, so
            // the two values need not agree.
            TotalExecutionTime = totalExecutionTime;
            StartTime = startTime;
            StopTime = stopTime;
            ProtocolArea = protocolArea;
        }
        public Result Result { get; private set; }
        public TimeSpan TotalExecutionTime { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime StopTime { get; private set; }
        public ProtocolArea ProtocolArea { get; private set; }
    }
}
