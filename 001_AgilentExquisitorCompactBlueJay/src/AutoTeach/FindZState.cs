namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    /// <summary>
    /// State of Find Z.
    /// </summary>
    public enum FindZState
    {
        /// <summary>
        /// Start state.
        /// </summary>
        FIND_Z_START,

        /// <summary>
        /// Stage state: decrease current of motor in stages higher to lower to get hard stop data.  
        /// </summary>
        FIND_Z_DECREASE_CURRENT,

        /// <summary>
        /// State before ending.  Store current into machine constant defined.
        /// </summary>
        FIND_Z_STORE,

        /// <summary>
        /// Ending state.
        /// </summary>
        FIND_Z_END
    }
}
