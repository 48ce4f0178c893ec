namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Reagent well state.
    /// </summary>
    public enum WellState
    {
        /// <summary>
        /// The empty
        /// </summary>
        Empty,

        /// <summary>
        /// The filled
        /// </summary>
        Filled
    }
}
