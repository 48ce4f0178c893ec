namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Tuning registers of the thermal cycler boards, read and written with Read/SetTuning.
    /// </summary>
    public static class TuningID
    {
        /// <summary>
        /// On ActuatorID.THERMAL.
        /// </summary>
        public const byte PCR_StayInSuitableConditionTemperature = 0x40;

        /// <summary>
        /// On the lid axes ActuatorID.PCR_X and PCR_Z.
        /// </summary>
        public const byte PCRXZ_StepsPerMillimeter = 0x41;
        public const byte PCRXZ_StepsPerMillimeterInt = 0x42;
        public const byte PCRXZ_CloseThelmalLid = 0x43;
        public const byte PCRXZ_CloseThelmalLidInt = 0x44;
        public const byte PCRXZ_AlwaysHomeBeforeGoto = 0x45;
    }
}
