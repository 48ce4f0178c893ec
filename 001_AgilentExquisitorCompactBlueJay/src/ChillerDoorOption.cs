/*
 * Zero enables error checking, so the default value keeps checking on.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum ChillerDoorOption
    {
        EnableErrorChecking = 0,
        DisabledErrorChecking = 1
    }

}
