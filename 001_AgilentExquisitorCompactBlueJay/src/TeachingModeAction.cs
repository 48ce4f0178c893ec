/*
 * Teach mode switch: TeachModeOff is 0 and TeachModeOn is 1.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
   public enum TeachingModeAction
    {
        TeachModeOff = 0,
        TeachModeOn = 1
    }
}
