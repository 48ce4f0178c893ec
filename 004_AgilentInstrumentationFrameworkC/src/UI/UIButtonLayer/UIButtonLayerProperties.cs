/*
 * Reads a button layer's appearance from its XML node into plain data objects: an optional border,
 * an optional fill, a list of text blocks and a list of pictures. Each element is read attribute
 * by attribute, with names matched case-insensitively and unknown attributes ignored.
 * InitializerThis runs the base initializer first and then fills the four properties, which stay
 * null when the matching elements are absent. LText, LPicture, LBorder and LFill only carry values
 * with defaults and draw nothing. Load, Reload and Unload share the btn reference and the loaded
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Globalization;

using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.UIImaging;
using static Agilent.Instrumentation.Framework.Core.UI.UITitleLayer.GradientFill;

namespace Agilent.Instrumentation.Framework.Core.UI.UIButtonLayer
{
	using Control = System.Windows.Forms.Control;
	/// <summary>
	/// Summary description for UIButtonLayerProperties.
	/// </summary>
	public class UIButtonLayerProperties : UIPropertiesBase
	{
		/// <summary>
		/// Stays null unless the node has a border child element; layerFill likewise needs a fill
		/// element.
		/// </summary>
		private LBorder layerBorder;
		private LFill layerFill;
		/// <summary>
		/// Created only when at least one text element exists, so it is null rather than empty
		/// otherwise.
		/// </summary>
		private List<LText> layerTexts;
        /// <summary>
        /// Created only when background/bgitem elements exist, otherwise null.
        /// </summary>
        private List<LPicture> layerPictures;
        /// <summary>
        /// Control returned by Load; Unload disposes it, while Reload only drops the reference.
        /// </summary>
        UIButtonLayer btn = null;
        private bool _cLoaded = false;
		
		public UIButtonLayerProperties() : base()
		{
		}

		public UIButtonLayerProperties(string name) : base ()
		{
			Name = name;
		}

		public LBorder LayerBorder
		{
			get { return layerBorder; }
			set { layerBorder = value; }
		}

		public LFill LayerFill
		{
			get { return layerFill; }
			set { layerFill = value; }
		}

		public List<LText> LayerTexts
		{
			get { return layerTexts; }
			set { layerTexts = value; }
		}

		public List<LPicture> LayerPictures
		{
			get { return layerPictures; }
			set { layerPictures = value; }
		}

		/// <summary>
		/// Parse failures are not caught here: a bad number throws FormatException and an unknown
		/// enum name throws ArgumentException out of this method, after any earlier sections have
		/// already been assigned.
		/// </summary>
		public override void InitializerThis(XmlNode node, string Handle)
		{
			base.InitializerThis (node, Handle);

			// border
			XmlNode xn = node.SelectNodes("border").Item(0);
			// SelectNodes(...).Item(0) gives null when there is no border element, and only the
			// first one is read when there are several.
			if(xn!=null)
			{
				LayerBorder = new LBorder();
				// layer border attribute
				XmlAttributeCollection xac = xn.Attributes;
				foreach(XmlAttribute xa in xac)
				{
					switch(xa.Name.ToLower())
					{
						case "style":
							LayerBorder.Style = (LBorderStyle)Enum.Parse(typeof(LBorderStyle), xa.Value, true);
							break;
						case "color":
							// Colors are written as 0xRRGGBB, and replacing the prefix with FF
							// makes an opaque ARGB value: 0x336699 becomes FF336699, which parses
							// as the int -13408615, and Color.FromArgb then gives alpha 255, red
							// 0x33, green 0x66, blue 0x99.
							string clrString = xa.Value;
							LayerBorder.Color = Color.FromArgb(int.Parse(clrString.Replace("0x", "FF"),
								NumberStyles.HexNumber));
							break;
						case "width":
							LayerBorder.Width = int.Parse(xa.Value);
							break;
						case "rounded":
							LayerBorder.IsRounded = bool.Parse(xa.Value.ToLower());
							break;
						case "transparency":
							// Writes through the field, which is the same object that LayerBorder
							// returns.
							layerBorder.Transparency = int.Parse(xa.Value);
							break;
					}
				}										
			}

			// fill
			xn = node.SelectNodes("fill").Item(0);
			// Only the first fill element counts, and the new LFill keeps its defaults for any
			// attribute that is left out: a fill with only a style gets a white solid color, a
			// gray-to-black gradient and transparency 255.
			if(xn!=null)
			{
				LayerFill = new LFill();
				XmlAttributeCollection xac = xn.Attributes;
				foreach(XmlAttribute xa in xac)
				{
					switch(xa.Name.ToLower())
					{
						case "style":
							LayerFill.Style = (LFillStyle)Enum.Parse(typeof(LFillStyle), xa.Value, true);
							break;
						case "direction":
							LayerFill.Direction = (FillDirection)Enum.Parse(typeof(FillDirection), xa.Value, true);
							break;
						case "startcolor":
							string clrStart = xa.Value;
							// Same prefix-to-FF conversion as the border color, so start, end and
							// solid colors are always opaque.
							LayerFill.StartColor = Color.FromArgb(int.Parse(clrStart.Replace("0x", "FF"), 
								NumberStyles.HexNumber));
							break;
						case "endcolor":
							string clrEnd = xa.Value;
							LayerFill.EndColor = Color.FromArgb(int.Parse(clrEnd.Replace("0x", "FF"),
								NumberStyles.HexNumber));
							break;
						case "solidcolor":
							string clrSolid = xa.Value;
							LayerFill.SolidColor = Color.FromArgb(int.Parse(clrSolid.Replace("0x", "FF"),
								NumberStyles.HexNumber));
							break;
						case "transparency":
							LayerFill.Transparency = int.Parse(xa.Value);
							break;
					}
				}		
			}

			// text
			XmlNodeList xnl = node.SelectNodes("text");
            // Every text element becomes one LText, added in document order.
            if (xnl.Count > 0)
            {
                LayerTexts = new List<LText>();                
				foreach(XmlNode xnItem in xnl)
				{
					// The font name, style and size start from this layer's own Font and are
					// overridden separately by the font, fontstyle and size attributes. The Font
					// object is built only after all attributes are read, so attribute order
					// doesn't matter.
					LText tempText = new LText();
					// appearance
                    string tempFontName = Font.Name;
                    FontStyle tempStyle = Font.Style;
                    float tempSize = Font.Size;

					XmlAttributeCollection xac = xnItem.Attributes;
					foreach(XmlAttribute xa in xac)
					{
						switch(xa.Name.ToLower())
						{
							case "color":
								string clrText = xa.Value;
								// Here the prefix is dropped instead of being turned into FF, so
								// the value supplies its own alpha: 0xFF000000 becomes FF000000,
								// opaque black, while a six-digit value such as 0x336699 yields
								// alpha 0.
								tempText.Color = Color.FromArgb(int.Parse(clrText.Replace("0x", ""),
									NumberStyles.HexNumber));
								break;
							case "caption":
								tempText.Text = xa.Value;
								break;
							case "halignment":
								// halignment and valignment write into the StringFormat that the
								// LText constructor created, setting Alignment and LineAlignment
								// respectively; the values are StringAlignment names such as Near,
								// Center or Far.
								tempText.Alignment.Alignment =  (StringAlignment)Enum.Parse(typeof(StringAlignment),
									xa.Value, true);
								break;
							case "valignment":
								tempText.Alignment.LineAlignment =  (StringAlignment)Enum.Parse(typeof(StringAlignment),
									xa.Value, true);
								break;
							case "font":
                                tempFontName = xa.Value.ToLower();
								break;
							case "fontstyle":
                                tempStyle = (FontStyle)Enum.Parse(typeof(FontStyle), xa.Value, true);
								break;
							case "size":
                                // float.Parse uses the current culture's decimal separator.
                                tempSize = float.Parse(xa.Value);
								break;
							case "textboxsize":
								// Expects "width,height": "120,30" gives Size(120, 30), and fewer
								// than two parts throws IndexOutOfRangeException.
								string[] size = xa.Value.Split(',');
								tempText.TextBoxSize = new Size(int.Parse(size[0]), int.Parse(size[1]));
								break;
							case "location":
								// Expects "x,y", in the same form as textboxsize.
								string[] loc = xa.Value.Split(',');
								tempText.Location = new Point(int.Parse(loc[0]), int.Parse(loc[1]));
								break;
							case "type":
								tempText.TextBoxType =  (LTextType)Enum.Parse(typeof(LTextType),
									xa.Value, true);
								break;
						}
					}	
                    // The lowercased font name, style and size are combined into one Font here.
                    tempText.Font = new Font(tempFontName, tempSize, tempStyle);
                    try
                    {
					    // Any exception raised by the add is discarded, and parsing continues with
					    // the next text element.
					    layerTexts.Add(tempText);
                    }
                    catch (Exception)
                    {
                    }
				}
			}

            // Pictures are read only when background has at least one bgitem child; a background
            // imagepath with no bgitem adds nothing.
            xnl = node.SelectNodes("background/bgitem");
            if (xnl.Count > 0)
            {
                layerPictures = new List<LPicture>();
                // When present, the background's own imagepath becomes the first picture, sized to
                // the whole layer at 0,0 and flagged as background, so it precedes every bgitem in
                // the list.
                XmlAttribute a = node.SelectSingleNode("background").Attributes["imagepath"];
                if (a != null)
                {
                    LPicture p = new LPicture();
                    p.Size = this.Size;
                    p.Location = new Point(0, 0);
                    p.HasLocation = true;
                    p.IsBackground = true;
                    // The path is the executing assembly's directory, AppFolder and the attribute
                    // value joined by plain string concatenation, so any separators must already
                    // be in AppFolder or the value.
                    string folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Settings.AppSetting.AppFolder;
                    p.Path = folder+ a.Value;
                    this.layerPictures.Add(p);
                }

                foreach (XmlNode xnItem in xnl)
                {
                    // Each bgitem starts from the LPicture defaults (left alignment, 64x64, no
                    // location), and only a location attribute sets HasLocation.
                    LPicture p = new LPicture();

                    XmlAttributeCollection xac = xnItem.Attributes;
                    foreach (XmlAttribute xa in xac)
                    {
                        switch (xa.Name.ToLower())
                        {
                            case "alignment":
                                p.Alignment = (LAlignment)Enum.Parse(typeof(LAlignment), xa.Value, true);
                                break;
                            case "size":
                                string[] size = xa.Value.Split(',');
                                p.Size = new Size(int.Parse(size[0]), int.Parse(size[1]));
                                break;
                            case "location":
                                string[] loc = xa.Value.Split(',');
                                p.Location = new Point(int.Parse(loc[0]), int.Parse(loc[1]));
                                    p.HasLocation = true;
                                    break;
                            case "imagepath":
                                string folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Settings.AppSetting.AppFolder;
                                p.Path = folder + xa.Value;
                                break;
                        }
                    }
                    layerPictures.Add(p);
                }
            }
		}

		/// <summary>
		/// Sets the loaded flag and returns btn as it currently stands; no control is created in
		/// this method.
		/// </summary>
		public override Control Load()
		{
			if(!_cLoaded)
			{
				_cLoaded = true;
			}
			return btn;
		}

		/// <summary>
		/// Unlike Unload, the old control is not disposed here.
		/// </summary>
		public override void Reload()
		{
			btn = null;
			_cLoaded = false;
		}

		/// <summary>
		/// Disposes the control if there is one, then clears both the reference and the flag so
		/// that a later Load starts fresh.
		/// </summary>
		public override void Unload()
		{
			if (btn != null)
				btn.Dispose();
			btn = null;
			_cLoaded = false;
		}

    }

	/// <summary>
	/// Holds one text block's settings. Font starts null until InitializerThis sets it, and each
	/// instance gets its own StringFormat, so the alignment of one text never affects another.
	/// </summary>
	public class LText
	{
		private StringFormat textAlignment;
		private Color textColor = Color.Black;
		private Font textFont;
		private string text = string.Empty;
		private Point textLocation = Point.Empty;
		private Size textboxSize = Size.Empty;
		private LTextType textboxType = LTextType.MAIN;

		public LText()
		{
			textAlignment = new StringFormat(); 
		}

		public StringFormat Alignment
		{
			get { return textAlignment;	}
			set { textAlignment = value; }
		}

		public Color Color
		{
			get { return textColor; }
			set { textColor = value; }
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public Point Location
		{
			get { return textLocation; }
			set { textLocation = value; }
		}

		public Font Font
		{
			get { return textFont; }
			set { textFont = value; }
		}

		public Size TextBoxSize
		{
			get { return textboxSize; }
			set { textboxSize = value; }
		}

		public LTextType TextBoxType
		{
			get { return textboxType; }
			set { textboxType = value; }
		}
	}

	/// <summary>
	/// Holds one picture's placement and source path; Image is a separate slot from Path, and this
	/// class doesn't load it.
	/// </summary>
	public class LPicture
	{
		private LAlignment imageAlignment = LAlignment.LEFT;
        private Size imageSize = new Size(64, 64);
        private Point imageLocation = Point.Empty;
		private string imagePath = string.Empty;
        private IImage image;
        private bool hasLocation = false;
        private bool isBackground = false;

		public LPicture()
		{}

        /// <summary>
        /// Alignment
        /// </summary>
        public LAlignment Alignment
		{
			get { return imageAlignment; }
			set { imageAlignment = value; }
		}

        /// <summary>
        /// Image Size
        /// </summary>
        public Size Size
		{
			get { return imageSize; }
			set { imageSize = value; }
		}

        /// <summary>
        /// Image object
        /// </summary>
        public IImage Image
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>
        /// Image location
        /// </summary>
        public Point Location
		{
            get { return imageLocation; }
			set { imageLocation = value; }
		}

        /// <summary>
        /// Image path
        /// </summary>
        public string Path
		{
			get { return imagePath; }
			set { imagePath = value; }
		}

        /// <summary>
        /// Whether the image has a location
        /// </summary>
        public bool HasLocation
        {
            get { return hasLocation; }
            set { hasLocation = value; }
        }

        /// <summary>
        /// Whether the image is the background image
        /// </summary>
        public bool IsBackground
        {
            get { return isBackground; }
            set { isBackground = value; }
        }

        /// <summary>
        /// The finalizer disposes the image.
        /// </summary>
        ~LPicture()
        {
            if (image != null)
            {
                image.Dispose();
            }
        }
	}

	#region Button Border
	/// <summary>
	/// Its defaults (solid, 1 pixel, black, square corners, transparency 255) apply to any
	/// attribute that the border element omits.
	/// </summary>
	public class LBorder
	{
		private LBorderStyle borderStyle = LBorderStyle.BORDER_SOLID;
		private int borderWidth = 1;
		private Color borderColor = Color.Black;
		private bool isRounded = false;
        private int borderTransparency = 255;

		public LBorder()
		{
		}

		public LBorderStyle Style
		{
			get { return borderStyle; }
			set { borderStyle = value; }
		}

		public int Width
		{
			get { return borderWidth; }
			set { borderWidth = value; }
		}

		public Color Color
		{
			get { return borderColor; }
			set { borderColor = value; }
		}

		public bool IsRounded
		{
			get { return isRounded; }
			set { isRounded = value; }
		}

        public int Transparency
        {
            get { return borderTransparency; }
            set { borderTransparency = value; }
        }
	}

    #endregion

    #region Button Fill
    public class LFill
    {
        /// <summary>
        /// It has no initializer, so an omitted direction attribute leaves the FillDirection value
        /// 0.
        /// </summary>
        private FillDirection fillDirectionValue;
        private LFillStyle fillStyle = LFillStyle.FILL_SOLID;
        private Color startColorValue = Color.Gray;
        private Color endColorValue = Color.Black;
        private Color solidColor = Color.White;
        private int transparencyValue = 255;

        public LFill()
        {
        }

        /// <summary>
        /// Gradient fill direction
        /// </summary>
        public FillDirection Direction
        {
            get { return fillDirectionValue; }
            set { fillDirectionValue = value; }
        }

        /// <summary>
        /// Fill style
        /// </summary>
        public LFillStyle Style
        {
            get { return fillStyle; }
            set { fillStyle = value; }
        }

        /// <summary>
        /// Start color of gradient
        /// </summary>
        public Color StartColor
        {
            get { return startColorValue; }
            set { startColorValue = value; }
        }

        /// <summary>
        /// End color of gradient
        /// </summary>
        public Color EndColor
        {
            get { return endColorValue; }
            set { endColorValue = value; }
        }

        /// <summary>
        /// Solid color
        /// </summary>
        public Color SolidColor
        {
            get { return solidColor; }
            set { solidColor = value; }
        }

        /// <summary>
        /// Transparency of color
        /// </summary>
        public int Transparency
        {
            get { return transparencyValue; }
            set { transparencyValue = value; }
        }
    }
    #endregion
}
