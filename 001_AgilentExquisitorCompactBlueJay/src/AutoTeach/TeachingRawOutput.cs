namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    /// <summary>
    /// Raw data of deck or block machine constant.
    /// </summary>
    public enum TeachingRawOutput
    {
        /// <summary>
        /// The header.
        /// </summary>
        HEADER,

        /// <summary>
        /// The center match score.
        /// </summary>
        CENTER_MATCH,

        /// <summary>
        /// The center match x.
        /// </summary>
        CENTER_MATCH_X,

        /// <summary>
        /// The center match y.
        /// </summary>
        CENTER_MATCH_Y,

        /// <summary>
        /// The l x.
        /// </summary>
        L_X,

        /// <summary>
        /// The l y.
        /// </summary>
        L_Y,

        /// <summary>
        /// The r x.
        /// </summary>
        R_X,

        /// <summary>
        /// The r y.
        /// </summary>
        R_Y,

        /// <summary>
        /// The end.
        /// </summary>
        END
    }
}
