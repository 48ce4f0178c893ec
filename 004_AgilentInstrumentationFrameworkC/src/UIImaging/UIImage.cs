using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace Agilent.Instrumentation.Framework.Core.UIImaging
{
    /// <summary>
    /// Pairs a managed Bitmap (with its Graphics and a held HDC) with a native IImage. Drawing an
    /// image onto itself copies the native picture into the managed Bitmap, so each operation below
    /// ends by redrawing this onto itself.
    /// </summary>
    public class UIImage : System.IDisposable
    {
        private IImage iImage = null;
        public IImage IImage
        {
            get 
            {
                if (iImage == null)
                {
                    // Built lazily from the managed Bitmap saved as BMP; the factory call assigns
                    // the result back through the setter.
                    using(MemoryStream memoryStream = new MemoryStream())
                    {
                        Bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                        UIImagingFactory.CreateImageFromBuffer(memoryStream.ToArray(), (uint)memoryStream.Length, BufferDisposalFlag.BufferDisposalFlagNone, this);
                    }
                }
                return iImage; 
            }
            internal set
            {
                // Releases the previous COM image and clears the cached info so ImageInfo is read
                // again from the new image.
                if (iImage != null)
                {
                    Marshal.ReleaseComObject(iImage);
                    iImage = null;
                    imageInfo = ImageInfo.Empty;
                }
                iImage = value; 
            }
        }
        private ImageInfo imageInfo = ImageInfo.Empty;
        public ImageInfo ImageInfo
        {
            // Cached after the first read; an empty info means it has not been fetched yet.
            get { if (IImage != null && imageInfo.IsEmpty) IImage.GetImageInfo(out imageInfo); return imageInfo; }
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
        private IntPtr hdc = IntPtr.Zero;
        public IntPtr Hdc
        {
            get { return hdc; }
        }

        /// <summary>
        /// Gamma-style curve with exponent 1/2.5 that lifts darker values, e.g. input 64 gives
        /// about 255 * 0.251^0.4 + 0.5 = 147.
        /// </summary>
        private static byte[] contrastLookup = new byte[256];

        static UIImage()
        {
            double c = 2.5;
            double y = 0;
            for (int x = 0; x < 256; x++)
            {
                y = 255.0 * Math.Pow(x / 255.0, 1.0 / c) + 0.5;
                // The clamps keep the byte cast in range; the +0.5 rounds to nearest.
                if (y < 0) y = 0.0;
                if (y > 255) y = 255.0;
                contrastLookup[x] = (byte)y;
            }
        }

        public UIImage(int width, int height)
        {
            bitmap = new Bitmap(width, height);
            graphics = Graphics.FromImage(bitmap);
            // The HDC stays acquired for the object's lifetime and is released only in Dispose.
            hdc = graphics.GetHdc();
        }

        public UIImage(UIImage image)
            : this((int)image.ImageInfo.Width, (int)image.ImageInfo.Height)
        {
            // Copies the source into a native bitmap owned by this instance, so releasing the
            // source's IImage does not affect this one.
            UIBitmapImage bitmap = new UIBitmapImage();
            UIImagingFactory.CreateBitmapFromImage(image, bitmap);
            IImage = bitmap.IBitmapImage as IImage;
            this.DrawImage(this);
        }

        public UIImage(int width, int height, Color backColor)
            : this(width, height)
        {
            graphics.Clear(backColor);
        }

        public UIImage(Image image)
            : this(image.Width, image.Height)
        {
            graphics.DrawImage(image, 0, 0);
        }

        public UIImage(string filename)
        {
            UIImagingFactory.CreateImageFromFile(filename, this);
            bitmap = new Bitmap((int)ImageInfo.Width, (int)ImageInfo.Height);
            graphics = Graphics.FromImage(bitmap);
            hdc = graphics.GetHdc();
            // Width and height come from the file's native image info, so the IImage must be set
            // before the Bitmap is created.
            this.DrawImage(this);
        }

        public UIImage(string filename, Color backColor)
        {
            UIImagingFactory.CreateImageFromFile(filename, this);
            bitmap = new Bitmap((int)ImageInfo.Width, (int)ImageInfo.Height);
            graphics = Graphics.FromImage(bitmap);
            hdc = graphics.GetHdc();
            // Clearing first gives transparent parts of the file the back color when the image is
            // drawn over it.
            graphics.Clear(backColor);
            this.DrawImage(this);
        }

        public UIImage(Assembly assembly, string resourceName)
        {
            // The cast assumes the resource stream is a MemoryStream; any other stream type throws
            // InvalidCastException.
            using (MemoryStream memoryStream = (MemoryStream)(assembly.GetManifestResourceStream(resourceName)))
            {
                UIImagingFactory.CreateImageFromBuffer(memoryStream.ToArray(), (uint)memoryStream.Length, BufferDisposalFlag.BufferDisposalFlagNone, this);
            }
            bitmap = new Bitmap((int)ImageInfo.Width, (int)ImageInfo.Height);
            graphics = Graphics.FromImage(bitmap);
            hdc = graphics.GetHdc();
            this.DrawImage(this);
        }

        public void DrawImage(UIImage image)
        {
            this.DrawImage(image, Point.Empty);
        }

        public void DrawImage(UIImage image, Point loc)
        {
            Rectangle rect = new Rectangle(loc.X, loc.Y, (int)image.ImageInfo.Width, (int)image.ImageInfo.Height);
            this.DrawImage(image, rect);
        }

        public void DrawImage(UIImage image, Rectangle rect)
        {
            // The imaging Draw call needs an HDC. The current pixels under rect are copied into a
            // temporary 24bpp bitmap, the image is drawn onto it so alpha blends against that
            // background, and the result is copied back.
            using (Bitmap bmap = new Bitmap(rect.Width, rect.Height, PixelFormat.Format24bppRgb))
            {
                using (Graphics bitmapGraphics = Graphics.FromImage(bmap))
                {
                    bitmapGraphics.DrawImage(this.Bitmap, 0, 0, rect, GraphicsUnit.Pixel);
                    IntPtr bitmapHdc = bitmapGraphics.GetHdc();
                    Rectangle dstRect = new Rectangle(0, 0, rect.Width, rect.Height);
                    image.Draw(bitmapHdc, ref dstRect);
                    // The HDC must be released before bmap is used as a source in DrawImage.
                    bitmapGraphics.ReleaseHdc(bitmapHdc);
                    this.Graphics.DrawImage(bmap, rect.X, rect.Y);
                }
            }
        }

        private uint Draw(IntPtr hdc, ref Rectangle dstRect)
        {
            return IImage.Draw(hdc, ref dstRect, IntPtr.Zero);
        }

        public void Dispose()
        {
            imageInfo = ImageInfo.Empty;

            if (iImage != null)
            {
                Marshal.ReleaseComObject(iImage);
                iImage = null;
            }

            if (graphics != null)
            {
                graphics.ReleaseHdc(hdc);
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
            UIBitmapImage bitmap = new UIBitmapImage();
            UIImagingFactory.CreateBitmapFromImage(this, bitmap);

            BitmapData data = bitmap.LockBits(ImageLockMode.ImageLockModeReadWrite, PixelFormatID.PixelFormat32bppARGB);
            byte* p = (byte*)(void*)(IntPtr)data.Scan0;
            // Padding bytes at the end of each row, since Stride can exceed width * 4.
            int offset = data.Stride - bitmap.Size.Width * 4;

            for (int row = 0; row < bitmap.Size.Height; ++row)
            {
                for (int col = 0; col < bitmap.Size.Width; ++col)
                {
                    // Fully transparent pixels are left unchanged.
                    if (*(p + 3) != 0x0)  // A
                    {
                        // Luma weights in BGR memory order; the weights sum to 1.0, so val stays
                        // within 0..255 and is a valid lookup index.
                        int val = (int)(0.11F * *p + 0.59F * *(p + 1) + 0.30F * *(p + 2));  //BGR
                        *p = contrastLookup[val];  // B
                        *(p + 1) = contrastLookup[val];  // G
                        *(p + 2) = contrastLookup[val];  // R
                    }
                    p += 4;		// Move to the next pixel
                }
                p += offset;	// Move to the beginning of the next line
            }

            bitmap.UnlockBits(data);

            // The setter releases the old IImage before taking the grayscale bitmap.
            IImage = bitmap.IBitmapImage as IImage;
            this.DrawImage(this);
        }

        public void Resize(uint newWidth, uint newHeight)
        {
            using (UIBitmapImage bitmap = new UIBitmapImage())
            {
                UIBitmapImage resizedBitmap = new UIBitmapImage();
                UIImagingFactory.CreateBitmapFromImage(this, bitmap);
                UIBasicBitmapOps bitmapOps = new UIBasicBitmapOps();
                bitmapOps.IBasicBitmapOps = bitmap.IBitmapImage as IBasicBitmapOps;
                // The resize runs before Dispose, because Dispose releases the IImage that the
                // source bitmap was created from.
                bitmapOps.Resize(newWidth, newHeight, PixelFormatID.PixelFormatUndefined, InterpolationHint.InterpolationHintDefault, resizedBitmap);
                // Dispose frees the old Bitmap, Graphics and HDC; they are rebuilt below at the
                // new size.
                Dispose();
                this.bitmap = new Bitmap((int)newWidth, (int)newHeight);
                graphics = Graphics.FromImage(this.bitmap);
                hdc = graphics.GetHdc();
                // Set after Dispose, since Dispose releases iImage and would otherwise release the
                // resized image.
                IImage = resizedBitmap.IBitmapImage as IImage;
                this.DrawImage(this);
            }
        }

        public void AdjustBrightness(float percent)
        {
            UIBitmapImage bitmap = new UIBitmapImage();
            UIImagingFactory.CreateBitmapFromImage(this, bitmap);
            UIBasicBitmapOps bitmapOps = new UIBasicBitmapOps();
            bitmapOps.IBasicBitmapOps = bitmap.IBitmapImage as IBasicBitmapOps;
            // Adjusts the native bitmap copy in place; it becomes the new IImage and is redrawn
            // into the managed Bitmap.
            bitmapOps.AdjustBrightness(percent);
            IImage = bitmap.IBitmapImage as IImage;
            this.DrawImage(this);
        }
    }

	public abstract class UIImagingFactory
	{
		private static IImagingFactory factory;

		static UIImagingFactory()
		{
			// Creates the Windows CE imaging factory COM object once for the whole process.
			factory = (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E")));
		}

		public static uint CreateBitmapFromImage(UIImage image, UIBitmapImage bitmap)
		{
			// Width and height of 0 with an undefined format keep the source's own size and
			// format.
			return CreateBitmapFromImage(image, 0, 0, PixelFormatID.PixelFormatUndefined, InterpolationHint.InterpolationHintDefault, bitmap);
		}

		public static uint CreateBitmapFromImage(UIImage image, uint width, uint height, PixelFormatID pixelFormat, InterpolationHint hints, UIBitmapImage bitmap)
		{
			IBitmapImage tempBitmap;
			// The HRESULT is returned without being checked; on failure the out bitmap may be null
			// and is still assigned.
			uint retVal = factory.CreateBitmapFromImage((IImage) image.IImage, width, height, pixelFormat, hints, out tempBitmap);
            bitmap.IBitmapImage = tempBitmap;
            return retVal;
		}		

		public static uint CreateImageFromBuffer(byte[] buf, uint size, BufferDisposalFlag disposalFlag, UIImage image)
		{
            IImage tempImage;
            uint retVal = factory.CreateImageFromBuffer(buf, size, disposalFlag, out tempImage);
            image.IImage = tempImage;
            return retVal;
		}

		public static uint CreateImageFromFile(string filename, UIImage image)
		{
            IImage tempImage;
            uint retVal = factory.CreateImageFromFile(filename, out tempImage);
            image.IImage = tempImage;
            return retVal;
		}
	
		public static uint CreateNewBitmap(uint width, uint height, PixelFormatID pixelFormat, UIBitmapImage bitmap)
		{
            IBitmapImage tempBitmap;
            uint retVal = factory.CreateNewBitmap(width, height, pixelFormat, out tempBitmap);
            bitmap.IBitmapImage = tempBitmap;
            return retVal;
		}
	}
}
