/*
 * Draws a main layer whose optional image sits over the part of the parent's background it covers,
 * and lets the user drag to scroll the container the layer is attached to. UIFinalizePaint decides
 * whether sliding is allowed from the container's entrance type; when it is, it starts a 100 ms
 * timer and attaches the mouse handlers, and Dispose undoes both. During a drag, a mouse move asks
 * CoreForm to scroll from the press point to the pointer, with the timer limiting how often, and
 * mouse up sends empty points. UIMainLayerProperties reads the scroll type from XML and builds the
 * layer on Load, keeping it until Unload or Reload.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.UIImaging;
using WCF = System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Core.UI.UIMainLayer
{
    using Control = System.Windows.Forms.Control;
    /// <summary>
    /// Summary description for UIMainLayer.
    /// </summary>
    public class UIMainLayer : UIBase
    {
        #region Private Member
        /// <summary>
        /// The press point and the latest pointer point, both taken from MouseEventArgs of the
        /// control that raised the event.
        /// </summary>
        private Point ptCurrent;
        private Point ptAbsolute;
        private bool isMouseDown = false;

        /// <summary>
        /// Starts true, but UIFinalizePaint overwrites it from the container; Dispose uses it to
        /// decide whether a timer and handlers need removing.
        /// </summary>
        private bool m_CanSlide = true;

        /// <summary>
        /// Built once in the constructor and reused by both AddMouseHandler and RemoveMouseHandler.
        /// </summary>
        private MouseEventHandler mouseDownEventHandler;
        private MouseEventHandler mouseUpEventHandler;
        private MouseEventHandler mouseMoveEventHandler;
        #endregion
		/// <summary>
        /// UIMainLayer Constructor
        /// </summary>
        /// <param name="imageName"></param>
        /// <param name="scrollType">scroll type</param>
		public UIMainLayer(UIMainLayerProperties p, string imageName, ScrollType scrollType ): base(p)
		{
            this._p = p;
            _scrollType = scrollType;

            // Construct Image for this main layer
            if (imageName != "")
            {
                // determine the type of this image name
                bool isFullPath = imageName.Contains("\\");
                
                // If fullpath
                if (isFullPath)
                {
                    image = new UIImage(imageName);
                }
                // image in the resource
                else
                {
                    // Names containing a backslash take the file branch above; any other non-empty
                    // name is loaded as a resource from the calling assembly. An empty name leaves
                    // no image, and painting then produces only BackColor.
                    Assembly ass = Assembly.GetCallingAssembly();
                    image = new UIImage(ass, imageName);
                }
            }

            mouseDownEventHandler = new MouseEventHandler(MouseDownHandler);
            mouseUpEventHandler = new MouseEventHandler(MouseUpHandler);
            mouseMoveEventHandler = new MouseEventHandler(MouseMoveHandler);
        }

        public ScrollType ScrollMethod
        {
            get { return _scrollType; }
        }

        /// <summary>
        /// Whether the container can be slided
        /// </summary>
        public bool CanSlide
        {
            get { return m_CanSlide; }
            set { m_CanSlide = value; }
        }

        /// <summary>
        /// Set when a scroll request is sent and cleared by each timer tick, so a drag issues at
        /// most one ScrollContainer call per 100 ms, about ten per second.
        /// </summary>
        bool renderLockFlag = false;

        private WCF.Timer tmr = null;
        private void tmr_Tick(object sender, EventArgs e)
        {
            renderLockFlag = false;
        }

        /// <summary>
        /// Timer and handler teardown happens only when sliding is on, matching the setup in
        /// UIFinalizePaint.
        /// </summary>
        public void Dispose()
        {
            if (image != null)
            {
                image.Dispose();
                image = null;
            }

            if (m_CanSlide)
            {
                if (tmr != null)
                {
                    tmr.Enabled = false;
                    // Unsubscribing with a newly built delegate works because delegate equality
                    // compares target and method.
                    tmr.Tick -= new EventHandler(tmr_Tick);
                    tmr.Dispose();
                    tmr = null;
                }

                RemoveMouseHandler();
            }
            base.Dispose();
		}

        protected override void UIBaseDisposing()
        {
            Dispose();
        }

        protected override void UIBaseClicked()
        {
           
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        public override void RaiseRemoteAccessAction() { }

        UIMainLayerProperties _p;
        ScrollType _scrollType;

        UIImage image = null;

        /// <summary>
        /// Do a full background redraw
        /// </summary>
        /// <param name="e"></param>
        protected override void UIBeginPaint(System.Windows.Forms.PaintEventArgs e)
		{
            try
            {
                // This local shadows the field: the local is the off-screen buffer, sized to the
                // layer and filled with BackColor, while this.image is the layer's own picture.
                using (UIImage image = new UIImage(Width, Height, BackColor))
                {
                    Graphics g = image.Graphics;
                    IntPtr hdc = image.Hdc;

                    if (this.image != null)
                    {
                        // The parent's background is drawn first so that it shows wherever the
                        // layer image lets it through. Bounds selects the parent's background
                        // pixels under this layer: a layer at (10,40) sized 200x100 copies the
                        // region from (10,40) to (210,140).
                        IControlBackground h = Parent as IControlBackground;
                        if (h == null)
                        {
                            g.Clear(Parent.BackColor);
                        }
                        else
                        {
                            if (h.BackgroundImage != null)
                                g.DrawImage(h.BackgroundImage, 0, 0, Bounds, GraphicsUnit.Pixel);
                            else
                                g.Clear(Parent.BackColor);
                        }

                        image.DrawImage(this.image, new Rectangle(0, 0, Width, Height));
                    }

                    // The finished buffer is drawn to the screen at this layer's position within
                    // its container.
                    DrawImage(image.Bitmap, e.Graphics, GetOnContainerPoint(this));

                    // A copy is kept because the buffer is disposed when the using block ends.
                    BackgroundImage = new Bitmap(image.Bitmap);
                }
            }
            catch (OutOfMemoryException oe)
            {
                // Errors are reported with the layer name and stack trace and are not rethrown; a
                // paint that fails before the assignment above keeps the previous BackgroundImage.
                HandleException.Process("UIMainLayer.cs - UIBeginPaint() - (" + Name + ") UIBeginPaint.OutofmemoryException: " + oe.Message + ", StackTrace: " + oe.StackTrace);
            }
            catch (Exception ex)
            {
                HandleException.Process("UIMainLayer.cs - UIBeginPaint() - (" + Name + "): " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
        }

        public override void UIFinalizePaint()
        {
            // Sliding is on for any entrance type other than the enum's zero value, looked up for
            // the container this layer is attached to.
            m_CanSlide = ((int)ContainerLoader.Container[getCurrentAttachedContainer(this)].ContainerEntranceType != 0);

            if (m_CanSlide)
            {
                tmr = new WCF.Timer();
                tmr.Interval = 100;
                tmr.Tick += new EventHandler(tmr_Tick);
                tmr.Enabled = true;

                AddMouseHandler();
            }

            base.UIFinalizePaint();
        }

        /// <summary>
        /// implement mouse down event 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            // Events from a sender whose runtime type has exactly this full name are ignored; the
            // check compares names, so subclasses of that type are not filtered.
            if (sender.GetType().FullName != "Agilent.Instrumentation.Framework.UI.UIButton.UIButton")
            {
                isMouseDown = true;
                // Any mouse button sets isMouseDown, but only the left button records the press
                // point, so a right-button drag scrolls from the last left-press point.
                if (e.Button == MouseButtons.Left)
                {
                    ptCurrent = new Point(e.X, e.Y);
                }
            }
        }

        /// <summary>
        /// implement mouse move event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (sender.GetType().FullName != "Agilent.Instrumentation.Framework.UI.UIButton.UIButton")
            {
                if (isMouseDown && m_CanSlide)
                {
                    if (!renderLockFlag)
                    {
                        renderLockFlag = true;
                        ptAbsolute = new Point(e.X, e.Y);
                        // The press point is not updated during the drag, so each call carries
                        // both ends of the whole drag so far.
                        CoreForm.CoreForm.ScrollContainer(getCurrentAttachedContainer(this), ptCurrent, ptAbsolute);
                    }
                }
            }
        }

        /// <summary>
        /// implement mouse up event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseUpHandler(object sender, MouseEventArgs e)
        {
            if (sender.GetType().FullName != "Agilent.Instrumentation.Framework.UI.UIButton.UIButton")
            {
                // With sliding off, the handler returns before clearing isMouseDown.
                if (!m_CanSlide) return;

                isMouseDown = false;
                
                // Once the button is released, both points are sent as (0,0).
                CoreForm.CoreForm.ScrollContainer(getCurrentAttachedContainer(this), new Point(), new Point());
            }
        }

        /// <summary>
        /// add mouse event handlers for this layer
        /// </summary>
        public void AddMouseHandler()
        {
            Utils.SetHandlers(this, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler);
        }

        /// <summary>
        /// remove mouse event handlers for this layer
        /// </summary>
        public void RemoveMouseHandler()
        {
            Utils.RemoveHandlers(this, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler);
        }
    }

	/// <summary>
	/// Summary description for UIMainLayerProperties.
	/// </summary>
    public class UIMainLayerProperties : UIPropertiesBase
    {
        /// <summary>
        /// Built by Load and reused until Unload or Reload.
        /// </summary>
        private UIMainLayer _mainLayer = null;
        private bool _cLoaded = false;

        public UIMainLayerProperties()
		{
		}

        #region Overridden Methords
        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);

            // Matched case-insensitively; an empty or unrecognized value leaves _scrollType
            // unchanged, which on a fresh instance is the ScrollType value 0.
            string scrollType = CXML.GetAttributeData(node, "scroll.type");

            //Read the scroll type value specified for the UIMainLayer, otherwise default to vertical scroll
            if (scrollType != "")
            {
                switch(scrollType.ToLower())
				{
                    case "vertical":
                        _scrollType = ScrollType.Vertical;
                        break;
                    case "horizontal":
                        _scrollType = ScrollType.Horizontal;
                        break;
                    case "none":
                        _scrollType = ScrollType.None;
                        break;
                }
            }
        }

        public override Control Load()
		{
			// The layer is built only once, and later calls return the same instance. Layout is
			// suspended while the location, size, name and back color are copied from these
			// properties and InitializeEvent wires the layer's events.
			if (!_cLoaded)
            {
                _mainLayer = new UIMainLayer(this, ImagePath, _scrollType);

                _mainLayer.SuspendLayout();
                
                _mainLayer.Location = Location;
                _mainLayer.Size = Size;
                _mainLayer.Name = Name;
                _mainLayer.BackColor = BackColor;

                InitializeEvent(_mainLayer);                

                _cLoaded = true;

                _mainLayer.ResumeLayout();
			}
            return _mainLayer;
        }

		public override void Unload()
		{
            try
            {
                // If Load never ran, _mainLayer is null and the resulting exception is shown in a
                // message box; after any failure here the loaded flag stays set.
                _mainLayer.Dispose();

                _mainLayer = null;
                _cLoaded = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception: UIMainLayerProperties - Unload() : " + ex.Message);
            }
        }

        public override void Reload()
		{
            // Unlike Unload, the old layer is not disposed here; the next Load builds a new one.
            _cLoaded = false;
            _mainLayer = null;            
        }
        #endregion
        /// <summary>
        /// Written by InitializerThis and passed to the layer's constructor in Load.
        /// </summary>
        private ScrollType _scrollType;
    }
}
