/*
 * Door lock status values: Unknown 0, Locked 1, Unlocked 2.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum LockStatusOfInstrumentDoor
    {
        Unknown = 0,
        Locked = 1,
        Unlocked = 2
    }
}
