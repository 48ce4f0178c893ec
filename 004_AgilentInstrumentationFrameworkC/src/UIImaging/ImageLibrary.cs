using System;
using System.Runtime.InteropServices;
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
        public PixelFormatID PixelFormat;	// Pixel Format (see Imaging.h)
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
                if (this.PixelFormat != Empty.PixelFormat) return false;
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
    /// Wraps a bitmap-ops interface and owns it: setting a new one or disposing releases the old
    /// COM reference.
    /// </summary>
    public class UIBasicBitmapOps : IDisposable
    {
        // Note: This object is created by UIBitmapImage. the managed code is responsible for releasing this interface ptr.
        IBasicBitmapOps iBasicBitmapOps = null;

        public IBasicBitmapOps IBasicBitmapOps
        {
            get { return iBasicBitmapOps; }
            // Releases the old reference first, so the same object must not be assigned twice or
            // it would be released while still held.
            internal set{
                if (iBasicBitmapOps != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(iBasicBitmapOps);
                    iBasicBitmapOps = null;
                }
                iBasicBitmapOps = value;
            }
        }
        /// <summary>
        /// The result goes into outbmp, which releases whatever bitmap it held before. The returned
        /// value is the HRESULT.
        /// </summary>
        public uint Clone(ref System.Drawing.Rectangle rect, UIBitmapImage outbmp, bool bNeedCloneProperty)
        {
            IBitmapImage tmpIB;

            uint ret = this.iBasicBitmapOps.Clone(ref rect, out tmpIB, bNeedCloneProperty);
            outbmp.IBitmapImage = tmpIB;
            return ret;
        }
        public uint Flip(bool flipX, bool flipY, UIBitmapImage outbmp)
        {
            IBitmapImage tmpIB;

            uint ret = this.iBasicBitmapOps.Flip(flipX, flipY, out tmpIB);
            outbmp.IBitmapImage = tmpIB;
            return ret;
        }

        public uint Resize(uint newWidth, uint newHeight, PixelFormatID pixelFormat, InterpolationHint hints, UIBitmapImage outbmp)
        {
            IBitmapImage tmpIB;

            uint ret = this.iBasicBitmapOps.Resize(newWidth, newHeight, pixelFormat, hints, out tmpIB);
            outbmp.IBitmapImage = tmpIB;
            return ret;
        }

        public uint Rotate(float angle, InterpolationHint hints, UIBitmapImage outbmp)
        {
            IBitmapImage tmpIB; 

            uint ret = this.iBasicBitmapOps.Rotate(angle, hints, out tmpIB);
            outbmp.IBitmapImage = tmpIB;
            return ret;
        }

        // Adjust color functions

        public uint AdjustBrightness(float percent)
        {
            double adjPercent = percent / 100;
            return this.iBasicBitmapOps.AdjustBrightness((float)adjPercent);
        }

        public uint AdjustContrast(float shadow, float highlight)
        {
            return this.iBasicBitmapOps.AdjustContrast(shadow, highlight);
        }

        public uint AdjustGamma(float gamma)
        {
            return this.iBasicBitmapOps.AdjustGamma(gamma);
        }


        public void Dispose()
        {
            if (this.iBasicBitmapOps != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(iBasicBitmapOps);
                iBasicBitmapOps = null;
            }
        }
    }

    /// <summary>
    /// Owns one imaging bitmap; size and pixel format are read once and then cached.
    /// </summary>
    public class UIBitmapImage : IDisposable
    {
        // Note: This object is created by CreateFromFile. the managed code is responsible for releasing this interface ptr.
        IBitmapImage iBitmapImage = null;
        System.Drawing.Size size = System.Drawing.Size.Empty;
        PixelFormatID pixelFormat = PixelFormatID.PixelFormatUndefined;

        public IBitmapImage IBitmapImage
        {
            get { return iBitmapImage; }
            // Replacing the bitmap clears the cached size and format so they are read again from
            // the new one.
            internal set
            {
                if (iBitmapImage != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(iBitmapImage);
                    iBitmapImage = null;
                    size = System.Drawing.Size.Empty;
                    pixelFormat = PixelFormatID.PixelFormatUndefined;
                }
                iBitmapImage = value;
            }
        }

        public System.Drawing.Size Size
        {
            get
            {
                // An empty size means "not yet read"; a real zero-size image is asked for again
                // each time.
                if (size.IsEmpty)
                {
                    GetSize(out size);
                }
                return size;
            }
        }

        public PixelFormatID PixelFormat
        {
            get
            {
                if (pixelFormat == PixelFormatID.PixelFormatUndefined)
                {
                    GetPixelFormatID(out pixelFormat);
                }
                return pixelFormat;
            }
        }

        /// <summary>
        /// Get the image width & height.
        /// </summary>
        /// <param name="size">Output.</param>
        /// <returns>HRESULT</returns>
        uint GetSize(out System.Drawing.Size size)
        {
            return this.IBitmapImage.GetSize(out size);
        }

        /// <summary>
        /// Get the image pixel format id.
        /// </summary>
        /// <param name="pixelFormat">Output.</param>
        /// <returns>HRESULT</returns>
        uint GetPixelFormatID(out PixelFormatID pixelFormat)
        {
            return this.IBitmapImage.GetPixelFormatID(out pixelFormat);
        }

        /// <summary>
        /// Locks the whole image, with the rectangle taken from Size. Each lock must be matched by
        /// UnlockBits before another lock or disposal.
        /// </summary>
        public BitmapData LockBits(ImageLockMode lockMode, PixelFormatID pixelFormat)
        {
            BitmapData data;
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, this.Size.Width, this.Size.Height);
            this.LockBits(ref rect, lockMode, pixelFormat, out data);
            return data;
        }
        /// <summary> Creates a mode for a specific area of  the BitmapImage into system memory
        /// </summary>
        /// <param name="rect">Input, the spacific area for bitmap image</param>
        /// <param name="flags">The locked mode, can be read only or write only or read-write</param>
        /// <param name="pixelFormat">The format it converted</param>
        /// <param name="lockedBitmapData">The buffer that bitmap image stored</param>
        /// <returns>HRESULT</returns>
        uint LockBits(ref System.Drawing.Rectangle rect, ImageLockMode flags, PixelFormatID pixelFormat, out BitmapData lockedBitmapData)
        {
            return this.iBitmapImage.LockBits(ref rect, flags, pixelFormat, out lockedBitmapData);
        }

        public void UnlockBits(BitmapData bitmapData)
        {
            this.UnlockBits(ref bitmapData);
        }
        /// <summary>
        /// Releases the lock for an image that is created by the Lock method and then data copied back into its destination.
        /// </summary>
        /// <param name="lockedBitmapData"></param>
        /// <returns>HRESULT</returns>
        uint UnlockBits(ref BitmapData lockedBitmapData)
        {
            return this.iBitmapImage.UnlockBits(ref lockedBitmapData);
        }

        public void Dispose()
        {
            // Releases the COM bitmap; the cached size and format are kept, so they must not be
            // used after disposal.
            if (this.iBitmapImage != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(iBitmapImage);
                iBitmapImage = null;
            }
        }



    }
}
