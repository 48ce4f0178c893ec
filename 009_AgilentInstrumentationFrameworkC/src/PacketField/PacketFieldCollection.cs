/*
 * Ordered list of packet fields that PacketFieldLoader fills in XML order, and GetEnumID relies on
 * that order to add up offsets. All three indexers return null instead of throwing: by position
 * when the index is out of range, and by name or type when nothing matches. When several fields
 * match, the first one in list order wins.
 */
using System;
using System.Collections.Generic;

namespace Agilent.Instrumentation.Framework.Comm.PacketField
{
    class PacketFieldCollection : System.Collections.CollectionBase
    {
        public int Add(PacketFieldBase PacketField)
        {
            return base.InnerList.Add(PacketField);
        }

        public PacketFieldBase this[int Index]
        {
            get
            {
                try
                {
                    return (PacketFieldBase)base.List[Index];
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public PacketFieldBase this[string FieldName]
        {
            get
            {
                foreach (PacketFieldBase tag in base.List)
                {
                    if (tag.Name == FieldName)
                        return tag;
                }
                return null;
            }
        }

        public PacketFieldBase this[FieldType Fieldtype]
        {
            get
            {
                foreach (PacketFieldBase tag in base.List)
                {
                    if (tag.Type == Fieldtype)
                        return tag;
                }
                return null;
            }
        }
    }
}
