namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>    
	/// Class Name:     ProtocolRunCategory
	/// Date:           23 Dec 2010    
	/// History:        Initial relase
	/// </summary>
    public enum ProtocolRunCategory
    {
        /// <summary>
        /// Values follow declaration order, with the 4-sample group first; None is last at 12.
        /// </summary>
        S4QPre = 0,
        S4QPost,
        S4QC,
        S4Pre,
        S4Post,
        S4C,
        S8QPre,
        S8QPost,
        S8QC,
        S8Pre,
        S8Post,
        S8C,
        None
    }
	
}
