/*
 * Describes one column by its title and width, stored as XML attributes when serialized.
 */
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    public class ColumnHeader
    {
        [XmlAttribute]
        public string Title { get; set; }
        [XmlAttribute]
        public int Width { get; set; }
    }
}
