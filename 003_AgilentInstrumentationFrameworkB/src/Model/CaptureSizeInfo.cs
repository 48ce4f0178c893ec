/*
 * Three capture-size values, zero meaning not applicable, then small and large.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    public enum CaptureSizeInfo
    {
        NotApplicable = 0,
        Small = 1,
        Large = 2
    }
}
