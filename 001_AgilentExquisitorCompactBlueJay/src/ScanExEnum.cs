/*
 * Scan variant selector: Normal is 0 and StripTube is 1.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum ScanExEnum
    {
        Normal = 0,
        StripTube
    }
}
