/*
 * Defines error message templates and turns a template into a SystemErrorException that carries a
 * numeric code and a key name. The templates are string constants. ErrorTable pairs each key name
 * with its text, and the static constructor appends the entries of CommonErrorResources.ErrorTable
 * after the local ones. GetSystemException walks ErrorTable comparing texts, takes the position of
 * the first match as the code and that entry's key as the name, then formats the text with the
 * caller's arguments. Codes therefore depend on entry order, so inserting or reordering entries
 * renumbers every entry after that point.
 */
using System.Collections.Generic;
using System.Linq;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Static only: every member is a const string, one of the two lookup tables or
    /// GetSystemException, so the tables are shared by all callers.
    /// </summary>
    public static class ErrorResources
    {
        //Message
        public const string MISMATCHED_DEVICE_ID_2 = "Mismatched CAN device ID. Expected {0}. Got {1}";
        /// <summary>
        /// In names ending in a digit, such as MISMATCHED_DEVICE_ID_2, the digit equals the number
        /// of {n} placeholders in the text, and so the number of arguments GetSystemException needs
        /// to format it. Templates without a suffix can still hold placeholders, as
        /// FAIL_VALIDATION_RESPONSE does.
        /// </summary>
        public const string FAIL_EXECUTE_OPERATION = "Cannot find the appropriate module to execute the operation.";
        public const string FAIL_VALIDATION_RESPONSE = "Response validation failed. Module {0}";
        public const string NULL_RESPONSE = "Firmware wrote null data response";
        /// <summary>
        /// FIRMWARE_ERROR and FIRMWARE_WARNING take two arguments each, the source and then the
        /// detail. Neither has a key in ErrorTable, so a lookup with either text finds no local
        /// match and ends with the name "Undefined errors", unless a CommonErrorResources entry
        /// carries the same text.
        /// </summary>
        public const string FIRMWARE_ERROR = "Received error from {0} :{1}";
        public const string FIRMWARE_WARNING = "Received warning from {0} :{1}";
        public const string FIRMWARE_UNDEFINED_MESSAGE = "Received undefined message from firmware :{0}";
        public const string FAIL_WRITE_CANBUS_2 = "Unable write into CAN bus. Error code:{0} Module :{1}";
        public const string RESPONSE_TIMEOUT = "Response timeout. Module {0}";
        public const string COMPLETE_TIMEOUT = "Complete timeout. Module {0}";
        public const string FIRMWARE_REJECT = "Firmware rejected command {0}";
        public const string GANTRY_NULL_OF_PIPETTE = "No Gantry module found in pipette module.";
        public const string POWERMISC_NULL_OF_PIPETTE = "No PowerMisc module found in pipette module.";
        public const string OPERATION_NOT_SUCCESS = "Operation not success. Module {0}";
        public const string THERMAL_NULL_OF_GANTRY = "No Thermal module found in gantry module.";
        public const string GANTRY_NULL_OF_THERMAL = "No Gantry module found in Thermal module";
        public const string GANTRY_NULL_OF_SYSTEM = "No Gantry module found in System module";
        public const string GANTRY_NULL_OF_POWER_MISC = "No Gantry module found in power misc module.";
        public const string GANTRY_NULL_OF_CHILLER = "No Gantry module found in chiller module.";
        public const string GANTRY_NULL_OF_BARCODE = "No Gantry module found in barcode module.";
        public const string CHILLER_NULL_OF_POWER_MISC = "No Chiller module found in power misc module.";
        public const string PIPETTE_NULL_OF_SYSTEM = "No Pipette module found in System module";
        public const string THERMAL_NULL_OF_SYSTEM = "No Thermal module found in System module";
        public const string HSM_NULL_OF_SYSTEM = "No HSM module found in System module";
        public const string POWERMISC_NULL_OF_SYSTEM = "No Power Misc module found in System module";
        public const string CHILLER_NULL_OF_SYSTEM = "No Chiller module found in System module";
        public const string BARCODE_NULL_OF_SYSTEM = "No Barcode module found in System module";
        public const string OVER_RETRY_LIMIT_1 = "Over retry limit {0}";
        public const string UNSUPPORTED_LENGTH = "Maximum supported length is {0}";
        public const string CONFIGURATION_NO_STRIPTUBE = "Invalid configuration. Unable to find target striptube";
        public const string CONFIGURATION_NO_TARGETWELL = "Invalid configuration. Unable to find target well";
        public const string LABWARE_NO_WELLDEFINITION = "Selected labware does not contains well definitions";
        public const string LABWARE_WRONG = "Unable to detect proper labware on at station {0}";
        public const string FAIL_GET_TEACHPOINT = "Unable to get teachpoint from calibration file";
        public const string INVALID_ZONE_CONFIGURATION_FILE = "Invalid configuration. Unable to read illegal zones";
        public const string INVALID_GANTRY_CONFIGURATION_FILE = "Invalid configuration. Unable to find gantry calibration";
        public const string INVALID_BARCODE_CONFIGURATION_FILE = "Invalid configuration. Unable to find barcode calibration";
        public const string NO_CALIBRATION_FILE = "No calibration file is loaded.";
        public const string NO_CONFIGURATION_FILE = "No configuration file.";
        public const string INVALID_CALIBRATION_FILE = "Invalid calibration file.";
        public const string INVALID_CALIBRATION_FILE_1 = "Calibration file does not contain info for module {0}";
        public const string INVALID_WELL_SELECTION = "Invalid well selection";
        public const string INVALID_ROW_FORMAT = "Invalid row format";
        public const string INVALID_CHANNEL_FORMAT = "Invalid channel name format";
        public const string COLUMNS_LESS_THAN_CHANNEL = "Selected columns less than channel.";
        public const string UNABLE_GET_SHIRTED_CHANNEL = "Unable to calculate shifted channel";
        public const string COLUMN_OUTOFRANGE = "Column selection is out of range";
        /// <summary>
        /// Takes two arguments, the station and then the labware, though its name has no count
        /// suffix.
        /// </summary>
        public const string UNABLE_TIPSOFF_INVALID_LABWARE = "Unable to perform tip off at station {0} due to invalid labware {1}";
        public const string LESS_THAN_Y_MIN = "Unable goto Y position due to beyond gantry reachable location.";
        public const string LESS_THAN_X_MIN = "Unable goto X position due to beyond gantry or magnet reachable location.";
        /// <summary>
        /// Arguments follow the text order: existing, pre-aspirate, post-aspirate and adjusted
        /// volume, then the tips limit. For example, 10, 5, 5, 190, 200 prints "Existing volume
        /// 10µl + Preaspirate volume 5µl + Post-aspirate volume 5µl + Adjusted volume 190µl is over
        /// tips limit 200µl".
        /// </summary>
        public const string BIAS_VOLUME_OVERLIMIT_5 = "Existing volume {0}µl + Preaspirate volume {1}µl + Post-aspirate volume {2}µl + Adjusted volume {3}µl is over tips limit {4}µl";
        /// <summary>
        /// Three arguments in order: existing volume, adjusted volume, well limit.
        /// </summary>
        public const string BIAS_VOLUME_OVERLIMIT_3 = "Existing volume {0}µl + Adjusted volume {1}µl is over well limit {2}µl";
        public const string VOLUME_OVERLIMIT_TIPS = "Total volume {0}µl with bias equation is over limit {1}µl of tips";
        public const string DYNAMIC_EXTENSION_OVERRANGE_3 = "Invalid dynamic extension. Well depth {0}mm distance from bottom {1}mm. dynamic extension required {2}mm";
        public const string DYNAMIC_RETRACTION_OVERRANGE_3 = "Invalid dynamic retraction. Well depth {0}mm distance from bottom {1}mm. dynamic retraction required {2}mm";
        public const string INVALID_ASPIRATE_PARAMETERS = "Invalid aspirate parameters";
        public const string INVALID_DISPENSE_PARAMETERS = "Invalid dispense parameters";
        public const string INVALID_CYCLE_PARAMETERS = "Invalid cycle parameters";
        /// <summary>
        /// Same text as INVALID_CYCLE_PARAMETERS. A lookup by this text stops at whichever of the
        /// two keys comes first in ErrorTable.
        /// </summary>
        public const string INVALID_VOLUME_PARAMETERS = "Invalid cycle parameters";
        public const string INVALID_MIX_OVER_VOLUME = "Unable to perform mix because volume {0} over tips capacity {1}";
        public const string INVALID_LABWARE = "Unable to perform operation because invalid labware at station {0}";
        public const string INVALID_TIPTOUCH = "Unable to perform tip touch side :{0} at station {1}";
        public const string INVALID_TOPSIDE_OPERATION = "Unable to perform top side operation at station {0}";
        public const string INVALID_BOTTOMSIDE_OPERATION = "Unable to perform bottom side operation at station {0}";
        public const string INVALID_SIDE_OPERATION = "Unable to perform side operation at station {0}";
        /// <summary>
        /// Three arguments with no suffix. For example, 150, 60, 200 prints "existing volume 150µl
        /// + Dispense volume 60µl &gt; Max well volume 200µl."
        /// </summary>
        public const string OVER_WELL_LIMIT = "Unable to dispense due to existing volume {0}µl + Dispense volume {1}µl > Max well volume {2}µl.";
        public const string INVALID_TIPS_DETECTED = "Tips detected is not match. Expected tips on barrier: {0}, detected tips: {1}.";
        public const string PIPETTE_IS_BUSY = "Pipette is busy on another operation.";
        public const string INVALID_GANTRY_Z_VALUE = "Gantry Z go to location's value is over Gantry Z motor max range value.";
        public const string INVALID_GANTRY_Y_VALUE = "Gantry Y go to location's value is over Gantry Y motor max range value.";
        public const string FAIL_UNDEFINED_OPERATION = "Cannot execute the undefined operation!";
        public const string USER_ABORTED_OPERATION = "User aborted operations";
        public const string UNSUPPORTED_STOP_TYPE = "Unable to perform stop operation due to invalid stop type.";
        public const string UNREGISTERED_MODULE = "Unable to perform command due to unregistered module ID in handshake communication.";
        public const string INVALID_ERRORCODE = "Invalid length of error code expected 4bytes";
        public const string INVALID_CALIBRATION_VALUE = "Invalid calibration value from EEPROM.";
        /// <summary>
        /// INVALID_INVOKE_PROCESSID, FAILED_RESET, ABORTED_OPERATION and UNHANDLED_TRAVEL_PATH,
        /// like OVER_RETRY_LIMIT_1, have no key in ErrorTable, so their lookups end the same way as
        /// FIRMWARE_ERROR's.
        /// </summary>
        public const string INVALID_INVOKE_PROCESSID = "Invoked process ID {0} of operation {1} not found.";
        public const string FAILED_RESET = "Unable to reset firmware";
        public const string ABORTED_OPERATION = "Aborted operation";
        public const string UNHANDLED_TRAVEL_PATH = "Unhandled travel path.";
        public const string GANTRY_ALL_DIRECTION_NOTSUPPORTED = "All directions are not supported";
        public const string GANTRY_DIRECTION_NOTSUPPORTED = "Directions are not supported";
        public const string SAFEMOVE_FAIL_LID_BLOCKING = "Unable move to that location due to thermal cycler's lid is blocking";
        public const string SAFEMOVE_FAIL_UNDEFINED_ZONE = "Unable move into illegal zone.";
        public const string SAFEMOVE_CURRENT_AT_UNDEFINED_ZONE = "Unable to move Gantry because it is in illegal zone";
        public const string SAFEHOME_UNABLE_TO_HOME_Y = "Unable to perform homing for Y axis because it'll hit thermal cycler";
        public const string THERMAL_CYCLER_NOT_INITIALIZE = "Unable go to thermal cycler due to thermal cycler haven't initialize.";
        public const string LIQUIDCLASS_NOTFOUND = "Unable to get liquid class {0}";
        public const string MAGNET_SUPPORT_ONLY_X_Z_DIRECTION = "Only X or Z directions supported";
        /// <summary>
        /// The bound 1048575 quoted in the text equals 0x000FFFFF, the largest value that fits in
        /// 20 bits.
        /// </summary>
        public const string MAGNET_RUN_SPEED_OUT_OF_RANGE_1 = "Magnet RUN speed parameter valid range is from 0 to 1048575(0x000FFFFF). Got: {0}";
        public const string HSM_UNABLE_REACH_COLUMN_1 = "Unable to reach column {0}";
        public const string INVALID_XML_FORMAT = "Unable to read xml file: {0} due to invalid xml format";
        /// <summary>
        /// Its text has no placeholder and differs from INVALID_XML_FORMAT's template, so the two
        /// resolve to separate keys.
        /// </summary>
        public const string PROFILE_IS_NULL = "Invalid xml format";
        public const string INVALID_PROFILE = "Unable to set profile: {0} due to invalid profile value";
        public const string SAFEMOVE_GANTRY_BLOCKING = "Unable move to that location due to gantry is blocking";
        public const string GANTRY_NOT_INITIALIZE = "Unable perform operation due to gantry haven't initialize.";
        public const string THERMAL_STATUS_NOTSUPPORTED = "Unable to set thermal status due to invalid parameters.";
        /// <summary>
        /// Arguments are the lower and then the upper bound in seconds. For example, 1 and 3600
        /// give "Valid range 1 - 3600 seconds".
        /// </summary>
        public const string INVALID_THERMAL_DURATION_2 = "Invalid thermal duration.Valid range {0} - {1} seconds";
        public const string INVALID_THERMAL_ZONE = "Invalid thermal zone";
        public const string INVALID_THERMAL_DIMENSION = "Invalid thermal dimension.";
        public const string CHILLER_NOT_SUPPORTED = "Unsupported chiller board.";
        public const string INVALID_COLOR = "Invalid color name.";
        public const string INVALID_TIPS_SENSE_DURATION = "Invalid tips detection duration. Duration must be more than {0} seconds.";
        public const string UNKNOWN_LOCK_STATUS_OF_INSTRUMENT_DOOR_1 = "Unknown LockStatusOfInstrumentDoor caused by {0}";
        public const string UNABLE_TO_QUERY_LOCK_STATUS = "Unable to query lock status";
        public const string TIPS_DETECTION_FAIL = "Tips detection fail.";
        public const string WASTE_BIN_DOOR_OPEN = "Waste bin is opened.";
        public const string FAIL_GET_STATION_PROPERTY = "Unable to get station property from AutoTeachInfo file";
        /// <summary>
        /// The text is the constant's own name. Like INVALID_REMAINING_TIME, it has no ErrorTable
        /// key.
        /// </summary>
        public const string STAT_NO_DATA = "STAT_NO_DATA";
        public const string INVALID_REMAINING_TIME = "Expected non-negative remaining time";
        public const string FAIL_GET_GANTRY_RESOLUTION = "Fail to get gantry resolution/revolution value";
        public const string FAIL_GET_LAYOUT_VERSION = "Fail to get layout version from instrument";
        public const string FAIL_GET_LAYOUT_DEFINITION = "Fail to get layout definition for layout #{0}";
        public const string FAIL_GET_TEACHING_INFO = "Fail to get teaching info for this layout.";
        public const string FAIL_GET_MIN_MAX = "Fail to get min max from gantry";
        public const string FAIL_GET_TEACHAREA = "Fail to get teach area";
        public const string FAIL_UPDATE_ILLEGAL_ZONE = "Fail to update illegal zone";
        public const string LABWARE_ID_NOT_FOUND = "Labware ID:{0} not found from labware dictionary.";
        public const string DECK_ID_NOT_FOUND = "Deck ID:{0} not found from configuration file.";
        public const string LABWARE_ID_NOT_COMPATIBLE = "Labware ID:{0} cannot assigned to Deck ID:{1}";
        public const string DECK_LABWARE_TYPE_NOT_FOUND = "Deck {0} labware type not found.";

        /// <summary>
        /// Holds three templates under the same keys and texts as their ErrorTable entries. The
        /// static constructor does not touch it, so it never receives the CommonErrorResources
        /// entries.
        /// </summary>
        public static Dictionary<string, string> HardwareErrors = new Dictionary<string, string>
        {
            {"FAIL_WRITE_CANBUS_2", FAIL_WRITE_CANBUS_2 },
            {"RESPONSE_TIMEOUT", RESPONSE_TIMEOUT },
            {"COMPLETE_TIMEOUT", COMPLETE_TIMEOUT }
        };

        /// <summary>
        /// Row order here fixes the codes GetSystemException returns. With the dictionary
        /// enumerating in insertion order, MISMATCHED_DEVICE_ID_2 is code 0 and RESPONSE_TIMEOUT is
        /// code 6. Each key may appear once. A repeated key makes the initializer throw
        /// ArgumentException when the type is first used. The two rows for cycle and volume
        /// parameters carry the literal text rather than the constants.
        /// </summary>
        public static Dictionary<string, string> ErrorTable = new Dictionary<string, string>
        {
            {"MISMATCHED_DEVICE_ID_2", MISMATCHED_DEVICE_ID_2 },
            {"FAIL_EXECUTE_OPERATION",FAIL_EXECUTE_OPERATION},
            {"FAIL_VALIDATION_RESPONSE", FAIL_VALIDATION_RESPONSE },
            {"NULL_RESPONSE", NULL_RESPONSE},
            {"FIRMWARE_UNDEFINED_MESSAGE", FIRMWARE_UNDEFINED_MESSAGE },
            {"FAIL_WRITE_CANBUS_2", FAIL_WRITE_CANBUS_2 },
            {"RESPONSE_TIMEOUT", RESPONSE_TIMEOUT },
            {"COMPLETE_TIMEOUT", COMPLETE_TIMEOUT },
            {"FIRMWARE_REJECT", FIRMWARE_REJECT },
            {"GANTRY_NULL_OF_PIPETTE", GANTRY_NULL_OF_PIPETTE },
            {"OPERATION_NOT_SUCCESS", OPERATION_NOT_SUCCESS },
            {"THERMAL_NULL_OF_GANTRY", THERMAL_NULL_OF_GANTRY },
            {"GANTRY_NULL_OF_THERMAL", GANTRY_NULL_OF_THERMAL 	},
            {"GANTRY_NULL_OF_SYSTEM", GANTRY_NULL_OF_SYSTEM 	},
            {"BARCODE_NULL_OF_SYSTEM", BARCODE_NULL_OF_SYSTEM 	},
            {"GANTRY_NULL_OF_POWER_MISC", GANTRY_NULL_OF_POWER_MISC 	},
            {"GANTRY_NULL_OF_CHILLER", GANTRY_NULL_OF_CHILLER 	},
            {"POWERMISC_NULL_OF_PIPETTE", POWERMISC_NULL_OF_PIPETTE 	},
            {"PIPETTE_NULL_OF_SYSTEM", PIPETTE_NULL_OF_SYSTEM 	},
            {"THERMAL_NULL_OF_SYSTEM", THERMAL_NULL_OF_SYSTEM 	},
            {"HSM_NULL_OF_SYSTEM", HSM_NULL_OF_SYSTEM 	},
            {"POWERMISC_NULL_OF_SYSTEM", POWERMISC_NULL_OF_SYSTEM 	},
            {"CHILLER_NULL_OF_SYSTEM", CHILLER_NULL_OF_SYSTEM },
            {"CHILLER_NOT_SUPPORTED", CHILLER_NOT_SUPPORTED },
            {"CONFIGURATION_NO_STRIPTUBE", CONFIGURATION_NO_STRIPTUBE 	},
            {"CONFIGURATION_NO_TARGETWELL", CONFIGURATION_NO_TARGETWELL 	},
            {"LABWARE_NO_WELLDEFINITION", LABWARE_NO_WELLDEFINITION 	},
            {"LABWARE_WRONG", LABWARE_WRONG 	},
            {"FAIL_GET_TEACHPOINT",FAIL_GET_TEACHPOINT 	},
            {"INVALID_ZONE_CONFIGURATION_FILE",INVALID_ZONE_CONFIGURATION_FILE 	},
            {"INVALID_GANTRY_CONFIGURATION_FILE",INVALID_GANTRY_CONFIGURATION_FILE 	},
            {"NO_CALIBRATION_FILE",NO_CALIBRATION_FILE 	},
            {"INVALID_CALIBRATION_FILE",INVALID_CALIBRATION_FILE 	},
            {"INVALID_CALIBRATION_FILE_1",INVALID_CALIBRATION_FILE_1 	},
            {"LIQUIDCLASS_NOTFOUND",LIQUIDCLASS_NOTFOUND 	},
            {"INVALID_WELL_SELECTION",INVALID_WELL_SELECTION 	},
            {"INVALID_ROW_FORMAT", INVALID_ROW_FORMAT 	},
            {"INVALID_CHANNEL_FORMAT", INVALID_CHANNEL_FORMAT 	},
            {"COLUMNS_LESS_THAN_CHANNEL", COLUMNS_LESS_THAN_CHANNEL 	},
            {"UNABLE_GET_SHIRTED_CHANNEL", UNABLE_GET_SHIRTED_CHANNEL 	},
            {"COLUMN_OUTOFRANGE", COLUMN_OUTOFRANGE 	},
            {"UNABLE_TIPSOFF_INVALID_LABWARE", UNABLE_TIPSOFF_INVALID_LABWARE 	},
            {"LESS_THAN_Y_MIN", LESS_THAN_Y_MIN 	},
            {"LESS_THAN_X_MIN", LESS_THAN_X_MIN 	},
            {"BIAS_VOLUME_OVERLIMIT_5", BIAS_VOLUME_OVERLIMIT_5 	},
            {"BIAS_VOLUME_OVERLIMIT_3", BIAS_VOLUME_OVERLIMIT_3 	},
            {"VOLUME_OVERLIMIT_TIPS", VOLUME_OVERLIMIT_TIPS 	},
            {"DYNAMIC_EXTENSION_OVERRANGE_3", DYNAMIC_EXTENSION_OVERRANGE_3 	},
            {"DYNAMIC_RETRACTION_OVERRANGE_3", DYNAMIC_RETRACTION_OVERRANGE_3 	},
            {"INVALID_ASPIRATE_PARAMETERS", INVALID_ASPIRATE_PARAMETERS 	},
            {"INVALID_CYCLE_PARAMETERS", "Invalid cycle parameters" 	},
            {"INVALID_VOLUME_PARAMETERS", "Invalid cycle parameters" 	},
            {"INVALID_MIX_OVER_VOLUME", INVALID_MIX_OVER_VOLUME 	},
            {"INVALID_LABWARE", INVALID_LABWARE 	},
            {"INVALID_TIPTOUCH", INVALID_TIPTOUCH },
            {"INVALID_TOPSIDE_OPERATION", INVALID_TOPSIDE_OPERATION 	},
            {"INVALID_BOTTOMSIDE_OPERATION", INVALID_BOTTOMSIDE_OPERATION 	},
            {"INVALID_SIDE_OPERATION", INVALID_SIDE_OPERATION 	},
            {"OVER_WELL_LIMIT", OVER_WELL_LIMIT 	},
            {"INVALID_TIPS_DETECTED", INVALID_TIPS_DETECTED 	},
            {"FAIL_UNDEFINED_OPERATION", FAIL_UNDEFINED_OPERATION 	},
            {"USER_ABORTED_OPERATION",USER_ABORTED_OPERATION 	},
            {"UNSUPPORTED_STOP_TYPE", UNSUPPORTED_STOP_TYPE 	},
            {"UNREGISTERED_MODULE", UNREGISTERED_MODULE 	},
            {"INVALID_ERRORCODE", INVALID_ERRORCODE 	},
            {"INVALID_CALIBRATION_VALUE", INVALID_CALIBRATION_VALUE },
            {"GANTRY_ALL_DIRECTION_NOTSUPPORTED", GANTRY_ALL_DIRECTION_NOTSUPPORTED 	},
            {"GANTRY_DIRECTION_NOTSUPPORTED", GANTRY_DIRECTION_NOTSUPPORTED	},
            {"SAFEMOVE_FAIL_LID_BLOCKING", SAFEMOVE_FAIL_LID_BLOCKING 	},
            {"SAFEMOVE_FAIL_UNDEFINED_ZONE", SAFEMOVE_FAIL_UNDEFINED_ZONE 	},
            {"SAFEMOVE_CURRENT_AT_UNDEFINED_ZONE", SAFEMOVE_CURRENT_AT_UNDEFINED_ZONE},
            {"SAFEHOME_UNABLE_TO_HOME_Y", SAFEHOME_UNABLE_TO_HOME_Y},
            {"THERMAL_CYCLER_NOT_INITIALIZE", THERMAL_CYCLER_NOT_INITIALIZE},
            {"INVALID_THERMAL_DIMENSION",INVALID_THERMAL_DIMENSION},
            {"MAGNET_SUPPORT_ONLY_X_Z_DIRECTION", MAGNET_SUPPORT_ONLY_X_Z_DIRECTION},
            {"MAGNET_RUN_SPEED_OUT_OF_RANGE_1", MAGNET_RUN_SPEED_OUT_OF_RANGE_1},
            {"HSM_UNABLE_REACH_COLUMN_1",HSM_UNABLE_REACH_COLUMN_1},
            {"INVALID_XML_FORMAT", INVALID_XML_FORMAT },
            {"PROFILE_IS_NULL", PROFILE_IS_NULL },
            {"INVALID_PROFILE",INVALID_PROFILE },
            {"SAFEMOVE_GANTRY_BLOCKING",SAFEMOVE_GANTRY_BLOCKING },
            {"GANTRY_NOT_INITIALIZE",GANTRY_NOT_INITIALIZE },
            {"THERMAL_STATUS_NOTSUPPORTED",THERMAL_STATUS_NOTSUPPORTED },
            {"INVALID_THERMAL_DURATION_2",INVALID_THERMAL_DURATION_2 },
            {"INVALID_THERMAL_ZONE",INVALID_THERMAL_ZONE },
            {"INVALID_COLOR",INVALID_COLOR },
            {"INVALID_TIPS_SENSE_DURATION",INVALID_TIPS_SENSE_DURATION },
            {"UNKNOWN_LOCK_STATUS_OF_INSTRUMENT_DOOR_1",UNKNOWN_LOCK_STATUS_OF_INSTRUMENT_DOOR_1 },
            {"UNABLE_TO_QUERY_LOCK_STATUS",UNABLE_TO_QUERY_LOCK_STATUS },
            {"TIPS_DETECTION_FAIL",TIPS_DETECTION_FAIL },
            {"INVALID_DISPENSE_PARAMETERS",INVALID_DISPENSE_PARAMETERS },
            {"PIPETTE_IS_BUSY",PIPETTE_IS_BUSY },
            {"INVALID_GANTRY_Z_VALUE",INVALID_GANTRY_Z_VALUE },
            {"INVALID_GANTRY_Y_VALUE", INVALID_GANTRY_Y_VALUE },
            {"WASTE_BIN_DOOR_OPEN", WASTE_BIN_DOOR_OPEN },
            {"UNSUPPORTED_LENGTH", UNSUPPORTED_LENGTH },
            {"FAIL_GET_GANTRY_RESOLUTION", FAIL_GET_GANTRY_RESOLUTION },
            {"FAIL_GET_LAYOUT_VERSION", FAIL_GET_LAYOUT_VERSION },
            {"FAIL_GET_MIN_MAX" , FAIL_GET_MIN_MAX   },
            {"FAIL_GET_TEACHAREA" , FAIL_GET_TEACHAREA },
            {"FAIL_UPDATE_ILLEGAL_ZONE", FAIL_UPDATE_ILLEGAL_ZONE },
            {"NO_CONFIGURATION_FILE", NO_CONFIGURATION_FILE },
            {"FAIL_GET_TEACHING_INFO", FAIL_GET_TEACHING_INFO },
            {"GANTRY_NULL_OF_BARCODE" , GANTRY_NULL_OF_BARCODE },
            {"INVALID_BARCODE_CONFIGURATION_FILE", INVALID_BARCODE_CONFIGURATION_FILE },
            {"FAIL_GET_STATION_PROPERTY" , FAIL_GET_STATION_PROPERTY },
            {"FAIL_GET_LAYOUT_DEFINITION" , FAIL_GET_LAYOUT_DEFINITION },
			{"LABWARE_ID_NOT_FOUND", LABWARE_ID_NOT_FOUND},
			{"DECK_ID_NOT_FOUND", DECK_ID_NOT_FOUND},
			{"LABWARE_ID_NOT_COMPATIBLE", LABWARE_ID_NOT_COMPATIBLE},
            {"DECK_LABWARE_TYPE_NOT_FOUND", DECK_LABWARE_TYPE_NOT_FOUND }
        };

        /// <summary>
        /// Runs once, before the first access to any static member. It runs after the field
        /// initializers above have filled ErrorTable, so the common entries land behind all local
        /// ones and take the higher codes.
        /// </summary>
        static ErrorResources()
        {

            // Dictionary.Add throws ArgumentException if a CommonErrorResources key already exists
            // here. Thrown from a static constructor, that surfaces as
            // TypeInitializationException, and the class stays unusable for the rest of the
            // application domain.
            CommonErrorResources.ErrorTable.ToList().ForEach(x => ErrorTable.Add(x.Key, x.Value));
        }

        /// <summary>
        /// errorText must be the unformatted template exactly as stored, because == compares
        /// ordinally. An already formatted message matches no entry. Example:
        /// GetSystemException(RESPONSE_TIMEOUT, "Gantry") gives the message "Response timeout.
        /// Module Gantry", code 6 and name RESPONSE_TIMEOUT. The exception is returned to the
        /// caller, not thrown here.
        /// </summary>
        public static SystemErrorException GetSystemException(string errorText, params object[] args)
        {
            // Starts one below zero because it is incremented before each comparison, which gives
            // the first entry 0 and keeps the count right when the loop breaks.
            int errorCode = -1;
            // Stays as the name when nothing matches. In that case the loop runs to the end, and
            // errorCode holds the last entry's index, ErrorTable.Count − 1.
            string errorInfo = "Undefined errors";
            // The loop stops at the first match. errorCode is the index of that entry, and when
            // several entries share the same text, errorInfo is the key of the first one.
            foreach (KeyValuePair<string, string> pair in ErrorTable)
            {
                ++errorCode;
                if (pair.Value == errorText)
                {
                    errorInfo = pair.Key;
                    break;
                }
            }
            // A call with no extra arguments passes an empty array, not null, so a template with
            // {0} makes string.Format throw FormatException. args is null only when the caller
            // passes null itself, for example GetSystemException(text, null). In that case the raw
            // template becomes the message.
            if (args != null)
                return new SystemErrorException(string.Format(errorText, args), errorCode, errorInfo);
            else
                return new SystemErrorException(errorText, errorCode, errorInfo);
        }
    }
}
