namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// It holds the Power Misc Tuning offsets
    /// </summary>
    public class PowerMiscTuning
    {
        /// <summary>
        /// Tuning offsets start just above this base, so FAN1_SPEED is OFFSET + 1 (0x30 + 1 = 0x31)
        /// and the others follow in steps of one. The E7 to F2 block uses the same offsets as the
        /// EEPROM block in ThermalTuning, so the two tables have to stay in step.
        /// </summary>
        private const byte OFFSET = 0x30;

        /// <summary>
        /// Fan1 Speed
        /// </summary>
        public const byte FAN1_SPEED = 0x31;
        /// <summary>
        /// Fan2 Speed
        /// </summary>
        public const byte FAN2_SPEED = 0x32;

        /// <summary>
        /// Red duty cycle
        /// </summary>
        public const byte R_DUTYCYCLE = 0x33;
        /// <summary>
        /// Green Duty cycle
        /// </summary>
        public const byte G_DUTYCYCLE = 0x34;
        /// <summary>
        /// Blue Duty cycle
        /// </summary>
        public const byte B_DUTYCYCLE = 0x35;
        /// <summary>
        /// UV Light status On/Off
        /// </summary>
        public const byte UV_ON_OFF_STATE = 0x36;
        /// <summary>
        /// UV Light On In seconds
        /// </summary>
        public const byte UV_ON_SECONDS = 0x37;
        /// <summary>
        /// Thermal Cycler Door Detection report interval
        /// </summary>
        public const byte DOOR_DETECT = 0x38;
        /// <summary>
        /// Revision
        /// </summary>
        public const byte REVISION = 0xE7;
        /// <summary>
        /// Node ID
        /// </summary>
        public const byte NODEID = 0xE8;
        /// <summary>
        /// Serial number
        /// </summary>
        public const byte SERIALNUMBER = 0xE9;
        /// <summary>
        /// Accumulated Error mask
        /// </summary>
        public const byte ACCUMULATED_ERROR_MASK = 0xEA;
        /// <summary>
        /// Error Count
        /// </summary>
        public const byte ERROR_COUNT = 0xEB;
        /// <summary>
        /// Calibration Done Flag
        /// </summary>
        public const byte CALIBRATION_DONE_FLAG = 0xEC;
        /// <summary>
        /// Red number of second coolant is flowing 
        /// </summary>
        public const byte R_NUMBER_OF_SECONDS = 0xED;
        /// <summary>
        /// Green number of second coolant is flowing
        /// </summary>
        public const byte G_NUMBER_OF_SECONDS = 0xEE;
        /// <summary>
        /// Blue number of second coolant is flowing
        /// </summary>
        public const byte B_NUMBER_OF_SECONDS = 0xEF;
        /// <summary>
        /// FAN1 number of second coolant is running
        /// </summary>
        public const byte FAN1_NUMBER_OF_SECONDS = 0xF0;
        /// <summary>
        /// FAN2 number of second coolant is running
        /// </summary>
        public const byte FAN2_NUMBER_OF_SECONDS = 0xF1;
        /// <summary>
        /// UV elapsed time
        /// </summary>
        public const byte UV_ELAPSED_TIME = 0xF2;
    }
}
