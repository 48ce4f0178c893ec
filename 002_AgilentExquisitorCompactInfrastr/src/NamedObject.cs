/*
 * Name, Description and Remarks are serialized by XmlSerializer as attributes of the element
 * rather than as child elements.
 */
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public class NamedObject
    {
        [XmlAttribute()]
        public string Name { get; set; }
        [XmlAttribute()]
        public string Description { get; set; }
        [XmlAttribute()]
        public string Remarks { get; set; }
    }
}
