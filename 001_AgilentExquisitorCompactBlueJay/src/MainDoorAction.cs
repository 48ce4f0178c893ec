/*
 * Main door action codes: PrepareClose 0, PrepareOpen 1, Execute 2.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum MainDoorAction
    {
        PrepareClose =0,
        PrepareOpen = 1,
        Execute = 2
    }
}
