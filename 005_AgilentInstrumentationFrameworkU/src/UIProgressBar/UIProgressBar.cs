using System;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UIControlBase;

namespace Agilent.Instrumentation.Framework.UI.UIProgressBar
{
    /// <summary>
    /// A bar filled in proportion CurrentItemCount / CurrentTotalCount, with the two counts
    /// written on it.
    /// </summary>
    public class UIProgressBar : UIBase
    {
        private UIProgressBarProperties m_Properties;
        private int m_ItemCount = 0;
        private int m_TotalCount = 0;

        public UIProgressBar(UIProgressBarProperties p)
            : base(p)
        {
            m_Properties = p;
            Font = new Font(p.Font.Name, p.FontSize, p.Font.Style);
        }

        public int CurrentItemCount
        {
            get { return m_ItemCount; }
            set
            {
                m_ItemCount = value;
                Repaint();
            }
        }

        public int CurrentTotalCount
        {
            get { return m_TotalCount; }
            set
            {
                m_TotalCount = value;
                Repaint();
            }
        }

        protected override void UIBeginPaint(PaintEventArgs e)
        {
            // At least 1x1, since Bitmap throws on a zero size.
            using (Bitmap bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (SolidBrush bar = new SolidBrush(m_Properties.BarColor))
            using (StringFormat format = new StringFormat())
            {
                g.Clear(BackColor.IsEmpty ? Color.White : BackColor);
                // The long product avoids int overflow. Width 300 with 3 of 10 gives 90 px. A
                // negative count fills nothing, a count past the total fills the whole width, and
                // a total of 0 or less fills nothing.
                int done = m_TotalCount <= 0 ? 0 : Math.Min(Width, (int)((long)Width * Math.Max(0, m_ItemCount) / m_TotalCount));
                g.FillRectangle(bar, 0, 0, done, Height);
                g.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                // No caption without a total. The caption shows the raw counts, not the clamped
                // ones.
                if (m_TotalCount > 0)
                {
                    g.DrawString(m_ItemCount + " / " + m_TotalCount, Font, Brushes.Black, new Rectangle(0, 0, Width, Height), format);
                }
                DrawImage(bitmap, e.Graphics, GetOnContainerPoint(this));
                BackgroundImage = new Bitmap(bitmap);
            }
        }
    }
}
