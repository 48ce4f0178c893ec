namespace Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification
{
    /// <summary>
    /// What FindFirstDevice's search parameter names.
    /// </summary>
    public enum DeviceSearchType
    {
        DeviceSearchByLegacyName = 0
    }
}
