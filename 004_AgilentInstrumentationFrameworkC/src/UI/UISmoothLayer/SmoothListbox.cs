/*
 * A list control that scrolls its child controls by moving one inner panel, itemsPanel, against
 * its own client area, with touch-style dragging and momentum. On mouse down it records the press
 * point, resets the drag counters and starts a long-press timer. Each mouse move scrolls by the
 * change along the scroll axis and cancels the long press once the pointer has travelled more than
 * 10 pixels in total. On mouse up the last change becomes a clamped velocity, and the press counts
 * as a tap only when the pointer stayed close enough. animationTimer then decays that velocity
 * every tick to keep the panel gliding and releases the locks that limit how often moves are
 * processed. selectedItemsMap holds each item added through the Add methods with its selected
 * flag. The control can also load a plugin class by name through reflection and register it with
 * the event broker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UI.UIMainLayer;
namespace Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer
{
    using Control = System.Windows.Forms.Control;
    public class SmoothListbox : UserControl
    {
        /// <summary>
        /// Number of animation ticks after which renderVelocityLockFlag is cleared; with the 50 ms
        /// interval set in InitializeComponent that is at most about 250 ms.
        /// </summary>
        const int COUNT_VALUE = 5;

        public delegate void UpdateUI(Control item);
        // my Delegate for Selected Listitem
        public UpdateUI myDelegate = null;
        private String strFormName = "";

        /// <summary>
        /// Dispose clears this collection and sets it to null; it is exposed to plugins through
        /// CurrentLoadedControls.
        /// </summary>
        private LoadedCollection _currentLoadedControls = null;
        /// <summary>
        /// Dispose calls DisposeControls and then ClearControls on this collection, but keeps the
        /// reference.
        /// </summary>
        private LoadedCollection _currentLoadedSmoothScrollListboxControls = null;

        /// <summary>
        /// Published to the event broker under "Form.Key.Down" in the constructor and removed in
        /// Dispose; KeyDownEventHandler raises it with the pressed key code.
        /// </summary>
        public EventHandler evtFormKeyDown = null;

        public event ListItemClickedHandler ListItemClicked;

        // Defines the panel used for Smooth Scrolling.
        private Panel itemsPanel;

        /// <summary>
        /// Press point, mapped through Utils.GetAbsolute against this list box; MouseUpHandler
        /// compares the release point with it to decide whether the press was a tap.
        /// </summary>
        private Point mouseDownPoint = Point.Empty;
        /// <summary>
        /// Point of the last processed move; each move scrolls by its distance from here, so moves
        /// skipped while renderLockFlag is set are not lost but folded into the next processed one.
        /// </summary>
        private Point previousPoint = Point.Empty;
        /// <summary>
        /// While true, DoAutomaticMotion applies no momentum, so the panel follows only the
        /// pointer.
        /// </summary>
        private bool mouseIsDown = false;

        /// <summary>
        /// Signed change along the scroll axis from the last processed move; MouseUpHandler turns
        /// it into the fling velocity.
        /// </summary>
        private int draggedDistance = 0;
        /// <summary>
        /// Path length in pixels since the press, summed from unsigned per-move distances; above 10
        /// the press is a drag, and it no longer counts as a tap or long press.
        /// </summary>
        private int TotalDraggedDistance = 0;
        

        // Timer used for animating items when mouse is up
        private System.Windows.Forms.Timer animationTimer;

        /// <summary>
        /// Long-press timer, enabled on a left press with interval CoreSetting.LongPressInterval
        /// and disabled by a release, a drag beyond 10 pixels or its own first tick.
        /// </summary>
        private System.Windows.Forms.Timer RightClickTimer;

        /// <summary>
        /// MouseDownHandler reacts only while this is null.
        /// </summary>
        private System.Threading.Thread thrMouseDown = null;

        private bool ExitLoop = true;
        
        //saving sender 
        private Control ctlSender = null;

        /// <summary>
        /// Set by a processed move and cleared by every animation tick, so MouseMoveHandler scrolls
        /// at most once per tick.
        /// </summary>
        private bool renderLockFlag = false;
        /// <summary>
        /// Set by a processed move and cleared every COUNT_VALUE ticks; MouseUpHandler computes a
        /// fling velocity only while it is set, so a release that follows a pause gets no momentum.
        /// </summary>
        private bool renderVelocityLockFlag = false;

        /// <summary>
        /// Countdown of animation ticks, reloaded to COUNT_VALUE each time it reaches zero.
        /// </summary>
        private int intRenderCount = COUNT_VALUE;

        private int intRightClickCount = 0;

        //saving sender for Right Click event intiated
        private Object objSender_RightClick = null;

        /// <summary>
        /// The handler delegates are created once and kept, so that the instances passed to
        /// Utils.SetHandlers are the ones later passed to Utils.RemoveHandlers.
        /// </summary>
        private MouseEventHandler mouseDownEventHandler;
        private MouseEventHandler mouseUpEventHandler;
        private MouseEventHandler mouseMoveEventHandler;
        private KeyEventHandler keyDownEventHandler;

        /// <summary>
        /// Chooses the axis used for layout, scrolling and tap detection; None stretches every item
        /// over the whole panel and disables scrolling.
        /// </summary>
        ScrollType _scrollType;

        /// <summary>
        /// Largest value ScrollItems allows for itemsPanel.Top when content is dragged downward.
        /// </summary>
        private int topOffset = 0;
        private bool isMouseUp = true;
        private bool multiSelectEnabled = false;
        private bool unselectEnabled = false;


        /// <summary>
        /// Each item added by AddBase, AddItem or AddItemWOLayout gets an entry starting at false;
        /// UpdateListBox and FireListItemClicked index it directly, so every item in itemsPanel
        /// needs an entry there.
        /// </summary>
        private Dictionary<Control, bool> selectedItemsMap = new Dictionary<Control, bool>();

        //Reference to the child application class
        private Object objPluginClass = null;

        //See if the class is a non sons BASE control.
        public bool isBaseContainer = true;

        /// <summary>
        /// InitializeComponent must run first because it creates itemsPanel and both timers, which
        /// the rest of the constructor and every handler use.
        /// </summary>
        public SmoothListbox(ScrollType scrollType)
		{
            //This call is required by the Windows Form Designer.
			InitializeComponent();
            //Initialize the Loaded collection object
            _currentLoadedControls = new LoadedCollection();
            // Two separate collections are created here; Dispose treats them differently.
            _currentLoadedSmoothScrollListboxControls = new LoadedCollection();

            // The handlers are bound here but are attached only when items are added or
            // AddMouseHandler is called.
            mouseDownEventHandler = new MouseEventHandler(MouseDownHandler);
            mouseUpEventHandler = new MouseEventHandler(MouseUpHandler);
            mouseMoveEventHandler = new MouseEventHandler(MouseMoveHandler);
            keyDownEventHandler = new KeyEventHandler(KeyDownEventHandler);

            //Define an event to handle the key down event when the 
            //form is focused.
            Agilent.Instrumentation.Framework.EventBroker.CEventBroker.getInstance().AddPublication("Form.Key.Down",this, ref evtFormKeyDown);

            _scrollType = scrollType;

            // The panel starts with zero height because each AddItem grows it by the new item's
            // height and places that item at the new bottom; with items 40 and 60 high the second
            // lands at y 40 and the panel becomes 100 high.
            itemsPanel.Height = 0;
		}
        /// <summary>
        /// Property used to access Loaded collection object back from the plugin.
        /// </summary>
        public LoadedCollection CurrentLoadedControls
        {
            get { return _currentLoadedControls; }
        }

        public LoadedCollection CurrentLoadedSmoothScrollListBoxControls
        {
            get { return _currentLoadedSmoothScrollListboxControls; }
        }

        public String FormName
        {
            set { strFormName = value; }
            get { return strFormName; }
        }

        /// <summary>
        /// Property used to access Loaded collection object back from the plugin.
        /// </summary>
        public Object PluginClass
        {
            get { return objPluginClass; }
            set { objPluginClass = value; }
        }


        /// <summary>
        /// This method will use the loaded class name to instantiate the Plugin Class
        /// and make a refrence to it. 
        /// 
        /// This method requires completed methods in the EventBroker and the EndPointNegotiator
        /// classes.
        /// </summary>
        public void CreatePluginClass(String BaseName)
        {
            //Local class used to get the base form for the Class
            string strAppPath;
            // Builds the path from the directory of the executing assembly plus
            // Settings.AppDll.Name, loads that assembly and scans its types for the first class
            // named BaseName that derives from AppBase. That class is built through its
            // parameterless constructor and stored in PluginClass. If no type matches, PluginClass
            // keeps its previous value. Any failure, such as a missing file, is only reported
            // through HandleException.Process; Attach still runs after the catch.
            try
            {
                // The directory and file name are joined with a forward slash.
                strAppPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)
                    + "/" + Agilent.Instrumentation.Framework.Core.Settings.AppDll.Name;
                System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName();
                assemblyName.CodeBase = strAppPath;

                System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(assemblyName);

                System.Reflection.ConstructorInfo info;
                Agilent.Instrumentation.Framework.Core.App.AppBase Base;

                foreach (Type t in assembly.GetTypes())
                {
                    //Check to see if this IS the base from the class
                    if (t.IsClass && t.Name == BaseName && typeof(Agilent.Instrumentation.Framework.Core.App.AppBase).IsAssignableFrom(t))
                    {
                        // GetConstructor returns null when the type has no public parameterless
                        // constructor; the Invoke below then throws, and the catch block reports
                        // it.
                        info = t.GetConstructor(new Type[] { });

                        //Set the BASE PluginClass
                        Base = (Agilent.Instrumentation.Framework.Core.App.AppBase)info.Invoke(new Object[] { });
                        // Gives the plugin a back-reference to the list box that hosts it.
                        Base.PluginObject = this;
                        Base.PluginClassName = BaseName;
                        //Null the Constructor
                        info = null;
                        //Asign it to reference one
                        PluginClass = Base;
                        Base = null;
                        break;
                    }
                }//End for FOREACH loop (END)
                strAppPath = null;
                assemblyName = null;
                assembly = null;
                BaseName = null;
            }
            catch (Exception err)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process("SmoothListBox - CreatePluginClass : " + err.Message);
                strAppPath = null;
            }

            //Once the plugin has been created. Register it to 
            //the EventBroker so it has access to the main subs.
            Attach();
           
        }

        /// <summary>
        /// Use this method to attach the object to the EventBroker class. 
        /// I dont knwo if we really need this as well...
        /// </summary>
        public void Attach()
        {
            // Registers the current PluginClass with the event broker singleton and does nothing
            // while it is null; errors are reported, not rethrown.
            try
            {
                if (PluginClass != null)
                {
                    Agilent.Instrumentation.Framework.EventBroker.CEventBroker.getInstance().Register(PluginClass);
                }
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("smoothListBox.cs - Attach() : " + ex.Message);
            }
        }

        /// <summary>
        /// Use this method to Detach the object from the EventBroker class. 
        /// I dont knwo if we really need this as well...
        /// </summary>
        public void Detach()
        {
            // Counterpart of Attach: unregisters the current PluginClass from the event broker;
            // errors are only reported.
            try
            {
                //remove all events from the event broker.
                if (PluginClass != null)
                {
                    Agilent.Instrumentation.Framework.EventBroker.CEventBroker.getInstance().Unregister(PluginClass);
                }
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("smoothListBox.cs - Detach() : " + ex.Message);
            }
        }



        protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
            // ClientRectangle.Location is the client origin, so every resize puts the panel back
            // at its start and discards the current scroll offset.
            this.itemsPanel.Location = this.ClientRectangle.Location;

            // Only the axis that does not scroll is stretched here; the length along the scroll
            // axis is left to LayoutItems.
            switch (_scrollType)
            {
                case ScrollType.Horizontal:
                    this.itemsPanel.Height = this.ClientSize.Height;
                    foreach (Control c in itemsPanel.Controls)
                        c.Height = itemsPanel.ClientSize.Height;
                    break;
                case ScrollType.Vertical:
                    this.itemsPanel.Width = this.ClientSize.Width;
                    foreach (Control c in itemsPanel.Controls)
                        c.Width = itemsPanel.ClientSize.Width;
                    break;
                case ScrollType.None:
                    this.itemsPanel.Height = this.ClientSize.Height;
                    this.itemsPanel.Width = this.ClientSize.Width;
                    foreach (Control c in itemsPanel.Controls)
                    {
                        c.Height = itemsPanel.ClientSize.Height;
                        c.Width = itemsPanel.ClientSize.Width;
                    }
                    break;
            }
		}

		/// <summary>
		/// The empty override does not call base.OnPaint, so Paint handlers attached to this
		/// control are not raised; the child controls still paint themselves.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
            
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
            base.OnPaintBackground(e);
		}

        #region HelperMethods
        /// <summary>
        /// Detaches this list box's shared mouse handlers through Utils, then disposes c.
        /// DisposeBase is used only when c's immediate base type is UIBase; a class derived further
        /// down that chain gets plain Dispose. Errors are reported so the caller's loop can go on.
        /// </summary>
        private void DisposeEachItem(Control c)
        {
            try
            {
                Utils.RemoveHandlers(this, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler);

                if (c.GetType().BaseType == typeof(Agilent.Instrumentation.Framework.Core.UIControlBase.UIBase))
                    ((Agilent.Instrumentation.Framework.Core.UIControlBase.UIBase)c).DisposeBase();
                else
                    c.Dispose();
            }
            catch (System.Exception err)
            {
                Exceptions.HandleException.Process("SmoothListBox.cs" + " - " + "DisposeEachItem()" + " : " + err.Message);
            }
        }

        /// <summary>
        /// Raises ListItemClicked with the item's current selected flag; the lookup throws
        /// KeyNotFoundException for a control with no entry in selectedItemsMap.
        /// </summary>
        private void FireListItemClicked(Control listItem)
        {
            if (ListItemClicked != null)
                ListItemClicked(this, listItem, selectedItemsMap[listItem]);
        }

        /// <summary>
        /// Walks up the Parent chain from the control that raised an event to the direct child of
        /// itemsPanel that contains it, so a click on a label inside an item maps to the item. It
        /// returns null for the list box or the panel itself; sender must lie inside itemsPanel.
        /// </summary>
        private Control GetListItemFromEvent(Control sender)
        {
            if (sender == this || sender == itemsPanel)
                return null;
            while (sender.Parent != itemsPanel)
                sender = sender.Parent;
            return sender;
        }

        private void UpdateListBox(Control item)
        {
            // In single-select mode a newly selected item clears the flags of all the others; a
            // deselected item leaves them as they are.
            if (!MultiSelectEnabled && selectedItemsMap[item])
            {
                foreach (Control c in itemsPanel.Controls)
                    if (c != item)
                        selectedItemsMap[c] = false;
            }

            // Every IExtendedListItem is told its flag, not just the changed one, then the items
            // are laid out again.
            foreach (Control c in itemsPanel.Controls)
                if (c is IExtendedListItem)
                    (c as IExtendedListItem).SelectedChanged(selectedItemsMap[c]);

            LayoutItems();
        }

      

        #endregion

        #region MouseHandling

        private void MouseDownHandler(Object sender, MouseEventArgs e)
        {
            // Only the left button starts a drag; right presses are ignored.
            if (thrMouseDown == null)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {

                    isMouseUp = false;
                    TotalDraggedDistance = 0;
                    draggedDistance = 0;
                    // Zeroing velocity stops any fling still running, so pressing on a gliding
                    // list halts it.
                    velocity = 0;
                    ExitLoop = false;

                    mouseIsDown = true;
                    // Press, move and release points all go through Utils.GetAbsolute with this
                    // list box as the reference, so points from different child controls are
                    // compared with each other.
                    mouseDownPoint = Utils.GetAbsolute(new Point(e.X, e.Y), sender as Control, this);
                    previousPoint = mouseDownPoint;
                    RightClickTimer.Enabled = true;

                    // The sender is kept for RightClickTimer_Tick, which fires the long press on
                    // it.
                    intRightClickCount = 0;
                    //Saving the sender
                    objSender_RightClick = sender;
                    
                    //*** the sender is our event target!
                    if (sender is IExtendedListItem)
                    {
                        (sender as IExtendedListItem).SelectedMouseDown(e);
                    }
                }
            }
        }

       
        private void thrHandleMouseDown()
        {
           
        }

        

        private void MouseMoveHandler(Object sender, MouseEventArgs e)
        {
            // Only moves with the left button held scroll the list.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                ExitLoop = true;
                //Use to always fully render the message
                if (!renderLockFlag)
                {
                    // Both locks are taken here; AnimationTick releases renderLockFlag on its next
                    // tick and renderVelocityLockFlag after COUNT_VALUE ticks.
                    renderLockFlag = true;
                    renderVelocityLockFlag = true;

                    int draggedDist = 0;
                    Point mouseDownPoint2 = Utils.GetAbsolute(new Point(e.X, e.Y), sender as Control, this);
                    // Straight-line distance, truncated to whole pixels: a move from (10,10) to
                    // (13,14) adds 5 to the total.
                    draggedDist = (int)Math.Sqrt(Math.Pow(mouseDownPoint2.X - previousPoint.X, 2) + Math.Pow(mouseDownPoint2.Y - previousPoint.Y, 2));
                    TotalDraggedDistance += Math.Abs(draggedDist);

                    // Past 10 pixels in total the press is a drag, so the pending long press is
                    // cancelled; each later move is also forwarded to the item.
                    if (TotalDraggedDistance >10)
                    {
                        RightClickTimer.Enabled = false;
                        intRightClickCount = 0;
                        if (sender is IExtendedListItem)
                        {
                            (sender as IExtendedListItem).SelectedMouseMove(e);
                        }
                    }

                    // Signed change on the scroll axis; Vertical and None use Y. Moving from Y 100
                    // to Y 88 gives -12, and ScrollItems(-12) moves the content up by 12, with the
                    // pointer.
                    draggedDist = (_scrollType == ScrollType.Horizontal) ? mouseDownPoint2.X - previousPoint.X : mouseDownPoint2.Y - previousPoint.Y;
                    draggedDistance = draggedDist;
                    ScrollItems(draggedDist);
                    previousPoint = mouseDownPoint2;
                }
            }
        }

        private void MouseUpHandler(Object sender, MouseEventArgs e)
        {
            isMouseUp = true;

            // The fling velocity is computed before the button is checked, so it is set on any
            // release that comes soon after a processed move. With the default factor 50 and limit
            // 500, a last change of -6 gives -300 and -12 is clamped to -500.
            if (renderVelocityLockFlag)
            {
                velocity = Math.Min(Math.Max(dragDistanceFactor * draggedDistance, -maxVelocity), maxVelocity);
                draggedDistance = 0;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                

                // Clearing the saved sender and stopping the timer prevents a long press from
                // firing after the release.
                objSender_RightClick = null;
                RightClickTimer.Enabled = false;
                intRightClickCount = 0;
                ExitLoop = true;


                if (sender is IExtendedListItem)
                {
                    (sender as IExtendedListItem).SelectedMouseUp(e);
                }

                //Handle Selections...
                if (_scrollType == ScrollType.None)
                {
                    // With no scrolling, a tap is a release strictly inside the sender's bounds:
                    // for a sender 100 wide at X 0, a release at X 50 selects and a release at X
                    // 100 does not.
                    Point currentPoint = Utils.GetAbsolute(new Point(e.X, e.Y), sender as Control, this);
                        Control sel = (Control)sender;
                        Point ptSelTemp = Utils.GetAbsolute(new Point(0, 0), sel, this);
                        if ((currentPoint.X > ptSelTemp.X && currentPoint.X < (ptSelTemp.X + sel.Width)) &&
                            (currentPoint.Y > ptSelTemp.Y && currentPoint.Y < (ptSelTemp.Y + sel.Height)))
                        {
                            TotalDraggedDistance = 0;
                            if (sender is IExtendedListItem)
                            {
                                (sender as IExtendedListItem).SelectedChanged(true);
                            }
                        }
                        else
                        {
                            TotalDraggedDistance = 0;
                        }
                }
                else
                {
                    // A press that dragged more than 10 pixels was a scroll, so it is not treated
                    // as a tap; mouseIsDown is cleared here because the early return skips the
                    // last line.
                    if (TotalDraggedDistance >10)
                    {
                        TotalDraggedDistance = 0;
                        mouseIsDown = false;
                        return;
                    }
                    
                    Point mouseDownPoint2 = Utils.GetAbsolute(new Point(e.X, e.Y), sender as Control, this);

                    // A tap needs the release within 9 pixels of the press on both axes, since the
                    // bounds are strict: pressed at (50,50), a release at (59,41) counts and one
                    // at (60,50) does not.
                    if (((mouseDownPoint2.X < (mouseDownPoint.X + 10)) && (mouseDownPoint2.X > (mouseDownPoint.X - 10))) &&
                       ((mouseDownPoint2.Y < (mouseDownPoint.Y + 10)) && (mouseDownPoint2.Y > (mouseDownPoint.Y - 10))))
                    {
                        TotalDraggedDistance = 0;
                        if (sender is IExtendedListItem)
                        {
                            (sender as IExtendedListItem).SelectedChanged(true);
                        }
                    }
                    else
                    {
                        TotalDraggedDistance = 0;
                    }
                }
            }
            
            mouseIsDown = false;
        }

        private void KeyDownEventHandler(object sender, KeyEventArgs e)
        {
            if (evtFormKeyDown != null)
            {
                // Forwards the key code through evtFormKeyDown to the broker's subscribers;
                // nothing happens when none are attached.
                evtFormKeyDown(this, new KeyDownEvent(e.KeyCode));
            }
        }

        #endregion
        /// <summary>
        /// Stacks the panel's children in their Controls order along the scroll axis and sizes the
        /// panel to their total. With Vertical items 40, 60 and 30 high, they land at y 0, 40 and
        /// 100 and the panel becomes 130 high. For None, accumulatedBounds stays 0, so every item
        /// sits at (0,0) and the panel size is left alone.
        /// </summary>
        public void LayoutItems()
        {
            int accumulatedBounds = 0;
            foreach (Control c in itemsPanel.Controls)
            {
                c.Location = (_scrollType == ScrollType.Horizontal) ? new Point(accumulatedBounds, 0) : new Point(0, accumulatedBounds);
                switch (_scrollType)
                {
                    case ScrollType.None:
                    //do nothing.
                        break;
                    case ScrollType.Vertical:
                        c.Width = itemsPanel.ClientSize.Width;
                        accumulatedBounds += c.Height;
                        break;
                    case ScrollType.Horizontal:
                        c.Height = itemsPanel.ClientSize.Height;
                        accumulatedBounds += c.Width;
                        break;
                }
            }

            switch (_scrollType)
            {
                case ScrollType.None:
                    //do nothing.
                    break;
                case ScrollType.Vertical:
                    itemsPanel.Height = accumulatedBounds;
                    break;
                case ScrollType.Horizontal:
                    itemsPanel.Width = accumulatedBounds;
                    break;
            }


        }

        public void AddMouseHandler(Control control)
        {
            // Attaches the shared handlers through Utils.SetHandlers with this list box as the
            // target; RemoveMouseHandler detaches them from the same target.
            Utils.SetHandlers(this, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler, keyDownEventHandler);
        }

        public void RemoveMouseHandler(Control control)
        {
            Utils.RemoveHandlers(this, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler, keyDownEventHandler);
        }

        /// <summary>
        /// Same placement as AddItem, but it sends no PositionChanged call and attaches no mouse
        /// handlers. A control already in the panel throws ArgumentException.
        /// </summary>
        public void AddBase(Control Base)
        {
            if (!itemsPanel.Controls.Contains(Base))
            {
                // Setting Parent adds the control to itemsPanel.Controls, which is the order
                // LayoutItems stacks by.
                Base.Parent = itemsPanel;

                selectedItemsMap.Add(Base, false);
                // Growing the panel first and then placing the item at the new height puts it at
                // the bottom, even before LayoutItems recomputes every position.
                itemsPanel.Height += Base.Height;
                Base.Width = itemsPanel.ClientSize.Width;
                Base.Location = new Point(0, itemsPanel.Height - Base.Height);

                LayoutItems();
            }
            else
            {
                throw new ArgumentException("Each item in SmoothListbox must be a unique Control", "control");
            }
        }

        /// <summary>
        /// Appends a control as a new list item, lays all items out again, tells an
        /// IExtendedListItem its position and attaches the shared handlers. Adding a control that
        /// is already an item throws ArgumentException, and selectedItemsMap is left unchanged.
        /// </summary>
        public void AddItem(Control control)
        {
            if (!itemsPanel.Controls.Contains(control))
            {
                control.Parent = itemsPanel;

                selectedItemsMap.Add(control, false);
                itemsPanel.Height += control.Height;
                control.Width = itemsPanel.ClientSize.Width;
                control.Location = new Point(0, itemsPanel.Height - control.Height);

                LayoutItems();

                //for order...
                if (control is IExtendedListItem)
                    (control as IExtendedListItem).PositionChanged(itemsPanel.Controls.Count);

                //set control's event handlers
                Utils.SetHandlers(this, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler, keyDownEventHandler);
            }
            else
            {
                throw new ArgumentException("Each item in SmoothListbox must be a unique Control", "control");
            }
        }

        /// <summary>
        /// Like AddItem but without LayoutItems, for adding many items and laying out once. Until
        /// LayoutItems runs, positions come only from the height increment, which matches vertical
        /// stacking.
        /// </summary>
        public void AddItemWOLayout(Control control)
        {
            if (!itemsPanel.Controls.Contains(control))
            {
                control.Parent = itemsPanel;

                selectedItemsMap.Add(control, false);
                itemsPanel.Height += control.Height;
                control.Width = itemsPanel.ClientSize.Width;
                control.Location = new Point(0, itemsPanel.Height - control.Height);

                //for order...
                if (control is IExtendedListItem)
                    (control as IExtendedListItem).PositionChanged(itemsPanel.Controls.Count);

                //set control's event handlers
                Utils.SetHandlers(this, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler, keyDownEventHandler);
            }
            else
            {
                throw new ArgumentException("Each item in SmoothListbox must be a unique Control", "control");
            }
        }

        /// <summary>
        /// Adds control inside the existing item at index, which must be a UIListBoxItem; otherwise
        /// the cast throws, and a bad index throws. The position passed on is the panel's item
        /// count, and handlers go onto that existing item, not onto control.
        /// </summary>
        public void AddItem(Control control, int index)
        {
            ((UI.UIListBoxItem.UIListBoxItem)itemsPanel.Controls[index]).Add(control);
            
                //for order...
                if (control is IExtendedListItem)
                    (control as IExtendedListItem).PositionChanged(itemsPanel.Controls.Count);

               //set control's event handlers
                Utils.SetHandlers(itemsPanel.Controls[index], mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler, keyDownEventHandler);
        }

        /// <summary>
        /// Detaches the shared handlers from the given control only.
        /// </summary>
        public void RemoveChildControlHandler(Control control)
        {
            Utils.RemoveHandlers(control, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler, keyDownEventHandler);
        }

        /// <summary>
        /// Drops the control's selection entry, detaches handlers from this list box and lays out
        /// again; the control stays in itemsPanel.Controls, while DeleteItem also takes it off the
        /// panel.
        /// </summary>
        public void RemoveItem(Control control)
        {
            selectedItemsMap.Remove(control);
            Utils.RemoveHandlers(this, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler, keyDownEventHandler);
            LayoutItems();
        }

        /// <summary>
        /// Takes the control off the panel, out of the selection map and off the shared handlers;
        /// LayoutItems then closes the gap. The control is not disposed, and later Dispose calls
        /// will not reach it.
        /// </summary>
        public void DeleteItem(Control control)
        {
            itemsPanel.Controls.Remove(control);
            selectedItemsMap.Remove(control);
            Utils.RemoveHandlers(control, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler, keyDownEventHandler);
            LayoutItems();
        }

        /// <summary>
        /// Stops any fling and puts the panel top at 0, not at TopOffset; the horizontal position
        /// is not reset.
        /// </summary>
        public void Reset()
        {
            velocity = 0;
            itemsPanel.Top = 0;
            LayoutItems();
        }

        #region Animation

        /// <summary>
        /// Runs every animationTimer interval whether or not the mouse is down: it frees the move
        /// handler for one more scroll, counts down the velocity lock and then applies momentum.
        /// </summary>
        private void AnimationTick(object sender, EventArgs e)
        {
            //Only do the animation automatism when the mouse is up 
            //and not to often... so we can see the object move fluidly.
            renderLockFlag = false;
            intRenderCount--;
            if (intRenderCount == 0)
            { renderVelocityLockFlag = false; intRenderCount = COUNT_VALUE; }

            DoAutomaticMotion();
        }

        /// <summary>
        /// Momentum with snap-back. Once the step drops below a pixel, a panel pulled past its top
        /// or bottom is moved back by SnapBackFactor of the overshoot, at least 1 pixel. With Top
        /// at 30 and factor 0.2 that step is -6.
        /// </summary>
        private void DoAutomaticMotion_backUpNoUseForNow()
        {
            if (!mouseIsDown)
            {
                velocity *= deaccelerationFactor;
                float seconds = (float)animationTimer.Interval / (float)1000;
                float distanceToTravel = seconds * velocity;

                if (Math.Abs(distanceToTravel) >= 1)
                    ScrollItems((int)distanceToTravel);
                else
                {
                    if (itemsPanel.Top != 0)
                    {
                        // have we scrolled the itemsPanel below its top?
                        if (itemsPanel.Top > 0)
                            ScrollItems(-Math.Max(1, (int)(snapBackFactor * (itemsPanel.Top))));
                        // or scrolled it to high?
                        else
                        {
                            if (itemsPanel.Height > ClientSize.Height) // scrolling only needed if our scrolling range is higher than the window itself
                            {
                                int bottomEdge = itemsPanel.Top + itemsPanel.Height;
                                if (bottomEdge < ClientSize.Height)
                                    ScrollItems(Math.Max(1, (int)(snapBackFactor * (ClientSize.Height - bottomEdge))));
                            }
                            else
                                ScrollItems(Math.Max(1, -(int)(snapBackFactor * (itemsPanel.Top))));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Momentum only: velocity shrinks by DeaccelerationFactor each tick and moves the panel by
        /// velocity times the interval in seconds. From -500, one tick gives -450 and a step of
        /// -22.5, truncated to -22. Steps stop once velocity is under 20 in size, which takes 31
        /// ticks (about 1.5 s) from 500.
        /// </summary>
        private void DoAutomaticMotion()
        {
            if (!mouseIsDown)
            {
                velocity *= deaccelerationFactor;
                float seconds = (float)animationTimer.Interval / (float)1000;
                float distanceToTravel = seconds * velocity;

                if (Math.Abs(distanceToTravel) >= 1)
                {
                    ScrollItems((int)distanceToTravel);
                }
            }
        }

        /// <summary>
        /// Moves the panel by offset pixels along the scroll axis, clamped to the content. A
        /// positive offset moves the content down or right. Nothing moves when the panel fits
        /// inside the control.
        /// </summary>
        private void ScrollItems(int offset)
        {
            if (offset == 0)
                return;

            
            SuspendLayout();

            switch (_scrollType)
            {
                case ScrollType.None:
                    //do nothing...
                    break;
                case ScrollType.Vertical:
                    // Top is kept between Height - itemsPanel.Height and topOffset. For a 110-high
                    // control with a 300-high panel and topOffset 0, that is -190 to 0: at Top
                    // -180 an offset of -20 would leave the bottom at 100, so Top is clamped to
                    // -190.
                    if (itemsPanel.Height > Height)
                    {
                        if (offset < 0)
                        {
                            if ((itemsPanel.Bottom + offset) >= Height)
                                itemsPanel.Top += offset;
                            else
                                itemsPanel.Top = Height - itemsPanel.Height;
                        }
                        else
                        {
                            if ((itemsPanel.Top + offset) < topOffset)
                                itemsPanel.Top += offset;
                            else
                                itemsPanel.Top = topOffset;
                        }
                    }
                    break;
                case ScrollType.Horizontal:
                    // Same clamping on the horizontal axis, with 0 as the fixed left limit instead
                    // of topOffset.
                    if (itemsPanel.Width > Width)
                    {
                        if (offset < 0)
                        {
                            if ((itemsPanel.Right + offset) >= Width)
                                itemsPanel.Left += offset;
                            else
                                itemsPanel.Left = Width - itemsPanel.Width;
                        }
                        else
                        {
                            if ((itemsPanel.Left + offset) < 0)
                                itemsPanel.Left += offset;
                            else
                                itemsPanel.Left = 0;
                        }
                    }
                    break;
            }

            // The position changes are batched between SuspendLayout and ResumeLayout so layout
            // runs once per scroll step.
            ResumeLayout(true);
        }
        #endregion

        /// <summary>
        /// Hides Component.Dispose rather than overriding it, so it runs only when called through a
        /// SmoothListbox reference. The steps run in order: withdraw the key publication, dispose
        /// every mapped item, clear both collections, stop the animation timer and dispose the
        /// panel if it is empty, then call base.Dispose, which reaches Dispose(bool). An exception
        /// skips the remaining steps and is only reported.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Agilent.Instrumentation.Framework.EventBroker.CEventBroker.getInstance().RemovePublication("Form.Key.Down", this, ref evtFormKeyDown);
                foreach (Control c in selectedItemsMap.Keys)
                {
                    DisposeEachItem(c);
                }
                selectedItemsMap.Clear();
                if (_currentLoadedControls != null)
                    _currentLoadedControls.Clear();

                _currentLoadedControls = null;

                if (_currentLoadedSmoothScrollListboxControls != null)
                {
                    _currentLoadedSmoothScrollListboxControls.DisposeControls();
                    _currentLoadedSmoothScrollListboxControls.ClearControls();
                }

                animationTimer.Enabled = false;
                // The timer is stopped and unhooked before disposal so no tick reaches
                // AnimationTick during teardown.
                animationTimer.Tick -= new EventHandler(AnimationTick);
                animationTimer.Dispose();
                    
                if (itemsPanel != null)
                {
                    // The panel is disposed here only when it has no children left.
                    if (itemsPanel.Controls.Count == 0)
                    {
                        itemsPanel.Dispose();
                    }
                }
                
                base.Dispose();
            }
            catch (Exception err)
            {
                Exceptions.HandleException.Process("smoothListBox.cs" + " - " + "Dispose()" + " : " + err.Message);
            }
        }

        #region MotionProperties

        /// <summary>
        /// Used by the snap-back motion; kept strictly between 0 and 1 so each step removes part of
        /// the overshoot without going past it.
        /// </summary>
        public float SnapBackFactor
        {
            get { return snapBackFactor; }
            set
            {
                if (value <= 0 || value >= 1)
                    throw new ArgumentException("SnapBackFactor must fall within exclusive range 0.0 < value < 1.0", "value");
                snapBackFactor = value;
            }
        }
        /// <summary>
        /// Multiplies the last drag change into the fling velocity; 1 is the least accepted, so a
        /// fling is never slower than the drag change itself.
        /// </summary>
        public float DragDistanceFactor
        {
            get { return dragDistanceFactor; }
            set
            {
                if (value < 1)
                    throw new ArgumentException("DragDistanceFactor must be greater than or equal to 1.0", "value");
                dragDistanceFactor = value;
            }
        }
        /// <summary>
        /// Limit on the fling velocity in pixels per second, applied in both directions.
        /// </summary>
        public float MaxVelocity
        {
            get { return maxVelocity; }
            set
            {
                if (value < 1)
                    throw new ArgumentException("MaxVelocity must be greater than or equal to 1.0", "value");
                maxVelocity = value;
            }
        }

        /// <summary>
        /// Kept strictly between 0 and 1 so the velocity shrinks on every tick; 1 would let a fling
        /// go on forever.
        /// </summary>
        public float DeaccelerationFactor
        {
            get { return deaccelerationFactor; }
            set
            {
                if (value <= 0 || value >= 1)
                    throw new ArgumentException("DeaccelerationFactor must fall within exclusive range 0.0 < value < 1.0", "value");
                deaccelerationFactor = value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Current vertical scroll position; it is negative when the content is scrolled up.
        /// </summary>
        public int PanelTop
        {
            get
            {
                return itemsPanel.Top;
            }
        }

        /// <summary>
        /// Not validated; ScrollItems uses it as the highest Top allowed, while Reset still returns
        /// to 0.
        /// </summary>
        public int TopOffset
        {
            get { return topOffset; }
            set
            {
                topOffset = value;    
            }
        }

        /// <summary>
        /// Set false by a left press and true by any release; it is also writable from outside.
        /// </summary>
        public bool IsMouseUp
        {
            get { return isMouseUp; }
            set { isMouseUp = value; }
        }

        /// <summary>
        /// Read by UpdateListBox; when false, selecting an item clears the others.
        /// </summary>
        public bool MultiSelectEnabled
        {
            get { return multiSelectEnabled; }
            set { multiSelectEnabled = value; }
        }

        public bool UnselectEnabled
        {
            get { return unselectEnabled; }
            set { unselectEnabled = value; }
        }

        /// <summary>
        /// Returns a new list on each call, so changing it does not touch the list box; the order
        /// is the map's enumeration order.
        /// </summary>
        public List<Control> Items
        {
            get
            {
                List<Control> retval = new List<Control>();
                foreach (Control c in selectedItemsMap.Keys)
                {
                    retval.Add(c);
                }
                return retval;
            }
        }

        /// <summary>
        /// Returns a new list on each call, holding only the items whose flag is true.
        /// </summary>
        public List<Control> SelectedItems
        {
            get
            {
                List<Control> retval = new List<Control>();
                foreach (Control c in selectedItemsMap.Keys)
                {
                    if (selectedItemsMap[c])
                        retval.Add(c);
                }
                return retval;
            }
        }


        #endregion

        /// <summary>
        /// Default motion settings: a fling is 50 times the last drag change, capped at 500 pixels
        /// per second, and loses 10% per tick.
        /// </summary>
        private float snapBackFactor = 0.2f;
        private float velocity = 0;
        private float dragDistanceFactor = 50f;
        private float maxVelocity = 500;
        private float deaccelerationFactor = 0.9f;

        /// <summary>
        /// Runs once per long press. It calls RightClicked on the saved sender when that is an
        /// IExtendedListItem and disables the timer in every case, so it never repeats for the same
        /// press.
        /// </summary>
        private void RightClickTimer_Tick(object sender, EventArgs e)
        {
            intRightClickCount++;


            if (objSender_RightClick is IExtendedListItem)
            {
                intRightClickCount = 0;
                RightClickTimer.Enabled = false;
                (objSender_RightClick as IExtendedListItem).RightClicked();
            }
            else
            {
                intRightClickCount = 0;
                RightClickTimer.Enabled = false;
            }
            
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The animationTimer and RightClickTimer are disposed only on the disposing path;
            // base.Dispose runs in both cases.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
                animationTimer.Dispose();
                RightClickTimer.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.itemsPanel = new System.Windows.Forms.Panel();
            this.animationTimer = new System.Windows.Forms.Timer();
            this.RightClickTimer = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // itemsPanel
            // 
            this.itemsPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.itemsPanel.BackColor = System.Drawing.Color.White;
            this.itemsPanel.Location = new System.Drawing.Point(3, 3);
            this.itemsPanel.Name = "itemsPanel";
            this.itemsPanel.Size = new System.Drawing.Size(166, 104);
            this.itemsPanel.TabIndex = 0;
            // 
            // animationTimer
            // 
            this.animationTimer.Enabled = true;
            this.animationTimer.Interval = 50;
            this.animationTimer.Tick += new System.EventHandler(this.AnimationTick);
            // 
            // RightClickTimer
            // 
            this.RightClickTimer.Interval = global::Agilent.Instrumentation.Framework.Core.Settings.CoreSetting.LongPressInterval;
            this.RightClickTimer.Tick += new System.EventHandler(this.RightClickTimer_Tick);
            // 
            // SmoothListbox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.itemsPanel);
            this.Name = "SmoothListbox";
            this.Size = new System.Drawing.Size(172, 110);
            this.ResumeLayout(false);

        }
		#endregion
    }
}
