/*
 * Holds the row, column and state of one well position. PlateWell adds a liquid name and a volume,
 * and its field-by-field clone is used by plates, sample tubes and tubes when they copy their
 * wells.
 */
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class Well
    {
        [XmlAttribute]
        public string Row { get; set; }
        [XmlAttribute]
        public int Column { get; set; }
        [XmlAttribute]
        public WellState State { get; set; }
    }

    public class PlateWell : Well
    {
        [XmlAttribute]
        public string Liquid { get; set; }
        [XmlAttribute]
        public float Volume { get; set; }

        public PlateWell Clone()
        {
            return (PlateWell)MemberwiseClone();
        }
    }
}
