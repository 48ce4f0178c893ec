/*
 * Holds a list box's look and behaviour: fonts, string formats and colors for the three row texts,
 * plus row height, divider, border, stripe and selection colors, multi-selection and scroll bar
 * settings. The constructor sets code defaults, which the combo box can change directly.
 * InitializerThis overlays them with the XML attributes after the base settings, and Create builds
 * a list box that publishes its selection.
 */
using System.Drawing;
using System.Xml;
using Agilent.Instrumentation.Framework.UI.UIScrollBar;

namespace Agilent.Instrumentation.Framework.UI.UIScrollListBox
{
    /// <summary>
    /// Reads "list.itemheight", "list.drawdivider", "list.drawborder", "list.altcolor",
    /// "list.selectcolor", "list.multiselect", "text.size", "text.color", "subtext.size" and
    /// "subtext.color". The combo box fills the same settings in code for its drop-down list.
    /// </summary>
    public class UIScrollListBoxProperties : UIControlProperties<UIScrollListBox>
    {
        private Font m_MainTextFont = new Font(DefaultFontName, DefaultFontSize, DefaultFontStyle);
        private StringFormat m_MainTextFormat = new StringFormat();
        private Color m_MainTextColor = Color.Black;
        private Font m_SubText1Font = new Font(DefaultFontName, 10, DefaultFontStyle);
        private StringFormat m_SubText1Format = new StringFormat();
        private Color m_SubText1Color = Color.Gray;
        private Font m_SubText2Font = new Font(DefaultFontName, 10, DefaultFontStyle);
        private StringFormat m_SubText2Format = new StringFormat();
        private Color m_SubText2Color = Color.Gray;
        /// <summary>
        /// Row height in pixels. The list box uses it to place rows, compute the scroll range and
        /// map taps to rows.
        /// </summary>
        private int m_ItemHeight = 40;
        private bool m_DrawDivider = true;
        private bool m_DrawBorder = true;
        /// <summary>
        /// Empty means no alternating stripe; the list box checks IsEmpty before filling odd rows.
        /// </summary>
        private Color m_AltColor = Color.Empty;
        private Color m_SelectColor = SystemColors.Highlight;
        private bool m_MultiSelect = false;
        private bool m_Draggable = false;
        private bool m_Droppable = false;
        private bool m_ShowLongText = false;
        private bool m_LongPressed = false;
        private UIScrollBarProperties m_ScrollBar = new UIScrollBarProperties();

        public UIScrollListBoxProperties()
        {
            // All three texts are centred vertically in their areas. Sub text 2 is also pushed to
            // the far end, which is how the list box shows it at the row's right beside the main
            // text.
            m_MainTextFormat.LineAlignment = StringAlignment.Center;
            m_SubText1Format.LineAlignment = StringAlignment.Center;
            m_SubText2Format.LineAlignment = StringAlignment.Center;
            m_SubText2Format.Alignment = StringAlignment.Far;
            BackColor = Color.White;
        }

        public Font MainTextFont { get { return m_MainTextFont; } set { m_MainTextFont = value; } }
        public StringFormat MainTextFormat { get { return m_MainTextFormat; } set { m_MainTextFormat = value; } }
        public Color MainTextColor { get { return m_MainTextColor; } set { m_MainTextColor = value; } }
        public Font SubText1Font { get { return m_SubText1Font; } set { m_SubText1Font = value; } }
        public StringFormat SubText1Format { get { return m_SubText1Format; } set { m_SubText1Format = value; } }
        public Color SubText1Color { get { return m_SubText1Color; } set { m_SubText1Color = value; } }
        public Font SubText2Font { get { return m_SubText2Font; } set { m_SubText2Font = value; } }
        public StringFormat SubText2Format { get { return m_SubText2Format; } set { m_SubText2Format = value; } }
        public Color SubText2Color { get { return m_SubText2Color; } set { m_SubText2Color = value; } }
        public int ItemHeight { get { return m_ItemHeight; } set { m_ItemHeight = value; } }
        public bool DrawDivider { get { return m_DrawDivider; } set { m_DrawDivider = value; } }
        public bool DrawBorder { get { return m_DrawBorder; } set { m_DrawBorder = value; } }
        public Color AltColor { get { return m_AltColor; } set { m_AltColor = value; } }
        public Color SelectColor { get { return m_SelectColor; } set { m_SelectColor = value; } }
        public bool MultiSelect { get { return m_MultiSelect; } set { m_MultiSelect = value; } }
        public bool Draggable { get { return m_Draggable; } set { m_Draggable = value; } }
        public bool Droppable { get { return m_Droppable; } set { m_Droppable = value; } }
        public bool ShowLongText { get { return m_ShowLongText; } set { m_ShowLongText = value; } }
        public bool LongPressed { get { return m_LongPressed; } set { m_LongPressed = value; } }
        public UIScrollBarProperties ScrollBar { get { return m_ScrollBar; } set { m_ScrollBar = value; } }

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
            // If the base settings leave the back color empty, white is restored, so rows are not
            // painted over an empty color.
            if (BackColor.IsEmpty)
            {
                BackColor = Color.White;
            }
            // Each attribute read passes the current value as the fallback, so absent attributes
            // keep the defaults set above.
            m_ItemHeight = UIAttributes.GetInt(node, "list.itemheight", m_ItemHeight);
            m_DrawDivider = UIAttributes.GetBool(node, "list.drawdivider", m_DrawDivider);
            m_DrawBorder = UIAttributes.GetBool(node, "list.drawborder", m_DrawBorder);
            m_AltColor = UIAttributes.GetColor(node, "list.altcolor", m_AltColor);
            m_SelectColor = UIAttributes.GetColor(node, "list.selectcolor", m_SelectColor);
            m_MultiSelect = UIAttributes.GetBool(node, "list.multiselect", m_MultiSelect);
            // The fonts are rebuilt from the default name and style, taking only the size from the
            // node. The fallback is the current size truncated to an integer, e.g. 10.5 becomes
            // 10.
            m_MainTextFont = new Font(DefaultFontName, UIAttributes.GetInt(node, "text.size", (int)m_MainTextFont.Size), DefaultFontStyle);
            m_MainTextColor = UIAttributes.GetColor(node, "text.color", m_MainTextColor);
            m_SubText1Font = new Font(DefaultFontName, UIAttributes.GetInt(node, "subtext.size", (int)m_SubText1Font.Size), DefaultFontStyle);
            // Sub text 2 takes the same Font object and color as sub text 1; the node has no
            // separate attributes for it.
            m_SubText2Font = m_SubText1Font;
            m_SubText1Color = UIAttributes.GetColor(node, "subtext.color", m_SubText1Color);
            m_SubText2Color = m_SubText1Color;
            // The scroll bar settings are made to match: vertical, with the same row height.
            m_ScrollBar.Type = EScrollType.Vertical;
            m_ScrollBar.ItemHeight = m_ItemHeight;
        }

        protected override UIScrollListBox Create()
        {
            // false marks this as a list of its own rather than a combo box's, so it takes the
            // control's name and publishes its selection changes.
            return new UIScrollListBox(this, false);
        }
    }
}
