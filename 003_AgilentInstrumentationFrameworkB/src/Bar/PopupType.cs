namespace Agilent.Instrumentation.Framework.Bluejay.Bar
{
    /// <summary>    
	/// Class Name:     PopupType
	/// Date:           04 Jul 2011    
	/// History:        Initial relase
	/// </summary>
    public enum PopupType
    {
        /// <summary>
        /// None is 0 and means that no popup is shown by default.
        /// </summary>
        None = 0,
        UserSetting,
        NetworkControl,
        ErrorList
    }
}
