namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum DoorStatus
    {
        /// <summary>
        /// Close is 0 and Open is 1.
        /// </summary>
        Close = 0,
        Open = 1,
        // The application's (003) name for the open reading.
        Ajar = Open
    }
}
