/*
 * Builds the scroll table's settings from its XML node: base attributes first, then row height,
 * font size and the column list, which the table reads through m_Properties.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace Agilent.Instrumentation.Framework.UI.UIScrollTable
{
    /// <summary>
    /// Reads "list.itemheight", "text.size" and one &lt;column title="" width=""/&gt; element
    /// per column.
    /// </summary>
    public class UIScrollTableProperties : UIControlProperties<UIScrollTable>
    {
        /// <summary>
        /// Used both as the height of each row and as the height of the header band.
        /// </summary>
        internal int ItemHeight = 40;
        internal int FontSize = DefaultFontSize;
        internal List<string> Titles = new List<string>();
        internal List<int> Widths = new List<int>();

        public override void InitializerThis(XmlNode node, string Handle)
        {
            base.InitializerThis(node, Handle);
            if (BackColor.IsEmpty)
            {
                // A node with no background colour gets white.
                BackColor = Color.White;
            }
            ItemHeight = UIAttributes.GetInt(node, "list.itemheight", ItemHeight);
            FontSize = UIAttributes.GetInt(node, "text.size", FontSize);
            foreach (XmlNode column in node.SelectNodes("column"))
            {
                // Titles and Widths are filled in step, one entry each per column element. A
                // missing width is 100, and a width that is not a number makes int.Parse throw.
                Titles.Add(column.Attributes["title"] == null ? string.Empty : column.Attributes["title"].Value);
                Widths.Add(column.Attributes["width"] == null ? 100 : int.Parse(column.Attributes["width"].Value));
            }
        }

        protected override UIScrollTable Create()
        {
            return new UIScrollTable(this);
        }
    }
}
