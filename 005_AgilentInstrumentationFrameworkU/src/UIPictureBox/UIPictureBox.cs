using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UI;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.UIImaging;

namespace Agilent.Instrumentation.Framework.UI.UIPictureBox
{
    /// <summary>
    /// Shows one picture over what lies behind it, placed by SizeMode as a PictureBox would.
    /// </summary>
    public class UIPictureBox : UIBase
    {
        private string m_ImagePath = string.Empty;
        private bool m_IsResource;
        private UIImage m_Image = null;
        private PictureBoxSizeMode m_SizeMode = PictureBoxSizeMode.Normal;

        /// <summary>
        /// With isResource the path names a resource of the calling assembly, otherwise a file.
        /// </summary>
        public UIPictureBox(UIPropertiesBase p, string path, bool isResource)
            : base(p)
        {
            m_IsResource = isResource;
            // Read here, not inside LoadImage, so GetCallingAssembly names the assembly that
            // created the control. An empty resource path falls to the file branch and leaves no
            // image.
            if (isResource && !string.IsNullOrEmpty(path))
            {
                m_ImagePath = path;
                m_Image = LoadImage(Assembly.GetCallingAssembly(), path);
            }
            else
            {
                // Goes through the setter: null becomes empty, and any other path loads as a file.
                ImagePath = path;
            }
        }

        public PictureBoxSizeMode SizeMode
        {
            get { return m_SizeMode; }
            set
            {
                m_SizeMode = value;
                Repaint();
            }
        }

        public string ImagePath
        {
            get { return m_ImagePath; }
            set
            {
                m_ImagePath = value ?? string.Empty;
                // The previous image is released first. This setter always loads from a file.
                if (m_Image != null)
                {
                    m_Image.Dispose();
                }
                m_Image = string.IsNullOrEmpty(m_ImagePath) ? null : LoadImage(null, m_ImagePath);
                Repaint();
            }
        }

        public override string getImageName
        {
            get { return System.IO.Path.GetFileName(m_ImagePath); }
        }

        /// <summary>
        /// A null assembly means a file. A failure is reported and yields null, so only the
        /// background is drawn.
        /// </summary>
        private UIImage LoadImage(Assembly assembly, string path)
        {
            try
            {
                return assembly == null ? new UIImage(path) : new UIImage(assembly, path);
            }
            catch (Exception ex)
            {
                HandleException.Process("UIPictureBox.cs - LoadImage() - (" + Name + "): " + path + " : " + ex.Message);
                return null;
            }
        }

        protected override void UIBeginPaint(PaintEventArgs e)
        {
            // Bitmap throws on a zero width or height, so an empty control paints nothing.
            if (Width <= 0 || Height <= 0)
            {
                return;
            }
            using (Bitmap bitmap = new Bitmap(Width, Height))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                IControlBackground parent = Parent as IControlBackground;
                if (parent != null && parent.BackgroundImage != null)
                {
                    // Copies the part of the parent's picture under this control's bounds, so the
                    // control blends into it.
                    g.DrawImage(parent.BackgroundImage, 0, 0, Bounds, GraphicsUnit.Pixel);
                }
                else if (BackColor.A != 0)
                {
                    g.Clear(BackColor);
                }
                else if (Parent != null)
                {
                    g.Clear(Parent.BackColor);
                }

                if (m_Image != null)
                {
                    Bitmap image = m_Image.Bitmap;
                    Rectangle rect;
                    switch (m_SizeMode)
                    {
                        case PictureBoxSizeMode.StretchImage:
                            rect = new Rectangle(0, 0, Width, Height);
                            break;
                        case PictureBoxSizeMode.CenterImage:
                            // An image larger than the control gets negative offsets and is
                            // cropped evenly: an image 140 wide in a control 100 wide gives x =
                            // -20.
                            rect = new Rectangle((Width - image.Width) / 2, (Height - image.Height) / 2, image.Width, image.Height);
                            break;
                        case PictureBoxSizeMode.Zoom:
                            // The smaller ratio keeps the aspect and fits both sides: 400x100 in
                            // 200x100 gives 0.5, drawn 200x50 at (0, 25).
                            float scale = Math.Min((float)Width / image.Width, (float)Height / image.Height);
                            int w = (int)(image.Width * scale);
                            int h = (int)(image.Height * scale);
                            rect = new Rectangle((Width - w) / 2, (Height - h) / 2, w, h);
                            break;
                        default:
                            rect = new Rectangle(0, 0, image.Width, image.Height);
                            break;
                    }
                    g.DrawImage(image, rect);
                }
                DrawImage(bitmap, e.Graphics, GetOnContainerPoint(this));
                // A copy, since bitmap is disposed when the using block ends.
                BackgroundImage = new Bitmap(bitmap);
            }
        }

        protected override void UIBaseDisposing()
        {
            if (m_Image != null)
            {
                m_Image.Dispose();
                m_Image = null;
            }
        }
    }
}
