namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// BDC Motor State
    /// </summary>
    public enum BDCMotorState
    {
        /// <summary>
        /// BDC motor states, starting at 0. The values are board codes, so do not renumber them.
        /// </summary>
        MOTOR_WAIT = 0,
        MOTOR_RUN = 1,
        MOTOR_GOTO = 2,
        MOTOR_DONE = 3,
        MOTOR_BRAKE = 4
    }
}
