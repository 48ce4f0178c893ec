/*
 * Gives names to EEPROM slot numbers. Most members take their number from an Eeprom constant, so
 * their values follow whatever Eeprom defines. The calibration plate X positions are fixed
 * literals, 219 to 226. The underlying type is int, so casting a member to int gives its slot
 * number directly.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// EEPROM slots the auto teaching reads and writes through the gantry (see Eeprom for the
    /// slot map). The _CP_X_EepromSavePostition slots keep the calibration plate X positions
    /// taught by hand, in the free slots after the Z offsets.
    /// </summary>
    public enum prm
    {
        #region Camera graph, short small set
        /// <summary>
        /// Per the Eeprom names, each slope member (m) and the intercept member (c) after it hold
        /// one straight-line fit of the short small camera graph.
        /// </summary>
        Manual_Centerline_mY_Short = Eeprom.SHORT_SMALL_SLOPE_GRAPH_Y_SLOPE_vs_Y_INTERCEPT,
        Manual_Centerline_cY_Short = Eeprom.SHORT_SMALL_INTERCEPT_GRAPH_Y_SLOPE_vs_Y_INTERCEPT,
        Manual_Centerline_myYPy_Short = Eeprom.SHORT_SMALL_SLOPE_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT,
        Manual_Centerline_cyYPy_Short = Eeprom.SHORT_SMALL_INTERCEPT_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT,
        Manual_Centerline_mXCX_Short = Eeprom.SHORT_SMALL_SLOPE_GRAPH_X_SLOPE_vs_X_INTERCEPT,
        Manual_Centerline_cXCX_Short = Eeprom.SHORT_SMALL_INTERCEPT_GRAPH_X_SLOPE_vs_X_INTERCEPT,
        Manual_Centerline_mXPx_Short = Eeprom.SHORT_SMALL_SLOPE_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL,
        Manual_Centerline_cXPx_Short = Eeprom.SHORT_SMALL_INTERCEPT_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL,
        Manual_Centerline_my0_Short = Eeprom.SHORT_SMALL_SLOPE_GRAPH_Y_LINE1,
        Manual_Centerline_cy0_Short = Eeprom.SHORT_SMALL_INTERCEPT_GRAPH_Y_LINE1,
        /// <summary>
        /// The last four short-set slots are pixel boundaries, a minimum and maximum in X and in Y,
        /// rather than line fits.
        /// </summary>
        Manual_minXPx_Short = Eeprom.SHORT_SMALL_X_PIXEL_MINIMUM_BOUNDARY,
        Manual_minYPy_Short = Eeprom.SHORT_SMALL_Y_PIXEL_MINIMUM_BOUNDARY,
        Manual_maxXPx_Short = Eeprom.SHORT_SMALL_X_PIXEL_MAXIMUM_BOUNDARY,
        Manual_maxYPy_Short = Eeprom.SHORT_SMALL_Y_PIXEL_MAXIMUM_BOUNDARY,
        #endregion

        #region Camera graph
        Manual_mYCY = Eeprom.SLOPE_GRAPH_Y_SLOPE_vs_Y_INTERCEPT,
        Manual_cYCY = Eeprom.INTERCEPT_GRAPH_Y_SLOPE_vs_Y_INTERCEPT,
        /// <summary>
        /// Per the Eeprom names, the Y physical versus Y intercept graph of the full set uses three
        /// coefficients, A, B and C, in three slots. The short and outer sets store that graph as a
        /// slope and intercept pair.
        /// </summary>
        Manual_AyYPy = Eeprom.COEFFICIENT_A_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT,
        Manual_ByYPy = Eeprom.COEFFICIENT_B_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT,
        Manual_CyYPy = Eeprom.COEFFICIENT_C_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT,
        Manual_mXCX = Eeprom.SLOPE_GRAPH_X_SLOPE_vs_X_INTERCEPT,
        Manual_cXCX = Eeprom.INTERCEPT_GRAPH_X_SLOPE_vs_X_INTERCEPT,
        Manual_mXPx = Eeprom.SLOPE_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL,
        Manual_cXPx = Eeprom.INTERCEPT_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL,
        Manual_my0 = Eeprom.SLOPE_GRAPH_Y_LINE1,
        Manual_cy0 = Eeprom.INTERCEPT_GRAPH_Y_LINE1,
        #endregion

        #region Camera graph, outer small set
        /// <summary>
        /// The outer small set has the same ten line-fit slots as the short set, in the same order,
        /// but no pixel boundary slots.
        /// </summary>
        Manual_Centerline_Outer_Slope_P_Y_C_Y_m = Eeprom.OUTER_SMALL_SLOPE_GRAPH_Y_SLOPE_vs_Y_INTERCEPT,
        Manual_Centerline_Outer_Slope_P_Y_C_Y_c = Eeprom.OUTER_SMALL_INTERCEPT_GRAPH_Y_SLOPE_vs_Y_INTERCEPT,
        Manual_Centerline_Outer_Slope_P_Y_P_m = Eeprom.OUTER_SMALL_SLOPE_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT,
        Manual_Centerline_Outer_Slope_P_Y_P_c = Eeprom.OUTER_SMALL_INTERCEPT_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT,
        Manual_Centerline_Outer_Slope_P_X_C_X_m = Eeprom.OUTER_SMALL_SLOPE_GRAPH_X_SLOPE_vs_X_INTERCEPT,
        Manual_Centerline_Outer_Slope_P_X_C_X_c = Eeprom.OUTER_SMALL_INTERCEPT_GRAPH_X_SLOPE_vs_X_INTERCEPT,
        Manual_Centerline_Outer_Slope_P_X_P_m = Eeprom.OUTER_SMALL_SLOPE_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL,
        Manual_Centerline_Outer_Slope_P_X_P_c = Eeprom.OUTER_SMALL_INTERCEPT_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL,
        Manual_Centerline_Outer_Slope_P_Y_0_m = Eeprom.OUTER_SMALL_SLOPE_GRAPH_Y_LINE1,
        Manual_Centerline_Outer_Slope_P_Y_0_c = Eeprom.OUTER_SMALL_INTERCEPT_GRAPH_Y_LINE1,
        #endregion

        /// <summary>
        /// Tip end position in camera pixels, one slot per axis.
        /// </summary>
        Manual_TipXpixEndAverage_LiveProcess = Eeprom.TIP_END_PIXEL_X,
        Manual_TipYpixEndAverage_LiveProcess = Eeprom.TIP_END_PIXEL_Y,

        #region Z height offsets from the max threshold
        /// <summary>
        /// Seven Z offsets, each measured from the maximum threshold. The beads and buffer plate
        /// has two, one with the calibration plate present and one without.
        /// </summary>
        Manual_ThermalCyclerCP_ZOffset = Eeprom.THERMAL_CYCLER_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD,
        Manual_BufferPlateCP_ZOffset = Eeprom.BUFFER_PLATE_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD,
        Manual_TipBoxCP_ZOffset = Eeprom.TIP_BOXES_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD,
        Manual_BeadsAndBufferPlateCP_ZOffset_WithPlate = Eeprom.BEADS_AND_BUFFER_WITH_CALPLATE_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD,
        Manual_BeadsAndBufferPlateCP_ZOffset = Eeprom.BEADS_AND_BUFFER_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD,
        Manual_ReagentPlateCP_ZOffset = Eeprom.REAGENT_PLATE_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD,
        Manual_TubeHolderCP_ZOffset = Eeprom.TUBE_HOLDER_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD,
        #endregion

        #region Calibration plate X positions 219-226
        /// <summary>
        /// These numbers are literals, not Eeprom constants, so they do not move if Eeprom changes.
        /// If an Eeprom constant used above also equals a number from 219 to 226, two members share
        /// one slot, and converting that value back to a name can give either member.
        /// </summary>
        Manual_ThermalCycler_CP_X_EepromSavePostition = 219,
        Manual_BufferPlate_CP_X_EepromSavePostition = 220,
        Manual_ReagentPlate_CP_X_EepromSavePostition = 221,
        Manual_TipBox1_CP_X_EepromSavePostition = 222,
        Manual_TipBox2_CP_X_EepromSavePostition = 223,
        Manual_TipBox3_CP_X_EepromSavePostition = 224,
        /// <summary>
        /// The beads and buffer plate keeps two taught X positions, middle and side, while each tip
        /// box has its own slot.
        /// </summary>
        Manual_BeadsAndBufferPlate_CP_X_EepromSavePostition_middle = 225,
        Manual_BeadsAndBufferPlate_CP_X_EepromSavePostition_side = 226
        #endregion
    }
}
