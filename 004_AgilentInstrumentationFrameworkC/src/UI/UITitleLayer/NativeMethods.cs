/*
 * Wraps a small set of GDI drawing calls so the same call works on WinCE, desktop Windows and
 * Unix. Each public wrapper reads Environment.OSVersion.Platform on every call. WinCE goes to the
 * coredll imports and anything else to the gdi32/msimg32 imports. For Unix, five wrappers instead
 * go to the managed ManagedGdi versions: RoundRect, Rectangle, CreateSolidBrush, CreatePen,
 * SelectObject, DeleteObject and GradientFill. Every wrapper catches all exceptions, reports them
 * through HandleException.Process and returns false or IntPtr.Zero. A caller therefore cannot tell
 * a thrown exception from a plain GDI failure. The nested structs and enum give these calls their
 * native argument layouts.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Agilent.Instrumentation.Framework.Core.UI.UITitleLayer
{
    public class NativeMethods
    {
        /// <summary>
        /// These are the dwMode values for GradientFill. H blends from left to right across each
        /// GRADIENT_RECT, and V blends from top to bottom.
        /// </summary>
        public const int GRADIENT_FILL_RECT_H = 0x00000000;
        public const int GRADIENT_FILL_RECT_V = 0x00000001;
        /// <summary>
        /// Pen styles for CreatePen's fnPenStyle. PS_NULL makes a pen that draws nothing, so
        /// RoundRect or Rectangle then paints only the brush fill with no outline.
        /// </summary>
        public const int PS_SOLID = 0;
        public const int PS_DASH = 1;
        public const int PS_NULL = 5;

        #region WinCE P/Invoke Declarations

        /// <summary>
        /// The private imports can be reached only through the same-named wrappers below. The
        /// public GradientFillCE, TransparentImageCE and PolylineCE can also be called directly,
        /// which skips both the platform check and the exception handling. For RoundRect, nWidth
        /// and nHeight give the size of the corner ellipse.
        /// </summary>
        [DllImport("coredll", EntryPoint = "RoundRect")]
        private static extern bool RoundRectCE(IntPtr hdc, int nLeftRect, int nTopRect,
                            int nRightRect, int nBottomRect, int nWidth, int nHeight);

        [DllImport("coredll", EntryPoint = "Rectangle")]
        private static extern bool RectangleCE(IntPtr hdc, int nLeftRect, int nTopRect,
                            int nRightRect, int nBottomRect);

        /// <summary>
        /// crColor is a Win32 COLORREF laid out as 0x00BBGGRR, so pure red is 0x000000FF, not a
        /// System.Drawing ARGB value.
        /// </summary>
        [DllImport("coredll", EntryPoint = "CreateSolidBrush")]
        private static extern IntPtr CreateSolidBrushCE(int crColor);

        [DllImport("coredll", EntryPoint = "CreatePen")]
        private static extern IntPtr CreatePenCE(int fnPenStyle, int nWidth,
                                                                    int crColor);

        /// <summary>
        /// Returns the handle that was selected into the device context before. Under GDI rules,
        /// that old handle must be selected back before the created pen or brush is passed to
        /// DeleteObject.
        /// </summary>
        [DllImport("coredll", EntryPoint = "SelectObject")]
        private static extern IntPtr SelectObjectCE(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("coredll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObjectCE(IntPtr hObject);

        /// <summary>
        /// SetLastError = true lets a caller read the failure code with Marshal.GetLastWin32Error
        /// after a false return. The arrays are marshalled as contiguous native structs, so the
        /// field order in TRIVERTEX and GRADIENT_RECT must match the native layout.
        /// </summary>
        [DllImport("coredll", EntryPoint = "GradientFill", SetLastError = true)]
        public static extern bool GradientFillCE(IntPtr hdc, TRIVERTEX[] pVertex,
                               uint dwNumVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);

        /// <summary>
        /// Source pixels whose color equals crTransparent (a COLORREF) are not copied. When the
        /// source and destination sizes differ, the image is stretched to fit.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "TransparentImage")]
        public static extern bool TransparentImageCE(IntPtr hdcDest, int nXOriginDest, int nYOriginDest,
                                                               int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc,
                                                               int nYOriginSrc, int nWidthSrc, int nHeightSrc, uint crTransparent);

        [DllImport("coredll", EntryPoint = "GetCapture")]
        private static extern IntPtr GetCaptureCE();

        /// <summary>
        /// Sets the binary raster mode used by later pen drawing and returns the previous mode.
        /// </summary>
        [DllImport("coredll", EntryPoint = "SetROP2")]
        private static extern IntPtr SetROP2CE(IntPtr hDC, ROP rop);

        /// <summary>
        /// Points is a flat array of x,y pairs, and each pair is marshalled as one native POINT.
        /// For example, a 3-point line needs {x0,y0,x1,y1,x2,y2} with cPoints = 3, so the array
        /// must hold at least 2 × cPoints ints.
        /// </summary>
        [DllImport("coredll", EntryPoint = "Polyline")]
        public static extern bool PolylineCE(IntPtr hdc, int[] Points, int cPoints);
        
        #endregion

        #region Win P/Invoke Declarations

        /// <summary>
        /// Desktop counterparts bound to gdi32 (msimg32 for gradient and transparent drawing), used
        /// whenever the platform is not WinCE.
        /// </summary>
        [DllImport("gdi32", EntryPoint = "RoundRect")]
        private static extern bool RoundRectWin(IntPtr hdc, int nLeftRect, int nTopRect,
                            int nRightRect, int nBottomRect, int nWidth, int nHeight);

        [DllImport("gdi32", EntryPoint = "Rectangle")]
        private static extern bool RectangleWin(IntPtr hdc, int nLeftRect, int nTopRect,
                            int nRightRect, int nBottomRect);

        [DllImport("gdi32", EntryPoint = "CreateSolidBrush")]
        private static extern IntPtr CreateSolidBrushWin(int crColor);

        [DllImport("gdi32", EntryPoint = "CreatePen")]
        private static extern IntPtr CreatePenWin(int fnPenStyle, int nWidth,
                                                                    int crColor);

        [DllImport("gdi32", EntryPoint = "SelectObject")]
        private static extern IntPtr SelectObjectWin(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObjectWin(IntPtr hObject);

        [DllImport("msimg32", EntryPoint = "GradientFill", SetLastError = true)]
        public static extern bool GradientFillWin(IntPtr hdc, TRIVERTEX[] pVertex,
                               uint dwNumVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);

        /// <summary>
        /// On desktop Windows, the counterpart of TransparentImage is TransparentBlt in msimg32,
        /// which takes the same arguments.
        /// </summary>
        [DllImport("msimg32", EntryPoint = "TransparentBlt")]
        public static extern bool TransparentImageWin(IntPtr hdcDest, int nXOriginDest, int nYOriginDest,
                                                               int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc,
                                                               int nYOriginSrc, int nWidthSrc, int nHeightSrc, uint crTransparent);

        [DllImport("gdi32", EntryPoint = "GetCapture")]
        private static extern IntPtr GetCaptureWin();

        [DllImport("gdi32", EntryPoint = "SetROP2")]
        private static extern IntPtr SetROP2Win(IntPtr hDC, ROP rop);

        [DllImport("gdi32", EntryPoint = "Polyline")]
        public static extern bool PolylineWin(IntPtr hdc, int[] Points, int cPoints);

        #endregion

        #region WinCE/Win Common Methods

        /// <summary>
        /// If a native library or entry point is missing, the resulting exception is caught here
        /// too and the method returns false. A false result can therefore mean either that drawing
        /// failed or that something was thrown.
        /// </summary>
        public static bool RoundRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight)
        {
            try
            {
                bool status = false;
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    status = RoundRectCE(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect, nWidth, nHeight);
                }
                else if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    status = ManagedGdi.RoundRect(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect, nWidth, nHeight);
                }
                else
                {
                    status = RoundRectWin(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect, nWidth, nHeight);
                }
                return status;
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - RoundRect() : " + x.Message)));
                return false;
            }
        }

        /// <summary>
        /// In GDI the outline is drawn with the currently selected pen and the inside is filled
        /// with the selected brush. The platform dispatch is the same three-way split as RoundRect.
        /// </summary>
        public static bool Rectangle(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect)
        {
            try
            {
                bool status = false;
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    status = RectangleCE(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect);
                }
                else if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    status = ManagedGdi.Rectangle(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect);
                }
                else
                {
                    status = RectangleWin(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect);
                }
                return status;
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - Rectangle() : " + x.Message)));
                return false;
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero both when creation fails and when an exception is thrown. The caller
        /// owns any non-zero handle and must release it through DeleteObject.
        /// </summary>
        public static IntPtr CreateSolidBrush(int crColor)
        {
            try
            {
                IntPtr status = IntPtr.Zero;
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    status = CreateSolidBrushCE(crColor);
                }
                else if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    status = ManagedGdi.CreateSolidBrush(crColor);
                }
                else
                {
                    status = CreateSolidBrushWin(crColor);
                }
                return status;
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - CreateSolidBrush() : " + x.Message)));
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// The handle ownership works as in CreateSolidBrush. In GDI, nWidth 0 draws lines one
        /// pixel wide whatever the mapping mode.
        /// </summary>
        public static IntPtr CreatePen(int fnPenStyle, int nWidth,int crColor)
        {
            try
            {
                IntPtr status = IntPtr.Zero;
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    status = CreatePenCE(fnPenStyle, nWidth, crColor);
                }
                else if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    status = ManagedGdi.CreatePen(fnPenStyle, nWidth, crColor);
                }
                else
                {
                    status = CreatePenWin(fnPenStyle, nWidth, crColor);
                }
                return status;
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - CreatePen() : " + x.Message)));
                return IntPtr.Zero;
            }

        }

        /// <summary>
        /// On failure or exception this returns IntPtr.Zero. A caller storing the result as the old
        /// object to restore must check for that value before reselecting it.
        /// </summary>
        public static IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj)
        {
            try
            {
                IntPtr status = IntPtr.Zero;
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    status = SelectObjectCE(hdc, hgdiobj);
                }
                else if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    status = ManagedGdi.SelectObject(hdc, hgdiobj);
                }
                else
                {
                    status = SelectObjectWin(hdc, hgdiobj);
                }
                return status;
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - SelectObject() : " + x.Message)));
                return IntPtr.Zero;
            }
        }

        public static bool DeleteObject(IntPtr hObject)
        {
            try
            {
                bool status = false;
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    status = DeleteObjectCE(hObject);
                }
                else if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    status = ManagedGdi.DeleteObject(hObject);
                }
                else
                {
                    status = DeleteObjectWin(hObject);
                }
                return status;
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - DeleteObject() : " + x.Message)));
                return false;
            }
        }

        /// <summary>
        /// dwNumVertex and dwNumMesh go only to the native calls; the Unix branch hands ManagedGdi
        /// just the arrays and the mode. For one rectangle, pass vertices {top-left, bottom-right},
        /// mesh {new GRADIENT_RECT(0, 1)} and counts 2 and 1.
        /// </summary>
        public static bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode)
        {
            try
            {
                bool status = false;
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    status = GradientFillCE(hdc, pVertex, dwNumVertex, pMesh, dwNumMesh, dwMode);
                }
                else if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    status = ManagedGdi.GradientFill(hdc, pVertex, pMesh, dwMode);
                }
                else
                {
                    status = GradientFillWin(hdc, pVertex, dwNumVertex, pMesh, dwNumMesh, dwMode);
                }
                return status;
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - GradientFill() : " + x.Message)));
                return false;
            }
        }

        /// <summary>
        /// This has only two branches. Every platform other than WinCE, Unix included, goes to the
        /// msimg32 TransparentBlt import. The Bitmap overload below is the one that reaches
        /// ManagedGdi.
        /// </summary>
        public static bool TransparentImage(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, uint crTransparent)
        {
            try
            {
                bool status = false;
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    status = TransparentImageCE(hdcDest, nXOriginDest, nYOriginDest, nWidthDest, nHeightDest, hdcSrc, nXOriginSrc, nYOriginSrc, nWidthSrc, nHeightSrc, crTransparent);
                }
                else
                {
                    status = TransparentImageWin(hdcDest, nXOriginDest, nYOriginDest, nWidthDest, nHeightDest, hdcSrc, nXOriginSrc, nYOriginSrc, nWidthSrc, nHeightSrc, crTransparent);
                }
                return status;
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - TransparentImage() : " + x.Message)));
                return false;
            }
        }

        /// <summary>
        /// The same copy between two bitmaps, for where the source cannot be read back through its
        /// device context (System.Drawing on Mono).
        /// </summary>
        public static bool TransparentImage(Bitmap bmpDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, Bitmap bmpSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, uint crTransparent)
        {
            try
            {
                return ManagedGdi.TransparentImage(bmpDest, nXOriginDest, nYOriginDest, nWidthDest, nHeightDest, bmpSrc, nXOriginSrc, nYOriginSrc, nWidthSrc, nHeightSrc, crTransparent);
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - TransparentImage() : " + x.Message)));
                return false;
            }
        }

        /// <summary>
        /// This has the same two-way split as the handle-based TransparentImage, so anything that
        /// is not WinCE uses the desktop import. It returns IntPtr.Zero when no window has the
        /// capture and also after an exception.
        /// </summary>
        public static IntPtr GetCapture()
        {
            try
            {
                IntPtr status = IntPtr.Zero;
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    status = GetCaptureCE();
                }
                else
                {
                    status = GetCaptureWin();
                }
                return status;
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - GetCapture() : " + x.Message)));
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns the previous raster mode as an IntPtr. If an exception is thrown, it returns
        /// IntPtr.Zero instead.
        /// </summary>
        public static IntPtr SetROP2(IntPtr hDC, ROP rop)
        {
            try
            {
                IntPtr status = IntPtr.Zero;
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    status = SetROP2CE(hDC, rop);
                }
                else
                {
                    status = SetROP2Win(hDC, rop);
                }
                return status;
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - SetROP2() : " + x.Message)));
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// cPoints counts points, not ints, and only WinCE is split from the desktop import.
        /// </summary>
        public static bool Polyline(IntPtr hdc, int[] Points, int cPoints )
        {
            try
            {
                bool status = false;
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    status = PolylineCE(hdc, Points, cPoints);
                }
                else
                {
                    status = PolylineWin(hdc, Points, cPoints);
                }
                return status;
            }
            catch (Exception x)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process((("NativeMethods.cs - Polyline() : " + x.Message)));
                return false;
            }
        }

        #endregion

        #region User Structs

        /// <summary>
        /// Mirrors the native vertex: x and y, then four 16-bit channels. The declaration order
        /// must stay as it is because the struct is marshalled without reordering.
        /// </summary>
        public struct TRIVERTEX
        {
            public int x;
            public int y;
            public ushort Red;
            public ushort Green;
            public ushort Blue;
            public ushort Alpha;
            /// <summary>
            /// The Color components are bytes. They are widened to ushort and go through the shift
            /// in the second constructor.
            /// </summary>
            public TRIVERTEX(int x, int y, Color color) : this(x, y, 
                color.R, color.G, color.B, color.A) { }
            public TRIVERTEX(int x, int y, ushort red, ushort green, ushort blue, ushort alpha)
            {
                this.x = x;
                this.y = y;
                // GDI gradient channels are 16-bit with the color in the high byte, so each 8-bit
                // value is shifted left by 8: 0xFF becomes 0xFF00 and 0x80 becomes 0x8000. A
                // larger value passed directly loses its high bits in the cast, so 0x1FF << 8 =
                // 0x1FF00 truncates to 0xFF00.
                this.Red = (ushort)(red << 8);
                this.Green = (ushort)(green << 8);
                this.Blue = (ushort)(blue << 8);
                this.Alpha = (ushort)(alpha << 8);
            }
        }

        /// <summary>
        /// Both fields are indices into the TRIVERTEX array passed with it, so new GRADIENT_RECT(0,
        /// 1) fills between vertex 0 and vertex 1.
        /// </summary>
        public struct GRADIENT_RECT
        {
            public uint UpperLeft;
            public uint LowerRight;
            public GRADIENT_RECT(uint ul, uint lr)
            {
                this.UpperLeft = ul;
                this.LowerRight = lr;
            }
        }

        /// <summary>
        /// Starting from R2_BLACK = 1, each name is one more than the one before it, so R2_XORPEN
        /// is 7, R2_COPYPEN is 13 and R2_WHITE is 16. R2_LAST repeats 16 instead of adding a new
        /// value.
        /// </summary>
        public enum ROP
        {
            R2_BLACK = 1,
            R2_NOTMERGEPEN,
            R2_MASKNOTPEN,
            R2_NOTCOPYPEN,
            R2_MASKPENNOT,
            R2_NOT,
            R2_XORPEN,
            R2_NOTMASKPEN,
            R2_MASKPEN,
            R2_NOTXORPEN,
            R2_NOP,
            R2_MERGENOTPEN,
            R2_COPYPEN,
            R2_MERGEPENNOT,
            R2_MERGEPEN,
            R2_WHITE,
            R2_LAST = 16
        }

        #endregion
    }
}
