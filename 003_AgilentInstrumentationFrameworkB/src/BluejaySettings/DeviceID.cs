namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    /// <summary>
    /// Motors whose rotation count the hardware usage page tracks, by CAN device ID (the IDs
    /// CoreIntergration.GetMotorTrackingList returns).
    /// </summary>
    public enum DeviceID : byte
    {
        GANTRYX = 0x04,
        GANTRYY = 0x05,
        GANTRYZ = 0x07,
        PIPETTE = 0x26,
        PCRX = 0x22,
        PCRZ = 0x42,
        MAGNETX = 0x2F,
        MAGNETSIDE = 0x0F,
        SHAKERSIDE = 0x0E
    }
}
