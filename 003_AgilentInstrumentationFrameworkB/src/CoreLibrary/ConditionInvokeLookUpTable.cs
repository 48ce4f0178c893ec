using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    /// <summary>
    /// The table read from Settings\ConditionInvokeTable.xml: for each run option, the protocol
    /// condition key it sets and the condition value for each choice.
    /// </summary>
    [XmlRoot("ConditionInvokeLookUpTable")]
    public class ConditionInvokeLookUpTable
    {
        public enum ConditionInvokeItem
        {
            RNAWorkflow,
            EnzymaticFragmentation,
            CaptureSize
        }

        [XmlElement("ConditionInvoke")]
        public List<ConditionInvoke> ConditionInvokeList { get; set; }

        /// <summary>
        /// Returns the entry of the given name, or null when the table has none.
        /// </summary>
        public ConditionInvoke GetConditionInvoke(string name)
        {
            if (ConditionInvokeList == null)
            {
                return null;
            }
            return ConditionInvokeList.FirstOrDefault(c => c.Name == name);
        }
    }
}
