/*
 * Applies per-pixel edits to System.Drawing bitmaps by locking their bits and walking them with
 * unsafe byte pointers: setting or premultiplying alpha, giving one key color a chosen alpha,
 * converting to contrast-boosted gray, scaling brightness, flattening onto a background color, and
 * copying. Methods that take the bitmap by ref rewrite its pixels in place, while those in the
 * Returning Bitmaps region read the source and write into a newly allocated bitmap that they
 * return. Each pixel-walking method locks the pixels, visits them row by row, skips each row's
 * stride padding, and then unlocks. The only shared state is the contrast table, which the first
 * grayscale call builds. These methods catch their exceptions and pass them to
 * HandleException.Process, and the returning methods then give back null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using System.Drawing.Drawing2D;

namespace Agilent.Instrumentation.Framework.Core.UI.UITitleLayer
{
    using Logger = Agilent.Instrumentation.Framework.Core.Exceptions.Logger;
    /// <summary>
    /// The 32-bit loops depend on LockBits with Format32bppArgb laying each pixel out in memory as
    /// blue, green, red, alpha, so offset 0 is blue, 1 is green, 2 is red and 3 is alpha. The
    /// 24-bit loops see blue, green, red with no alpha byte.
    /// </summary>
    public static class HelperMethods
    {
        /// <summary>
        /// Maps a gray level from 0 to 255 to a brighter level. It stays null until the first
        /// grayscale call builds it through InitLookup, and every later call reuses the same array.
        /// </summary>
        static byte[] contrast_lookup;
        /// <summary>
        /// Both callers pass ref contrast_lookup, so the new array assigned to lookup is the same
        /// field that the loop fills by name.
        /// </summary>
        private static void InitLookup(ref byte[] lookup)
        {
            lookup = new byte[256];

            // The exponent used below is 1/2.5 = 0.4, which raises dark and middle tones while 0
            // and 255 stay where they are.
            double contrast = 2.5;
            double temp = 0;
            for (int i = 0; i < 256; ++i)
            {
                temp = i;

                // Computes floor(255 * (i/255)^0.4 + 0.5), capped at 255. For i = 64: 64/255 ≈
                // 0.251, raised to 0.4 gives ≈ 0.575, times 255 gives ≈ 146.7, and adding 0.5
                // gives 147. Input 0 gives 0 and input 255 gives 255.
                temp = (Byte)Math.Min(255, (int)(255 * Math.Pow(i / 255.0, 1 / contrast) + 0.5));
                if (temp < 0)
                    temp = 0;
                if (temp > 255)
                    temp = 255;

                contrast_lookup[i] = (Byte)temp;
            }
        }

        /// <summary>
        /// Packs red into the low byte, green into the next byte and blue into bits 16 to 23, which
        /// is the Win32 COLORREF layout; alpha is dropped. R = 0x12, G = 0x34, B = 0x56 gives
        /// 0x563412.
        /// </summary>
        public static int ColorToWin32(Color color)
        {
            return color.R | (color.G << 8) | (color.B << 16);
        }

        /// <summary>
        /// Sets every pixel's alpha to transparency in place. With premultiplyAlpha the blue, green
        /// and red bytes are also scaled by transparency/255, so the stored color is premultiplied;
        /// without it the color bytes keep their values. The ref parameter is never reassigned, so
        /// the caller's Bitmap object is the one that gets edited.
        /// </summary>
        public static unsafe void AdjustTransparency(ref Bitmap image, int transparency, bool premultiplyAlpha)
        {
            try
            {
                Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);

                // LockBits presents the pixels as 32bpp ARGB whatever the stored format, and with
                // ReadWrite the edits reach the bitmap when UnlockBits runs, so the unlock must
                // follow all pointer writes.
                BitmapData bitmapdata =
                    image.LockBits(rect,
                                    ImageLockMode.ReadWrite,
                                    PixelFormat.Format32bppArgb);

                // Scan0 is the address of the first row. ptr moves through it four bytes per
                // pixel.
                byte* ptr = (byte*)(void*)bitmapdata.Scan0;

                if (premultiplyAlpha)
                {
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        // Uses integer math. A channel of 200 with transparency 128 becomes
                        // 200*128/255 = 100, and alpha becomes 128. A transparency outside 0 to
                        // 255 is cut to its low byte by the cast, so 300 stores 44 in the alpha
                        // byte.
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            *ptr = (byte)(*ptr * transparency / 255);
                            *(ptr + 1) = (byte)(*(ptr + 1) * transparency / 255);
                            *(ptr + 2) = (byte)(*(ptr + 2) * transparency / 255);
                            *(ptr + 3) = (byte)transparency;
                            ptr += 4;
                        }
                        // Skips any bytes after the last pixel of a row, so the next row starts at
                        // Scan0 plus a multiple of Stride. Every pixel loop in this class ends its
                        // rows with this step.
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                    }
                }
                else
                {
                    // Only the alpha byte changes in this branch; the color bytes stay as stored,
                    // so they are not premultiplied.
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            *(ptr + 3) = (byte)transparency;
                            ptr += 4;
                        }
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                    }
                }

                image.UnlockBits(bitmapdata);
            }
            catch (Exception exc)
            {
                // Any exception, including one from LockBits, goes to HandleException.Process with
                // the method name and message and is not rethrown. The caller returns normally and
                // gets no sign that nothing was changed.
                HandleException.Process("HelperMethods.cs - AdjustTransparency() : " + exc.Message);
            }
        }

        /// <summary>
        /// Color-key overload: only pixels whose blue, green and red all equal transparentColor get
        /// their alpha set to transparency. Neither the key's alpha nor the pixel's current alpha
        /// takes part in the match, and all other pixels keep all four bytes.
        /// </summary>
        public static unsafe void AdjustTransparency(ref Bitmap image, int transparency, Color transparentColor)
        {
            try
            {
                Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);

                BitmapData bitmapdata =
                    image.LockBits(rect,
                                    ImageLockMode.ReadWrite,
                                    PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;

                for (int i = 0; i < bitmapdata.Height; i++)
                {
                    for (int j = 0; j < bitmapdata.Width; j++)
                    {
                        // The non-short-circuit & evaluates all three byte comparisons. The
                        // outcome is the same as with &&.
                        if (*ptr == transparentColor.B &
                            *(ptr + 1) == transparentColor.G &
                            *(ptr + 2) == transparentColor.R)
                        {
                            *(ptr + 3) = (byte)transparency;
                        }
                        ptr += 4;
                    }
                    ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                }

                image.UnlockBits(bitmapdata);
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AdjustTransparency() : " + exc.Message);
            }
        }

        /// <summary>
        /// Works only inside rect, which must lie within the image; otherwise LockBits throws and
        /// the error is reported. Transparency 0 clears pixels to fully transparent black, 255
        /// makes them opaque with their colors unchanged, and any other value premultiplies the
        /// colors and sets alpha to transparency.
        /// </summary>
        public static unsafe void AlphaBitmap(ref Bitmap image, int transparency, Rectangle rect)
        {
            try
            {
                // Because rect is locked, Scan0 points at rect's top-left pixel and the Width and
                // Height below are rect's, so pixels outside rect are never touched.
                BitmapData bitmapdata =
                    image.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;

                // Writes all four bytes as zero, which is what the general premultiply branch
                // would produce at 0, but written directly.
                if (transparency == 0)
                {
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            *ptr = 0;
                            *(ptr + 1) = 0;
                            *(ptr + 2) = 0;
                            *(ptr + 3) = 0;
                            ptr += 4;
                        }
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                    }
                }
                else if (transparency == 255)
                {
                    // At 255 the premultiply factor x*255/255 leaves each color unchanged, so only
                    // alpha needs to be written.
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            *(ptr + 3) = 255;
                            ptr += 4;
                        }
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                    }
                }
                else
                {
                    // With transparency 64, a red byte of 255 becomes 255*64/255 = 64 and alpha
                    // becomes 64.
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            *ptr = (byte)(*ptr * transparency / 255);
                            *(ptr + 1) = (byte)(*(ptr + 1) * transparency / 255);
                            *(ptr + 2) = (byte)(*(ptr + 2) * transparency / 255);
                            *(ptr + 3) = (byte)transparency;
                            ptr += 4;
                        }
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                    }
                }

                image.UnlockBits(bitmapdata);
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AlphaBitmap() : " + exc.Message);
            }
        }

        /// <summary>
        /// Produces straight, not premultiplied, gray by passing premultiplyAlpha as false.
        /// </summary>
        public static void ColorToGrayscale(ref Bitmap image, bool ignoreTransparencyByte)
        {
            ColorToGrayscale(ref image, ignoreTransparencyByte, false);
        }

        /// <summary>
        /// Replaces each pixel's blue, green and red with one gray level passed through the
        /// contrast table; the alpha byte is never written. ignoreTransparencyByte true converts
        /// every pixel, false skips pixels whose alpha is 0, and premultiplyAlpha scales the gray
        /// by alpha/255.
        /// </summary>
        public static unsafe void ColorToGrayscale(ref Bitmap image, bool ignoreTransparencyByte, bool premultiplyAlpha)
        {
            try
            {
                // Builds the shared table on first use. Both grayscale methods check for null
                // before they read it.
                if (contrast_lookup == null)
                    InitLookup(ref contrast_lookup);

                int gray;

                Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);

                BitmapData bitmapdata =
                    image.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;

                if (ignoreTransparencyByte)
                {
                    if (premultiplyAlpha)
                    {
                        // Premultiplied gray: with a table value of 207 and alpha 128, each color
                        // byte becomes 207*128/255 = 103.
                        for (int i = 0; i < bitmapdata.Height; i++)
                        {
                            for (int j = 0; j < bitmapdata.Width; j++)
                            {
                                // Takes the weighted sum 0.11*B + 0.59*G + 0.3*R and truncates it.
                                // The weights add up to about 1, so the index stays inside the
                                // 256-entry table. For B = 0, G = 128, R = 255 the sum is 75.52 +
                                // 76.5 = 152.02, the index is 152, and contrast_lookup[152] is
                                // 207.
                                gray = (int)((0.11f * *ptr) + (0.59f * *(ptr + 1)) + (0.3f * *(ptr + 2)));

                                *ptr = (byte)(contrast_lookup[gray] * *(ptr + 3) / 255);
                                *(ptr + 1) = (byte)(contrast_lookup[gray] * *(ptr + 3) / 255);
                                *(ptr + 2) = (byte)(contrast_lookup[gray] * *(ptr + 3) / 255);

                                ptr += 4;
                            }
                            ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        }
                    }
                    else
                    {
                        // Straight gray: the three color bytes all receive the same table value
                        // and alpha is kept as stored.
                        for (int i = 0; i < bitmapdata.Height; i++)
                        {
                            for (int j = 0; j < bitmapdata.Width; j++)
                            {
                                gray = (int)((0.11f * *ptr) + (0.59f * *(ptr + 1)) + (0.3f * *(ptr + 2)));

                                *ptr = contrast_lookup[gray];
                                *(ptr + 1) = contrast_lookup[gray];
                                *(ptr + 2) = contrast_lookup[gray];

                                ptr += 4;
                            }
                            ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        }
                    }
                }
                else
                {
                    if (premultiplyAlpha)
                    {
                        for (int i = 0; i < bitmapdata.Height; i++)
                        {
                            for (int j = 0; j < bitmapdata.Width; j++)
                            {
                                // Pixels with alpha 0 are left exactly as stored, so any color
                                // hidden under fully transparent areas is kept.
                                if (*(ptr + 3) != 0)
                                {
                                    gray = (int)((0.11f * *ptr) + (0.59f * *(ptr + 1)) + (0.3f * *(ptr + 2)));

                                    *ptr = (byte)(contrast_lookup[gray] * *(ptr + 3) / 255);
                                    *(ptr + 1) = (byte)(contrast_lookup[gray] * *(ptr + 3) / 255);
                                    *(ptr + 2) = (byte)(contrast_lookup[gray] * *(ptr + 3) / 255);
                                }
                                ptr += 4;
                            }
                            ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < bitmapdata.Height; i++)
                        {
                            for (int j = 0; j < bitmapdata.Width; j++)
                            {
                                if (*(ptr + 3) != 0)
                                {
                                    gray = (int)((0.11f * *ptr) + (0.59f * *(ptr + 1)) + (0.3f * *(ptr + 2)));

                                    *ptr = contrast_lookup[gray];
                                    *(ptr + 1) = contrast_lookup[gray];
                                    *(ptr + 2) = contrast_lookup[gray];
                                }
                                ptr += 4;
                            }
                            ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        }
                    }
                }

                image.UnlockBits(bitmapdata);
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - ColorToGrayscale() : " + exc.Message);
            }
        }

        /// <summary>
        /// Multiplies each color byte by percent/100 through a 256-entry table and caps the result
        /// at 255; alpha is never written. ignoreTransparencyByte false leaves pixels with alpha 0
        /// as stored, and premultiplyAlpha scales the brightened value by alpha/255.
        /// </summary>
        public static unsafe void AdjustBrightness(ref Bitmap image, decimal percent, bool ignoreTransparencyByte, bool premultiplyAlpha)
        {
            try
            {
                // Turns the percentage into a factor: 100 keeps the image as it is, 150 brightens
                // it by half, and 50 halves each channel.
                percent /= 100;

                byte[] conversion = new byte[256];
                for (int i = 0; i < conversion.Length; i++)
                {
                    // Each entry is round(min(i*factor, 255)). Decimal Math.Round rounds halves to
                    // even, so at percent 50 input 5 gives 2 and input 7 gives 4. At percent 150,
                    // input 100 gives 150 and input 200 is capped at 255. If percent is negative
                    // enough for an entry to round below 0, as at -100, the cast to byte throws
                    // OverflowException, which is reported before the bitmap is locked.
                    conversion[i] = (byte)Math.Round(Math.Min((decimal)i * percent, 255));
                }

                BitmapData bitmapdata =
                    image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;

                if (!ignoreTransparencyByte)
                {
                    if (premultiplyAlpha)
                    {
                        for (int i = 0; i < bitmapdata.Height; i++)
                        {
                            for (int j = 0; j < bitmapdata.Width; j++)
                            {
                                // Transparent pixels are skipped. For the rest, premultiplying
                                // happens after the lookup: a channel of 100 at percent 150 with
                                // alpha 51 becomes 150*51/255 = 30.
                                if (*(ptr + 3) != 0)
                                {
                                    *ptr = (byte)(conversion[*ptr] * *(ptr + 3) / 255);
                                    *(ptr + 1) = (byte)(conversion[*(ptr + 1)] * *(ptr + 3) / 255);
                                    *(ptr + 2) = (byte)(conversion[*(ptr + 2)] * *(ptr + 3) / 255);
                                }

                                ptr += 4;
                            }
                            ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < bitmapdata.Height; i++)
                        {
                            for (int j = 0; j < bitmapdata.Width; j++)
                            {
                                if (*(ptr + 3) != 0)
                                {
                                    *ptr = conversion[*ptr];
                                    *(ptr + 1) = conversion[*(ptr + 1)];
                                    *(ptr + 2) = conversion[*(ptr + 2)];
                                }

                                ptr += 4;
                            }
                            ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        }
                    }
                }
                else
                {
                    // In this branch every pixel is brightened, including those with alpha 0.
                    if (premultiplyAlpha)
                    {
                        for (int i = 0; i < bitmapdata.Height; i++)
                        {
                            for (int j = 0; j < bitmapdata.Width; j++)
                            {
                                *ptr = (byte)(conversion[*ptr] * *(ptr + 3) / 255);
                                *(ptr + 1) = (byte)(conversion[*(ptr + 1)] * *(ptr + 3) / 255);
                                *(ptr + 2) = (byte)(conversion[*(ptr + 2)] * *(ptr + 3) / 255);

                                ptr += 4;
                            }
                            ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < bitmapdata.Height; i++)
                        {
                            for (int j = 0; j < bitmapdata.Width; j++)
                            {
                                *ptr = conversion[*ptr];
                                *(ptr + 1) = conversion[*(ptr + 1)];
                                *(ptr + 2) = conversion[*(ptr + 2)];

                                ptr += 4;
                            }
                            ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        }
                    }
                }

                image.UnlockBits(bitmapdata);
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AdjustBrightnessWithAlpha() : " + exc.Message);
            }
        }

        /// <summary>
        /// Brightens every pixel regardless of alpha, without premultiplying.
        /// </summary>
        public static void AdjustBrightness(ref Bitmap image, decimal percent)
        {
            AdjustBrightness(ref image, percent, true, false);
        }

        /// <summary>
        /// Locks the pixels as Format24bppRgb, three bytes per pixel (blue, green, red) with no
        /// alpha, and applies the same brightness table in place.
        /// </summary>
        public static unsafe void AdjustBrightness24Bit(ref Bitmap image, decimal percent)
        {
            try
            {
                percent /= 100;

                // Same table as the 32-bit overload, with no raising of zero entries to 10 as the
                // returning versions do.
                byte[] conversion = new byte[256];
                for (int i = 0; i < conversion.Length; i++)
                {
                    conversion[i] = (byte)Math.Round(Math.Min((decimal)i * percent, 255));
                }

                BitmapData bitmapdata =
                    image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;

                for (int i = 0; i < bitmapdata.Height; i++)
                {
                    for (int j = 0; j < bitmapdata.Width; j++)
                    {
                        *ptr = conversion[*ptr];
                        *(ptr + 1) = conversion[*(ptr + 1)];
                        *(ptr + 2) = conversion[*(ptr + 2)];

                        // With three bytes per pixel, rows are padded to a multiple of 4 bytes: a
                        // width of 5 uses 15 bytes, Stride is 16, and the step below skips 1 byte.
                        ptr += 3;
                    }
                    ptr += bitmapdata.Stride - (bitmapdata.Width * 3);
                }

                image.UnlockBits(bitmapdata);
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AdjustBrightness24Bit() : " + exc.Message);
            }
        }

        /// <summary>
        /// Flattens the image onto a solid color in place. Pixels with alpha 0 take the color
        /// outright, and the others blend as pixel*a + color*(1 - a) with a = alpha/255. The alpha
        /// byte is not changed, so the result keeps its old transparency values.
        /// </summary>
        public static unsafe void SetBackgroundColor(ref Bitmap image, Color color)
        {
            try
            {
                BitmapData bitmapdata =
                    image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;

                float alpha = 0.0f;

                for (int i = 0; i < bitmapdata.Height; i++)
                {
                    for (int j = 0; j < bitmapdata.Width; j++)
                    {
                        if (*(ptr + 3) == 0)
                        {
                            //set background here
                            *ptr = color.B;
                            *(ptr + 1) = color.G;
                            *(ptr + 2) = color.R;
                        }
                        else
                        {
                            // The blend is written as (pixel - color)*a + color. Blue 200 over a
                            // background blue of 0 at alpha 128: a ≈ 0.502, giving 100.4, which
                            // truncates to 100. The value lies between the pixel and the color, so
                            // the byte cast stays within 0 to 255.
                            alpha = (*(ptr + 3)) / 255f;

                            *ptr = (byte)(((*ptr) - color.B) * alpha + color.B);
                            *(ptr + 1) = (byte)(((*(ptr + 1)) - color.G) * alpha + color.G);
                            *(ptr + 2) = (byte)(((*(ptr + 2)) - color.R) * alpha + color.R);
                        }

                        ptr += 4;
                    }
                    ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                }

                image.UnlockBits(bitmapdata);
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AdjustBrightness() : " + exc.Message);
            }
        }

        #region Returning Bitmaps

        /// <summary>
        /// Returning overloads lock the source ReadOnly and leave it unchanged, write into a new
        /// 32bpp ARGB bitmap of the same size, and return null on any failure. The caller owns the
        /// returned bitmap.
        /// </summary>
        public static unsafe Bitmap AdjustTransparency(Bitmap image, int transparency, bool premultiplyAlpha)
        {
            try
            {
                Bitmap returnMap;

                // Allocation is tried twice. On OutOfMemoryException the method logs, waits for
                // pending finalizers so that finalized objects can release memory, and tries once
                // more. A second failure falls to the outer catch and the method returns null.
                try
                {
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }
                catch (OutOfMemoryException)
                {
                    Logger.LogDebug("HelperMethods.cs - OutOfMemoryException : AdjustTransparency.returnMap");

                    System.GC.WaitForPendingFinalizers();
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }

                Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);

                // The source is locked ReadOnly and the target WriteOnly over the same rectangle.
                // On success both are unlocked, the target first.
                BitmapData bitmapdata =
                    image.LockBits(rect,
                                   ImageLockMode.ReadOnly,
                                   PixelFormat.Format32bppArgb);

                BitmapData returnBmdata =
                    returnMap.LockBits(rect,
                                       ImageLockMode.WriteOnly,
                                       PixelFormat.Format32bppArgb);

                // The two cursors move in step. Each one advances four bytes per pixel and skips
                // row padding by its own bitmap's Stride.
                byte* ptr = (byte*)(void*)bitmapdata.Scan0;
                byte* returnPtr = (byte*)(void*)returnBmdata.Scan0;

                if (premultiplyAlpha)
                {
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            *returnPtr = (byte)(*ptr * transparency / 255);
                            *(returnPtr + 1) = (byte)(*(ptr + 1) * transparency / 255);
                            *(returnPtr + 2) = (byte)(*(ptr + 2) * transparency / 255);
                            *(returnPtr + 3) = (byte)transparency;

                            ptr += 4;
                            returnPtr += 4;
                        }
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                    }
                }
                else
                {
                    // Without premultiplying, the colors are copied as they are and only alpha is
                    // replaced.
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            *returnPtr = *ptr;
                            *(returnPtr + 1) = *(ptr + 1);
                            *(returnPtr + 2) = *(ptr + 2);
                            *(returnPtr + 3) = (byte)transparency;

                            ptr += 4;
                            returnPtr += 4;
                        }
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                    }
                }

                returnMap.UnlockBits(returnBmdata);
                image.UnlockBits(bitmapdata);

                return returnMap;
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AdjustTransparency() : " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Copies every pixel. Pixels whose blue, green and red match transparentColor take alpha =
        /// transparency instead of their own alpha.
        /// </summary>
        public static unsafe Bitmap AdjustTransparency(Bitmap image, int transparency, Color transparentColor)
        {
            try
            {
                Bitmap returnMap;

                try
                {
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }
                catch (OutOfMemoryException)
                {
                    Logger.LogDebug("HelperMethods.cs - OutOfMemoryException : AdjustTransparency.returnMap");

                    System.GC.WaitForPendingFinalizers();
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }

                Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);

                BitmapData bitmapdata =
                    image.LockBits(rect,
                                   ImageLockMode.ReadOnly,
                                   PixelFormat.Format32bppArgb);

                BitmapData returnBmdata =
                    returnMap.LockBits(rect,
                                       ImageLockMode.WriteOnly,
                                       PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;
                byte* returnPtr = (byte*)(void*)returnBmdata.Scan0;

                for (int i = 0; i < bitmapdata.Height; i++)
                {
                    for (int j = 0; j < bitmapdata.Width; j++)
                    {
                        if (*ptr == transparentColor.B &
                            *(ptr + 1) == transparentColor.G &
                            *(ptr + 2) == transparentColor.R)
                        {
                            *returnPtr = *ptr;
                            *(returnPtr + 1) = *(ptr + 1);
                            *(returnPtr + 2) = *(ptr + 2);
                            *(returnPtr + 3) = (byte)transparency;
                        }
                        else
                        {
                            *returnPtr = *ptr;
                            *(returnPtr + 1) = *(ptr + 1);
                            *(returnPtr + 2) = *(ptr + 2);
                            *(returnPtr + 3) = *(ptr + 3);
                        }

                        ptr += 4;
                        returnPtr += 4;
                    }
                    ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                    returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                }

                returnMap.UnlockBits(returnBmdata);
                image.UnlockBits(bitmapdata);

                return returnMap;
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AdjustTransparency() : " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// The result has the full image's size, but only rect is read and written. Pixels of the
        /// new bitmap outside rect stay as the new Bitmap was created. rect must fit inside the
        /// image for both LockBits calls to succeed.
        /// </summary>
        public static unsafe Bitmap AlphaBitmap(Bitmap image, int transparency, Rectangle rect)
        {
            try
            {
                Bitmap returnMap;

                try
                {
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }
                catch (OutOfMemoryException)
                {
                    Logger.LogDebug("HelperMethods.cs - OutOfMemoryException : AlphaBitmap.returnMap");

                    System.GC.WaitForPendingFinalizers();
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }

                BitmapData bitmapdata =
                    image.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                BitmapData returnBmdata =
                    returnMap.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;
                byte* returnPtr = (byte*)(void*)returnBmdata.Scan0;

                // Transparency 0 writes zeros without reading the source. ptr is still advanced so
                // both cursors stay on the same pixel.
                if (transparency == 0)
                {
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            *returnPtr = 0;
                            *(returnPtr + 1) = 0;
                            *(returnPtr + 2) = 0;
                            *(returnPtr + 3) = 0;

                            ptr += 4;
                            returnPtr += 4;
                        }
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                    }
                }
                else if (transparency == 255)
                {
                    // Transparency 255 copies the colors and forces alpha to 255, whatever the
                    // source alpha was.
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            *returnPtr = *ptr;
                            *(returnPtr + 1) = *(ptr + 1);
                            *(returnPtr + 2) = *(ptr + 2);
                            *(returnPtr + 3) = 255;

                            ptr += 4;
                            returnPtr += 4;
                        }

                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                    }
                }
                else
                {
                    // Other values premultiply: blue 100 with transparency 200 gives 100*200/255 =
                    // 78.
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            *returnPtr = (byte)(*ptr * transparency / 255);
                            *(returnPtr + 1) = (byte)(*(ptr + 1) * transparency / 255);
                            *(returnPtr + 2) = (byte)(*(ptr + 2) * transparency / 255);
                            *(returnPtr + 3) = (byte)transparency;

                            ptr += 4;
                            returnPtr += 4;
                        }

                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                    }
                }

                returnMap.UnlockBits(returnBmdata);
                image.UnlockBits(bitmapdata);

                return returnMap;
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AlphaBitmap() : " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns a grayscale copy with alpha taken from the source. With ignoreTransparencyByte
        /// false, pixels with alpha 0 are copied untouched. This overload has no premultiply
        /// option.
        /// </summary>
        public static unsafe Bitmap ColorToGrayscale(Bitmap image, bool ignoreTransparencyByte)
        {
            try
            {
                // Shares the same table and the same first-use build with the in-place overload,
                // so both give the same gray level for the same pixel.
                if (contrast_lookup == null)
                    InitLookup(ref contrast_lookup);

                int gray;

                Bitmap returnMap;

                try
                {
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }
                catch (OutOfMemoryException)
                {
                    Logger.LogDebug("HelperMethods.cs - OutOfMemoryException : ColorToGrayscale.returnMap");

                    System.GC.WaitForPendingFinalizers();
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }

                Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);

                BitmapData bitmapdata =
                    image.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                BitmapData returnBmdata =
                    returnMap.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;
                byte* returnPtr = (byte*)(void*)returnBmdata.Scan0;

                if (ignoreTransparencyByte)
                {
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            gray = (int)((0.11f * *ptr) + (0.59f * *(ptr + 1)) + (0.3f * *(ptr + 2)));

                            *returnPtr = contrast_lookup[gray];
                            *(returnPtr + 1) = contrast_lookup[gray];
                            *(returnPtr + 2) = contrast_lookup[gray];
                            *(returnPtr + 3) = *(ptr + 3);

                            ptr += 4;
                            returnPtr += 4;
                        }
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                    }
                }
                else
                {
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            if (*(ptr + 3) != 0)
                            {
                                gray = (int)((0.11f * *ptr) + (0.59f * *(ptr + 1)) + (0.3f * *(ptr + 2)));

                                *returnPtr = contrast_lookup[gray];
                                *(returnPtr + 1) = contrast_lookup[gray];
                                *(returnPtr + 2) = contrast_lookup[gray];
                                *(returnPtr + 3) = *(ptr + 3);
                            }
                            else
                            {
                                *returnPtr = *ptr;
                                *(returnPtr + 1) = *(ptr + 1);
                                *(returnPtr + 2) = *(ptr + 2);
                                *(returnPtr + 3) = *(ptr + 3);
                            }

                            ptr += 4;
                            returnPtr += 4;
                        }
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                    }
                }

                returnMap.UnlockBits(returnBmdata);
                image.UnlockBits(bitmapdata);

                return returnMap;
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - ColorToGrayscale() : " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns a brightened copy with alpha taken from the source. With ignoreTransparencyByte
        /// false, pixels with alpha 0 are copied unchanged; with true every pixel is converted.
        /// Unlike AdjustBrightness(Bitmap, decimal), its table does not raise zero entries, so dark
        /// channels can reach 0.
        /// </summary>
        public static unsafe Bitmap AdjustBrightnessWithAlpha(Bitmap image, decimal percent, bool ignoreTransparencyByte)
        {
            try
            {
                percent /= 100;

                byte[] conversion = new byte[256];
                byte temp;
                for (int i = 0; i < conversion.Length; i++)
                {
                    // Uses the same rounding, and the same OverflowException for a negative
                    // percent, as the in-place brightness table.
                    conversion[i] = (byte)Math.Round(Math.Min((decimal)i * percent, 255));
                }

                Bitmap returnMap;

                try
                {
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }
                catch (OutOfMemoryException)
                {
                    Logger.LogDebug("HelperMethods.cs - OutOfMemoryException : AdjustBrightnessWithAlpha.returnMap");

                    System.GC.WaitForPendingFinalizers();
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }

                BitmapData bitmapdata =
                    image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                // Locks the target by its own size, which equals image's because it was created
                // from image's width and height.
                BitmapData returnBmdata =
                    returnMap.LockBits(new Rectangle(0, 0, returnMap.Width, returnMap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;
                byte* returnPtr = (byte*)(void*)returnBmdata.Scan0;

                if (!ignoreTransparencyByte)
                {
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            if (*(ptr + 3) != 0)
                            {
                                *returnPtr = temp = conversion[*ptr];
                                *(returnPtr + 1) = temp = conversion[*(ptr + 1)];
                                *(returnPtr + 2) = temp = conversion[*(ptr + 2)];
                                *(returnPtr + 3) = temp = *(ptr + 3);
                            }
                            else
                            {
                                *returnPtr = temp = *ptr;
                                *(returnPtr + 1) = temp = *(ptr + 1);
                                *(returnPtr + 2) = temp = *(ptr + 2);
                                *(returnPtr + 3) = temp = *(ptr + 3);
                            }

                            ptr += 4;
                            returnPtr += 4;
                        }
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                    }
                }
                else
                {
                    for (int i = 0; i < bitmapdata.Height; i++)
                    {
                        for (int j = 0; j < bitmapdata.Width; j++)
                        {
                            *returnPtr = conversion[*ptr];
                            *(returnPtr + 1) = conversion[*(ptr + 1)];
                            *(returnPtr + 2) = conversion[*(ptr + 2)];
                            *(returnPtr + 3) = *(ptr + 3);

                            ptr += 4;
                            returnPtr += 4;
                        }
                        ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                        returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                    }
                }

                returnMap.UnlockBits(returnBmdata);
                image.UnlockBits(bitmapdata);

                return returnMap;
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AdjustBrightnessWithAlpha() : " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns a brightened 32-bit copy with alpha taken from the source. Every pixel is
        /// converted regardless of its alpha.
        /// </summary>
        public static unsafe Bitmap AdjustBrightness(Bitmap image, decimal percent)
        {
            try
            {
                percent /= 100;

                byte[] conversion = new byte[256];
                for (int i = 0; i < conversion.Length; i++)
                {
                    conversion[i] = (byte)Math.Round(Math.Min((decimal)i * percent, 255));

                    // Entries that round to 0 become 10. At percent 100, input 0 maps to 10 and
                    // every other input maps to itself. At percent 0, every color byte of the
                    // result is 10, a flat dark gray that keeps the source alpha.
                    if (conversion[i] == 0)
                    {
                        conversion[i] = 10;
                    }
                }

                Bitmap returnMap;

                try
                {
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }
                catch (OutOfMemoryException)
                {
                    Logger.LogDebug("HelperMethods.cs - OutOfMemoryException : AdjustBrightness.returnMap");

                    System.GC.WaitForPendingFinalizers();
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }

                BitmapData bitmapdata =
                    image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                BitmapData returnBmdata =
                    returnMap.LockBits(new Rectangle(0, 0, returnMap.Width, returnMap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;
                byte* returnPtr = (byte*)(void*)returnBmdata.Scan0;

                for (int i = 0; i < bitmapdata.Height; i++)
                {
                    for (int j = 0; j < bitmapdata.Width; j++)
                    {
                        *returnPtr = conversion[*ptr];
                        *(returnPtr + 1) = conversion[*(ptr + 1)];
                        *(returnPtr + 2) = conversion[*(ptr + 2)];
                        *(returnPtr + 3) = *(ptr + 3);

                        ptr += 4;
                        returnPtr += 4;
                    }
                    ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                    returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                }

                returnMap.UnlockBits(returnBmdata);
                image.UnlockBits(bitmapdata);

                return returnMap;
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AdjustBrightness() : " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// The source is locked as Format24bppRgb and the result is created as Format24bppRgb, so
        /// no alpha is carried into the copy. It uses the same table, including the raising of zero
        /// entries to 10.
        /// </summary>
        public static unsafe Bitmap AdjustBrightness24Bit(Bitmap image, decimal percent)
        {
            try
            {
                percent /= 100;

                byte[] conversion = new byte[256];
                for (int i = 0; i < conversion.Length; i++)
                {
                    conversion[i] = (byte)Math.Round(Math.Min((decimal)i * percent, 255));

                    if (conversion[i] == 0)
                    {
                        conversion[i] = 10;
                    }
                }

                Bitmap returnMap;

                try
                {
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
                }
                catch (OutOfMemoryException)
                {
                    Logger.LogDebug("HelperMethods.cs - OutOfMemoryException : AdjustBrightness24Bit.returnMap");

                    System.GC.WaitForPendingFinalizers();
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
                }

                BitmapData bitmapdata =
                    image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                BitmapData returnBmdata =
                    returnMap.LockBits(new Rectangle(0, 0, returnMap.Width, returnMap.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;
                byte* returnPtr = (byte*)(void*)returnBmdata.Scan0;

                for (int i = 0; i < bitmapdata.Height; i++)
                {
                    for (int j = 0; j < bitmapdata.Width; j++)
                    {
                        *returnPtr = conversion[*ptr];
                        *(returnPtr + 1) = conversion[*(ptr + 1)];
                        *(returnPtr + 2) = conversion[*(ptr + 2)];

                        ptr += 3;
                        returnPtr += 3;
                    }
                    // Each bitmap skips its own row padding, since 24-bit rows are padded to a
                    // multiple of 4 bytes.
                    ptr += bitmapdata.Stride - (bitmapdata.Width * 3);
                    returnPtr += returnBmdata.Stride - (returnBmdata.Width * 3);
                }

                returnMap.UnlockBits(returnBmdata);
                image.UnlockBits(bitmapdata);

                return returnMap;
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AdjustBrightness24Bit() : " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns a copy flattened onto color. The new bitmap is first cleared to opaque black.
        /// Pixels with alpha 0 then get color's blue, green and red, while other pixels get the
        /// blend and the source alpha.
        /// </summary>
        public static unsafe Bitmap SetBackgroundColor(Bitmap image, Color color)
        {
            try
            {
                Bitmap returnMap;

                try
                {
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                    // The Graphics object is disposed right after the clear, before the bitmap's
                    // bits are locked below.
                    Graphics g = Graphics.FromImage(returnMap);
                    g.Clear(Color.Black);   // set black background.
                    g.Dispose();    
                }

                catch (OutOfMemoryException)
                {
                    Logger.LogDebug("HelperMethods.cs - OutOfMemoryException : AdjustBrightness.returnMap");

                    System.GC.WaitForPendingFinalizers();
                    // The retry path skips the black clear, so the new bitmap is used as it was
                    // created.
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }

                BitmapData bitmapdata =
                    image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                BitmapData returnBmdata =
                    returnMap.LockBits(new Rectangle(0, 0, returnMap.Width, returnMap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;
                byte* returnPtr = (byte*)(void*)returnBmdata.Scan0;

                float alpha = 0.0f;

                for (int i = 0; i < bitmapdata.Height; i++)
                {
                    for (int j = 0; j < bitmapdata.Width; j++)
                    {
                        // For a pixel with alpha 0 this branch writes only the color bytes; the
                        // alpha byte of the result is not written here.
                        if (*(ptr + 3) == 0)
                        {
                            //set background here
                            *returnPtr = color.B;
                            *(returnPtr + 1) = color.G;
                            *(returnPtr + 2) = color.R;
                        }
                        else
                        {
                            // Same blend as the in-place SetBackgroundColor. Red 255 over a
                            // background red of 55 at alpha 51: a = 0.2, and (255 - 55)*0.2 + 55 =
                            // 95.
                            alpha = (*(ptr + 3)) / 255f;

                            *returnPtr = (byte)(((*ptr) - color.B) * alpha + color.B);
                            *(returnPtr + 1) = (byte)(((*(ptr + 1)) - color.G) * alpha + color.G);
                            *(returnPtr + 2) = (byte)(((*(ptr + 2)) - color.R) * alpha + color.R);

                            // Copy the alpha channel.
                            *(returnPtr + 3) = *(ptr + 3);

                        }

                        ptr += 4;
                        returnPtr += 4;
                    }
                    ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                    returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                }

                returnMap.UnlockBits(returnBmdata);
                image.UnlockBits(bitmapdata);

                return returnMap;
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AdjustBrightness() : " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Copies all four bytes of every pixel into a new 32bpp ARGB bitmap, so the result is
        /// 32-bit whatever the source's format, because LockBits converts the source on read. The
        /// black clear is overwritten everywhere since every byte is written.
        /// </summary>
        public static unsafe Bitmap Clone(Bitmap image)
        {
            try
            {
                Bitmap returnMap;

                try
                {
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                    Graphics g = Graphics.FromImage(returnMap);
                    g.Clear(Color.Black);   // set black background.
                    g.Dispose();
                }

                catch (OutOfMemoryException)
                {
                    Logger.LogDebug("HelperMethods.cs - OutOfMemoryException : AdjustBrightness.returnMap");

                    System.GC.WaitForPendingFinalizers();
                    // Here the skipped clear has no effect on the result, because every byte of
                    // the new bitmap is copied from the source.
                    returnMap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                }

                BitmapData bitmapdata =
                    image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                BitmapData returnBmdata =
                    returnMap.LockBits(new Rectangle(0, 0, returnMap.Width, returnMap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

                byte* ptr = (byte*)(void*)bitmapdata.Scan0;
                byte* returnPtr = (byte*)(void*)returnBmdata.Scan0;


                for (int i = 0; i < bitmapdata.Height; i++)
                {
                    for (int j = 0; j < bitmapdata.Width; j++)
                    {
                        *returnPtr = *ptr;
                        *(returnPtr + 1) = *(ptr + 1);
                        *(returnPtr + 2) = *(ptr + 2);

                        // Copy the alpha channel.
                        *(returnPtr + 3) = *(ptr + 3);

                        ptr += 4;
                        returnPtr += 4;
                    }
                    ptr += bitmapdata.Stride - (bitmapdata.Width * 4);
                    returnPtr += returnBmdata.Stride - (returnBmdata.Width * 4);
                }

                returnMap.UnlockBits(returnBmdata);
                image.UnlockBits(bitmapdata);

                // The source image is not modified. The caller owns the new bitmap.
                return returnMap;
            }
            catch (Exception exc)
            {
                HandleException.Process("HelperMethods.cs - AdjustBrightness() : " + exc.Message);
                return null;
            }
        }

        #endregion
    }
}
