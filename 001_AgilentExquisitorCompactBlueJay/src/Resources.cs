namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Exquisitor compact module resources.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// The protocol file name.
        /// </summary>
        public const string PROTOCOL_FILENAME = "Protocol.xml";
        /// <summary>
        /// The configuration file name.
        /// </summary>
        public const string CONFIGURATION_FILENAME = "Configuration.xml";
        /// <summary>
        /// The calibration file name.
        /// </summary>
        public const string CALIBRATION_FILENAME = "Calibration.xml";
        /// <summary>
        /// The thermal profile file name.
        /// </summary>
        public const string THERMAL_PROFILE_FILENAME = "ThermalProfile.xml";
        /// <summary>
        /// The liquid profile file name.
        /// </summary>
        public const string LIQUID_PROFILE_FILENAME = "LiquidProfile.xml";
        /// <summary>
        /// The plate profile file name.
        /// </summary>
        public const string PLATE_PROFILE_FILENAME = "PlateProfile.xml";
        /// <summary>
        /// The break points file name.
        /// </summary>
        public const string BREAKPOINTS_FILENAME = "BreakPoints.xml";
        /// <summary>
        /// The error library file name.
        /// </summary>
        public const string ERRORLIBRARY_FILENAME = "ErrorLibrary.xml";
        /// <summary>
        /// The note file name.
        /// </summary>
        public const string NOTE_FILENAME = "Note.xml";
        /// <summary>
        /// The layout file name.
        /// </summary>
        public const string LAYOUT_FILENAME = "Layout.xml";
        /// <summary>
        /// The thermal configuration file name.
        /// </summary>
        public const string THERMAL_CONFIGURATION_FILENAME = "ThermalConfiguration.xml";

        /// <summary>
        /// Host Node ID
        /// </summary>
        public const byte HOST = 0x00;
        /// <summary>
        /// X motor Node ID
        /// </summary>
        public const byte MOTOR_X = 0x04;
        /// <summary>
        /// Y motor Node ID
        /// </summary>
        public const byte MOTOR_Y = 0x05;
        /// <summary>
        /// Z motor Node ID
        /// </summary>
        public const byte MOTOR_Z = 0x07;
        /// <summary>
        /// UV Node ID
        /// </summary>
        public const byte UV = 0x06;
        /// <summary>
        /// Wedge/Camera motor Node ID
        /// </summary>
        public const byte MOTOR_W = 0x26;
        /// <summary>
        /// Broadcast Node ID
        /// </summary>
        public const byte BROADCAST = 0x1F;
        /// <summary>
        /// PCR Node ID
        /// </summary>
        public const byte PCR = 0x02;
        /// <summary>
        /// PCR Hottop X motor Node ID
        /// </summary>
        public const byte PCR_HOTTOP_X = 0x22;
        /// <summary>
        /// PCR Hottop Z motor Node ID
        /// </summary>
        public const byte PCR_HOTTOP_Z = 0x42;
        /// <summary>
        /// Heater Node ID, it is similar for HW revisions 0x01, 0x02
        /// </summary>
        public const byte HEATER_HW_REV2 = 0x0D;
        
        /// <summary>
        /// Chiller node ID for hardware revision 1. It sits next to the revision 2 heater, magnet
        /// and shaker IDs, so the caller has to pick the ID that matches the board revision it
        /// reads back.
        /// </summary>
        public const byte CHILLER_REV1 = 0x0A;
        /// <summary>
        /// Magnet X Node ID, it is similar for HW revisions 0x01, 0x02
        /// </summary>
        public const byte MAGNET_X_HW_REV2 = 0x2F;
        /// <summary>
        /// Magnet Z Node ID, it is similar for HW revisions 0x01, 0x02
        /// </summary>
        public const byte MAGNET_Z_HW_REV2 = 0x0F;
        /// <summary>
        /// Shaker Node ID , it is similar for HW revisions 0x01, 0x02
        /// </summary>
        public const byte SHAKER_HW_REV2 = 0x0E;
        /// <summary>
        /// Barcode Hardware Node ID
        /// </summary>
        public const byte BARCODE_HW = 0x03;        
        /// <summary>
        /// Camera Node ID
        /// </summary>
        public const byte CAMERA = 0x33;
        /// <summary>
        /// Bulk Reservoir Node id 
        /// </summary>
        public const byte BULK_RESERVOIR = 0x29;
        /// <summary>
        /// Power Misc Node ID
        /// </summary>
        public const byte POWER_MISC = 0x08;
        /// <summary>
        /// TTCAN Sync Node ID
        /// </summary>
        public const byte TTCAN_SYNC = 0x99;


        /// <summary>
        /// Maximum value volume for a Tips - 200ul
        /// </summary>
        public const ushort TIPS_VOLUME_MAX = 200;

        /// <summary>
        /// Maximum value to move down for tips from zero position - 20mm
        /// </summary>
        public const ushort DISTANCE_FROM_WELL_BOTTOM_MAX = 20;

        /// <summary>
        /// Maximum dynamic tip extension - 3.5mm
        /// </summary>
        public const float DYNAMIC_TIP_EXTENSION_MAX = 3.5f;

        /// <summary>
        /// Maximum cycle count
        /// </summary>
        public const ushort MAX_CYCLE = 100;

        /// <summary>
        /// The thermal temperature value.
        /// </summary>
        public const float THERMAL_TEMP_MAX = 99.0f;
        /// <summary>
        /// The thermal temperature value.
        /// </summary>
        public const float THERMAL_TEMP_MIN = 4.0f;

        /// <summary>
        /// The thermal lid temperature value.
        /// </summary>
        public const float THERMAL_LID_TEMP_MAX = 105.0f;
        /// <summary>
        /// The thermal lid temperature value.
        /// </summary>
        public const float THERMAL_LID_TEMP_MIN = 30.0f;

        /// <summary>
        /// The Hot/Cold top adapter thermal block temperature value.
        /// </summary>
        public const float THERMALBLOCK_TEMP_THRESHOLD_MAX = 50.0f;
        /// <summary>
        /// The Hot/Cold top adapter thermal block temperature value.
        /// </summary>
        public const float THERMALBLOCK_TEMP_THRESHOLD_MIN = 10.0f;
        /// <summary>
        /// The thermal block temperature threshold default value.
        /// </summary>
        public const float THERMALBLOCK_TEMP_THRESHOLD_DEFAULT = 30.0f;
        /// <summary>
        /// The thermal lid temperature target default value.
        /// </summary>
        public const float THERMAL_LID_TEMP_DEFAULT = 105.0f;
        /// <summary>
        /// The thermal maximum duration.
        /// </summary>
        public const ushort THERMAL_MAX_DURATION = 65534;       // in seconds   

        /// <summary>
        /// The heater temperature value.
        /// </summary>
        public const float HEATER_TEMP_MAX = 75.0f;
        /// <summary>
        /// The heater temperature value.
        /// </summary>
        public const float HEATER_TEMP_MIN = 45.0f;

        /// <summary>
        /// Chiller setpoint limits in degrees, inclusive at both ends. The minimum is the same 4.0
        /// as THERMAL_TEMP_MIN, and the 12.0 maximum stays well below HEATER_TEMP_MIN of 45.0, so
        /// the two ranges never overlap.
        /// </summary>
        public const float CHILLER_TEMP_MAX = 12.0f;
        /// <summary>
        /// Keep this at or below CHILLER_TEMP_MAX, or no setpoint can fall inside the range.
        /// </summary>
        public const float CHILLER_TEMP_MIN = 4.0f;

        /// <summary>
        /// Maximum Magnet Plate Column jump value
        /// </summary>
        public const ushort MAGNET_COLUMN_MAX = 12;
        /// <summary>
        /// Minimum Magnet Plate Column jump value
        /// </summary>
        public const ushort MAGNET_COLUMN_MIN = 1;

        /// <summary>
        /// Maximum Heater Plate Column jump value
        /// </summary>
        public const ushort HEATER_COLUMN_MAX = 11;
        /// <summary>
        /// Miniumum Heater Plate Column jump value
        /// </summary>
        public const ushort HEATER_COLUMN_MIN = 1;

        /// <summary>
        /// Shaker maximum speed in rpm
        /// </summary>
        public const ushort SHAKER_SPEED_MAX = 1800;

        /// <summary>
        /// Shaker minimum speed in rpm
        /// </summary>
        public const ushort SHAKER_SPEED_MIN = 50;
       
        /// <summary>
        /// offset from initial 0 position for tipsense
        /// </summary>
        public const ushort TIP_SENSE_Z_INITIAL_UPPER_DISTANCE = 3;

        /// <summary>
        /// The Z current threshold start value
        /// </summary>
        public const int Z_CURRENT_THRESHOLD_START = 1000;

        /// <summary>
        /// The Z current threshold decrement value
        /// </summary>
        public const int Z_CURRENT_THRESHOLD_DECREMENT = 100;

        /// <summary>
        /// The Z current threshold increment value
        /// </summary>
        public const int Z_CURRENT_THRESHOLD_INCREMENT = 20;

        /// <summary>
        /// maximum offset in X to be used in manifold to labware alignment validation
        /// </summary>
        public const float MANUAL_OFFSET_X_MAX_MM = 2.0f;

        /// <summary>
        /// maximum offset in Y to be used in manifold to labware alignment validation
        /// </summary>
       public const float MANUAL_OFFSET_Y_MAX_MM = 2.0f;

        /// <summary>
        /// maximum offset in Z to be used in manifold to labware alignment validation
        /// </summary>
        public const float MANUAL_OFFSET_Z_MAX_MM = 2.0f;

        /// <summary>
        /// Wedge motor (MOTOR_W) motion limits used when settings are validated. Velocity,
        /// acceleration and delay are ints, and each MIN must stay at or below its MAX.
        /// </summary>
        public const int W_VELOCITY_MIN = 3;
        public const int W_VELOCITY_MAX = 500;
        public const int W_ACCELERATION_MIN = 1;
        public const int W_ACCELERATION_MAX = 1000;
        /// <summary>
        /// Zero is allowed, so the wait after a wedge move can be skipped entirely. The 20000
        /// maximum is probably milliseconds, in the same unit as the door lock values.
        /// </summary>
        public const int W_POST_OPERATION_DELAY_MIN = 0;
        public const int W_POST_OPERATION_DELAY_MAX = 20000;

        /// <summary>
        /// Z axis motion limits are floats rather than ints like the wedge limits, so fractional
        /// speeds such as the 1.269 minimum can be checked.
        /// </summary>
        public const float Z_VELOCITY_MIN = 1.269f;
        public const float Z_VELOCITY_MAX = 140f;
        public const float Z_ACCELERATION_MIN = 0.01f;
        public const float Z_ACCELERATION_MAX = 800f;

        /// <summary>
        /// Hardware Safety Manager service Gauge Column offset value from 1.0.2.2 BlueJay release onwards
        /// </summary>
        public const int HSM_GAUGE_COL_OFFSET = 0x10E0; // 4320
        /// <summary>
        /// Hardware Safety Manager service Gauge MAXX offset value from 1.0.2.2 BlueJay release onwards
        /// </summary>
        public const int HSM_GAUGE_MAXX_OFFSET = 200;
        /// <summary>
        /// Hardware Safety Manager service Gauge MAXZ offset value from 1.0.2.2 BlueJay release onwards
        /// </summary>
        public const int HSM_GAUGE_MAXZ_OFFSET = 1000;
        /// <summary>
        /// Hardware Safety Manager service Gauge Minimum COL X Jump position 
        /// </summary>
        public const int HSM_MIN_X = -1000;
        /// <summary>
        /// Hardware Safety Manager service Gauge column jump value from 1.0.2.3 BlueJay release onwards
        /// X offset by one column
        /// </summary>
        public const int HSM_GAUGE_JIG_XOFFSET = 9;

        /// <summary>
        /// Door lock delay and timeout, both 5000. A caller that waits for the delay and then for
        /// the timeout can block for up to 10000 in total.
        /// </summary>
        public const int DOOR_LOCK_DELAY = 5000;
        public const int DOOR_LOCK_TIMEOUT = 5000;

        /// <summary>
        /// Layout versions are compared as ints against these thresholds. Barcode retry motion
        /// needs version 16 or above, strip tubes are supported up to 13, and 10 marks a legacy
        /// layout.
        /// </summary>
        public const int LAYOUT_MIN_VERSION = 0x00;
        /// <summary>
        /// A value far above any real version, used when the layout version is not known. Any "at
        /// least" check, such as the barcode retry minimum, will pass for it.
        /// </summary>
        public const int LAYOUT_UNDEFINED_VERSION = 9999999;
        public const int LAYOUT_MAX_SUPPORT_STRIPTUBE = 13;
        public const int LAYOUT_LEGACY = 10;
        public const int LAYOUT_MIN_SUPPORT_BARCODE_RETRY_MOTION = 16;
    }
}
