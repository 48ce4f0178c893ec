/*
 * Holds three Int32 XML attributes. If an attribute is missing from the XML, its value stays zero.
 */
using System;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    public class TipVariable
    {
        [XmlAttribute]
        public Int32 Default_Tip_Vision_X { get; set; }

        [XmlAttribute]
        public Int32 Default_Tip_Vision_Y { get; set; }

        [XmlAttribute]
        public Int32 Default_Tip_Vision_Z { get; set; }

    }
}
