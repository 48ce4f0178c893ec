/*
 * XML description of one property of an operation, with its name and decimal-place count as
 * attributes and its units as repeated SupportedUnit child elements with no wrapper. The defaults
 * are an empty name, zero decimal places and an empty unit list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Agilent.Exquisitor.Compact.Infrastructure.TunableProperty
{
    public class OperationProperty
    {
        public OperationProperty()
        {
            Name = string.Empty;
            SupportedUnitList = new List<SupportedUnit>();
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public uint NumberOfDecimalPlace { get; set; }
        [XmlElement(ElementName = "SupportedUnit")]
        public List<SupportedUnit> SupportedUnitList { get; set; }
    }
}
