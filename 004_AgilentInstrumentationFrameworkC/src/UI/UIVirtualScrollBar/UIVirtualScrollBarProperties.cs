/*
 * Holds the XML-configured settings of a virtual scroll bar and builds the control from them.
 * InitializerThis reads the scroll type, region size and bar width after the base properties. Load
 * then creates one UIVirtualScrollBar from these values and returns that same instance until
 * Unload disposes it or Reload forgets it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;


using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UI.UIMainLayer;


namespace Agilent.Instrumentation.Framework.Core.UI.UIVirtualScrollBar
{
    using Control = System.Windows.Forms.Control;
    /// <summary>
    /// UIVirtualScrollBarProperties - Store the properties of an UIVirtualScrollBar.
    /// </summary>
	public class UIVirtualScrollBarProperties : UIPropertiesBase
    {
	    #region Fields
        /// <summary>
        /// Only the value "vertical" sets this; any other value leaves the enum's default.
        /// </summary>
        private ScrollType scroll_type;

        /// <summary>
        /// Parsed from a "width,height" attribute and passed to the bar, where its height becomes
        /// total_height.
        /// </summary>
        public Size region_size;
        public int bar_width = 0;
        public Size total_size;
        #endregion
    

        public override void InitializerThis(System.Xml.XmlNode node, string Handle)
        {

            base.InitializerThis(node, Handle);
            string tmp = CXML.GetAttributeData(node, "scroll.type");
            if (tmp != "")
            {
                switch (tmp.ToLower())
                {
                    case "vertical":
                        scroll_type = ScrollType.Vertical;
                        break;
                    default:
                        break;
                } 
            }

            tmp = CXML.GetAttributeData(node, "scroll.size");
            if (tmp != ""){
                // Splits at the first comma, so "300,1200" gives width 300 and height 1200; a
                // value without a comma, or with non-numeric parts, throws from Substring or
                // int.Parse.
                region_size = new System.Drawing.Size(int.Parse(tmp.Substring(0, tmp.IndexOf(","))),
                                                         int.Parse(tmp.Substring(tmp.IndexOf(",") + 1)));
            }

            tmp = CXML.GetAttributeData(node, "scroll.bar.width");
            if (tmp != "")
            {
                // A non-integer value throws from int.Parse; nothing here catches it.
                bar_width = int.Parse(tmp);
            }

        }

        #region Load
        private UIVirtualScrollBar scroll_bar = null;
        private bool _cLoaded = false;
        /// <summary>
        /// load the properties
        /// </summary>
        /// <returns></returns>
        public override Control Load()
        {
            // Repeated calls return the cached bar rather than building another one.
            if (!_cLoaded)
            {
                scroll_bar = new UIVirtualScrollBar(this, this.ImagePath, scroll_type, region_size, bar_width);
                // Layout is suspended while location, size, name and colour are copied, so the
                // control lays out once on ResumeLayout.
                scroll_bar.SuspendLayout();
                scroll_bar.Location = this.Location;
                scroll_bar.Size = this.Size;
                scroll_bar.Name = this.Name;
                scroll_bar.BackColor = this.BackColor;
                //Add the event handlers
                InitializeEvent(scroll_bar);

                this._cLoaded = true;
                scroll_bar.ResumeLayout();
            }

            return scroll_bar;
        }
        /// <summary>
        /// unload from the memory
        /// </summary>
        public override void Unload()
        {
            try
            {
                    //Dispose of the object
                    scroll_bar.Dispose();
                    // If Unload runs before Load or twice in a row, scroll_bar is null at this
                    // point; the exception is caught and reported, and the flag stays as it was.
                    scroll_bar = null;
                    _cLoaded = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("Exception: UIMainLayerProperties - Unload() : " + ex.Message);
            }
        } // End of Unload

        /// <summary>
        /// resent properties
        /// </summary>
        public override void Reload()
        {
            // Unlike Unload, this leaves the existing bar undisposed; the next Load builds a fresh
            // one.
            _cLoaded = false;
            scroll_bar = null;
        } // End of Reload


        #endregion
    }//End of UIVirtualScrollBarProperties

	
}//End of NameSpace
