/*
 * One hold step of a segment: temperature and duration.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class Plateau
    {
        public double Temperature { get; set; }

        public int Duration { get; set; }
        
    }
}
