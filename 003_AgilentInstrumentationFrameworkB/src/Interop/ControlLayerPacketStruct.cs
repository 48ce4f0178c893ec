/*
 * Defines the shared vocabulary of a byte-level instrument control protocol: byte command codes
 * and their sub-values, integer enums for run states, thermal blocks, devices and error codes with
 * attached display texts, and value-type structs whose field order and types set the layout that
 * marshaling reads and writes. Almost nothing here runs logic. dataPacket_t rebuilds 16-bit
 * numbers from separate high and low bytes, and cheratingDyeConfig_t exposes its six filterset
 * name bytes as a sequence. Because the structs rely on default sequential layout, plus MarshalAs
 * for fixed-size arrays, reordering, retyping or inserting a field changes the byte offsets of
 * every field after it.
 */
using System;
using System.Runtime.InteropServices;

namespace Agilent.Instrumentation.Framework.Bluejay.Interop
{
    /// <summary>
    /// A container only: it holds constants, nested enums and nested structs, and no instance
    /// state. Callers reach everything through the class name, for example
    /// ControlLayerPacketStruct.runState_t.RUN.
    /// </summary>
    public class ControlLayerPacketStruct
    {
        /// <summary>
        /// Command codes are bytes, so they fit the byte command fields of the structs below.
        /// PROGRAM_RUN to INFO_REQUEST run 1 to 5 in sequence, while the later codes are scattered
        /// hex values listed out of numeric order. Check the whole list for a clash before adding a
        /// code.
        /// </summary>
        public const byte PROGRAM_RUN = 1;
        public const byte PROGRAM_PAUSE = 2;
        public const byte PROGRAM_RESUME = 3;
        public const byte PROGRAM_STOP = 4;
        public const byte INFO_REQUEST = 5;
        public const byte VOLUME_SAMPLE = 0x0D;
        public const byte HEATEDLID_ONOFF = 0x0B;
        public const byte PROGRAM_PAUSE_BY_DOOR = 0x44;
        public const byte GUI_UTILITY = 0x2B;
        public const byte CHANGE_CARTRIDGE = 0x40;
        public const byte DYE_INFO = 0x26;

        // values for CHANGE_CARTRIDGE
        public const byte READY_CHANGE_CARTRIDGE = 1;
        /// <summary>
        /// These sub-values reuse 1 to 3, the same numbers as PROGRAM_RUN to PROGRAM_STOP and as
        /// the error values below. A byte of 2 therefore means something only together with the
        /// code it accompanies.
        /// </summary>
        public const byte DONE_CHANGE_CARTRIDGE = 2;
        public const byte CANCEL_CHANGE_CARTRIDGE = 3;

        //values for ERROR
        public const byte NO_ERROR = 1;
        /// <summary>
        /// This set starts at 1 with NO_ERROR, so a zeroed byte matches none of the three names. It
        /// is numbered separately from errorMsg_t, where 0 is UNDEFINED and a door problem is 0x31.
        /// </summary>
        public const byte DOOR_ERROR = 2;
        public const byte MOTOR_ERROR = 3;

        //values for ADC
        public const byte ADS1298_CHANNEL_MAX = 8;

        /* FPGA Config Parameters */
        public const string FPGA_LP2 = "1000";
        /// <summary>
        /// Like FPGA_LP2, these are four-character strings rather than numbers, so any match
        /// against them is a string comparison on the exact characters. cheratingInstrument_t has
        /// members with the same suffixes, except LP1, which has no string here.
        /// </summary>
        public const string FPGA_LPQ = "1003";
        public const string FPGA_FPR = "1100";

        /// <summary>
        /// INVALID is 0, so default(cheratingInstrument_t) and any unassigned field of this type
        /// read as INVALID. The named instruments run 1 to 4.
        /// </summary>
        public enum cheratingInstrument_t : int
        {
            INVALID = 0,
            LP1 = 1,
            LP2 = 2,
            LPQ = 3,
            FPR = 4
        }

        /// <summary>
        /// DEVICENIL is 0 and therefore the default. COBRA, AMOEBA and HYPHAE head the
        /// external-device groups in errorMsg_t. The WALLE group there has no member here, though
        /// WALLE does appear in thermalBlock_t.
        /// </summary>
        public enum externalDevice_t : int
        {
            DEVICENIL = 0,
            COBRA = 1,
            AMOEBA = 2,
            HYPHAE = 3
        }

        /// <summary>
        /// Holds six fixed dye slots as named fields rather than an array, so the slot count is
        /// built into the type. Each slot is a FiltersetInfomation with string fields, so copying
        /// this struct copies six records along with their string references.
        /// </summary>
        public struct cheratingDyeConfig_t
        {
            public FiltersetInfomation Dye1;
            public FiltersetInfomation Dye2;
            public FiltersetInfomation Dye3;
            public FiltersetInfomation Dye4;
            public FiltersetInfomation Dye5;
            public FiltersetInfomation Dye6;
            /// <summary>
            /// Yields Dye1 to Dye6 FiltersetName in slot order, always six values. Slots that were
            /// never filled yield 0, the default byte. Because this iterator belongs to a struct,
            /// it works on a copy of the struct taken when the property is read. Values assigned to
            /// the fields after that are not seen by an enumerable obtained earlier. Nothing is
            /// read until enumeration starts.
            /// </summary>
            public System.Collections.Generic.IEnumerable<byte> Dyes
            {
                get
                {
                    yield return Dye1.FiltersetName;
                    yield return Dye2.FiltersetName;
                    yield return Dye3.FiltersetName;
                    yield return Dye4.FiltersetName;
                    yield return Dye5.FiltersetName;
                    yield return Dye6.FiltersetName;
                }
            }

        }
        
        /// <summary>
        /// The values run 0 to 10 with no gaps, and IDLE is the default. Casting an int outside 0
        /// to 10 to this type does not fail. It produces an unnamed value that matches no case.
        /// </summary>
        public enum runState_t : int
        {
            IDLE = 0,
            RUN = 1,
            PAUSE = 2,
            WARMING_UP = 3,
            INCUBATE = 4,
            STORAGE = 5,
            AUTOMATION = 6,
            ERROR = 7, 
            SAVING_EXP = 8, 
            DIAGNOSTIC = 9,
            SAVING_REPORT = 10
        }

        /// <summary>
        /// Contiguous values 0 to 5, with NONE as the default. error_t pairs this type with an
        /// errorMsg_t.
        /// </summary>
        public enum errorType_t : int
        {
            NONE = 0,
            INFO = 1,
            QUESTION = 2,
            WARNING = 3,
            EXCEPTION = 4,
            ERROR = 5
        }

        /// <summary>
        /// Each family comes as a 96 and 384 pair: plain 1 and 2, CHERATING 3 and 4, WALLE 5 and 6.
        /// For every nonzero member an odd value is the 96 variant and an even value the 384
        /// variant, so 4 is THERMBLOCK384_CHERATING.
        /// </summary>
        public enum thermalBlock_t : int
        {
            THERMBLOCKNIL = 0,
            THERMBLOCK96 = 1,
            THERMBLOCK384 = 2,
            THERMBLOCK96_CHERATING = 3,
            THERMBLOCK384_CHERATING = 4,
            THERMBLOCK96_WALLE = 5,
            THERMBLOCK384_WALLE = 6,
        }

        /// <summary>
        /// Codes sit in ranges with gaps: lab status 0x00 to 0x0E, GUI exceptions 0x20 to 0x33 and
        /// 0x50 to 0x5C, external devices 0x80 to 0x89, motion control 0x8A to 0x96, and usage
        /// limits 0x97 to 0x98. Every value stays below 0x100, so each fits the byte errorID fields
        /// of programStop_t and errorMsgInfo_t. A value inside a gap, such as 0x40, has no member
        /// and so no EnumValue text. Many codes share the same text, so the text alone does not
        /// identify the code.
        /// </summary>
        public enum errorMsg_t : int
        {
            // start of LAB_STATUS related error code
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("")]
            UNDEFINED = 0x0,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Memory error. Reboot instrument and contact Technical Support if issue persists.")]
            MEMORY_ALLOC_FAIL = 0x01,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("")]
            FILE_NOT_EXIST = 0x02,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("File error. Reboot instrument and contact Technical Support if issue persists.")]
            FILE_ERROR = 0x03,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Program error. Contact Technical Support for assistance.")]
            PROGRAM_ERROR = 0x04,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("")]
            THERMAL_BLOCK_ERROR = 0x05,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("")]
            LAB_REPORT_ERROR = 0x06,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("File error. Reboot instrument and contact Technical Support if issue persists.")]
            LIBRARY_ERROR = 0x07,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Thermal Block error. Contact Technical Support for assistance.")]
            THERMAL_BLOCK_NOT_FOUND = 0x08,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Reboot instrument and contact Technical Support if issue persists.")]
            EEPROM_READ_FAIL = 0x09, 
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Program error. Reboot instrument.")]
            PROGRAM_RUNNING = 0x0A,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Thermal Block error. Reboot instrument and contact Technical Support if issue persists.")]
            THERMAL_BLOCK_NOT_ATTACH = 0x0B,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("")]
            THERMAL_BLOCK_HOT_PLUG = 0x0C,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Contact Technical Support for assistance.")]
            STEP_TIMED_OUT = 0x0D,
            /// <summary>
            /// Last member of the lab-status range. The next group starts at 0x20, which leaves
            /// 0x0F to 0x1F unassigned.
            /// </summary>
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("")]
            FILE_OLD_VER = 0x0E,        
            // end of LAB_STATUS related error code

            // start of GUI_Exception related error code
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("")]
            AUTOMATION_ERROR = 0x20,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("")]
            MOTOR_OVERCURRENT_ERROR = 0x21,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Contact Technical Support for assistance.")]
            MAIN_FPGA_ERROR = 0x22,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Contact Technical Support for assistance.")]
            ACQ_FPGA_ERROR = 0x23,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Contact Technical Support for assistance.")]
            MAIN_ACQ_FPGA_ERROR = 0x24,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Update error. Perform instrument software update.")]
            MAIN_FPGA_GOLDEN_ERROR = 0x25,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Update error. Perform instrument software update.")]
            ACQ_FPGA_GOLDEN_ERROR = 0x26,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Update error. Perform instrument software update.")]
            MAIN_ACQ_GOLDEN_ERROR = 0x27,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Reboot instrument and contact Technical Support if issue persists.")]
            SCAN_UNIT_NOT_READY = 0x28,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Reboot instrument.")]
            SMC_WATCHDOG_TIMEOUT_ERR = 0x29,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Reboot instrument.")]
            LED_WATCHDOG_TIMEOUT_ERR = 0x2A,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Contact Technical Support for assistance.")]
            VOLTAGE_REGULATOR_ERR = 0x2B,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Thermal error. Contact Technical Support for assistance.")]
            PELTIER_OVER_CURR = 0x2C,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Thermal error. Contact Technical Support for assistance.")]
            PELTIER_OVER_TEMP = 0x2D,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Hot Top error. Contact Technical Support for assistance.")]
            HOTTOP_OVER_CURR = 0x2E,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Hot Top error. Contact Technical Support for assistance.")]
            HOTTOP_OVER_TEMP = 0x2F,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("")]
            CRITICAL_ERROR = 0x30,
            /// <summary>
            /// DOOR_OPEN_ERROR is 0x31. Its text is the only one here that tells the user to close
            /// the doors. It stays distinct from the DOOR_ERROR byte constant, which is 2 in a
            /// separate numbering.
            /// </summary>
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Door open detected. Close all doors in order to run an experiment.")]
            DOOR_OPEN_ERROR = 0x31,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Contact Technical Support for assistance.")]
            DIGPOT_SET_ERROR = 0x32,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Contact Technical Support for assistance.")]
            TEMP_UPDATE_ERROR = 0x33,
            /// <summary>
            /// The GUI exception group jumps here from 0x33 to 0x50, so 0x34 to 0x4F have no
            /// member.
            /// </summary>
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Uncalibrated optical module position. Perform motor calibration.")]
            OPTICAL_MODULE_POSITION_NOT_CALIBRATE = 0x50,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Uncalibrated background. Perform background calibration.")]
            OPTICAL_MODULE_BACKGROUND_NOT_CALIBRATE = 0x51,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Optical module incompatibility. Update instrument software or change optical module.")]
            OPTICAL_MODULE_VERSION_NOT_COMPATIBLE = 0x52,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Diagnostics test failed. Refer to the Diagnostics report.")]
            DIAGNOSTIC_ERROR_PLEASE_REFER_DIAGNOSTIC_REPORT = 0x53,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Low disk space. Delete old or unwanted files.")]
            INSUFFICIENT_STORAGE_CARD_SPACE =0x54,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Uncalibrated optical module. Contact Technical Support for optical module calibration.")]
            OPTICAL_MODULE_NOT_CALIBRATE_PLEASE_REFER_OPTICAL_MODULE_INFO_PAGE =0x55,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Update error. Perform instrument software update again and contact Technical Support if issue persists.")]
            MOTOR_UPGRADE_FAILURE = 0x56,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Update error. Perform instrument software update again and contact Technical Support if issue persists.")]
            MAIN_TOP_FPGA_UPGRADE_FAILURE = 0x57,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Update error. Perform instrument software update again and contact Technical Support if issue persists.")]
            ACQ_TOP_FPGA_UPGRADE_FAILURE = 0x58,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Update error. Perform instrument software update again and contact Technical Support if issue persists.")]
            FIRMWARE_UPGRADE_FAILURE =0x59,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Diagnostics Observation test failed. Refer to the Diagnostics report.")]
            OBSERVATION_TEST_ERROR_PLEASE_REFER_DIAGNOSTIC_REPORT =0x5A,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Motor error. Reboot instrument.")]
            INIT_MOTOR_CAL_FAIL =0x5B,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Block contamination error. Refer to the Diagnostics report.")]
            BLOCK_CONTAMINATION_FAILURE = 0x5C,
            // end of GUI_Exception related error code  

            // start of External device related error code
            //COBRA
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Thermal error. Contact Technical Support for assistance.")]
            PELTIER_OOR = 0x80,
            /// <summary>
            /// The COBRA codes come in pairs per part: OOR on the even value and NAN on the
            /// following odd value. The pairs are 0x80 and 0x81 for the Peltier, 0x82 and 0x83 for
            /// the hot top, and 0x84 and 0x85 for the heatsink.
            /// </summary>
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Thermal error. Contact Technical Support for assistance.")]
            PELTIER_NAN = 0x81,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Hot Top error. Contact Technical Support for assistance.")]
            HOTTOP_OOR = 0x82,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Hot Top error. Contact Technical Support for assistance.")]
            HOTTOP_NAN = 0x83,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Thermal error. Contact Technical Support for assistance.")]
            HEATSINK_OOR = 0x84,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Thermal error. Contact Technical Support for assistance.")]
            HEATSINK_NAN = 0x85,	
            //AMOEBA
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Hot Top error. Contact Technical Support for assistance.")]
            HOTTOP_RAMP_SLOW = 0x86,
            //HYPHAE		
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Hot Top error. Contact Technical Support for assistance.")]
            HOTTOP_INACCURATE = 0x87,
            /// <summary>
            /// DIAG_NOT_EXECUTED sits under the HYPHAE heading with HOTTOP_INACCURATE. The warning
            /// enum repeats it with the same value and text.
            /// </summary>
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Contact Technical Support for assistance.")]
            DIAG_NOT_EXECUTED = 0x88,
            //WALLE
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Thermal error. Contact Technical Support for assistance.")]
            STEP_TEMP_INACCURATE = 0x89,        
            // end of External device related error code

            // start of Motion control error code
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_SYSTEM_INIT_FAIL = 0x8A,
            /// <summary>
            /// The motion-control codes run 0x8A to 0x96 with no gap. They continue directly after
            /// the WALLE code 0x89.
            /// </summary>
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_SYSTEM_THREAD_FAIL = 0x8B,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Motor error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_SYSTEM_MOTOR_FAIL = 0x8C,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_SCAN_INTERNAL_ERROR = 0x8D,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Motion error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_SCAN_ADC_FAIL = 0x8E,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_SCAN_SYSTEM_HALT = 0x8F,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Motor error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_SCAN_MOTOR_FAIL = 0x90,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Motion error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_SCAN_MOTOR_ABORT = 0x91,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Optics error. Confirm that all optical modules are inserted properly.")]
            SCANAPPS_SCAN_CARTRIGE_FAIL = 0x92,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Motor error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_MOTOR_INTERNAL_ERROR = 0x93,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Motor error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_MOTOR_REINIT_FAIL = 0x94,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_ALGO_INTERNAL_ERROR = 0x95,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Reboot instrument and contact Technical Support if issue persists.")]
            SCANAPPS_ALGO_FAULTY = 0x96,
            // end of Motion control error code

            // start of Thermal and motion error code    
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Thermal Block usage exceeded. Contact Technical Support for assistance.")]
            THERMAL_BLOCK_USAGE_EXCEED_LIMIT = 0x97,
            /// <summary>
            /// Both usage-limit codes, 0x97 and 0x98, are repeated in the warning enum with
            /// identical texts.
            /// </summary>
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Motor usage exceeded. Contact Technical Support for assistance.")]
            MOTION_USAGE_EXCEED_LIMIT = 0x98,
            // end of Thermal and motion error code   
        }

        /// <summary>
        /// Values run 0 to 3. NoCartridge is the default, so an unset field of this type reads as
        /// NoCartridge, not Compatible. Compatible is 2 and sits between the two version-mismatch
        /// values, so a check for compatibility has to test equality with 2 rather than a range.
        /// </summary>
        public enum cartridgeStatusMsg_t : int
        {
            NoCartridge = 0,
            ExpectedFirmwareVersionHigher = 1,
            Compatible = 2,
            CartridgeVersionHigher = 3,
        }

        /// <summary>
        /// Each of these eight members repeats the name, value and EnumValue text of an errorMsg_t
        /// member. Casting by value therefore lands on the same name:
        /// (warning)(int)errorMsg_t.DIAG_NOT_EXECUTED gives warning.DIAG_NOT_EXECUTED, both 0x88. A
        /// code not listed here, such as 0x31, casts to an unnamed warning value, so Enum.IsDefined
        /// returns false for it. Editing a value or text in either enum leaves the other unchanged.
        /// </summary>
        public enum warning : int
        {
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("")]
            LAB_REPORT_ERROR = 0x06,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Update error. Perform instrument software update.")]
            MAIN_FPGA_GOLDEN_ERROR = 0x25,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Diagnostics Observation test failed. Refer to the Diagnostics report.")]
            OBSERVATION_TEST_ERROR_PLEASE_REFER_DIAGNOSTIC_REPORT = 0x5A,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Motor error. Reboot instrument.")]
            INIT_MOTOR_CAL_FAIL = 0x5B,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Block contamination error. Refer to the Diagnostics report.")]
            BLOCK_CONTAMINATION_FAILURE = 0x5C,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("System error. Contact Technical Support for assistance.")]
            DIAG_NOT_EXECUTED = 0x88,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Thermal Block usage exceeded. Contact Technical Support for assistance.")]
            THERMAL_BLOCK_USAGE_EXCEED_LIMIT = 0x97,
            [Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.EnumValue("Motor usage exceeded. Contact Technical Support for assistance.")]
            MOTION_USAGE_EXCEED_LIMIT = 0x98,
        }

        public enum doorMsg_t : int
        {
            /// <summary>
            /// Each member is a single bit: 1, 2, 4, 8 and 16. Idle is 1+2+4+8 = 15 and leaves out
            /// MotorReady. A status of 31, with all five bits set, is therefore not equal to Idle,
            /// while (status &amp; Idle) == Idle holds for both 15 and 31. The enum has no Flags
            /// attribute, so ToString on any combination other than 15 prints the bare number.
            /// </summary>
            HotTopLidClose = 1, CartridgeCoverClose = 2, DoorLidClose = 4, CartridgeReady = 8, MotorReady = 16, Idle = HotTopLidClose+CartridgeCoverClose+DoorLidClose+CartridgeReady
        }

        /// <summary>
        /// reset is 0, so an unassigned field of this type reads as reset. In machinePart_t below,
        /// thermal_block is the default in the same way.
        /// </summary>
        public enum machineAction_t : int
        {
            reset = 0, read = 1
        }

        public enum machinePart_t : int
        {
            thermal_block = 0, motor = 1
        }

        /// <summary>
        /// No underlying type is given, so this enum is int. Its values 0 to 11 are contiguous and
        /// would all fit a byte field such as actionID.
        /// </summary>
        public enum acqActionID_t
        {
            ACQ_START = 0,
            ACQ_STOP = 1,
            ACQ_RESET = 2,
            ACQ_READ = 3,
            ACQ_READC = 4,
            ACQ_STOPREADC = 5,
            ACQ_LEDON = 6,
            ACQ_LEDOFF = 7,
            ACQ_UPDATE = 8,
            ACQ_READ_SETTING = 9,
            ACQ_WRITE_SETTING = 10,
            ACQ_VOLT = 11,
        }

        #region Interop.LabPacket

        /// <summary>
        /// Six byte fields in sequential layout make six bytes with no padding. The field names
        /// echo the doorMsg_t flags, but here each condition has its own byte instead of a bit
        /// position.
        /// </summary>
        public struct Door
        {
            public byte HotTopLid;
            public byte CartridgeCover;
            public byte DoorLid;
            public byte Cartridge;
            public byte Motor;
            public byte EquipmentStatus;

        }

        /// <summary>
        /// Mixes byte fields with string fields. The strings are references, so
        /// default(FiltersetInfomation) has FiltersetName 0 and every string null. Code that
        /// formats SerialNumber or the date strings has to allow for null.
        /// </summary>
        public struct FiltersetInfomation
        {
            public byte FiltersetName;
            public string SerialNumber;
            public string CalDate;
            public byte CartridgeStatus;
            public string PositionCalDate;
            public string TESerialNum;
        }

        /// <summary>
        /// Two bytes followed by three floats. Under default sequential layout each float aligns to
        /// 4 bytes, so startTemp is at offset 4 after two padding bytes, and the struct marshals to
        /// 16 bytes. The semicolon after the closing brace has no effect.
        /// </summary>
        public struct HCPInit_t
        {
            public byte command;
            public byte Init;
            public Single startTemp;
            public Single endTemp;
            public Single resolution;
        };

        /// <summary>
        /// HCPStart_t and HCPDeInit_t share the same two-byte shape, a command byte and then one
        /// flag byte, so their bytes cannot tell the two apart. Only the struct type used differs.
        /// </summary>
        public struct HCPStart_t
        {
            public byte command;
            public byte Start;
        };

        public struct HCPDeInit_t
        {
            public byte command;
            public byte DeInit;
        };

        /// <summary>
        /// The offsets are 0 and 1 for the bytes, 2 for the ushort (already 2-aligned), and 4 and 8
        /// for the floats. That makes 12 bytes with no padding.
        /// </summary>
        public struct qpcrFileConst_t
        {
            public byte command;
            public byte dyeNumber;
            public ushort stdRamp;
            public float dyeExposure;
            public float soakTime;
        };

        /// <summary>
        /// Twelve single-byte header fields are followed by six inline arrays of 193 bytes each.
        /// That marshals to 12 + 6×193 = 1170 bytes with no padding, since every element is a byte.
        /// The fields stay public. The properties below add read-only access and combine the split
        /// 16-bit values.
        /// </summary>
        public struct dataPacket_t
        {
            public byte command;
            public byte msbPacketNumber;
            public byte lsbPacketNumber;
            public byte subPacketNumber;
            public byte totalSubPacket;
            public byte segment;
            public byte cycle;
            public byte msbLeftTemp;
            public byte lsbLeftTemp;
            public byte msbRightTemp;
            public byte lsbRightTemp;
            public byte plateauMask;

            /// <summary>
            /// SizeConst makes the marshaler copy exactly 193 bytes for this field. When marshaling
            /// from managed to unmanaged memory, an array whose length differs from 193 causes
            /// Marshal.StructureToPtr to throw. A default-constructed dataPacket_t has null arrays
            /// until they are assigned or filled by marshaling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 193)]
            public byte[] dye1Data;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 193)]
            public byte[] dye2Data;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 193)]
            public byte[] dye3Data;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 193)]
            public byte[] dye4Data;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 193)]
            public byte[] dye5Data;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 193)]
            public byte[] dye6Data;


            /// <summary>
            /// Command and the other single-byte properties only return their field. None has a
            /// setter, so any change goes through the lower-case fields.
            /// </summary>
            public byte Command
            {
                get
                {
                    return this.command;
                }
            }
            /// <summary>
            /// Builds a two-byte array low byte first and lets BitConverter read it in machine byte
            /// order. On a little-endian host, where BitConverter.IsLittleEndian is true, msb 0x01
            /// and lsb 0x2C give 0x012C = 300. On a big-endian host the same bytes read back
            /// swapped. Each read allocates a new two-byte array.
            /// </summary>
            public UInt16 PacketNumber
            {
                get
                {
                    return BitConverter.ToUInt16(new byte[] { this.lsbPacketNumber, this.msbPacketNumber }, 0);
                }
            }
            public byte SubPacketNumber
            {
                get
                {
                    return this.subPacketNumber;
                }
            }
            public byte TotalSubPacket
            {
                get
                {
                    return this.totalSubPacket;
                }
            }
            public byte Segment
            {
                get
                {
                    return this.segment;
                }
            }
            public byte Cycle
            {
                get
                {
                    return this.cycle;
                }
            }
            /// <summary>
            /// Combined the same way as PacketNumber, and returned raw with no scaling or sign. For
            /// example, msb 0x0F and lsb 0xA0 give 4000 on a little-endian host. Because the result
            /// is unsigned, values above 0x7FFF stay positive.
            /// </summary>
            public UInt16 LeftTemp
            {
                get
                {
                    return BitConverter.ToUInt16(new byte[] { this.lsbLeftTemp, this.msbLeftTemp }, 0);
                }
            }
            /// <summary>
            /// Uses the right-hand byte pair with the same low-first assembly and byte-order
            /// dependence as LeftTemp.
            /// </summary>
            public UInt16 RightTemp
            {
                get
                {
                    return BitConverter.ToUInt16(new byte[] { this.lsbRightTemp, this.msbRightTemp }, 0);
                }
            }
            public byte PlateauMask
            {
                get
                {
                    return this.plateauMask;
                }
            }
            /// <summary>
            /// Returns the field's own array, not a copy, so changing an element changes this
            /// packet's data. Copying a dataPacket_t copies the array reference, so both copies
            /// then share the same six arrays.
            /// </summary>
            public byte[] Dye1Data
            {
                get
                {
                    return this.dye1Data;
                }
            }
            public byte[] Dye2Data
            {
                get
                {
                    return this.dye2Data;
                }
            }
            public byte[] Dye3Data
            {
                get
                {
                    return this.dye3Data;
                }
            }
            public byte[] Dye4Data
            {
                get
                {
                    return this.dye4Data;
                }
            }
            public byte[] Dye5Data
            {
                get
                {
                    return this.dye5Data;
                }
            }
            public byte[] Dye6Data
            {
                get
                {
                    return this.dye6Data;
                }
            }

        }

        /// <summary>
        /// Mixes bytes, floats, ushorts, two int-backed enums and two bools, so sequential layout
        /// adds padding. For example, hotTopTemp sits at offset 4 after two padding bytes. Under
        /// Marshal's default rules a bool field is a 4-byte BOOL, although it occupies one byte in
        /// managed memory, so each bool shifts the fields after it.
        /// </summary>
        public struct runTimeInfo_t
        {
            public byte command;
            /// <summary>
            /// The layout always holds six temperature floats, whatever value tempCount carries.
            /// </summary>
            public byte tempCount;
            public Single hotTopTemp;
            public Single temp1;
            public Single temp2;
            public Single temp3;
            public Single temp4;
            public Single temp5;
            public Single temp6;
            public ushort hour;
            public ushort minute;
            public ushort second;
            public ushort elapseHour;
            public ushort elapseMinute;
            public ushort elapseSecond;
            public byte stepCount;
            public byte stepTotal;
            public byte cycleCount;
            public byte cycleTotal;
            /// <summary>
            /// status and blockType are int-backed enums, 4 bytes each. A number outside their
            /// defined members is kept as an unnamed value rather than rejected.
            /// </summary>
            public runState_t status;
            public thermalBlock_t blockType;
            public Single settingTemp;
            public bool controlError;
            public ushort wallEStatus;
            public bool motorRunningFlag;
            public byte rampMode;
            public byte EquipmentExperimentStatus1;
            public byte EquipmentExperimentStatus2;
            public byte EquipmentExperimentErrorStatus1;
            public byte EquipmentExperimentErrorStatus2;
        };

        /// <summary>
        /// Starts like runTimeInfo_t but has no hotTopTemp, so temp1 sits at offset 4 here versus 8
        /// there. One buffer cannot be read as both types. This struct ends after stepCount at
        /// offset 34 and rounds up to 36 bytes.
        /// </summary>
        public struct runTimeInfoGui_t
        {
            public byte command;
            public byte tempCount;
            public Single temp1;
            public Single temp2;
            public Single temp3;
            public Single temp4;
            public Single temp5;
            public Single temp6;
            public ushort hour;
            public ushort minute;
            public ushort second;
            public byte stepCount;
        }

        /// <summary>
        /// Both fields are int-backed enums, so the struct is 8 bytes. Its default pairs
        /// errorType_t.NONE with errorMsg_t.UNDEFINED.
        /// </summary>
        public struct error_t
        {
            public errorType_t errType;
            public errorMsg_t errMsg;
        }

        /// <summary>
        /// Has the same two-byte shape as errorMsgInfo_t: a command byte and then an errorID byte.
        /// Every errorMsg_t value is at most 0x98, so each fits errorID, and (errorMsg_t)errorID
        /// maps 0x31 to DOOR_OPEN_ERROR.
        /// </summary>
        public struct programStop_t
        {
            public byte command;
            public byte errorID;
        };

        public struct errorMsgInfo_t
        {
            public byte command;
            public byte errorID;
        }

        public struct hLidOnOff_t
        {
            public byte command;
            public byte hLidOnOff;
        }

        /// <summary>
        /// The ushort aligns to offset 2, so one padding byte follows command and the struct
        /// marshals to 4 bytes. volumeInUL can hold 0 to 65535.
        /// </summary>
        public struct sampleVolume_t
        {
            public byte command;
            public ushort volumeInUL;
        }

        /// <summary>
        /// Every field is one byte: four header bytes, three per-channel groups of eight, and
        /// twelve chip-wide settings make 40 bytes with no padding. Each channel group has eight
        /// fields, matching ADS1298_CHANNEL_MAX = 8. That constant sizes nothing here, though, so a
        /// different channel count would require adding or removing fields by hand.
        /// </summary>
        public struct utilitiesParam_t
        {
            public byte command;
            public byte actionID;

            public byte cartridgeNum;
            public byte voltCheck;

            public byte adc_PWRDWN_channel_0;    /**< Set channel 0 to power down.  */
            public byte adc_PWRDWN_channel_1;    /**< Set channel 1 to power down.  */
            public byte adc_PWRDWN_channel_2;    /**< Set channel 2 to power down.  */
            public byte adc_PWRDWN_channel_3;    /**< Set channel 3 to power down.  */
            public byte adc_PWRDWN_channel_4;    /**< Set channel 4 to power down.  */
            public byte adc_PWRDWN_channel_5;    /**< Set channel 5 to power down.  */
            public byte adc_PWRDWN_channel_6;    /**< Set channel 6 to power down.  */
            public byte adc_PWRDWN_channel_7;    /**< Set channel 7 to power down.  */

            public byte adc_PGA_channel_0;   /**< Set channel 0 gain. */
            public byte adc_PGA_channel_1;   /**< Set channel 1 gain. */
            public byte adc_PGA_channel_2;   /**< Set channel 2 gain. */
            public byte adc_PGA_channel_3;   /**< Set channel 3 gain. */
            public byte adc_PGA_channel_4;   /**< Set channel 4 gain. */
            public byte adc_PGA_channel_5;   /**< Set channel 5 gain. */
            public byte adc_PGA_channel_6;   /**< Set channel 6 gain. */
            public byte adc_PGA_channel_7;   /**< Set channel 7 gain. */

            public byte adc_INPUT_channel_0; /**< Set channel 0 input selection. */
            public byte adc_INPUT_channel_1; /**< Set channel 1 input selection. */
            public byte adc_INPUT_channel_2; /**< Set channel 2 input selection. */
            public byte adc_INPUT_channel_3; /**< Set channel 3 input selection. */
            public byte adc_INPUT_channel_4; /**< Set channel 4 input selection. */
            public byte adc_INPUT_channel_5; /**< Set channel 5 input selection. */
            public byte adc_INPUT_channel_6; /**< Set channel 6 input selection. */
            public byte adc_INPUT_channel_7; /**< Set channel 7 input selection. */

            public byte adc_RES; /**< Set chip resolution. */

            public byte adc_DAISYCHAIN; /**< Will enable or disable daisy chain setting. */
            public byte adc_CLKOUT;     /**< Will enable or disable CLK output setting. */
            public byte adc_DATARATE;   /**< Set sampling rate. */

            public byte adc_TESTSRC;    /**< Enables internal test signal. */
            public byte adc_TESTAMP;    /**< Set the sampling amplitude. */
            public byte adc_TESTFREQ;   /**< Set the frequency of test signal. */
            public byte adc_PWRVREF;    /**< Set power sequence of the reference buffer amplifier. */

            public byte adc_VREF;    /**< Set Reference control. */

            public byte adc_RLD_MEAS; /**< Enable or Disable Lead-Off Excitation Signal. */

            public byte adc_RLDREF_INT; /**< Set Internal Reference Control. */
            public byte adc_RLD_PWR; /**< Enable Internal Reference Buffer Before use reference.
                                        *   0: Internal Reference Buffer ON(latency 150ms)
                                        *   1: Internal Reference Buffer OFF                                                */
        };

        /// <summary>
        /// Repeats the adc fields of utilitiesParam_t in the same order. Its header is three bytes,
        /// commandID, actionID and readResult, instead of four, so the adc block starts at offset 3
        /// rather than 4 and the whole struct is 39 bytes. Copy values between the two types field
        /// by field, not by offset.
        /// </summary>
        public struct utilityReadCmd_t
        {
            public byte commandID;
            public byte actionID;
            public byte readResult;
            public byte adc_PWRDWN_channel_0; /**< Channel 0 power state.  */
            public byte adc_PWRDWN_channel_1; /**< Channel 1 power state.  */
            public byte adc_PWRDWN_channel_2;    /**< Set channel 2 to power down.  */
            public byte adc_PWRDWN_channel_3;    /**< Set channel 3 to power down.  */
            public byte adc_PWRDWN_channel_4;    /**< Set channel 4 to power down.  */
            public byte adc_PWRDWN_channel_5;    /**< Set channel 5 to power down.  */
            public byte adc_PWRDWN_channel_6;    /**< Set channel 6 to power down.  */
            public byte adc_PWRDWN_channel_7;    /**< Set channel 7 to power down.  */
            public byte adc_PGA_channel_0;   /**< Channel 0 gain. */
            public byte adc_PGA_channel_1; /**<Channel 1 gain. */
            public byte adc_PGA_channel_2;   /**< Set channel 2 gain. */
            public byte adc_PGA_channel_3;   /**< Set channel 3 gain. */
            public byte adc_PGA_channel_4;   /**< Set channel 4 gain. */
            public byte adc_PGA_channel_5;   /**< Set channel 5 gain. */
            public byte adc_PGA_channel_6;   /**< Set channel 6 gain. */
            public byte adc_PGA_channel_7;   /**< Set channel 7 gain. */
            public byte adc_INPUT_channel_0; /**< Set channel 0 input selection. */
            public byte adc_INPUT_channel_1; /**< Set channel 1 input selection. */
            public byte adc_INPUT_channel_2; /**< Set channel 2 input selection. */
            public byte adc_INPUT_channel_3; /**< Set channel 3 input selection. */
            public byte adc_INPUT_channel_4; /**< Set channel 4 input selection. */
            public byte adc_INPUT_channel_5; /**< Set channel 5 input selection. */
            public byte adc_INPUT_channel_6; /**< Set channel 6 input selection. */
            public byte adc_INPUT_channel_7; /**< Set channel 7 input selection. */
            public byte adc_RES; /**< Chip resolution. */
            public byte adc_DAISYCHAIN; /**< Daisy chain setting. */
            public byte adc_CLKOUT;     /**< CLK output setting. */
            public byte adc_DATARATE;   /**< Sampling rate. */
            public byte adc_TESTSRC;    /**< Internal test signal. */
            public byte adc_TESTAMP;    /**< The sampling amplitude. */
            public byte adc_TESTFREQ;   /**< Frequency of test signal. */
            public byte adc_PWRVREF;    /**< Indicate the ADC Vref settling time. */
            public byte adc_VREF;    /**< Reference control. */
            public byte adc_RLD_MEAS; /**< Lead-off ecitation signal setting. */
            public byte adc_RLDREF_INT;     /**< Internal reference control. */
            public byte adc_RLD_PWR; /**< Internal reference buffer power status. */
        };

        /// <summary>
        /// Three header bytes are followed by eight floats starting at offset 4 after one padding
        /// byte, then eight uints from offset 36 to 67, for 68 bytes in all. The struct carries
        /// both a float and a uint value for each of the eight channels, next to the single
        /// adcValType byte.
        /// </summary>
        public struct utilityUpdateCmd_t
        {
            public byte commandID;
            public byte actionID;
            public byte adcValType;

            public float floatADCVal_Channel_0;  /**< The value of the AD converted channel 0.  */
            public float floatADCVal_Channel_1;  /**< The value of the AD converted channel 1.  */
            public float floatADCVal_Channel_2;  /**< The value of the AD converted channel 2.  */
            public float floatADCVal_Channel_3;  /**< The value of the AD converted channel 3.  */
            public float floatADCVal_Channel_4;  /**< The value of the AD converted channel 4.  */
            public float floatADCVal_Channel_5;  /**< The value of the AD converted channel 5.  */
            public float floatADCVal_Channel_6;  /**< The value of the AD converted channel 6.  */
            public float floatADCVal_Channel_7;  /**< The value of the AD converted channel 7.  */

            public uint hexADCVal_Channel_0;/**< The value of the AD converted channel 0.  */
            public uint hexADCVal_Channel_1;/**< The value of the AD converted channel 1.  */
            public uint hexADCVal_Channel_2;/**< The value of the AD converted channel 2.  */
            public uint hexADCVal_Channel_3;/**< The value of the AD converted channel 3.  */
            public uint hexADCVal_Channel_4;/**< The value of the AD converted channel 4.  */
            public uint hexADCVal_Channel_5;/**< The value of the AD converted channel 5.  */
            public uint hexADCVal_Channel_6;/**< The value of the AD converted channel 6.  */
            public uint hexADCVal_Channel_7;/**< The value of the AD converted channel 7.  */
        }

        #endregion

    }
}
