using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Core.UIImaging 
{
    #region EnumAndStructures


    /// <summary>
    /// Sequential layout keeps field order the same as the native struct passed through the imaging
    /// calls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ImageInfo
    {
        public Guid RawDataFormat;		// Image format GUID
        public PixelFormatID pixelFormat;	// Pixel Format (see Imaging.h)
        public uint Width;					// Width in pixels
        public uint Height;				// Height in pixels
        public uint TileWidth;				// Tile width in pixels
        public uint TileHeight;			// Tile height in pixels
        public double Xdpi;				// Horizontal resolution in dots-per-inch
        public double Ydpi;				// Vertical resolution in dots-per-inch
        public uint Flags;					// Image flags

        /// <summary>
        /// True only when every field equals the default value, that is all zero fields.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (this.RawDataFormat != Empty.RawDataFormat) return false;
                if (this.pixelFormat != Empty.pixelFormat) return false;
                if (this.Width != Empty.Width) return false;
                if (this.Height != Empty.Height) return false;
                if (this.TileWidth != Empty.TileWidth) return false;
                if (this.TileHeight != Empty.TileHeight) return false;
                if (this.Xdpi != Empty.Xdpi) return false;
                if (this.Ydpi != Empty.Ydpi) return false;
                if (this.Flags != Empty.Flags) return false;
                return true;
            }
        }

        public static readonly ImageInfo Empty = new ImageInfo();
    }

    #endregion

    /// <summary>
    /// Bitmap operations on a UIBitmapImage; a new bitmap goes into the UIBitmapImage passed in.
    /// </summary>
    public class UIBasicBitmapOps : IDisposable
    {
        UIBitmapImage source = null;

        public UIBasicBitmapOps(UIBitmapImage source)
        {
            this.source = source;
        }

        /// <summary>
        /// Scales the whole source to the new size with high-quality interpolation.
        /// </summary>
        public uint Resize(uint newWidth, uint newHeight, UIBitmapImage outbmp)
        {
            Bitmap resized = new Bitmap((int)newWidth, (int)newHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(resized))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(source.Bitmap, 0, 0, (int)newWidth, (int)newHeight);
            }
            outbmp.Bitmap = resized;
            return 0;
        }

        /// <summary>
        /// Adds percent of full scale to each colour channel in place; -100 gives black and +100
        /// white. Alpha is kept.
        /// </summary>
        public unsafe uint AdjustBrightness(float percent)
        {
            int offset = (int)(255 * percent / 100);
            BitmapData data = source.LockBits(ImageLockMode.ReadWrite, PixelFormatID.PixelFormat32bppARGB);
            for (int row = 0; row < data.Height; ++row)
            {
                byte* p = (byte*)data.Scan0 + row * data.Stride;
                for (int col = 0; col < data.Width; ++col, p += 4)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        int v = p[c] + offset;
                        p[c] = (byte)(v < 0 ? 0 : (v > 255 ? 255 : v));
                    }
                }
            }
            source.UnlockBits(data);
            return 0;
        }

        public void Dispose()
        {
            source = null;
        }
    }

    /// <summary>
    /// Owns one bitmap; size and pixel format come from it.
    /// </summary>
    public class UIBitmapImage : IDisposable
    {
        Bitmap bitmap = null;

        public UIBitmapImage()
        {
        }

        public UIBitmapImage(Image image)
        {
            bitmap = new Bitmap(image);
        }

        /// <summary>
        /// Setting it hands the bitmap over without disposing the one held before.
        /// </summary>
        public Bitmap Bitmap
        {
            get { return bitmap; }
            internal set { bitmap = value; }
        }

        public System.Drawing.Size Size
        {
            get { return bitmap == null ? System.Drawing.Size.Empty : bitmap.Size; }
        }

        public PixelFormatID PixelFormat
        {
            get { return bitmap == null ? PixelFormatID.PixelFormatUndefined : (PixelFormatID)bitmap.PixelFormat; }
        }

        /// <summary>
        /// Locks the whole image. Each lock must be matched by UnlockBits before another lock or
        /// disposal.
        /// </summary>
        public BitmapData LockBits(ImageLockMode lockMode, PixelFormatID pixelFormat)
        {
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, this.Size.Width, this.Size.Height);
            return bitmap.LockBits(rect, lockMode, (System.Drawing.Imaging.PixelFormat)pixelFormat);
        }

        public void UnlockBits(BitmapData bitmapData)
        {
            bitmap.UnlockBits(bitmapData);
        }

        public void Dispose()
        {
            if (this.bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }
        }
    }
}
