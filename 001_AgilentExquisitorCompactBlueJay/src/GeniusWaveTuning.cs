namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Tuning registers of the gantry motor boards (CanBusAddress.YAxis/ZAxis), read and written
    /// with Read/SetTuning.
    /// </summary>
    public enum GeniusWaveTuning : byte
    {
        WAVE_MotorMaxPosition = 0x94,
        WAVE_MotorMinPosition = 0x95,
        WAVE_YMotorFastPeriod = 0x96,
        WAVE_ZMotorFastPeriod = 0x97,
        WAVE_ZMotorCurLimit = 0x98,
        WAVE_ZMotorCurLimit2 = 0x99,
        WAVE_ZMotorHomePositionOffset2 = 0x9A,
        WAVE_ZMotorSpeedFeedForwardGain = 0x9B,
        WAVE_ZMotorAccelerationFeedForwardGain = 0x9C
    }
}
