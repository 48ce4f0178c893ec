#region Using directives

using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Core;

#endregion
namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    /// <summary>
    /// Custom TreeView control derived from the standard winctrls TreeView control to add mouse
    /// click functionality
    /// </summary>
    internal class TreeViewControl : TreeView
	{
		#region Fields
		/// <summary>
		/// Backing delegate for NodeMouseClick. The accessors are written out so that add and
		/// remove can be synchronized.
		/// </summary>
		private TreeNodeMouseClickEventHandler nodeMouseClickHandler;
		/// <summary>
		/// Parent whose WM_NOTIFY was hooked. It is kept because by the time OnParentChanged runs,
		/// Parent already returns the new parent, and the old one is needed for unhooking.
		/// </summary>
		private Control prevParent = null;
        #endregion
        #region Constructor
		/// <summary>
		/// TreeView control Constructor
		/// </summary>
		public TreeViewControl()
		{
            // Remove border in .net if it is visible
            Win32.ShowBorder(Handle, false);
		}
        #endregion

		/// <summary>
		/// Raises the Event
		/// </summary>
        /// <param name="e">A containing the event data.</param>
        protected override void OnParentChanged(EventArgs e)
		{
			// Force the TreeView to update its background colour to white
			BackColor = Color.White;

			// Unhook WM_NOTIFY if we have hooked it previously
			if (prevParent != null)
			{
				// Unhooking uses the old parent, so the window this control has left stops routing
				// WM_NOTIFY to WM_Notify_Handler.
				WndProcHooker.UnhookWndProc(prevParent, Win32.WM_NOTIFY);
			}

			// Hook the new parents WM_NOTIFY message
			prevParent = Parent;
			// Parent is null when the control is removed from its container. Nothing is hooked
			// then, and prevParent is also null, so the next parent change skips unhooking.
			if (Parent != null)
			{
				WndProcHooker.HookWndProc(Parent,
					new WndProcHooker.WndProcCallback(WM_Notify_Handler),
					Win32.WM_NOTIFY);
			}
            // The base runs last, so ParentChanged subscribers see the background colour and the
            // hook already in place.
            base.OnParentChanged(e);
		}

		#region Events
		/// <summary>
		/// Delegate used to describe TreeNode mouse click events
		/// </summary>
		public event TreeNodeMouseClickEventHandler NodeMouseClick 
		{
			// Synchronized locks the instance around add and remove. Concurrent += and -= cannot
			// then lose a handler through the non-atomic delegate combine.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				nodeMouseClickHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				nodeMouseClickHandler -= value;
			}
		}
		/// <summary>
		/// Raises the Event
		/// </summary>
		/// <param name="e">The <see cref="TreeNodeMouseClickEventArgs"/> instance containing the event data.</param>
		protected void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
		{
			// With no subscriber the click does nothing: the node is neither selected nor expanded
			// or collapsed. e.Node must not be null, because SelectedNode is dereferenced right
			// after it is assigned.
			if (nodeMouseClickHandler != null)
			{
				// Select the TreeNode
				SelectedNode = e.Node;
				// Cycle the expanded or collapsed state of the treenode
                if (SelectedNode.IsExpanded)
                {
                    // An expanded node always collapses, whether or not it still has children.
                    SelectedNode.Collapse();
                }
                else if (SelectedNode.Nodes.Count > 0)
                {
                    // A collapsed node expands only if it has children, so clicking a leaf leaves
                    // its state unchanged.
                    SelectedNode.Expand();
                }
				// Handlers run after the selection and the toggle, so they see the new
				// SelectedNode and IsExpanded values.
				nodeMouseClickHandler(this, e);

			}
		}
		#endregion
		/// <summary>
		/// Raises the MouseMove event
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Call the base class implementation
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Raises the MouseDown event
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Call the base class implementation
			base.OnMouseDown(e);
		}

		#region Windows callbacks
		/// <summary>
		/// Generic handler for WM_NOTIFY events from the control's parent
		/// </summary>
		/// <param name="hwnd">Window handle that the message was posted to</param>
		/// <param name="msg">Message identifier</param>
		/// <param name="wParam">WPARAM forwarded from CallWndProc</param>
		/// <param name="lParam">LPARAM forwarded from CallWndProc</param>
		/// <param name="handled">Set to false if the message has been processed
		/// completely and should not be passed on to the default window procedure</param>
		/// <returns></returns>
		private int WM_Notify_Handler(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled)
		{
			// Pull the NMHDR struct out of LPARAM
			Win32.NMHDR header = new Win32.NMHDR();
			// NMHDR is a class, so PtrToStructure fills this instance in place. lParam carries the
			// address of the notification header.
			Marshal.PtrToStructure(new IntPtr(lParam), header);

			return 0;
		}

		private int WM_MOUSE_Handler(IntPtr hwnd, uint msg, uint wParam, int lParam,
			ref bool handled)
		{
			// Pull the NMHDR struct out of LPARAM
			Win32.NMHDR header = new Win32.NMHDR();
			Marshal.PtrToStructure(new IntPtr(lParam), header);

			return 0;
		}
		#endregion

		/// <summary>
		/// Raises the NodeMouseClick event by wrapping a TreeNodeMouseClickEventArgs 
		/// object and firing the event
		/// </summary>
		/// <param name="hNode">The handle of the node that was clicked on</param>
		/// <param name="button">The mouse button that was used in the click</param>
		/// <param name="coords">The cordinates of the click</param>
		private void RaiseNodeMouseClickEvent(IntPtr hNode, MouseButtons button,
			Point coords)
		{
			// Taking the handle from Win32, find the .NET representation
			TreeNode node = FindTreeNodeFromHandle(Nodes, hNode);

			// Create the .NET event args associated with the node click event
			TreeNodeMouseClickEventArgs args = new TreeNodeMouseClickEventArgs(
				node, button, 1, coords.X, coords.Y);

			// Fire the .NET TreeNodeMouseClick event
			OnNodeMouseClick(args);
		}

		/// <summary>
		/// Finds the .NET TreeNode instance that wraps the specified handle
		/// </summary>
		/// <param name="tnc">The TreeNodeCollection to search in</param>
		/// <param name="handle">The handle to search with</param>
		/// <returns>The TreeNode that contains the specified handle</returns>
		private TreeNode FindTreeNodeFromHandle(TreeNodeCollection tnc, IntPtr handle)
		{
			// The search descends only into expanded nodes. A handle inside a collapsed subtree is
			// not found, even though that node exists.
			foreach (TreeNode n in tnc)
			{
                if (n.Handle == handle)
				{
					return n;
				}
                if (n.IsExpanded)
				{
					TreeNode child = FindTreeNodeFromHandle(n.Nodes, handle);
					if (child != null)
					{
						return child;
					}
				}
			}

			// Null means no visible node has this handle.
			return null;
		}
        
		/// <summary>
        /// Provides access to scaled parameters required for TreeView control
		/// </summary>
        /// <returns>Rectangle</returns>
        public Rectangle GetScaledInfo()
        {
            // Declare variables
            int screenWidth = Bounds.Width;
            int screenHeight = Bounds.Height;

            // Set up the dimensions of the screens in this object
            return GetScaledBounds(
                this.Bounds,
                new SizeF(screenHeight, screenWidth),
                BoundsSpecified.All);
        }
   }
}
