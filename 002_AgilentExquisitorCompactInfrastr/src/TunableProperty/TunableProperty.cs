/*
 * Root of the tunable-property XML: a NumberOfProperty attribute plus two wrapped lists,
 * Operations holding Operation items and Properties holding Property items. NumberOfProperty is
 * stored on its own, not computed from either list, so it can differ from their counts.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Agilent.Exquisitor.Compact.Infrastructure.TunableProperty
{
    public class TunableProperty
    {
        public TunableProperty()
        {
            TunableOperationList = new List<TunableOperation>();
            OperationPropertyList = new List<OperationProperty>();
        }
        [XmlAttribute]
        public uint NumberOfProperty { get; set; }
        [XmlArrayAttribute("Operations"), XmlArrayItemAttribute("Operation")]
        public List<TunableOperation> TunableOperationList { get; set; }
        [XmlArrayAttribute("Properties"), XmlArrayItemAttribute("Property")]
        public List<OperationProperty> OperationPropertyList { get; set; }
    }
}
