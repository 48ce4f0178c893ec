/*
 * Wraps a single child control in a list row 80 pixels high, keeps the child as wide as the row,
 * and responds to clicks according to the list type. The child gets this row as its parent at
 * construction or through Add. The row's private Dispose releases the child, whether it is reached
 * through IDisposable or through the UIBaseDisposing hook. Clone copies a row through an XML
 * serialization round trip.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;

using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Core.UI.UIListBoxItem
{
	using Control = System.Windows.Forms.Control;
	/// <summary>
	/// Summary description for UIVListItem.
	/// </summary>
	public class UIListBoxItem : UIBase, IDisposable
	{
        #region IDisposable Members

        /// <summary>
        /// Inside this class the call binds to the private Dispose below, which releases the child
        /// item.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
        }

        #endregion
        
        /// <summary>
        /// UIListBoxItem constructor
        /// </summary>
        public UIListBoxItem(Control _item, ListBoxType listType)
            : base(null)
        {
            _listType = listType;
            Height = 80;
            item = _item;

            // Height is set first, so the child takes the row's current bounds, including the
            // 80-pixel height.
            item.Bounds = Bounds;
            item.Parent = this;
        }

        public UIListBoxItem(Control _item, ListBoxType listType, bool isStandAloneComponent)
            : base(null)
        {
            _listType = listType;
            Height = 80;
            item = _item;
            item.Bounds = Bounds;
            item.Parent = this;

            this.isStandAloneComponent = isStandAloneComponent;
        }

        #region overrides
        private ListBoxType _listType;


        /// <summary>
        /// WinForm OnResize Event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Only the width follows the row; the child's height and position stay as they were.
            if (item != null)
                item.Width = Width;
        }

        /// <summary>
        /// NOT APPLICABLE
        /// </summary>
        public override void RaiseRemoteAccessAction()
        {
            
        }

        /// <summary>
        /// Implements UIDispose and will automatically dispose UI components
        /// </summary>
        protected override void UIBaseDisposing()
        {
           Dispose();
        }

        /// <summary>
        /// Implements UISelected
        /// </summary>
        /// <param name="sender"></param>
        protected override void UIBaseSelected(object sender)
        {
            base.UIBaseSelected(sender);
        }

        /// <summary>
        /// Implements UIClicked
        /// </summary>
        protected override void UIBaseClicked()
        {
            // Only RadioList rows act on a click, by closing the current dialog with OK; CheckList
            // and ListView clicks have no effect here.
            switch (_listType)
            {
                case ListBoxType.CheckList:
                    break;
                case ListBoxType.ListView:
                    break;
                case ListBoxType.RadioList:
                    CoreForm.CoreForm.CloseDialog(DialogResult.OK);
                    break;
            }
        }

        /// <summary>
        /// Implements UIBeginPaint
        /// </summary>
        /// <param name="e"></param>
        protected override void UIBeginPaint(PaintEventArgs e)
        {
        }

        #endregion

        #region public methods

        /// <summary>
        /// Clone this object ( clone the ListBoxItem but do not clone the Parent)
        /// </summary>
        /// <returns></returns>
        public UIListBoxItem Clone()
        {
            // Serializes this row to an in-memory XML stream and deserializes it into a new
            // instance. Any failure, including a type that XmlSerializer can't handle, is reported
            // through HandleException.Process and yields null.
            try
            {
                XmlSerializer xmlSerializer = null;
                xmlSerializer = new XmlSerializer(GetType());

                using (MemoryStream ms = new MemoryStream())                
                {
                    xmlSerializer.Serialize(ms, this);
                    // Rewinds the stream so that Deserialize reads from the start of what was just
                    // written.
                    ms.Position = 0;
                    return (UIListBoxItem)(xmlSerializer.Deserialize(ms));
                }
            }
            catch (Exception e)
            {
                HandleException.Process("UIListBoxItem.cs - Clone() : " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Add the item to this control
        /// </summary>
        /// <param name="control">Child Item</param>
        public void Add(Control control)
        {
            // Replaces the child reference and reparents the control. Unlike the constructors, it
            // doesn't copy the row's bounds, and the earlier child is not disposed here.
            item = control;
            control.Parent = this;
        }

        #endregion

        #region private methods

        private Control item = null;
		private String strText = String.Empty;

        /// <summary>
        /// Child item
        /// </summary>
        public Control Item
		{
			get { return item; }
			set { item = value; }
		}

        /// <summary>
        /// Listbox vertical element IDispose
        /// </summary>
		private void Dispose()
		{
			if(item != null)
            {
               // Only the child's immediate base type is compared. A direct UIBase subclass goes
               // through DisposeBase, while anything else, including a class two levels below
               // UIBase, gets Control.Dispose.
               if (item.GetType().BaseType == typeof(UIBase))
                   ((UIBase)item).DisposeBase();
               else
                item.Dispose();
            }
            
            // Clearing the reference makes a repeated call skip the child.
            item = null;
            strText = null;
		}

        #endregion
    }
}
