namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Byte value that selects one of the four stop modes, numbered 0 to 3.
    /// </summary>
    public enum StopType : byte
    {
        HardStop = 0,// Runs HardStop
        SoftStop, //Runs SoftStop
        HardHiz, //Runs HardHiz
        SoftHiz, //Runs SoftHiz
        // Members the application (003) uses.
        Hold,
        CAN_BE_RESUME
    }
}
