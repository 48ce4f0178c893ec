namespace Agilent.Instrumentation.Framework.Bluejay.FirmwareUpgrade
{
    /// <summary>
    /// CAN device IDs handled by the power/misc board (001 ModuleName: POWER_MISC).
    /// </summary>
    public enum PowerMiscID : byte
    {
        PowerMisc = 0x08
    }
}
