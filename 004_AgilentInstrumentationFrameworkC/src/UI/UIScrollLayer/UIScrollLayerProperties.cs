/*
 * Builds a scroll-layer control from an XML node and manages its load lifecycle. InitializerThis
 * must run first: it stores a scroll direction and region size read from the node, and Load later
 * passes them to the UIScrollLayer constructor. Load creates the control once and caches it,
 * guarded by _cLoaded. Unload disposes it and Reload only forgets it, so after either the next
 * Load builds a fresh instance.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Exceptions;


namespace Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer
{
    using Control = System.Windows.Forms.Control;
    /// <summary>
    /// Property Object for UIScrollLayer.
    /// </summary>
    public class UIScrollLayerProperties : UIControlBase.UIPropertiesBase
    {
        /// <summary>
        /// Keeps its default value when scroll.type is absent or not recognised.
        /// </summary>
        private UIMainLayer.ScrollType _scrollType;
        public Size _RegionSize = Size.Empty;

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);

            // Set whether or not this control can scroll, and in what direction.
			string tempString = CXML.GetAttributeData(node, "scroll.type");
            if (tempString != "") 
            {
                // Matching ignores case; any value other than the three below leaves _scrollType
                // unchanged.
                switch (tempString.ToLower())
                {
                    case "vertical":
                        _scrollType = UIMainLayer.ScrollType.Vertical;
                        break;
                    case "horizontal":
                        _scrollType = UIMainLayer.ScrollType.Horizontal;
                        break;
                    case "none":
                        _scrollType = UIMainLayer.ScrollType.None;
                        break;
                }
            }

            // Get the Region size for this layer. Default is empty.            
            tempString = CXML.GetAttributeData(node, "scroll.size");
            if (tempString != "")
            {
                // Expects "width,height": "300,200" gives width 300 from the text before the comma
                // and height 200 from the text after it.
                _RegionSize = new Size (Int32.Parse(tempString.Substring(0, tempString.IndexOf(","))),
                                            Int32.Parse(tempString.Substring(tempString.IndexOf(",") + 1)));
            }
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public UIScrollLayerProperties () {}

        /// <summary>
        /// Load a UIScrollLayer object.
        /// </summary>
        public override Control Load()
        {
            if (! _cLoaded)
            {
                _scrollLayer = new UIScrollLayer(this, this.ImagePath, _scrollType, _RegionSize);
                // Layout is suspended while position, size, name and colour are copied, then
                // resumed once at the end.
                _scrollLayer.SuspendLayout();

                _scrollLayer.Location = this.Location;
                _scrollLayer.Size = this.Size;
                _scrollLayer.Name = this.Name;
                _scrollLayer.BackColor = this.BackColor;

                // Initialize Event
                this.InitializeEvent(_scrollLayer);

                _cLoaded = true;
                _scrollLayer.ResumeLayout();
            }
            // Later calls skip the block and return the same cached instance.
            return _scrollLayer;
        }

        /// <summary>
        /// Unload the UIScrollLayer
        /// </summary>
        public override void Unload()
        {
            try
            {
                // If Load has not run, _scrollLayer is null here, and the resulting exception is
                // passed to HandleException.Process instead of propagating.
                _scrollLayer.Dispose();
				_scrollLayer = null;
                _cLoaded = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("Exception: UIMainLayerProperties - Unload() : " + ex.Message);
            }
        }

        public override void Reload()
        {
            // Drops the cached control without disposing it, so the next Load constructs a new one
            // from the current properties.
            _cLoaded = false;
            _scrollLayer = null;
        }

        private UIScrollLayer _scrollLayer = null;
        private bool _cLoaded = false;
	}
}
