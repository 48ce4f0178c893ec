/*
 * Holds the look of a caption and its optional sub text: each has its own text, font, alignment
 * and colour, defaulting to black Tahoma 14 for the caption and grey Tahoma 10 for the sub text.
 * ReadLabel fills a fresh instance from a "label" element.
 */
using System.Drawing;

namespace Agilent.Instrumentation.Framework.UI.UIComboBox
{
    /// <summary>
    /// A caption with an optional sub text, each with its font, alignment and colour.
    /// </summary>
    public class Clabel
    {
        private string m_Text = string.Empty;
        private string m_Subtext = string.Empty;
        private Font m_TxtFont = new Font("Tahoma", 14, FontStyle.Regular);
        /// <summary>
        /// ReadLabel builds both fonts from the same "font" and "fontstyle" attributes, so only the
        /// sizes differ.
        /// </summary>
        private Font m_SubFont = new Font("Tahoma", 10, FontStyle.Regular);
        private StringAlignment m_TxtAlign = StringAlignment.Near;
        private StringAlignment m_SubAlign = StringAlignment.Near;
        private Color m_TxtForeColor = Color.Black;
        private Color m_SubForeColor = Color.Gray;

        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        public string Subtext
        {
            get { return m_Subtext; }
            set { m_Subtext = value; }
        }

        public Font TxtFont
        {
            get { return m_TxtFont; }
            set { m_TxtFont = value; }
        }

        public Font SubFont
        {
            get { return m_SubFont; }
            set { m_SubFont = value; }
        }

        public StringAlignment TxtAlign
        {
            get { return m_TxtAlign; }
            set { m_TxtAlign = value; }
        }

        public StringAlignment SubAlign
        {
            get { return m_SubAlign; }
            set { m_SubAlign = value; }
        }

        public Color TxtForeColor
        {
            get { return m_TxtForeColor; }
            set { m_TxtForeColor = value; }
        }

        public Color SubForeColor
        {
            get { return m_SubForeColor; }
            set { m_SubForeColor = value; }
        }
    }
}
