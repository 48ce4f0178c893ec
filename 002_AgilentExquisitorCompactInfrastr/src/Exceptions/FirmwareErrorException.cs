using System.Collections;
using Agilent.Exquisitor.Compact.Infrastructure.Exceptions;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// Error codes reported by a module's firmware.
    /// </summary>
    public class FirmwareErrorException : FirmwareException
    {
        public FirmwareErrorException(string moduleName, string message, BitArray errorBits, byte[] dataBytes)
            : base(moduleName, message, errorBits, dataBytes)
        {
        }
    }
}
