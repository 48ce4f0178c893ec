/*
 * Reads the soft keyboard's font size and one Key per key element, in document order. That order
 * decides which key wins a tap that falls where key rectangles overlap.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace Agilent.Instrumentation.Framework.UI.UISoftKeyboard
{
    /// <summary>
    /// Reads "text.size" and one &lt;key caption="q" shift="Q" location="x,y" size="w,h"/&gt;
    /// element per key. A caption in braces ({SHIFT}, {BACKSPACE}, {SPACE}, {NEXT}) names a
    /// special key.
    /// </summary>
    public class UISoftKeyboardProperties : UIControlProperties<UISoftKeyboard>
    {
        internal class Key
        {
            public string Caption;
            public string Shift;
            /// <summary>
            /// In the keyboard control's own coordinates. It is compared directly with the press
            /// point.
            /// </summary>
            public Rectangle Bounds;
        }

        internal List<Key> Keys = new List<Key>();
        internal int FontSize = DefaultFontSize;

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
            FontSize = UIAttributes.GetInt(node, "text.size", FontSize);
            foreach (XmlNode keyNode in node.SelectNodes("key"))
            {
                Key key = new Key();
                // The caption attribute is required. Without it, reading .Value on a null
                // attribute throws.
                key.Caption = keyNode.Attributes["caption"].Value;
                key.Shift = keyNode.Attributes["shift"] == null ? key.Caption : keyNode.Attributes["shift"].Value;
                // location "10,20" and size "40,30" give Rectangle(10, 20, 40, 30). A missing part
                // or a value that is not a number throws.
                string[] location = keyNode.Attributes["location"].Value.Split(',');
                string[] size = keyNode.Attributes["size"].Value.Split(',');
                key.Bounds = new Rectangle(int.Parse(location[0]), int.Parse(location[1]), int.Parse(size[0]), int.Parse(size[1]));
                Keys.Add(key);
            }
        }

        protected override UISoftKeyboard Create()
        {
            return new UISoftKeyboard(this);
        }
    }
}
