/*
 * Puts a docked WinForms TextBox inside the control and forwards its edits and focus loss as
 * UITextChanged and UITextLostFocus. The event broker publishes these under names built in the
 * constructor and removes them in UIBaseDisposing. A watermark is held as real text in the inner
 * box, with m_ShowWatermark marking that state. While it is set, Text reads as empty and edits are
 * not forwarded. Focus, typing through Text or turning the watermark off clears it and restores
 * the text colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.UI.UITextBox
{
    /// <summary>
    /// A text entry field. Its edits are published as "Form.Name.UITextChanged" and leaving it as
    /// "Form.Name.UITextLostFocus". An empty field can show a grey watermark.
    /// </summary>
    public class UITextBox : UIBase
    {
        public event EventHandler UITextChanged;
        public event EventHandler UITextLostFocus;

        private TextBox m_TextBox = new TextBox();
        private string m_ChangedEventName;
        private string m_LostFocusEventName;
        private string m_Watermark;
        /// <summary>
        /// True while the inner box holds watermark text, not user text.
        /// </summary>
        private bool m_ShowWatermark = false;
        /// <summary>
        /// The colour restored when the watermark is hidden.
        /// </summary>
        private Color m_TextColor;

        public UITextBox(UITextBoxProperties p)
            : base(p)
        {
            Name = p.Name;
            m_Watermark = p.Watermark;
            m_TextColor = p.TextColor;
            m_TextBox.BorderStyle = BorderStyle.FixedSingle;
            m_TextBox.Font = new Font(p.Font.Name, p.FontSize, p.Font.Style);
            m_TextBox.ForeColor = p.TextColor;
            m_TextBox.MaxLength = p.MaxLength;
            if (p.Password)
            {
                m_TextBox.PasswordChar = '*';
            }
            // The initial text is set before the TextChanged handler is attached, so it raises no
            // UITextChanged.
            m_TextBox.Text = p.Caption;
            m_TextBox.Dock = DockStyle.Fill;
            m_TextBox.TextChanged += new EventHandler(TextBox_TextChanged);
            m_TextBox.LostFocus += new EventHandler(TextBox_LostFocus);
            m_TextBox.GotFocus += new EventHandler(TextBox_GotFocus);
            Controls.Add(m_TextBox);

            m_ChangedEventName = p.FormName + "." + p.Name + ".UITextChanged";
            m_LostFocusEventName = p.FormName + "." + p.Name + ".UITextLostFocus";
            CEventBroker.getInstance().AddPublication(m_ChangedEventName, this, ref UITextChanged);
            CEventBroker.getInstance().AddPublication(m_LostFocusEventName, this, ref UITextLostFocus);
        }

        public override string Text
        {
            // While the watermark shows, callers read an empty string, never the watermark.
            get { return m_ShowWatermark ? string.Empty : m_TextBox.Text; }
            set
            {
                // The watermark is hidden first, so the new value appears in the normal text
                // colour. An empty value leaves the box blank until SetWatermark(true).
                HideWatermark();
                m_TextBox.Text = value;
            }
        }

        public override string MainText
        {
            get { return Text; }
            set { Text = value; }
        }

        public override bool UIEnabled
        {
            get { return base.UIEnabled; }
            set
            {
                base.UIEnabled = value;
                // The inner box is disabled with the control, or it would still take input.
                m_TextBox.Enabled = value;
            }
        }

        public void UIChangeBackColor(Color color)
        {
            m_TextBox.BackColor = color;
        }

        /// <summary>
        /// When on, an empty field shows the watermark until it gets the focus.
        /// </summary>
        public void SetWatermark(bool show)
        {
            // Turning the watermark on does nothing if the box has text or no watermark is
            // configured.
            if (show && m_TextBox.Text.Length == 0 && !string.IsNullOrEmpty(m_Watermark))
            {
                // The flag is set before the text, so the TextChanged raised by writing the
                // watermark is not forwarded.
                m_ShowWatermark = true;
                m_TextBox.ForeColor = Color.Gray;
                m_TextBox.Text = m_Watermark;
            }
            else if (!show)
            {
                HideWatermark();
            }
        }

        private void HideWatermark()
        {
            if (!m_ShowWatermark)
            {
                return;
            }
            // The flag is cleared before the box is emptied, so emptying it raises UITextChanged
            // once.
            m_ShowWatermark = false;
            m_TextBox.Text = string.Empty;
            m_TextBox.ForeColor = m_TextColor;
        }

        /// <summary>
        /// Hides Control.Focus for calls made through a UITextBox reference. It focuses the inner
        /// box, whose GotFocus hides the watermark.
        /// </summary>
        public new bool Focus()
        {
            return m_TextBox.Focus();
        }

        private void TextBox_GotFocus(object sender, EventArgs e)
        {
            HideWatermark();
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            if (!m_ShowWatermark && UITextChanged != null)
            {
                UITextChanged(this, e);
            }
        }

        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            // Raised on every loss of focus, whether or not the text changed.
            if (UITextLostFocus != null)
            {
                UITextLostFocus(this, e);
            }
        }

        protected override void UIBeginPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(m_TextBox.BackColor);
        }

        protected override void UIBaseDisposing()
        {
            CEventBroker.getInstance().RemovePublication(m_ChangedEventName, this, ref UITextChanged);
            CEventBroker.getInstance().RemovePublication(m_LostFocusEventName, this, ref UITextLostFocus);
            // Removing with a new delegate works, because delegates that share a target and method
            // compare equal.
            m_TextBox.TextChanged -= new EventHandler(TextBox_TextChanged);
            m_TextBox.LostFocus -= new EventHandler(TextBox_LostFocus);
            m_TextBox.GotFocus -= new EventHandler(TextBox_GotFocus);
        }
    }
}
