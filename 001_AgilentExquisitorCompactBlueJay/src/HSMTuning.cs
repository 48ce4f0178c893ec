/*
 * Declares byte-valued HSMTuning constants for use by name; the class has no state or behaviour.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class HSMTuning
    {
        /// <summary>
        /// EEPROM_MIN_X and EEPROM_MIN_Z share 229, and other X/Z and X/Y pairs below also share
        /// values, so a value alone cannot tell the axes apart.
        /// </summary>
        public const byte EEPROM_MIN_X = 229;
        public const byte EEPROM_MIN_Z = 229;
        public const byte EEPROM_X_HOME = 239;
        public const byte EEPROM_SHAKER_HOME = 238;
        public const byte EEPROM_Z_HOME = 239;
        public const byte EEPROM_X_RESOLUTION = 240;
        public const byte EEPROM_Y_RESOLUTION = 240;
        public const byte EEPROM_TEACHING_COL_OFFSET = 241;
        public const byte EEPROM_TEACHING_MAX_X_OFFSET = 242;
        public const byte EEPROM_TEACHING_MAX_Z_OFFSET = 242;
        public const byte EEPROM_MAX_X = 226;
        public const byte EEPROM_MAX_Z = 226;
    }
}
