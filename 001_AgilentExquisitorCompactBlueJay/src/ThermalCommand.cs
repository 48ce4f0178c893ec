namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Data IDs of the thermal cycler: PCR_* and READ_* go to ActuatorID.THERMAL, MOVEXYZ_* to the
    /// lid axes PCR_X and PCR_Z. The MOVEXYZ_* values are the motor command set the other axes
    /// use too (CommunicationConstants).
    /// </summary>
    public static class ThermalCommand
    {
        public const byte MOVEXYZ_GOTO = 0x09;
        public const byte MOVEXYZ_STEPS_TO_MOVE = 0x0F;
        public const byte MOVEXYZ_HOMING = 0x10;
        public const byte MOVEXYZ_STOP_TYPE = 0x12;
        public const byte MOVEXYZ_RESET_POSITION = 0x19;
        public const byte MOVEXYZ_MOTOR_STATUS = 0x1B;
        public const byte THERMAL_MOVEXYZ_ROTATION_COUNT = 0x1C;
        public const byte MOVEXYZ_REBOOT = 0x1E;

        public const byte PCR_GENERAL_CONFIG = 0x21;
        public const byte PCR_PROGRAM_PLATEAUS = 0x22;
        public const byte PCR_TEMPERATURE_PLATEAU_DURATION = 0x23;
        public const byte PCR_INSTRUCTION_START = 0x24;
        public const byte PCR_RESET_COMPLETION_NOTIFICATION = 0x25;
        public const byte PCR_CURRENTLY_RUNNING_INFO = 0x26;
        public const byte READ_THERMISTOR1_AND_4 = 0x27;
        public const byte READ_THERMISTOR5_AND_8 = 0x28;
        public const byte PCR_START_STOP_HOTTOP = 0x29;
        public const byte PCR_THERMAL_CYCLER_STATUS = 0x2A;
        public const byte PCR_PELTIER_PWM = 0x2B;
        public const byte PCR_HOT_TOP_PWM = 0x2C;
        public const byte PCR_FAN_PWM = 0x2D;
        public const byte PCR_PELTIER_CURRENT_VOLTAGE1_AND_4 = 0x2E;
        public const byte PCR_PELTIER_CURRENT_VOLTAGE5_AND_8 = 0x2F;
        public const byte PCR_PELTIER_CURRENT1_AND_4 = 0x30;
        public const byte PCR_PELTIER_CURRENT5_AND_8 = 0x32;
    }
}
