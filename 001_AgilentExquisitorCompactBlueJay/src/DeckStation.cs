namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum DeckStation
    {
        /// <summary>
        /// None is 0. Other values follow declaration order, so inserting a member renumbers the
        /// rest.
        /// </summary>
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
        TipTouch
    }
}
