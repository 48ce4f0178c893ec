/*
 * Declares PipetteTuning's byte constants, with no state or behaviour. Values sit in gap-free
 * blocks 0x31–0x4A, 0x51–0x56, 0x61–0x65, 0x69–0x72 and 0xD0–0xE0, plus single values 0xB8, 0xE7
 * and 0xED. No two names share a value, so a byte maps back to at most one name. Being const byte,
 * each value must stay within 0–255 or the code does not compile.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class PipetteTuning
    {
        /// <summary>
        /// The 26 names from here through BDC_PROGRESS_OPTION take consecutive values 0x31 through
        /// 0x4A.
        /// </summary>
        public const byte MOTOR_POSITION = 0x31;
        public const byte SPEED = 0x32;
        public const byte ELAPSED_TIME = 0x33;
        public const byte SPEED_PROFILE_TYPE = 0x34;
        public const byte PROFILE_MAX_SPEED = 0x35;
        public const byte PROFILE_MIN_SPEED = 0x36;
        public const byte CWPROFILE_MAXACCELERATION = 0x37;
        public const byte CWPROFILE_MAXDECELERATION = 0x38;
        public const byte CWPROFILE_ACCELERATION_JERK = 0x39;
        public const byte CWPROFILE_DECELERATION_JERK = 0x3A;
        public const byte CCWPROFILE_MAXACCELERATION = 0x3B;
        public const byte CCWPROFILE_MAXDECELERATION = 0x3C;
        public const byte CCWPROFILE_ACCELERATION_JERK = 0x3D;
        public const byte CCWPROFILE_DECELERATION_JERK = 0x3E;
        public const byte SPEED_P_TERM = 0x3F;
        public const byte SPEED_I_TERM = 0x40;
        public const byte SPEED_O_TERM = 0x41;
        public const byte SPEED_E_TERM = 0x42;
        public const byte SPEED_FEEDFORWARDG_TERM_GAIN = 0x43;
        public const byte SPEED_FEEDFORWARDC_TERM_OFFSET = 0x44;
        public const byte PWM_STALLBOOST = 0x45;
        public const byte PWM_BOOST_COUNT_LIMIT = 0x46;
        public const byte CWPROFILE_MAXSPEED = 0x47;
        public const byte CCWPROFILE_MAXSPEED = 0x48;
        public const byte PWM_HOLD = 0x49;
        public const byte BDC_PROGRESS_OPTION = 0x4A;

        /// <summary>
        /// Six consecutive values, 0x51–0x56. This class assigns nothing to 0x4B–0x50.
        /// </summary>
        public const byte UNDERSHOOT_SPEC = 0x51;
        public const byte SETTLING_CHECK_INTERAL = 0x52;
        public const byte VSENSE_THRESHOLD_12V = 0x53;
        public const byte VSENSE_THRESHOLD_24V = 0x54;
        public const byte VSENSE_MOTOR = 0x55;
        public const byte VSENSE_DRIVER = 0x56;

        /// <summary>
        /// Values 0x61–0x65, followed by unassigned 0x66–0x68 before the next block.
        /// </summary>
        public const byte MOTOR_POSITION_RAW = 0x61;
        public const byte BDC_STATE = 0x62;
        public const byte SSI_STATUS = 0x63;
        public const byte SSI_MAG_DATA = 0x64;
        public const byte ENCODER_FAULT_POSITION = 0x65;

        /// <summary>
        /// Ten consecutive values, 0x69 through 0x72.
        /// </summary>
        public const byte DATA_SETTLING_POSITION = 0x69;
        public const byte DATA_SETTLING_TIME = 0x6A;
        public const byte DATA_SETTLING_DELTA = 0x6B;
        public const byte DATA_SETTLING_FAIL = 0x6C;
        public const byte DATA_SETTLING_FAIL2 = 0x6D;
        public const byte DATA_ENCODER_UNSTABLE_CTRX2 = 0x6E;
        public const byte DATA_TIM_SETTLING = 0x6F;
        public const byte DATA_T_BRAKE = 0x70;
        public const byte DATA_ENCODER_UNSTABLE_CW = 0x71;
        public const byte DATA_ENCODER_UNSTABLE_CCW = 0x72;

        /// <summary>
        /// Seventeen consecutive values, 0xD0 through 0xE0. EEPROM_REVISION and
        /// MOTOR_ROTATION_COUNT stand apart at 0xE7 and 0xED.
        /// </summary>
        public const byte MIN_DUTY_CYCLE = 0xD0;
        public const byte MAX_DUTY_CYCLE = 0xD1;
        public const byte ENCODER_RESOLUTION = 0xD2;
        public const byte MIN_SPEED = 0xD3;
        public const byte MAX_SPEED = 0xD4;
        public const byte MIN_POSITION = 0xD5;
        public const byte MAX_POSITION = 0xD6;
        public const byte OPERATION_OFFSET = 0xD7;
        public const byte HOME_ACTIVE_LOW = 0xD8;
        /// <summary>
        /// HOLD_PWM (0xD9) and PWM_HOLD (0x49) are distinct values despite their similar names.
        /// </summary>
        public const byte HOLD_PWM = 0xD9;
        public const byte HOME_DIRECTION = 0xDA;
        public const byte ERROR_LIMIT = 0xDB;
        public const byte MAX_SETTLING_WAIT = 0xDC;
        public const byte MAX_ENCODER_INSTABILITY = 0xDD;
        public const byte MIN_SSI_STATUS = 0xDE;
        public const byte SSI_ENCODER_OPTION = 0xDF;
        public const byte ENCODER_OFFSET = 0xE0;
        public const byte EEPROM_REVISION = 0xE7;
        public const byte MOTOR_ROTATION_COUNT = 0xED;


        /// <summary>
        /// 0xB8 is the only value this class assigns between 0x72 and 0xD0.
        /// </summary>
        public const byte EEPROM_NODEID = 0xB8;
    }
}
