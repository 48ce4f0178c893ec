#region Using directives





using System.Windows.Forms;

#endregion

namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    /// <summary>
    /// Defines a custom mouse click event args object 
    /// </summary>
    public class TreeNodeMouseClickEventArgs : MouseEventArgs
    {
        #region Fields
        /// <summary>
        /// May be null when no node matched the click. ToString reads its Text, so it must be set
        /// before the args are formatted.
        /// </summary>
        private TreeNode nodeValue;
        #endregion

        #region Constructor
        /// <summary>
        /// The TreeNodeMouseClickEventArgs constructor
        /// </summary>
        /// <param name="node">Node</param>
        /// <param name="button">Mouse button</param>
        /// <param name="clicks">Number of mouse clicks</param>
        /// <param name="x">Mouse event x coordinate</param>
        /// <param name="y">Mouse event y coordinate</param>
        public TreeNodeMouseClickEventArgs(TreeNode node, MouseButtons button,
            int clicks, int x, int y)
            : base(button, clicks, x, y, 0)
        {
            // The base always gets a wheel delta of 0; a node click carries no wheel movement.
            // Only the node is kept here.
            nodeValue = node;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Clicked node
        /// </summary>
        public TreeNode Node
        {
            get
            {
                return nodeValue;
            }
            set
            {
                // Replacing the node after OnNodeMouseClick has started does not change which node
                // was selected or toggled. Only handlers that read Node later see the new value.
                nodeValue = value;
            }
        }
        #endregion

        #region Methods
		/// <summary>
        /// Returns text information on the state of the object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            //Exempt the following line from FxCop since many call lines are required to format it
            return string.Format( ///CPM_EXEMPT
                "TreeNodeMouseClickEventArgs\r\n\tNode: {0}\r\n\tButton: {1}\r\n\tX: {2}\r\n\tY: {3}",
                nodeValue.Text, Button.ToString(), X, Y);
        }
        #endregion
    }
}
