namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
    /// <summary>    
	/// Class Name:     ConvertionType
	/// Date:           25 Jul 2011    
	/// History:        Initial relase
	/// </summary>	    
    public enum ConvertionType
    {
        /// <summary>
        /// Unsigned is 0 and is the default value.
        /// </summary>
        Unsigned,
        Integer,
        Floating
    }
}
