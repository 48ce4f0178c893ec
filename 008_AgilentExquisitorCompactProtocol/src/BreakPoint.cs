/*
 * Holds one breakpoint: an operation ID and an enabled flag, which starts true. Both properties
 * are marked to serialize as XML attributes.
 */
using System.Xml;
namespace Agilent.Exquisitor.Compact.ProtocolServices
{
    public class BreakPoint{
        public BreakPoint(int operationID)
        {
            OperationID = operationID;
            IsEnabled = true;
        }

        [System.Xml.Serialization.XmlAttribute]
        public int OperationID { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public bool IsEnabled { get; set; }
    }
}
