/*
 * Plain record pairing a segment and plateau number with overshoot and undershoot temperatures.
 */
namespace Agilent.Exquisitor.Compact
{
    public class PCROvershootUndershootTemperature
    {
        public int SegmentNumber { get; set; }

        public int PlateauNumber { get; set; }

        public double OvershootTemperature { get; set; }

        public double UndershootTemperature { get; set; }
    }
}
