/*
 * Classifies an error's source: user-added, firmware warning or error, system, or undefined.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public enum ErrorType
    {
        ADD_BY_USER,
        FIRMWARE_WARNING,
        FIRMWARE_ERROR,
        SYSTEM_ERROR,
        UNDEFINED
    }
}
