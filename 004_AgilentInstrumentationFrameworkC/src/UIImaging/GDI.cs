using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Core.UIImaging
{
    #region GDI Helper

    /// <summary>
    /// GDI is a static class providing platform invoke (marshalling via static DLL entry points) for Windows CE Graphics
    /// Related API calls from the GDI subsystem. Do NOT refer directly to this class. Refer instead to methods of the
    /// <see cref="System.Drawing.Graphics"/>class which implements the majority of its methods by calls to GDI.
    /// </summary>
    /// <remarks>
    /// GDI methods form the building blocks of many of the .NET methods in the System.Drawing.* namespace though
    /// these calls may be relatively deep in the object layouts.
    /// <note type="implement">
    /// Implementors note:When adding new entry points take care to select the correct marshalling option, especially
    /// for 16 vs 32 bit returns.
    /// </note>
    /// </remarks>
    // Global static methods for GDI
    public static class GDI
    {
        /// <summary>
        /// the following are ROP for bitblit
        /// </summary>
        public enum ROP
        {
            R2_BLACK = 1,
            R2_NOTMERGEPEN = 2,
            R2_MASKNOTPEN = 3,
            R2_NOTCOPYPEN = 4,
            R2_MASKPENNOT = 5,
            R2_NOT = 6,
            R2_XORPEN = 7,
            R2_NOTMASKPEN = 8,
            R2_MASKPEN = 9,
            R2_NOTXORPEN = 10,
            R2_NOP = 11,
            R2_MERGENOTPEN = 12,
            R2_COPYPEN = 13,
            R2_MERGEPENNOT = 14,
            R2_MERGEPEN = 15,
            R2_WHITE = 16
        }

        /// <summary>
        /// PEN Styles for GDI
        /// </summary>
        public enum PS
        {
            PS_SOLID = 0x00000000,
            PS_DASH = 0x00000001,
            PS_NULL = 0x00000005
        }

        public enum STOCKOBJECT
        {
            WHITE_BRUSH = 0,
            LTGRAY_BRUSH = 1,
            GRAY_BRUSH = 2,
            DKGRAY_BRUSH = 3,
            BLACK_BRUSH = 4,
            NULL_BRUSH = 5,
            HOLLOW_BRUSH = NULL_BRUSH,
            WHITE_PEN = 6,
            BLACK_PEN = 7,
            NULL_PEN = 8,
            OEM_FIXED_FONT = 10,
            ANSI_FIXED_FONT = 11,
            ANSI_VAR_FONT = 12,
            SYSTEM_FONT = 13,
            DEVICE_DEFAULT_FONT = 14,
            DEFAULT_PALETTE = 15,
            SYSTEM_FIXED_FONT = 16,
        }

        #region  windows hook method

        public enum BKMODE
        {
            TRANSPARENT = 1,
            OPAQUE = 2,
        }

        public struct TRIVERTEX
        {
            public int x;
            public int y;
            public ushort Red;
            public ushort Green;
            public ushort Blue;
            public ushort Alpha;

            public TRIVERTEX(int x, int y, System.Drawing.Color color)
            {
                this.x = x;
                this.y = y;
                // GDI colour channels are 16 bits, so each 8-bit channel goes into the high byte,
                // for example 0xFF becomes 0xFF00.
                this.Red = (ushort)(color.R << 8);
                this.Green = (ushort)(color.G << 8);
                this.Blue = (ushort)(color.B << 8);
                this.Alpha = (ushort)(color.A << 8);
            }
        }

        /// <summary>
        /// Indexes into the vertex array for a rectangle's two corners.
        /// </summary>
        public struct GRADIENT_RECT
        {
            public uint UpperLeft;
            public uint LowerRight;
        }

        public enum FILLMODE : uint
        {
            GRADIENT_FILL_RECT_H = 0x00000000,
            GRADIENT_FILL_RECT_V = 0x00000001,
            GRADIENT_FILL_TRIANGLE = 0x00000002,

            LeftToRight = GRADIENT_FILL_RECT_H,
            TopToBottom = GRADIENT_FILL_RECT_V
        }

        #region External methods

        // 32/16 bit argument issue: sustations of all arguments and return to be int or long
        // on IA32 these are all 32 bits however newer devices may have 64 bit capability
        // thus it is largely safe to use int as size but there are noted exceptions

        // lpvBits
        // Type: LPVOID Pointer to an array of color data used to set the colors in a rectangle of pixels. Each scan line in the rectangle must 
        // be word-aligned (scan lines that are not word-aligned must be padded with zeros). The color data consists of 1 bit for monochrome bitmaps, 
        // 4 bits for 16-color bitmaps, 8 bits for 256-color bitmaps, and 16 bits (555) or 24 bits (888) for high-color bitmaps. If lpBits is NULL, 
        // CreateBitmap initializes the bitmap to zero.

        // Return Value 32 bit type: HBITMAP 

        // 32 bit arguments:


        [DllImport("coredll.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("coredll.dll")]
        public static extern IntPtr GetCapture();



        /// <summary>
        /// Create a Device Context based on a driver - often a VGA
        /// framebuffer but other drivers are not precluded
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        /// <summary>
        /// Creates a memory device context compatible with the specified device
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern int SaveDC(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern bool RestoreDC(IntPtr hdc, int nSavedDC);

        [DllImport("coredll.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("coredll.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetStockObject(STOCKOBJECT fnObject);

        /// <summary>
        /// Select an object
        /// </summary>
        /// <returns>The return value is the previously selected object ot hte same type 
        /// as the object being replaced</returns>
        [DllImport("coredll.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObject);

        [DllImport("coredll.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Create a bitmap compatible with a device - normally the monitor
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        /// <summary>
        /// Create a bitmap based on a description
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr CreateBitmap(int nWidth, int nHeight, UInt32 cPlanes, UInt32 cBitsPerPel, IntPtr lpvBits);

        /// <summary>
        /// Create a brush for patterning the inside of other objects
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr CreatePatternBrush(IntPtr hbmp);

        /// <summary>
        /// Create a Pen for drawing on device contexts
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr CreatePen(PS fnPenStyle, int nWidth, int crColor);

        /// <summary>
        /// Create a solid brush from a color - used for areal fills
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr CreateSolidBrush(int crColor);

        /// <summary>
        /// Fill a given rectangle with a brush - the contents of the Rect are ignored
        /// </summary>
        public static int FillRect(IntPtr hdc, ref Rectangle lprc, IntPtr hbr)
        {
            Rectangle rc = new Rectangle(lprc.Left, lprc.Top, lprc.Right, lprc.Bottom);
            return FillRectNative(hdc, ref rc, hbr);
        }

        [DllImport("coredll.dll", EntryPoint = "FillRect")]
        private static extern int FillRectNative(IntPtr hdc, ref Rectangle lprc, IntPtr hbr);
	
        /// <summary>
        /// Private; callers use the Rectangle overload below, which builds the vertex and mesh
        /// arrays.
        /// </summary>
        [DllImport("coredll.dll")]
        static extern bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint nVertex, GRADIENT_RECT[] pMesh, uint nCount, FILLMODE ulMode);
        #endregion

        #region  rectangle and polylines

        /// <summary>
        /// Draw a single Rectangle
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool Rectangle(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

        [DllImport("coredll.dll")]
        public static extern bool RoundRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight);

        /// <summary>
        /// Draw muliple lines but do not fill outline
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool Polyline(IntPtr hdc, System.Drawing.Point[] lppt, int cPoints);

        /// <summary>
        /// Line to
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool LineTo(IntPtr hdc, int nXEnd, int nYEnd);

        /// <summary>
        /// Move to without drawing
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool MoveToEx(IntPtr hdc, int X, int Y, IntPtr lpPoint);

        #endregion



        #region  blit xfer

        /// <summary>
        /// BitBlt - Bit Block Transfer - used for ROP3 composites
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        /// <summary>
        /// maskblt MaskBlt
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool MaskBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, IntPtr hbmMask, int xMask, int yMask, uint dwRop);

        /// <summary>
        /// pattern blt using source brush (Pattern)
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool PatBlt(IntPtr hdc, int nXLeft, int nYLeft, int nWidth, int nHeight, uint dwRop);

        /// <summary>
        /// transparentimage bitmap with transparency
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool TransparentImage(IntPtr hdcDest, int DstX, int DstY, int DstCx, int DstCy, IntPtr hSrc, int SrcX, int SrcY, int SrcCx, int SrcCy, UInt32 TransparentColor);

        #endregion

        #region sets nad flags

        /// <summary>
        /// background color, used for .... text
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int SetBkColor(IntPtr hdc, int crColor);

        [DllImport("coredll.dll")]
        public static extern int SetBkMode(IntPtr hdc, BKMODE iBkMode);

        /// <summary>
        /// Set pen xform to blit
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool SetROP2(IntPtr hdc, ROP rop);

        /// <summary>
        /// Returns the error (if set) for the last failed API call - coredll extension 
        /// </summary>
        /// <returns>The error code</returns>
        /// <remarks>THis is an important extension since the .NET layers do not expose error handling</remarks>
        [DllImport("coredll.dll")]
        public static extern int GetLastError();

        #endregion

        #endregion



        /// <summary>
        /// Gradient fill - returns false on error
        /// </summary>
        public static bool GradientFill(IntPtr hdc, Rectangle rect, Color startColor, Color endColor, FILLMODE fillMode)
        {
            // Two vertices, top-left in startColor and bottom-right in endColor; the fill mode
            // sets whether the blend runs across or down.
            TRIVERTEX[] _trivertex = new TRIVERTEX[2] { new TRIVERTEX(rect.X, rect.Y, startColor), new TRIVERTEX(rect.Right, rect.Bottom, endColor) };
            GRADIENT_RECT[] _gradientRect = new GRADIENT_RECT[1] { new GRADIENT_RECT() { UpperLeft = 0, LowerRight = 1 } };

            return GradientFill(hdc, _trivertex, (uint)_trivertex.Length, _gradientRect, (uint)_gradientRect.Length, fillMode);
        }

        /// <summary>
        /// Puts the background ROP3 in the high byte and keeps the foreground in the low bits. For
        /// example back 0x00AA0029 shifted left by 8 is 0xAA002900, masked to 0xAA000000, then ORed
        /// with fore.
        /// </summary>
        public static uint MAKEROP4(uint fore, uint back)
        {
            // The rop4 param as a value with 0xAABBGGRR
            // where:
            // AAGG     is the backrop
            // BBRR     is the foreground rop
            // 
            // backrop byte is the<<8 first then or as fore
            // so: MAKEROP4(fore, back) (((DWORD)(back) << 8 ) & 0xFF000000 | (fore) )
            return ((back << 8) & 0xFF000000) | fore;
        }

        /// <summary>
        /// Win32 COLORREF order is 0x00BBGGRR; alpha is dropped. For example R=0x12, G=0x34, B=0x56
        /// gives 0x563412.
        /// </summary>
        public static int ToWin32Color(this Color color)
        {
            return (color.R) | (color.G << 8) | (color.B << 16);
        }
    }
    #endregion
}
