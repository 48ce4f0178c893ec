namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    /// <summary>
    /// Raw data of tip pixel detect.
    /// </summary>
    public enum TipRawOutput
    {
        /// <summary>
        /// Header.
        /// </summary>
        HEADER,

        /// <summary>
        /// The center match score.
        /// </summary>
        CENTER_MATCH_SCORE,

        /// <summary>
        /// The center match x point at center tip search.
        /// </summary>
        CENTER_MATCH_X,

        /// <summary>
        /// The center match y point at center tip search.
        /// </summary>
        CENTER_MATCH_Y,

        /// <summary>
        /// The center match tip mid score.
        /// </summary>
        CENTER_MATCH_TIP_MID_SCORE,

        /// <summary>
        /// The center match tip mid x point at center tip search.
        /// </summary>
        CENTER_MATCH_TIP_MID_X,

        /// <summary>
        /// The center match tip mid y point at center tip search.
        /// </summary>
        CENTER_MATCH_TIP_MID_Y,

        /// <summary>
        /// The center match tip end score.
        /// </summary>
        CENTER_MATCH_TIP_END_SCORE,

        /// <summary>
        /// The center match tip end x point at center tip search.
        /// </summary>
        CENTER_MATCH_TIP_END_X,

        /// <summary>
        /// The center match tip end y point at center tip search.
        /// </summary>
        CENTER_MATCH_TIP_END_Y,
        
        /// <summary>
        /// Ending of chain.
        /// </summary>
        END
    }
}
