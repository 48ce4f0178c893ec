namespace Agilent.Instrumentation.Framework.Bluejay.DataDefinition
{
    /// <summary>
    /// Gantry arc detection thresholds (SI units) read by the gantry self test.
    /// </summary>
    public static class RFIDataMap
    {
        public static readonly DataMapItem GANTRY_X_ARC_DETACTION_THRESHOLD_SI = new DataMapItem("Gantry X Arc Detection Threshold", 0xE2);
        public static readonly DataMapItem GANTRY_Y_ARC_DETACTION_THRESHOLD_SI = new DataMapItem("Gantry Y Arc Detection Threshold", 0xE2);
    }
}
