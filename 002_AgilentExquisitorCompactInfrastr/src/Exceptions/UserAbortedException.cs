using System;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// Thrown when the user stops the running operations.
    /// </summary>
    public class UserAbortedException : Exception
    {
        public UserAbortedException(string message)
            : base(message)
        {
        }
    }
}
