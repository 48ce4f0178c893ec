/*
 * Event data for a finished process: its protocol area, process ID, whether it is a subprocess,
 * and its behaviour value. All four are set by the constructor and cannot be set from outside.
 */
using System;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.ProtocolServices
{
    public class ProcessCompletedEventArgs : EventArgs
    {
        public ProcessCompletedEventArgs(ProtocolArea area, int processID, bool isSubProcess, ProcessBehaviour processBehavior)
        {
            Area = area;
            ProcessID = processID;
            IsSubProcess = isSubProcess;
            ProcessBehavior = processBehavior;
        }

        public ProtocolArea Area { get; private set; }
        public int ProcessID { get; private set; }
        public bool IsSubProcess { get; private set; }
        public ProcessBehaviour ProcessBehavior {get; private set;}
    }
}
