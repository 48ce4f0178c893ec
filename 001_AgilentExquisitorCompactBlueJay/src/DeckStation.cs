/*
 * Deck station names numbered implicitly from None at 0, so the default value is None and UNKNOWN
 * is 17, not zero.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum DeckStation
    {
        None,
        ThermalCycler,
        BufferPlate,
        ReagentPlate,
        StripTube,
        TipBox1,
        TipBox2,
        TipBox3,
        TipBox4,
        BeadsAndBufferPlate,
        TipsWaste,
        LiquidWaste,
        EthanolReservoir,
        HotTop,
        TipDetection,
        TubeHolder,
        TipTouch,
        // Members the application (003) uses.
        UNKNOWN,
        MAGNET,
        HSM,
        PCR,
        READER,
        WASTE_BIN,
        TIP_STRIP,
        TIP_WASTE,
        HOME_POSITION,
        PLATE_B,
        PLATE_C,
        PLATE_D,
        PLATE_E,
        PLATE_F,
        PLATEF_OFFSET,
        Barcode_superblock,
        Barrel_Mastermix_PCRsample,
        Buffers_Wash_Elution,
        Deck_Bay_15,
        Deck_Bay_3,
        Deck_LiquidWaste,
        Deck_Strip_Tube_Rack,
        Deck_TipWaste,
        Plate_Buffers_Wash_ElutionBeads,
        SampleStorage
    }
}
