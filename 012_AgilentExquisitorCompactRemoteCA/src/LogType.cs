/*
 * Names the two categories of log entry, application and hardware errors.
 */
namespace Agilent.Exquisitor.Compact.RemoteCAN
{
    public enum LogType
    {
        AppErr,
        HardwareErr,
    }
}
