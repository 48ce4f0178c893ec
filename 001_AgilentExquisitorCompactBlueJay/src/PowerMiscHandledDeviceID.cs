namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// CAN IDs the power misc module listens to (ModuleName.ModuleDictionary).
    /// </summary>
    public enum PowerMiscHandledDeviceID : byte
    {
        POWER_MISC_DEVICE_ID_INITIAL = 0x08
    }
}
