namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    /// <summary>    
	/// Class Name:     TreeNodeMouseClickEventHandler
	/// Date:           25 Jul 2011    
	/// History:        Initial relase
	/// </summary>	    
    public delegate void TreeNodeMouseClickEventHandler(object sender, TreeNodeMouseClickEventArgs e);
}
