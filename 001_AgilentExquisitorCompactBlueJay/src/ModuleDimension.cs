/*
 * Numbers the motion axes 0 to 7, Gantry_X through Pipette_W, by implicit increment.
 */
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum ModuleDimension
    {
        Gantry_X = 0,
        Gantry_Y,
        Gantry_Z,
        Thermal_X,
        Thermal_Z,
        HSM_X,
        HSM_Z,
        Pipette_W
    }
}
