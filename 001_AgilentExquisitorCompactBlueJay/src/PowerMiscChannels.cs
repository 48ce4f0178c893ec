namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// CAN IDs the power misc module sends its I/O commands to.
    /// </summary>
    public enum PowerMiscChannels : byte
    {
        POWER_MISC_DEVICE_ID_INITIAL = 0x08
    }
}
