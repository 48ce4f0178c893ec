/*
 * Common base for packet field descriptions: each holds a name, a FieldType and a byte size, which
 * Assign sets together. The XmlNode overload does nothing here, and no subclass in PacketFieldType
 * overrides it.
 */
using System;
using System.Xml;

namespace Agilent.Instrumentation.Framework.Comm.PacketField
{
    class PacketFieldBase
    {
        private string _Name;
        private FieldType _type;
        private int _Size;

        public string Name
        {
            set { _Name = value; }
            get { return _Name; }
        }

        public int Size
        {
            set { _Size = value; }
            get { return _Size; }
        }

        public FieldType Type
        {
            set { _type = value; }
            get { return _type; }
        }

        public void Assign(string Name, FieldType Type, int Size)
        {
            this.Name = Name;
            this.Type = Type;
            this.Size = Size;
        }

        public virtual void Assign(XmlNode Node)
        {
            
        }
    }
}
