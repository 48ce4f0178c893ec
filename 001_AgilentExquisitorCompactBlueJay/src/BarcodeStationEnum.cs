/*
 * Barcode scan stations, each with a retry twin placed exactly 26 higher, e.g. BPHSM 1 and
 * BPHSM_Retry 27, TubeHolder_A1 2 and TubeHolder_A1_Retry 28, StripTube1 21 and StripTube1_Retry
 * 47.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum BarcodeStationEnum
    {
        Unknown = 0,
        BPHSM = 1,

        TubeHolder_A1,
        TubeHolder_A2,
        TubeHolder_A3,
        TubeHolder_B1,
        TubeHolder_B2,
        TubeHolder_B3,
        TubeHolderLid_A,
        TubeHolderLid_B,

        BB_Plate,
        TipBox1,
        TipBox2,
        TipBox3,
        TipBox4,
        ThermalCycler,
        ThermalCyclerLid,
        TipWaste,
        LiquidWaste,
        TipTouch,
        ReagentPlate,
        /// <summary>
        /// Explicit 21 matches the implicit count after ReagentPlate at 20, so a member inserted
        /// above here would duplicate 21 or shift the values that follow it.
        /// </summary>
        StripTube1 = 21,
        StripTube2,
        StripTube3,
        StripTube4,
        StripTube5,
        StripTube6,

        BPHSM_Retry = 27,
        TubeHolder_A1_Retry = 28,
        TubeHolder_A2_Retry,
        TubeHolder_A3_Retry,
        TubeHolder_B1_Retry,
        TubeHolder_B2_Retry,
        TubeHolder_B3_Retry,
        TubeHolderLid_A_Retry,
        TubeHolderLid_B_Retry,

        BB_Plate_Retry,
        TipBox1_Retry,
        TipBox2_Retry,
        TipBox3_Retry,
        TipBox4_Retry,
        ThermalCycler_Retry,
        ThermalCyclerLid_Retry,
        TipWaste_Retry,
        LiquidWaste_Retry,
        TipTouch_Retry,
        ReagentPlate_Retry,
        /// <summary>
        /// Explicit 47 restates the 26 offset from StripTube1; a new station must be added to both
        /// blocks to keep that offset.
        /// </summary>
        StripTube1_Retry = 47,
        StripTube2_Retry,
        StripTube3_Retry,
        StripTube4_Retry,
        StripTube5_Retry,
        StripTube6_Retry
    }
}
