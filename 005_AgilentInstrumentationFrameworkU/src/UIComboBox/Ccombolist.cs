/*
 * Holds the look of the drop-down list: a 200x200 white list with 40-pixel rows and its own border
 * and row label. The "combolist" element overwrites these, and its "label" child replaces the
 * whole Clabel.
 */
using System.Drawing;

namespace Agilent.Instrumentation.Framework.UI.UIComboBox
{
    /// <summary>
    /// The drop-down list: its size, row height, look and the fonts of its rows.
    /// </summary>
    public class Ccombolist
    {
        private Clabel m_Text = new Clabel();
        private Color m_BackColor = Color.White;
        /// <summary>
        /// Row height in pixels; a 200-pixel list at 40 per row shows five rows.
        /// </summary>
        private int m_ItemHeight = 40;
        private Cborder m_Border = new Cborder();
        private Size m_Size = new Size(200, 200);

        public Clabel Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        public Color BackColor
        {
            get { return m_BackColor; }
            set { m_BackColor = value; }
        }

        public int ItemHeight
        {
            get { return m_ItemHeight; }
            set { m_ItemHeight = value; }
        }

        public Cborder Border
        {
            get { return m_Border; }
            set { m_Border = value; }
        }

        public Size Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }
    }
}
