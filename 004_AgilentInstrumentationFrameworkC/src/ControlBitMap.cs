/*
 * Static extension helpers for Windows Forms controls and bitmaps. GetSnapshot copies a control's
 * on-screen pixels into a new Bitmap through BitBlt. The brightness methods build a 256-entry
 * lookup table from a percentage and pass every colour byte of a 24-bit copy of the image through
 * it. Brighten and Darken only turn a change into a factor for AdjustBrightness, while AdjustAll
 * makes four dimmed copies in one pass and records how long that pass took in
 * PerformanceMonitoring. Bitmap allocations in GetSnapshot and AdjustBrightness get one retry
 * after waiting for pending finalizers.
 */
namespace Agilent.Instrumentation.Framework.Core
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using Agilent.Instrumentation.Framework.Core.Exceptions;

    public static class ControlBitMap
    {
        #region Fields (6)

        /// <summary>
        /// Draw Actual Image or Just ARGB value
        /// </summary>
        public static bool DrawActual = false;

        public static Bitmap bmpBuffer;
        public static Bitmap bmpBuffer1;
        public static Bitmap bmpBuffer2;

        public static Graphics gBuffer;

        private static int sourceWidth;
        private static int maskWidth;

        private static Bitmap sourceBitmap = null;
        private static unsafe byte* sourcepBase = null;
        private static System.Drawing.Imaging.BitmapData sourceBitmapData = null;
        #endregion Fields

        #region Methods (12)

        // Public Methods (6) 

        /// <summary>
        /// Performance count
        /// </summary>
        public static int Count = 0;

        /// <summary>
        /// Binds to BitBlt in coredll.dll, the Windows CE system library, so GetSnapshot depends on
        /// that platform.
        /// </summary>
        [DllImport("coredll.dll")]
        extern static bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight,
                       IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        /// <summary>
        /// Capture a visible control
        /// </summary>
        /// <param name="Control"></param>
        /// <returns></returns>
        public static Bitmap GetSnapshot(this System.Windows.Forms.Control Control)
        {
            // The copy is one pixel shorter than the control, so the bottom row is left out; e.g.
            // a 240 x 320 control gives a 240 x 319 bitmap.
            Rectangle rect = new Rectangle(0, 0, Control.Width, Control.Height-1);
            Graphics grfx = Control.CreateGraphics();
            Bitmap bmp;

            try
            {
                // If this allocation fails, the method logs, waits for pending finalizers and
                // tries once more; a second failure propagates to the caller.
                bmp = new Bitmap(rect.Width, rect.Height);
            }
            catch (OutOfMemoryException)
            {
                Exceptions.Logger.LogDebug("ControlBitmap.cs - OutOfMemoryException : Snapshot");
                GC.WaitForPendingFinalizers();
                bmp = new Bitmap(rect.Width, rect.Height);
            }


            Graphics gg = Graphics.FromImage(bmp);
            IntPtr hdcDest = gg.GetHdc();
            IntPtr hdcSrc = grfx.GetHdc();
            // Copies rect.Width by rect.Height pixels from the control's device context into the
            // bitmap's, starting at the control's top-left corner.
            BitBlt(hdcDest, 0, 0, rect.Width, rect.Height, hdcSrc, rect.Left, rect.Top, 0xCC0020);
            // The screen Graphics and both HDCs are released here.
            gg.ReleaseHdc(hdcDest);
            grfx.ReleaseHdc(hdcSrc);
            gg.Dispose();
            grfx.Dispose();
            return bmp;
        }

        /// <summary>
        /// Test - Increase brightness
        /// </summary>
        /// <param name="original"></param>
        /// <param name="Percent"></param>
        /// <returns></returns>
        public unsafe static Bitmap AdjustBrightness(this Bitmap original, decimal Percent)
        {
            // Turns the percentage into a factor, e.g. 120 gives 1.2 and 80 gives 0.8.
            Percent /= 100;

            byte[] pix = new byte[256];

            for (int i = 0; i < 256; i++)
            {
                // Each entry is i times the factor, capped at 255 and rounded with decimal's
                // default to-even rounding; with 1.2, entry 100 becomes 120 and entry 250 is
                // capped at 255. A negative factor makes the decimal-to-byte cast throw
                // OverflowException once i is large enough for the product to round below 0.
                pix[i] = (byte)Math.Round(Math.Min(i * Percent, 255));
                // Any entry that rounds to 0 becomes 10, so input 0 always maps to 10 and black
                // never stays fully black.
                if (pix[i] == 0)
                {
                    pix[i] = 10;
                }
            }

            Bitmap bm;
            try
            {
                // Same single retry after waiting for finalizers as in GetSnapshot.
                bm = new Bitmap(original);
            }
            catch (OutOfMemoryException)
            {
                Exceptions.Logger.LogDebug("ControlBitmap.cs - OutOfMemoryException : AdjustBrightness");
                GC.WaitForPendingFinalizers();
                bm = new Bitmap(original);
            }

            // The copy is locked as 24-bit RGB whatever its own pixel format, so every pixel is
            // three bytes.
            System.Drawing.Imaging.BitmapData bd_original = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            int offset = bd_original.Stride;
            IntPtr scan0_tf = bd_original.Scan0;

            byte* ptr = (byte*)scan0_tf.ToPointer();

            // Rows are Stride bytes long, but only Width x 3 of those bytes hold pixels. For
            // example, a width of 10 gives 30 pixel bytes, a stride of 32, and 2 padding bytes
            // skipped after each row.
            int padding = offset - bm.Width * 3;
            int nWidth = bm.Width * 3;

            for (int y = 0; y < bm.Height; y++)
            {
                // Blue, green and red bytes all pass through the same table, so each channel is
                // scaled by the same factor.
                for (int x = 0; x < nWidth; x++)
                {
                    (*ptr) = pix[*ptr];
                    ptr++;
                }
                ptr += padding;
            }

            // The adjusted copy is returned; original is only read.
            bm.UnlockBits(bd_original);
            return bm;

        }

        /// <summary>
        /// Increase brightness
        /// </summary>
        /// <param name="Bitmap"></param>
        /// <param name="PercentChange"></param>
        /// <returns></returns>
        public static Bitmap Brighten(this Bitmap Bitmap, decimal PercentChange)
        {
            // Brighten(20) passes 120 to AdjustBrightness, so the change is in percentage points
            // of each byte's value.
            return Bitmap.AdjustBrightness((100 + PercentChange));
        }

        /// <summary>
        /// Decrease brightness
        /// </summary>
        /// <param name="Bitmap"></param>
        /// <param name="PercentChange"></param>
        /// <returns></returns>
        public static Bitmap Darken(this Bitmap Bitmap, decimal PercentChange)
        {
            // Darken(20) passes 80; a PercentChange above 100 gives a negative factor, which
            // AdjustBrightness cannot cast to byte.
            return Bitmap.AdjustBrightness((100 - PercentChange));
        }

        /// <summary>
        /// Adjust All at one time
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public unsafe static Bitmap AdjustAll(this Bitmap original, ref Bitmap bmp1, ref Bitmap bmp2, ref Bitmap bmp3)
        {
            // Fixed factors of 90, 80, 70 and 60 percent; e.g. byte 200 becomes 180, 160, 140 and
            // 120.
            decimal p1 = (decimal)0.9;
            decimal p2 = (decimal)0.8;
            decimal p3 = (decimal)0.7;
            decimal p4 = (decimal)0.6;

            byte[] pix1 = new byte[256];
            byte[] pix2 = new byte[256];
            byte[] pix3 = new byte[256];
            byte[] pix4 = new byte[256];

            for (int i = 0; i < 256; i++)
            {
                pix1[i] = (byte)Math.Round(Math.Min(i * p1, 255));
                pix2[i] = (byte)Math.Round(Math.Min(i * p2, 255));
                pix3[i] = (byte)Math.Round(Math.Min(i * p3, 255));
                pix4[i] = (byte)Math.Round(Math.Min(i * p4, 255));

                // pix1 is 0 only for input 0, where the other three tables are 0 as well, so this
                // single test sets the floor of 10 for input 0 in all four.
                if (pix1[i] == 0)
                {
                    pix1[i] = 10;
                    pix2[i] = 10;
                    pix3[i] = 10;
                    pix4[i] = 10;
                }
            }

            Bitmap bm1 = new Bitmap(original);
            Bitmap bm2 = new Bitmap(original);
            Bitmap bm3 = new Bitmap(original);
            Bitmap bm4 = new Bitmap(original);

            // All four copies have the original's size and are locked with bm1's rectangle, so one
            // stride and one padding value fit every copy.
            System.Drawing.Imaging.BitmapData bd_original_1 = bm1.LockBits(new Rectangle(0, 0, bm1.Width, bm1.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData bd_original_2 = bm2.LockBits(new Rectangle(0, 0, bm1.Width, bm1.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData bd_original_3 = bm3.LockBits(new Rectangle(0, 0, bm1.Width, bm1.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData bd_original_4 = bm4.LockBits(new Rectangle(0, 0, bm1.Width, bm1.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);



            int offset = bd_original_1.Stride;
            IntPtr ptr_original_1 = bd_original_1.Scan0;
            IntPtr ptr_original_2 = bd_original_2.Scan0;
            IntPtr ptr_original_3 = bd_original_3.Scan0;
            IntPtr ptr_original_4 = bd_original_4.Scan0;

            // Only the pixel loop is timed, in Environment.TickCount milliseconds.
            PerformanceMonitoring.StartTick = Environment.TickCount;

            byte* ptr1 = (byte*)ptr_original_1.ToPointer();
            byte* ptr2 = (byte*)ptr_original_2.ToPointer();
            byte* ptr3 = (byte*)ptr_original_3.ToPointer();
            byte* ptr4 = (byte*)ptr_original_4.ToPointer();

            int padding = offset - bm1.Width * 3;
            int nWidth = bm1.Width * 3;

            for (int y = 0; y < bm1.Height; y++)
            {
                for (int x = 0; x < nWidth; x++)
                {
                    (*ptr1) = pix1[*ptr1];
                    ptr1++;

                    (*ptr2) = pix2[*ptr2];
                    ptr2++;
                    (*ptr3) = pix3[*ptr3];
                    ptr3++;
                    (*ptr4) = pix4[*ptr4];
                    ptr4++;
                }
                ptr1 += padding;
                ptr2 += padding;
                ptr3 += padding;
                ptr4 += padding;
            }



            PerformanceMonitoring.EndTick = Environment.TickCount;
            PerformanceMonitoring.Taken = PerformanceMonitoring.EndTick - PerformanceMonitoring.StartTick;




            bm1.UnlockBits(bd_original_1);
            bm2.UnlockBits(bd_original_2);
            bm3.UnlockBits(bd_original_3);
            bm4.UnlockBits(bd_original_4);

            // The caller gets new copies of the 80, 70 and 60 percent images through the ref
            // parameters, and the working copies are then disposed; the 90 percent image bm1 is
            // the return value.
            bmp1 = new Bitmap(bm2);
            bmp2 = new Bitmap(bm3);
            bmp3 = new Bitmap(bm4);

            bd_original_1 = null;
            bd_original_2 = null;
            bd_original_3 = null;
            bd_original_4 = null;


            bm2.Dispose();
            bm3.Dispose();
            bm4.Dispose();




            return bm1;
        }

        // Private Methods (2) 

        /// <summary>
        /// Get the static bitmap data
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        private unsafe static System.Drawing.Imaging.BitmapData getBitmapData(Bitmap bitmap, ref int width)
        {
            // Locks the whole bitmap for read and write as 24-bit RGB and returns the lock data,
            // so the caller must call UnlockBits; width receives the row size in bytes through
            // ref.
            Rectangle r = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

            // Stride is the number of byte per line of image
            // If this is not a 4 byte multiple we need to correct it
            // to gurantee that it aligns with 4 byte boundaries
            width = r.Width * sizeof(PixelData);
            // Example: a 30-byte row is 2 over a multiple of 4, so width becomes 32; a 28-byte row
            // is kept as it is.
            if (width % 4 != 0)
            {
                width = width + (4 - width % 4);
            }

            return bitmap.LockBits(r, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        }
        #endregion Methods
    }
}
