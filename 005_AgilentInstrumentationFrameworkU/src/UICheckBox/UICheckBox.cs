/*
 * Draws a square tick picture at the left with the caption beside it, and keeps the checked state,
 * its picture and its broker event in step. Any change of UIChecked updates the picture first and
 * then raises StateChanged, which the constructor publishes and disposing withdraws under the same
 * name. Taps on the control or on the picture reach UIBaseClicked, which toggles the state unless
 * IsDynamic hands that to the owner. Painting composes the parent background and caption in an
 * off-screen bitmap and keeps a copy as BackgroundImage.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UI;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.UI.UICheckBox
{
    /// <summary>
    /// A tick picture (Check_Pic, a square at the left) and a caption. A change of UIChecked is
    /// published as "Form.Name.StateChanged". A tap toggles the box unless IsDynamic is set, in
    /// which case the owner toggles it and chooses the pictures.
    /// </summary>
    public class UICheckBox : UIBase
    {
        public event EventHandler StateChanged;

        /// <summary>
        /// Pixels between the square picture and the start of the caption.
        /// </summary>
        private const int Gap = 10;
        private UIPictureBox.UIPictureBox m_CheckPic;
        private bool m_Checked = false;
        private bool m_IsDynamic = false;
        private string m_EventName;

        public UICheckBox(string name, string text, Point location, Size size, int fontSize, int tabIndex, string formName)
            : this(null, name, text, location, size, fontSize, tabIndex, formName)
        {
        }

        /// <summary>
        /// p may be null when called through the public constructor; it is passed on to the base
        /// and to the picture box.
        /// </summary>
        internal UICheckBox(UIPropertiesBase p, string name, string text, Point location, Size size, int fontSize, int tabIndex, string formName)
            : base(p)
        {
            Name = name;
            FormName = formName;
            Location = location;
            Size = size;
            TabIndex = tabIndex;
            Font = new Font(UIPropertiesBase.DefaultFontName, fontSize, UIPropertiesBase.DefaultFontStyle);
            base.MainText = text;

            m_CheckPic = new UIPictureBox.UIPictureBox(p, string.Empty, false);
            m_CheckPic.Name = name + ".Check_Pic";
            m_CheckPic.SizeMode = PictureBoxSizeMode.Zoom;
            // The picture is a square as tall as the control; a 200x40 control gets a 40x40
            // picture at the left.
            m_CheckPic.Bounds = new Rectangle(0, 0, size.Height, size.Height);
            // Forwarding to OnClick makes a tap on the picture act as a tap on the control itself.
            m_CheckPic.Click += new EventHandler(CheckPic_Click);
            Controls.Add(m_CheckPic);
            // Sets the first image before the state can change, so an unchecked box shows
            // "UIUnChecked.png" from the start.
            UpdatePicture();

            m_EventName = formName + "." + name + ".StateChanged";
            CEventBroker.getInstance().AddPublication(m_EventName, this, ref StateChanged);
        }

        public UIPictureBox.UIPictureBox Check_Pic
        {
            get { return m_CheckPic; }
        }

        public bool IsDynamic
        {
            get { return m_IsDynamic; }
            set { m_IsDynamic = value; }
        }

        public override bool UIChecked
        {
            get { return m_Checked; }
            set
            {
                // An unchanged value returns here, so the image is not reloaded and StateChanged
                // is not raised twice.
                if (m_Checked == value)
                {
                    return;
                }
                m_Checked = value;
                // The picture changes before the event, so handlers already see the new image.
                UpdatePicture();
                if (StateChanged != null)
                {
                    StateChanged(this, EventArgs.Empty);
                }
            }
        }

        public override bool UIEnabled
        {
            get { return base.UIEnabled; }
            set
            {
                base.UIEnabled = value;
                // Enabling or disabling switches between the plain and the "_Disabled" image.
                UpdatePicture();
            }
        }

        /// <summary>
        /// Images/UIChecked.png, UIUnChecked.png and their _Disabled forms, unless the owner sets
        /// the pictures.
        /// </summary>
        private void UpdatePicture()
        {
            // In dynamic mode the owner's pictures are left alone; the null test covers calls made
            // before the picture box is assigned.
            if (m_IsDynamic || m_CheckPic == null)
            {
                return;
            }
            // Checked and disabled gives "UIChecked_Disabled.png"; unchecked and enabled gives
            // "UIUnChecked.png".
            string image = (m_Checked ? "UIChecked" : "UIUnChecked") + (UIEnabled ? "" : "_Disabled") + ".png";
            m_CheckPic.ImagePath = UIAttributes.AppPath + "Images/" + image;
        }

        private void CheckPic_Click(object sender, EventArgs e)
        {
            OnClick(e);
        }

        protected override void UIBaseClicked()
        {
            // In dynamic mode a tap changes nothing here; the owner must set UIChecked itself.
            if (!m_IsDynamic)
            {
                UIChecked = !UIChecked;
            }
        }

        protected override void UIBeginPaint(PaintEventArgs e)
        {
            // Bitmap does not accept a zero width or height, so each side is at least 1 pixel.
            using (Bitmap bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                IControlBackground parent = Parent as IControlBackground;
                if (parent != null && parent.BackgroundImage != null)
                {
                    // Copies the part of the parent's background lying under this control's
                    // bounds, so the control blends in.
                    g.DrawImage(parent.BackgroundImage, 0, 0, Bounds, GraphicsUnit.Pixel);
                }
                else if (Parent != null)
                {
                    g.Clear(Parent.BackColor);
                }
                // For a 200x40 control the caption box starts at 40 + 10 = 50 and is 150 wide; it
                // never gets a negative width.
                Rectangle textRect = new Rectangle(Height + Gap, 0, Math.Max(0, Width - Height - Gap), Height);
                using (StringFormat format = new StringFormat())
                using (SolidBrush brush = new SolidBrush(Enabled ? ForeColor : Color.Gray))
                {
                    format.LineAlignment = StringAlignment.Center;
                    g.DrawString(MainText, Font, brush, textRect, format);
                }
                DrawImage(bitmap, e.Graphics, GetOnContainerPoint(this));
                // A copy is kept because the bitmap itself is disposed at the end of the using
                // block.
                BackgroundImage = new Bitmap(bitmap);
            }
        }

        protected override void UIBaseDisposing()
        {
            // Withdraws the publication under the same name it was added with, then detaches and
            // disposes the picture box.
            CEventBroker.getInstance().RemovePublication(m_EventName, this, ref StateChanged);
            m_CheckPic.Click -= new EventHandler(CheckPic_Click);
            m_CheckPic.DisposeBase();
        }
    }
}
