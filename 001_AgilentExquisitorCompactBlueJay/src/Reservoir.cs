/*
 * Adds a well state, a liquid name and a volume to a bin, and clones by copying every field one by
 * one, including the inherited ones.
 */
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class Reservoir : Bin
    {
        #region Serializable Properties

        [XmlAttribute]
        public WellState State { get; set; }

        [XmlAttribute]
        public string Liquid { get; set; }

        [XmlAttribute]
        public ushort Volume { get; set; }

        #endregion Serializable Properties

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
