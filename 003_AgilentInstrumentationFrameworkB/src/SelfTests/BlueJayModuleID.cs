namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
    /// <summary>
    /// CAN device IDs of the instrument's modules as the self tests address them; the values are
    /// the IDs 001 ModuleName names.
    /// </summary>
    public static class BlueJayModuleID
    {
        public const byte PCR = 0x02;
        public const byte BARCODE_SCANNER = 0x03;
        public const byte GANTRY_X = 0x04;
        public const byte GANTRY_Y = 0x05;
        public const byte GANTRY_Z = 0x07;
        public const byte POWER_MISC = 0x08;
        /// <summary>
        /// No module answers to this ID; the self tests skip it like the power board.
        /// </summary>
        public const byte POWER_SQUID = 0x09;
        public const byte CHILLER = 0x0A;
        public const byte HEATER = 0x0D;
        public const byte SHAKER = 0x0E;
        public const byte MAGNET_Z = 0x0F;
        public const byte PCR_HOTTOP_X = 0x22;
        public const byte PIPETTE = 0x26;
        public const byte MAGNET_X = 0x2F;
        public const byte PCR_HOTTOP_Z = 0x42;
    }
}
