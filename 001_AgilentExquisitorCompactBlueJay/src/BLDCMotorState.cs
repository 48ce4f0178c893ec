/*
 * BLDC motor states numbered 1 to 6; the default value zero names no state.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// BLDC Motor State
    /// </summary>
    public enum BLDCMotorState
    {
        MOTOR_INITIAL = 1,
        MOTOR_COMMUTATED = 2,
        MOTOR_BUSY = 3,
        MOTOR_READY = 4,
        MOTOR_DISABLED = 5,
        MOTOR_SUSPEND = 6
    }
}
