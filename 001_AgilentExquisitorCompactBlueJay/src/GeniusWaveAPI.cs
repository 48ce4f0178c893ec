namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Commands of the gantry motor boards beyond the common motor command set.
    /// </summary>
    public enum GeniusWaveAPI : byte
    {
        /// <summary>
        /// Drive Z down until the current limit (WAVE_ZMotorCurLimit) is reached.
        /// </summary>
        C_WAV_CMD_FIND_MOTOR_HARD_STOP = 0x9D
    }
}
