/*
 * Describes one named screen region: its requested size and position, docking and border settings,
 * the default form to load, role flags, and the Panel that shows it, which most members cast to
 * usrPanel. Width and Height are clamped to the primary screen, while X and Y move the panel only
 * once one is attached. The Visible and UIVisible setters update the panel and, when a remote
 * session is connected and asks for changes, report the new value through
 * RemoteAccessLoader.remote. BeginScroll and EndScroll form a drag gesture: BeginScroll moves the
 * panel within bounds set by the entrance type and records the drag direction, and EndScroll reads
 * that direction to decide whether the panel's content is shown. AssociatedPanel must be set
 * before Enable, Visible, UIVisible, ContainerLocation or either scroll method is used, because
 * they dereference it without a null check.
 */
namespace Agilent.Instrumentation.Framework.Core.Container
{
    #region UsingDirective
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    using Agilent.Instrumentation.Framework.Core;
    using Agilent.Instrumentation.Framework.Core.Exceptions;
    using Agilent.Instrumentation.Framework.Core.UIControlBase;
    using Agilent.Instrumentation.Framework.Core.Remote;
    using Agilent.Instrumentation.Framework.Core.CoreForm;
    using LoadedCollection = Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.LoadedCollection;
    #endregion

    /// <summary>
    /// Every constructor also creates the container's own LoadedCollection, which LoadedControl
    /// exposes read-only.
    /// </summary>
    public class ContainerBase
    {
        #region Fields (31)

        private bool _HideOnLostFocus = false;
        /// <summary>
        /// Selects the case used by BeginScroll and EndScroll; Appear and Hidden make both methods
        /// do nothing and return false. The first two constructors leave it at Appear.
        /// </summary>
        private EntranceType _ContainerEnteranceType = EntranceType.Appear;

        private string strContainerName = string.Empty;

        private System.Windows.Forms.Panel pnlContainer;
        /// <summary>
        /// Holds the form that ContainerCollection.SaveAllForms takes out of the panel, so that
        /// ReloadAllForms can put it back.
        /// </summary>
        private Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.SmoothListbox objAssociatedForm;

        private ContainerDock _ContainerDockType = ContainerDock.None;
        /// <summary>
        /// Requested size, clamped by the Width and Height setters; setting these does not resize
        /// the panel.
        /// </summary>
        private int intHeight = 0;
        private int intWidth = 0;
        /// <summary>
        /// Resting position of the panel; both scroll methods measure how far the panel has slid
        /// relative to these values.
        /// </summary>
        private int intX = 0;
        private int intY = 0;
        private string _defaultXMLtoLoad = string.Empty;

        private bool _isDefault = false;
        private bool _isSave = false;
        private bool _IsActiveContainer = false;
        private bool blnShowBorder = true;
        private bool _enable = true;
        private bool _StartupLoad = false;
        private bool _LoadDefaultFormIfNull = false;

        /// <summary>
        /// Visible value recorded by SaveAllForms just before it hides the container, and restored
        /// by ReloadAllForms.
        /// </summary>
        private bool blnVisibleStatusPriorRemote;

        private enum Direction
        {
            UP,
            DOWN,
            LEFT,
            RIGTH
        }

        /// <summary>
        /// Written by BeginScroll whenever a drag step actually moves the panel, and read by
        /// EndScroll. Before any such step it holds the enum default UP, so a Top container then
        /// always ends hidden.
        /// </summary>
        private Direction direction;

        private LoadedCollection _loadedCollectionForThisContainer;
        private string strCurrentLoadedForm = string.Empty;
        /// <summary>
        /// These fields are never read back from the panel, so they reflect only what was last set
        /// through UIVisible and Visible; _UIVisible starts false while _visible starts true.
        /// </summary>
        private bool _UIVisible = false;
        private bool _visible = true;

        #endregion Fields

        #region Constructors (3)

        /// <summary>
        /// Width and Height go through their setters and are clamped; the X and Y setters find no
        /// panel yet, so they only store the values.
        /// </summary>
        public ContainerBase(string Name,
            int Width, int Height, int X, int Y,
            ContainerDock Docktype, bool ShowBorder)
        {
            this.ContainerName = Name;
            this.Width = Width;
            this.Height = Height;
            this.X = X;
            this.Y = Y;
            this.ContainerDockType = Docktype;
            this.ShowBorder = ShowBorder;
            _loadedCollectionForThisContainer = new LoadedCollection();
        }

        /// <summary>
        /// Same as the first overload, plus the default form name stored through DefaultForm.
        /// </summary>
        public ContainerBase(string Name,
            int Width, int Height, int X, int Y,
            ContainerDock Docktype, bool ShowBorder, string DefaultFormToLoad)
        {
            this.ContainerName = Name;
            this.Width = Width;
            this.Height = Height;
            this.X = X;
            this.Y = Y;
            this.ContainerDockType = Docktype;
            this.ShowBorder = ShowBorder;
            this.DefaultForm = DefaultFormToLoad;
            _loadedCollectionForThisContainer = new LoadedCollection();
        }

        /// <summary>
        /// Adds the entrance type that chooses the BeginScroll and EndScroll case.
        /// </summary>
        public ContainerBase(EntranceType Type, string Name,
            int Width, int Height, int X, int Y,
            ContainerDock Docktype, bool ShowBorder, string DefaultFormToLoad)
        {
            this.ContainerEntranceType = Type;
            this.ContainerName = Name;
            this.Width = Width;
            this.Height = Height;
            this.X = X;
            this.Y = Y;
            this.ContainerDockType = Docktype;
            this.ShowBorder = ShowBorder;
            this.DefaultForm = DefaultFormToLoad;
            _loadedCollectionForThisContainer = new LoadedCollection();
        }

        /// <summary>
        /// Only overload that sets the startup and load-if-null flags; LoadDefaultFormIfNull has no
        /// setter, so it stays false for every other overload. Writing the default form straight to
        /// the field has the same effect as the DefaultForm setter.
        /// </summary>
        public ContainerBase(EntranceType Type, string Name,
            int Width, int Height, int X, int Y,
            ContainerDock Docktype, bool ShowBorder, string DefaultFormToLoad,
            bool StartupLoad, bool LoadFormIfNull)
        {
            this.ContainerEntranceType = Type;
            this.ContainerName = Name;
            this.Width = Width;
            this.Height = Height;
            this.X = X;
            this.Y = Y;
            this.ContainerDockType = Docktype;
            this.ShowBorder = ShowBorder;
            this._defaultXMLtoLoad = DefaultFormToLoad;
            _StartupLoad = StartupLoad;
            _LoadDefaultFormIfNull = LoadFormIfNull;
            _loadedCollectionForThisContainer = new LoadedCollection();
        }

        #endregion Constructors

        #region Properties (30)

        public Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.SmoothListbox RemoteEnabledAssociatedForm
        {
            get { return objAssociatedForm; }
            set
            {
                objAssociatedForm = value;
            }
        }

        public bool VisibleStatusPriorRemote
        {
            get { return blnVisibleStatusPriorRemote; }
            set { blnVisibleStatusPriorRemote = value; }
        }

        public Panel AssociatedPanel
        {
            get { return pnlContainer; }
            set { pnlContainer = value; }
        }

        public LoadedCollection LoadedControl
        {
            get
            {
                return _loadedCollectionForThisContainer;
            }
        }

        public bool LoadDefaultFormIfNull
        {
            get
            {
                return _LoadDefaultFormIfNull;
            }
        }

        public bool StartUpLoad
        {
            get
            {
                return _StartupLoad;
            }
            set
            {
                _StartupLoad = value;
            }
        }

        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                _enable = value;
                // Throws NullReferenceException if no panel has been attached yet.
                this.pnlContainer.Enabled = _enable;
            }
        }

        public bool ShowBorder
        {
            get { return blnShowBorder; }
            set { blnShowBorder = value; }
        }

        public string ContainerName
        {
            get { return strContainerName; }
            set
            {
                strContainerName = value;
            }
        }

        public bool HideOnLostFocus
        {
            get { return _HideOnLostFocus; }
            set { _HideOnLostFocus = value; }
        }

        public EntranceType ContainerEntranceType
        {
            get
            {
                return _ContainerEnteranceType;
            }
            set
            {
                _ContainerEnteranceType = value;
            }
        }

        public string CurrentLoadedForm
        {
            get
            {
                return strCurrentLoadedForm;
            }
            set
            {
                strCurrentLoadedForm = value;
            }
        }

        public bool UIVisible
        {
            get
            {
                return _UIVisible;
            }
            set
            {
                // The field is written before the cast below, so a panel that is not a usrPanel
                // makes the cast throw InvalidCastException after the field has already changed.
                _UIVisible = value;
                ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)pnlContainer).UIVisible = _UIVisible;

                // A change is reported only when a remote session is connected and has asked for
                // change responses. The text is the container name, a space and the bool, e.g.
                // name Main and false give "Main False".
                if (RemoteAccessLoader.remote.isConnected)
                    if (RemoteAccessLoader.remote.ResponseChanges)
                        RemoteAccessLoader.remote.EventTrigger(TriggerType.ContainerEvent, this.ContainerName + " " + _UIVisible);
            }
        }

        /// <summary>
        /// Reads and moves the panel directly; X and Y are not updated, so they keep the resting
        /// position the scroll methods compare against.
        /// </summary>
        public Point ContainerLocation
        {
            get
            {
                return ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)pnlContainer).Location;
            }
            set
            {
                ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)pnlContainer).Location = value;
            }
        }

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
                ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)pnlContainer).Visible = _visible;

                // Sends the same TriggerType.ContainerEvent with the same "name value" text as
                // UIVisible, so the message alone does not say which of the two changed.
                if (RemoteAccessLoader.remote.isConnected)
                    if (RemoteAccessLoader.remote.ResponseChanges)
                        RemoteAccessLoader.remote.EventTrigger(TriggerType.ContainerEvent, this.ContainerName + " " + _visible);
            }
        }

        public string DefaultForm
        {
            get
            {
                return _defaultXMLtoLoad;
            }
            set
            {
                _defaultXMLtoLoad = value;
            }
        }

        public ContainerDock ContainerDockType
        {
            get { return _ContainerDockType; }
            set { _ContainerDockType = value; }
        }

        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; }
        }

        public bool IsSave
        {
            get { return _isSave; }
            set { _isSave = value; }
        }

        public bool IsActiveContainer
        {
            get { return _IsActiveContainer; }
            set { _IsActiveContainer = value; }
        }

        public int Height
        {
            get { return intHeight; }
            set
            {
                // Only the upper bound is clamped: on a 480-pixel-tall primary screen, 600 stores
                // 480, while 0 or a negative value is stored unchanged.
                if (value > Screen.PrimaryScreen.Bounds.Height)
                {
                    intHeight = Screen.PrimaryScreen.Bounds.Height;
                }
                else
                {
                    intHeight = value;
                }
            }
        }

        public int Width
        {
            get { return intWidth; }
            set
            {
                // Same upper clamp, against the primary screen's width.
                if (value > Screen.PrimaryScreen.Bounds.Width)
                {
                    intWidth = Screen.PrimaryScreen.Bounds.Width;
                }
                else
                {
                    intWidth = value;
                }
            }
        }

        public int X
        {
            get
            {
                return intX;
            }
            set
            {
                intX = value;
                // X and Y both rebuild the location from both fields, so setting X and then Y
                // moves the panel twice. Before a panel is attached, only the field changes.
                if (pnlContainer != null)
                {
                    ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)pnlContainer).Location = new Point(intX, intY);
                }
            }
        }

        public int Y
        {
            get { return intY; }
            set
            {
                intY = value;
                if (pnlContainer != null)
                {
                    ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)pnlContainer).Location = new Point(intX, intY);
                }
            }
        }

        #endregion Properties

        #region Methods (3)

        // Public Methods (2) 

        public bool BeginScroll(Point ptCurrent, Point ptAbsolute)
        {
            // Moves the panel by one drag step along the axis of the entrance type. It returns
            // true once the panel is more than 15 pixels past its resting X or Y in the direction
            // tested for that type: down for Top, up for Bottom, right for Left, left for Right.
            // The distance is ptAbsolute minus ptCurrent on that axis and is added to the panel's
            // current position, so the caller's two points decide how far each call moves it.
            bool blnRtn = false;
            int distance = 0;

            int min = 0;
            int max = 0;

            int altmin = 0;
            int altmax = 0;

            switch (_ContainerEnteranceType)
            {
                case EntranceType.Top:
                    distance = ptAbsolute.Y - ptCurrent.Y;

                    // Steps of 15 pixels or less are ignored, so small jitter neither moves the
                    // panel nor changes the recorded direction; the return value is still computed
                    // from the current position.
                    if (Math.Abs(distance) > 15)
                    {
                        if (distance > 0)
                            this.direction = Direction.DOWN;
                        else
                            this.direction = Direction.UP;

                        // The panel top is kept between the screen top minus Height and the screen
                        // top, with the lower bound tested first. For example, a screen top of 0
                        // and a Height of 200 give [-200, 0], and a panel at -200 dragged by 40
                        // moves to -160.
                        altmin = Screen.PrimaryScreen.Bounds.Top - this.Height;
                        altmax = Screen.PrimaryScreen.Bounds.Top;

                        if ((this.AssociatedPanel.Top + distance) < altmin)
                            this.AssociatedPanel.Top = altmin;
                        else if ((this.AssociatedPanel.Top + distance) > altmax)
                            this.AssociatedPanel.Top = altmax;

                        else
                            this.AssociatedPanel.Top += distance;
                        // Pumps the message queue so the moved panel repaints while the drag is
                        // still going on.
                        Application.DoEvents();
                    }

                    // With Y at -200, a panel at -160 is 40 below it, more than the 15-pixel
                    // margin, so true is returned.
                    if (this.AssociatedPanel.Top > this.Y + 15)
                        blnRtn = true;
                    else
                        blnRtn = false;

                    break;
                case EntranceType.Bottom:
                    distance = ptAbsolute.Y - ptCurrent.Y;
                    if (Math.Abs(distance) > 15)
                    {
                        if (distance > 0)
                            this.direction = Direction.DOWN;
                        else
                            this.direction = Direction.UP;

                        // For a bottom entrance the panel top stays between the screen bottom
                        // minus Height and the screen bottom; e.g. a bottom of 640 and a Height of
                        // 200 give [440, 640].
                        altmin = Screen.PrimaryScreen.Bounds.Bottom - this.Height;
                        altmax = Screen.PrimaryScreen.Bounds.Bottom;

                        if ((this.AssociatedPanel.Top + distance) < altmin)
                            this.AssociatedPanel.Top = altmin;
                        else if ((this.AssociatedPanel.Top + distance) > altmax)
                            this.AssociatedPanel.Top = altmax;

                        else
                            this.AssociatedPanel.Top += distance;

                        Application.DoEvents();
                    }

                    // Mirror of the Top test: true once the panel has risen more than 15 pixels
                    // above Y.
                    if (this.AssociatedPanel.Top < this.Y - 15)
                        blnRtn = true;
                    else
                        blnRtn = false;

                    break;
                case EntranceType.Left:
                    distance = ptAbsolute.X - ptCurrent.X;
                    if (Math.Abs(distance) > 15)
                    {
                        if (distance > 0)
                            this.direction = Direction.RIGTH;
                        else
                            this.direction = Direction.LEFT;

                        // Horizontal bounds here run from the stored X up to the screen's left
                        // edge, with the lower bound tested first.
                        min = this.X;
                        max = Screen.PrimaryScreen.Bounds.Left;

                        if ((this.AssociatedPanel.Left + distance) < min)
                            this.AssociatedPanel.Left = min;
                        else if ((this.AssociatedPanel.Left + distance) > max)
                            this.AssociatedPanel.Left = max;
                        else
                            this.AssociatedPanel.Left += distance;

                        Application.DoEvents();
                    }

                    if (this.AssociatedPanel.Left > this.X + 15)
                        blnRtn = true;
                    else
                        blnRtn = false;

                    break;
                case EntranceType.Right:
                    distance = ptAbsolute.X - ptCurrent.X;
                    if (Math.Abs(distance) > 15)
                    {
                        if (distance > 0)
                            this.direction = Direction.RIGTH;
                        else
                            this.direction = Direction.LEFT;

                        // For a right entrance the panel's left edge stays between the screen's
                        // right edge minus Width and the stored X; e.g. a right edge of 480, a
                        // Width of 200 and an X of 480 give [280, 480].
                        min = Screen.PrimaryScreen.Bounds.Right - Width;
                        max = this.X;

                        if ((this.AssociatedPanel.Left + distance) < min)
                            this.AssociatedPanel.Left = min;
                        else if ((this.AssociatedPanel.Left + distance) > max)
                            this.AssociatedPanel.Left = max;
                        else
                            this.AssociatedPanel.Left += distance;

                        Application.DoEvents();
                    }

                    // True once the panel has moved more than 15 pixels to the left of X.
                    if (this.AssociatedPanel.Left < this.X - 15)
                        blnRtn = true;
                    else
                        blnRtn = false;
                    break;
                // Appear and Hidden do not slide, so the method returns false without touching the
                // panel or the direction.
                case EntranceType.Appear:
                    break;
                case EntranceType.Hidden:
                    break;
            }
            return blnRtn;
        }

        public bool EndScroll()
        {
            // Finishes a drag. If the last direction recorded by BeginScroll matches the entrance
            // (DOWN for Top, UP for Bottom, RIGTH for Left, LEFT for Right) and the panel is more
            // than 50 pixels past its resting X or Y, the usrPanel's UIVisible is set true;
            // otherwise it is set false. The panel is written directly, so this class's _UIVisible
            // field and the remote event are not updated. The return value uses the same 15-pixel
            // test as BeginScroll.
            bool blnRtn = false;
            switch (_ContainerEnteranceType)
            {
                case EntranceType.Top:
                    if (direction == Direction.DOWN)
                    {
                        // Example with Y = -200: a panel at -140 is 60 below, past 50, so it is
                        // shown and true is returned. A panel at -170 is only 30 below, so it is
                        // hidden, yet it still returns true because 30 exceeds 15.
                        if (this.AssociatedPanel.Top > this.Y + 50)
                            ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = true;
                        else
                            ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = false;
                    }
                    else
                    {
                        ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = false;
                    }

                    if (this.AssociatedPanel.Top > this.Y + 15)
                        blnRtn = true;
                    else
                        blnRtn = false;

                    break;
                case EntranceType.Bottom:
                    if (direction == Direction.UP)
                    {
                        // Bottom mirrors Top: after an upward drag, the panel must be more than 50
                        // pixels above Y to be shown.
                        if (this.AssociatedPanel.Top < this.Y - 50)
                            ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = true;
                        else
                            ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = false;
                    }
                    else
                    {
                        ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = false;
                    }

                    if (this.AssociatedPanel.Top < this.Y - 15)
                        blnRtn = true;
                    else
                        blnRtn = false;

                    break;
                case EntranceType.Left:
                    // Left and Right apply the same 50- and 15-pixel tests to the panel's Left
                    // against X.
                    if (direction == Direction.RIGTH)
                    {
                        if (this.AssociatedPanel.Left > this.X + 50)
                            ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = true;
                        else
                            ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = false;
                    }
                    else
                    {
                        ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = false;
                    }

                    if (this.AssociatedPanel.Left > this.X + 15)
                        blnRtn = true;
                    else
                        blnRtn = false;

                    break;
                case EntranceType.Right:
                    if (direction == Direction.LEFT)
                    {
                        if (this.AssociatedPanel.Left < this.X - 50)
                            ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = true;
                        else
                            ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = false;
                    }
                    else
                    {
                        ((Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.usrPanel)AssociatedPanel).UIVisible = false;
                    }

                    if (this.AssociatedPanel.Left < this.X - 15)
                        blnRtn = true;
                    else
                        blnRtn = false;

                    break;
                // Appear and Hidden leave the panel untouched and return false.
                case EntranceType.Appear:
                    break;
                case EntranceType.Hidden:
                    break;
            }
            return blnRtn;
        }

        #endregion Methods
    }
}
