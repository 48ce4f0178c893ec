/*
 * Renders a button-like panel into an off-screen bitmap and keeps a copy as the control's
 * BackgroundImage, so the full composition runs only while that cached image is empty.
 * UIBeginPaint drives the pipeline. It sizes and places pictures, then copies the area behind the
 * control with PaintBackground. It draws the outline and fill with FastDraw when the fill is fully
 * opaque, or with Draw followed by SlowDraw's alpha blend otherwise, then blends the pictures in
 * and finally wraps and draws the texts with DrawString. The three constructors build a standalone
 * titled panel, an indexed list item with one left-aligned picture, or a bare named instance. The
 * drawing methods take the working bitmap by ref, and FastDraw may replace it. Each method catches
 * its own exceptions and reports them through HandleException.Process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.UI.UITitleLayer;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Core.UIImagingFactory;
using Agilent.Instrumentation.Framework.Core.UIImaging;

namespace Agilent.Instrumentation.Framework.Core.UI.UIButtonLayer
{
    /// <summary>
    /// A layer drawn entirely by its own paint override; the constructor chosen decides which
    /// properties exist, and so which branches of the paint pipeline run.
    /// </summary>
    internal class UIButtonLayer : UIBase
    {
        #region Public Event Definition
        /// <summary>
        /// Handed by ref to the event broker when this layer's publication is removed in
        /// UnRegisterEvents.
        /// </summary>
        public event System.EventHandler UIButton_Click;
        #endregion

        #region Private Variables
        private bool isMouseDown = false;
        private bool isSelected = false;
        /// <summary>
        /// Horizontal gap in pixels used when placing pictures and laying out text boxes; a
        /// left-aligned picture starts this far from the left edge.
        /// </summary>
        private int xPadding = 5;
        /// <summary>
        /// Vertical gap in pixels used the same way for top and bottom placement and text box
        /// margins.
        /// </summary>
        private int yPadding = 1;
        /// <summary>
        /// Width or height of a solid band in the start color before the gradient begins, measured
        /// along the fill direction; zero means the gradient starts at the edge.
        /// </summary>
        private int startOffsetValue = 0;
        /// <summary>
        /// Size of the matching solid band in the end color after the gradient; the gradient
        /// rectangle shrinks by both offsets.
        /// </summary>
        private int endOffsetValue = 0;
        private int index;
        /// <summary>
        /// Backing value for EventString, the key used to remove this layer's publication from the
        /// event broker.
        /// </summary>
        private string strData = "";
        /// <summary>
        /// Holds every texts, border, fill and picture setting read while painting; Dispose sets it
        /// to null.
        /// </summary>
        private UIButtonLayerProperties thisProperties = null;
        private Point mouseDownPoint;
        private bool drawDivider;
        #endregion

        #region Constructor
        /// <summary>
        /// Standalone mode: a panel of the given size placed near the bottom of a dialog, with an
        /// optional bold white title, a rounded solid border and a near-white solid fill.
        /// </summary>
        public UIButtonLayer(string Title, string ImagePath, Size Size, int DialogHeight)
            : base(null)
        {
            this.isStandAloneComponent = true;
            DrawDivider = false;
            this.Size = Size;
            // The panel's top edge sits 82 pixels above the dialog height; for DialogHeight 400
            // the layer is placed at (0, 318).
            this.Location = new Point(0, DialogHeight - 82);
            this.thisProperties = new UIButtonLayerProperties();

            this.thisProperties.LayerTexts = new List<LText>();

            // With a null Title no text entry is added, so DrawString has nothing to draw for this
            // panel.
            if (Title != null)
            {
                LText textNew = new LText();                
                textNew.Text = Title;
                textNew.Color = Color.White;
                textNew.Font = new Font("Tahoma", 16f, FontStyle.Bold);
                this.thisProperties.LayerTexts.Add(textNew);
            }            


            this.thisProperties.LayerBorder = new LBorder();
            this.thisProperties.LayerBorder.Style = LBorderStyle.BORDER_SOLID;
            // Rounded borders make FastDraw and Draw use RoundRect with a 20 by 20 corner ellipse
            // instead of a plain rectangle.
            this.thisProperties.LayerBorder.IsRounded = true;

            this.thisProperties.LayerFill = new LFill();
            this.thisProperties.LayerFill.Style = LFillStyle.FILL_SOLID;
            this.thisProperties.LayerFill.SolidColor = Color.FromArgb(250, 250, 250);
            
            // BackColor matches the fill color, so the control looks the same before its first
            // custom paint finishes.
            this.BackColor = Color.FromArgb(250, 250, 250);
        }

        /// <summary>
        /// List-item mode: a borderless row of height ItemHeight carrying an index and one picture
        /// slot; the colour, font and format arguments are not stored by this constructor.
        /// </summary>
        public UIButtonLayer(int index, int ItemHeight, Color TextColor, Font TextFont, StringFormat TextFormat)
            : base(null)
        {
            this.isStandAloneComponent = false;
            DrawDivider = true;
            Index = index;
            this.Height = ItemHeight;

            this.thisProperties = new UIButtonLayerProperties();
            this.thisProperties.LayerTexts = new List<LText>();
            this.thisProperties.LayerBorder = new LBorder();
            this.thisProperties.LayerBorder.Style = LBorderStyle.BORDER_NONE;
            this.thisProperties.LayerFill = new LFill();
            // Copies the control's BackColor as it is at construction; a later BackColor change
            // does not reach the fill color.
            this.thisProperties.LayerFill.SolidColor = this.BackColor;
            this.thisProperties.LayerPictures = new List<LPicture>();

            // HasLocation is false, so UIBeginPaint computes the location from the LEFT alignment
            // on each paint instead of using a stored point.
            LPicture pictureNew = new LPicture();
            pictureNew.Alignment = LAlignment.LEFT;
            pictureNew.HasLocation = false;
            this.thisProperties.LayerPictures.Add(pictureNew);
        }

        /// <summary>
        /// Only sets the name; thisProperties stays null with this constructor.
        /// </summary>
        public UIButtonLayer(string cName)
            : base(null)
        {
            this.Name = cName;
        }

        #endregion

        #region Destructor
        /// <summary>
        /// Frees the cached composite bitmap so no stale image stays attached, then drops all layer
        /// properties; UIBaseDisposing routes the base class's disposal here.
        /// </summary>
        public void Dispose()
        {
            if (this.BackgroundImage != null)
            {
                this.BackgroundImage.Dispose();
                this.BackgroundImage = null;
            }
            this.thisProperties = null;
        }
        #endregion

        /// <summary>
        /// Hook from UIBase during disposal; delegates to Dispose so the cached bitmap is released.
        /// </summary>
        protected override void UIBaseDisposing()
        {
            Dispose();
        }

        #region Events
        protected override void UIBaseSelected(object sender)
        {
            base.UIBaseSelected(sender);
        }

        public override void UIFinalizePaint()
        {
            base.UIFinalizePaint();
        }

        /// <summary>
        /// Left empty without calling the base implementation, so the base class's click handling
        /// for this hook does not run for this layer.
        /// </summary>
        protected override void UIBaseClicked()
        {
        }

        #endregion

        public override void RaiseRemoteAccessAction()
        {
        }

        #region Paint Events

        /// <summary>
        /// Builds the whole look of the control. Pictures are loaded and positioned first, because
        /// both the composition and the text layout read their sizes and locations. The expensive
        /// composition runs only when BackgroundImage is null; once a copy is cached, later paints
        /// skip it.
        /// </summary>
        protected override void UIBeginPaint(PaintEventArgs e)
        {
            try
            {
                // Only the list-item constructor creates a picture list; standalone panels skip
                // straight to the composition.
                if (this.thisProperties.LayerPictures != null)
                {
                    foreach (LPicture p in this.thisProperties.LayerPictures)
                    {
                        // The image is loaded again from p.Path on every paint, including paints
                        // where the cached background skips composition below.
                        p.Image = UIImagingFactory.UIImagingFactory.CreateFromFile(p.Path);

                        // Clamps a picture that is larger than the control in one or both
                        // dimensions; a 48x48 picture in a 200x40 control becomes 48x40, keeping
                        // the width that already fits.
                        if (p.Size.Width > this.ClientSize.Width || p.Size.Height > this.ClientSize.Height)
                        {
                            if (p.Size.Width > this.ClientSize.Width && p.Size.Height > this.ClientSize.Height)
                                p.Size = new Size(this.ClientSize.Width, this.ClientSize.Height);
                            else if (p.Size.Width > this.ClientSize.Width)
                                p.Size = new Size(this.ClientSize.Width, p.Size.Height);
                            else if (p.Size.Height > this.ClientSize.Height)
                                p.Size = new Size(p.Size.Width, this.ClientSize.Height);
                        }

                        // Pictures with an explicit location keep it; the others are placed from
                        // their alignment using the paddings.
                        if (!p.HasLocation)
                        {
                            switch (p.Alignment)
                            {
                                case LAlignment.LEFT:
                                    // Left: padded from the left edge and centred vertically; a
                                    // 24x24 picture in a 200x40 control lands at (5, 8).
                                    p.Location = new Point(xPadding, (this.ClientSize.Height - p.Size.Height) / 2);
                                    break;
                                case LAlignment.RIGHT:
                                    // Right: padded from the right edge and centred vertically;
                                    // the same picture lands at (171, 8).
                                    p.Location = new Point(this.ClientSize.Width - p.Size.Width - xPadding, (this.ClientSize.Height - p.Size.Height) / 2);
                                    break;
                                case LAlignment.TOP:
                                    // Top: centred horizontally and yPadding below the top edge.
                                    p.Location = new Point((this.ClientSize.Width - p.Size.Width) / 2, yPadding);
                                    break;
                                case LAlignment.BOTTOM:
                                    p.Location = new Point((this.ClientSize.Width - p.Size.Width) / 2, this.ClientSize.Height - p.Size.Height - yPadding);
                                    break;
                                case LAlignment.CENTER:
                                    // Centre and any unknown alignment both centre the picture in
                                    // both directions.
                                    p.Location = new Point((this.ClientSize.Width - p.Size.Width) / 2, (this.ClientSize.Height - p.Size.Height) / 2);
                                    break;
                                default:
                                    p.Location = new Point((this.ClientSize.Width - p.Size.Width) / 2, (this.ClientSize.Height - p.Size.Height) / 2);
                                    break;
                            }
                        }
                    }
                }

                // The null check is the cache test. Setting BackgroundImage to null forces the
                // next paint to rebuild everything.
                if (this.BackgroundImage == null)
                {
                    Bitmap layerImage = null;

                    try
                    {
                        // The working bitmap matches the client area. If allocation fails, the
                        // failure is reported, pending finalizers are given a chance to free
                        // memory, and allocation is tried once more; a second failure falls to the
                        // outer catch, which abandons this paint.
                        layerImage = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, PixelFormat.Format32bppRgb);
                    }
                    catch (OutOfMemoryException)
                    {
                        HandleException.Process("UIButtonLayer.cs - OutOfMemoryException : layerImage");

                        GC.WaitForPendingFinalizers();
                        layerImage = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, PixelFormat.Format32bppRgb);
                        
                    }

                    // The background goes down first, so the later outline, fill, pictures and
                    // text are all drawn over what lies behind the control.
                    PaintBackground(ref layerImage);

                    // Fully opaque fills take the direct GDI path; any lower transparency needs
                    // the alpha-aware Draw and SlowDraw path so the background shows through.
                    if (this.thisProperties.LayerFill.Transparency == 255)
                    {
                        FastDraw(ref layerImage);
                    }
                    else
                    {
                        SlowDraw(false, ref layerImage);
                    }


                    // Pictures are composed in a separate 32-bit buffer and then alpha-blended
                    // back, so their per-pixel alpha is honoured over the panel.
                    if (this.thisProperties.LayerPictures != null && this.thisProperties.LayerPictures.Count > 0)
                    {
                        //reuse - temp image buffer to save memory
                        Bitmap temp = null;

                        try
                        {
                            temp = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, PixelFormat.Format32bppRgb);
                        }

                        catch (OutOfMemoryException)
                        {
                            HandleException.Process("UIButtonLayer.cs - OutOfMemoryException : temp");

                            GC.WaitForPendingFinalizers();
                            temp = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, PixelFormat.Format32bppRgb);
                            
                        }

                        // Device contexts are taken on both bitmaps for native drawing and held
                        // until after the blend below; each is released before its Graphics is
                        // disposed.
                        Graphics layerImageGraphics = Graphics.FromImage(layerImage);
                        IntPtr imageBackBufferHDC = layerImageGraphics.GetHdc();

                        Graphics layerImageGraphics_reuse = Graphics.FromImage(temp);
                        IntPtr tempImageBackBufferHDC = layerImageGraphics_reuse.GetHdc();
                        
                        SolidBrush brupdate = new SolidBrush(Color.Black);
                        
                        try
                        {
                            // Copies the current panel into the picture buffer so every picture is
                            // drawn over the real background rather than over an empty bitmap.
                            using (Graphics gHdc = Graphics.FromHdc(tempImageBackBufferHDC)) gHdc.DrawImage(layerImage, 0, 0);
                        }

                        finally
                        {
                            if (brupdate != null) brupdate.Dispose();
                        }

                        foreach (LPicture p in this.thisProperties.LayerPictures)
                        {
                            // The third and fourth values are the right and bottom edges, not a
                            // size: a 24x24 picture at (5, 8) gives (5, 8, 29, 32).
                            Rectangle destPictureRect = new Rectangle(p.Location.X, p.Location.Y, p.Size.Width + p.Location.X,
                                                                      p.Size.Height + p.Location.Y);

                            p.Image.Draw(tempImageBackBufferHDC, ref destPictureRect, IntPtr.Zero);
                            ImageInfo imageInfo;
                            p.Image.GetImageInfo(out imageInfo);
                            // A 24-bit source carries no alpha. Without forcing alpha to 255 over
                            // the picture's rectangle, the per-pixel AlphaBlend below would treat
                            // the icon's pixels as transparent. Only that rectangle is changed.
                            if (imageInfo.pixelFormat == PixelFormatID.PixelFormat24bppRGB)
                            {
                                // make the alpha for all pixels equal to 255
                                HelperMethods.AlphaBitmap(ref temp, 255, new Rectangle(p.Location.X, p.Location.Y, p.Size.Width, p.Size.Height));
                            }
                        }
                        
                        // A disabled layer turns its picture buffer gray before blending, so icons
                        // look disabled along with the fill.
                        if (!base.Enabled)
                            UITitleLayer.HelperMethods.ColorToGrayscale(ref temp, true, true);

                        // A constant alpha of 255 with AC_SRC_ALPHA makes the blend use only each
                        // source pixel's own alpha, so pixels with alpha 0 leave the panel
                        // unchanged.
                        UITitleLayer.BlendFunction blend = new UITitleLayer.BlendFunction();
                        blend.BlendOp = UITitleLayer.NativeConstants.AC_SRC_OVER;
                        blend.BlendFlags = 0;
                        blend.SourceConstantAlpha = 255;
                        blend.AlphaFormat = UITitleLayer.NativeConstants.AC_SRC_ALPHA;

                        UITitleLayer.PlatformAPIs.AlphaBlend(layerImage, 0, 0, temp.Width, temp.Height, temp, 0, 0, temp.Width, temp.Height, blend);

                        // The device contexts are released only after the blend, then the Graphics
                        // objects and the temporary buffer are disposed to free GDI resources at
                        // once.
                        layerImageGraphics.ReleaseHdc(imageBackBufferHDC);
                        layerImageGraphics.Dispose();

                        layerImageGraphics_reuse.ReleaseHdc(tempImageBackBufferHDC);
                        layerImageGraphics_reuse.Dispose();

                        temp.Dispose();
                        temp = null;
                    }

                    // Text is drawn last so it stays on top of the fill and the pictures.
                    DrawString(ref layerImage);

                    // The finished frame goes to the base class's DrawImage together with this
                    // control's origin in screen coordinates.
                    DrawImage(layerImage, e.Graphics, this.PointToScreen(new Point(0, 0)));
                    try
                    {
                        // A copy is cached rather than the working bitmap itself, because the
                        // working bitmap is disposed right after; the allocation has the same
                        // single retry on OutOfMemoryException.
                        this.BackgroundImage = new Bitmap(layerImage);
                    }

                    catch (OutOfMemoryException)
                    {
                        HandleException.Process("UIButtonLayer.cs - OutOfMemoryException : base.BackgroundImage" );

                        GC.WaitForPendingFinalizers();
                        this.BackgroundImage = new Bitmap(layerImage);
                    }

                    layerImage.Dispose();
                    layerImage = null;
                }
            }
            catch (Exception ex)
            {
                // Any failure during painting is reported with the control name and stack trace
                // and not rethrown, so the control stays on screen with whatever was drawn.
                HandleException.Process("UIButtonLayer.cs - UIBeginPaint() - (" + base.Name + "): " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Draws the opaque panel with GDI: a pen for the border and a brush for the solid fill,
        /// both gray when the control is disabled. For gradient fills the gradient is drawn into a
        /// new bitmap, the solid-filled panel is copied over it with the fill color treated as
        /// transparent, and the caller's bitmap is replaced with the new one.
        /// </summary>
        private void FastDraw(ref Bitmap layerImage)
        {
            try
            {
                Graphics layerImageGraphics = Graphics.FromImage(layerImage);
                // GDI calls need a native device context; while it is held the Graphics object
                // must not draw, so it is released before any further Graphics work.
                IntPtr layerImageHDC = layerImageGraphics.GetHdc();

                //Create Outline
                IntPtr outlinePen = NativeMethods.CreatePen((int)this.thisProperties.LayerBorder.Style,
                    this.thisProperties.LayerBorder.Width,
                    HelperMethods.ColorToWin32(base.Enabled ? this.thisProperties.LayerBorder.Color : Color.Gray));
                IntPtr layerFillBrush = NativeMethods.CreateSolidBrush(HelperMethods.ColorToWin32(base.Enabled ? this.thisProperties.LayerFill.SolidColor : Color.Gray));

                // The previously selected pen and brush are kept so they can be put back; GDI
                // objects must not be deleted while still selected into a device context.
                IntPtr hOldPen = NativeMethods.SelectObject(layerImageHDC, outlinePen);
                IntPtr hOldBrush = NativeMethods.SelectObject(layerImageHDC, layerFillBrush);

                if (this.thisProperties.LayerBorder.IsRounded)
                {
                    // The outline is inset by half the border width so a wide pen stays inside the
                    // bitmap; with a width of 2 on a 100x40 bitmap the shape spans (1, 1) to (98,
                    // 38).
                    NativeMethods.RoundRect(layerImageHDC,
                                                this.thisProperties.LayerBorder.Width / 2,
                                                this.thisProperties.LayerBorder.Width / 2,
                                                layerImage.Width - this.thisProperties.LayerBorder.Width,
                                                layerImage.Height - this.thisProperties.LayerBorder.Width,
                                                20, 20);
                }
                else
                {
                    NativeMethods.Rectangle(layerImageHDC,
                                                this.thisProperties.LayerBorder.Width / 2,
                                                this.thisProperties.LayerBorder.Width / 2,
                                                this.ClientSize.Width - this.thisProperties.LayerBorder.Width,
                                                this.ClientSize.Height - this.thisProperties.LayerBorder.Width);
                }

                // Restores the original objects first, then deletes the pen and brush created
                // above, so no GDI handle is left behind.
                NativeMethods.SelectObject(layerImageHDC, hOldPen);
                NativeMethods.SelectObject(layerImageHDC, hOldBrush);
                NativeMethods.DeleteObject(outlinePen);
                NativeMethods.DeleteObject(layerFillBrush);

                layerImageGraphics.ReleaseHdc(layerImageHDC);
                layerImageGraphics.Dispose();

                // Gradient fills still use the solid pass above: its solid fill later marks, by
                // color, the pixels that should show the gradient.
                if (this.thisProperties.LayerFill.Style == LFillStyle.FILL_GRADIENT) //Gradient Fill
                {
                    Graphics layerImageGraphics_1 = Graphics.FromImage(layerImage);
                    IntPtr layerImageHDC_1 = layerImageGraphics_1.GetHdc();

                    Bitmap temp = null;

                    try
                    {
                        temp = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, PixelFormat.Format32bppRgb);
                    }

                    catch (OutOfMemoryException)
                    {
                        HandleException.Process("UIButtonLayer.cs - OutOfMemoryException : temp");

                        GC.WaitForPendingFinalizers();
                        temp = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, PixelFormat.Format32bppRgb);
                    }


                    // The gradient is painted into the fresh bitmap, which becomes the result once
                    // the panel's border and background are copied onto it.
                    Graphics tempImageGraphics = Graphics.FromImage(temp);
                    IntPtr tempImageHDC = tempImageGraphics.GetHdc();

                    // The start band is a solid strip in the start color along the leading edge,
                    // across the full height for left-to-right and across the full width
                    // otherwise.
                    if (this.startOffsetValue > 0)
                    {
                        SolidBrush br = new SolidBrush(this.thisProperties.LayerFill.StartColor);

                        try
                        {
                            if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                            {
                                tempImageGraphics.FillRectangle(br,
                                   0,
                                   0,
                                   this.startOffsetValue,
                                   this.Height);
                            }
                            else
                            {
                                tempImageGraphics.FillRectangle(br,
                                   0,
                                   0,
                                   this.Width,
                                   this.startOffsetValue);
                            }
                        }

                        finally
                        {
                            if (br != null) br.Dispose();
                        }
                    }

                    // The gradient covers what the two bands leave; for a 200-pixel-wide
                    // left-to-right fill with start 10 and end 20, it runs from x 10 over 170
                    // pixels, and the end band fills x 180 to 200.
                    Rectangle newRect = this.ClientRectangle;

                    if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                    {
                        newRect.X = this.startOffsetValue;
                        newRect.Width = newRect.Width - this.startOffsetValue - this.endOffsetValue;
                    }
                    else
                    {
                        newRect.Y = this.startOffsetValue;
                        newRect.Height = newRect.Height - this.startOffsetValue - this.endOffsetValue;
                    }

                    GradientFill.Fill(tempImageHDC,
                                      newRect,
                                      this.thisProperties.LayerFill.StartColor,
                                      this.thisProperties.LayerFill.EndColor,
                                      this.thisProperties.LayerFill.Direction);

                    // The end band starts where the gradient rectangle ends, so the bands and the
                    // gradient tile the client area without gaps or overlap.
                    if (this.endOffsetValue > 0)
                    {
                        SolidBrush br = new SolidBrush(this.thisProperties.LayerFill.EndColor);

                        try
                        {
                            if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                            {
                                tempImageGraphics.FillRectangle(br, newRect.X + newRect.Width, 0,
                                                                this.endOffsetValue,
                                                                this.Height);
                            }
                            else
                            {
                                tempImageGraphics.FillRectangle(br, 0, newRect.Y + newRect.Height,
                                                                this.Width,
                                                                this.endOffsetValue);

                            }
                        }

                        finally
                        {
                            if (br != null) br.Dispose();
                        }
                    }

                    if (!this.Enabled)
                    {
                        UITitleLayer.HelperMethods.ColorToGrayscale(ref layerImage, true);
                    }

                    // The panel bitmap is copied onto the gradient bitmap with the solid fill
                    // color as the transparent key, so the gradient shows wherever the panel was
                    // filled and the border and outside pixels are kept. Any other pixel that
                    // happens to match the fill color, such as a border of the same color, lets
                    // the gradient through as well.
                    NativeMethods.TransparentImage(temp, 0, 0,
                     this.ClientSize.Width, this.ClientSize.Height, layerImage, 0, 0,
                     this.ClientSize.Width, this.ClientSize.Height,
                     (uint)HelperMethods.ColorToWin32(this.thisProperties.LayerFill.SolidColor));

                    
                    tempImageGraphics.ReleaseHdc(tempImageHDC);
                    tempImageGraphics.Dispose();
                    layerImageGraphics_1.ReleaseHdc(layerImageHDC_1);
                    layerImageGraphics_1.Dispose();

                    // The old bitmap is disposed and the ref parameter now points at the gradient
                    // bitmap, which is why the caller passes its bitmap by ref.
                    layerImage.Dispose();
                    layerImage = temp;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("UIButtonLayer.cs - FastDraw() - (" + base.Name + "): " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the semi-transparent panel in two bitmaps. One holds only the outline over a
        /// Fuchsia background with a white interior; the other holds the fill with the requested
        /// transparency. The outline is then copied onto the fill with white as the transparent
        /// key, and the Fuchsia pixels are passed to AdjustTransparency with alpha 0.
        /// </summary>
        private void Draw(bool pressed, ref Bitmap layerImage)
        {
            try
            {
                //Draw Outline
                System.Drawing.Bitmap RoundedRectImage = null;

                try
                {
                    RoundedRectImage = new System.Drawing.Bitmap(this.ClientSize.Width, this.ClientSize.Height, PixelFormat.Format32bppRgb);
                }

                catch (OutOfMemoryException)
                {
                    HandleException.Process("UIButtonLayer.cs - OutOfMemoryException : RoundedRectImage");

                    GC.WaitForPendingFinalizers();
                    RoundedRectImage = new System.Drawing.Bitmap(this.ClientSize.Width, this.ClientSize.Height, PixelFormat.Format32bppRgb);
                }

                Graphics RoundedRectImageGraphics = Graphics.FromImage(RoundedRectImage);
                IntPtr imageBackBufferHDC = RoundedRectImageGraphics.GetHdc();
                // Fuchsia marks every pixel outside the outline, so a fill color equal to
                // Color.Fuchsia would be caught by the same key later.
                using (Graphics gHdc = Graphics.FromHdc(imageBackBufferHDC)) gHdc.Clear(Color.Fuchsia);

                //Create Outline
                IntPtr outlinePen = NativeMethods.CreatePen((int)this.thisProperties.LayerBorder.Style,
                    this.thisProperties.LayerBorder.Width,
                    HelperMethods.ColorToWin32(base.Enabled ? this.thisProperties.LayerBorder.Color : Color.Gray));
                // The white brush only marks the interior; it is the transparent key when the
                // outline is copied, so the fill beneath it stays visible.
                IntPtr layerFillBrush = NativeMethods.CreateSolidBrush(HelperMethods.ColorToWin32(Color.White));

                IntPtr hOldPen = NativeMethods.SelectObject(imageBackBufferHDC, outlinePen);
                IntPtr hOldBrush = NativeMethods.SelectObject(imageBackBufferHDC, layerFillBrush);

                if (this.thisProperties.LayerBorder.IsRounded)
                {
                    NativeMethods.RoundRect(imageBackBufferHDC,
                                                this.thisProperties.LayerBorder.Width / 2,
                                                this.thisProperties.LayerBorder.Width / 2,
                                                RoundedRectImage.Width - this.thisProperties.LayerBorder.Width,
                                                RoundedRectImage.Height - this.thisProperties.LayerBorder.Width,
                                                20, 20);
                }
                else
                {
                    NativeMethods.Rectangle(imageBackBufferHDC,
                                                this.thisProperties.LayerBorder.Width / 2,
                                                this.thisProperties.LayerBorder.Width / 2,
                                                this.ClientSize.Width - this.thisProperties.LayerBorder.Width,
                                                this.ClientSize.Height - this.thisProperties.LayerBorder.Width);
                }

                NativeMethods.SelectObject(imageBackBufferHDC, hOldPen);
                NativeMethods.SelectObject(imageBackBufferHDC, hOldBrush);
                NativeMethods.DeleteObject(outlinePen);
                NativeMethods.DeleteObject(layerFillBrush);

                HelperMethods.AdjustTransparency(ref RoundedRectImage, 255, false);

                //Draw Fill
                Graphics layerImageGraphics = Graphics.FromImage(layerImage);
                IntPtr layerImageHDC = layerImageGraphics.GetHdc();

                // When pressed is true, start and end colors swap everywhere: a start color blue
                // and end color white are drawn white-to-blue, bands included.
                if (this.thisProperties.LayerFill.Style == LFillStyle.FILL_GRADIENT) //Gradient Fill
                {
                    if (this.startOffsetValue > 0)
                    {
                        SolidBrush br = new SolidBrush(pressed ? this.thisProperties.LayerFill.EndColor : this.thisProperties.LayerFill.StartColor);

                        try
                        {
                            if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                            {
                                layerImageGraphics.FillRectangle(br,
                                   0,
                                   0,
                                   this.startOffsetValue,
                                   this.Height);
                            }
                            else
                            {
                                layerImageGraphics.FillRectangle(br,
                                   0,
                                   0,
                                   this.Width,
                                   this.startOffsetValue);
                            }
                        }

                        finally
                        {
                            if (br != null) br.Dispose();
                        }
                    }

                    Rectangle newRect = this.ClientRectangle;

                    if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                    {
                        newRect.X = this.startOffsetValue;
                        newRect.Width = newRect.Width - this.startOffsetValue - this.endOffsetValue;
                    }
                    else
                    {
                        newRect.Y = this.startOffsetValue;
                        newRect.Height = newRect.Height - this.startOffsetValue - this.endOffsetValue;
                    }

                    GradientFill.Fill(layerImageHDC,
                                      newRect,
                                      pressed ? this.thisProperties.LayerFill.EndColor : this.thisProperties.LayerFill.StartColor,
                                      pressed ? this.thisProperties.LayerFill.StartColor : this.thisProperties.LayerFill.EndColor,
                                      this.thisProperties.LayerFill.Direction);

                    if (this.endOffsetValue > 0)
                    {
                        SolidBrush br = new SolidBrush(pressed ? this.thisProperties.LayerFill.StartColor : this.thisProperties.LayerFill.EndColor);

                        try
                        {
                            if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                            {
                                layerImageGraphics.FillRectangle(br, newRect.X + newRect.Width, 0,
                                                                this.endOffsetValue,
                                                                this.Height);
                            }
                            else
                            {
                                layerImageGraphics.FillRectangle(br, 0, newRect.Y + newRect.Height,
                                                                this.Width,
                                                                this.endOffsetValue);
                            }
                        }

                        finally
                        {
                            if (br != null) br.Dispose();
                        }
                    }
                }
                else //Solid Fill                
                {
                    // A solid fill covers the whole client rectangle; the outline copy later trims
                    // it to the rounded shape.
                    SolidBrush br = new SolidBrush(this.thisProperties.LayerFill.SolidColor);

                    try
                    {
                        using (Graphics gHdc = Graphics.FromHdc(layerImageHDC)) gHdc.FillRectangle(br, this.ClientRectangle);
                    }

                    finally
                    {
                        if (br != null) br.Dispose();
                    }

                }

                // Grayscale is applied to the fill before the outline is laid on it, so disabled
                // outlines keep the gray pen chosen above.
                if (!this.Enabled)
                {
                    UITitleLayer.HelperMethods.ColorToGrayscale(ref layerImage, false);
                }

                // Applies the fill's transparency to the fill pixels before the outline and
                // corners are laid over them.
                HelperMethods.AdjustTransparency(ref layerImage, this.thisProperties.LayerFill.Transparency, true);

                // Copies the outline bitmap onto the fill, skipping its white interior, so only
                // the border and the Fuchsia area outside it land on the fill.
                NativeMethods.TransparentImage(layerImage, 0, 0,
                 this.ClientSize.Width, this.ClientSize.Height, RoundedRectImage, 0, 0,
                 this.ClientSize.Width, this.ClientSize.Height,
                 (uint)HelperMethods.ColorToWin32(Color.White));


                // Fuchsia is passed here with alpha 0, the color that was painted outside the
                // outline.
                HelperMethods.AdjustTransparency(ref layerImage, 0, Color.Fuchsia);

                RoundedRectImageGraphics.ReleaseHdc(imageBackBufferHDC);
                RoundedRectImageGraphics.Dispose();

                layerImageGraphics.ReleaseHdc(layerImageHDC);
                layerImageGraphics.Dispose();

                RoundedRectImage.Dispose();
                RoundedRectImage = null;
            }
            catch (Exception ex)
            {
                HandleException.Process("UIButtonLayer.cs - Draw() - (" + base.Name + "): " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Renders the outline and fill with Draw into a separate 32-bit buffer, then alpha-blends
        /// that buffer over the caller's bitmap, which already holds the background.
        /// </summary>
        private void SlowDraw(bool pressed, ref Bitmap layerImage)
        {
            try
            {
                Bitmap backBuffer = null;

                try
                {
                    backBuffer = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, PixelFormat.Format32bppRgb);
                }

                catch (OutOfMemoryException)
                {
                    HandleException.Process("UIButtonLayer.cs - OutOfMemoryException : backBuffer");

                    GC.WaitForPendingFinalizers();

                    backBuffer = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, PixelFormat.Format32bppRgb);
                }

                // Draw works on the back buffer, not on the caller's bitmap, so the background in
                // the caller's bitmap stays intact until the blend.
                Draw(pressed, ref backBuffer);

                Graphics layerImageGraphics = Graphics.FromImage(layerImage);
                Graphics backBufferGraphics = Graphics.FromImage(backBuffer);

                IntPtr graphicsBackBufferHDC = layerImageGraphics.GetHdc();
                IntPtr imageBackBufferHDC = backBufferGraphics.GetHdc();

                UITitleLayer.BlendFunction blend = new UITitleLayer.BlendFunction();
                blend.BlendOp = UITitleLayer.NativeConstants.AC_SRC_OVER;
                blend.BlendFlags = 0;
                blend.SourceConstantAlpha = 255;
                blend.AlphaFormat = UITitleLayer.NativeConstants.AC_SRC_ALPHA;

                // Same blend settings as the picture pass: only per-pixel alpha counts, so fully
                // transparent corner pixels leave the background showing.
                UITitleLayer.PlatformAPIs.AlphaBlend(layerImage, 0, 0,
                    layerImage.Width, layerImage.Height,
                    backBuffer, 0, 0, backBuffer.Width, backBuffer.Height, blend);

                layerImageGraphics.ReleaseHdc(graphicsBackBufferHDC);
                layerImageGraphics.Dispose();
                backBufferGraphics.ReleaseHdc(imageBackBufferHDC);
                backBufferGraphics.Dispose();

                backBuffer.Dispose();
                backBuffer = null;
            }
            catch (Exception ex)
            {
                HandleException.Process("UIButtonLayer.cs - SlowDraw() - (" + base.Name + "): " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The fill comes from the grandparent when it implements IControlBackground. The part of
        /// its image under this control is copied using this.Bounds offset by the parent's
        /// location, in the grandparent's coordinates. Otherwise the parent's BackColor is used. If there is no parent,
        /// the exception is logged and the bitmap is left as it was.
        /// </summary>
        private void PaintBackground(ref Bitmap backBuffer)
        {
            try
            {
                //Paint the scren with the parent's backcolor
                Graphics backBufferGraphics = Graphics.FromImage(backBuffer);

                // base.Parent.Parent throws when the control has no parent; the catch below then
                // reports it.
                IControlBackground background = base.Parent.Parent as IControlBackground;

                if (background == null)
                {
                    backBufferGraphics.Clear(base.Parent.BackColor);
                }
                else
                {
                    if (background.BackgroundImage != null)
                    {
                        // The source rectangle moves by both this control's and the parent's
                        // offsets. A control at (10, 5) inside a parent at (20, 30) copies from
                        // (30, 35) for its own width and height.
                        Rectangle srcRect = new Rectangle(this.Left + base.Parent.Left, this.Top + base.Parent.Top, this.Width, this.Height);
                        backBufferGraphics.DrawImage(background.BackgroundImage, 0, 0, srcRect, GraphicsUnit.Pixel);
                    }
                    else
                    {
                        backBufferGraphics.Clear(base.Parent.BackColor);
                    }
                }
                backBufferGraphics.Dispose();
            }
            catch (Exception ex)
            {
                HandleException.Process("UIButtonLayer.cs - PaintBackground() - (" + base.Name + "): " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lays out each text entry in its own rectangle and draws it, wrapping lines to the
        /// rectangle width. An empty TextBoxSize selects automatic layout from the picture
        /// alignment and the entry type; MAIN sits on the upper half, and SUB1 and SUB2 share the
        /// lower half.
        /// </summary>
        private void DrawString(ref Bitmap bitmap)
        {
            try
            {
                Graphics bitmapGraphics = Graphics.FromImage(bitmap);

                if (this.thisProperties.LayerTexts != null && this.thisProperties.LayerTexts.Count > 0)
                {
                    Rectangle drawRect = new Rectangle();

                    foreach (LText mgT in this.thisProperties.LayerTexts)
                    {
                        // Entries with null Text are skipped entirely, without a layout pass.
                        if (mgT.Text != null)
                        {
                            if (mgT.TextBoxSize.IsEmpty) //Automatic
                            {
                                //First Determine what layers there are
                                if (this.thisProperties.LayerPictures != null)
                                {
                                    // Layout follows the first picture not marked as background;
                                    // its alignment and size decide where the text boxes go.
                                    LPicture p = this.thisProperties.LayerPictures.Find(delegate(LPicture pic) { return !pic.IsBackground; });

                                    if (mgT.TextBoxType == LTextType.MAIN)
                                    {
                                        switch (p.Alignment)
                                        {
                                            case LAlignment.LEFT:
                                                // With a left picture the text starts past it. In a
                                                // 200x40 control with a 24-pixel picture, the box is
                                                // (34, 1, 161, 38) for a single label, or 19 high
                                                // when other labels share the lower half.
                                                if (this.thisProperties.LayerTexts.Count == 1) //Just 1 label
                                                    drawRect = new Rectangle(p.Size.Width + 2 * xPadding, yPadding,
                                                         this.ClientSize.Width - p.Size.Width - 3 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                                else
                                                    drawRect = new Rectangle(p.Size.Width + 2 * xPadding, yPadding,
                                                        this.ClientSize.Width - p.Size.Width - 3 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.RIGHT:
                                                // With a right picture the text starts at the left
                                                // padding and stops short of the picture by the same
                                                // width rule as the left case.
                                                if (this.thisProperties.LayerTexts.Count == 1) //Just 1 label
                                                    drawRect = new Rectangle(xPadding, xPadding,
                                                         this.ClientSize.Width - p.Size.Width - 3 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                                else
                                                    drawRect = new Rectangle(xPadding, yPadding,
                                                        this.ClientSize.Width - p.Size.Width - 3 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.TOP:
                                                // A top picture pushes the text box below it,
                                                // leaving 3 * yPadding of vertical margin in total.
                                                drawRect = new Rectangle(xPadding, p.Size.Height + 2 * yPadding,
                                                     this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - p.Size.Height - 3 * yPadding);
                                                break;
                                            case LAlignment.BOTTOM:
                                                // A bottom picture keeps the text at the top with
                                                // the picture height removed from the box.
                                                drawRect = new Rectangle(xPadding, yPadding,
                                                     this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - p.Size.Height - 3 * yPadding);
                                                break;
                                            default:
                                                drawRect = new Rectangle(xPadding, yPadding,
                                                     this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                                break;
                                        }
                                    }
                                    else if (mgT.TextBoxType == LTextType.SUB1)
                                    {
                                        // SUB1 takes the full lower row on its own, or only its
                                        // left half when a SUB2 entry exists to take the right
                                        // half.
                                        bool trueFlag = this.thisProperties.LayerTexts.Exists(delegate(LText t) { return t.TextBoxType == LTextType.SUB2; });

                                        switch (p.Alignment)
                                        {
                                            case LAlignment.LEFT:
                                                // In the 200x40 example SUB1 becomes (34, 20, 161,
                                                // 19) alone, or (34, 20, 80, 19) beside SUB2.
                                                if (!trueFlag)
                                                    drawRect = new Rectangle(p.Size.Width + 2 * xPadding, this.ClientSize.Height / 2,
                                                        this.ClientSize.Width - p.Size.Width - 3 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                else
                                                    drawRect = new Rectangle(p.Size.Width + 2 * xPadding, this.ClientSize.Height / 2,
                                                        (this.ClientSize.Width - p.Size.Width - 3 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.RIGHT:
                                                if (!trueFlag)
                                                    drawRect = new Rectangle(xPadding, this.ClientSize.Height / 2,
                                                        this.ClientSize.Width - p.Size.Width - 3 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                else
                                                    drawRect = new Rectangle(xPadding, this.ClientSize.Height / 2,
                                                        (this.ClientSize.Width - p.Size.Width - 3 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.TOP:
                                                drawRect = new Rectangle(xPadding, p.Size.Height + 2 * yPadding,
                                                     this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - p.Size.Height - 3 * yPadding);
                                                break;
                                            case LAlignment.BOTTOM:
                                                drawRect = new Rectangle(xPadding, yPadding,
                                                     this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - p.Size.Height - 3 * yPadding);
                                                break;
                                            default:
                                                drawRect = new Rectangle(xPadding, yPadding,
                                                     this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                                break;
                                        }
                                    }
                                    else if (mgT.TextBoxType == LTextType.SUB2)
                                    {
                                        switch (p.Alignment)
                                        {
                                            case LAlignment.LEFT:
                                                // SUB2 starts where a halved SUB1 ends: (200 + 24 +
                                                // 5) / 2 = 114, matching 34 + 80, and it gets the
                                                // same width of 80.
                                                drawRect = new Rectangle((this.ClientSize.Width + p.Size.Width + xPadding) / 2, this.ClientSize.Height / 2,
                                                    (this.ClientSize.Width - p.Size.Width - 3 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.RIGHT:
                                                drawRect = new Rectangle((this.ClientSize.Width - p.Size.Width - xPadding) / 2, this.ClientSize.Height / 2,
                                                    (this.ClientSize.Width - p.Size.Width - 3 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.TOP:
                                                drawRect = new Rectangle(xPadding, p.Size.Height + 2 * yPadding,
                                                     this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - p.Size.Height - 3 * yPadding);
                                                break;
                                            case LAlignment.BOTTOM:
                                                drawRect = new Rectangle(xPadding, yPadding,
                                                     this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - p.Size.Height - 3 * yPadding);
                                                break;
                                            default:
                                                drawRect = new Rectangle(xPadding, yPadding,
                                                     this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                                break;
                                        }
                                    }
                                }
                                else //Just TEXT Layer
                                {
                                    // Without pictures the boxes use only the paddings; MAIN spans
                                    // the full width, on the whole height or on the upper half.
                                    if (mgT.TextBoxType == LTextType.MAIN)
                                    {
                                        if (this.thisProperties.LayerTexts.Count == 1) //Just 1 label
                                            drawRect = new Rectangle(xPadding, yPadding,
                                                               this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                        else
                                            drawRect = new Rectangle(xPadding, yPadding,
                                                this.ClientSize.Width - 2 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                    }
                                    else if (mgT.TextBoxType == LTextType.SUB1)
                                    {
                                        bool trueFlag = this.thisProperties.LayerTexts.Exists(delegate(LText t) { return t.TextBoxType == LTextType.SUB2; });

                                        if (!trueFlag)
                                            drawRect = new Rectangle(xPadding, this.ClientSize.Height / 2,
                                                this.ClientSize.Width - 2 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                        else
                                            drawRect = new Rectangle(xPadding, this.ClientSize.Height / 2,
                                                (this.ClientSize.Width - 2 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);                                     
                                    }
                                    else if (mgT.TextBoxType == LTextType.SUB2)
                                    {
                                        // SUB2 starts at the horizontal midpoint of the lower
                                        // half, next to a halved SUB1.
                                        drawRect = new Rectangle(this.ClientSize.Width / 2, this.ClientSize.Height / 2,
                                                (this.ClientSize.Width - 2 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);
                                    }
                                }
                            }
                            else
                            {
                                // An explicit TextBoxSize places the text at its own Location with
                                // that size and ignores pictures and entry type.
                                drawRect = new Rectangle(mgT.Location.X, mgT.Location.Y,mgT.TextBoxSize.Width,mgT.TextBoxSize.Height);
                            }

                            // Wraps manually by measuring a growing line one character at a time;
                            // a newline is inserted when the line reaches the box width. The
                            // wrapped string is then drawn in the box with the entry's
                            // StringFormat.
                            char[] pchar = mgT.Text.ToCharArray();
                            string strMeasureString = "";
                            string strString = "";

                            for (int i = 0; i < pchar.Length; i++)
                            {
                                strMeasureString = strMeasureString + pchar[i];
                                // A line stays pending while it is narrower than the box; it is
                                // only added to the output once the last character is reached or
                                // when it overflows.
                                if (bitmapGraphics.MeasureString(strMeasureString, mgT.Font).Width < drawRect.Width)
                                {
                                    if (i == pchar.Length - 1)
                                        strString += strMeasureString;
                                }
                                else
                                {
                                    // On overflow the line is broken after its last space if it
                                    // has one; otherwise the last character is pushed to the next
                                    // line.
                                    int position = strMeasureString.LastIndexOf(' ');

                                    if (position < 0)
                                    {
                                        // A single character wider than the box stays on its own
                                        // line; this keeps the loop moving instead of retrying the
                                        // same character forever.
                                        if (strMeasureString.Length > 1)
                                        {
                                            strMeasureString = strMeasureString.Remove(strMeasureString.Length - 1, 1);
                                            i--;
                                        }
                                    }
                                    else
                                    {
                                        // Moves the index back so the characters after the space
                                        // are read again. With "ab cd" overflowing at "ab c" (i =
                                        // 3, space at 2), i becomes 2, the line becomes "ab ", and
                                        // the next line starts at 'c'.
                                        i = i - (strMeasureString.Length - position - 1);
                                        strMeasureString = strMeasureString.Remove(position + 1, strMeasureString.Length - position - 1);
                                    }

                                    // The newline ends the line for DrawString, and the measured
                                    // line resets so the next characters start a fresh width
                                    // count.
                                    strMeasureString = strMeasureString + "\n";
                                    strString += strMeasureString;
                                    strMeasureString = "";
                                }
                            }

                            SolidBrush br = new SolidBrush(mgT.Color);

                            try
                            {
                                bitmapGraphics.DrawString(strString, mgT.Font, br, drawRect, mgT.Alignment);
                            }

                            finally
                            {
                                if (br != null) br.Dispose();
                            }
                        }
                    }
                }

                bitmapGraphics.Dispose();

            }
            catch (Exception ex)
            {
                HandleException.Process("UIButtonLayer.cs - DrawString() - (" + base.Name + "): " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
        }

    

        /// <summary>
        /// Only stores the given name as the control's name.
        /// </summary>
        public void RegisterEvent(string cName, string cFormName)
        {
            base.Name = cName;
        }

        /// <summary>
        /// Uses the broker singleton to drop the publication keyed by EventString; the event field
        /// is passed by ref so the broker can change this layer's delegate.
        /// </summary>
        public void UnRegisterEvents(string cFormName)
        {
            CEventBroker.getInstance().RemovePublication(EventString, this, ref UIButton_Click);
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Each channel is drawn from 0 to 254 because the upper bound of Random.Next is exclusive;
        /// a new Random is created on every call.
        /// </summary>
        Color CreateRandomColor()
        {
            Random rd = new Random();
            Color c = Color.FromArgb(rd.Next(255), rd.Next(255), rd.Next(255));
            return c;
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Position of this item in its list, set by the list-item constructor.
        /// </summary>
        public int Index
        {
            get
            {
                return this.index; ;
            }

            set
            {
                this.index = value;
            }
        }

        public string EventString { get { return this.strData; } }

        /// <summary>
        /// Set to true by the list-item constructor and to false by the standalone constructor.
        /// </summary>
        public bool DrawDivider
        {
            get
            {
                return this.drawDivider;
            }

            set
            {
                this.drawDivider = value;
            }
        }



        #endregion

        #region Overriden Event Handlers
        /// <summary>
        /// Adds nothing to the base handling; mouse-down processing stays in UIBase.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
        }
        #endregion
    }
}
