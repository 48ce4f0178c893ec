/*
 * Draws a radio button as a circle beside its caption instead of a filled rectangle. Grouping,
 * checking and publishing are inherited; only the painting and the caption's font and color
 * differ.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Agilent.Instrumentation.Framework.UI.UIRadioButton
{
    /// <summary>
    /// A round radio button: a circle, filled while checked, with the caption beside it. It
    /// groups and publishes like the rectangle radio button.
    /// </summary>
    public class UIRadioButton : Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton.UIRectangleRadioButton
    {
        private UIRadioButtonProperties m_Properties;

        public UIRadioButton(UIRadioButtonProperties p)
            : base(p)
        {
            m_Properties = p;
            // These replace the font and color that the base constructor built from the size and
            // color attributes, so the label element's settings win.
            Font = p.CtrlLabel.TxtFont;
            ForeColor = p.CtrlLabel.TxtForeColor;
        }

        public UIRadioButtonProperties Properties
        {
            get { return m_Properties; }
        }

        protected override void PaintButton(Graphics g)
        {
            // The diameter is half the height, at least 1. For a height of 30 it is 15, and the
            // circle sits at (2, 7). The checked dot shrinks it by 3 on each side, giving a
            // 9-pixel circle at (5, 10).
            int d = Math.Max(1, Height / 2);
            Rectangle circle = new Rectangle(2, (Height - d) / 2, d, d);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(Enabled ? CheckedColor : Color.Gray, 2))
            {
                g.DrawEllipse(pen, circle);
            }
            if (UIChecked)
            {
                using (SolidBrush brush = new SolidBrush(Enabled ? CheckedColor : Color.Gray))
                {
                    circle.Inflate(-d / 4, -d / 4);
                    g.FillEllipse(brush, circle);
                }
            }
            using (SolidBrush text = new SolidBrush(Enabled ? ForeColor : Color.Gray))
            using (StringFormat format = new StringFormat())
            {
                format.LineAlignment = StringAlignment.Center;
                // The caption starts 10 pixels past the diameter, at x 25 for a height of 30, and
                // is centred vertically.
                g.DrawString(MainText, Font, text, new Rectangle(d + 10, 0, Math.Max(0, Width - d - 10), Height), format);
            }
        }
    }
}
