/*
 * Chiller board kinds numbered implicitly 0 to 5, so reordering changes their values.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum ChillerBoardType
    {
        ChillerBoard1,
        ChillerBoard2,
        ChillerBoard3,
        // Members the application (003) uses.
        HOTTOP,
        ThermalCycler,
        Cooling
    }
}
