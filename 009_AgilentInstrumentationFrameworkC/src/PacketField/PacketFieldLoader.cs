/*
 * Reads a packet layout XML file into an ordered PacketFieldCollection, plus an optional text
 * encoding and separator byte, and maps a received buffer to an enum ID. The constructor builds
 * one typed field for each usable Field element. MessageID fields also load their enum table from
 * the file named by the EnumList element. MsgQueueBase builds one loader per receiving queue and
 * calls GetEnumID on its reading thread for each packet.
 */
using System;
using System.Text;
using System.Xml;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Comm.PacketField
{
    class PacketFieldLoader
    {
        private Encoding _EncodingMethod;
        private PacketFieldCollection _PacketField = new PacketFieldCollection();
        /// <summary>
        /// Null when the layout has no Separator element; GetEnumID decodes a buffer only in that
        /// case.
        /// </summary>
        private Byte? _Separator;

        public Encoding EncodingMethod
        {
            set { _EncodingMethod = value; }
            get { return _EncodingMethod; }
        }

        public Byte Separator
        {
            get { return (Byte)_Separator; }
        }

        public PacketFieldCollection PacketField
        {
            set { _PacketField = value; }
            get { return _PacketField; }
        }

        public PacketFieldLoader(string PacketFieldXml)
        {
            XmlDocument Doc = null;
            try
            {
                //Create XMLDocument
                Doc = new System.Xml.XmlDocument();
                // With a null resolver, Load does not fetch external resources such as DTDs.
                Doc.XmlResolver = null;
                Doc.Load(PacketFieldXml);
            }
            catch (Exception ex)
            {
                // On a load failure the error is logged and the loader stays empty, with no
                // fields, encoding or separator.
                HandleException.Process("PacketFieldLoader.cs - PacketFieldLoader() : " + ex.Message);
                return;
            }

            XmlElement XElement = Doc.DocumentElement;
            // Only Field elements that carry all three attributes are used, and others are skipped
            // without notice; the // paths search the whole document, not just below the root.
            XmlNodeList NodeList = XElement.SelectNodes("//PacketField/Field[@name and @type and @size]");
            XmlNode EncodingNode = XElement.SelectSingleNode("//PacketField/Encoding");
            // The encoding must be read before the loop, because MessageID fields pass it to
            // AssignEnumList.
            GetEncodingMethod(EncodingNode);
            XmlNode SeparatorNode = XElement.SelectSingleNode("//PacketField/Separator");
            GetSeparatorByte(SeparatorNode);

            foreach (XmlNode Node in NodeList)
            {
                PacketFieldBase PacketFieldBase;

                string Name = Node.Attributes["name"].Value;
                string Type = Node.Attributes["type"].Value;
                string Size = Node.Attributes["size"].Value;
                // "Any" becomes -1; any other value must parse as an int, or Convert throws out of
                // the constructor.
                int szSize = (Size == "Any") ? -1 : Convert.ToInt32(Size);

                // Looked up again for every field, but only MessageID uses it, and every MessageID
                // field gets the same first EnumList element.
                XmlNode ChildNode = XElement.SelectSingleNode("//PacketField/EnumList");
                switch (Type.ToUpper())
                {
                    case "STARTSTOPID":
                        PacketFieldBase = new PacketFieldType.StartStopID(Name, szSize);
                        break;
                    case "MESSAGEID":
                        PacketFieldBase = new PacketFieldType.MessageID(Name, szSize);
                        ((PacketFieldType.MessageID)PacketFieldBase).AssignEnumList(ChildNode, EncodingMethod);
                        break;
                    case "CUSTOMFIELD":
                        PacketFieldBase = new PacketFieldType.CustomField(Name, szSize);
                        break;
                    case "FRAGMENTCOUNT":
                        PacketFieldBase = new PacketFieldType.FragmentCount(Name, szSize);
                        break;
                    case "TOTALLENGTH":
                        PacketFieldBase = new PacketFieldType.TotalLength(Name, szSize);
                        break;
                    case "MESSAGEDATA":
                        // MessageData gets no name or size, so its Size stays 0 and it adds
                        // nothing to offsets in GetEnumID.
                        PacketFieldBase = new PacketFieldType.MessageData();
                        break;
                    case "CHECKSUM":
                        PacketFieldBase = new PacketFieldType.Checksum(Name, szSize);
                        break;
                    default:
                        // Not caught here, so an unknown type ends construction with an exception
                        // that reaches the caller.
                        throw new Exception("Invalid Field Type: " + Type);
                }
                PacketField.Add(PacketFieldBase);
            }
        }

        /// <summary>
        /// Finds the message ID by fixed offsets. It sums the Size of each field listed before the
        /// first MessageID field, copies MessageID.Size bytes from there into that field's Enum and
        /// looks them up. Example: a 1-byte StartStopID and a 2-byte CustomField before a 2-byte
        /// MessageID give offset 3, so bytes 3 and 4 are matched.
        /// </summary>
        public String GetEnumID(byte[] Buffer)
        {
            if (_Separator == null)
            {
                int EnumOffset = 0;
                PacketFieldType.MessageID MessageID =
                    (PacketFieldType.MessageID)PacketField[FieldType.MessageID];

                for (int i = 0; i < PacketField.Count; i++)
                {
                    if (PacketField[i].Type == FieldType.MessageID)
                        break;
                    
                    EnumOffset += PacketField[i].Size;
                }

                MessageID.Enum = new byte[MessageID.Size];
                Array.Copy(Buffer, EnumOffset, MessageID.Enum, 0, MessageID.Size);
                return MessageID.EnumID();
            }
            // With a separator configured no lookup is made and null comes back, so MsgQueueBase
            // fires no event for the packet.
            return null;
        }

        /// <summary>
        /// With no Encoding element EncodingMethod stays null; method names match case-sensitively,
        /// and an unknown name falls back to Encoding.Default.
        /// </summary>
        private void GetEncodingMethod(XmlNode Node)
        {
            if (Node != null)
            {
                string Method = Node.Attributes["method"].Value;
                switch (Method)
                {
                    case "ASCII":
                        EncodingMethod = Encoding.ASCII;
                        break;
                    case "BigEndianUnicode":
                        EncodingMethod = Encoding.BigEndianUnicode;
                        break;
                    case "Unicode":
                        EncodingMethod = Encoding.Unicode;
                        break;
                    case "UTF8":
                        EncodingMethod = Encoding.UTF8;
                        break;
                    case "UTF7":
                        EncodingMethod = Encoding.UTF7;
                        break;
                    default:
                        EncodingMethod = Encoding.Default;
                        break;
                }
            }
        }

        private void GetSeparatorByte(XmlNode Node)
        {
            if (Node != null)
            {
                string byteString = Node.Attributes["byte"].Value;
                // Substring(2) drops a two-character prefix such as 0x and parses the rest as hex,
                // so "0x7E" gives 0x7E; a value above FF makes Convert throw.
                _Separator = Convert.ToByte(byteString.Substring(2), 16);
            }
            else
            {
                _Separator = null;
            }
        }
    }
}
