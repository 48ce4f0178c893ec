namespace Agilent.Instrumentation.Framework.Bluejay.Diagnostic
{
    /// <summary>    
	/// Class Name:     CheckBoxLevel
	/// Date:           21 Jun 2011    
	/// History:        24 Jun 2011 - Initial relase
	/// </summary>
    public enum CheckBoxLevel
    {
        /// <summary>
        /// Master is 0 and is the default value.
        /// </summary>
        Master,
        Slave,
        MasterAndSlave
    }
}
