using System;
using System.Linq;


namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Raw CAN command codes and constants. The same byte is reused across boards and blocks, so a
    /// value means something only together with the target board and message type.
    /// </summary>
    public static class CANFlags
    {
        #region ID CAN1

        // CAN1 ID
        public const byte CAN1_SETVAR = 0x01;
        /// <summary>
        /// CAN1 and CAN2 number SETVAR, GETVAR and their responses differently. For example, 0x02
        /// is a SETVAR response on CAN1 but a GETVAR response on CAN2.
        /// </summary>
        public const byte CAN1_SETVAR_RESP = 0x02;
        public const byte CAN1_GETVAR = 0x03;
        public const byte CAN1_GETVAR_RESP = 0x04;
        public const byte CAN1_NACK = 5;

        #endregion ID CAN1

        #region ID CAN2

        // CAN2 ID
        public const byte CAN2_NOTIFICATION = 0x01;
        public const byte CAN2_GETVAR_RESP = 0x02;
        public const byte CAN2_SETVAR_RESP = 0x03;
        public const byte CAN2_SETVAR = 0x04;
        public const byte CAN2_GETVAR = 0x05;
        public const byte CAN2_DEBUG = 0x07;

        // Priority
        public const int PRIORITY_LOWEST = 0;
        /// <summary>
        /// Priority values 0 to 3, written as sums of 1.
        /// </summary>
        public const int PRIORITY_LOW = 1;
        public const int PRIORITY_HIGH = 1 + 1;
        public const int PRIORITY_HIGHEST = 1 + 1 + 1;

        #endregion ID CAN2

        #region Pipette, Gantry, HSM

        /*
         * Intruction flags
         */
        public const byte INSTR_ACTION_STATUS = 0x04;
        /// <summary>
        /// 0x04 is shared with INSTR_ACTION_STATUS. The board tells the two apart by context.
        /// </summary>
        public const byte INSTR_CANLOG_RETRIEVE = 0x04;
        public const byte INSTR_CANLOG_RESET = 0x06;
        /// <summary>
        /// 0x08 and 0x09 also equal INSTR_MOVE and INSTR_GOTO.
        /// </summary>
        public const byte INSTR_SYSTEM_CANLOG_RETRIEVE = 0x08;
        public const byte INSTR_SYSTEM_CANLOG_RESET = 0x09;
        public const byte INSTR_COMMUTATION = 0x05;
        public const byte INSTR_RUN = 0x06;
        public const byte INSTR_RUN_TIMING = 0x07;
        public const byte INSTR_MOVE = 0x08;
        public const byte INSTR_GOTO = 0x09;

        /// <summary>
        /// 0x0C and 0x0D are reused for INSTR_GOHOME and INSTR_GOMARK in the later block.
        /// </summary>
        public const byte SET_TIPS_ON_FORCE = 0x0C;       // Only Pipette
        public const byte LAST_MOTION_DURATION = 0x0D;    // Only Pipette

        public const byte INSTR_FIND_HARDSTOP = 0x0E;
        public const byte INSTR_TIPSON = 0x0F;     // Only Pipette
        public const byte INSTR_HOMING = 0x10;
        public const byte INSTR_RESET_POS = 0x11;
        public const byte INSTR_REBOOT = 0x12;
        public const byte INSTR_STOP = 0x13;
        public const byte INSTR_MOTOR_STATUS = 0x14;
        public const byte INSTR_ERRORCODE_REPORT = 0x15;
        public const byte INSTR_PWM_CONFIG = 0x16;
        /// <summary>
        /// 0x16 is shared with INSTR_PWM_CONFIG.
        /// </summary>
        public const byte INSTR_MOTOR_POWER = 0x16;
        public const byte INSTR_RESET_PARAM = 0x17;
        /// <summary>
        /// 0x18 means sync move on the gantry and sync goto on the pipette.
        /// </summary>
        public const byte INSTR_SYNC_MOVE_GANTRY = 0x18;        // Only Gantry
        public const byte INSTR_SYNC_GOTO_PIPETTE = 0x18;       // Only Pipette
        public const byte INSTR_SYNC_START_EXECUTE = 0x19;

        public const byte INSTR_DATALOG_TRIGGER = 0x1A;
        public const byte INSTR_DATALOG_RESET = 0x1B;
        public const byte INSTR_DATALOG_INTERVAL = 0x1C;
        public const byte INSTR_DATALOG_PARAMLIST = 0x1D;
        public const byte INSTR_DATALOG_SAMPLEPOINT = 0x1E;
        public const byte INSTR_DATALOG_VALUE = 0x1F;
        public const byte INSTR_EEPROM_RW = 0x21;
        public const byte INSTR_EEPROM_PAGE_RESET = 0x22;
        public const byte INSTR_EEPROM_REVISION_FW = 0x23;
        public const byte INSTR_FWVERSION = 0x24;
        public const byte INSTR_EEPROM_POWER_RESET = 0x27;
        public const byte INSTR_EEPROM_VALIDATE = 0x28;
        public const byte MOTOR_ROTATION_COUNT_ENABLE = 0x29;
        /// <summary>
        /// 0x2A means teach point on the gantry and IO output on the pipette. RESET_IC and
        /// THS_STATE_COMMAND also use 0x2A.
        /// </summary>
        public const byte INSTR_TEACHPOINT = 0x2A;      // Only Gantry
        public const byte INSTR_IO_OUTPUT = 0x2A;       // Only Pipette
        public const byte INSTR_IO_INPUT = 0x2B;

        public const byte INSTR_IO_TIPSENSE = 0x2C;     // Only Pipette

        public const byte INSTR_HWVERSION = 0x2E;
        public const byte INSTR_HWTYPE = 0x2F;

        /// <summary>
        /// Listed out of order. 0x25 and 0x26 fill the gap between 0x24 and 0x27.
        /// </summary>
        public const byte INSTR_PROJECTNAME = 0x25;
        public const byte EEPROM_SERIAL_NUMBER = 0x26;

        // Motor test
        public const byte BLDC_TUNING_MOTORPOSITION = 1 << 0;
        /// <summary>
        /// Single-bit masks that select BLDC tuning channels. Bits 8 to 12 do not fit a byte, so
        /// those members are int.
        /// </summary>
        public const byte BLDC_TUNING_ROTORPOSITION = 1 << 1;
        public const byte BLDC_TUNING_SPEED = 1 << 2;
        public const byte BLDC_TUNING_ACCELERATION = 1 << 3;
        public const byte BLDC_TUNING_JERK = 1 << 4;
        public const byte BLDC_TUNING_CURRENTA = 1 << 5;
        public const byte BLDC_TUNING_CURRENTB = 1 << 6;
        public const byte BLDC_TUNING_CURRENTC = 1 << 7;
        public const int BLDC_TUNING_CURRENTD = 1 << 8;
        public const int BLDC_TUNING_CURRENTQ = 1 << 9;
        public const int BLDC_TUNING_REF_SPEED = 1 << 10;
        public const int BLDC_TUNING_REF_CURRENTD = 1 << 11;
        public const int BLDC_TUNING_REF_CURRENTQ = 1 << 12;

        /// <summary>
        /// Single-bit masks that select BDC log channels, bits 0 to 5.
        /// </summary>
        public const byte BDC_MOTOR_POSITION = 1 << 0;
        public const byte BDC_SPEED = 1 << 1;
        public const byte BDC_REFERENCE_SPEED = 1 << 2;
        public const byte BDC_STATUS = 1 << 3;
        public const byte BDC_CURRENTA = 1 << 4;
        public const byte BDC_CURRENTB = 1 << 5;

        #endregion Pipette, Gantry, HSM

        #region Thermal Cycler

        /*
         * Priority: Low
         */
        public const byte PCR_GENERAL = 0x6;                            // data format (little endian):
                                                                        // bit 0 to 3: ZoneA/B #cycles left (calculated from the last plateau end temp reaching, a value is expected to be equal to or larger by the next check).
                                                                        // bit 4: segment complete status
                                                                        // bit 5: plateau complete status
                                                                        // bit 6: profile complete status
                                                                        // bit 7: error status

        public const byte PCR_SEGMENT_PLATEAU_NUMBER_CYCLENUM = 0x7;    // data format (little endian):
                                                                        // Segment[Byte0], Plateau[Byte1], CycleNum[Byte2 and Byte3]

        public const byte PCR_PLATEAU_TEMP_DURATION = 0x8;              // data format (little endian):
                                                                        // Temperature[Byte0:Byte2], PID Value[Byte2 and Byte 4], Duration[Byte5:Byte7]

        /*
         * Priority: High
         */
        public const byte PCR_INSTRUCTION_START_NO_COMPLETION = 0x9;    // no completion message, when error occurs, back to (already) ready state directly, NACK/SetVar_Resp TBD.
        /// <summary>
        /// Values 10 and above are written in decimal. 10 is 0x0A.
        /// </summary>
        public const byte PCR_INSTRUCTION_START = 10;                  // same flow as the InstrPCRStartNoCompletion is applied, but PCR page ends with the completion message, will move to standby state by PT_CTRL.
        //Used to get the ramprate
        public const byte PCR_RUNTIME_INFO_1 = 12;
        //Used to get the Peltier default values
        public const byte PCR_RUNTIME_INFO_2 = 13;
        //Used to get temperature and pid values
        public const byte PCR_RUNTIME_INFO_3 = 14;
        //Used to set temperature and pid values
        public const byte PCR_RUNTIME_INFO_4 = 15;  //THERMAL_DIAG_PARAMETER_INFO set the segment plateau info without peltier PID param SetVar  (long)(currTemp * 1000),      (long)(currpidkp * 1000),    (long)(currpidti * 1000),   (long)(currpidtd * 1000),  (long)(kii * 1000)  (long)(currpidintmax * 1000),  (long)(currpidintmin * 1000),  (long)(currpidouttop * 1000),  (long)(currpidoutbot * 1000),  100,currduration
        public const byte PCR_RUNTIME_INFO_5 = 16;  //THERMAL_DIAG_PARAMETER_INFO set the segment plateau info until peltier PID param SetVar  (long)(currTemp * 1000),      (long)(currpidkp * 1000),    (long)(currpidti * 1000),   (long)(currpidtd * 1000),  (long)(kii * 1000)  (long)(currpidintmax * 1000),  (long)(currpidintmin * 1000),  (long)(currpidouttop * 1000),  (long)(currpidoutbot * 1000),  200,currduration
        public const byte PCR_RUNTIME_INFO_6 = 17;  //THERMAL_DIAG_PARAMETER_INFO set the segment plateau info  cycle SetContinue     (long)(targetCycle),           0 ........50000....... 1000
        /// <summary>
        /// Decimal 19 is 0x13.
        /// </summary>
        public const byte PCR_HOTTOP_SETSTATE = 19;
        /*
         * THERMAL_DIAG_MOTOR
         */
        public const byte PCR_MOTOR_STATUS = 20;

        /*
         * Per Channel
         */
        public const byte PCR_PELTIER_PWM_CONFIG = 22;
        public const byte PCR_HOTTOP_PWM_CONFIG = 23;
        public const byte PCR_FAN_PWM_CONFIG = 24;

        /// <summary>
        /// Zone A has its own monitor code. Zone B shares one code with the hot top and heat sink.
        /// </summary>
        public const byte PCR_VOLTAGE_MONITOR_ZONEA_PELTIER = 0x2A;
        public const byte PCR_VOLTAGE_MONITOR_ZONEB_PELTIER_HT_HS = 0x2B;

        public const byte PCR_CURRENT_MONITOR_ZONEA_PELTIER = 0x2C;
        public const byte PCR_CURRENT_MONITOR_ZONEB_PELTIER_HT_HS = 0x2D;

        #endregion Thermal Cycler

        #region Pipette, Gantry, HSM
        /// <summary>
        /// Second pipette, gantry and HSM block. These codes overlap the first block, for example
        /// 0x07 with INSTR_RUN_TIMING.
        /// </summary>
        public const byte INSTR_STEP_CLOCK = 0x07;
        public const byte INSTR_GOTO_DIR = 0x0A;
        public const byte INSTR_GOTO_MM = 0x0B;
        public const byte INSTR_GOHOME = 0x0C;
        public const byte INSTR_GOMARK = 0x0D;
        public const int INDEX_RESP_LENGTH = 7;  // this is index not flags
        /// <summary>
        /// Index 8, one past the response-length index.
        /// </summary>
        public const int INDEX_OPERATION_TIMEOUT = INDEX_RESP_LENGTH + 1;
        /// <summary>
        /// Value in milliseconds, presumably added on top of the expected operation time.
        /// </summary>
        public const int TIMEOUT_OPERATION_OFFSET = 5000;
        public const int RESET_ERRORCODE_TIMEOUT = 1000; //1000ms, cover debounce delay, Category 3
        #endregion Pipette, Gantry, HSM

        #region Barcode imager

        /*
         * NOTIFICATION
         */
        public const byte CAN2_NOTIF_COMPLETION = 0x01;
        /// <summary>
        /// Notification types 0x01 to 0x07 under CAN2_NOTIFICATION.
        /// </summary>
        public const byte CAN2_NOTIF_WARNING = 0x02;
        public const byte CAN2_NOTIF_ERROR = 0x03;
        public const byte CAN2_NOTIF_INFO = 0x04;
        public const byte CAN2_INFO_TRIGGER = 0x05;
        public const byte CAN2_PRINTF = 0x06;
        public const byte CAN2_NOTIF_PROGRESS = 0x07;

        /// <summary>
        /// Zone identifiers start at 1. Zone A is 1 and zone B is 2.
        /// </summary>
        public const byte THERMAL_ZONE_A = 0x01;
        public const byte THERMAL_ZONE_B = 0x02;

        public const int STEPPER_X_DEFAULT_HOME_TOLERANCE = 20;

        /*
         * Commands
         */
        public const byte BARCODE_SDRAM_TEST = 0x0E;
        /// <summary>
        /// Barcode command codes. 0x17 is used for both BARCODE_GET_STATUS and
        /// BARCODE_IMAGE_RETRIEVE.
        /// </summary>
        public const byte BARCODE_JOB_SETUP = 0x0F;
        public const byte BARCODE_JOB_EXECUTE = 0x10;
        public const byte BARCODE_ABORT = 0x11;
        public const byte BARCODE_GET_STATUS = 0x17;
        public const byte BARCODE_GET_RESP_LEN = 0x14;
        /// <summary>
        /// Same value, 0x15, as INSTR_ERRORCODE_REPORT.
        /// </summary>
        public const byte ERRORCODE_REPORT = 0x15;
        public const byte BARCODE_FW_DOWNLOAD = 0x16;
        public const byte BARCODE_IMAGE_RETRIEVE = 0x17;
        public const byte BARCODE_READ_IMAGE_DATA = 0x18;
        public const byte BARCODE_READ_RS232_DEBUG_DATA = 0x19;
        public const byte BARCODE_SCAN_EXT = 0x1A;
        public const byte BARCODE_GET_EXT = 0x1B;
        public const byte BARCODE_CMD_EXT_FIRST = 0x1C;
        public const byte BARCODE_CMD_EXT = 0x1D;
        public const byte BARCODE_CMD_EXT_LAST = 0x1E;
        public const byte BARCODE_GET_RESP_EXT = 0x1F;
        public const byte BARCODE_NEW_INIT = 0x29;





        /// <summary>
        /// 0x2D is also used by POWERMISC_IO_INPUT2 and PCR_CURRENT_MONITOR_ZONEB_PELTIER_HT_HS.
        /// </summary>
        public const byte BARCODE_GET_RESP = 0x2D;
        public const int BARCODE_REPLY_LENGTH = 8;

        public const byte THS_STATE_COMMAND = 0x2A;
        public const byte THS_READ_TEMP_HUMIDITY = 0x2B;
        public const byte RS232_DEBUG_DATA_PAGE_MAX = 0x1F;
        #endregion Barcode Imager

        #region Chiller

        /// <summary>
        /// Chiller codes. 0x10 is also INSTR_HOMING and BARCODE_JOB_EXECUTE.
        /// </summary>
        public const byte CHILLER_LID_STATUS = 0x10;
        public const byte CHILLER_FAN_PWM_CONFIG = 0x18;
        #endregion Chiller

        #region PowerMisc
        public const byte POWERMISC_LED_PWM_CONFIG = 0x17;
        public const byte POWERMISC_IO_INPUT2 = 0x2D;
        #endregion PowerMisc

        #region Tips

        /// <summary>
        /// Tip constants. The delay of 1000 is presumably in milliseconds.
        /// </summary>
        public const int TIPS_HEIGHT = 55;
        public const int DEFAULT_ZSPEED = 1000;
        public const int TIPSON_POSTDELAY = 1000;

        #endregion Tips

        /// <summary>
        /// Large int sentinel value. Compare it exactly and do not alter it.
        /// </summary>
        public const int MODULE_NOT_INITIALIZE = 0x288725C1;

        public const int INSIDE_TIPBOX_10MM = 10;

        public const double Gantry_XResolution = 625.0;
        public const double Gantry_YResolution = 625.0;
        /// <summary>
        /// Gantry resolutions. Z uses 500, per its note on microstepping.
        /// </summary>
        public const double Gantry_ZResolution = 500.0;  //4um/8microstep

        /// <summary>
        /// Min and max tolerances for X and Y, equal to one resolution unit of 625 each.
        /// </summary>
        public const int Gantry_MIN_MAX_X_TOLERANCE = 625;
        public const int Gantry_MIN_MAX_Y_TOLERANCE = 625;

        /// <summary>
        /// 0xFFFF, which is 65535, marks a plateau duration as infinite. The value is the maximum
        /// of a 16-bit field.
        /// </summary>
        public const int THERMAL_INFINITE_DURATION = 0xFFFF;

        public const int PIPETTE_DEFAULT_SPEED = 5718; //steps/s, i.e. = 100mm/s where W_Resolution = 1.75steps/mm => (100mm/s * 1.75 steps/mm);
        public const int PIPETTE_DEFAULT_ACCELERATION = 10000; //steps/s^2, result target max speed 100mm/s(ecode speed 5718). where W_Resolution = 1.75steps/mm => (100mm/s * 1.75 steps/mm) / 0.035

        /// <summary>
        /// Auto teach W tolerance of ±512 steps.
        /// </summary>
        public const int W_MIN_TOLERANCE_IN_STEPS = -512; // W_Resolution = 1.75steps/mm, about -292um  use for Auto teach  loose one from  (-5/1.75)*1000;
        public const int W_MAX_TOLERANCE_IN_STEPS = 512; // W_Resolution = 1.75steps/mm, about 292um using for Auto teach   loose one from   (5/1.75)*1000;

        public const int TIPS_SENSE_DEFAULT_DURATION = 3000;
        public const int TIPS_SENSE_DEFAULT_DELAY = 500;
        public const int TIPS_SENSE_DEFAULT_RETRY = 2; //stop retry should change to 2 even if user setting > 2 => use this constant 

        public const int PIPETTE_CHANNELS = 8;
        /// <summary>
        /// The value is 9, one more than the channel count of 8, because unit 6 is skipped.
        /// </summary>
        public const int PIPETTE_CHANNELS_OFFSET = PIPETTE_CHANNELS + 1; // Unit no.6 is missing

        /// <summary>
        /// CAN log buffer of 400 bytes, retrieved 20 at a time.
        /// </summary>
        public const int CANLOG_BUFFER_SIZE = 400;    // bytes
        public const int RETRIEVE_CAN_COUNT = 20;

        //BLDC
        public const int REBOOT_DELAY = 5000;
        /// <summary>
        /// Index 1 of the action status response.
        /// </summary>
        public const int ACTION_STATUS_INDEX = 1;

        public const byte RESET_IC = 0x2A;   // Reset IC
        public const float PIPETTE_TUBEHOLDER_SAFE_SPEED = 10f;
        public const float PIPETTE_TUBEHOLDER_SAFE_ACCELERATION = 5f;

        //settingPhase
        public const int WASTE_BIN_DOOR_OPEN_TIMEOUT = 15 * 60 * 1000; // 15 mins     Setting phase always use this waste bin open API

        /// <summary>
        /// Serial number bytes start after a 4-byte unit number.
        /// </summary>
        public const int SERIAL_NUMBER_OFFSET = 4; //skip UnitNumber 4 bytes

        //TipsSenseLocationMaxRetry 
        public const int TIPS_SENSE_LOCATION_DEFAULT_RETRY = 20;

        /// <summary>
        /// BLDC reset uses 0x2B. 0x29 is shared by POWER_REBOOT, BARCODE_NEW_INIT and
        /// MOTOR_ROTATION_COUNT_ENABLE.
        /// </summary>
        public const byte BLDC_RESET_IC = 0x2B;   // Reset IC
        public const byte POWER_REBOOT = 0x29;

    }

}
