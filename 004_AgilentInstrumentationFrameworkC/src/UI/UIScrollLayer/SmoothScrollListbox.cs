using System;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UI.UIMainLayer;

namespace Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer
{
    using Control = System.Windows.Forms.Control;

    /// <summary>
    /// The window a UIScrollLayer is seen through. Dragging anywhere on the layer moves it in the
    /// scroll direction, never past its edges.
    /// </summary>
    public class SmoothScrollListbox : UserControl
    {
        /// <summary>
        /// Raised when a drag has moved the layer, so a scroll bar can follow.
        /// </summary>
        public event EventHandler OffsetChanged;

        private Panel itemsPanel;
        private ScrollType _scrollType;
        private bool m_EnableScrolling = true;
        private bool mouseIsDown = false;
        private Point previousPoint = Point.Empty;

        private MouseEventHandler mouseDownEventHandler;
        private MouseEventHandler mouseUpEventHandler;
        private MouseEventHandler mouseMoveEventHandler;

        public SmoothScrollListbox(ScrollType scrollType)
        {
            _scrollType = scrollType;
            itemsPanel = new Panel();
            itemsPanel.Location = Point.Empty;
            Controls.Add(itemsPanel);

            mouseDownEventHandler = new MouseEventHandler(MouseDownHandler);
            mouseUpEventHandler = new MouseEventHandler(MouseUpHandler);
            mouseMoveEventHandler = new MouseEventHandler(MouseMoveHandler);
        }

        /// <summary>
        /// Turned off while a child (a combo box list) handles the drag itself.
        /// </summary>
        public bool EnableScrolling
        {
            get { return m_EnableScrolling; }
            set { m_EnableScrolling = value; }
        }

        public ScrollType ScrollMethod
        {
            get { return _scrollType; }
        }

        /// <summary>
        /// The layer's offset (0 or negative) in the scroll direction, as a UIVirtualScrollBar
        /// takes it for Scroll_Offset.
        /// </summary>
        public int Scroll_Bar_Offset
        {
            get { return _scrollType == ScrollType.Horizontal ? itemsPanel.Left : itemsPanel.Top; }
        }

        /// <summary>
        /// Moves the layer to the offset (0 or negative), kept inside its edges.
        /// </summary>
        public int Scroll_Layer_Offset
        {
            get { return Scroll_Bar_Offset; }
            set
            {
                if (_scrollType == ScrollType.Horizontal)
                {
                    itemsPanel.Left = Clamp(value, Width - itemsPanel.Width);
                }
                else
                {
                    itemsPanel.Top = Clamp(value, Height - itemsPanel.Height);
                }
            }
        }

        /// <summary>
        /// Fits the scrolled area to the layer again after its content or size changed.
        /// </summary>
        public void RefreshItem()
        {
            if (itemsPanel.Controls.Count > 0)
            {
                itemsPanel.Size = itemsPanel.Controls[0].Size;
            }
            Scroll_Layer_Offset = Scroll_Bar_Offset;
            Refresh();
        }

        /// <summary>
        /// Shows the control filling the scrolled area, which starts at its size; a page that sizes
        /// the control's Parent to its content sizes the layer with it.
        /// </summary>
        public void AddItem(Control control)
        {
            control.Location = Point.Empty;
            itemsPanel.Size = control.Size;
            control.Dock = DockStyle.Fill;
            itemsPanel.Controls.Add(control);
            Utils.SetHandlers(control, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler);
            control.ControlAdded += new ControlEventHandler(ControlAddedHandler);
        }

        /// <summary>
        /// A control put on the layer after it was added (a list built when the page loads) drags
        /// the layer too.
        /// </summary>
        private void ControlAddedHandler(object sender, ControlEventArgs e)
        {
            Utils.SetHandlers(e.Control, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler);
        }

        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            mouseIsDown = true;
            previousPoint = Control.MousePosition;
        }

        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (!mouseIsDown || !m_EnableScrolling)
            {
                return;
            }
            Point current = Control.MousePosition;
            switch (_scrollType)
            {
                case ScrollType.Vertical:
                    itemsPanel.Top = Clamp(itemsPanel.Top + current.Y - previousPoint.Y, Height - itemsPanel.Height);
                    break;
                case ScrollType.Horizontal:
                    itemsPanel.Left = Clamp(itemsPanel.Left + current.X - previousPoint.X, Width - itemsPanel.Width);
                    break;
            }
            previousPoint = current;
            if (OffsetChanged != null)
            {
                OffsetChanged(this, EventArgs.Empty);
            }
        }

        private void MouseUpHandler(object sender, MouseEventArgs e)
        {
            mouseIsDown = false;
        }

        /// <summary>
        /// Keeps the offset between the far limit (negative when the layer is larger) and 0.
        /// </summary>
        private static int Clamp(int offset, int limit)
        {
            if (offset > 0)
            {
                return 0;
            }
            return offset < Math.Min(0, limit) ? Math.Min(0, limit) : offset;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (Control c in itemsPanel.Controls)
                {
                    Utils.RemoveHandlers(c, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler);
                }
            }
            base.Dispose(disposing);
        }
    }
}
