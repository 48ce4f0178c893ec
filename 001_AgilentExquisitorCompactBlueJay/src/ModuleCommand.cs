namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Data IDs every board understands, sent on top of its own command set.
    /// COMPLETION, ERROR_CODES, SYSTEM_CONDITION, INFORMATION and PROGRESS_NOTIFCATION come from
    /// the firmware in 0x01 frames; DataID 0x02 in such a frame means "command rejected", so no
    /// member uses it.
    /// </summary>
    public enum ModuleCommand : byte
    {
        COMPLETION = 0x01,
        SYSTEM_CONDITION = 0x03,
        INFORMATION = 0x04,
        PROGRESS_NOTIFCATION = 0x05,
        NOTIFICATION = 0x13,
        ERROR_CODES = 0x15,

        GET_MODULE_FW_VERSION = 0xB0,
        GET_MODULE_PCB_VERSION = 0xB1,
        GET_MODULE_PCB_TYPE = 0xB2,
        GET_MODULE_PROJECT_NAME = 0xB3,
        SERIAL_NUMBER = 0xB4,
        EEPROM_WRITE = 0xB5,
        EEPROM_PAGE_RESET = 0xB6,
        EEPROM_REV_FW = 0xB7,
        EEPROM_POWER_RESET = 0xB8,
        EEPROM_VALIDATE = 0xB9,
        DATALOG_RESET = 0xBA,
        DATALOG_SET_INTERVAL = 0xBB,
        DATALOG_PARAMS = 0xBC,
        DATALOG_COLLECTED_PARAMS = 0xBD,
        DATALOG_SAMPLES = 0xBE,
        DATALOG_TRIGGER_START_STOP = 0xBF,
        MOTOR_DOOR_TEACHING_ACTION = 0xC0,
        MOTOR_DOOR_ACTION_FW_REBOOT = 0xC1,
        MOTOR_STEPPER_IC_RESET = 0xC2,
        MOTOR_BLDC_IC_RESET = 0xC3
    }
}
