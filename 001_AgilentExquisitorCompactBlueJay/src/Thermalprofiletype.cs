namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// String names of the thermal profile types.
    /// </summary>
    public static class ThermalProfileTypeName
    {
        /// <summary>
        /// These strings match the enum member names of ThermalProfileType, so they must stay in
        /// step with it when either is renamed.
        /// </summary>
        public const string None = "None";
        public const string PostCapture = "PostCapture";
        public const string PreCapture = "PreCapture";
    }

    /// <summary>
    /// To denote the type of thermal profile to follow, the types are:
    /// - PostCapture
    /// - PreCapture
    /// - None
    /// </summary>
    public enum ThermalProfileType
    {
        /// <summary>
        /// None is zero, so it is the value of an unset field.
        /// </summary>
        None = 0,
        PostCapture,
        PreCapture,
        // Members the application (003) uses.
        RNA
    }
}
