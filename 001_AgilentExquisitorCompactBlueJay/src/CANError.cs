namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Result of ICANCommunication.Write.
    /// </summary>
    public enum CANError
    {
        Success = 1
    }
}
