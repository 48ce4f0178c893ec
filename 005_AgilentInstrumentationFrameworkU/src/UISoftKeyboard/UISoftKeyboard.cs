/*
 * Turns taps on configured key rectangles into keystrokes. A press records its point. The click
 * finds the key under that point and picks its normal or shifted string by ShiftLevel. Press sends
 * the string with SendKeys to whichever control has the focus, updates the shift state and raises
 * KeyPressed, which is published through the event broker. Painting shows each key's caption for
 * the current shift level.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.UI.UISoftKeyboard
{
    /// <summary>
    /// An on-screen keyboard. A tapped key is typed into the focused control (the keyboard
    /// itself never takes the focus) and published as "Form.Name.KeyPressed" with
    /// KeyBoardEventArgs. {SHIFT} switches ShiftLevel between 0 and 1 for the next key.
    /// </summary>
    public class UISoftKeyboard : UIBase
    {
        public event EventHandler KeyPressed;

        private UISoftKeyboardProperties m_Properties;
        private int m_ShiftLevel = 0;
        private Point m_MouseDownPoint;
        private string m_EventName;

        public UISoftKeyboard(UISoftKeyboardProperties p)
            : base(p)
        {
            m_Properties = p;
            Name = p.Name;
            Font = new Font(p.Font.Name, p.FontSize, p.Font.Style);
            // If the keyboard could take the focus, a tap would focus the keyboard and SendKeys
            // would type into it.
            SetStyle(ControlStyles.Selectable, false);
            m_EventName = p.FormName + "." + p.Name + ".KeyPressed";
            CEventBroker.getInstance().AddPublication(m_EventName, this, ref KeyPressed);
        }

        public int ShiftLevel
        {
            get { return m_ShiftLevel; }
            set
            {
                // Repaints so the captions switch between normal and shifted.
                m_ShiftLevel = value;
                Repaint();
            }
        }

        protected override void UIBaseMouseDown(object sender, MouseEventArgs e)
        {
            m_MouseDownPoint = e.Location;
        }

        protected override void UIBaseClicked()
        {
            // Find returns the first key in list order whose bounds hold the press point, so with
            // overlapping keys the earlier one wins.
            UISoftKeyboardProperties.Key key = m_Properties.Keys.Find(delegate(UISoftKeyboardProperties.Key k) { return k.Bounds.Contains(m_MouseDownPoint); });
            if (key != null)
            {
                // At shift level 1 the Shift string is used. It equals the caption when no shift
                // attribute was given.
                Press(m_ShiftLevel == 0 ? key.Caption : key.Shift);
            }
        }

        private void Press(string value)
        {
            switch (value)
            {
                case "{SHIFT}":
                    ShiftLevel = m_ShiftLevel == 0 ? 1 : 0;
                    break;
                case "{NEXT}":
                    // {NEXT} sends no keystroke. It is only reported through KeyPressed.
                    break;
                case "{SPACE}":
                    SendKeys.Send(" ");
                    break;
                case "{BACKSPACE}":
                    SendKeys.Send("{BACKSPACE}");
                    break;
                default:
                    SendKeys.Send(Escape(value));
                    // Only an ordinary key drops shift back to 0. For example, {SHIFT} then a key
                    // with shift "Q" sends "Q" and unshifts. Special keys keep the level.
                    if (m_ShiftLevel != 0)
                    {
                        ShiftLevel = 0;
                    }
                    break;
            }
            if (KeyPressed != null)
            {
                // The event carries the chosen string, such as "{SHIFT}" or "q", not the escaped
                // form.
                KeyPressed(this, new KeyBoardEventArgs(value));
            }
        }

        /// <summary>
        /// Characters with a meaning to SendKeys are sent in braces.
        /// </summary>
        private static string Escape(string value)
        {
            string escaped = string.Empty;
            foreach (char c in value)
            {
                // "a+b" becomes "a{+}b" and "(" becomes "{(}", so SendKeys types them literally.
                escaped += "+^%~(){}[]".IndexOf(c) >= 0 ? "{" + c + "}" : c.ToString();
            }
            return escaped;
        }

        protected override void UIBeginPaint(PaintEventArgs e)
        {
            // The minimum of 1 keeps Bitmap from failing on a zero size.
            using (Bitmap bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (StringFormat format = new StringFormat())
            {
                g.Clear(BackColor.IsEmpty ? Color.DimGray : BackColor);
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                foreach (UISoftKeyboardProperties.Key key in m_Properties.Keys)
                {
                    g.FillRectangle(Brushes.WhiteSmoke, key.Bounds);
                    g.DrawRectangle(Pens.Gray, key.Bounds);
                    // Braces are trimmed for display, so "{SPACE}" shows as "SPACE".
                    string caption = (m_ShiftLevel == 0 ? key.Caption : key.Shift).Trim('{', '}');
                    g.DrawString(caption, Font, Brushes.Black, key.Bounds, format);
                }
                DrawImage(bitmap, e.Graphics, GetOnContainerPoint(this));
                // A copy is kept, because the bitmap is disposed when the using block ends.
                BackgroundImage = new Bitmap(bitmap);
            }
        }

        protected override void UIBaseDisposing()
        {
            CEventBroker.getInstance().RemovePublication(m_EventName, this, ref KeyPressed);
        }
    }
}
