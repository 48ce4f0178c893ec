namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Defines the movement of instrument with automated tip detection mechanism
    /// </summary>
    public enum TipDetectState
    {
        /// <summary>
        /// Down the tip detect
        /// </summary>
        DOWN,

        /// <summary>
        /// UPs the tip detect
        /// </summary>
        UP,

        /// <summary>
        /// Store teachpoint for the instrument.
        /// </summary>
        STORE_TEACHPOINT,

        /// <summary>
        /// End of tip detection.
        /// </summary>
        END
    }
}
