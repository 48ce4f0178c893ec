/*
 * Deck entry that also carries its StripTube.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class StripTubeInfo : Deck
    {
        public StripTube StripTube { get; set; }
    }
}
