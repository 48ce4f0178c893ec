namespace Agilent.Common.Compact.Logging
{
    /// <summary>
    /// The log area
    /// </summary>
    public enum LogArea
    {
        /// <summary>
        /// Generic area
        /// </summary>
        Generic,
        /// <summary>
        /// For pipette area
        /// </summary>
        Pipette,
        /// <summary>
        /// Time limit area
        /// </summary>
        TimeConstraints,
        /// <summary>
        /// Log all area
        /// </summary>
        All,
        /// <summary>
        /// Device area
        /// </summary>
        Device,
        /// <summary>
        /// Firmware area
        /// </summary>
        Firmware,
        /// <summary>
        /// Hardware area
        /// </summary>
        Hardware,
        /// <summary>
        /// Instrument area
        /// </summary>
        Instrument,
        /// <summary>
        /// System area
        /// </summary>
        System,
        /// <summary>
        /// Protocol area
        /// </summary>
        Protocol
    }
}
