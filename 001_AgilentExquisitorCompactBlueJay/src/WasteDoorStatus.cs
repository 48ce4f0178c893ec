namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Defines the Waste Door status.
    /// </summary>
    public enum WasteDoorStatus
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value.
        /// </summary>
        Unknown,

        Opened,

        Close
    }
}
