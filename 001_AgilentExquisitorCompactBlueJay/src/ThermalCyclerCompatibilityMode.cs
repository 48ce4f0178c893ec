namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Defines the Thermal Compatibility Mode
    /// </summary>
    public enum ThermalCyclerCompatibilityMode
    {
        /// <summary>
        /// USE XML Thermal Profile
        /// </summary>
        USE_XML,

        /// <summary>
        /// It will use on board FirmWare with Fixed Point Temperature
        /// </summary>
        USE_FW_INT,

        /// <summary>
        /// It will use on board FirmWare with Floating Point Temperature
        /// </summary>
        USE_FW_FLOAT,
    }
}
