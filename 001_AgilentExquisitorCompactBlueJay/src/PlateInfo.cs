/*
 * Deck entry that also carries the Plate placed on it.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class PlateInfo: Deck
    {
        public Plate Plate { get; set; }
    }
}
