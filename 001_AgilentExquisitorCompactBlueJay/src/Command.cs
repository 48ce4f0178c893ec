/*
 * Variable access codes: GETVAR 0, SETVAR 1, DEBUG 2, all implicit.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum Command
    {
        GETVAR = 0,
        SETVAR,
        DEBUG
    }
}
