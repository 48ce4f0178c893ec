namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    /// <summary>
    /// State of TipEndPixel.
    /// </summary>
    public enum TipEndPixelDetect
    {
        /// <summary>
        /// Automatic tips on at TB3.
        /// </summary>
        TIP_AUTOMATIC_TIPS_ON_AT_TB3,

        /// <summary>
        /// Move instrument to default location.
        /// </summary>
        TIP_MOVE_DEFAULT_LOCATION,

        /// <summary>
        /// Load the job to the instrument.
        /// </summary>
        TIP_LOAD_JOB,

        /// <summary>
        /// Run the job.
        /// </summary>
        TIP_RUN_JOB,

        /// <summary>
        /// Move tip over waste.
        /// </summary>
        TIP_REMOVE_TO_WASTE,

        /// <summary>
        /// Check for number of tip found valid.
        /// </summary>
        TIP_CHECK_FOR_NEXT_TIP,

        /// <summary>
        /// Store the tip pixel end.
        /// </summary>
        TIP_STORE_TIP_END_PIXEL,

        /// <summary>
        /// Ending state.
        /// </summary>
        TIP_END
    }
}
