/*
 * Event data for a process that is starting. It carries the same four values as the completion
 * data: protocol area, process ID, subprocess flag and behaviour, all fixed by the constructor for
 * outside code.
 */
using System;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.ProtocolServices
{
    public class ProcessStartedEventArgs : EventArgs
    {
        public ProcessStartedEventArgs(ProtocolArea area, int processID, bool isSubProcess, ProcessBehaviour processBehavior)
        {
            Area = area;
            ProcessID = processID;
            IsSubProcess = isSubProcess;
            ProcessBehavior = processBehavior;
        }

        public ProtocolArea Area { get; private set; }
        public int ProcessID { get; private set; }
        public bool IsSubProcess { get; private set; }
        public ProcessBehaviour ProcessBehavior { get; private set; }
    }
}
