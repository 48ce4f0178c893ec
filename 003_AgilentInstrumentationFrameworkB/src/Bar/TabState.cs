namespace Agilent.Instrumentation.Framework.Bluejay.Bar
{
    /// <summary>
    /// Class Name:   TabState
    /// Date:          20 Oct 2010
    /// Description:   Provides the state of tab panel
    /// History:      20 Oct 2010 - Initial release
    /// </summary>	
    public enum TabState
    {
        /// <summary>
        /// Invisible is 0, so a default value hides the tab.
        /// </summary>
        Invisible = 0, 
        Active,
        Inactive
    }
}
