/*
 * XML container for a numbered set of CustomProperty entries, written as repeated Property
 * elements directly under it with CustomSetupId as an attribute; it starts with ID 0 and an empty
 * list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Agilent.Exquisitor.Compact.Infrastructure.TunableProperty
{
    public class CustomSetup
    {
        public CustomSetup()
        {
            CustomSetupId = 0;
            CustomPropertyList = new List<CustomProperty>();
        }
        [XmlAttribute()]
        public uint CustomSetupId { get; set; }
        [XmlElement("Property")]
        public List<CustomProperty> CustomPropertyList { get; set; }
    }
}
