/*
 * Plain record of one plateau: segment and plateau numbers, temperature and duration.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class PCRProfile
    {
        public int SegmentNumber { get; set; }

        public int PlateauNumber { get; set; }

        public double Temperature { get; set; }

        public int Duration { get; set; }
        
    }
}
