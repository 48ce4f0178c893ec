namespace Agilent.Instrumentation.Framework.Bluejay.Enums
{
    /// <summary>    
	/// Class Name:     ResultState
	/// Date:           26 Oct 2010    
	/// History:        Initial release
	/// </summary>
    public enum ResultState
    {
        /// <summary>
        /// Pass is 0 and therefore the default; the values follow declaration order.
        /// </summary>
        Pass,
        Fail,
        TimeOut,
        UserAbort,
        FatalError
    }
}
