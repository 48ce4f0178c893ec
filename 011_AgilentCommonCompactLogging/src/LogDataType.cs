namespace Agilent.Common.Compact.Logging
{
    /// <summary>
    /// Type of the log 
    /// </summary>
    public enum LogDataType
    {
        /// <summary>
        /// Information log.
        /// </summary>
        Info,
        /// <summary>
        /// Error log.
        /// </summary>
        Error,
        /// <summary>
        /// Warning log.
        /// </summary>
        Warning,
        /// <summary>
        /// Script process log. 
        /// </summary>
        Script,
        /// <summary>
        /// Event occurring log
        /// </summary>
        Event,
        /// <summary>
        /// System log
        /// </summary>
        System
    }
}
