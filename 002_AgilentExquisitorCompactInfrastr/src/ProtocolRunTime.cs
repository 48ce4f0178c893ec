/*
 * XML run-time data for a protocol, written as a RunTime element with ConditionEntry items
 * directly inside it and a TotalRuntime attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    [XmlType("RunTime")]
    public class ProtocolRunTime
    {
        public ProtocolRunTime()
        {
            this.ConditionEntry = new List<ConditionEntry>();
            // Stays -1 when the XML carries no TotalRuntime attribute, since the serializer runs
            // this constructor first.
            TotalRuntime = -1;
        }
        /// <summary>
        /// An empty element name falls back to the property name, and XmlElement on a list writes
        /// each item as its own element with no wrapper.
        /// </summary>
        [XmlElement("")]
        public List<ConditionEntry> ConditionEntry { get; set; }
        [XmlAttribute]
        public int TotalRuntime { get; set; }
    }
}
