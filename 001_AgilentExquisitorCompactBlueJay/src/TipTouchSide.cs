namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Defines the tip touch side.
    /// </summary>
    public enum TipTouchSide
    {
        /// <summary>
        /// Default value.
        /// </summary>
        None,

        /// <summary>
        /// South side of tip detection mechanism
        /// </summary>
        South,

        /// <summary>
        /// West side of tip detection mechanism
        /// </summary>
        West,

        /// <summary>
        /// North side of tip detection mechanism
        /// </summary>
        North,

        /// <summary>
        /// East side of tip detection mechanism
        /// </summary>
        East,

        Off = None
    }
}
