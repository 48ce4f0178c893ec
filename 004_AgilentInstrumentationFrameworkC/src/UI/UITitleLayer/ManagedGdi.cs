/*
 * Stands in for the GDI calls with System.Drawing on device contexts that Graphics.FromHdc can
 * reopen. Pens and brushes go into one table under counter-made handles, and two further tables
 * record, for each device context, which pen and which brush are selected. SelectObject fills
 * those tables, DrawShape reads them to fill and outline RoundRect and Rectangle paths, and
 * DeleteObject removes an object from the table and from every selection before disposing it.
 * GradientFill and TransparentImage draw without using the selections. All table access takes
 * m_Lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Agilent.Instrumentation.Framework.Core.UI.UITitleLayer
{
    /// <summary>
    /// The GDI calls of NativeMethods done with System.Drawing where neither coredll nor gdi32
    /// exists (Mono on Linux). A device context here is the handle Graphics.GetHdc returns for a
    /// bitmap, which Graphics.FromHdc turns back into a Graphics on the same bitmap. Pens and
    /// brushes are kept in a table under made-up handles, and each device context remembers the
    /// pen and brush selected into it.
    /// </summary>
    internal static class ManagedGdi
    {
        /// <summary>
        /// Guards all three tables and the handle counter.
        /// </summary>
        private static readonly object m_Lock = new object();
        private static readonly Dictionary<IntPtr, object> m_Objects = new Dictionary<IntPtr, object>();
        private static readonly Dictionary<IntPtr, Pen> m_SelectedPens = new Dictionary<IntPtr, Pen>();
        private static readonly Dictionary<IntPtr, Brush> m_SelectedBrushes = new Dictionary<IntPtr, Brush>();
        /// <summary>
        /// Pre-incremented before use, so the first handle is 0x1001 and no handle is ever zero;
        /// IntPtr.Zero therefore always means "none".
        /// </summary>
        private static int m_NextHandle = 0x1000;

        /// <summary>
        /// COLORREF is 0x00BBGGRR.
        /// </summary>
        private static Color FromColorRef(int crColor)
        {
            // Example: 0x0000FF gives red 255, green 0, blue 0.
            return Color.FromArgb(crColor & 0xFF, (crColor >> 8) & 0xFF, (crColor >> 16) & 0xFF);
        }

        private static IntPtr Add(object gdiObject)
        {
            lock (m_Lock)
            {
                IntPtr handle = new IntPtr(++m_NextHandle);
                m_Objects[handle] = gdiObject;
                return handle;
            }
        }

        public static IntPtr CreateSolidBrush(int crColor)
        {
            return Add(new SolidBrush(FromColorRef(crColor)));
        }

        /// <summary>
        /// PS_NULL gives a handle to no pen, so shapes are filled without an outline.
        /// </summary>
        public static IntPtr CreatePen(int fnPenStyle, int nWidth, int crColor)
        {
            if (fnPenStyle == NativeMethods.PS_NULL)
            {
                // The placeholder has a handle but is not a Pen; selecting it stores null as the
                // pen, so DrawShape skips the outline.
                return Add(new object());
            }
            // Widths below 1 become 1, so a pen of width 0 still draws one pixel.
            Pen pen = new Pen(FromColorRef(crColor), Math.Max(1, nWidth));
            if (fnPenStyle == NativeMethods.PS_DASH)
            {
                pen.DashStyle = DashStyle.Dash;
            }
            return Add(pen);
        }

        /// <summary>
        /// Returns the handle of the pen or brush selected before, or IntPtr.Zero when there was
        /// none.
        /// </summary>
        public static IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj)
        {
            lock (m_Lock)
            {
                object gdiObject;
                if (!m_Objects.TryGetValue(hgdiobj, out gdiObject))
                {
                    // An unknown handle selects nothing and returns IntPtr.Zero.
                    return IntPtr.Zero;
                }
                if (gdiObject is Brush)
                {
                    IntPtr old = FindHandle(m_SelectedBrushes, hdc);
                    m_SelectedBrushes[hdc] = (Brush)gdiObject;
                    return old;
                }
                else
                {
                    // Any object that is not a brush is treated as a pen, including the PS_NULL
                    // placeholder, which "as" turns into null.
                    IntPtr old = FindHandle(m_SelectedPens, hdc);
                    m_SelectedPens[hdc] = gdiObject as Pen;
                    return old;
                }
            }
        }

        /// <summary>
        /// Returns the first handle whose object is the one selected, by a linear search of
        /// m_Objects. The callers hold m_Lock while it runs.
        /// </summary>
        private static IntPtr FindHandle<T>(Dictionary<IntPtr, T> selected, IntPtr hdc) where T : class
        {
            T current;
            if (!selected.TryGetValue(hdc, out current) || current == null)
            {
                return IntPtr.Zero;
            }
            foreach (KeyValuePair<IntPtr, object> entry in m_Objects)
            {
                if (entry.Value == (object)current)
                {
                    return entry.Key;
                }
            }
            return IntPtr.Zero;
        }

        public static bool DeleteObject(IntPtr hObject)
        {
            lock (m_Lock)
            {
                object gdiObject;
                if (!m_Objects.TryGetValue(hObject, out gdiObject))
                {
                    return false;
                }
                m_Objects.Remove(hObject);
                // Clearing every selection of the object keeps DrawShape from using it after it
                // has been disposed.
                RemoveSelection(m_SelectedBrushes, gdiObject);
                RemoveSelection(m_SelectedPens, gdiObject);
                if (gdiObject is IDisposable)
                {
                    ((IDisposable)gdiObject).Dispose();
                }
                return true;
            }
        }

        private static void RemoveSelection<T>(Dictionary<IntPtr, T> selected, object gdiObject) where T : class
        {
            // Keys are collected first because a Dictionary cannot be changed while it is being
            // enumerated.
            List<IntPtr> keys = new List<IntPtr>();
            foreach (KeyValuePair<IntPtr, T> entry in selected)
            {
                if (entry.Value == gdiObject)
                {
                    keys.Add(entry.Key);
                }
            }
            foreach (IntPtr key in keys)
            {
                selected.Remove(key);
            }
        }

        public static bool RoundRect(IntPtr hdc, int left, int top, int right, int bottom, int width, int height)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                // Clamps the corner ellipse to between 1 and the shape's size. Example: left 0,
                // right 100, width 20 draws 20x20 corner arcs, and the right-hand arcs start at x
                // 79.
                int w = Math.Max(1, Math.Min(width, right - left));
                int h = Math.Max(1, Math.Min(height, bottom - top));
                path.AddArc(left, top, w, h, 180, 90);
                // The -1 keeps the arcs inside GDI's exclusive right and bottom edges.
                path.AddArc(right - w - 1, top, w, h, 270, 90);
                path.AddArc(right - w - 1, bottom - h - 1, w, h, 0, 90);
                path.AddArc(left, bottom - h - 1, w, h, 90, 90);
                path.CloseFigure();
                return DrawShape(hdc, path);
            }
        }

        public static bool Rectangle(IntPtr hdc, int left, int top, int right, int bottom)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                // Example: left 0, right 10 gives a path from x 0 to x 9, so the outline stays
                // inside GDI's exclusive right edge.
                path.AddRectangle(new Rectangle(left, top, right - left - 1, bottom - top - 1));
                return DrawShape(hdc, path);
            }
        }

        /// <summary>
        /// Fills with the selected brush and outlines with the selected pen, as GDI does.
        /// </summary>
        private static bool DrawShape(IntPtr hdc, GraphicsPath path)
        {
            Brush brush;
            Pen pen;
            // Only the lookup runs under the lock; drawing happens outside it.
            lock (m_Lock)
            {
                m_SelectedBrushes.TryGetValue(hdc, out brush);
                m_SelectedPens.TryGetValue(hdc, out pen);
            }
            using (Graphics g = Graphics.FromHdc(hdc))
            {
                // Filled first so the outline is drawn on top of the fill.
                if (brush != null)
                {
                    g.FillPath(brush, path);
                }
                if (pen != null)
                {
                    g.DrawPath(pen, path);
                }
            }
            return true;
        }

        /// <summary>
        /// Rectangle meshes only, which is what GradientFill.Fill passes.
        /// </summary>
        public static bool GradientFill(IntPtr hdc, NativeMethods.TRIVERTEX[] pVertex, NativeMethods.GRADIENT_RECT[] pMesh, uint dwMode)
        {
            using (Graphics g = Graphics.FromHdc(hdc))
            {
                foreach (NativeMethods.GRADIENT_RECT mesh in pMesh)
                {
                    NativeMethods.TRIVERTEX v1 = pVertex[mesh.UpperLeft];
                    NativeMethods.TRIVERTEX v2 = pVertex[mesh.LowerRight];
                    Rectangle rect = new Rectangle(v1.x, v1.y, v2.x - v1.x, v2.y - v1.y);
                    // Empty or inverted rectangles are skipped rather than given to
                    // LinearGradientBrush.
                    if (rect.Width <= 0 || rect.Height <= 0)
                    {
                        continue;
                    }
                    // TRIVERTEX channels are 16-bit, and the shift keeps the high byte. Example:
                    // 0xFF00 becomes 255.
                    Color c1 = Color.FromArgb(v1.Red >> 8, v1.Green >> 8, v1.Blue >> 8);
                    Color c2 = Color.FromArgb(v2.Red >> 8, v2.Green >> 8, v2.Blue >> 8);
                    // Any mode other than GRADIENT_FILL_RECT_V is drawn horizontally.
                    LinearGradientMode mode = dwMode == NativeMethods.GRADIENT_FILL_RECT_V ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal;
                    using (LinearGradientBrush brush = new LinearGradientBrush(rect, c1, c2, mode))
                    {
                        g.FillRectangle(brush, rect);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copies src over dest, leaving out the source pixels of the transparent colour. Both
        /// rectangles have the same size at every caller, so pixels are compared one by one;
        /// a stretched copy goes through DrawImage with a colour key.
        /// </summary>
        public static unsafe bool TransparentImage(Bitmap dest, int xDest, int yDest, int wDest, int hDest, Bitmap src, int xSrc, int ySrc, int wSrc, int hSrc, uint crTransparent)
        {
            Color key = FromColorRef((int)crTransparent);
            // When the sizes differ, the copy is stretched, and the colour key set on the
            // ImageAttributes hides the transparent colour.
            if (wDest != wSrc || hDest != hSrc)
            {
                using (ImageAttributes attributes = new ImageAttributes())
                using (Graphics g = Graphics.FromImage(dest))
                {
                    attributes.SetColorKey(key, key);
                    g.DrawImage(src, new Rectangle(xDest, yDest, wDest, hDest), xSrc, ySrc, wSrc, hSrc, GraphicsUnit.Pixel, attributes);
                }
                return true;
            }
            // Clips the copy to both bitmaps. Example: a destination 100 wide with xDest 90 and
            // wDest 20 gives w = 10.
            int w = Math.Min(wDest, Math.Min(dest.Width - xDest, src.Width - xSrc));
            int h = Math.Min(hDest, Math.Min(dest.Height - yDest, src.Height - ySrc));
            if (w <= 0 || h <= 0)
            {
                // Nothing overlaps, so nothing is copied.
                return false;
            }
            // Both bitmaps are locked as 32bpp ARGB, so each pixel reads as one int.
            BitmapData d = dest.LockBits(new Rectangle(xDest, yDest, w, h), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            BitmapData s = src.LockBits(new Rectangle(xSrc, ySrc, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < h; y++)
                {
                    int* pd = (int*)((byte*)d.Scan0 + y * d.Stride);
                    int* ps = (int*)((byte*)s.Scan0 + y * s.Stride);
                    for (int x = 0; x < w; x++)
                    {
                        // Only the colour bits are compared, so a source pixel of the key colour
                        // is left out whatever its alpha.
                        if ((ps[x] & 0x00FFFFFF) != (key.ToArgb() & 0x00FFFFFF))
                        {
                            pd[x] = ps[x];
                        }
                    }
                }
            }
            finally
            {
                // Unlocked in finally, so an exception while copying does not leave either bitmap
                // locked.
                src.UnlockBits(s);
                dest.UnlockBits(d);
            }
            return true;
        }
    }
}
