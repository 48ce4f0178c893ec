namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>    
	/// Class Name:     EnzymaticFragmentationInfo
	/// Date:           - 
	/// History:        12 Oct 2011 - Initial relase
	/// </summary>
    public enum EnzymaticFragmentationInfo
    {
        /// <summary>
        /// NotApplicable (0) is the default value; in that case the run setup page hides the
        /// fragmentation row.
        /// </summary>
        NotApplicable = 0,
        Yes = 1,
        No = 2
    }
}
