/*
 * Reads the caption, font size, text colour and starting state from the dialog node, each keeping
 * its default when the attribute is absent, and builds the check box from them.
 */
using System.Drawing;
using System.Xml;

namespace Agilent.Instrumentation.Framework.UI.UICheckBox
{
    /// <summary>
    /// Reads "text.caption", "text.size", "text.color" and "control.checked".
    /// </summary>
    public class UICheckBoxProperties : UIControlProperties<UICheckBox>
    {
        internal string Caption = string.Empty;
        internal int FontSize = DefaultFontSize;
        internal Color TextColor = Color.Black;
        internal bool Checked = false;

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
            Caption = UIAttributes.GetString(node, "text.caption", Caption);
            FontSize = UIAttributes.GetInt(node, "text.size", FontSize);
            TextColor = UIAttributes.GetColor(node, "text.color", TextColor);
            Checked = UIAttributes.GetBool(node, "control.checked", Checked);
        }

        protected override UICheckBox Create()
        {
            UICheckBox checkBox = new UICheckBox(this, Name, Caption, Location, Size, FontSize, TabIndex, FormName);
            checkBox.ForeColor = TextColor;
            // Set through the setter: true switches the picture and raises StateChanged; false
            // matches the initial state and does nothing.
            checkBox.UIChecked = Checked;
            return checkBox;
        }
    }
}
