namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    /// <summary>
    /// Define the state of the teaching state.
    /// </summary>
    public enum TeachingState
    {
        /// <summary>
        /// Move the instrument to the default location.
        /// </summary>
        MOVE_DEFAULT_LOCATION,

        /// <summary>
        /// Load the teach job into the instrument.
        /// </summary>
        LOAD_TEACH_JOB,

        /// <summary>
        /// Run the teach job.
        /// </summary>
        RUN_TEACH_JOB,

        /// <summary>
        /// Store the teachpoint for the instrument.
        /// </summary>
        STORE_TEACHPOINT,

        /// <summary>
        /// The end.
        /// </summary>
        END
    }
}
