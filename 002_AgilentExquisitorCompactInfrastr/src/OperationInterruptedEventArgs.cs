/*
 * Carries an interrupted operation to handlers; IsCancel starts false and is read back by the
 * raiser after the handlers have run.
 */
using System;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public class OperationInterruptedEventArgs : EventArgs
    {
        public Operation Operation { get; private set; }
        public bool IsCancel { get; set; }

        public OperationInterruptedEventArgs(Operation operation)
        {
            Operation = operation;
            IsCancel = false;
        }
    }
}
