using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// One condition of the protocol condition table; ConditionValue holds "true" or "false".
    /// </summary>
    public class ConditionEntry
    {
        [XmlAttribute]
        public string ConditionKey { get; set; }

        [XmlAttribute]
        public string ConditionType { get; set; }

        [XmlAttribute]
        public string ConditionValue { get; set; }

        public ConditionEntry Clone()
        {
            return new ConditionEntry()
            {
                ConditionKey = this.ConditionKey,
                ConditionType = this.ConditionType,
                ConditionValue = this.ConditionValue
            };
        }
    }
}
