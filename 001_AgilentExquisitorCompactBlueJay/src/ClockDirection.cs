/*
 * Byte-backed direction codes; the appended members continue at 2 and 3.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum ClockDirection : byte
    {
        Clockwise = 0,
        CounterClockwise = 1,
        // Members the application (003) uses.
        OneDirection,
        TwoDirections
    }
}
