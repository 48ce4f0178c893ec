namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.Utility
{
    /// <summary>
    /// Tuning codes of the PCR hot-top stepper boards.
    /// </summary>
    public enum PCR_MOTOR_TUNING : byte
    {
        /// <summary>Actual step count (position) of the stepper, low word.</summary>
        PCR_ACTUAL_STEP_COUNT_LO = 0xD0
    }
}
