/*
 * Plain record of a segment and plateau number with the total cycle count.
 */
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class PCRPlateauConfig
    {
        public int SegmentNumber { get; set; }

        public int PlateauNumber { get; set; }

        public int TotalCycle { get; set; }
        
    }
}
