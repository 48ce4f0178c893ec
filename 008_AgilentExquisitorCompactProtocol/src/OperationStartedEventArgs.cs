/*
 * Event data for an operation that has started: its protocol area and operation ID. Both are set
 * by the constructor and cannot be set from outside.
 */
using System;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.ProtocolServices
{
    public class OperationStartedEventArgs : EventArgs
    {
        public OperationStartedEventArgs(ProtocolArea area, int operationID)
        {
            Area = area;
            OperationID = operationID;
        }

        public ProtocolArea Area { get; private set; }
        public int OperationID { get; private set; }
    }
}
