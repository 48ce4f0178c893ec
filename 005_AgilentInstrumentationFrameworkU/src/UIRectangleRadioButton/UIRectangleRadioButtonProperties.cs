/*
 * Reads a rectangle radio button's caption, font size, text color, checked fill color and initial
 * checked state from its XML node, after the base settings, and creates the button from them.
 * UIRadioButtonProperties derives from it and overrides Create to build the round button.
 */
using System.Drawing;
using System.Xml;

namespace Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton
{
    /// <summary>
    /// Reads "text.caption", "text.size", "text.color", "control.checked" and
    /// "checked.backcolor" (the fill while checked).
    /// </summary>
    public class UIRectangleRadioButtonProperties : UIControlProperties<UIRectangleRadioButton>
    {
        internal string Caption = string.Empty;
        internal int FontSize = DefaultFontSize;
        internal Color TextColor = Color.Black;
        internal Color CheckedColor = SystemColors.Highlight;
        internal bool Checked = false;

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
            // Each read passes the current value as the fallback, so missing attributes keep the
            // defaults above.
            Caption = UIAttributes.GetString(node, "text.caption", Caption);
            FontSize = UIAttributes.GetInt(node, "text.size", FontSize);
            TextColor = UIAttributes.GetColor(node, "text.color", TextColor);
            CheckedColor = UIAttributes.GetColor(node, "checked.backcolor", CheckedColor);
            Checked = UIAttributes.GetBool(node, "control.checked", Checked);
        }

        protected override UIRectangleRadioButton Create()
        {
            return new UIRectangleRadioButton(this);
        }
    }
}
