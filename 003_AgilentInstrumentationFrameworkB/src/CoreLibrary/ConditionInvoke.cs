using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    /// <summary>
    /// One run option of the condition invoke table: Value is the condition key in the protocol's
    /// condition table, ConditionList maps each choice to the condition value.
    /// </summary>
    public class ConditionInvoke
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }

        [XmlElement("Condition")]
        public List<Condition> ConditionList { get; set; }

        /// <summary>
        /// Returns the condition value for the choice, or an empty string when it is not listed.
        /// </summary>
        public string GetConditionValue(string key)
        {
            if (ConditionList == null)
            {
                return string.Empty;
            }
            Condition condition = ConditionList.FirstOrDefault(c => c.Key == key);
            return condition == null ? string.Empty : condition.Value;
        }
    }
}
