using System;
using System.Collections;

namespace Agilent.Exquisitor.Compact.Infrastructure.Exceptions
{
    /// <summary>
    /// Common base of the errors and warnings a module's firmware reports as a bit field.
    /// </summary>
    public abstract class FirmwareException : Exception
    {
        protected FirmwareException(string moduleName, string message, BitArray errorBits, byte[] dataBytes)
            : base(message)
        {
            ModuleName = moduleName;
            ErrorBits = errorBits;
        }

        /// <summary>
        /// Name of the module that reported the error.
        /// </summary>
        public string ModuleName { get; private set; }

        /// <summary>
        /// Reported bits; bit i stands for error code i + 1.
        /// </summary>
        public BitArray ErrorBits { get; private set; }
    }
}
