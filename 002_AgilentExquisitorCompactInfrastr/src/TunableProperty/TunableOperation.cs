/*
 * XML entry naming an operation type by string and listing its OperationProperty items as repeated
 * Property elements; both members start empty rather than null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Agilent.Exquisitor.Compact.Infrastructure.TunableProperty
{
    public class TunableOperation
    {
        public TunableOperation()
        {
            Type = string.Empty;
            OperationPropertyList = new List<OperationProperty>();
        }
        [XmlAttribute]
        public string Type { get; set; }
        [XmlElement(ElementName = "Property")]
        public List<OperationProperty> OperationPropertyList { get; set; }
    }
}
