/*
 * Names one-byte parameter codes for the gantry motor tuning tables, as compile-time constants
 * with no state or methods. By name prefix, the codes group by value: readouts and references from
 * 0x31, loop gains from 0x4C, motion profile from 0x64, flux weakening and feed-forward near 0x71,
 * position loop from 0x85, homing and tips-on from 0x90, options and voltage sensing from 0xA0,
 * motor and encoder setup from 0xD0, and identity and counters from 0xE7. Apart from FIRST_TUNING,
 * no two codes share a value, so a lookup by value finds one name.
 */
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public static class GantryTuning
    {
        /// <summary>
        /// FIRST_TUNING and MOTOR_POSITION both equal 0x31, so a switch over these codes cannot
        /// list both as separate case labels; C# rejects duplicate constant cases.
        /// </summary>
        public const byte FIRST_TUNING = 0x31;
        public const byte MOTOR_POSITION = 0x31;

        public const byte ROTOR_POSITION = 0x32;
        public const byte SPEED = 0x33;
        public const byte ACCELERATION = 0x34;
        public const byte JERK = 0x35;
        public const byte CURRENT_A = 0x36;
        public const byte CURRENT_B = 0x37;
        public const byte CURRENT_C = 0x38;
        public const byte CURRENT_D = 0x39;
        public const byte CURRENT_Q = 0x3A;
        public const byte REF_SPEED = 0x3B;
        public const byte REF_CURRENT_D = 0x3C;
        public const byte REF_CURRENT_Q = 0x3D;
        /// <summary>
        /// Values jump from 0x3D to 0x40 here; 0x3E, 0x3F and later 0x4B have no name in this
        /// table.
        /// </summary>
        public const byte HARDSTOP_TIMEOUT = 0x40;
        public const byte HOMING_SPEED = 0x41;
        public const byte COMMUTATION_ALIGNMENT_CURRENT_LIMIT = 0x42;
        public const byte COMMUTATION_ALIGNMENT_SPEED = 0x43;
        public const byte COMMUTATION_ALIGNMENT_TIME = 0x44;
        public const byte MOTOR_COMMUTATION_SPEED = 0x45;
        public const byte MOTOR_BRAKING_CURRENT_LIMIT = 0x46;
        public const byte MOTOR_MINIMUM_BRAKING_CURRENT = 0x47;
        public const byte MOTOR_BRAKING_TIME = 0x48;
        public const byte MOTOR_BRAKING_SPEED = 0x49;
        public const byte MOTOR_BRAKING_POSITION = 0x4A;
        /// <summary>
        /// Each gain group takes three consecutive codes in P, I, C order; for example CWIQ runs
        /// 0x4F to 0x51 and CCWIQ 0x52 to 0x54.
        /// </summary>
        public const byte STATIONARY_POSITION_PTERM = 0x4C;

        public const byte STATIONARY_POSITION_ITERM = 0x4D;
        public const byte STATIONARY_POSITION_CTERM = 0x4E;
        public const byte CWIQ_PTERM = 0x4F;
        public const byte CWIQ_ITERM = 0x50;
        public const byte CWIQ_CTERM = 0x51;
        public const byte CCWIQ_PTERM = 0x52;
        public const byte CCWIQ_ITERM = 0x53;
        public const byte CCWIQ_CTERM = 0x54;
        /// <summary>
        /// A saturation code follows each current or speed group: 0x55 after the IQ terms, 0x5C
        /// after ID, 0x63 after speed.
        /// </summary>
        public const byte IQ_CURRENT_OUTPUT_SATURATION = 0x55;
        public const byte CWID_PTERM = 0x56;
        public const byte CWID_ITERM = 0x57;
        public const byte CWID_CTERM = 0x58;
        public const byte CCWID_PTERM = 0x59;
        public const byte CCWID_ITERM = 0x5A;
        public const byte CCWID_CTERM = 0x5B;
        public const byte ID_CURRENT_OUTPUT_SATURATION = 0x5C;
        public const byte CW_SPEED_PTERM = 0x5D;
        public const byte CW_SPEED_ITERM = 0x5E;
        public const byte CW_SPEED_CTERM = 0x5F;
        public const byte CCW_SPEED_PTERM = 0x60;
        public const byte CCW_SPEED_ITERM = 0x61;
        public const byte CCW_SPEED_CTERM = 0x62;
        public const byte SPEED_OUTPUT_SATURATION = 0x63;
        public const byte SPEED_PROFILE = 0x64;
        public const byte PROFILE_MAX_SPEED = 0x65;
        public const byte PROFILE_MIN_SPEED = 0x66;
        public const byte PROFILE_BRAKE_SPEED = 0x67;
        /// <summary>
        /// The counter-clockwise block 0x6C to 0x6F mirrors this clockwise block 0x68 to 0x6B at an
        /// offset of 4, in the same order.
        /// </summary>
        public const byte CW_PROFILE_MAX_ACCELERATION = 0x68;
        public const byte CW_PROFILE_MAX_DECELERATION = 0x69;
        public const byte CW_PROFILE_ACCELERATION_JERK = 0x6A;
        public const byte CW_PROFILE_DECELERATION_JERK = 0x6B;
        public const byte CCW_PROFILE_MAX_ACCELERATION = 0x6C;
        public const byte CCW_PROFILE_MAX_DECELERATION = 0x6D;
        public const byte CCW_PROFILE_ACCELERATION_JERK = 0x6E;
        public const byte CCW_PROFILE_DECELERATION_JERK = 0x6F;
        public const byte FLUX_WEAKENING = 0x80;
        public const byte FLUX_WEAKENING_PTERM = 0x71;
        public const byte FLUX_WEAKENING_ITERM = 0x72;
        public const byte FLUX_WEAKENING_CTERM = 0x73;
        public const byte FLUX_WEAKENING_MAX_LEADING_THETA = 0x74;
        public const byte FLUX_WEAKENING_SPEED_THRESHOLD = 0x75;
        public const byte SPEED_FEED_FORWARD_GAIN = 0x7A;
        public const byte ACCELERATION_FEED_FORWARD_GAIN = 0x7B;
        public const byte ID_REFERENCE = 0x81;
        public const byte PID_FEEDBACK_TYPE = 0x84;
        /// <summary>
        /// The position loop repeats the P, I, C pattern: clockwise 0x85 to 0x87, counter-clockwise
        /// 0x88 to 0x8A.
        /// </summary>
        public const byte CW_POSITION_PTERM = 0x85;
        public const byte CW_POSITION_ITERM = 0x86;
        public const byte CW_POSITION_CTERM = 0x87;
        public const byte CCW_POSITION_PTERM = 0x88;
        public const byte CCW_POSITION_ITERM = 0x89;
        public const byte CCW_POSITION_CTERM = 0x8A;
        /// <summary>
        /// Motor, encoder, homing and PWM setup codes run without gaps from 0xD0 to 0xE0.
        /// </summary>
        public const byte MOTOR_TYPE = 0xD0;
        public const byte MOTOR_VOLTAGE = 0xD1;
        public const byte MOTOR_POLEPAIR = 0xD2;
        public const byte MOTOR_OPERATION_CURRENT_LIMIT = 0xD3;
        public const byte MOTOR_OVER_CURRENT_LIMIT = 0xD4;
        public const byte MOTOR_DIRECTION = 0xD5;
        public const byte DISTANCE_PER_REVOLUTION = 0xD6;
        public const byte MOTOR_RANGE = 0xD7;
        public const byte ENCODER_TYPE = 0xD8;
        public const byte ENCODER_RESOLUTION = 0xD9;
        public const byte HOMING_DIRECTION = 0xDA;
        public const byte HOMING_POLARITY = 0xDB;
        public const byte HOMING_HOMING_TYPE = 0xDC;
        public const byte PWM_FREQUENCY = 0xDD;
        public const byte MAXDUTY_CYCLE = 0xDE;
        public const byte MINDUTY_CYCLE = 0xDF;
        public const byte MIN_MOTOR_RANGE = 0xE0;
        /// <summary>
        /// These 0x90 to 0x9D codes are declared after 0xE0, so declaration order is not value
        /// order; search by value, not by position in this list.
        /// </summary>
        public const byte FIND_HARDSTOP_CURRENT_LIMIT = 0x90;
        public const byte FIND_HARDSTOP_CW_POS = 0x91;
        public const byte FIND_HARDSTOP_CCW_POS = 0x92;
        public const byte TIPS_ON_CURRENT_LIMIT = 0x93;
        public const byte TIPS_ON_DIRECTION = 0x94;
        public const byte TIPS_ON_POSITION_LIMIT = 0x95;
        public const byte TIPS_ON_DURATION = 0x96;
        public const byte HOMING_REVERSE_OFFSET = 0x9A;
        public const byte HOME_SPEED2 = 0x9B;
        public const byte HOME_SPEED3 = 0x9C;
        public const byte HOME_BYPASS = 0x9D;

        /// <summary>
        /// Codes 0xA3 to 0xA5 and 0xAB are unnamed between these option groups.
        /// </summary>
        public const byte COMMUTATION_ALIGNMENT_OFFSET = 0xA0;
        public const byte COMMUTATION_ALIGNMENT_DIRECTIOKN = 0xA1;
        public const byte COMMUTATION_ALIGNMENT_TOLERANCE = 0xA2;

        public const byte MOTOR_BRAKING_OPTION = 0xA6;
        public const byte MOTOR_BRAKING_PTERM = 0xA7;
        public const byte MOTOR_BRAKING_ITERM = 0xA8;
        public const byte MOTOR_BRAKING_CTERM = 0xA9;
        public const byte MOTOR_ACCURACY_TOLERANCE = 0xAA;

        public const byte BLDC_SYNC_OPTION = 0xAC;
        public const byte BLDC_PROGRESS_OPTION = 0xAD;

        /// <summary>
        /// Voltage sensing takes 0xB5 to 0xB9: three thresholds, then motor and driver readings.
        /// </summary>
        public const byte VSENSE_THRESHOLD_12V = 0xB5;
        public const byte VSENSE_THRESHOLD_24V = 0xB6;
        public const byte VSENSE_THRESHOLD_48V = 0xB7;
        public const byte VSENSE_MOTOR = 0xB8;
        public const byte VSENSE_DRIVER = 0xB9;

        public const byte ENCONDER_VALIDATION_TOLERANCE = 0xC2;
        public const byte MAX_ENCODER_ERROR = 0xC3;
        public const byte MIN_ENCODER_ERROR = 0xC4; //reserved

        /// <summary>
        /// Identity and counter codes run from 0xE7 to 0xED, then skip 0xEE for NUMBER_OF_TIPS_ON
        /// at 0xEF.
        /// </summary>
        public const byte REVISION = 0xE7;
        public const byte NODE_ID = 0xE8;
        public const byte SERIAL_NUMBER = 0xE9;
        public const byte ACCUMULATED_ERROR_MASK = 0xEA;
        public const byte ERROR_COUNT = 0xEB;
        public const byte CALIBRATION_DONE = 0xEC;
        public const byte SECOND_PER_ROTATION_COUNT = 0xED;
        public const byte NUMBER_OF_TIPS_ON = 0xEF;
    }
}
