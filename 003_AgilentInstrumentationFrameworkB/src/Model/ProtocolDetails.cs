/*
 * XML model of the supported protocol list, where each protocol has an application, a name and
 * versions that each carry a selected flag and a path. ProtocolDetails reads and writes the whole
 * list with XmlSerializer. It can also move one protocol to the front of the list and save the
 * file again.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    public class Protocol
    {
        [XmlAttribute("Application")]
        public string Application { get; set; }

        [XmlAttribute("Name")]
        public string ProtocolName { get; set; }

        /// <summary>
        /// With no Xml attribute, XmlSerializer writes this as a Version element that wraps one
        /// ProtocolVersion element per entry.
        /// </summary>
        public List<ProtocolVersion> Version { get; set; }
    }

    public class ProtocolVersion
    {
        [XmlAttribute("Name")]
        public string Version { get; set; }

        [XmlElement("Selected")]
        public bool Selected { get; set; }

        [XmlElement("Path")]
        public string Path { get; set; }
    }

    public class ProtocolDetails
    {
        /// <summary>
        /// Indicates the run protocol
        /// </summary>
        public List<Protocol> Protocols { get; set; }

        /// <summary>
        /// Saves the protocol details to the given xml file
        /// </summary>
        public void Serialize(ProtocolDetails details, string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ProtocolDetails));
            // StreamWriter replaces any existing content of the file at path.
            using (TextWriter writer = new StreamWriter(path))
            {
                serializer.Serialize(writer, details);
            }
        }

        public ProtocolDetails Deserializer(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ProtocolDetails));
            TextReader reader = new StreamReader(path);
            object obj = serializer.Deserialize(reader);
            ProtocolDetails protocolDetails = (ProtocolDetails)obj;
            reader.Close();
            return protocolDetails;
        }

        public void UpdateLastRunProtocol(string protocolName)
        {
            // First throws if no protocol has exactly this name; the match is then moved to index
            // 0, so the last run protocol comes first in the saved list.
            Protocol protocol = this.Protocols.First(x => x.ProtocolName == protocolName);
            this.Protocols.Remove(protocol);
            this.Protocols.Insert(0, protocol);

            // The read-only flag is cleared so the file can be written, then set again; setting
            // Normal and then ReadOnly drops any other attributes the file had.
            FileInfo path = new FileInfo(PathCollection.SupportedProtocolListFilePath);
            //Remove readonly from file attribute.
            path.Attributes = FileAttributes.Normal;
            // Save to xml
            Serialize(this, PathCollection.SupportedProtocolListFilePath);
            //Restore file attribute to readonly.
            path.Attributes = FileAttributes.ReadOnly;
        }
    }
}
