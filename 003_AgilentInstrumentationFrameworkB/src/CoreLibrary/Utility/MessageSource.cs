namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.Utility
{
    /// <summary>
    /// CAN device IDs of the thermal cycler's boards (001 ModuleName: PCR, PCR_HOTTOP_X/Z).
    /// </summary>
    public static class MessageSource
    {
        public const byte PeltierRemote = 0x02;
        public const byte PcrXRemote = 0x22;
        public const byte PcrZRemote = 0x42;
    }
}
