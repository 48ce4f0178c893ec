namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Commands of a brushless (BLDC) motor board: the pipettor W motor and the gantry axes.
    /// Values follow the common motor command set (CommunicationConstants).
    /// </summary>
    public enum PipetteCommandID : byte
    {
        TurnTo = 0x09,
        Homing = 0x10,
        Stop = 0x12,
        Run = 0x16,
        ResetRawPositionCounter = 0x1C,
        ResetDefaultParam = 0x1F,
        SynchronizeMove = 0x20
    }
}
