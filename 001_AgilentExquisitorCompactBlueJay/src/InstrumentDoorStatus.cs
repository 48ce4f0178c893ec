/*
 * Door states 0 to 4 are explicit; Ajar through Unlocked continue implicitly, taking values 5 to
 * 9.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum InstrumentDoorStatus
    {
        Unknown = 0,
        OpenedLocked = 1,
        OpenedUnlocked = 2,
        ClosedLocked = 3,
        ClosedUnlocked = 4,
        // Members the application (003) uses.
        Ajar,
        Closed,
        DoorOpen,
        Locked,
        Unlocked
    }
}
