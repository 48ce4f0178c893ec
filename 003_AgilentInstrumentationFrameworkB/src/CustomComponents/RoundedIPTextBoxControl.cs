/*
 * Wraps an IP address text box inside a rounded panel and passes text, focus, undo, enabled state
 * and range bounds through to that inner box. The panel's background colour shows the control's
 * state: white when enabled, the system control colour when disabled, pale yellow after a failed
 * validateText read, and white again on the next key press. Every resize and every TextFont
 * assignment goes through modifyControl, which stretches the panel over the whole control and
 * centres the inner box inside a margin of m_Radius on each side.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    public class RoundedIPTextBoxControl : UserControl
    {
        private IPTextBoxControl ipTextBox1;
        /// <summary>
        /// Margin in pixels that modifyControl keeps between the control's edge and the inner box
        /// on every side.
        /// </summary>
        private int m_Radius = 5;
        private string m_FriendlyName = string.Empty;
        /// <summary>
        /// Default bound written as digits without dots; it reaches the inner box only when the
        /// ValueUpperBound setter runs.
        /// </summary>
        private string m_ValueUpperBound = @"255255255255";
        private string m_ValueLowerBound = @"1000";
        private Font myFont;
        private RoundedPanel roundedPanel1;
        public string FriendlyName
        {
            get { return m_FriendlyName; }
            set { m_FriendlyName = value; }
        }

        public string ValueUpperBound
        {
            get
            {
                string wholeIP = string.Empty;
                // Dots go in at fixed character positions, so every octet is taken to be three
                // digits wide: 255255255255 becomes 255.255255255, then 255.255.255255, then
                // 255.255.255.255.
                wholeIP = ipTextBox1.IPRangeUpper.ToString().Insert(3, ".");
                wholeIP = wholeIP.Insert(7, ".");
                wholeIP = wholeIP.Insert(11, ".");
                return wholeIP;
            }
            set
            {
                m_ValueUpperBound = value;
                ipTextBox1.IPRangeUpper = m_ValueUpperBound;

            }
        }

        public string ValueLowerBound
        {
            get
            {
                string wholeIP = string.Empty;
                // These positions assume one-digit octets: 1000 becomes 1.000, then 1.0.00, then
                // 1.0.0.0.
                wholeIP = ipTextBox1.IPRangeLower.ToString().Insert(1, ".");
                wholeIP = wholeIP.Insert(3, ".");
                wholeIP = wholeIP.Insert(5, ".");
                return wholeIP;
            }
            set
            {
                m_ValueLowerBound = value;
                ipTextBox1.IPRangeLower = m_ValueLowerBound;
            }
        }

        public void FieldControlFocus()
        {
            ipTextBox1.FieldControlFocus();
        }

        /// <summary>
        /// Reports the inner box's focus, because typing happens in that box and not in this
        /// wrapper.
        /// </summary>
        public override bool Focused
        {
            get
            {
                return ipTextBox1.Focused;
            }
        }

        public Font TextFont
        {
            get
            {
                return myFont;
            }
            set
            {
                myFont = value;
                modifyControl();
            }
        }

        /// <summary>
        /// Along with switching the inner box on or off, the panel shows the disabled state as grey
        /// text on the system control colour.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return ipTextBox1.Enabled;
            }
            set
            {
                ipTextBox1.Enabled = value;
                roundedPanel1.BackColor = value ? Color.White : SystemColors.Control;
                roundedPanel1.ForeColor = value ? Color.Black : Color.Gray;
            }
        }

        public bool validateText
        {
            get
            {
                // Reading this property has a side effect: an invalid entry in an enabled control
                // tints the panel pale yellow, and the tint stays until the next key press.
                bool isValid = ipTextBox1.ValidateText();
                if (!isValid && Enabled)
                {
                    roundedPanel1.BackColor = Color.FromArgb(255, 255, 204);
                }
                return isValid;
            }
        }

        public override string Text
        {
            get { return ipTextBox1.Text; }
            set { ipTextBox1.Text = value; }
        }

        public override string ToString()
        {
            return ipTextBox1.ToString();
        }

        public void Undo()
        {
            ipTextBox1.Undo();
        }

        public RoundedIPTextBoxControl()
        {
            roundedPanel1 = new RoundedPanel();
            this.SuspendLayout();
            // roundedPanel1
            this.roundedPanel1.Location = new System.Drawing.Point(0, 0);
            this.roundedPanel1.Name = "roundedPanel1";
            this.roundedPanel1.Size = new System.Drawing.Size(176, 23);
            this.Controls.Add(this.roundedPanel1);
            ipTextBox1 = new IPTextBoxControl();
            ipTextBox1.BorderStyle = BorderStyle.None;
            // This position holds only until the first resize or TextFont assignment, when
            // modifyControl recomputes it.
            ipTextBox1.Location = new System.Drawing.Point(4, 4);
            // Removing each handler before adding it leaves exactly one subscription per event.
            this.Resize -= new System.EventHandler(this.CustomIPTextBoxControl_Resize);
            this.ipTextBox1.KeyPress -= new System.Windows.Forms.KeyPressEventHandler(this.ipTextBox1_KeyPress);
            this.Resize += new System.EventHandler(this.CustomIPTextBoxControl_Resize);
            this.ipTextBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ipTextBox1_KeyPress);
            this.roundedPanel1.BackColor = System.Drawing.Color.White;
            this.roundedPanel1.Controls.Add(this.ipTextBox1);
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // Takes on the container's background so the area around the rounded panel matches its
            // surroundings.
            if (Parent != null && this.BackColor != Parent.BackColor)
                this.BackColor = Parent.BackColor;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
        }

        private void CustomIPTextBoxControl_Resize(object sender, EventArgs e)
        {
            modifyControl();
        }

        private void ipTextBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Clears the validation tint as soon as the user types, while a disabled control keeps
            // its grey background.
            if (roundedPanel1.BackColor != Color.White && Enabled)
                roundedPanel1.BackColor = Color.White;
        }

        private void modifyControl()
        {
            roundedPanel1.Size = new System.Drawing.Size(this.Size.Width, this.Size.Height);
            // At the default size of 176 by 23 with a radius of 5, the inner box becomes 166 by
            // 13, and the next step centres it at (5, 5).
            ipTextBox1.Size = new System.Drawing.Size(this.Width - (m_Radius * 2), this.Height - (m_Radius * 2));
            ipTextBox1.BorderStyle = BorderStyle.None;
            ipTextBox1.Location = new Point((this.Width - ipTextBox1.Width) / 2, (this.Height - ipTextBox1.Height) / 2);
            // The font is applied again on every resize, so a TextFont set earlier stays in
            // effect.
            ipTextBox1.MyFont = myFont;
        }
    }
}
