namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>    
	/// Class Name:     DiagUserTestStatus
	/// Date:           10 Aug 2011    
	/// History:        Initial relase
	/// </summary>
    public enum DiagUserTestStatus
    {
        /// <summary>
        /// Passed is 0, so it is the default value rather than Idle.
        /// </summary>
        Passed,
        Error,
        Skipped,
        Aborted,
        Reset,
        Idle
    }
}
