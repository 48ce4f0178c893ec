namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    /// <summary>
    /// The plate calibration raw output.
    /// </summary>
    public enum CalibratePlateRawOutput
    {
        /// <summary>
        /// The header.
        /// </summary>
        HEADER,

        /// <summary>
        /// The center match.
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
        /// The l 1 header.
        /// </summary>
        L1_HEADER,

        /// <summary>
        /// The l 1 match x.
        /// </summary>
        L1_MATCH_X,

        /// <summary>
        /// The l 1 match y.
        /// </summary>
        L1_MATCH_Y,

        /// <summary>
        /// The l 2 header.
        /// </summary>
        L2_HEADER,

        /// <summary>
        /// The l 2 match x.
        /// </summary>
        L2_MATCH_X,

        /// <summary>
        /// The l 2 match y.
        /// </summary>
        L2_MATCH_Y,

        /// <summary>
        /// The l 3 header.
        /// </summary>
        L3_HEADER,

        /// <summary>
        /// The l 3 match x.
        /// </summary>
        L3_MATCH_X,

        /// <summary>
        /// The l 3 match y.
        /// </summary>
        L3_MATCH_Y,

        /// <summary>
        /// The l 4 header.
        /// </summary>
        L4_HEADER,

        /// <summary>
        /// The l 4 match x.
        /// </summary>
        L4_MATCH_X,

        /// <summary>
        /// The l 4 match y.
        /// </summary>
        L4_MATCH_Y,

        /// <summary>
        /// The l 5 header.
        /// </summary>
        L5_HEADER,

        /// <summary>
        /// The l 5 match x.
        /// </summary>
        L5_MATCH_X,

        /// <summary>
        /// The l 5 match y.
        /// </summary>
        L5_MATCH_Y,

        /// <summary>
        /// The l 6 header.
        /// </summary>
        L6_HEADER,

        /// <summary>
        /// The l 6 match x.
        /// </summary>
        L6_MATCH_X,

        /// <summary>
        /// The l 6 match y.
        /// </summary>
        L6_MATCH_Y,

        /// <summary>
        /// The l 7 header.
        /// </summary>
        L7_HEADER,

        /// <summary>
        /// The l 7 match x.
        /// </summary>
        L7_MATCH_X,

        /// <summary>
        /// The l 7 match y.
        /// </summary>
        L7_MATCH_Y,

        /// <summary>
        /// The l 8 header.
        /// </summary>
        L8_HEADER,

        /// <summary>
        /// The l 8 match x.
        /// </summary>
        L8_MATCH_X,

        /// <summary>
        /// The l 8 match y.
        /// </summary>
        L8_MATCH_Y,

        /// <summary>
        /// The r 1 header.
        /// </summary>
        R1_HEADER,

        /// <summary>
        /// The r 1 match x.
        /// </summary>
        R1_MATCH_X,

        /// <summary>
        /// The r 1 match y.
        /// </summary>
        R1_MATCH_Y,

        /// <summary>
        /// The r 2 header.
        /// </summary>
        R2_HEADER,

        /// <summary>
        /// The r 2 match x.
        /// </summary>
        R2_MATCH_X,

        /// <summary>
        /// The r 2 match y.
        /// </summary>
        R2_MATCH_Y,

        /// <summary>
        /// The r 3 header.
        /// </summary>
        R3_HEADER,

        /// <summary>
        /// The r 3 match x.
        /// </summary>
        R3_MATCH_X,

        /// <summary>
        /// The r 3 match y.
        /// </summary>
        R3_MATCH_Y,

        /// <summary>
        /// The r 4 header.
        /// </summary>
        R4_HEADER,

        /// <summary>
        /// The r 4 match x.
        /// </summary>
        R4_MATCH_X,

        /// <summary>
        /// The r 4 match y.
        /// </summary>
        R4_MATCH_Y,

        /// <summary>
        /// The r 5 header.
        /// </summary>
        R5_HEADER,

        /// <summary>
        /// The r 5 match x.
        /// </summary>
        R5_MATCH_X,

        /// <summary>
        /// The r 5 match y.
        /// </summary>
        R5_MATCH_Y,

        /// <summary>
        /// The r 6 header.
        /// </summary>
        R6_HEADER,

        /// <summary>
        /// The r 6 match x.
        /// </summary>
        R6_MATCH_X,

        /// <summary>
        /// The r 6 match y.
        /// </summary>
        R6_MATCH_Y,

        /// <summary>
        /// The r 7 header.
        /// </summary>
        R7_HEADER,

        /// <summary>
        /// The r 7 match x.
        /// </summary>
        R7_MATCH_X,

        /// <summary>
        /// The r 7 match y.
        /// </summary>
        R7_MATCH_Y,

        /// <summary>
        /// The r 8 header.
        /// </summary>
        R8_HEADER,

        /// <summary>
        /// The r 8 match x.
        /// </summary>
        R8_MATCH_X,

        /// <summary>
        /// The r 8 match y.
        /// </summary>
        R8_MATCH_Y,

        /// <summary>
        /// The end.
        /// </summary>
        END
    }
}
