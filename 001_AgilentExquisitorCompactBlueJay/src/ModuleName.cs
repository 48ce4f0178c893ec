namespace Agilent.Exquisitor.Compact.BlueJay
{
    using System.Collections.Generic;
    using Agilent.Exquisitor.Compact.Infrastructure;

    /// <summary>
    /// Module names of subsystems
    /// </summary>
    public class ModuleName
    {
        /// <summary>
        /// Preprogram ID offset.
        /// </summary>
        public const byte ID_OFFSET = 0x80;

        /// <summary>
        /// BulkReservoir module
        /// </summary>
        public const string BULK_RESERVOIR = "BULK_RESERVOIR";

        /// <summary>
        /// Chiller module
        /// </summary>
        public const string CHILLER = "CHILLER_1";

        /// <summary>
        /// Heat shaker magnet module
        /// </summary>
        public const string HEATER_SHAKER_MAGHET = "HSM";

        /// <summary>
        /// Pipette module
        /// </summary>
        public const string PIPETTE = "PIPETTE";

        /// <summary>
        /// Thermal Cycler module
        /// </summary>
        public const string THERMAL_CYCLER = "PCR";

        /// <summary>
        /// Gantry xyz module
        /// </summary>
        public const string GANTRY_XYZ = "GANTRY";

        /// <summary>
        /// Barcode module
        /// </summary>
        public const string BARCODE = "BARCODE";

        /// <summary>
        /// System module
        /// </summary>
        public const string SYSTEM = "SYSTEM";

        /// <summary>
        /// PowerMisc module.
        /// </summary>
        public const string POWER_MISC = "POWER_MISC";

        /// <summary>
        /// Ttcan sync module.
        /// </summary>
        public const string TTCAN_SYNC = "TTCAN_SYNC";

        /// <summary>
        /// CAN IDs of motor boards of other instruments of the family (syringe, wash station,
        /// sample loader). No board of this instrument has these IDs.
        /// </summary>
        public const byte Syringe = 0x10;
        public const byte SyringeXIfav148 = 0x90;
        public const byte WashStation = 0x11;
        public const byte WashStationXIfav148 = 0x91;
        public const byte SampleLoader = 0x12;

        /// <summary>
        /// Module name and ID dictionary.
        /// </summary>
        private static Dictionary<byte, string> s_moduleDictionary;

        /// <summary>
        /// Gets or sets moduleDictionary
        /// </summary>
        public static Dictionary<byte, string> ModuleDictionary
        {
            get
            {
                // The first read of this getter also publishes the dictionary to ErrorLibrary, but
                // only if ErrorLibrary does not already have one. A later setter call does not
                // update ErrorLibrary.
                if (ErrorLibrary.ModuleDictionary == null)
                {
                    ErrorLibrary.ModuleDictionary = s_moduleDictionary;
                }

                return s_moduleDictionary;
            }

            set
            {
                // This replaces only the local dictionary; ErrorLibrary keeps whatever reference
                // it already holds.
                s_moduleDictionary = value;
            }
        }
        /// <summary>
        /// Initialize module id and name dictionary
        /// </summary>
        static ModuleName()
        {
            // Every key must be unique, because Add throws on a duplicate key and that would make
            // the static constructor fail for the whole type.
            Dictionary<byte, string> dic = new Dictionary<byte, string>();
            dic.Add(0x02, THERMAL_CYCLER);
            dic.Add(0x22, "PCR_HOTTOP_X");
            dic.Add(0x42, "PCR_HOTTOP_Z");
            dic.Add(0x03, BARCODE);
            dic.Add(0x04, "GANTRY_X");
            dic.Add(0x05, "GANTRY_Y");
            dic.Add(0x07, "GANTRY_Z");
            dic.Add(0x06, "UV");
            // 0x26 shares its low bits with UV (0x06), in the same way the hot-top and magnet IDs
            // extend their base IDs.
            dic.Add(0x26, PIPETTE);
            dic.Add(0x08, "POWER_MISC");
            dic.Add(0x0A, CHILLER);
            dic.Add(0x0D, "HSM_HEATER");
            dic.Add(0x0E, "HSM_SHAKER");
            dic.Add(0x2F, "HSM_MAGNET_X");
            dic.Add(0x0F, "HSM_MAGNET_Z");
            dic.Add(0x1F, "BROADCAST");
            // The bulk reservoir board (EthanolReservoirModule) answers on 41.
            dic.Add(0x29, BULK_RESERVOIR);

            // Setting the 0x80 bit gives preprogram IDs that map to the same names. For example,
            // 0x80 | 0x02 = 0x82 gives "PCR". BROADCAST has no entry with this bit set.
            dic.Add(ID_OFFSET | 0x02, THERMAL_CYCLER);
            dic.Add(ID_OFFSET | 0x22, "PCR_HOTTOP_X");
            dic.Add(ID_OFFSET | 0x42, "PCR_HOTTOP_Z");
            dic.Add(ID_OFFSET | 0x03, BARCODE);
            dic.Add(ID_OFFSET | 0x04, "GANTRY_X");
            dic.Add(ID_OFFSET | 0x05, "GANTRY_Y");
            dic.Add(ID_OFFSET | 0x07, "GANTRY_Z");
            dic.Add(ID_OFFSET | 0x06, "UV");
            dic.Add(ID_OFFSET | 0x26, PIPETTE);
            dic.Add(ID_OFFSET | 0x08, "POWER_MISC");
            dic.Add(ID_OFFSET | 0x0A, CHILLER);
            dic.Add(ID_OFFSET | 0x0D, "HSM_HEATER");
            dic.Add(ID_OFFSET | 0x0E, "HSM_SHAKER");
            dic.Add(ID_OFFSET | 0x2F, "HSM_MAGNET_X");
            dic.Add(ID_OFFSET | 0x0F, "HSM_MAGNET_Z");

            //0x33 represents for Camera 
            dic.Add(0x33, "CAMERA");

            //Add ttcanSyncModule id
            dic.Add(0x99, TTCAN_SYNC);

            // Assigning through the property leaves ErrorLibrary untouched until the getter is
            // read for the first time.
            ModuleDictionary = dic;
        }
    }
}
