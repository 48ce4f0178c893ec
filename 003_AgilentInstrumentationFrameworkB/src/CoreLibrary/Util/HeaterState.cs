namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.Util
{
    /// <summary>
    /// Heater general configuration: the number of plateau segments it runs (none when off).
    /// </summary>
    public enum HeaterState : byte
    {
        OFF = 0,
        ON = 1
    }
}
