namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// CAN IDs the barcode module talks to (ModuleName.ModuleDictionary).
    /// </summary>
    public enum CanBusAddress : byte
    {
        Barcode = 0x03,
        YAxis = 0x05,
        ZAxis = 0x07
    }
}
