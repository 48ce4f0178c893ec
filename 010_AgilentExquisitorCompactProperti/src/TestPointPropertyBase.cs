/*
 * Base type for test point properties, whose ID (0 to 65535) is serialized as an XML attribute.
 */
using System;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.PropertiesExtensibility
{
    public class TestPointPropertyBase
    {
        [XmlAttribute]
        public UInt16 ID { get; set; }
    }
}
