using System;
using System.Drawing;

namespace Agilent.Instrumentation.Framework.Core.UI.UITitleLayer
{
    /// <summary>
    /// Fills a rectangle of a device context with a two-colour gradient.
    /// </summary>
    public static class GradientFill
    {
        /// <summary>
        /// Direction of the colour change, read from the layer's fill "direction" attribute.
        /// </summary>
        public enum FillDirection
        {
            LeftToRight = NativeMethods.GRADIENT_FILL_RECT_H,
            TopToBottom = NativeMethods.GRADIENT_FILL_RECT_V
        }

        /// <summary>
        /// The start colour sits at the left (or top) edge and the end colour at the right (or
        /// bottom) edge of rect.
        /// </summary>
        public static bool Fill(IntPtr hdc, Rectangle rect, Color startColor, Color endColor, FillDirection fillDirection)
        {
            NativeMethods.TRIVERTEX[] vertices = new NativeMethods.TRIVERTEX[2];
            vertices[0] = new NativeMethods.TRIVERTEX(rect.Left, rect.Top, startColor);
            vertices[1] = new NativeMethods.TRIVERTEX(rect.Right, rect.Bottom, endColor);
            NativeMethods.GRADIENT_RECT[] mesh = new NativeMethods.GRADIENT_RECT[] { new NativeMethods.GRADIENT_RECT(0, 1) };
            return NativeMethods.GradientFill(hdc, vertices, 2, mesh, 1, (uint)fillDirection);
        }
    }
}
