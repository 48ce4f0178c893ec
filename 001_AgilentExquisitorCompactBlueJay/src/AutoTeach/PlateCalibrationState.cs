namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    /// <summary>
    /// Plate calibration state.
    /// </summary>
    public enum PlateCalibrationState
    {
        /// <summary>
        /// Find the Z height.
        /// </summary>
        PLATE_FIND_Z_HEIGHT,

        /// <summary>
        /// Load the job.
        /// </summary>
        PLATE_LOAD_JOB,

        /// <summary>
        /// Build the plate formula.
        /// </summary>
        PLATE_BUILD_FORMULA,

        /// <summary>
        /// Store formula to the machine constant defined.
        /// </summary>
        PLATE_STORE_FORMULA,

        /// <summary>
        /// Ending state.
        /// </summary>
        PLATE_END
    }
}
