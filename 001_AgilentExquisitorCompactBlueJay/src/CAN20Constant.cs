namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// CAN 2.0 frame settings for messages sent outside the set/get handshake.
    /// </summary>
    public static class CAN20Constant
    {
        /// <summary>
        /// Priority of a host message, the same one the handshake sends with.
        /// </summary>
        public const byte MessagingPriority = 0x02;

        /// <summary>
        /// Command type of a broadcast to a group of boards (no reply expected).
        /// </summary>
        public const byte BroadcastGroupID = 0x06;
    }
}
