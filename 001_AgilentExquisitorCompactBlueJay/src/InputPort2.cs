namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Data IDs of the power misc board's I/O: inputs, outputs, tips sense, PWM and power.
    /// </summary>
    public enum InputPort2 : byte
    {
        IO_INPUT = 0x40,
        IO_INPUT_2Pin = 0x41,
        IO_OUTPUT = 0x42,
        IO_TIP_SENSE = 0x43,
        POWER_REBOOT = 0x44,
        PWM_CONFIG = 0x45,
        PWM_RGB_CONFIG = 0x46
    }
}
