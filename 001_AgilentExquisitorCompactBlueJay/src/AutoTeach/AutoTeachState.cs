namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    /// <summary>
    /// The state of the Teaching process.
    /// </summary>
    public enum AutoTeachState
    {
        /// <summary>
        /// The default.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Move instrument to safe start up location.
        /// </summary>
        GotoDefaultLocation,

        /// <summary>
        /// Find the initial Z Hard stop on the instrument.
        /// </summary>
        FindHardStopZ,

        /// <summary>
        /// Move instrument to its default location.
        /// </summary>
        AutoTeachDeck_MoveDefaultLocation,

        /// <summary>
        /// Load the teaching job.
        /// </summary>
        AutoTeachDeck_LoadTeachJob,

        /// <summary>
        /// Run the teaching job.
        /// </summary>
        AutoTeachDeck_RunTeachJob,

        /// <summary>
        /// Store the teach point with respect to the static machine constant.
        /// </summary>
        AutoTeachDeck_SaveTeachPoint,

        /// <summary>
        /// Move to the teach point, verify and store the teach point with respect to the static machine constant.
        /// </summary>
        AutoTeachDeck_VerifyTeachPoint,

        /// <summary>
        /// The auto teach deck end.
        /// </summary>
        AutoTeachDeck_End,

        /// <summary>
        /// The teach has exceeded the number of tries.
        /// </summary>
        Error_MaxRetriesExceeded,

        /// <summary>
        /// The save calibration.
        /// </summary>
        SaveCalibration,
        // Members the application (003) uses.
        Start,
        IsDone,
        Failed,
        Abort,
        Corrupted,
        GantryTeaching,
        DeckManualTeachXY,
        DeckManualTeachZ,
        StripTubeManualTeachZ,
        TipsWasteManualTeachZ
    }
}
