namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// CAN IDs of the thermal cycler boards (see ModuleName.ModuleDictionary).
    /// </summary>
    public static class ActuatorID
    {
        public const byte THERMAL = 0x02;
        public const byte PCR_X = 0x22;
        public const byte PCR_Z = 0x42;
    }
}
