/*
 * XML model of a list of ProtocolApplication elements, each pairing a protocol name with an
 * application name held in attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    public class ProtocolApplications
    {
        [XmlElement("ProtocolApplication")]
        public List<ProtocolApplication> ProtocolApplicationList { get; set; }
    }

    public class ProtocolApplication
    {
        [XmlAttribute("Protocol")]
        public string Protocol { get; set; }

        [XmlAttribute("Application")]
        public string Application { get; set; }
    }
}
