using System.Drawing;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Core.Forms
{
    /// <summary>
    /// Text measuring for the dialogs. Measures as DrawText with DT_CALCRECT | DT_WORDBREAK does:
    /// the text wraps at the rectangle's width, and a single word wider than that keeps its full
    /// width.
    /// </summary>
    internal sealed class Win32
    {
        /// <summary>
        /// Measures strings.
        /// </summary>
        /// <param name="control">The control whose font is used.</param>
        /// <param name="text">The text.</param>
        /// <param name="rect">The rect; its width sets the wrap width.</param>
        /// <returns>The size of the text string</returns>
        public static Size MeasureString(System.Windows.Forms.Control control, string text, Rectangle rect)
        {
            TextFormatFlags flags = TextFormatFlags.WordBreak;
            if (control is TextBox)
            {
                flags |= TextFormatFlags.TextBoxControl;
            }

            Size span = TextRenderer.MeasureText(text, control.Font, new Size(rect.Width, int.MaxValue), flags);

            // Text boxes get 6 extra pixels of height, as on the device.
            if (control is TextBox)
            {
                span.Height += 6;
            }

            return span;
        }
    }
}
