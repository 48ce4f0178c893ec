/*
 * Shows one choice of a group: the controls of the same exact type under the same parent. A tap
 * sets UIChecked, whose setter clears each same-typed sibling, repaints and raises StateChanged.
 * The constructor registers that event with the event broker as "Form.Name.StateChanged", and
 * disposal removes it. Painting composes the parent's background and the button face in an
 * off-screen bitmap. The face is drawn by the virtual PaintButton, so a subclass can change only
 * the face.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UI;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton
{
    /// <summary>
    /// One choice of a group: the radio buttons of the same kind under one parent. A tap checks
    /// it and clears the others; each change is published as "Form.Name.StateChanged".
    /// </summary>
    public class UIRectangleRadioButton : UIBase
    {
        public event EventHandler StateChanged;

        private UIRectangleRadioButtonProperties m_Properties;
        /// <summary>
        /// Starts from the "control.checked" setting. It is set on the field directly, so
        /// construction raises no StateChanged.
        /// </summary>
        private bool m_Checked = false;
        private string m_EventName;

        public UIRectangleRadioButton(UIRectangleRadioButtonProperties p)
            : base(p)
        {
            m_Properties = p;
            Name = p.Name;
            Font = new Font(p.Font.Name, p.FontSize, p.Font.Style);
            ForeColor = p.TextColor;
            base.MainText = p.Caption;
            m_Checked = p.Checked;
            m_EventName = p.FormName + "." + p.Name + ".StateChanged";
            CEventBroker.getInstance().AddPublication(m_EventName, this, ref StateChanged);
        }

        public override bool UIChecked
        {
            get { return m_Checked; }
            set
            {
                // Setting the same value returns early. A repeated tap raises no event, and
                // clearing a sibling that is already clear does nothing.
                if (m_Checked == value)
                {
                    return;
                }
                m_Checked = value;
                if (value && Parent != null)
                {
                    foreach (Control sibling in Parent.Controls)
                    {
                        // The exact type comparison keeps round and rectangle buttons under one
                        // parent in separate groups. Each cleared sibling raises its own
                        // StateChanged before this button raises its own.
                        if (sibling != this && sibling.GetType() == GetType())
                        {
                            ((UIRectangleRadioButton)sibling).UIChecked = false;
                        }
                    }
                }
                Repaint();
                if (StateChanged != null)
                {
                    StateChanged(this, EventArgs.Empty);
                }
            }
        }

        protected Color CheckedColor
        {
            get { return m_Properties.CheckedColor; }
        }

        protected override void UIBaseClicked()
        {
            UIChecked = true;
        }

        protected override void UIBeginPaint(PaintEventArgs e)
        {
            using (Bitmap bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                IControlBackground parent = Parent as IControlBackground;
                if (parent != null && parent.BackgroundImage != null)
                {
                    // Copies the part of the parent's background image under this control's
                    // Bounds, so the button appears to sit on the parent's picture.
                    g.DrawImage(parent.BackgroundImage, 0, 0, Bounds, GraphicsUnit.Pixel);
                }
                else if (Parent != null)
                {
                    g.Clear(Parent.BackColor);
                }
                PaintButton(g);
                DrawImage(bitmap, e.Graphics, GetOnContainerPoint(this));
                // A copy is kept as the background because the drawn bitmap is disposed when the
                // using block ends.
                BackgroundImage = new Bitmap(bitmap);
            }
        }

        /// <summary>
        /// A rectangle filled while checked, with the caption centred.
        /// </summary>
        protected virtual void PaintButton(Graphics g)
        {
            // One pixel less than the size, so the border's right and bottom edges stay inside the
            // control.
            Rectangle rect = new Rectangle(0, 0, Width - 1, Height - 1);
            using (SolidBrush fill = new SolidBrush(m_Checked ? CheckedColor : BackColor))
            using (Pen border = new Pen(Enabled ? CheckedColor : Color.Gray))
            using (SolidBrush text = new SolidBrush(Enabled ? (m_Checked ? Color.White : ForeColor) : Color.Gray))
            using (StringFormat format = new StringFormat())
            {
                g.FillRectangle(fill, rect);
                g.DrawRectangle(border, rect);
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                g.DrawString(MainText, Font, text, rect, format);
            }
        }

        protected override void UIBaseDisposing()
        {
            CEventBroker.getInstance().RemovePublication(m_EventName, this, ref StateChanged);
        }
    }
}
