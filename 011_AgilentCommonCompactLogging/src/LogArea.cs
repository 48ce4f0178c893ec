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
        All
    }
}
