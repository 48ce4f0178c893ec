/*
 * Keeps a picture as a 32bpp ARGB Bitmap with a Graphics bound to it, built from a size, another
 * image, a file or an embedded resource, while ImageInfo records the source's own pixel format.
 * Each construction path ends in SetBitmap, which installs the bitmap, its Graphics and the size
 * fields together. Drawing goes through the Graphics or a Graphics made from a device context.
 * Grayscale, resize and brightness changes lend the bitmap to a temporary UIBitmapImage and take
 * it back afterwards.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace Agilent.Instrumentation.Framework.Core.UIImaging
{
    /// <summary>
    /// An image held in a managed 32bpp Bitmap with a Graphics on it. Files and resources are
    /// decoded by System.Drawing; ImageInfo keeps the size and pixel format of the source.
    /// </summary>
    public class UIImage : System.IDisposable, IImage
    {
        private ImageInfo imageInfo = ImageInfo.Empty;
        public ImageInfo ImageInfo
        {
            get { return imageInfo; }
        }

        private Bitmap bitmap = null;
        public Bitmap Bitmap
        {
            get { return bitmap; }
        }
        private Graphics graphics = null;
        public Graphics Graphics
        {
            get { return graphics; }
        }

        /// <summary>
        /// No device context is held; all drawing goes through Graphics.
        /// </summary>
        public IntPtr Hdc
        {
            get { return IntPtr.Zero; }
        }

        private static byte[] contrastLookup = new byte[256];

        /// <summary>
        /// Fills contrastLookup with a gamma curve of exponent 1/2.5 that lifts dark values; the
        /// +0.5 rounds before the byte cast. For example 0 maps to 0, 64 maps to 147 and 255 (255.5
        /// before clamping) maps to 255.
        /// </summary>
        static UIImage()
        {
            double c = 2.5;
            double y = 0;
            for (int x = 0; x < 256; x++)
            {
                y = 255.0 * Math.Pow(x / 255.0, 1.0 / c) + 0.5;
                if (y < 0) y = 0.0;
                if (y > 255) y = 255.0;
                contrastLookup[x] = (byte)y;
            }
        }

        public UIImage(int width, int height)
        {
            SetBitmap(new Bitmap(width, height, PixelFormat.Format32bppArgb), PixelFormatID.PixelFormat32bppARGB);
        }

        /// <summary>
        /// Chains through UIImage(Image), which records the copied bitmap's own 32bpp format; this
        /// line then restores the format the source image recorded.
        /// </summary>
        public UIImage(UIImage image)
            : this(image.Bitmap)
        {
            imageInfo.pixelFormat = image.ImageInfo.pixelFormat;
        }

        public UIImage(int width, int height, Color backColor)
            : this(width, height)
        {
            graphics.Clear(backColor);
        }

        public UIImage(Image image)
            : this(image.Width, image.Height)
        {
            graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            // Replaces the 32bppARGB format that SetBitmap wrote with the source image's format,
            // so ImageInfo describes the original rather than the stored copy.
            imageInfo.pixelFormat = (PixelFormatID)image.PixelFormat;
        }

        public UIImage(string filename)
            : this(filename, Color.Transparent)
        {
        }

        /// <summary>
        /// The back colour fills the image first, so transparent parts of the file show it.
        /// </summary>
        public UIImage(string filename, Color backColor)
        {
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                LoadFrom(stream, backColor);
            }
        }

        public UIImage(Assembly assembly, string resourceName)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                LoadFrom(stream, Color.Transparent);
            }
        }

        private void LoadFrom(Stream stream, Color backColor)
        {
            // The decoded image is copied, so the stream can be closed at once.
            using (Image source = Image.FromStream(stream))
            {
                SetBitmap(new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb), (PixelFormatID)source.PixelFormat);
                graphics.Clear(backColor);
                graphics.DrawImage(source, 0, 0, source.Width, source.Height);
            }
        }

        /// <summary>
        /// Overwrites the fields without disposing the earlier Graphics or Bitmap, so a caller
        /// replacing an existing bitmap must free them first, as Resize does.
        /// </summary>
        private void SetBitmap(Bitmap newBitmap, PixelFormatID sourceFormat)
        {
            bitmap = newBitmap;
            graphics = Graphics.FromImage(bitmap);
            imageInfo.Width = (uint)bitmap.Width;
            imageInfo.Height = (uint)bitmap.Height;
            imageInfo.pixelFormat = sourceFormat;
        }

        public void DrawImage(UIImage image)
        {
            this.DrawImage(image, Point.Empty);
        }

        public void DrawImage(UIImage image, Point loc)
        {
            // Uses the image's recorded size, so this overload draws it unscaled at loc.
            Rectangle rect = new Rectangle(loc.X, loc.Y, (int)image.ImageInfo.Width, (int)image.ImageInfo.Height);
            this.DrawImage(image, rect);
        }

        /// <summary>
        /// Draws the image scaled into rect, blending its alpha over what is already there.
        /// </summary>
        public void DrawImage(UIImage image, Rectangle rect)
        {
            this.Graphics.DrawImage(image.Bitmap, rect);
        }

        /// <summary>
        /// Draws into a device context taken from a bitmap's Graphics.GetHdc.
        /// </summary>
        public uint Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect)
        {
            using (Graphics g = Graphics.FromHdc(hdc))
            {
                // FromLTRB reads dstRect.Width and Height as the right and bottom edges, so (10,
                // 10, 50, 40) draws a 40 by 30 area.
                g.DrawImage(bitmap, Rectangle.FromLTRB(dstRect.X, dstRect.Y, dstRect.Width, dstRect.Height));
            }
            // Always reports 0; the same holds for GetImageInfo.
            return 0;
        }

        public uint GetImageInfo(out ImageInfo info)
        {
            info = imageInfo;
            return 0;
        }

        public void Dispose()
        {
            imageInfo = ImageInfo.Empty;

            // Graphics is released before the bitmap it draws on, and both are nulled so a second
            // Dispose does nothing.
            if (graphics != null)
            {
                graphics.Dispose();
                graphics = null;
            }

            if (bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }
        }

        public unsafe void ToGrayscale()
        {
            using (UIBitmapImage image = new UIBitmapImage())
            {
                image.Bitmap = bitmap;
                // In memory a 32bppARGB pixel is laid out as B, G, R, A, which is why the offsets
                // 0 to 3 below read blue, green, red and alpha.
                BitmapData data = image.LockBits(ImageLockMode.ReadWrite, PixelFormatID.PixelFormat32bppARGB);
                for (int row = 0; row < data.Height; ++row)
                {
                    // Each row starts from Scan0 plus row times Stride, so any padding at the end
                    // of a row is never touched.
                    byte* p = (byte*)(void*)data.Scan0 + row * data.Stride;
                    for (int col = 0; col < data.Width; ++col)
                    {
                        // Fully transparent pixels keep their colour bytes unchanged.
                        if (*(p + 3) != 0x0)  // A
                        {
                            // The weights add up to 1.0, so val stays within 0 to 255 and is a
                            // valid lookup index. Pure red gives 0.30 × 255 = 76, which the curve
                            // raises to 157.
                            int val = (int)(0.11F * *p + 0.59F * *(p + 1) + 0.30F * *(p + 2));  //BGR
                            *p = contrastLookup[val];  // B
                            *(p + 1) = contrastLookup[val];  // G
                            *(p + 2) = contrastLookup[val];  // R
                        }
                        p += 4;		// Move to the next pixel
                    }
                }
                image.UnlockBits(data);
                // The bitmap stays this image's own.
                image.Bitmap = null;
            }
        }

        public void Resize(uint newWidth, uint newHeight)
        {
            using (UIBitmapImage source = new UIBitmapImage())
            {
                UIBitmapImage resized = new UIBitmapImage();
                source.Bitmap = bitmap;
                UIBasicBitmapOps bitmapOps = new UIBasicBitmapOps(source);
                bitmapOps.Resize(newWidth, newHeight, resized);
                // Saved so the rebuilt ImageInfo still reports the original source format rather
                // than the resized bitmap's.
                PixelFormatID format = imageInfo.pixelFormat;
                // Disposing the source frees the old Bitmap; Graphics is rebuilt at the new size.
                graphics.Dispose();
                source.Dispose();
                // The resized wrapper is never disposed; its bitmap becomes this image's own.
                SetBitmap(resized.Bitmap, format);
            }
        }

        public void AdjustBrightness(float percent)
        {
            using (UIBitmapImage image = new UIBitmapImage())
            {
                image.Bitmap = bitmap;
                UIBasicBitmapOps bitmapOps = new UIBasicBitmapOps(image);
                // Works on the bitmap in place, so the existing Graphics stays bound to it.
                bitmapOps.AdjustBrightness(percent);
                image.Bitmap = null;
            }
        }
    }
}
