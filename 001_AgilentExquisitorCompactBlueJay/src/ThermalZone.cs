namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Thermal Zones defined
    /// </summary>
    public enum ThermalZone
    {
        /// <summary>
        /// None is the first member, so it is the default value.
        /// </summary>
        None,

        /// <summary>
        /// The zone A
        /// </summary>
        ZoneA,

        /// <summary>
        /// The zone B
        /// </summary>
        ZoneB
    }
}
