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
        System,
        /// <summary>
        /// Information log.
        /// </summary>
        Information,
        /// <summary>
        /// Debug log.
        /// </summary>
        Debug,
        /// <summary>
        /// Trace of the executed operations.
        /// </summary>
        Trace,
        /// <summary>
        /// Error detail for debugging.
        /// </summary>
        DebugError,
        /// <summary>
        /// Status log.
        /// </summary>
        Status,
        /// <summary>
        /// Problem log.
        /// </summary>
        Problem,
        /// <summary>
        /// Exception log.
        /// </summary>
        Exception,
        /// <summary>
        /// Observation log.
        /// </summary>
        Observation,
        /// <summary>
        /// Production log.
        /// </summary>
        Production,
        /// <summary>
        /// Diagnostic log.
        /// </summary>
        Diagnostic,
        /// <summary>
        /// PCR log.
        /// </summary>
        PCR,
        /// <summary>
        /// Operation progress log.
        /// </summary>
        Operation
    }
}
