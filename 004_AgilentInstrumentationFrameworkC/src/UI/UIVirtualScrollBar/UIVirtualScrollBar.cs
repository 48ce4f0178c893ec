/*
 * Draws a vertical scroll thumb for a region that is taller than the control. Each paint works out
 * the thumb's position from scroll_offset and its length from total_height against the control's
 * own height. It fills a dark grey rectangle into an off-screen bitmap, draws that bitmap onto the
 * container and keeps a copy as BackgroundImage. Setting Scroll_Offset repaints through Refresh,
 * which first discards that cached copy; setting Total_Height hides the bar when the control
 * height equals the content height; setting Scroll_Layer_Offset only raises
 * scrollLayerOffsetChanged for listeners. The constructor loads an optional image, and Dispose
 * releases the images and the off-screen bitmap.
 */
using System;

using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

using Agilent.Instrumentation.Framework.Core.UIImaging;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UIImagingFactory;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.UI.UIMainLayer;

namespace Agilent.Instrumentation.Framework.Core.UI.UIVirtualScrollBar
{
    /// <summary>
    /// UIVirtualScrollBar - Draws an UIVirtualScrollBar.
    /// </summary>
	public class UIVirtualScrollBar : Agilent.Instrumentation.Framework.Core.UIControlBase.UIBase
    {
        private Image image;
        private IImage Iimage;
        private UIVirtualScrollBarProperties p;
        private ScrollType scrollType;

        /// <summary>
        /// Surface the thumb is drawn into; it is created once in the constructor at the
        /// properties' size, and later size changes of the control do not reallocate it.
        /// </summary>
        private Bitmap m_offScreen;

        /// <summary>
        /// Size of the scrolled region; its height seeds total_height in the constructor.
        /// </summary>
        public Size region_size;
        private int screen_height = 0;          
        private int total_height = 0;           
        private int bar_width = 0;
        /// <summary>
        /// Vertical offset of the scrolled content; the position formula treats it as zero or
        /// negative, so -400 means the content has moved 400 pixels up.
        /// </summary>
        private int scroll_offset = 0;
        private int scroll_layer_offset = 0;
        private int start_point = 0;
        private int end_point = 0;
        private int bar_height = 0;
        private int bar_y_loc = 0;
        /// <summary>
        /// Thumb rectangle from the most recent paint.
        /// </summary>
        private Rectangle BarRect = new Rectangle();

        #region Properties

        public event EventHandler scrollLayerOffsetChanged;

        /// <summary>
        /// Setting the offset calls Refresh at once, so the thumb follows every change.
        /// </summary>
        public int Scroll_Offset
        {
            get { return scroll_offset; }
            set {
                scroll_offset = value;
                this.Refresh();
            }
        }

        public int Scroll_Layer_Offset
        {
            get { return scroll_layer_offset; }
            set { 
                scroll_layer_offset = value;
                // The handler is copied to a local before the null check, the usual pattern for
                // raising an event; listeners get null event args and must read
                // Scroll_Layer_Offset themselves.
                EventHandler handler = scrollLayerOffsetChanged;
                if (handler != null)
                    handler(this, null);
            }
        }

        public int Total_Height
        {
            get { return total_height; }
            set { 
                total_height = value;
                // When the content height equals the control height nothing needs scrolling, so
                // the bar is hidden and not repainted; any other value, larger or smaller, shows
                // it and repaints.
                if (base.Size.Height == total_height)
                {
                    base.Visible = false;
                }else{
                    base.Visible = true;
                    this.Refresh();
                }
            }
        }

        private bool isScrollBarInCharge = false;
        public bool IsScrollBarInCharge
        {
            get { return isScrollBarInCharge; }
            set { isScrollBarInCharge = value; }
        }
        #endregion
        public UIVirtualScrollBar(UIVirtualScrollBarProperties _p, string _imageName, ScrollType _scrollType, Size _region_size, int _bar_width)
            : base(_p)
        {
            p = _p;
            scrollType = _scrollType;
            region_size = _region_size;
            bar_width = _bar_width;
            string imgPath = _imageName;

            base.Width = p.Size.Width;
            base.Height = p.Size.Height;

            // Sized from the properties, not from any later Size assigned to the control.
            m_offScreen = new Bitmap(base.Width, base.Height);
            
            screen_height = this.Size.Height;
            
            total_height = region_size.Height;
            
            // An empty name means no image. A name containing a backslash is loaded as a file
            // path, and anything else is looked up as a resource in the assembly that called this
            // constructor.
            if (imgPath != "")
            {
                if (Iimage != null) Iimage.Dispose();
                bool isFullPath = imgPath.Contains("\\");
                if (isFullPath)
                {
                    Iimage = UIImagingFactory.UIImagingFactory.CreateFromFile(imgPath);
                }
                else
                {
                    System.Reflection.Assembly thisEXE = System.Reflection.Assembly.GetCallingAssembly();
                    Iimage = UIImagingFactory.UIImagingFactory.CreateFromResource(thisEXE, imgPath);
                }
            }
            else
            {
                if (Iimage != null) Iimage.Dispose();
                Iimage = null;
            }
        }

        /// <summary>
        /// Releases both image fields, the cached background and the off-screen bitmap; it is
        /// reached through UIBaseDisposing.
        /// </summary>
        public void Dispose()
        {
            // If there was an image created - dispose of it.
            if (image != null)
                image.Dispose();
            image = null;

            if (Iimage != null)
                Iimage.Dispose();
            Iimage = null;

            if (BackgroundImage != null)
                BackgroundImage.Dispose();

            if (m_offScreen != null)
                m_offScreen.Dispose();

            BackgroundImage = null;
        }

        public ScrollType ScrollMethod
        {
            get { return scrollType; }
        }

        #region 
        protected override void UIBaseMouseDown(object sender, MouseEventArgs e)
        {
            base.UIBaseMouseDown(sender, e);
        }

        protected override void UIBaseMouseMove(object sender, MouseEventArgs e)
        {
            base.UIBaseMouseMove(sender, e);
        }

        protected override void UIBaseMouseUp(object sender, MouseEventArgs e)
        {
            base.UIBaseMouseUp(sender, e);
        }

        protected override void UIBaseDisposing()
        {
            Dispose();
        }

        protected override void UIBaseClicked() { }

        public override void RaiseRemoteAccessAction()
        {
        }
        
        
        #endregion
        
        #region Refresh

        #region Override - Refresh
        /// <summary>
        /// Discards the copy that UIBeginPaint cached, so no stale thumb image stays behind as the
        /// background when the control repaints.
        /// </summary>
        public override void Refresh()
        {
                // remove the cached bg image
                if (this.BackgroundImage != null)
                {
                    this.BackgroundImage.Dispose();
                    this.BackgroundImage = null;
                }
                base.Refresh();
        } // End Refresh

        #endregion
        #endregion 

        #region Private Method
        protected override void UIBeginPaint(System.Windows.Forms.PaintEventArgs e)
        {
            try{
                using ( Graphics g = Graphics.FromImage(m_offScreen))
                {
                    g.Clear(this.BackColor);
                    using (SolidBrush _b = new SolidBrush(Color.DarkGray))
                    {

                        // Position and length both read the control's current height and
                        // total_height at paint time.
                        bar_y_loc = CalculateScrollBarYLocation(scroll_offset);
                        bar_height = CalculateScrollBarLength();

                        Rectangle _r = new Rectangle(0, bar_y_loc, bar_width, bar_height);

                        g.FillRectangle(_b, _r);
                        BarRect = _r;
                    }
                    // The finished bitmap is drawn at the control's point within its container,
                    // and a copy is kept as the background; Refresh, Repaint and Dispose free that
                    // copy.
                    DrawImage(m_offScreen, e.Graphics, this.GetOnContainerPoint(this));
                    BackgroundImage = new Bitmap(m_offScreen);
                }
            }
            catch (Exception ex)
            {
                // Paint errors are reported and swallowed, so a failed paint leaves the previous
                // image in place.
                HandleException.Process("Error on UIVirtualScrollBar.cs - UIBeginPaint : " + ex.Message);
            }

        }

        #region Сalculate Scroll Bar Height
        /// <summary>
        /// The thumb is the visible fraction of the control height, less 10 pixels of margin: a
        /// height of 200 over a total of 800 gives 200 / 800 * 200 - 10 = 40.
        /// </summary>
        private int CalculateScrollBarLength()
        {
            // Returns -1 when the control is taller than the content.
            if (this.Size.Height > total_height)
            {
                return -1;
            }
            else
            {
                return (int)( 
                     ((float)this.Size.Height) / ((float)total_height) * ((float)this.Size.Height) - 10  
                    );
            }
        }
        #endregion

        /// <summary>
        /// Maps the offset onto the control height with a 5-pixel margin at each end: a height of
        /// 200, a total of 800 and an offset of -400 give 5 + 190 * 0.5 = 100, and an offset of 0
        /// gives 5.
        /// </summary>
        private int CalculateScrollBarYLocation(int _offset)
        {
            return (int)(5 + (((float)this.Size.Height) - 10) * ((float)_offset * (-1) / (float)total_height));
        }

        private int previous_mouse_Y = 0;
        /// <summary>
        /// Turns a mouse movement into a content offset. The pixel delta from previous_mouse_Y is
        /// added to Scroll_Offset, which repaints, and is then scaled by the content-to-control
        /// ratio: with a total of 800 and a height of 200, moving from Y 50 to 60 gives -10, and
        /// -40 is returned.
        /// </summary>
        private int CalculateScrollLayerOffset(int Y_Loc)
        {
            int result = 0;
            result += previous_mouse_Y - Y_Loc;
            Scroll_Offset += result;

            // The ratio uses integer division, so a total of 500 over a height of 200 scales by 2,
            // not 2.5.
            return result * (total_height / this.Size.Height);
        }
        #endregion
        
        #region - Private Repaint

        /// <summary>
        /// Paints directly through a graphics object created on the control instead of waiting for
        /// a paint message.
        /// </summary>
        private void Repaint()
        {
            try
            {
                if (this.Parent != null)
                {
                    if (this.Parent is UIBase)
                    {
                        // Painting is skipped while a UIBase parent has no background image yet.
                        if (((UIBase)this.Parent).BackgroundImage == null)
                            return;
                    }
                    if (this.BackgroundImage != null)
                    {
                        this.BackgroundImage.Dispose();
                        this.BackgroundImage = null;
                    }
                    this.UIBeginPaint(new PaintEventArgs(this.CreateGraphics(), this.ClientRectangle));
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("UIVirtualScrollBar.cs - Repaint() : " + ex.Message);
            } // end of Try Catch
        } // End of Repaint
        #endregion

        private bool isMouseDown = false;

        
    }//End of UIVirtualScrollBar

	
}//End of NameSpace
