namespace Agilent.Instrumentation.Framework.Bluejay.SystemSettings
{
    /// <summary>    
	/// Class Name:     InstrumentInformation
	/// Date:           13 Aug 2011    
	/// History:        Initial relase
	/// </summary>
    public enum InstrumentInformation
    {
        /// <summary>
        /// The values start at 0 in declaration order.
        /// </summary>
        InstrumentName = 0,
        InstrumentSerialNumber,
        LastLoginUser,
        DeviceVersion
    }
}
