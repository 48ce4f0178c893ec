/*
 * Holds the layout and appearance settings of one UI control and fills them from an XML node.
 * Subclasses implement Load, Reload and Unload to turn these settings into a Control, and may
 * override Attach and Dettach. InitializerThis reads the node's attributes into the fields behind
 * the properties, and InitializeEvent registers a control object with the event broker singleton.
 * Visible and Enabled start true, while LastDrawn and FeedOnUIChanges start false until set.
 */
namespace Agilent.Instrumentation.Framework.Core.UIControlBase
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml;
    using Exceptions;
    using EventBroker;
    using Agilent.Instrumentation.Framework.Core;

    /// <summary>
    /// Summary description for UIPropertiesBase.
    /// </summary>
    public abstract class UIPropertiesBase
    {
        #region class variables
        
        /// <summary>
        /// InitializerThis applies these font settings on every call; the font is never read from
        /// the XML node.
        /// </summary>
        public const string DefaultFontName = "Tahoma";
        public const int DefaultFontSize = 14;
        public const FontStyle DefaultFontStyle = FontStyle.Regular;
        
        private string _formName;
        private string _name;
        private string _parent;
        private Point _location;
        private Size _size;
        private DockStyle _dock;
        private Color _backcolor;
        private Font _font;
        private string _imagePath;
        private string _style;
        private string _text;
        private string _handle;
        private int _tabindex;

        /// <summary>
        /// Subclasses build and return the Control these properties describe; Reload and Unload are
        /// likewise left to them.
        /// </summary>
        public abstract Control Load();
        public abstract void Reload();
        public abstract void Unload();

        #endregion class variables

        #region public properties
        /// <summary>
        /// Read-only; it changes only when InitializerThis finds a control.FeedbackOnUIChanges
        /// attribute.
        /// </summary>
        public bool FeedOnUIChanges
        {
            get
            {
                return mFeedbackOnUIChanges;
            }
        }

        public string FormName
        {
            get { return _formName; }
            set { _formName = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public Point Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public Size Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public Font Font
        {
            get { return _font; }
            set { _font = value; }
        }

        public Color BackColor
        {
            get { return _backcolor; }
            set { _backcolor = value; }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set { _imagePath = value; }
        }

        public string Style
        {
            get { return _style; }
            set { _style = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public DockStyle Dock
        {
            get { return _dock; }
            set { _dock = value; }
        }

        public string Handle
        {
            get { return _handle; }
            set { _handle = value; }
        }

        public bool LastDrawn
        {
            get { return LastToDraw; }
            set { LastToDraw = value; }
        }

        public int TabIndex
        {
            get { return _tabindex; }
            set	{ _tabindex = value; }
        }

        // in compact framework, the form needs to be "completely loaded" and then attach
        // the controls to the form

        public Control Ctrl
        {
            get { return ctrl; }
            set { ctrl = value; }
        }
        /// <summary>
        /// Empty here, so calling either one on a subclass that does not override it has no effect.
        /// </summary>
        public virtual void Attach()
        {
        }

        public virtual void Dettach()
        {
        }
        #endregion  public abstract properties
        #region Private class variables

        private bool _visible = true;
        private bool _enabled = true;
        private Control ctrl = null;
        private bool LastToDraw = false;
        private bool mFeedbackOnUIChanges = false;


        #endregion Private class variables
        
        #region public methods
        /// <summary>
        /// Sets Handle, then reads the node's attributes in a fixed order. An attribute whose value
        /// comes back empty is skipped, and its field keeps its current value. A parse error at any
        /// step jumps to the outer catch, so the later attributes and the image path, font and dock
        /// resets are all skipped for that call.
        /// </summary>
        public virtual void InitializerThis(System.Xml.XmlNode node, string Handle)
        {
            string attrValue = string.Empty;
            try
            {
                this.Handle = Handle;

                // Location and size are split at the first comma: "10,20" gives Point(10,20). A
                // value with no comma gives Substring a length of -1, which throws and ends the
                // method through the outer catch.
                attrValue = CXML.GetAttributeData(node, "control.location");
                if(attrValue !=string.Empty)
                    // attrValue is in the format of 0,0
                    _location = new Point(Int32.Parse(attrValue.Substring(0,attrValue.IndexOf(","))),Int32.Parse(attrValue.Substring(attrValue.IndexOf(",") + 1)));

                attrValue = CXML.GetAttributeData(node, "control.size");
                if(attrValue !=string.Empty)
                    // attrValue is in the format of 0,0
                    Size = new Size(Int32.Parse(attrValue.Substring(0,attrValue.IndexOf(","))),Int32.Parse(attrValue.Substring(attrValue.IndexOf(",") + 1)));

                attrValue = CXML.GetAttributeData(node, "control.tabindex");
                if(attrValue !=string.Empty)
                    TabIndex = int.Parse(attrValue);

                // bool.Parse ignores case, so "True" and "false" both work; any other text throws
                // and aborts the rest.
                attrValue = CXML.GetAttributeData(node, "control.visible");
                if(attrValue !=string.Empty)
                    Visible = bool.Parse(attrValue);

                // Read in feedback on UI changes for this control
                
                attrValue = CXML.GetAttributeData(node, "control.FeedbackOnUIChanges");
				// Unlike Visible, this never throws: "true" in any case turns feedback on, and any
				// other non-empty text turns it off.
				if(attrValue != "")
                {
                    if(attrValue.ToLower()=="true")
                    {
                        mFeedbackOnUIChanges = true;
                    }
                    else
                        mFeedbackOnUIChanges = false;
                }
                // for backcolor , get text of the node and then use that as the backcolor
                attrValue = CXML.GetAttributeData(node, "control.backcolor");
                // The colour is treated as hex when "0x" appears anywhere in it, and otherwise as
                // three comma-separated decimal components; any other shape leaves _backcolor
                // unchanged.
                if(attrValue != "")
                {
                    string tmpColor = attrValue;
                    // check for Hex format
                    if(tmpColor.IndexOf("0x") != -1)
                    {
                        // Replacing "0x" with "FF" adds a full alpha byte. "0x336699" becomes
                        // "FF336699", which HexNumber parsing reads as the bit pattern 0xFF336699
                        // (a negative Int32). FromArgb splits that into alpha 255, red 0x33, green
                        // 0x66 and blue 0x99.
                        _backcolor = Color.FromArgb(Int32.Parse(tmpColor.Replace("0x","FF"), System.Globalization.NumberStyles.HexNumber));
                    }
                    // check for RGB format
                    else
                    {
                        string [] rgbArray = tmpColor.Split(',');
                        if(rgbArray.Length == 3)
                        {
                            // Errors here are caught locally. A non-number or a component outside
                            // 0-255 shows a message box and keeps the old colour, and
                            // initialization goes on.
                            try
                            {
                                int r = Int32.Parse(rgbArray[0]);
                                int g = Int32.Parse(rgbArray[1]);
                                int b = Int32.Parse(rgbArray[2]);
                                _backcolor = Color.FromArgb(r,g,b);
                            }
                            catch(Exception ex)
                            {
                                MessageBox.Show("Error: UIPropertiesBase, InitializeThis() - RGB Conversion : " + ex.Message);
                            }
                        }
                        rgbArray = null;
                    }
                }
                // These three fields are reset to fixed values on each call rather than taken from
                // the node.
                _imagePath = "";

                _font = new Font(DefaultFontName,DefaultFontSize, DefaultFontStyle);
                
                attrValue = CXML.GetAttributeData(node, "control.dock");
                _dock = DockStyle.None;
            }			
            catch(Exception ex)
            {
                // The message carries Name, which this method never sets, so it holds whatever the
                // caller assigned beforehand.
                HandleException.Process("UIPropertiesBase.cs -  InitializeThis(): " + this.Name + " - " + ex.Message);
            }
            attrValue = null;
        }

        /// <summary>
        /// Registers the object with the broker singleton first; only UIBase instances also get
        /// their click event wired.
        /// </summary>
        public void InitializeEvent(object obj)
        {
            CEventBroker.getInstance().Register(obj);
            if (obj is UIBase)
                ((UIBase)obj).RegisterClickEvent();
        }

        #endregion virtual methods

   
    }
}
