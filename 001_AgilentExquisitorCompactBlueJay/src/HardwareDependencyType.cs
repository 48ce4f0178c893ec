/*
 * Tags a hardware dependency: NONE is 0 and CHILLER_TEMP is 1.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum HardwareDependencyType
    {
        NONE = 0,
        CHILLER_TEMP = 1
    }
}
