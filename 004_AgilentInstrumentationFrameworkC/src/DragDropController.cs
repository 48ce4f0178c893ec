/*
 * Shows a floating popup control that follows the mouse while the left button is held, marks the
 * SmoothListbox items under the cursor as drop targets, and calls their drop handler when the
 * button is released. Init must run first with the host form, because it creates the 50 ms timer
 * and the delDispose delegate that the other methods use. Initalize then records the screen
 * rectangles of the droppable items. ActivateDrag places the popup and starts the timer, and each
 * tick either follows the cursor or, once the button is up, ends the drag.
 * CoreForm.LockBaseComponent is set when a drag starts and cleared at the drop.
 */
namespace Agilent.Instrumentation.Framework.Core
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;

    public sealed class DragDropController
    {
        #region Fields (10)

        /// <summary>
        /// This is the one shared instance; the constructor is private, so all drag state lives
        /// here and every caller shares it.
        /// </summary>
        private static readonly DragDropController instance = new DragDropController();

        /// <summary>
        /// Maps each droppable item's Name to its bounds in screen coordinates. Initalize fills the
        /// map once, and the rectangles are not recomputed while a drag is running.
        /// </summary>
        private Dictionary<string, Rectangle> droppableItems = new Dictionary<string, Rectangle>();

        /// <summary>
        /// Chooses which side of the cursor the popup sits on; it is read on every tick.
        /// </summary>
        private PopupItemAlignment alignment;

        /// <summary>
        /// The dragged source control, which is handed to OnItemDropped on each enabled target at
        /// the drop.
        /// </summary>
        private System.Windows.Forms.Control control = null;

        private Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.SmoothListbox lst;

        /// <summary>
        /// Parent for the popup, set by Init; the popup is drawn on this form's surface.
        /// </summary>
        public Form mainform;

        /// <summary>
        /// Created in Init and null until then, so ActivateDrag and UnInitialize need Init to have
        /// run first.
        /// </summary>
        private System.Windows.Forms.Timer refreshTimer;

        private System.Windows.Forms.Control popupItem = null;

        private string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Agilent.Instrumentation.Framework.Core.Settings.AppSetting.AppFolder;

        /// <summary>
        /// Wraps Dispose so it can be passed to Control.Invoke when the popup belongs to another
        /// thread.
        /// </summary>
        private delDispose myDispose;

        #endregion Fields

        #region Constructors (1)

        private DragDropController()
        {
        }

        #endregion Constructors

        #region Properties (1)

        public static DragDropController Instance
        {
            get { return instance; }
        }

        #endregion Properties

        #region Methods (8)

        // Public Methods (5) 

        public void ActivateDrag(System.Windows.Forms.Control control, System.Windows.Forms.Control popupItem)
        {
            ActivateDrag(control, popupItem, PopupItemAlignment.LEFT);
        }

        public void ActivateDrag(System.Windows.Forms.Control control, System.Windows.Forms.Control popupItem, PopupItemAlignment alignment)
        {
            // A drag that is still active is torn down first, so only one popup exists at a time.
            if (this.popupItem != null)
            {
                if (this.popupItem.InvokeRequired)
                {
                    this.popupItem.Invoke(myDispose);
                }
                else
                {
                    Dispose();
                }

                this.control = null;
            }

            this.control = control;
            this.popupItem = popupItem;
            this.alignment = alignment;

            // LEFT puts the popup's bottom-right corner at the cursor and RIGHT puts its
            // bottom-left corner there. For example, with the cursor at (300, 200) and a 100x40
            // popup, LEFT gives (200, 160) and RIGHT gives (300, 160).
            if (this.alignment == PopupItemAlignment.LEFT)
            {
                this.popupItem.Location = new Point(System.Windows.Forms.Control.MousePosition.X - popupItem.Width, System.Windows.Forms.Control.MousePosition.Y - popupItem.Height);
            }
            else
            {
                this.popupItem.Location = new Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y - popupItem.Height);
            }

            // Making the main form the parent and calling BringToFront keeps the popup above the
            // form's other children while it moves.
            this.popupItem.Parent = this.mainform;
            this.popupItem.BringToFront();
            this.popupItem.Visible = true;

            // From here on, the timer ticks move the popup and detect the release of the button.
            refreshTimer.Enabled = true;

            // Stays set until the tick handler sees the button released.
            Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.LockBaseComponent = true;
        }

        public void Init(Form form)
        {
            // The delegate has to exist before any Invoke(myDispose) call in ActivateDrag,
            // UnInitialize or the tick handler.
            this.myDispose = new delDispose(this.Dispose);

            this.mainform = form;

            refreshTimer = new Timer();
            // 50 ms gives about 20 position and hit-test updates per second. The timer is left
            // disabled until ActivateDrag runs.
            refreshTimer.Interval = 50;
            refreshTimer.Tick += new EventHandler(refreshTimer_Tick);
        }

        public void Initalize(System.Windows.Forms.Control listbox)
        {
            // Any other control type is ignored, leaving lst and droppableItems unchanged.
            if (listbox is Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.SmoothListbox)
            {
                lst = (Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.SmoothListbox)listbox;
                FindDroppableControls((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.SmoothListbox)listbox);
            }
        }

        public void UnInitialize()
        {
            // The timer is stopped before anything else is cleared, so no tick runs against the
            // emptied state.
            this.refreshTimer.Enabled = false;
            control = null;
            lst = null;
            droppableItems.Clear();

            if (popupItem != null)
            {
                popupItem.Visible = false;
                // Pumps pending messages so the popup's hide is processed before the popup is
                // disposed.
                Application.DoEvents();
                if (popupItem.InvokeRequired)
                {
                    popupItem.Invoke(myDispose);
                }
                else
                {
                    Dispose();
                }
            }
        }

        private void Dispose()
        {
            // UIBase popups are released through DisposeBase and other controls through Dispose. A
            // null popupItem does nothing, and the field is cleared in every case.
            if (popupItem is Agilent.Instrumentation.Framework.Core.UIControlBase.UIBase)
            {
                ((Agilent.Instrumentation.Framework.Core.UIControlBase.UIBase)popupItem).DisposeBase();
            }
            else if (popupItem != null)
                popupItem.Dispose();

            popupItem = null;
        }

        // Private Methods (2) 

        private void FindDroppableControls(Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.SmoothListbox listbox)
        {
            Agilent.Instrumentation.Framework.Core.UIControlBase.UIBase ctrl;
            // Only UIBase items whose UIDroppable is true are registered. Each item's
            // ClientRectangle is converted to screen coordinates so it can be compared with
            // Control.MousePosition.
            foreach (System.Windows.Forms.Control c in listbox.CurrentLoadedControls)
            {
                ctrl = c as Agilent.Instrumentation.Framework.Core.UIControlBase.UIBase;
                if (ctrl != null)
                {
                    if (ctrl.UIDroppable)
                    {
                        // Dictionary.Add throws ArgumentException if two droppable items share a
                        // Name, or if Initalize runs again before UnInitialize clears the map.
                        droppableItems.Add(ctrl.Name, c.RectangleToScreen(ctrl.ClientRectangle));
                    }
                }
            }
        }

        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            // The handler polls the button state instead of using mouse events. The equality test
            // holds only while the left button alone is down, so pressing a second button also
            // ends the drag.
            if (System.Windows.Forms.Control.MouseButtons == MouseButtons.Left)
            {
                if (alignment == PopupItemAlignment.LEFT)
                {
                    this.popupItem.Location = new Point(System.Windows.Forms.Control.MousePosition.X - popupItem.Width, System.Windows.Forms.Control.MousePosition.Y - popupItem.Height);
                }
                else
                {
                    this.popupItem.Location = new Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y - popupItem.Height);
                }

                popupItem.Refresh();

                if (droppableItems.Count > 0)
                {
                    // Every registered item's DropEnabled is recomputed on each tick. Rectangles
                    // can overlap, so more than one item can be enabled at once.
                    foreach (String name in droppableItems.Keys)
                    {
                        if (droppableItems[name].Contains(System.Windows.Forms.Control.MousePosition))
                        {
                            lst.CurrentLoadedControls[name].DropEnabled = true;
                        }
                        else
                        {
                            lst.CurrentLoadedControls[name].DropEnabled = false;
                        }
                    }
                }
            }
            else
            {
                // The timer is stopped first so that no further tick runs during the drop handling
                // below.
                this.refreshTimer.Enabled = false;
                
                if (this.popupItem != null)
                {
                    this.popupItem.Visible = false;
                    if (this.popupItem.InvokeRequired)
                    {
                        this.popupItem.Invoke(myDispose);
                    }
                    else
                    {
                        Dispose();
                    }
                }

                // Every non-null item whose DropEnabled was left true by the last tick receives
                // OnItemDropped with the dragged control.
                for (int i = 0; i < lst.CurrentLoadedControls.Count; i++)
                {
                    if (lst.CurrentLoadedControls[i] != null)
                    {
                        if (lst.CurrentLoadedControls[i].DropEnabled)
                        {
                            lst.CurrentLoadedControls[i].OnItemDropped(control);
                        }
                    }
                }

                CoreForm.CoreForm.LockBaseComponent = false;
            }
        }

        #endregion Methods

        #region Nested Types (2)

        private delegate void delDispose();

        public enum PopupItemAlignment
        {
            LEFT,
            RIGHT

        }

        #endregion Nested Types
    }
}
