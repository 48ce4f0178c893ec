/*
 * Holds a progress bar's bar color and caption font size, read from the control's XML node after
 * the base settings, and builds the UIProgressBar from them.
 */
using System.Drawing;
using System.Xml;

namespace Agilent.Instrumentation.Framework.UI.UIProgressBar
{
    /// <summary>
    /// Reads "bar.color" (the filled part) and "text.size" (the "done / total" caption).
    /// </summary>
    public class UIProgressBarProperties : UIControlProperties<UIProgressBar>
    {
        internal Color BarColor = Color.FromArgb(0, 120, 215);
        internal int FontSize = 10;

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
            // Each read passes the current value as the fallback, so an absent attribute keeps the
            // default above.
            BarColor = UIAttributes.GetColor(node, "bar.color", BarColor);
            FontSize = UIAttributes.GetInt(node, "text.size", FontSize);
        }

        protected override UIProgressBar Create()
        {
            return new UIProgressBar(this);
        }
    }
}
