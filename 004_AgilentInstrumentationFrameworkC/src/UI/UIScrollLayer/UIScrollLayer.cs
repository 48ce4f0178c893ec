using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.UIImaging;
using Agilent.Instrumentation.Framework.Core.UI.UIMainLayer;

namespace Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer
{
    using Control = System.Windows.Forms.Control;

    /// <summary>
    /// A layer larger than the area it is shown in. The loader puts it in a SmoothScrollListbox of
    /// the region size, which scrolls it in the ScrollMethod direction.
    /// </summary>
    public class UIScrollLayer : UIBase
    {
        private ScrollType _scrollType;
        private Size _regionSize;
        private UIImage image = null;

        /// <summary>
        /// An image name with a backslash is a file, anything else a resource of the calling
        /// assembly, as for UIMainLayer.
        /// </summary>
        public UIScrollLayer(UIScrollLayerProperties p, string imageName, ScrollType scrollType, Size regionSize)
            : base(p)
        {
            _scrollType = scrollType;
            _regionSize = regionSize;

            if (imageName != "")
            {
                if (imageName.Contains("\\") || imageName.Contains("/"))
                {
                    image = new UIImage(imageName);
                }
                else
                {
                    image = new UIImage(Assembly.GetCallingAssembly(), imageName);
                }
            }
        }

        public ScrollType ScrollMethod
        {
            get { return _scrollType; }
        }

        public Size RegionSize
        {
            get { return _regionSize; }
        }

        public void Dispose()
        {
            if (image != null)
            {
                image.Dispose();
                image = null;
            }
            base.Dispose();
        }

        protected override void UIBaseDisposing()
        {
            Dispose();
        }

        protected override void UIBaseClicked()
        {
        }

        public override void RaiseRemoteAccessAction() { }

        /// <summary>
        /// Back colour, then the layer image stretched over the whole layer.
        /// </summary>
        protected override void UIBeginPaint(PaintEventArgs e)
        {
            try
            {
                using (UIImage buffer = new UIImage(Width, Height, BackColor))
                {
                    if (this.image != null)
                    {
                        buffer.DrawImage(this.image, new Rectangle(0, 0, Width, Height));
                    }

                    DrawImage(buffer.Bitmap, e.Graphics, GetOnContainerPoint(this));
                    BackgroundImage = new Bitmap(buffer.Bitmap);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("UIScrollLayer.cs - UIBeginPaint() - (" + Name + "): " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
        }
    }
}
