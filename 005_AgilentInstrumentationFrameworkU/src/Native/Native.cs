using System;
using Agilent.Instrumentation.Framework.Core.UI.UITitleLayer;

namespace Agilent.Instrumentation.Framework.UI
{
    /// <summary>
    /// GDI drawing calls for the controls of this assembly, passed on to the core's
    /// NativeMethods, which picks coredll, gdi32 or System.Drawing for the platform.
    /// </summary>
    public static class Native
    {
        public static IntPtr CreatePen(int penStyle, int width, int color)
        {
            return NativeMethods.CreatePen(penStyle, width, color);
        }

        public static IntPtr CreateSolidBrush(int color)
        {
            return NativeMethods.CreateSolidBrush(color);
        }

        public static IntPtr SelectObject(IntPtr hdc, IntPtr gdiObject)
        {
            return NativeMethods.SelectObject(hdc, gdiObject);
        }

        public static bool DeleteObject(IntPtr gdiObject)
        {
            return NativeMethods.DeleteObject(gdiObject);
        }

        public static bool RoundRect(IntPtr hdc, int left, int top, int right, int bottom, int width, int height)
        {
            return NativeMethods.RoundRect(hdc, left, top, right, bottom, width, height);
        }

        public static bool SquareRect(IntPtr hdc, int left, int top, int right, int bottom)
        {
            return NativeMethods.Rectangle(hdc, left, top, right, bottom);
        }
    }
}
