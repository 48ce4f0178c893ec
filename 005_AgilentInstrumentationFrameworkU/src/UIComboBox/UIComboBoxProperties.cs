/*
 * Reads a combo box definition from the child elements of its dialog node into plain setting
 * objects, then builds the control from them. Each section is optional: a missing element keeps
 * the defaults of its setting object, and a missing attribute keeps that setting's current value.
 * The private readers turn attribute strings into colours, sizes, fonts, enumerations and numbers,
 * and throw on text they cannot parse. Create hands the whole object to UIComboBox and then calls
 * RegisterEvent on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Agilent.Instrumentation.Framework.UI.UIScrollBar;

namespace Agilent.Instrumentation.Framework.UI.UIComboBox
{
    /// <summary>
    /// Reads the combo box from child elements:
    /// &lt;combobox caption backcolor forecolor rounded size font fontsize fontstyle align
    /// selectedindex&gt;&lt;border style width color/&gt;&lt;/combobox&gt;,
    /// &lt;combolist backcolor itemheight size&gt;&lt;border/&gt;&lt;label/&gt;&lt;/combolist&gt;,
    /// &lt;label text subtext font size subsize fontstyle align subalign color subcolor/&gt;,
    /// &lt;picture image size mode backcolor/&gt;, &lt;behavior enabled visible/&gt; and
    /// &lt;item text subtext&gt;&lt;picture/&gt;&lt;/item&gt; for each entry. Colours are
    /// "0xRRGGBB"; images are paths under the application folder.
    /// </summary>
    public class UIComboBoxProperties : UIControlProperties<UIComboBox>
    {
        private Ccombobox m_CtrlComboBox = new Ccombobox();
        private Ccombolist m_CtrlComboList = new Ccombolist();
        /// <summary>
        /// Stays null unless the node has a direct "label" child; the same holds for the picture
        /// below.
        /// </summary>
        private Clabel m_CtrlLabel = null;
        private Cpicture m_CtrlPicture = null;
        private Cbehavior m_CtrlBehavior = new Cbehavior();
        private List<CcomboListItems> m_CtrlComboListItem = new List<CcomboListItems>();

        public Ccombobox CtrlComboBox
        {
            get { return m_CtrlComboBox; }
        }

        public Ccombolist CtrlComboList
        {
            get { return m_CtrlComboList; }
        }

        public Clabel CtrlLabel
        {
            get { return m_CtrlLabel; }
        }

        public Cpicture CtrlPicture
        {
            get { return m_CtrlPicture; }
        }

        public Cbehavior CtrlBehavior
        {
            get { return m_CtrlBehavior; }
        }

        public List<CcomboListItems> CtrlComboListItem
        {
            get { return m_CtrlComboListItem; }
        }

        public override void InitializerThis(XmlNode node, string Handle)
        {
            // The base reads the common settings first; the combo sections follow.
            base.InitializerThis(node, Handle);

            XmlNode box = node.SelectSingleNode("combobox");
            if (box != null)
            {
                m_CtrlComboBox.Caption = Attr(box, "caption", m_CtrlComboBox.Caption);
                m_CtrlComboBox.BackColor = ColorAttr(box, "backcolor", m_CtrlComboBox.BackColor);
                m_CtrlComboBox.ForeColor = ColorAttr(box, "forecolor", m_CtrlComboBox.ForeColor);
                // bool.Parse accepts "true" or "false" in any case and throws on anything else.
                m_CtrlComboBox.IsRounded = bool.Parse(Attr(box, "rounded", m_CtrlComboBox.IsRounded.ToString()));
                m_CtrlComboBox.Size = SizeAttr(box, "size", m_CtrlComboBox.Size);
                m_CtrlComboBox.Font = FontAttr(box, "font", "fontsize", "fontstyle", m_CtrlComboBox.Font);
                // Parsing ignores case, so "center" and "Center" both give StringAlignment.Center.
                m_CtrlComboBox.Align = (StringAlignment)Enum.Parse(typeof(StringAlignment), Attr(box, "align", m_CtrlComboBox.Align.ToString()), true);
                m_CtrlComboBox.SelectedIdx = int.Parse(Attr(box, "selectedindex", m_CtrlComboBox.SelectedIdx.ToString()));
                ReadBorder(box.SelectSingleNode("border"), m_CtrlComboBox.Border);
            }

            XmlNode list = node.SelectSingleNode("combolist");
            if (list != null)
            {
                m_CtrlComboList.BackColor = ColorAttr(list, "backcolor", m_CtrlComboList.BackColor);
                m_CtrlComboList.ItemHeight = int.Parse(Attr(list, "itemheight", m_CtrlComboList.ItemHeight.ToString()));
                m_CtrlComboList.Size = SizeAttr(list, "size", m_CtrlComboList.Size);
                ReadBorder(list.SelectSingleNode("border"), m_CtrlComboList.Border);
                if (list.SelectSingleNode("label") != null)
                {
                    // A list label replaces the default Clabel as a whole, starting from Clabel
                    // defaults rather than the previous values.
                    m_CtrlComboList.Text = ReadLabel(list.SelectSingleNode("label"));
                }
            }

            if (node.SelectSingleNode("label") != null)
            {
                m_CtrlLabel = ReadLabel(node.SelectSingleNode("label"));
            }
            if (node.SelectSingleNode("picture") != null)
            {
                m_CtrlPicture = ReadPicture(node.SelectSingleNode("picture"));
            }

            XmlNode behavior = node.SelectSingleNode("behavior");
            if (behavior != null)
            {
                // Both flags default to "true" when the element exists without them.
                m_CtrlBehavior.Enabled = bool.Parse(Attr(behavior, "enabled", "true"));
                m_CtrlBehavior.Visible = bool.Parse(Attr(behavior, "visible", "true"));
            }

            // Items are appended in document order, and the list is not cleared here first.
            foreach (XmlNode itemNode in node.SelectNodes("item"))
            {
                CcomboListItems item = new CcomboListItems();
                item.Text = Attr(itemNode, "text", string.Empty);
                item.Subtext = Attr(itemNode, "subtext", string.Empty);
                if (itemNode.SelectSingleNode("picture") != null)
                {
                    item.Picture = ReadPicture(itemNode.SelectSingleNode("picture"));
                }
                m_CtrlComboListItem.Add(item);
            }
        }

        protected override UIComboBox Create()
        {
            UIComboBox comboBox = new UIComboBox(this);
            // Events are registered only after the constructor has run on the full settings.
            comboBox.RegisterEvent();
            return comboBox;
        }

        #region Element readers
        /// <summary>
        /// Returns defaultValue only when the attribute is absent; an attribute present but empty
        /// is returned as "".
        /// </summary>
        private static string Attr(XmlNode node, string name, string defaultValue)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? defaultValue : attribute.Value;
        }

        private static Color ColorAttr(XmlNode node, string name, Color defaultColor)
        {
            // A null default marks absence, so the default colour is kept; otherwise
            // UIAttributes.ToColor converts the text.
            string value = Attr(node, name, null);
            return value == null ? defaultColor : UIAttributes.ToColor(value);
        }

        private static Size SizeAttr(XmlNode node, string name, Size defaultSize)
        {
            string value = Attr(node, name, null);
            if (value == null)
            {
                return defaultSize;
            }
            // "120,40" gives Size(120, 40); text without a comma throws because there is no second
            // part.
            string[] parts = value.Split(',');
            return new Size(int.Parse(parts[0]), int.Parse(parts[1]));
        }

        private static Font FontAttr(XmlNode node, string fontName, string sizeName, string styleName, Font defaultFont)
        {
            // Each of name, size and style falls back to the default font separately, so a node
            // with only "fontsize" keeps the default name and style.
            string name = Attr(node, fontName, defaultFont.Name);
            float size = float.Parse(Attr(node, sizeName, defaultFont.Size.ToString()));
            // FontStyle is a flags enumeration, so "Bold, Italic" parses to both styles.
            FontStyle style = (FontStyle)Enum.Parse(typeof(FontStyle), Attr(node, styleName, defaultFont.Style.ToString()), true);
            return new Font(name, size, style);
        }

        private static void ReadBorder(XmlNode node, Cborder border)
        {
            // A missing "border" element leaves the border's defaults untouched.
            if (node == null)
            {
                return;
            }
            border.Style = (EBorderStyle)Enum.Parse(typeof(EBorderStyle), Attr(node, "style", border.Style.ToString()), true);
            border.Width = int.Parse(Attr(node, "width", border.Width.ToString()));
            border.Color = ColorAttr(node, "color", border.Color);
        }

        /// <summary>
        /// Starts from a fresh Clabel, so every attribute left out takes the Clabel default, not a
        /// value read earlier.
        /// </summary>
        internal static Clabel ReadLabel(XmlNode node)
        {
            Clabel label = new Clabel();
            label.Text = Attr(node, "text", label.Text);
            label.Subtext = Attr(node, "subtext", label.Subtext);
            label.TxtFont = FontAttr(node, "font", "size", "fontstyle", label.TxtFont);
            // Without "subsize" the sub font keeps size 10 while taking "font" and "fontstyle"
            // like the caption.
            label.SubFont = FontAttr(node, "font", "subsize", "fontstyle", label.SubFont);
            label.TxtAlign = (StringAlignment)Enum.Parse(typeof(StringAlignment), Attr(node, "align", label.TxtAlign.ToString()), true);
            label.SubAlign = (StringAlignment)Enum.Parse(typeof(StringAlignment), Attr(node, "subalign", label.SubAlign.ToString()), true);
            label.TxtForeColor = ColorAttr(node, "color", label.TxtForeColor);
            label.SubForeColor = ColorAttr(node, "subcolor", label.SubForeColor);
            return label;
        }

        private static Cpicture ReadPicture(XmlNode node)
        {
            Cpicture picture = new Cpicture();
            // Image stays null when the element has no "image" attribute.
            picture.Image = Attr(node, "image", null);
            picture.PictureSize = SizeAttr(node, "size", picture.PictureSize);
            picture.Mode = (PictureBoxSizeMode)Enum.Parse(typeof(PictureBoxSizeMode), Attr(node, "mode", picture.Mode.ToString()), true);
            picture.BackColor = ColorAttr(node, "backcolor", picture.BackColor);
            return picture;
        }
        #endregion
    }
}
