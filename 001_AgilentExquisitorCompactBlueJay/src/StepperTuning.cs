namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Motor Dependent Parameters
    /// </summary>
    public class StepperTuning
    {
        /// <summary>
        /// STEP_SEL (0x000)
        /// </summary>
        public const byte STEP_MODE = 0x31;
        /// <summary>
        /// Used for initialization (0x00000000)
        /// </summary>
        public const byte MARK_POSITION = 0x32;
        /// <summary>
        /// Aux Config (0x0000)
        /// </summary>
        public const byte IC_CONFIGURATION = 0x33;
        /// <summary>
        /// KVAL_HOLD (0x22)
        /// </summary>
        public const byte KVAL_HOLD = 0x34;
        /// <summary>
        /// KVAL_RUN (0x22)
        /// </summary>
        public const byte KVAL_RUN = 0x35;
        /// <summary>
        /// KVAL_ACC (0x22)
        /// </summary>
        public const byte KVAL_ACC = 0x36;
        /// <summary>
        /// KVAL_DEC (0x22)
        /// </summary>
        public const byte KVAL_DEC = 0x37;
        /// <summary>
        /// 0208
        /// </summary>
        public const byte INT_SPD = 0x38;
        /// <summary>
        /// 19
        /// </summary>
        public const byte ST_SLP = 0x39;
        /// <summary>
        /// 29
        /// </summary>
        public const byte FN_SLP_ACC = 0x3A;
        /// <summary>
        /// 29
        /// </summary>
        public const byte FN_SLP_DEC = 0x3B;
        /// <summary>
        /// 00
        /// </summary>
        public const byte K_THERM = 0x3C;
        /// <summary>
        /// 2E8B
        /// </summary>
        public const byte ACC = 0x3D;
        /// <summary>
        /// 2E8B
        /// </summary>
        public const byte DEC = 0x3E;
        /// <summary>
        /// 034E (in ste) *19931.33
        /// </summary>
        public const byte MAX_SPEED = 0x3F;
        /// <summary>
        /// 00A8
        /// </summary>
        public const byte MIN_SPEED = 0x40;
        /// <summary>
        /// 004E
        /// </summary>
        public const byte FS_SPD = 0x41;
        /// <summary>
        /// 143F
        /// </summary>
        public const byte OCD_TH = 0x42;
        /// <summary>
        /// 471F
        /// </summary>
        public const byte STALL_TH = 0x43;
        /// <summary>
        /// 74
        /// </summary>
        public const byte ALARM_EN = 0x44;
        /// <summary>
        /// 16
        /// </summary>
        public const byte RUN_PROFILE_MODE = 0x45;
        /// <summary>
        /// 0x2E8B
        /// </summary>
        public const byte AMAX = 0x46;
        /// <summary>
        /// 0x2E8B
        /// </summary>
        public const byte DMAX = 0x47;
        /// <summary>
        /// 0xFFFF
        /// </summary>
        public const byte VMAX = 0x48;
        /// <summary>
        /// 0x0
        /// </summary>
        public const byte JA = 0x49;
        /// <summary>
        /// 0x0
        /// </summary>
        public const byte RUN_MIN_SPEED = 0x4A;
        /// <summary>
        /// 0x0
        /// </summary>
        public const byte TC_FIX_OFFSET_ERR = 0x4B;
        /// <summary>
        /// 0x0
        /// </summary>
        public const byte PROFILE_RESERVED_1 = 0x4C;
        /// <summary>
        /// 0x0
        /// </summary>
        public const byte PROFILE_RESERVED_2 = 0x4D;
        /// <summary>
        /// ABS_POS (0x004E)
        /// </summary>
        public const byte CURRENT_POSITION = 0x4E;
        /// <summary>
        /// ELPOS( 0x0)
        /// </summary>
        public const byte ELECTRICAL_POSITON = 0x4F;
        /// <summary>
        /// SPEED ( 0x4e)
        /// </summary>
        public const byte CURRENT_SPEED = 0x50;
        /// <summary>
        /// ENCODER_POS
        /// </summary>
        public const byte ENCODER_PULSES = 0x51;
        /// <summary>
        /// 0x0FCF
        /// </summary>
        public const byte ADC_OUTPUT = 0x52;

        /// <summary>
        /// HOMEN_STATUS 
        /// </summary>
        public const byte HOME_SENSOR_STAT = 0xCF;
        /// <summary>
        /// Distance Per Revolution u16.32
        /// </summary>
        public const byte DISTANCE_PER_REVOLUTION = 0xD0;
        /// <summary>
        /// u 16.32
        /// </summary>
        public const byte FULL_AXIS_SCALE = 0xD1;
        /// <summary>
        /// Absolute/Incremental
        /// </summary>
        public const byte ENCODER_TYPE = 0xD2;
        /// <summary>
        /// 0x0190
        /// </summary>
        public const byte ENCODER_RESOLUTION = 0xD3;
        /// <summary>
        /// Hard Stop/ Home Sensor/ Hard Stop and Home sensor/None
        /// </summary>
        public const byte HOMING_TYPE = 0xD4;
        /// <summary>
        /// Positive/Negative
        /// </summary>
        public const byte HOMING_DIRECTION = 0xD5;
        /// <summary>
        /// 0x40
        /// </summary>
        public const byte HOMING_SPEED = 0xD6;
        /// <summary>
        /// 0x3E8
        /// </summary>
        public const byte HOMING_TIMEOUT = 0xD7;
        /// <summary>
        /// Enable/Disable
        /// </summary>
        public const byte HOMING_INDEXING_ENABLED = 0xD8;
        /// <summary>
        /// Positive/Negative
        /// </summary>
        public const byte HOMING_INDEX_DIRECTION = 0xD9;
        /// <summary>
        /// Active high /Active Low
        /// </summary>
        public const byte HOME_SENSOR_DETECTION = 0xDA;
        /// <summary>
        /// 0x4
        /// </summary>
        public const byte HOMING_HARDSTOP_POSITION_ERROR_THRESHOLD = 0xDB;
        /// <summary>
        /// Supported Range of the Axis
        /// </summary>
        public const byte HOMING_POSITION = 0xDC;
        /// <summary>
        /// Enable/Disable
        /// </summary>
        public const byte AUTOCORRECT_MODE = 0xDD;
        /// <summary>
        /// Position error allowed before autocorrect is tried. Its retry count (0xDF) is documented
        /// as 0x02.
        /// </summary>
        public const byte AUTOCORRECT_POSITION_THRESHOLD = 0xDE;
        /// <summary>
        /// 0x02
        /// </summary>
        public const byte AUTOCORRECT_RETRY_NUMBER = 0xDF;
        /// <summary>
        /// 0x04
        /// </summary>
        public const byte POSITION_ERROR_THRESHOLD = 0xE0;
        /// <summary>
        /// Trapezoidal/S- Curve
        /// </summary>
        public const byte TRAPEZOIVAL_SCURVE_PROFILE = 0xE1;
        /// <summary>
        /// Non-Standard (Supported by Agilent Technologies)
        /// </summary>
        public const byte MECHANICAL_SUPPORTED_RANGE = 0xE2;
        /// <summary>
        /// Stepper/ Position/ Torque
        /// </summary>
        public const byte CALIBRATION_MODE = 0xE3;
        /// <summary>
        /// Positive /Negative
        /// </summary>
        public const byte MOTOR_DIRECTION = 0xE4;
        /// <summary>
        /// 0x0
        /// </summary>
        public const byte MOTOR_MIN_RANGE = 0xE5;
        /// <summary>
        /// 0x0
        /// </summary>
        public const byte FORCE_SENSOR_THRESHOLD = 0xE6;

        /// <summary>
        /// The E7 and ED offsets overlap the REVISION and R_NUMBER_OF_SECONDS offsets in
        /// PowerMiscTuning and the EEPROM offsets in ThermalTuning. The meaning depends on which
        /// node the offset is sent to.
        /// </summary>
        public const byte HOTTOP_Z_CALIBRATED_COMPRESSION_SPEED = 0xE7;
        /// <summary>
        /// MOTOR_ROTATION_COUNT uses 0xED. Offsets 0xE8 to 0xEC are left out of this table.
        /// </summary>
        public const byte MOTOR_ROTATION_COUNT = 0xED;

        /// <summary>
        /// 98.06
        /// </summary>
        public const byte STEPS_PER_MM = 0xF0;
        /// <summary>
        /// 4320
        /// </summary>
        public const byte TEACH_COLUMN_OFFSET = 0xF1;
        /// <summary>
        /// 0x0
        /// </summary>
        public const byte MAX_RANGE_BUFFER = 0xF2;
        /// <summary>
        /// 0x0
        /// </summary>
        public const byte MIN_RANGE_BUFFER = 0xF3;
        /// <summary>
        /// Float forms of FULL_AXIS_SCALE (0xD1) and STEPS_PER_MM (0xF0), which are kept under
        /// their own offsets.
        /// </summary>
        public const byte FULL_AXIS_SCALE_FLOAT = 0xF4;
        public const byte STEPS_PER_MM_FLOAT = 0xF5;
        public const byte HOME_END_SENSOR_MERGE = 0xF6;
        public const byte STEP_ANGLE = 0xF7;
        /// <summary>
        /// Force sensor registers F8 to FE run in sequence with no gaps. 0xFF is the last value a
        /// byte offset can hold, so there is no room to extend this run.
        /// </summary>
        public const byte FORCE_SENSOR_FRAME_INDEX = 0xF8;
        public const byte FORCE_SENSOR_TIME_STAMP = 0xF9;
        public const byte FORCE_SENSOR_OUTPUT = 0xFA;
        public const byte FORCE_SENSOR_SAMPLE_RATE = 0xFB;
        public const byte FORCE_SENSOR_SAMPLE_SIZE = 0xFC;
        public const byte VEIRFICATION_MODE = 0xFD;
        public const byte FORCE_SENSOR_FAILED_RESULT = 0xFE;
    }
}
