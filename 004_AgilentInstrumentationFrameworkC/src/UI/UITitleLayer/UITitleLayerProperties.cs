/*
 * Turns a layer's XML description into drawing settings. These are an optional border, an optional
 * fill, a list of text entries and a list of pictures, the first of which may be a full-size
 * background. InitializerThis does all the parsing after the base initializer has run. Each
 * section is filled only when its XML element is present, so the matching property otherwise stays
 * null. LText, LPicture, LBorder and LFill are plain holders with defaults, and anything an
 * attribute does not set keeps that default. Load, Reload and Unload only manage the btn field and
 * the loaded flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UIImaging;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
namespace Agilent.Instrumentation.Framework.Core.UI.UITitleLayer {
    using Control = System.Windows.Forms.Control;
    public class UITitleLayerProperties : UIPropertiesBase {
        #region Variable Declaration
        /// <summary>
        /// This is the Control returned by Load. Unload disposes it before clearing it, while
        /// Reload clears it without disposing.
        /// </summary>
        private UITitleLayer btn = null;
        /// <summary>
        /// Set by Load and cleared by both Reload and Unload.
        /// </summary>
        private bool _cLoaded = false;
        private LBorder layerBorder;
        /// <summary>
        /// The two collections below stay null unless InitializerThis finds at least one matching
        /// element.
        /// </summary>
        private LFill layerFill;
        private List<LText> layerTexts;
        private List<LPicture> layerPictures;
        #endregion Variable Declaration

        public UITitleLayerProperties() { }

        public UITitleLayerProperties(string name) {
            this.Name = name;
        }

        public LBorder LayerBorder {
            get {
                return layerBorder;
            }
            set {
                layerBorder = value;
            }
        }

        public LFill LayerFill {
            get {
                return layerFill;
            }
            set {
                layerFill = value;
            }
        }

        public List<LText> LayerTexts {
            get {
                return layerTexts;
            }
            set {
                layerTexts = value;
            }
        }

        public List<LPicture> LayerPictures {
            get {
                return layerPictures;
            }
            set {
                layerPictures = value;
            }
        }

        /// <summary>
        /// Attribute names are lower-cased before matching, so matching ignores case, and unknown
        /// names are skipped. Nothing here catches exceptions from Enum.Parse, int.Parse or
        /// bool.Parse, so a bad value stops parsing and leaves the later sections unset.
        /// </summary>
        public override void InitializerThis(XmlNode node, String Handle) {
            // Runs before the sections below because they read this.Font and this.Size for the
            // text and background defaults.
            base.InitializerThis(node, Handle);                         

            // border
            XmlNode temp = node.SelectNodes("border").Item(0);
            // Only the first border child is read. Without one, LayerBorder stays null and no
            // default LBorder is created.
            if (temp != null) {
                LayerBorder = new LBorder();

                XmlNamedNodeMap nodeValues = temp.Attributes;
                foreach (XmlAttribute att in nodeValues) {
                    switch (att.Name.ToLower()) {
                        case "style":
                            LayerBorder.Style = (LBorderStyle)Enum.Parse(typeof(LBorderStyle), att.Value, true);
                            break;
                        case "color":
                            string color = att.Value;
                            // Replacing "0x" with "FF" makes the alpha byte opaque: "0x336699" →
                            // "FF336699" → ARGB 0xFF336699. A value written without "0x", such as
                            // "336699", keeps alpha 0 and is fully transparent.
                            LayerBorder.Color = Color.FromArgb(int.Parse(color.Replace("0x", "FF"), System.Globalization.NumberStyles.HexNumber));
                            break;
                        case "width":
                            LayerBorder.Width = int.Parse(att.Value);
                            break;
                        case "rounded":
                            // bool.Parse accepts only "true" or "false", and the value is
                            // lower-cased first.
                            LayerBorder.IsRounded = bool.Parse(att.Value.ToLower());
                            break;
                        case "transparency":
                            // Writes through the backing field, which has the same effect as
                            // setting LayerBorder.Transparency.
                            this.layerBorder.Transparency = int.Parse(att.Value);
                            break;
                    }
                }
            }


            //fill
            temp = node.SelectNodes("fill").Item(0);
            // As with the border, only the first fill child is used. An absent fill leaves
            // LayerFill null.
            if (temp != null) {
                LayerFill = new LFill();

                XmlNamedNodeMap nodeValues = temp.Attributes;
                foreach (XmlAttribute att in nodeValues) {
                    switch (att.Name.ToLower()) {
                        case "style":
                            LayerFill.Style = (LFillStyle)Enum.Parse(typeof(LFillStyle), att.Value, true);
                            break;
                        case "direction":
                            // The name is matched against GradientFill.FillDirection without
                            // regard to case. If no direction attribute is given, Direction keeps
                            // the enum's zero value.
                            LayerFill.Direction = (GradientFill.FillDirection)Enum.Parse(typeof(GradientFill.FillDirection), att.Value, true);
                            break;
                        case "startcolor":
                            string startColor = att.Value;
                            LayerFill.StartColor = Color.FromArgb(int.Parse(startColor.Replace("0x", "FF"), System.Globalization.NumberStyles.HexNumber));
                            break;
                        case "endcolor":
                            string endColor = att.Value;
                            LayerFill.EndColor = Color.FromArgb(int.Parse(endColor.Replace("0x", "FF"), System.Globalization.NumberStyles.HexNumber));
                            break;
                        case "solidcolor":
                            string solidColor = att.Value;
                            LayerFill.SolidColor = Color.FromArgb(int.Parse(solidColor.Replace("0x", "FF"), System.Globalization.NumberStyles.HexNumber));
                            break;
                        case "transparency":
                            LayerFill.Transparency = int.Parse(att.Value);
                            break;
                    }
                }
            }


            //texts
            XmlNodeList texts = node.SelectNodes("text");
            // Each text element becomes its own LText. The Font is built after the attribute loop,
            // so font, fontstyle and size can appear in any order.
            if (texts.Count > 0) {
                LayerTexts = new List<LText>();

                foreach (XmlNode text in texts) {
                    LText tTable = new LText();

                    // These start from the layer's own font, so any font attribute a text leaves
                    // out is inherited from the layer.
                    string tFont = this.Font.Name;
                    FontStyle tFontStyle = this.Font.Style;
                    Single tFontSize = this.Font.Size;

                    XmlNamedNodeMap tValues = text.Attributes;
                    foreach (XmlAttribute attf in tValues) {
                        switch (attf.Name.ToLower()) {
                            case "color":
                                string color = attf.Value;
                                // Unlike the border and fill colors, "0x" is removed here rather
                                // than replaced, so the alpha comes from the value itself.
                                // "0xFF000080" is opaque, while "0x000080" has alpha 0.
                                tTable.Color = Color.FromArgb(int.Parse(color.Replace("0x", ""), System.Globalization.NumberStyles.HexNumber));                                
                                break;
                            case "caption":
                                tTable.Text = attf.Value;
                                break;
                            case "halignment":
                                // Alignment is the StringFormat created in the LText constructor,
                                // so these lines change it in place. halignment sets Alignment and
                                // valignment sets LineAlignment, using Near, Center or Far.
                                tTable.Alignment.Alignment = (StringAlignment)Enum.Parse(typeof(StringAlignment), attf.Value, true);
                                break;
                            case "valignment":
                                tTable.Alignment.LineAlignment = (StringAlignment)Enum.Parse(typeof(StringAlignment), attf.Value, true);
                                break;
                            case "font":
                                tFont = attf.Value.ToLower();
                                break;
                            case "fontstyle":
                                // FontStyle is a flags enum, so a value such as "bold, italic"
                                // parses to both styles together.
                                tFontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), attf.Value, true);
                                break;
                            case "size":
                                tFontSize = Single.Parse(attf.Value);
                                break;
                            case "textboxsize":
                                string[] tboxsize = attf.Value.Split(new char[] { ',' });
                                // The value is "width,height", so "120,20" gives Size(120, 20).
                                // With fewer than two parts this throws IndexOutOfRangeException,
                                // and any parts after the second are ignored.
                                tTable.TextBoxSize = new System.Drawing.Size(int.Parse(tboxsize[0]),int.Parse(tboxsize[1]));
                                break;
                            case "location":
                                string[] tlocation = attf.Value.Split(new char[] { ',' }); 
                                tTable.Location = new System.Drawing.Point(int.Parse(tlocation[0]), int.Parse(tlocation[1]));
                                break;
                            case "type":
                                tTable.TextBoxType = (LTextType)Enum.Parse(typeof(LTextType), attf.Value, true);
                                break;
                        }
                    }

                    // Built once per text from the inherited or overridden name, size and style.
                    tTable.Font = new Font(tFont, tFontSize, tFontStyle);
                    try {
                        this.layerTexts.Add(tTable);
                    } catch (System.Exception) {
                    }
                }
            }


            //pictures
            XmlNodeList pics = node.SelectNodes("background/bgitem");
            // The picture list is created only when at least one background/bgitem exists. Without
            // any, the background's own imagepath is never read.
            if (pics.Count > 0) {
                LayerPictures = new List<LPicture>();

                // The background picture is added first, at (0,0) with the layer's full size, and
                // is flagged IsBackground.
                XmlAttribute att = node.SelectSingleNode("background").Attributes["imagepath"];
                if (att != null) {
                    LPicture bg = new LPicture();
                    bg.Size = this.Size;
                    bg.Location = new System.Drawing.Point(0, 0);
                    bg.HasLocation = true;
                    bg.IsBackground = true;
                    // The path is plain string concatenation of the assembly directory,
                    // AppSetting.AppFolder and the attribute value. No separator is added between
                    // them.
                    String folder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + AppSetting.AppFolder;
                    bg.Path = folder + att.Value;

                    LayerPictures.Add(bg);
                }

                foreach (XmlNode pic in pics) {
                    // A picture starts at 64×64 with LEFT alignment. HasLocation becomes true only
                    // when a location attribute is given.
                    LPicture nPicture = new LPicture();

                    XmlNamedNodeMap tValues = pic.Attributes;
                    foreach (XmlAttribute attf in tValues) {
                        switch (attf.Name.ToLower()) {
                            case "alignment":
                                nPicture.Alignment = (LAlignment)Enum.Parse(typeof(LAlignment), attf.Value, true);
                                break;
                            case "size":
                                string[] tsize = attf.Value.Split(new char[] { ',' });
                                nPicture.Size = new System.Drawing.Size(int.Parse(tsize[0]), int.Parse(tsize[1]));
                                break;
                            case "location":
                                string[] tlocation = attf.Value.Split(new char[] { ',' });
                                nPicture.Location = new System.Drawing.Point(int.Parse(tlocation[0]), int.Parse(tlocation[1]));
                                nPicture.HasLocation = true;
                                break;
                            case "imagepath":
                                String folder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + AppSetting.AppFolder;
                                nPicture.Path = folder + attf.Value;
                                break;
                        }
                    }

                    this.LayerPictures.Add(nPicture);
                }
            }
        }// END InitializerThis()

        
        /// <summary>
        /// Sets the loaded flag and returns btn. The flag has no effect on what is returned.
        /// </summary>
        public override Control Load() {
            if (!_cLoaded) {
                _cLoaded = true;
            }

            return this.btn;
        }


        /// <summary>
        /// Drops the control without disposing it, whereas Unload disposes it first.
        /// </summary>
        public override void Reload() {
            this.btn = null;
            _cLoaded = false;
        }


        public override void Unload() {
            if (this.btn != null) {
                this.btn.Dispose();
            }
            this.btn = null;
            
            _cLoaded = false;
        }
    }

    /// <summary>
    /// stores the text information
    /// </summary>
    public class LText {
        /// <summary>
        /// Alignment gets a fresh StringFormat in the constructor, but Font stays null until it is
        /// assigned. InitializerThis assigns it for every text it parses.
        /// </summary>
        private StringFormat textAlignment = null;
        private Color textColor = Color.Black;
        private string text = String.Empty;
        private System.Drawing.Point textLocation = Point.Empty;
        private Font textFont = null;
        private System.Drawing.Size textboxSize = Size.Empty;
        private LTextType textboxType = LTextType.MAIN;

        /// <summary>
        /// InitializerThis never sets this, so parsed texts keep false.
        /// </summary>
        private bool multiline = false;

        public LText() {
            textAlignment = new StringFormat();
        } // END LText()


        public StringFormat Alignment {
            get {
                return textAlignment;
            }
            set {
                textAlignment = value;
            }
        } // END Alignment get


        public Color Color {
            get {
                return textColor;
            }
            set {
                textColor = value;
            }
        } // END Color get


        public string Text {
            get {
                return text;
            }
            set {
                text = value;
            }
        } // END Text get


        public Point Location {
            get {
                return textLocation;
            }
            set {
                textLocation = value;
            }
        } // END Location get


        public Font Font {
            get {
                return textFont;
            }
            set {
                textFont = value;
            }
        } // END Font get

        public System.Drawing.Size TextBoxSize {
            get {
                return textboxSize;
            }
            set {
                textboxSize = value;
            }
        } // END TextBoxSize get()

        public LTextType TextBoxType {
            get {
                return textboxType;
            }
            set {
                textboxType = value;
            }
        }// END TextBoxType get()

        public bool Multiline {
            get {
                return multiline;
            }
            set {
                multiline = value;
            }
        }// END Multiline
    }// END LText

    /// <summary>
    /// stores picture information
    /// </summary>
    public class LPicture {
        private LAlignment imageAlignment = LAlignment.LEFT;
        /// <summary>
        /// This default size is used by every bgitem that has no size attribute.
        /// </summary>
        private System.Drawing.Size imageSize = new System.Drawing.Size(64, 64);
        /// <summary>
        /// Stays null until something outside this file assigns it, and the finalizer disposes it.
        /// </summary>
        private IImage image = null;
        private System.Drawing.Point imageLocation = Point.Empty;
        private string imagePath = String.Empty;

        private bool hasLocation = false;   //size is always defined, only set for specified locations
        private bool isBackground = false;

        public LPicture() {
        } // END LPicture()


        public LAlignment Alignment {
            set {
                imageAlignment = value;
            }
            get {
                return imageAlignment;
            }
        }


        public System.Drawing.Size Size {
            set {
                imageSize = value;
            }
            get {
                return imageSize;
            }
        }


        public IImage Image {
            set {
                image = value;
            }
            get {
                return image;
            }
        }


        public Point Location {
            set {
                imageLocation = value;
            }
            get {
                return imageLocation;
            }
        }


        public string Path {
            set {
                imagePath = value;
            }
            get {
                return imagePath;
            }
        }


        public bool HasLocation {
            set {
                hasLocation = value;
            }
            get {
                return hasLocation;
            }
        }


        public bool IsBackground {
            set {
                isBackground = value;
            }
            get {
                return isBackground;
            }
        }


        /// <summary>
        /// The finalizer disposes the image. After that, no other holder of the same IImage can
        /// still use it.
        /// </summary>
        ~LPicture() {
            if (image != null) {
                this.image.Dispose();
            }
        } // END LPicture(Destructor)
    } // END LPicture

    /// <summary>
    /// for border properties of layer
    /// </summary>
    public class LBorder {
        /// <summary>
        /// Defaults used when a border element omits an attribute: solid, 1 wide, black, square
        /// corners and transparency 0xFF (255).
        /// </summary>
        LBorderStyle borderStyle = LBorderStyle.BORDER_SOLID;
        int borderWidth = 1;
        Color borderColor = Color.Black;
        bool isRounded = false;
        int borderTransparency = 0xFF;

        public LBorder() {
        } // END LBorder()
        public LBorderStyle Style {
            get {
                return borderStyle;
            }
            set {
                borderStyle = value;
            }
        }


        public int Width {
            get {
                return borderWidth;
            }
            set {
                borderWidth = value;
            }
        }


        public Color Color {
            set {
                borderColor = value;
            }
            get {
                return borderColor;
            }
        }

        public bool IsRounded {
            set {
                isRounded = value;
            }
            get {
                return isRounded;
            }
        }

        public int Transparency {
            set {
                this.borderTransparency = value;
            }
            get {
                return this.borderTransparency;
            }
        }

    } // END LBorder

    /// <summary>
    /// Fill properties of layer
    /// </summary>
    public class LFill {
        /// <summary>
        /// Defaults used when a fill element omits an attribute: solid style, gray to black
        /// gradient, white solid color and transparency 0xFF (255).
        /// </summary>
        LFillStyle fillStyle = LFillStyle.FILL_SOLID;
        Color startColorValue = Color.Gray;
        Color endColorValue = Color.Black;
        Color solidColor = Color.White;
        int transparencyValue = 0xFF;
        /// <summary>
        /// This field has no initializer, so it starts at the FillDirection value 0 until it is
        /// parsed.
        /// </summary>
        GradientFill.FillDirection fillDirectionValue;
        public LFill() {
        } // END LFill()

        public GradientFill.FillDirection Direction {
            get {
                return this.fillDirectionValue;
            }
            set {
                this.fillDirectionValue = value;
            }
        }
        public LFillStyle Style {
            get {
                return fillStyle;
            }
            set {
                fillStyle = value;
            }
        }

        public Color StartColor {
            get {
                return startColorValue;
            }
            set {
                startColorValue = value;
            }
        }

        public Color EndColor {
            get {
                return endColorValue;
            }
            set {
                endColorValue = value;
            }
        }

        public Color SolidColor {
            get {
                return solidColor;
            }
            set {
                solidColor = value;
            }
        }


        public int Transparency {
            get {
                return transparencyValue;
            }
            set {
                transparencyValue = value;
            }
        }
    }// END LFill
}
