/*
 * Defines the concrete field kinds PacketFieldLoader creates, each tagging itself with its
 * FieldType through Assign. It also defines the byte-array comparer that lets MessageID key its
 * enum table by content. In MessageID, AssignEnumList turns each Enum element of a second XML file
 * into a byte key, and EnumID looks up the bytes GetEnumID copied out of a packet. The other kinds
 * hold only a name, a size and a few extra properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Comm.PacketField
{
    internal class PacketFieldType
    {
        public class StartStopID : PacketFieldBase
        {
            private string _IDName;

            public string IDName
            {
                set { _IDName = value; }
                get { return _IDName; }
            }

            public StartStopID(string Name, int Size)
            {
                Assign(Name, FieldType.StartStop, Size);
            }
        }

        public class MessageID : PacketFieldBase
        {
            /// <summary>
            /// Keyed by byte content through ByteArrayComparer, so a duplicate value in the enum
            /// file makes Add throw.
            /// </summary>
            private Dictionary<Byte[], string> _EnumList;
            private byte[] _Enum;
            private Encoding _EncodingMethod;

            public Dictionary<Byte[], string> EnumList
            {
                set { _EnumList = value; }
                get { return _EnumList; }
            }

            public byte[] Enum
            {
                get { return _Enum; }
                set { _Enum = value; }
            }

            public Encoding EncodingMethod
            {
                set { _EncodingMethod = value; }
                get { return _EncodingMethod; }
            }

            public MessageID(string Name, int Size)
            {
                Assign(Name, FieldType.MessageID, Size);
            }

            public void AssignEnumList(XmlNode Node, Encoding EncodingMethod)
            {
                // Falls back to ASCII when the layout named no encoding; the same encoding later
                // builds the "Any" and "Else" keys in EnumID.
                this.EncodingMethod = EncodingMethod ?? Encoding.ASCII;
                string EnumFileName = Node.Attributes["xml"].Value;
                // The xml attribute holds a file name relative to the comm folder.
                EnumFileName = EnumFileName.Insert(0, CommLayer.Path + CommSetting.CommFolder);
                XmlDocument Doc = null;
                try
                {
                    //Create XMLDocument
                    Doc = new System.Xml.XmlDocument();
                    Doc.XmlResolver = null;
                    Doc.Load(EnumFileName);
                }
                catch (Exception ex)
                {
                    HandleException.Process("PacketFieldType.cs - AssignEnumList() : " + ex.Message);
                    return;
                }

                XmlElement XElement = Doc.DocumentElement;
                XmlNodeList NodeList = XElement.SelectNodes("//EnumList/Enum");

                EnumList = new Dictionary<Byte[], string>(new ByteArrayComparer());
                foreach (XmlNode ChildNode in NodeList)
                {
                    string EnumValue = ChildNode.Attributes["value"].Value;
                    string EnumID = ChildNode.Attributes["id"].Value;

                    byte[] Enum;
                    Enum = new Byte[Size];
                    // Hex values fill a Size-byte array two digits per byte: with Size 2, "0x0A1B"
                    // gives {0x0A, 0x1B}, "0x0A" gives {0x0A, 0x00}, and digits past 2 × Size are
                    // ignored.
                    if (EnumValue.StartsWith("0x") || EnumValue.StartsWith("0X"))
                    {
                        EnumValue = EnumValue.Substring(2);
                        for (int i = 0; i < Enum.Length * 2 && i + 2 <= EnumValue.Length; i += 2)
                            Enum[i / 2] = Convert.ToByte(EnumValue.Substring(i, 2), 16);
                    }
                    else
                    {
                        // Other values become their encoded text, whose length can differ from
                        // Size. GetEnumID always copies Size bytes, so such a key matches only
                        // when its encoded length equals Size. "Any" and "Else" entries take this
                        // path and serve as the wildcards in EnumID.
                        Enum = this.EncodingMethod.GetBytes(EnumValue);
                    }
                    EnumList.Add(Enum, EnumID);
                }
            }

            /// <summary>
            /// Lookups run in this order: an "Any" entry wins over everything, even an exact match;
            /// otherwise the exact bytes in Enum are tried, then an "Else" entry. Returns null when
            /// none exists. Example: with entries 0x01→Start and Else→Other, bytes {0x02} give
            /// Other.
            /// </summary>
            public string EnumID()
            {
                string EnumID;
                if(!EnumList.TryGetValue(EncodingMethod.GetBytes("Any"), out EnumID))
                {
                    if (!EnumList.TryGetValue(this.Enum, out EnumID))
                    {
                        EnumList.TryGetValue(EncodingMethod.GetBytes("Else"), out EnumID);
                    }
                }
                return EnumID;
            }
        }

        public class TotalLength : PacketFieldBase
        {
            private LengthType _LengthType;
            public LengthType LengthType
            {
                set { _LengthType = value; }
                get { return _LengthType; }
            }
            public TotalLength(string Name, int Size)
            {
                Assign(Name, FieldType.TotalLength, Size);
            }
        }

        public class FragmentCount : PacketFieldBase
        {
            private uint _FragmentSize;
            public uint FragmentSize
            {
                set { _FragmentSize = value; }
                get { return _FragmentSize; }
            }

            public FragmentCount(string Name, int Size)
            {
                Assign(Name, FieldType.FragmentCount, Size);
            }
        }

        public class MessageData : PacketFieldBase
        {
            public MessageData()
            {
                
            }
        }

        public class Checksum : PacketFieldBase
        {
            private ChecksumType _Checksum;
            private String _Algorithm;

            public ChecksumType ChecksumType
            {
                set { _Checksum = value; }
                get { return _Checksum; }
            }

            public String Algorithm
            {
                set { _Algorithm = value; }
                get { return _Algorithm; }
            }

            public Checksum(string Name, int Size)
            {
                Assign(Name, FieldType.Checksum, Size);
            }
        }

        public class CustomField : PacketFieldBase
        {
            public CustomField(string Name, int Size)
            {
                Assign(Name, FieldType.CustomField, Size);
            }
        }
    }
    
    /// <summary>
    /// Compares byte arrays by content, so equal sequences share one dictionary key; two nulls are
    /// equal, and a null never equals a non-null array.
    /// </summary>
    public class ByteArrayComparer : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[] left, byte[] right)
        {
            if (left == null || right == null)
            {
                return left == right;
            }
            return left.SequenceEqual(right);
        }

        public int GetHashCode(byte[] key)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            int sum = 0;
            for (int i = 0; i < key.Length; ++i)
            {
                // Each byte is shifted by 0, 8, 16 or 24 bits in turn and XORed in, so {0x01,
                // 0x02} hashes to 0x0201, and the fifth byte lands on the first byte's position
                // again.
                sum ^= key[i] << ((3 & i) << 3);
            }
            return sum;
        }
    }
}
