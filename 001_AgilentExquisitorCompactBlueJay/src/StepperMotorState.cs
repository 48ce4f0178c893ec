/*
 * Explicit stepper states 0 to 8; Disable is 0, so a default-initialized value reads as Disable.
 */
using Agilent.Common.Compact.IO;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum StepperMotorState
    {
        Disable = 0,
        Initial = 1,
        Home = 2,
        Homing = 3,
        FindingIndex = 4,
        IndexFound = 5,
        Home_D = 6,
        Busy = 7,
        Ready = 8
    }
}
