/*
 * Renders a title panel or a list-item panel as one composed bitmap and caches it as the control's
 * BackgroundImage, so later paints skip the work while that image is set. A constructor first
 * fills a UITitleLayerProperties object with the border, fill, pictures and text boxes, and every
 * drawing method reads from it. UIBeginPaint then passes a single bitmap by reference through
 * PaintBackground, FastDraw or SlowDraw (which builds its layer with Draw), the picture
 * compositing step and DrawString, in that order. Finally it copies the result to the screen and
 * into the cache. Dispose releases that cached image and drops the properties object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Agilent.Instrumentation.Framework.Core.UIImaging;
using Agilent.Instrumentation.Framework.Core.UIImagingFactory;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Core.UI.UITitleLayer
{
    using Logger = Agilent.Instrumentation.Framework.Core.Exceptions.Logger;
    /// <summary>
    /// Panel control built on UIBase. All drawing happens in UIBeginPaint, and a non-null
    /// BackgroundImage means the panel has already been composed.
    /// </summary>
    internal class UITitleLayer : UIBase
    {
        #region Variables

        private bool isMouseDown = false;
        /// <summary>
        /// Width of a flat band filled with the start color before the gradient begins, along the
        /// fill direction. Both FastDraw and Draw shrink the gradient rectangle by this value and
        /// by endOffsetValue.
        /// </summary>
        private int startOffsetValue;
        /// <summary>
        /// Width of the flat band filled with the end color after the gradient ends. Example:
        /// client width 200 with offsets 10 and 20 gives a gradient from x=10 that is 170 wide, and
        /// an end band at x=180 that is 20 wide.
        /// </summary>
        private int endOffsetValue;
        /// <summary>
        /// Inset in pixels from the panel edges; picture placement and every automatic text
        /// rectangle in DrawString use it, with yPadding for the vertical axis.
        /// </summary>
        private int xPadding = 5;
        private int yPadding = 5;
        /// <summary>
        /// Backing value for EventString, which UnRegisterEvents uses as the key when removing the
        /// publication.
        /// </summary>
        private string strData = "";
        /// <summary>
        /// Layout and paint description read by every drawing method; a constructor sets it and
        /// Dispose clears it.
        /// </summary>
        private UITitleLayerProperties thisProperties;
        private Point mouseDownPoint;
        private bool isSelected;
        private int index; // the index of item in list;
        private bool drawDivider; // flag indicating whether item shows divider

        #endregion
        #region events
        /// <summary>
        /// Handed by reference to the event broker in UnRegisterEvents so that the publication for
        /// this panel can be removed.
        /// </summary>
        public event EventHandler UIButton_Click;
        #endregion
        #region Properties
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        /// <summary>
        /// Read-only; nothing in this class assigns strData after its initial empty value.
        /// </summary>
        public string EventString
        {
            get
            {
                return strData;
            }
        }

        /// <summary>
        /// Set to false by the title constructors and to true by the list-item constructor; this
        /// class itself only stores the flag.
        /// </summary>
        public bool DrawDivider
        {
            get
            {
                return drawDivider;
            }
            set
            {
                drawDivider = value;
            }
        }
        #endregion

        #region Contructor

        /// <summary>
        /// Uses the caller's properties object as it is, keeping a reference rather than a copy.
        /// Later changes to prop therefore appear only in a paint that rebuilds the image, which
        /// happens while BackgroundImage is null.
        /// </summary>
        public UITitleLayer(string Title, string ImagePath, UITitleLayerProperties prop)
            : base(null)
        {
            this.isStandAloneComponent = true;
            DrawDivider = false;
            this.Location = new Point(0, 0);
            this.thisProperties = prop;
        }

        /// <summary>
        /// Builds a default title look: a rounded solid border, a grey solid fill and, when Title
        /// is given, one centred text box.
        /// </summary>
        public UITitleLayer(string Title, string ImagePath, Size Size)
            : base(null)
        {
            this.isStandAloneComponent = true;
            DrawDivider = false;
            this.Size = Size;
            this.Location = new Point(0, 0);

            thisProperties = new UITitleLayerProperties();
            thisProperties.LayerTexts = new System.Collections.Generic.List<LText>();
            // With a null title LayerTexts stays empty, and DrawString then draws no text.
            if (Title != null)
            {
                LText text = new LText();
                text.Text = Title;
                // Center horizontally and Far vertically put the title at the bottom middle of its
                // text rectangle.
                text.Alignment.Alignment = StringAlignment.Center;
                text.Alignment.LineAlignment = StringAlignment.Far;
                text.Color = Color.FromArgb(254, 215, 0);
                text.Font = new Font("Tahoma", 14, FontStyle.Regular);
                thisProperties.LayerTexts.Add(text);
            }

            thisProperties.LayerBorder = new LBorder();
            thisProperties.LayerBorder.Style = LBorderStyle.BORDER_SOLID;
            thisProperties.LayerBorder.IsRounded = true;

            thisProperties.LayerFill = new LFill();
            thisProperties.LayerFill.Style = LFillStyle.FILL_SOLID;
            thisProperties.LayerFill.SolidColor = Color.FromArgb(127, 127, 127);
            // Int32.Parse with HexNumber turns the eight-digit ARGB string into the packed int
            // that Color.FromArgb expects, even when the top bit makes it negative. Only a
            // gradient fill reads EndColor, while this constructor selects a solid fill.
            thisProperties.LayerFill.EndColor = Color.FromArgb(Int32.Parse("FF488AC7", System.Globalization.NumberStyles.HexNumber));
        }

        /// <summary>
        /// Builds a list row: fixed height, no border, a fill in the current BackColor, and one
        /// picture at the left.
        /// </summary>
        public UITitleLayer(int index, int ItemHeight, System.Drawing.Color TextColor, System.Drawing.Font TextFont, System.Drawing.StringFormat TextFormat)
            : base(null)
        {
            this.isStandAloneComponent = false;
            DrawDivider = true;
            this.Index = index;
            this.Height = ItemHeight;
            this.thisProperties = new UITitleLayerProperties();
            thisProperties.LayerTexts = new System.Collections.Generic.List<LText>();

            thisProperties.LayerBorder = new LBorder();
            thisProperties.LayerBorder.Style = LBorderStyle.BORDER_NONE;

            thisProperties.LayerFill = new LFill();
            // Copies BackColor at construction time, so a later change of BackColor does not
            // change the fill.
            thisProperties.LayerFill.SolidColor = this.BackColor;

            thisProperties.LayerPictures = new System.Collections.Generic.List<LPicture>();
            // HasLocation false lets UIBeginPaint compute the picture's position, and the LEFT
            // alignment makes DrawString place text to the right of the picture.
            LPicture _picture = new LPicture();
            _picture.Alignment = LAlignment.LEFT;
            _picture.HasLocation = false;
            thisProperties.LayerPictures.Add(_picture);
        }

        /// <summary>
        /// Sets only the control name and leaves the properties object unset.
        /// </summary>
        public UITitleLayer(string cName)
            : base(null)
        {
            this.Name = cName;
        }
        #endregion

        #region UIBase
        /// <summary>
        /// Forwards base disposal to the parameterless Dispose declared below, which releases the
        /// cached background image.
        /// </summary>
        protected override void UIBaseDisposing()
        {
            this.Dispose();
        }

        protected override void UIBaseSelected(object sender)
        {
            base.UIBaseSelected(sender);
        }

        /// <summary>
        /// this method will be called at when a button is alredy drawn in a thread safe way.
        /// its child classes should overwrite this to do some touching ups if required.
        /// i.e add some image in screen which is not outside the button topology..only that can be done\
        /// outside a thread safe way.
        /// </summary>
        public override void UIFinalizePaint()
        {
            base.UIFinalizePaint();
        }

        /// <summary>
        /// called from the base when a button is pressed which behaves similar to Mouse Up.
        /// We don't want the play button to change position when clicked
        /// </summary>
        protected override void UIBaseClicked()
        {
        }

        public override void RaiseRemoteAccessAction()
        {
        }
        #endregion

        #region Paint Methods
        /// <summary>
        /// Builds the panel image once and then reuses it. Pictures are sized and placed first,
        /// then the background, fill and border, pictures and text are layered into one bitmap.
        /// That bitmap is shown and kept as BackgroundImage.
        /// </summary>
        protected override void UIBeginPaint(PaintEventArgs e)
        {
            try
            {
                //preseve pictures location and size unchanged when window move or resize.
                if (this.thisProperties.LayerPictures != null)
                {
                    // Every paint reloads each picture from its Path and clamps it to the client
                    // area before any layout happens, so DrawString and the compositing step see
                    // the clamped sizes.
                    foreach (LPicture _picture in this.thisProperties.LayerPictures)
                    {
                        _picture.Image = UIImagingFactory.UIImagingFactory.CreateFromFile(_picture.Path);
                        // Only the dimensions that overflow are clamped. Example: a 250x30 picture
                        // in a 200x40 panel becomes 200x30, and a 250x60 one becomes 200x40.
                        if (_picture.Size.Width > this.ClientSize.Width || _picture.Size.Height > this.ClientSize.Height)
                        {
                            if (_picture.Size.Width > this.ClientSize.Width && _picture.Size.Height > this.ClientSize.Height)
                                _picture.Size = new Size(this.ClientSize.Width, this.ClientSize.Height);
                            else if (_picture.Size.Width > this.ClientSize.Width)
                                _picture.Size = new Size(this.ClientSize.Width, _picture.Size.Height);
                            else if (_picture.Size.Height > this.ClientSize.Height)
                                _picture.Size = new Size(_picture.Size.Width, this.ClientSize.Height);
                        }
                        // Pictures with HasLocation set keep their own position; the rest are
                        // placed by alignment. Example: a 32x32 LEFT picture in a 200x40 panel
                        // lands at (5, 4), and a RIGHT one lands at (163, 4).
                        if (!_picture.HasLocation)
                        {
                            switch (_picture.Alignment)
                            {
                                case LAlignment.LEFT:
                                    _picture.Location = new Point(xPadding, (this.ClientSize.Height - _picture.Size.Height) / 2);
                                    break;
                                case LAlignment.RIGHT:
                                    _picture.Location = new Point(this.ClientSize.Width - _picture.Size.Width - xPadding, (this.ClientSize.Height - _picture.Size.Height) / 2);
                                    break;
                                case LAlignment.TOP:
                                    _picture.Location = new Point((this.ClientSize.Width - _picture.Size.Width) / 2, yPadding);
                                    break;
                                case LAlignment.BOTTOM:
                                    _picture.Location = new Point((this.ClientSize.Width - _picture.Size.Width) / 2, this.ClientSize.Height - _picture.Size.Height - yPadding);
                                    break;
                                case LAlignment.CENTER:
                                    _picture.Location = new Point((this.ClientSize.Width - _picture.Size.Width) / 2, (this.ClientSize.Height - _picture.Size.Height) / 2);
                                    break;
                                default:
                                    _picture.Location = new Point((this.ClientSize.Width - _picture.Size.Width) / 2, (this.ClientSize.Height - _picture.Size.Height) / 2); //default is center
                                    break;
                            }
                        }
                    }
                }

                // A cached BackgroundImage skips the whole rebuild, so a change to properties or
                // size is not drawn while that image is set.
                if (this.BackgroundImage == null)
                {
                    Bitmap layerImage = null;
                    // On OutOfMemoryException the allocation is logged, pending finalizers are
                    // allowed to free native bitmap memory, and it is retried once. A second
                    // failure falls through to the outer catch. The same pattern repeats for every
                    // bitmap in this file.
                    try { layerImage = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb); }
                    catch (System.OutOfMemoryException)
                    {
                        Agilent.Instrumentation.Framework.Core.Exceptions.Logger.LogDebug("UITitleLayer.cs - OutOfMemoryException : layerImage");
                        System.GC.WaitForPendingFinalizers();
                        layerImage = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                    }
                    PaintBackground(ref layerImage);
                    // A fill transparency of 255 means fully opaque, so the shape is drawn
                    // straight onto the background. Any other value goes through SlowDraw, which
                    // alpha-blends a separately built layer.
                    if (this.thisProperties.LayerFill.Transparency == 255)
                    {
                        FastDraw(ref layerImage);
                    }
                    else
                    {
                        SlowDraw(false, ref layerImage);
                    }
                    // Pictures are drawn onto a scratch copy of the panel, where System.Drawing
                    // blends their alpha, and the copy is then blended over the panel.
                    if (this.thisProperties.LayerPictures != null && this.thisProperties.LayerPictures.Count > 0)
                    {
                        // Scratch copy of the panel that receives the pictures before being
                        // blended back.
                        Bitmap temp = null;
                        try { temp = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb); }
                        catch (System.OutOfMemoryException)
                        {
                            Logger.LogDebug("UITitleLayer.cs - OutOfMemoryException : temp");
                            System.GC.WaitForPendingFinalizers();
                            temp = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                        }
                        Graphics g1 = Graphics.FromImage(layerImage);
                        IntPtr hdc1 = g1.GetHdc();
                        Graphics g2 = Graphics.FromImage(temp);
                        IntPtr hdc2 = g2.GetHdc();
                        using (SolidBrush brush = new SolidBrush(Color.Black))
                        {
                            // Copies the composed panel into temp through its device context, so
                            // pictures drawn on hdc2 land over the existing fill and border.
                            using (Graphics gHdc = Graphics.FromHdc(hdc2)) gHdc.DrawImage(layerImage, 0, 0);
                        }
                        foreach (LPicture _picture in this.thisProperties.LayerPictures)
                        {
                            // Width and Height here hold the picture's right and bottom edges.
                            // Example: a 32x32 picture at (5, 4) gives Width 37 and Height 36.
                            Rectangle rect = new Rectangle(_picture.Location.X, _picture.Location.Y, _picture.Size.Width + _picture.Location.X, _picture.Size.Height + _picture.Location.Y);
                            _picture.Image.Draw(hdc2, ref rect, IntPtr.Zero);
                            ImageInfo PictureInfo;
                            _picture.Image.GetImageInfo(out PictureInfo);
                            // A 24bpp RGB picture carries no alpha channel, so its rectangle in
                            // temp is passed to AlphaBitmap with alpha 255. Otherwise the
                            // per-pixel blend below would treat those pixels by whatever alpha the
                            // buffer held.
                            if (PictureInfo.pixelFormat == PixelFormatID.PixelFormat24bppRGB)
                            {
                                HelperMethods.AlphaBitmap(ref temp, 255, new Rectangle(_picture.Location.X, _picture.Location.Y, _picture.Size.Width, _picture.Size.Height));
                            }
                        }
                        // Disabled panels turn the pictures grey as well, which matches the grey
                        // pen, brush and text used elsewhere.
                        if (!this.Enabled)
                            HelperMethods.ColorToGrayscale(ref temp, true, true);
                        // Source-over blending with per-pixel source alpha and full constant
                        // alpha, so temp's own alpha values decide how much of each pixel replaces
                        // layerImage.
                        BlendFunction bfunc;
                        bfunc.BlendOp = 0x00; //AC_SRC_OVER | AC_TRANSPARENT;
                        bfunc.BlendFlags = 0;
                        bfunc.SourceConstantAlpha = 255;
                        bfunc.AlphaFormat = 0x01; //used as AC_SRC_ALPHA:0x01 | AC_TRANSPARENT:0x002 in case of 32bpp
                        PlatformAPIs.AlphaBlend(layerImage, 0, 0, temp.Width, temp.Height, temp, 0, 0, temp.Width, temp.Height, bfunc);
                        // Both device contexts are released before the Graphics objects are
                        // disposed, and before layerImage is drawn with GDI+ again in DrawString.
                        g1.ReleaseHdc(hdc1);
                        g1.Dispose();
                        g2.ReleaseHdc(hdc2);
                        g2.Dispose();
                        temp.Dispose();
                        temp = null;
                    }
                    // Text is drawn after the pictures so it sits above them.
                    DrawString(ref layerImage);
                    // The image is placed using the panel's screen position as the destination.
                    DrawImage(layerImage, e.Graphics, this.PointToScreen(new Point(0, 0)));

                    // The cache gets its own copy because layerImage is disposed right after.
                    try { this.BackgroundImage = new Bitmap(layerImage); }
                    catch (System.OutOfMemoryException)
                    {
                        Logger.LogDebug("UITitleLayer.cs - OutOfMemoryException : base.BackgroundImage");
                        System.GC.WaitForPendingFinalizers();
                        this.BackgroundImage = new Bitmap(layerImage);
                    }
                    layerImage.Dispose();
                    layerImage = null;
                }
            }
            catch (Exception ex)
            {
                // Any failure is passed to HandleException. When it happens before the cache is
                // set, BackgroundImage stays null and the next paint tries again.
                HandleException.Process("UItitleLayer.cs - UIBeginPaint() : " + ex.Message);
            }
        }

        /// <summary>
        /// Draws an opaque border and fill straight into layerImage with GDI. For a gradient fill
        /// it renders the gradient into a new bitmap and copies the shape over it, replacing the
        /// caller's bitmap through the ref parameter.
        /// </summary>
        private void FastDraw(ref Bitmap layerImage)
        {
            try
            {
                Graphics g1 = Graphics.FromImage(layerImage);
                IntPtr hdc = g1.GetHdc();
                // A disabled panel uses grey for both the pen and the solid brush instead of the
                // configured colors.
                IntPtr pen = NativeMethods.CreatePen((int)thisProperties.LayerBorder.Style, thisProperties.LayerBorder.Width, HelperMethods.ColorToWin32(this.Enabled ? thisProperties.LayerBorder.Color : Color.Gray));
                IntPtr brush = NativeMethods.CreateSolidBrush(HelperMethods.ColorToWin32(this.Enabled ? thisProperties.LayerFill.SolidColor : Color.Gray));
                // The previously selected pen and brush are kept so they can be put back before
                // the new objects are deleted.
                IntPtr oldPen = NativeMethods.SelectObject(hdc, pen);
                IntPtr oldBrush = NativeMethods.SelectObject(hdc, brush);
                if (this.thisProperties.LayerBorder.IsRounded)
                {
                    // The shape is inset by half the pen width so that the whole stroke stays
                    // inside the bitmap. Example: width 2 on a 200x40 panel gives left and top 1,
                    // right and bottom 198 and 38, with 20x20 corner ellipses.
                    NativeMethods.RoundRect(hdc, this.thisProperties.LayerBorder.Width / 2, this.thisProperties.LayerBorder.Width / 2, layerImage.Width - this.thisProperties.LayerBorder.Width, layerImage.Height - this.thisProperties.LayerBorder.Width, 20, 20);
                }
                else
                {
                    NativeMethods.Rectangle(hdc, this.thisProperties.LayerBorder.Width / 2, this.thisProperties.LayerBorder.Width / 2, this.ClientSize.Width - this.thisProperties.LayerBorder.Width, this.ClientSize.Height - this.thisProperties.LayerBorder.Width);
                }
                // GDI objects must be deselected from the device context before DeleteObject, so
                // the originals are restored first.
                NativeMethods.SelectObject(hdc, oldPen);
                NativeMethods.SelectObject(hdc, oldBrush);
                NativeMethods.DeleteObject(pen);
                NativeMethods.DeleteObject(brush);
                g1.ReleaseHdc(hdc);
                g1.Dispose();

                // The shape just drawn was filled with SolidColor, and that color is used as the
                // transparent key below so the gradient shows through where the solid fill was.
                if (this.thisProperties.LayerFill.Style == LFillStyle.FILL_GRADIENT)
                {
                    Graphics gLayer = Graphics.FromImage(layerImage);
                    IntPtr _hdc = gLayer.GetHdc();
                    Bitmap gradientArea = null;
                    try { gradientArea = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb); }
                    catch (System.OutOfMemoryException)
                    {
                        Logger.LogDebug("UITitleLayer.cs - OutOfMemoryException : temp");
                        System.GC.WaitForPendingFinalizers();
                        gradientArea = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                    }
                    Graphics gGradientArea = Graphics.FromImage(gradientArea);
                    IntPtr hdcGradient = gGradientArea.GetHdc();
                    // The flat start band covers x from 0 for a left-to-right fill, and y from 0
                    // otherwise.
                    if (this.startOffsetValue > 0)
                    {
                        using (SolidBrush brushBorder = new SolidBrush(this.thisProperties.LayerFill.StartColor))
                        {
                            if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                            {
                                gGradientArea.FillRectangle(brushBorder, 0, 0, startOffsetValue, Height);
                            }
                            else
                            {
                                gGradientArea.FillRectangle(brushBorder, 0, 0, Width, startOffsetValue);
                            }
                        }
                    }
                    // The gradient occupies the client area minus both bands along the fill
                    // direction; the other axis keeps its full size.
                    Rectangle gradientRect = this.ClientRectangle;
                    if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                    {
                        gradientRect.X = startOffsetValue;
                        gradientRect.Width = gradientRect.Width - startOffsetValue - endOffsetValue;
                    }
                    else
                    {
                        gradientRect.Y = startOffsetValue;
                        gradientRect.Height = gradientRect.Height - startOffsetValue - endOffsetValue;
                    }
                    GradientFill.Fill(hdcGradient, gradientRect, this.thisProperties.LayerFill.StartColor, this.thisProperties.LayerFill.EndColor, this.thisProperties.LayerFill.Direction);
                    // The end band starts right where the gradient rectangle stops.
                    if (endOffsetValue > 0)
                    {
                        using (SolidBrush brushBorder = new SolidBrush(this.thisProperties.LayerFill.EndColor))
                        {
                            if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                            {
                                gGradientArea.FillRectangle(brushBorder, gradientRect.X + gradientRect.Width, 0, endOffsetValue, Height);
                            }
                            else
                            {
                                gGradientArea.FillRectangle(brushBorder, 0, gradientRect.Y + gradientRect.Height, Width, endOffsetValue);
                            }
                        }
                    }

                    // Grayscale is applied to the shape before the copy, so a disabled panel keeps
                    // the gradient in color only where the solid fill was keyed out.
                    if (!this.Enabled)
                    {
                        HelperMethods.ColorToGrayscale(ref layerImage, true);
                    }

                    // Copies layerImage onto the gradient bitmap with the solid fill color passed
                    // as the transparent key. Background and border pixels are copied, and the
                    // gradient stays where the fill was.
                    NativeMethods.TransparentImage(gradientArea, 0, 0, this.ClientSize.Width, this.ClientSize.Height, layerImage, 0, 0, this.ClientSize.Width, this.ClientSize.Height, (uint)HelperMethods.ColorToWin32(this.thisProperties.LayerFill.SolidColor));

                    gGradientArea.ReleaseHdc(hdcGradient);
                    gGradientArea.Dispose();

                    gLayer.ReleaseHdc(_hdc);
                    gLayer.Dispose();

                    // The original bitmap is disposed and replaced by the gradient bitmap, so the
                    // caller continues with the combined image.
                    layerImage.Dispose();
                    layerImage = gradientArea;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("UItitleLayer.cs - FastDraw() : " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a fill layer with an alpha channel. The shape is drawn into a Fuchsia-backed mask
        /// with a White interior, the fill (solid or gradient) is painted into layerImage, and the
        /// mask is copied over it with White as the key. Fuchsia pixels are then made transparent.
        /// When pressed is true, the gradient colors are swapped.
        /// </summary>
        private void Draw(bool pressed, ref Bitmap layerImage)
        {
            try
            {
                Bitmap RoundedRectImage = null;
                try { RoundedRectImage = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb); }
                catch (System.OutOfMemoryException)
                {
                    Agilent.Instrumentation.Framework.Core.Exceptions.Logger.LogDebug("UITitleLayer.cs - OutOfMemoryException : RoundedRectImage");
                    System.GC.WaitForPendingFinalizers();
                    RoundedRectImage = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                }
                Graphics g = Graphics.FromImage(RoundedRectImage);
                IntPtr hdc = g.GetHdc();
                // Fuchsia marks everything outside the shape so that those pixels can be given
                // zero alpha at the end.
                using (Graphics gHdc = Graphics.FromHdc(hdc)) gHdc.Clear(Color.Fuchsia);

                IntPtr pen = NativeMethods.CreatePen((int)thisProperties.LayerBorder.Style, thisProperties.LayerBorder.Width, HelperMethods.ColorToWin32(this.Enabled ? thisProperties.LayerBorder.Color : Color.Gray));
                // The interior is painted White only to serve as the transparent key in the
                // TransparentImage call below; the real fill comes from layerImage.
                IntPtr brush = NativeMethods.CreateSolidBrush(HelperMethods.ColorToWin32(Color.White));
                IntPtr oldPen = NativeMethods.SelectObject(hdc, pen);
                IntPtr oldBrush = NativeMethods.SelectObject(hdc, brush);
                if (this.thisProperties.LayerBorder.IsRounded)
                {
                    NativeMethods.RoundRect(hdc, this.thisProperties.LayerBorder.Width / 2, this.thisProperties.LayerBorder.Width / 2, RoundedRectImage.Width - this.thisProperties.LayerBorder.Width, RoundedRectImage.Height - this.thisProperties.LayerBorder.Width, 20, 20);
                }
                else
                {
                    NativeMethods.Rectangle(hdc, this.thisProperties.LayerBorder.Width / 2, this.thisProperties.LayerBorder.Width / 2, this.ClientSize.Width - this.thisProperties.LayerBorder.Width, this.ClientSize.Height - this.thisProperties.LayerBorder.Width);
                }
                NativeMethods.SelectObject(hdc, oldPen);
                NativeMethods.SelectObject(hdc, oldBrush);
                NativeMethods.DeleteObject(pen);
                NativeMethods.DeleteObject(brush);

                HelperMethods.AdjustTransparency(ref RoundedRectImage, 255, false);

                Graphics gLayer = Graphics.FromImage(layerImage);
                IntPtr hdc1 = gLayer.GetHdc();

                if (this.thisProperties.LayerFill.Style == LFillStyle.FILL_GRADIENT)
                {
                    if (this.startOffsetValue > 0)
                    {
                        // When pressed, the start band takes EndColor, mirroring the swapped
                        // gradient.
                        using (SolidBrush brushBorder = new SolidBrush(pressed ? this.thisProperties.LayerFill.EndColor : this.thisProperties.LayerFill.StartColor))
                        {
                            if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                            {
                                gLayer.FillRectangle(brushBorder, 0, 0, startOffsetValue, Height);
                            }
                            else
                            {
                                gLayer.FillRectangle(brushBorder, 0, 0, Width, startOffsetValue);
                            }
                        }
                    }
                    Rectangle gradientRect = this.ClientRectangle;
                    if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                    {
                        gradientRect.X = startOffsetValue;
                        gradientRect.Width = gradientRect.Width - startOffsetValue - endOffsetValue;
                    }
                    else
                    {
                        gradientRect.Y = startOffsetValue;
                        gradientRect.Height = gradientRect.Height - startOffsetValue - endOffsetValue;
                    }
                    // Pressed swaps the start and end colors, so the gradient runs the other way.
                    GradientFill.Fill(hdc1, gradientRect, pressed ? this.thisProperties.LayerFill.EndColor : this.thisProperties.LayerFill.StartColor, pressed ? this.thisProperties.LayerFill.StartColor : this.thisProperties.LayerFill.EndColor, this.thisProperties.LayerFill.Direction);
                    if (endOffsetValue > 0)
                    {
                        using (SolidBrush brushBorder = new SolidBrush(pressed ? this.thisProperties.LayerFill.StartColor : this.thisProperties.LayerFill.EndColor))
                        {
                            if (this.thisProperties.LayerFill.Direction == GradientFill.FillDirection.LeftToRight)
                            {
                                gLayer.FillRectangle(brushBorder, gradientRect.X + gradientRect.Width, 0, endOffsetValue, Height);
                            }
                            else
                            {
                                gLayer.FillRectangle(brushBorder, 0, gradientRect.Y + gradientRect.Height, Width, endOffsetValue);
                            }
                        }
                    }
                }
                else
                {
                    // A non-gradient fill covers the whole client rectangle; the mask copy below
                    // trims it to the shape.
                    using (SolidBrush brushFill = new SolidBrush(this.thisProperties.LayerFill.SolidColor))
                    {
                        using (Graphics gHdc = Graphics.FromHdc(hdc1)) gHdc.FillRectangle(brushFill, this.ClientRectangle);
                    }
                }

                if (!this.Enabled)
                {
                    HelperMethods.ColorToGrayscale(ref layerImage, false);
                }
                // Applies the configured fill transparency to the fill before the border and the
                // outside are laid over it.
                HelperMethods.AdjustTransparency(ref layerImage, thisProperties.LayerFill.Transparency, true);
                // Copies the mask onto layerImage with White as the key: the interior keeps the
                // fill, and the border and the Fuchsia outside are copied across.
                NativeMethods.TransparentImage(layerImage, 0, 0, this.ClientSize.Width, this.ClientSize.Height, RoundedRectImage, 0, 0, this.ClientSize.Width, this.ClientSize.Height, (uint)HelperMethods.ColorToWin32(Color.White));
                // Fuchsia pixels, which lie outside the shape, get alpha 0 so they vanish in
                // SlowDraw's alpha blend.
                HelperMethods.AdjustTransparency(ref layerImage, 0, Color.Fuchsia);

                g.ReleaseHdc(hdc);
                g.Dispose();
                gLayer.ReleaseHdc(hdc1);
                gLayer.Dispose();

                RoundedRectImage.Dispose();
                RoundedRectImage = null;
            }
            catch (Exception ex)
            {
                HandleException.Process("UItitleLayer.cs - Draw() : " + ex.Message);
            }
        }

        /// <summary>
        /// Semi-transparent path: Draw builds the layer in a back buffer, which is then
        /// alpha-blended over the background already in layerImage. Here it is only called with
        /// pressed false.
        /// </summary>
        private void SlowDraw(bool pressed, ref Bitmap layerImage)
        {
            try
            {
                Bitmap backBuffer = null;
                try { backBuffer = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb); }
                catch (System.OutOfMemoryException)
                {
                    Agilent.Instrumentation.Framework.Core.Exceptions.Logger.LogDebug("UIButtonLayer.cs - OutOfMemoryException : backBuffer");
                    System.GC.WaitForPendingFinalizers();
                    backBuffer = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                }
                Draw(pressed, ref backBuffer);
                Graphics g1 = Graphics.FromImage(layerImage);
                Graphics g2 = Graphics.FromImage(backBuffer);
                IntPtr hdc1 = g1.GetHdc();
                IntPtr hdc2 = g2.GetHdc();
                BlendFunction blender;
                blender.BlendOp = 0x00; //AC_SRC_OVER | AC_TRANSPARENT;
                blender.BlendFlags = 0;
                blender.SourceConstantAlpha = 255;
                blender.AlphaFormat = 0x01; //used as AC_SRC_ALPHA:0x01 | AC_TRANSPARENT:0x002 in case of 32bpp
                // Per-pixel source alpha lets the transparent outside and the partly transparent
                // fill reveal the parent background underneath.
                PlatformAPIs.AlphaBlend(layerImage, 0, 0, layerImage.Width, layerImage.Height, backBuffer, 0, 0, backBuffer.Width, backBuffer.Height, blender);
                g1.ReleaseHdc(hdc1);
                g1.Dispose();
                g2.ReleaseHdc(hdc2);
                g2.Dispose();
                backBuffer.Dispose();
                backBuffer = null;
            }
            catch (Exception ex)
            {
                HandleException.Process("UItitleLayer.cs - SlowDraw() : " + ex.Message);
            }
        }

        /// <summary>
        /// Fills the buffer with what lies behind the panel, either the grandparent's background
        /// image or the parent's back color, so transparent parts of the panel look see-through.
        /// </summary>
        private void PaintBackground(ref Bitmap backBuffer)
        {

            try
            {
                Graphics g = Graphics.FromImage(backBuffer);
                //if the parent uiform supports Image background then absorb the transperency..by overlapping the bg image

                IControlBackground _cBackground = this.Parent.Parent as IControlBackground;
                if (_cBackground == null)
                {
                    g.Clear(this.Parent.BackColor);
                }
                else
                {
                    if (_cBackground.BackgroundImage != null)
                    {
                        //why this strange stuff has been added ?
                        //optimization issue . original issue was that during double buffring the back buffer
                        //was taken by this() position as the origin. that would produce visual disturbances.
                        Point _ownLocation = this.PointToScreen(new Point(0, 0));
                        // The grandparent image is drawn at the negative of the panel's screen
                        // position. Example: a panel at screen point (120, 50) draws it at (-120,
                        // -50), so the image pixel at (120, 50) lands at the buffer's top-left.
                        Point _dropLocation = new Point(-1 * _ownLocation.X, -1 * _ownLocation.Y);
                        g.DrawImage(_cBackground.BackgroundImage, _dropLocation.X, _dropLocation.Y);
                    }
                    else
                    {
                        g.Clear(this.Parent.BackColor);
                    }
                }
                g.Dispose();
            }
            catch (Exception ex)
            {
                HandleException.Process("UItitleLayer.cs - PaintBackground() : " + ex.Message);
            }
        }

        /// <summary>
        /// Draws each text box into the bitmap. Its rectangle is either given explicitly or derived
        /// from the text's role (MAIN, SUB1, SUB2) and the first non-background picture's
        /// alignment. Multiline text is wrapped, and single-line text that is too wide is shortened
        /// with an ellipsis in the middle.
        /// </summary>
        private void DrawString(ref Bitmap bitmap)
        {
            try
            {
                Graphics g = Graphics.FromImage(bitmap);
                if (this.thisProperties.LayerTexts != null && this.thisProperties.LayerTexts.Count > 0)
                {
                    Rectangle textRect = new Rectangle();
                    foreach (LText _text in this.thisProperties.LayerTexts)
                    {
                        // Entries with null Text are skipped and leave textRect unchanged.
                        if (_text.Text != null)
                        {
                            // An empty TextBoxSize selects automatic layout; otherwise the text
                            // uses its own Location and TextBoxSize.
                            if (_text.TextBoxSize.IsEmpty)
                            {

                                if (this.thisProperties.LayerPictures != null)
                                {
                                    // The first picture that is not a background image decides
                                    // where the text goes.
                                    LPicture _picture = this.thisProperties.LayerPictures.Find(delegate(LPicture p) { return !p.IsBackground; });
                                    // MAIN takes the full height when it is the only text and the
                                    // top half otherwise. Example: a 200x40 panel with a 32-wide
                                    // LEFT picture gives (42, 5, 153, 30) for a single text, or a
                                    // height of 15 when other texts exist.
                                    if (_text.TextBoxType == LTextType.MAIN)
                                    {
                                        switch (_picture.Alignment)
                                        {
                                            case LAlignment.LEFT:
                                                if (this.thisProperties.LayerTexts.Count == 1)
                                                    textRect = new Rectangle(_picture.Size.Width + 2 * xPadding, yPadding, this.ClientSize.Width - _picture.Size.Width - 3 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                                else
                                                    textRect = new Rectangle(_picture.Size.Width + 2 * xPadding, yPadding, this.ClientSize.Width - _picture.Size.Width - 3 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.RIGHT:
                                                if (this.thisProperties.LayerTexts.Count == 1)
                                                    textRect = new Rectangle(xPadding, xPadding, this.ClientSize.Width - _picture.Size.Width - 3 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                                else
                                                    textRect = new Rectangle(xPadding, yPadding, this.ClientSize.Width - _picture.Size.Width - 3 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.TOP:
                                                textRect = new Rectangle(xPadding, _picture.Size.Height + 2 * yPadding, this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - _picture.Size.Height - 3 * yPadding);
                                                break;
                                            case LAlignment.BOTTOM:
                                                textRect = new Rectangle(xPadding, yPadding, this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - _picture.Size.Height - 3 * yPadding);
                                                break;
                                            default:
                                                textRect = new Rectangle(xPadding, yPadding, this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                                break;
                                        }
                                    }
                                    else if (_text.TextBoxType == LTextType.SUB1)
                                    {
                                        // SUB1 sits in the lower half from y = Height/2 and is
                                        // half as wide when a SUB2 exists to share the row.
                                        bool isExist = this.thisProperties.LayerTexts.Exists(delegate(LText p) { return p.TextBoxType == LTextType.SUB2; });
                                        switch (_picture.Alignment)
                                        {
                                            case LAlignment.LEFT:
                                                if (!isExist)
                                                    textRect = new Rectangle(_picture.Size.Width + 2 * xPadding, this.ClientSize.Height / 2, this.ClientSize.Width - _picture.Size.Width - 3 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                else
                                                    textRect = new Rectangle(_picture.Size.Width + 2 * xPadding, this.ClientSize.Height / 2, (this.ClientSize.Width - _picture.Size.Width - 3 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.RIGHT:
                                                if (!isExist)
                                                    textRect = new Rectangle(xPadding, this.ClientSize.Height / 2, this.ClientSize.Width - _picture.Size.Width - 3 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                else
                                                    textRect = new Rectangle(xPadding, this.ClientSize.Height / 2, (this.ClientSize.Width - _picture.Size.Width - 3 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.TOP:
                                                textRect = new Rectangle(xPadding, _picture.Size.Height + 2 * yPadding, this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - _picture.Size.Height - 3 * yPadding);
                                                break;
                                            case LAlignment.BOTTOM:
                                                textRect = new Rectangle(xPadding, yPadding, this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - _picture.Size.Height - 3 * yPadding);
                                                break;
                                            default:
                                                textRect = new Rectangle(xPadding, yPadding, this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                                break;
                                        }
                                    }
                                    else if (_text.TextBoxType == LTextType.SUB2)
                                    {
                                        // SUB2 fills the right half of the lower row. Example:
                                        // 200x40 with a 32-wide LEFT picture gives x =
                                        // (200+32+5)/2 = 118 and width 153/2 = 76, so it starts
                                        // where a shared SUB1 (x 42, width 76) ends.
                                        switch (_picture.Alignment)
                                        {
                                            case LAlignment.LEFT:
                                                textRect = new Rectangle((this.ClientSize.Width + _picture.Size.Width + xPadding) / 2, this.ClientSize.Height / 2, (this.ClientSize.Width - _picture.Size.Width - 3 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.RIGHT:
                                                textRect = new Rectangle((this.ClientSize.Width - _picture.Size.Width - xPadding) / 2, this.ClientSize.Height / 2, (this.ClientSize.Width - _picture.Size.Width - 3 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);
                                                break;
                                            case LAlignment.TOP:
                                                textRect = new Rectangle(xPadding, _picture.Size.Height + 2 * yPadding, this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - _picture.Size.Height - 3 * yPadding);
                                                break;
                                            case LAlignment.BOTTOM:
                                                textRect = new Rectangle(xPadding, yPadding, this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - _picture.Size.Height - 3 * yPadding);
                                                break;
                                            default:
                                                textRect = new Rectangle(xPadding, yPadding, this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a picture list the same MAIN/SUB1/SUB2 split is used
                                    // across the full padded width.
                                    if (_text.TextBoxType == LTextType.MAIN)
                                    {
                                        if (this.thisProperties.LayerTexts.Count == 1)
                                            textRect = new Rectangle(xPadding, yPadding, this.ClientSize.Width - 2 * xPadding, this.ClientSize.Height - 2 * yPadding);
                                        else
                                            textRect = new Rectangle(xPadding, yPadding, this.ClientSize.Width - 2 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                    }
                                    else if (_text.TextBoxType == LTextType.SUB1)
                                    {
                                        bool isExist = this.thisProperties.LayerTexts.Exists(delegate(LText p) { return p.TextBoxType == LTextType.SUB2; });
                                        if (!isExist)
                                            textRect = new Rectangle(xPadding, this.ClientSize.Height / 2, this.ClientSize.Width - 2 * xPadding, (this.ClientSize.Height - 2 * yPadding) / 2);
                                        else
                                            textRect = new Rectangle(xPadding, this.ClientSize.Height / 2, (this.ClientSize.Width - 2 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);
                                    }
                                    else if (_text.TextBoxType == LTextType.SUB2)
                                    {
                                        textRect = new Rectangle(this.ClientSize.Width / 2, this.ClientSize.Height / 2, (this.ClientSize.Width - 2 * xPadding) / 2, (this.ClientSize.Height - 2 * yPadding) / 2);
                                    }
                                }

                            }
                            else
                            {
                                textRect = new Rectangle(_text.Location.X, _text.Location.Y, _text.TextBoxSize.Width, _text.TextBoxSize.Height);
                            }
                            string strMultiLine = string.Empty;
                            // Multiline text either turns written backslash-n pairs into line
                            // breaks, or is word-wrapped when its vertical alignment is Center.
                            // Otherwise it is drawn unchanged.
                            if (_text.Multiline)
                            {
                                // Matches the two characters backslash and n in the text, not a
                                // real newline.
                                if (_text.Text.Contains("\\n"))
                                {
                                    strMultiLine = _text.Text.Replace("\\n", "\n");
                                }
                                else
                                {
                                    if (_text.Alignment.LineAlignment == StringAlignment.Center)
                                    {
                                        char[] charText = _text.Text.ToCharArray();
                                        String newStr = "";
                                        // Greedy wrap: characters are added one at a time and the
                                        // line is measured after each. The last character is
                                        // flushed only if the final partial line still fits.
                                        for (int i = 0; i < charText.Length; i++)
                                        {
                                            newStr += charText[i];
                                            if (g.MeasureString(newStr, _text.Font).Width < textRect.Width)
                                            {
                                                if (i == charText.Length - 1) strMultiLine += newStr;
                                            }
                                            else
                                            {
                                                // On overflow the line is cut just after its last
                                                // space, and i is moved back so that the characters
                                                // after the space are read again on the next line.
                                                // Example: "ab cd" overflowing at 'd' keeps "ab "
                                                // and restarts at 'c'.
                                                int index = newStr.LastIndexOf(' ');
                                                if (index >= 0)
                                                {
                                                    i -= newStr.Length - index - 1;
                                                    newStr = newStr.Remove(index + 1, newStr.Length - index - 1);
                                                }
                                                else if (newStr.Length > 1)
                                                {
                                                    newStr = newStr.Remove(newStr.Length - 1, 1);
                                                    i--;
                                                }
                                                newStr = newStr + '\n';
                                                strMultiLine += newStr;
                                                newStr = "";
                                            }
                                        }
                                        // The wrapped block is centred vertically by hand.
                                        // Example: a 30-high rectangle at y 5 with 20-high text
                                        // becomes y 10, height 20.
                                        SizeF sizeStr = g.MeasureString(strMultiLine, _text.Font);
                                        textRect = new Rectangle(textRect.X, textRect.Y + (textRect.Height - (int)sizeStr.Height) / 2, textRect.Width, (int)sizeStr.Height);
                                        // This changes the LText itself, so a later paint of the
                                        // same text box is no longer vertically Center and draws
                                        // the text unwrapped.
                                        _text.Alignment.LineAlignment = StringAlignment.Near;
                                    }
                                    else
                                        strMultiLine = _text.Text;
                                }

                            }
                            else
                            {
                                // Single-line text wider than the rectangle is shortened around an
                                // ellipsis.
                                strMultiLine = _text.Text;
                                if (g.MeasureString(strMultiLine, _text.Font).Width > textRect.Width)
                                {
                                    // Leading characters are removed until the rest fits; the
                                    // remaining length N sets how many characters are kept.
                                    for (; g.MeasureString(strMultiLine, _text.Font).Width > textRect.Width; strMultiLine = strMultiLine.Remove(0, 1)) ;
                                    int NumOfChars = strMultiLine.Length;
                                    // The text is rebuilt from the original: the last N/2-1
                                    // characters, with "..." in front, preceded by the first
                                    // N/2-2. Example: N = 20 keeps 8 + 3 + 9 = 20 characters.
                                    string rStr = _text.Text.Substring(_text.Text.Length - NumOfChars / 2 + 1, NumOfChars / 2 - 1);
                                    strMultiLine = _text.Text.Substring(0, strMultiLine.Length / 2 - 2);
                                    strMultiLine = strMultiLine + "..." + rStr;
                                    rStr = null;
                                }
                            }
                            // Disabled panels draw all text in grey.
                            using (SolidBrush textBrush = base.Enabled ? new SolidBrush(_text.Color) : new SolidBrush(Color.Gray))
                            {
                                g.DrawString(strMultiLine, _text.Font, textBrush, textRect, _text.Alignment);
                            }
                        }
                    }
                }
                g.Dispose();
            }
            catch (Exception ex)
            {
                HandleException.Process("UItitleLayer.cs - DrawString() : " + ex.Message);
            }
        }


        #endregion

        #region public methods

        /// <summary>
        /// Called to register a name with the event broker
        /// </summary>
        /// <param name="cName">Name of the name. It must be unique</param>
        /// <param name="cFormName">Unused parameter, reserved for future forms events</param>

        public void RegisterEvent(string cName, string cFormName)
        {
            // Only stores cName as the control name.
            this.Name = cName;
        }

        /// <summary>
        /// Called during shutdown to remove publication and subscription information.
        /// </summary>

        public void UnRegisterEvents(string cFormName)
        {
            // Removes this panel's publication, keyed by EventString, from the shared event broker
            // instance.
            Agilent.Instrumentation.Framework.EventBroker.CEventBroker.getInstance().RemovePublication(this.EventString, this, ref UIButton_Click);
        }

        /// <summary>
        /// used to generate random color.
        /// </summary>
        /// <returns></returns>
        private Color CreateRandomColor()
        {
            // Random.Next(255) yields 0 to 254, so no channel reaches 255.
            Random _randomizer = new Random();
            Color _color = Color.FromArgb(_randomizer.Next(255), _randomizer.Next(255), _randomizer.Next(255));
            return _color;
        }

        /// <summary>
        /// Disposes and clears the cached panel image and drops the properties reference.
        /// UIBaseDisposing also lands here.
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

        #region MouseEvents
        /// <summary>
        /// Passes the event straight to UIBase; no state of this panel changes here.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
        }
        #endregion
    }
}
