namespace Agilent.Common.Compact.IO
{
    /// <summary>
    /// CAN IDs of the instrument's boards, as the host addresses them.
    /// </summary>
    public enum DeviceID : byte
    {
        /// <summary>
        /// Thermal cycler block (its lid clamping).
        /// </summary>
        Clamping = 0x02,
        Barcode = 0x03,
        GantryX = 0x04,
        GantryY = 0x05,
        /// <summary>
        /// Gantry board for power, tips detection, waste bin door sensor and UV light.
        /// </summary>
        GantryPowerMiscUi = 0x06,
        GantryZ = 0x07,
        PowerMisc = 0x08,
        Chiller = 0x0A,
        /// <summary>
        /// Heater shaker magnet: heater.
        /// </summary>
        HSM = 0x0D,
        HSMShaker = 0x0E,
        HSMMagnet = 0x0F,
        ThermalX = 0x22,
        PipetteW = 0x26,
        ThermalZ = 0x42
    }
}
