using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Agilent.Instrumentation.Framework.Core.UI.UITitleLayer
{
    /// <summary>
    /// Alpha blending of one bitmap over another, as the AlphaBlend call of the platform does it:
    /// with AC_SRC_ALPHA each source pixel's alpha (times SourceConstantAlpha) decides how much of
    /// the destination stays; without it only the constant alpha applies. Pixels are read through
    /// System.Drawing, so the source colours come unpremultiplied.
    /// </summary>
    public static class PlatformAPIs
    {
        public static unsafe bool AlphaBlend(Bitmap dest, int xDest, int yDest, int wDest, int hDest, Bitmap src, int xSrc, int ySrc, int wSrc, int hSrc, BlendFunction blendFunction)
        {
            // Sizes differ only when stretching; the source is scaled first in that case.
            Bitmap source = src;
            if (wSrc != wDest || hSrc != hDest || xSrc != 0 || ySrc != 0)
            {
                source = new Bitmap(wDest, hDest, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(source))
                {
                    g.DrawImage(src, new Rectangle(0, 0, wDest, hDest), xSrc, ySrc, wSrc, hSrc, GraphicsUnit.Pixel);
                }
            }
            Rectangle destRect = Rectangle.Intersect(new Rectangle(xDest, yDest, wDest, hDest), new Rectangle(0, 0, dest.Width, dest.Height));
            if (destRect.Width <= 0 || destRect.Height <= 0)
            {
                return false;
            }
            BitmapData d = dest.LockBits(destRect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            BitmapData s = source.LockBits(new Rectangle(destRect.X - xDest, destRect.Y - yDest, destRect.Width, destRect.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                bool perPixel = (blendFunction.AlphaFormat & NativeConstants.AC_SRC_ALPHA) != 0;
                int constant = blendFunction.SourceConstantAlpha;
                for (int y = 0; y < destRect.Height; y++)
                {
                    byte* pd = (byte*)d.Scan0 + y * d.Stride;
                    byte* ps = (byte*)s.Scan0 + y * s.Stride;
                    for (int x = 0; x < destRect.Width; x++, pd += 4, ps += 4)
                    {
                        int alpha = perPixel ? ps[3] * constant / 255 : constant;
                        for (int c = 0; c < 3; c++)
                        {
                            int sc = ps[c] * alpha / 255;
                            int value = sc + pd[c] * (255 - alpha) / 255;
                            pd[c] = (byte)(value > 255 ? 255 : value);
                        }
                    }
                }
            }
            finally
            {
                source.UnlockBits(s);
                dest.UnlockBits(d);
                if (source != src)
                {
                    source.Dispose();
                }
            }
            return true;
        }
    }
}
