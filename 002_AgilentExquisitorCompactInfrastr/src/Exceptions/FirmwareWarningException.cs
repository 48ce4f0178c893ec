using System.Collections;
using Agilent.Exquisitor.Compact.Infrastructure.Exceptions;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// Warning (system condition) codes reported by a module's firmware.
    /// </summary>
    public class FirmwareWarningException : FirmwareException
    {
        public FirmwareWarningException(string moduleName, string message, BitArray errorBits, byte[] dataBytes)
            : base(moduleName, message, errorBits, dataBytes)
        {
        }
    }
}
