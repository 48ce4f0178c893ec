/*
 * Holds the look and start state of the closed combo box, with defaults used when the dialog node
 * leaves them out: a 200x40 white box with black Tahoma 14 text aligned near, rounded, with a
 * single black border. UIComboBoxProperties fills one instance from its "combobox" element.
 */
using System.Drawing;

namespace Agilent.Instrumentation.Framework.UI.UIComboBox
{
    /// <summary>
    /// The closed box: its size (right-aligned in the control), look, caption shown while nothing
    /// is selected and the index selected at start.
    /// </summary>
    public class Ccombobox
    {
        private string m_Caption = string.Empty;
        private Color m_BackColor = Color.White;
        private Color m_ForeColor = Color.Black;
        /// <summary>
        /// Each box owns its own Cborder, so a border read for the box does not change the list's
        /// border.
        /// </summary>
        private Cborder m_Border = new Cborder();
        private bool m_IsRounded = true;
        private Size m_Size = new Size(200, 40);
        private Font m_Font = new Font("Tahoma", 14, FontStyle.Regular);
        private StringAlignment m_Align = StringAlignment.Near;
        /// <summary>
        /// -1 is the default start index; the "selectedindex" attribute is read into it through
        /// int.Parse.
        /// </summary>
        private int m_SelectedIdx = -1;

        public string Caption
        {
            get { return m_Caption; }
            set { m_Caption = value; }
        }

        public Color BackColor
        {
            get { return m_BackColor; }
            set { m_BackColor = value; }
        }

        public Color ForeColor
        {
            get { return m_ForeColor; }
            set { m_ForeColor = value; }
        }

        public Cborder Border
        {
            get { return m_Border; }
            set { m_Border = value; }
        }

        public bool IsRounded
        {
            get { return m_IsRounded; }
            set { m_IsRounded = value; }
        }

        public Size Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        public Font Font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public StringAlignment Align
        {
            get { return m_Align; }
            set { m_Align = value; }
        }

        public int SelectedIdx
        {
            get { return m_SelectedIdx; }
            set { m_SelectedIdx = value; }
        }
    }
}
