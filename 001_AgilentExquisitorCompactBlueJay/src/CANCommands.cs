namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// CAN 2.0 command types as they appear in a board's system log: Exec (set) and GetStatus
    /// (get) are requests sent to the board; ClearOldestMessage asks the board for its oldest
    /// system log entry and removes it.
    /// </summary>
    public enum CANCommands : byte
    {
        Exec = 0x04,
        GetStatus = 0x05,
        ClearOldestMessage = 0x08
    }
}
