/*
 * Holds a border's style, width and colour, defaulting to FixedSingle, 1 and black; ReadBorder
 * overwrites only the attributes it finds.
 */
using System.Drawing;
using Agilent.Instrumentation.Framework.UI.UIScrollBar;

namespace Agilent.Instrumentation.Framework.UI.UIComboBox
{
    /// <summary>
    /// Border of the combo box or its list.
    /// </summary>
    public class Cborder
    {
        private EBorderStyle m_Style = EBorderStyle.FixedSingle;
        private int m_Width = 1;
        private Color m_Color = Color.Black;

        public EBorderStyle Style
        {
            get { return m_Style; }
            set { m_Style = value; }
        }

        public int Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }
}
