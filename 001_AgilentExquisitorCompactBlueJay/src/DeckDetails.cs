using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Deck entry serialized inside LayoutInfo.DeckDetails; every member is an XML attribute.
    /// </summary>
    public class DeckDetails
    {
        /// <summary>
        /// ULID of the deck
        /// </summary>
        [XmlAttribute]
        public int ID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// F Columns teaching Offset
        /// </summary>
        [XmlAttribute]
        public float TeachingColOffset { get; set; }

        /// <summary>
        /// 9 Rows teaching Offset
        /// </summary>
        [XmlAttribute]
        public float TeachingRowOffset { get; set; }

        /// <summary>
        /// 1 Depth teaching offset
        /// </summary>
        [XmlAttribute]
        public float TeachingZOffset { get; set; }
    }
}
