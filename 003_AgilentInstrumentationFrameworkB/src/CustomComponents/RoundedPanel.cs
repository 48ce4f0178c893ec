/*
 * Draws a filled rounded rectangle with GDI calls and paints the corners in the parent's
 * background colour, giving child controls a rounded frame. RoundedPanel does all of its drawing
 * in OnPaint, with BackColor as the fill and ForeColor as the outline. HelperMethods.ColorToWin32
 * converts each colour to a Win32 colour value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UI.UITitleLayer;

namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    public class RoundedPanel : UserControl
    {
        public RoundedPanel()
        {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                using (Graphics g = e.Graphics)
                {
                    // Reading Parent.BackColor throws when the panel has no parent; the empty
                    // catch then skips painting for that pass.
                    Color containerBackColor = this.Parent.BackColor;
                    int brushColor = HelperMethods.ColorToWin32(this.BackColor);
                    int penColor = HelperMethods.ColorToWin32(this.ForeColor);
                    // The whole client area is first filled with the parent colour, so the corners
                    // that RoundRect leaves out match what is behind the panel.
                    g.FillRectangle(new SolidBrush(containerBackColor), this.ClientRectangle);

                    IntPtr hDC = g.GetHdc();
                    IntPtr hbrush = NativeMethods.CreateSolidBrush(brushColor);
                    IntPtr hOld = NativeMethods.SelectObject(hDC, hbrush);
                    IntPtr hPen = NativeMethods.CreatePen(0, 1, penColor);
                    IntPtr hOldPen = NativeMethods.SelectObject(hDC, hPen);
                    // The 20×20 ellipse fixes the corner rounding whatever the panel's size; the
                    // selected brush fills the shape and the one-pixel pen outlines it.
                    NativeMethods.RoundRect(hDC, 0, 0, this.Width, this.Height, 20, 20);
                    // The previous brush and pen are selected back before the new ones are
                    // deleted, because a GDI object still selected into a DC should not be
                    // deleted.
                    NativeMethods.SelectObject(hDC, hOld);
                    NativeMethods.SelectObject(hDC, hOldPen);
                    g.ReleaseHdc(hDC);
                    NativeMethods.DeleteObject(hbrush);
                    NativeMethods.DeleteObject(hPen);
                    hDC = System.IntPtr.Zero;
                    hbrush = System.IntPtr.Zero;
                    hOld = System.IntPtr.Zero;
                    hPen = System.IntPtr.Zero;
                    hOldPen = System.IntPtr.Zero;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Left empty so no separate background erase happens before OnPaint, which fills the whole
        /// area itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        private System.ComponentModel.IContainer components = null;


    }

    public static class HelperMethods
    {
        public static int ColorToWin32(Color color)
        {
            // Packs the colour as 0x00BBGGRR and drops alpha: R=0x12, G=0x34, B=0x56 gives
            // 0x563412.
            return color.R | (color.G << 8) | (color.B << 16);
        }
    }
}
