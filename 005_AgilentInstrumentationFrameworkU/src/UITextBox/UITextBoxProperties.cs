/*
 * Reads the text box settings from its XML node after the base attributes. Each value keeps its
 * default when its attribute is absent.
 */
using System.Drawing;
using System.Xml;

namespace Agilent.Instrumentation.Framework.UI.UITextBox
{
    /// <summary>
    /// Reads "text.caption" (initial text), "text.size", "text.color", "text.watermark",
    /// "text.password" and "text.maxlength".
    /// </summary>
    public class UITextBoxProperties : UIControlProperties<UITextBox>
    {
        internal string Caption = string.Empty;
        /// <summary>
        /// Stored as a float but read as an integer, so the XML can only give whole sizes.
        /// </summary>
        internal float FontSize = DefaultFontSize;
        internal Color TextColor = Color.Black;
        internal string Watermark = string.Empty;
        internal bool Password = false;
        /// <summary>
        /// 32767 matches the WinForms TextBox default limit.
        /// </summary>
        internal int MaxLength = 32767;

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
            Caption = UIAttributes.GetString(node, "text.caption", Caption);
            // The cast passes the current default as the integer fallback.
            FontSize = UIAttributes.GetInt(node, "text.size", (int)FontSize);
            TextColor = UIAttributes.GetColor(node, "text.color", TextColor);
            Watermark = UIAttributes.GetString(node, "text.watermark", Watermark);
            Password = UIAttributes.GetBool(node, "text.password", Password);
            MaxLength = UIAttributes.GetInt(node, "text.maxlength", MaxLength);
        }

        protected override UITextBox Create()
        {
            return new UITextBox(this);
        }
    }
}
