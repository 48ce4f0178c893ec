/*
 * Names the one-byte identifiers for thermal tuning parameters as public byte constants, with no
 * state and no methods. Most groups run on consecutive values, so each identifier can be worked
 * out from its position in its group. The blocks go in this order: gain terms for heating, then
 * for cooling, then heat and cool overshoot, then two banded zone offset tables, then individual
 * settings, then counters. Many of these byte values also appear in PowerMiscTuning and
 * StepperTuning, so a number alone does not say which parameter it is; the class it comes from
 * does.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// It holds the Thermal Tuning offsets
    /// </summary>
    public class ThermalTuning
    {
        /// <summary>
        /// Each heat index from 0 to 5 takes nine values, three regions times the KP, KI and KD
        /// terms in that order. A value is 0x31 + 9 × index + 3 × (region − 1) + term, where term
        /// is 0 for KP, 1 for KI and 2 for KD. For example, HEAT_2_REGION_3KD is 0x31 + 18 + 6 + 2
        /// = 0x4B.
        /// </summary>
        public const byte HEAT_0_REGION_1KP = 0x31;
        public const byte HEAT_0_REGION_1KI = 0x32;
        public const byte HEAT_0_REGION_1KD = 0x33;
        public const byte HEAT_0_REGION_2KP = 0x34;
        public const byte HEAT_0_REGION_2KI = 0x35;
        public const byte HEAT_0_REGION_2KD = 0x36;
        public const byte HEAT_0_REGION_3KP = 0x37;
        public const byte HEAT_0_REGION_3KI = 0x38;
        public const byte HEAT_0_REGION_3KD = 0x39;
        /// <summary>
        /// HEAT_1 starts nine values after HEAT_0, at 0x31 + 9 = 0x3A. Inserting or reordering an
        /// entry in this block would shift every formula-derived value after it.
        /// </summary>
        public const byte HEAT_1_REGION_1KP = 0x3A;
        public const byte HEAT_1_REGION_1KI = 0x3B;
        public const byte HEAT_1_REGION_1KD = 0x3C;
        public const byte HEAT_1_REGION_2KP = 0x3D;
        public const byte HEAT_1_REGION_2KI = 0x3E;
        public const byte HEAT_1_REGION_2KD = 0x3F;
        public const byte HEAT_1_REGION_3KP = 0x40;
        public const byte HEAT_1_REGION_3KI = 0x41;
        public const byte HEAT_1_REGION_3KD = 0x42;
        public const byte HEAT_2_REGION_1KP = 0x43;
        public const byte HEAT_2_REGION_1KI = 0x44;
        public const byte HEAT_2_REGION_1KD = 0x45;
        public const byte HEAT_2_REGION_2KP = 0x46;
        public const byte HEAT_2_REGION_2KI = 0x47;
        public const byte HEAT_2_REGION_2KD = 0x48;
        public const byte HEAT_2_REGION_3KP = 0x49;
        public const byte HEAT_2_REGION_3KI = 0x4A;
        public const byte HEAT_2_REGION_3KD = 0x4B;
        public const byte HEAT_3_REGION_1KP = 0x4C;
        public const byte HEAT_3_REGION_1KI = 0x4D;
        public const byte HEAT_3_REGION_1KD = 0x4E;
        public const byte HEAT_3_REGION_2KP = 0x4F;
        public const byte HEAT_3_REGION_2KI = 0x50;
        public const byte HEAT_3_REGION_2KD = 0x51;
        public const byte HEAT_3_REGION_3KP = 0x52;
        public const byte HEAT_3_REGION_3KI = 0x53;
        public const byte HEAT_3_REGION_3KD = 0x54;
        public const byte HEAT_4_REGION_1KP = 0x55;
        public const byte HEAT_4_REGION_1KI = 0x56;
        public const byte HEAT_4_REGION_1KD = 0x57;
        public const byte HEAT_4_REGION_2KP = 0x58;
        public const byte HEAT_4_REGION_2KI = 0x59;
        public const byte HEAT_4_REGION_2KD = 0x5A;
        public const byte HEAT_4_REGION_3KP = 0x5B;
        public const byte HEAT_4_REGION_3KI = 0x5C;
        public const byte HEAT_4_REGION_3KD = 0x5D;
        public const byte HEAT_5_REGION_1KP = 0x5E;
        public const byte HEAT_5_REGION_1KI = 0x5F;
        public const byte HEAT_5_REGION_1KD = 0x60;
        public const byte HEAT_5_REGION_2KP = 0x61;
        public const byte HEAT_5_REGION_2KI = 0x62;
        public const byte HEAT_5_REGION_2KD = 0x63;
        public const byte HEAT_5_REGION_3KP = 0x64;
        public const byte HEAT_5_REGION_3KI = 0x65;
        public const byte HEAT_5_REGION_3KD = 0x66;

        /// <summary>
        /// The cooling gains use the same nine-per-index layout as the heat block and pick up right
        /// where it ends. They start at 0x31 + 6 × 9 = 0x67. The last one, COOL_5_REGION_3KD, is
        /// 0x67 + 45 + 6 + 2 = 0x9C.
        /// </summary>
        public const byte COOL_0_REGION_1KP = 0x67;
        public const byte COOL_0_REGION_1KI = 0x68;
        public const byte COOL_0_REGION_1KD = 0x69;
        public const byte COOL_0_REGION_2KP = 0x6A;
        public const byte COOL_0_REGION_2KI = 0x6B;
        public const byte COOL_0_REGION_2KD = 0x6C;
        public const byte COOL_0_REGION_3KP = 0x6D;
        public const byte COOL_0_REGION_3KI = 0x6E;
        public const byte COOL_0_REGION_3KD = 0x6F;
        public const byte COOL_1_REGION_1KP = 0x70;
        public const byte COOL_1_REGION_1KI = 0x71;
        public const byte COOL_1_REGION_1KD = 0x72;
        public const byte COOL_1_REGION_2KP = 0x73;
        public const byte COOL_1_REGION_2KI = 0x74;
        public const byte COOL_1_REGION_2KD = 0x75;
        public const byte COOL_1_REGION_3KP = 0x76;
        public const byte COOL_1_REGION_3KI = 0x77;
        public const byte COOL_1_REGION_3KD = 0x78;
        public const byte COOL_2_REGION_1KP = 0x79;
        public const byte COOL_2_REGION_1KI = 0x7A;
        public const byte COOL_2_REGION_1KD = 0x7B;
        public const byte COOL_2_REGION_2KP = 0x7C;
        public const byte COOL_2_REGION_2KI = 0x7D;
        public const byte COOL_2_REGION_2KD = 0x7E;
        public const byte COOL_2_REGION_3KP = 0x7F;
        public const byte COOL_2_REGION_3KI = 0x80;
        public const byte COOL_2_REGION_3KD = 0x81;
        public const byte COOL_3_REGION_1KP = 0x82;
        public const byte COOL_3_REGION_1KI = 0x83;
        public const byte COOL_3_REGION_1KD = 0x84;
        public const byte COOL_3_REGION_2KP = 0x85;
        public const byte COOL_3_REGION_2KI = 0x86;
        public const byte COOL_3_REGION_2KD = 0x87;
        public const byte COOL_3_REGION_3KP = 0x88;
        public const byte COOL_3_REGION_3KI = 0x89;
        public const byte COOL_3_REGION_3KD = 0x8A;
        public const byte COOL_4_REGION_1KP = 0x8B;
        public const byte COOL_4_REGION_1KI = 0x8C;
        public const byte COOL_4_REGION_1KD = 0x8D;
        public const byte COOL_4_REGION_2KP = 0x8E;
        public const byte COOL_4_REGION_2KI = 0x8F;
        public const byte COOL_4_REGION_2KD = 0x90;
        public const byte COOL_4_REGION_3KP = 0x91;
        public const byte COOL_4_REGION_3KI = 0x92;
        public const byte COOL_4_REGION_3KD = 0x93;
        public const byte COOL_5_REGION_1KP = 0x94;
        public const byte COOL_5_REGION_1KI = 0x95;
        public const byte COOL_5_REGION_1KD = 0x96;
        public const byte COOL_5_REGION_2KP = 0x97;
        public const byte COOL_5_REGION_2KI = 0x98;
        public const byte COOL_5_REGION_2KD = 0x99;
        public const byte COOL_5_REGION_3KP = 0x9A;
        public const byte COOL_5_REGION_3KI = 0x9B;
        public const byte COOL_5_REGION_3KD = 0x9C;

        /// <summary>
        /// There is one overshoot value per heat index 0 to 5, going up by one from 0x9D.
        /// HEAT_n_OVERSHOOT is 0x9D + n, so HEAT_5_OVERSHOOT is 0xA2.
        /// </summary>
        public const byte HEAT_0_OVERSHOOT = 0x9D;
        public const byte HEAT_1_OVERSHOOT = 0x9E;
        public const byte HEAT_2_OVERSHOOT = 0x9F;
        public const byte HEAT_3_OVERSHOOT = 0xA0;
        public const byte HEAT_4_OVERSHOOT = 0xA1;
        public const byte HEAT_5_OVERSHOOT = 0xA2;

        /// <summary>
        /// The cool overshoot values follow the heat ones directly, using the same per-index order.
        /// COOL_n_OVERSHOOT is 0xA3 + n.
        /// </summary>
        public const byte COOL_0_OVERSHOOT = 0xA3;
        public const byte COOL_1_OVERSHOOT = 0xA4;
        public const byte COOL_2_OVERSHOOT = 0xA5;
        public const byte COOL_3_OVERSHOOT = 0xA6;
        public const byte COOL_4_OVERSHOOT = 0xA7;
        public const byte COOL_5_OVERSHOOT = 0xA8;

        /// <summary>
        /// Zone A has ten offset values, one for each band in the names, in rising order from 0xA9.
        /// The last entry covers the open-ended band above 90. The band that starts at 10 × k is
        /// 0xA9 + k, so ZONEA_40_50_OFFSET is 0xA9 + 4 = 0xAD.
        /// </summary>
        public const byte ZONEA_0_10_OFFSET = 0xA9;
        public const byte ZONEA_10_20_OFFSET = 0xAA;
        public const byte ZONEA_20_30_OFFSET = 0xAB;
        public const byte ZONEA_30_40_OFFSET = 0xAC;
        public const byte ZONEA_40_50_OFFSET = 0xAD;
        public const byte ZONEA_50_60_OFFSET = 0xAE;
        public const byte ZONEA_60_70_OFFSET = 0xAF;
        public const byte ZONEA_70_80_OFFSET = 0xB0;
        public const byte ZONEA_80_90_OFFSET = 0xB1;
        public const byte ZONEA_ABOVE_90_OFFSET = 0xB2;

        /// <summary>
        /// Zone B repeats Zone A's ten-band order and starts just after it. The band that starts at
        /// 10 × k is 0xB3 + k, which puts ZONEB_ABOVE_90_OFFSET at 0xB3 + 9 = 0xBC.
        /// </summary>
        public const byte ZONEB_0_10_OFFSET = 0xB3;
        public const byte ZONEB_10_20_OFFSET = 0xB4;
        public const byte ZONEB_20_30_OFFSET = 0xB5;
        public const byte ZONEB_30_40_OFFSET = 0xB6;
        public const byte ZONEB_40_50_OFFSET = 0xB7;
        public const byte ZONEB_50_60_OFFSET = 0xB8;
        public const byte ZONEB_60_70_OFFSET = 0xB9;
        public const byte ZONEB_70_80_OFFSET = 0xBA;
        public const byte ZONEB_80_90_OFFSET = 0xBB;
        public const byte ZONEB_ABOVE_90_OFFSET = 0xBC;

        /// <summary>
        /// Individual settings start at 0xD0 rather than right after 0xBC, so no identifiers are
        /// defined in this class from 0xBD to 0xCF. The settings then run one by one up to
        /// FANSENSE_COUNT_THRESHOLD at 0xE3. HEAT_ENABLE at 0xD0 and COOL_ENABLE at 0xD1 use the
        /// same numbers that StepperTuning gives to DISTANCE_PER_REVOLUTION and FULL_AXIS_SCALE.
        /// </summary>
        public const byte HEAT_ENABLE = 0xD0;
        public const byte COOL_ENABLE = 0xD1;
        public const byte REFERENCE_VOLTAGE = 0xD2;
        public const byte HEAT_PWM_LIMIT = 0xD3;
        public const byte COOL_PWM_LIMIT = 0xD4;
        public const byte RAMPING_REGION_IMPLEMENTATION = 0xD5;
        public const byte RAMPING_REGION_HEAT_FEED_FORWARD_PWM = 0xD6;
        public const byte RAMPING_REGION_COOL_FEED_FORWARD_PWM = 0xD7;
        public const byte OVERTEMPERATURE_THRESHOLD = 0xD8;
        public const byte THERMISTOR_CONFIGURATION = 0xD9;
        public const byte THERMAL_DEVICE_NUMBER = 0xDA;
        public const byte H_BRIDGE_OPTION = 0xDB;
        public const byte HARDWARE_SAFETY_FAULT_SHUTDOWN = 0xDC;
        public const byte MONITOR_CIRCUIT_OPTION = 0xDD;
        public const byte THERMAL_BYPASS_OPTION = 0xDE;
        public const byte FAN_PWM_LIMIT = 0xDF;
        public const byte HEATSINK_TARGET_TEMPERATURE = 0xE0;
        public const byte HEATSINK_THRESHOLD_TEMPERATURE = 0xE1;
        public const byte HOTTOP_AUTOOFF_THRESHOLD_THERMALBLOCK = 0xE2;
        public const byte FANSENSE_COUNT_THRESHOLD = 0xE3;

        /// <summary>
        /// These six values match PowerMiscTuning's REVISION through CALIBRATION_DONE_FLAG one for
        /// one, from 0xE7 to 0xEC. They are the only block in this class where matching byte values
        /// also carry matching names in another class.
        /// </summary>
        public const byte EEPROM_REVISION = 0xE7;
        public const byte EEPROM_NODE_ID = 0xE8;
        public const byte EEPROM_SERIAL_NO = 0xE9;
        public const byte EEPROM_ACCUMULATED_ERROR_MASK = 0xEA;
        public const byte EEPROM_ERROR_COUNT = 0xEB;
        public const byte EEPROM_CALIBRATION_DONE_FLAG = 0xEC;

        /// <summary>
        /// There are six seconds counters, one per numbered device, running from 0xED to 0xF2.
        /// PowerMiscTuning gives these same numbers to R_NUMBER_OF_SECONDS through UV_ELAPSED_TIME.
        /// EEPROM_PELTIERn_NO_OF_SECONDS is 0xEC + n for n from 1 to 6.
        /// </summary>
        public const byte EEPROM_PELTIER1_NO_OF_SECONDS = 0xED;
        public const byte EEPROM_PELTIER2_NO_OF_SECONDS = 0xEE;
        public const byte EEPROM_PELTIER3_NO_OF_SECONDS = 0xEF;
        public const byte EEPROM_PELTIER4_NO_OF_SECONDS = 0xF0;
        public const byte EEPROM_PELTIER5_NO_OF_SECONDS = 0xF1;
        public const byte EEPROM_PELTIER6_NO_OF_SECONDS = 0xF2;
    }
}
