/*
 * Deck entry that also carries the tip-waste Bin.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class TipWasteBinInfo : Deck
    {
        public Bin TipWasteBin { get; set; }
    }
}
