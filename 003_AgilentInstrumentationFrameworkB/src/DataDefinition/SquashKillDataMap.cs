namespace Agilent.Instrumentation.Framework.Bluejay.DataDefinition
{
    /// <summary>
    /// Gantry motion execution thresholds (raw) read by the gantry self test.
    /// </summary>
    public static class SquashKillDataMap
    {
        public static readonly DataMapItem GANTRY_X_MOTION_EXECUTION_THRESHOLD = new DataMapItem("Gantry X Motion Execution Threshold", 0xE3);
        public static readonly DataMapItem GANTRY_Y_MOTION_EXECUTION_THRESHOLD = new DataMapItem("Gantry Y Motion Execution Threshold", 0xE3);
    }
}
