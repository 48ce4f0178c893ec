/*
 * Names one listed file and its version, both stored as XML attributes.
 */
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class File
    {
        [XmlAttribute] 
        public string Item { get; set; }

        [XmlAttribute] 
        public string Version { get; set; }
    }
}
