namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// Describes some common locations
    /// </summary>
    public enum Location
    {
        /// <summary>
        /// A location that has no meaning
        /// </summary>
        None,

        /// <summary>
        /// The left
        /// </summary>
        Left,

        /// <summary>
        /// The right
        /// </summary>
        Right,

        /// <summary>
        /// The top
        /// </summary>
        Top,

        /// <summary>
        /// The bottom
        /// </summary>
        Bottom
    }
}
