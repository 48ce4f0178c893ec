using System;
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Fixed slot numbers for the stored settings. Each constant is an index into the settings
    /// store, not the value itself, so renumbering one points existing readers and writers at a
    /// different setting.
    /// </summary>
    public static class Eeprom
    {
        /// <summary>
        /// Slots 0 and 1 lead the table. The slots between them and the thermal lid entries are
        /// left unnamed here.
        /// </summary>
        public const int PIPETTE_TIPS_DETECTION_RETRY = 0;      // put all following Tips Detection parameters into eeprom. Check if the X/Y/Z distance from last Teaching position is correct.
        public const int PIPETTE_W_MIN_LIMIT_IN_STEPS = 1;  // Default: 0

        /// <summary>
        /// The trailing notes give the usual contents of the slot. The slot itself holds whatever
        /// was last written to it.
        /// </summary>
        public const int PCR_CLOSE_THERMAL_LID_X_POSITION = 7;	//Default:17700!	//	Closed Thermal Lid X Position {= 19300	DataType.Int	(SE = PCRClosedThermalLidXPosition=19300)}
        public const int PCR_CLOSE_THERMAL_LID_Z_POSITION = 8;	// Default: 13700!	//	Closed Thermal Lid Z Position {= 13500	DataType.Int	(SE = PCRClosedThermalLidZPosition=13500)}
        public const int PCR_ZONE_A_HOT_TOP_TEMPERATURE = 9;	//Default:250!	//	NA-PCRZoneAHotTopTemperature {= 250	DataType.Int	(SE = PCRZoneAHotTopTemperature=250)}
        public const int PCR_ZONE_B_HOT_TOP_TEMPERATURE = 10;	//Default:250!	//NA-PCRZoneBHotTopTemperature {= 250	DataType.Int	(SE = PCRZoneBHotTopTemperature=250)}

        /// <summary>
        /// Resolution slots for the three gantry axes come before the axis limit slots.
        /// </summary>
        public const int GANTRY_X_RESOLUTION = 15;	//Gantry X Resolution {= 31765	DataType.Int	(SE = GantryXResolution=31765)}
        // Note: X Eeprom can not be changed... it is defined in BJ_sys_Para
        public const int GANTRY_Y_RESOLUTION = 16;	//Gantry Y Resolution {= 3368	DataType.Int	(SE = GantryYResolution=3368)}
        public const int GANTRY_Z_RESOLUTION = 17;	//Gantry Z Resolution {= 3419	DataType.Int	(SE = GantryZResolution=3419)}

        /// <summary>
        /// The min and max slots for X and Y sit in consecutive pairs, with both X entries before
        /// both Y entries.
        /// </summary>
        public const int GANTRY_MIN_X = 18;	//Gantry number of pixels from Xmin to Xmax {= 15871	DataType.Int	(SE = GantryMinX=15871)}
        public const int GANTRY_MIN_Y = 19;	//Gantry number of pixels from Ymin to Ymax {= 9376	DataType.Int	(SE = GantryMinY=9376)}
        public const int GANTRY_MAX_X = 20;	//Gantry number of pixels from Xmin to Xmax {= 15898	DataType.Int	(SE = GantryMaxX=15898)}
        public const int GANTRY_MAX_Y = 21;	//Gantry number of pixels from Ymin to Ymax {= 9945	DataType.Int	(SE = GantryMaxY=9945)}

        #region 22-45
         
        /// <summary>
        /// Slow, normal and fast speeds are grouped per axis in steps of three, X then Y then Z.
        /// </summary>
        public const int GANTRY_X_SPEED_SLOW = 22;	//	FF 52A
        public const int GANTRY_X_SPEED_NORMAL = 23;
        public const int GANTRY_X_SPEED_FAST = 24;
        public const int GANTRY_Y_SPEED_SLOW = 25;
        public const int GANTRY_Y_SPEED_NORMAL = 26;
        public const int GANTRY_Y_SPEED_FAST = 27;
        public const int GANTRY_Z_SPEED_SLOW = 28;
        public const int GANTRY_Z_SPEED_NORMAL = 29;
        public const int GANTRY_Z_SPEED_FAST = 30;
        /// <summary>
        /// Slots 31 to 34 follow directly after the Z speed slots.
        /// </summary>
        public const int GANTRY_FORCE_SENSING_ENABLED = 31;
        public const int GANTRY_TIPS_ON_CURRENT_LIMIT = 32;

        /// <summary>
        /// The usual value of 1 gives a coefficient that leaves Z readings unscaled when it is
        /// applied as a multiplier.
        /// </summary>
        public const int GANTRY_Z_COEFFICIENT = 33;	//	Gantry Z Coefficient {= 1	DataType.Int	(SE = GantryZCoefficient=1)}

        public const int GANTRY_SCATTER_TIPWASTE_ENABLED = 34;

        /// <summary>
        /// The four chiller board type slots run 38 to 41, one per board. The note says a slot
        /// holds 3 or 14.
        /// </summary>
        public const int CHILLER_BOARD_TYPES_1 = 38;	//Chiller Type {= 3. can be 3 or 14	DataType.Int	(SE = ChillerBoardTypes=3)}
        public const int CHILLER_BOARD_TYPES_2 = 39;
        public const int CHILLER_BOARD_TYPES_3 = 40;
        public const int CHILLER_BOARD_TYPES_4 = 41;

        /// <summary>
        /// The two door timing slots close the 22 to 45 block.
        /// </summary>
        public const int POWER_MISC_DOOR_LOCK_TIMEOUT = 44;	//Door Lock Timeout {= 100	DataType.Int	(SE = DoorLockTimeout=10)}
        public const int POWER_MISC_DOOR_UNLOCK_DELAY = 45;	//Door Unlock Timeout {= 15	DataType.Int	(SE = DoorUnlockTimeout =10)}
        #endregion

        #region GantryTeachingAreaPosition // 50-95

        /// <summary>
        /// Marks the start of the teaching area block. Each taught location below takes three slots
        /// in the order X, Y, then Z distance from home.
        /// </summary>
        public const int TEACHAREA_FIRST_INDEX = 50;

        /// <summary>
        /// The first location starts at 51, so location n starts at 51 + 3n. For example, the strip
        /// tube is n = 3, giving 60.
        /// </summary>
        public const int TEACHAREA_THERMAL_CYCLER_HOMEX = 51;	//Gantry X Position-TecharearTCHomePositionX {= 12800	DataType.Int	(SE = TecharearTCHomePositionX=12800)}
        public const int TEACHAREA_THERMAL_CYCLER_HOMEY = 52;	//Gantry Y Position-TecharearTCHomePositionY {= 12700	DataType.Int	(SE = TecharearTCHomePositionY=12700)}
        public const int TEACHAREA_THERMAL_CYCLER_DISTANCEFROMHOMEZ = 53;	//	Gantry Z Position-TecharearTCHomePositionZ {= 10250	DataType.Int	(SE = TecharearTCHomePositionZ=10250)}
        public const int TEACHAREA_BUFFER_PLATE_HOMEX = 54;	//	Gantry X Position-TecharearBPHomePositionX {= 9500	DataType.Int	(SE = TecharearBPHomePositionX=9500)}
        public const int TEACHAREA_BUFFER_PLATE_HOMEY = 55;	//	Gantry Y Position-TecharearBPHomePositionY {= 30650	DataType.Int	(SE = TecharearBPHomePositionY=30650)}
        public const int TEACHAREA_BUFFER_PLATE_DISTANCEFROMHOMEZ = 56;	//	Gantry Z Position-TecharearBPHomePositionZ {= 10950	DataType.Int	(SE = TecharearBPHomePositionZ=10950)}
        public const int TEACHAREA_REAGENT_PLATE_HOMEX = 57;	//	Gantry X Position-TecharearRPHomePositionX {= 9800	DataType.Int	(SE = TecharearRPHomePositionX=9800)}
        public const int TEACHAREA_REAGENT_PLATE_HOMEY = 58;	//	Gantry Y Position-TecharearRPHomePositionY {= 35000	DataType.Int	(SE = TecharearRPHomePositionY=35000)}
        public const int TEACHAREA_REAGENT_PLATE_DISTANCEFROMHOMEZ = 59;	//Gantry Z Position-TecharearRPHomePositionZ {= 14490	DataType.Int	(SE = TecharearRPHomePositionZ=14490)}
        public const int TEACHAREA_STRIP_TUBE_HOMEX = 60;	//	Gantry X Position-TecharearSTHomePositionX {= 28200	DataType.Int	(SE = TecharearSTHomePositionX=28200)}
        public const int TEACHAREA_STRIP_TUBE_HOMEY = 61;	//	Gantry Y Position-TecharearSTHomePositionY {= 35000	DataType.Int	(SE = TecharearSTHomePositionY=35000)}
        public const int TEACHAREA_STRIP_TUBE_DISTANCEFROMHOMEZ = 62;	//	Gantry Z Position-TecharearSTHomePositionZ {= 8850	DataType.Int	(SE = TecharearSTHomePositionZ=8850)}
        public const int TEACHAREA_TIPBOX1_HOMEX = 63;	//Gantry X Position-TecharearTB1HomePositionX {= 28765	DataType.Int	(SE = TecharearTB1HomePositionX=28765)}
        public const int TEACHAREA_TIPBOX1_HOMEY = 64;	//	Gantry Y Position-TecharearTB1HomePositionY {= 9710	DataType.Int	(SE = TecharearTB1HomePositionY=9710)}
        public const int TEACHAREA_TIPBOX1_DISTANCEFROMHOMEZ = 65;	//	Gantry Z Position-TecharearTB1HomePositionZ {= 13200	DataType.Int	(SE = TecharearTB1HomePositionZ=13200)}
        public const int TEACHAREA_TIPBOX2_HOMEX = 66;	//	Gantry X Position-TecharearTB2HomePositionX {= 28765	DataType.Int	(SE = TecharearTB2HomePositionX=28765)}
        public const int TEACHAREA_TIPBOX2_HOMEY = 67;	//	Gantry Y Position-TecharearTB2HomePositionY {= 9710	DataType.Int	(SE = TecharearTB2HomePositionY=9710)}
        public const int TEACHAREA_TIPBOX2_DISTANCEFROMHOMEZ = 68;	//	Gantry Z Position-TecharearTB2HomePositionZ {= 8500	DataType.Int	(SE = TecharearTB2HomePositionZ=8500)}
        public const int TEACHAREA_TIPBOX3_HOMEX = 69;	//	Gantry X Position-TecharearTB3HomePositionX {= 28765	DataType.Int	(SE = TecharearTB3HomePositionX=28765)}
        public const int TEACHAREA_TIPBOX3_HOMEY = 70;	//	Gantry Y Position-TecharearTB3HomePositionY {= 18815	DataType.Int	(SE = TecharearTB3HomePositionY=18815)}
        public const int TEACHAREA_TIPBOX3_DISTANCEFROMHOMEZ = 71;	//	Gantry Z Position-TecharearTB3HomePositionZ {= 13200	DataType.Int	(SE = TecharearTB3HomePositionZ=13200)}
        public const int TEACHAREA_TIPBOX4_HOMEX = 72;	//	Gantry X Position-TecharearTB4HomePositionX {= 28765	DataType.Int	(SE = TecharearTB4HomePositionX=28765)}
        public const int TEACHAREA_TIPBOX4_HOMEY = 73;	//	Gantry Y Position-TecharearTB4HomePositionY {= 18815	DataType.Int	(SE = TecharearTB4HomePositionY=18815)}
        public const int TEACHAREA_TIPBOX4_DISTANCEFROMHOMEZ = 74;	//	Gantry Z Position-TecharearTB4HomePositionZ {= 8500	DataType.Int	(SE = TecharearTB4HomePositionZ=8500)}
        public const int TEACHAREA_BEAD_AND_BUFFER_PLATE_HOMEX = 75;	//	Gantry X Position-TecharearBBPHomePositionX {= 9000	DataType.Int	(SE = TecharearBBPHomePositionX=9000)}
        public const int TEACHAREA_BEAD_AND_BUFFER_PLATE_HOMEY = 76;	//	Gantry Y Position-TecharearBBPHomePositionY {= 30350	DataType.Int	(SE = TecharearBBPHomePositionY=30350)}
        public const int TEACHAREA_BEAD_AND_BUFFER_PLATE_DISTANCEFROMHOMEZ = 77;	//	Gantry Z Position-TecharearBBPHomePositionZ {= 11000	DataType.Int	(SE = TecharearBBPHomePositionZ=11000)}
        public const int TEACHAREA_TIPS_WASTE_HOMEX = 78;	//	Gantry X Position-TecharearTWHomePositionX {= 31500	DataType.Int	(SE = TecharearTWHomePositionX=31500)}
        public const int TEACHAREA_TIPS_WASTE_HOMEY = 79;	//	Gantry Y Position-TecharearTWHomePositionY {= 22450	DataType.Int	(SE = TecharearTWHomePositionY=22450)}
        public const int TEACHAREA_TIPS_WASTE_DISTANCEFROMHOMEZ = 80;	//	Gantry Z Position-TecharearTWHomePositionZ {= 4500	DataType.Int	(SE = TecharearTWHomePositionZ=4500)}
        public const int TEACHAREA_LIQUID_WASTE_HOMEX = 81;	//	Gantry X Position-TecharearLWHomePositionX {= 19100	DataType.Int	(SE = TecharearLWHomePositionX=19100)}
        public const int TEACHAREA_LIQUID_WASTE_HOMEY = 82;	//	Gantry Y Position-TecharearLWHomePositionY {= 39980	DataType.Int	(SE = TecharearLWHomePositionY=39980)}
        public const int TEACHAREA_LIQUID_WASTE_DISTANCEFROMHOMEZ = 83;	//	Gantry Z Position-TecharearLWHomePositionZ {= 4300	DataType.Int	(SE = TecharearLWHomePositionZ=4300)}
        public const int TEACHAREA_ETHANOL_RESERVOIR_HOMEX = 84;	//	Gantry X Position-TecharearERHomePositionX {= 31500	DataType.Int	(SE = TecharearERHomePositionX=31500)}
        public const int TEACHAREA_ETHANOL_RESERVOIR_HOMEY = 85;	//	Gantry Y Position-TecharearERHomePositionY {= 39900	DataType.Int	(SE = TecharearERHomePositionY=39900)}
        public const int TEACHAREA_ETHANOL_RESERVOIR_DISTANCEFROMHOMEZ = 86;	//	Gantry Z Position-TecharearERHomePositionZ {= 4300	DataType.Int	(SE = TecharearERHomePositionZ=4300)}
        public const int TEACHAREA_HOT_TOP_HOMEX = 87;	//	Gantry X Position-TecharearHTHomePositionX {= 20600	DataType.Int	(SE = TecharearHTHomePositionX=20600)}
        public const int TEACHAREA_HOT_TOP_HOMEY = 88;	//	Gantry Y Position-TecharearHTHomePositionY {= 24000	DataType.Int	(SE = TecharearHTHomePositionY=24000)}
        public const int TEACHAREA_HOT_TOP_DISTANCEFROMHOMEZ = 89;	//	Gantry Z Position-TecharearHTHomePositionZ {= 12690	DataType.Int	(SE = TecharearHTHomePositionZ=12690)}
        public const int TEACHAREA_TIPS_DETECTION_HOMEX = 90;	//	Gantry X Position-TecharearTDHomePositionX {= 28200	DataType.Int	(SE = TecharearTDHomePositionX=28200)}
        public const int TEACHAREA_TIPS_DETECTION_HOMEY = 91;	//	Gantry Y Position-TecharearTDHomePositionY {= 9710	DataType.Int	(SE = TecharearTDHomePositionY=9710)}
        public const int TEACHAREA_TIPS_DETECTION_DISTANCEFROMHOMEZ = 92;	//	Gantry Z Position-TecharearTDHomePositionZ {= 10450	DataType.Int	(SE = TecharearTDHomePositionZ=10450)}
        public const int TEACHAREA_TUBE_HOLDER_HOMEX = 93;	//	Gantry X Position-TecharearTHHomePositionX {= 9190	DataType.Int	(SE = TecharearTHHomePositionX=9190)}
        public const int TEACHAREA_TUBE_HOLDER_HOMEY = 94;	//	Gantry Y Position-TecharearTHHomePositionY {= 43140	DataType.Int	(SE = TecharearTHHomePositionY=43140)}
        /// <summary>
        /// Last slot of the teaching block. The block ends at 95, although the region label allows
        /// up to 95.
        /// </summary>
        public const int TEACHAREA_TUBE_HOLDER_DISTANCEFROMHOMEZ = 95;

        #endregion

        #region Illegal Zone // 104-128

        /// <summary>
        /// Marks the start of the illegal zone block. Each zone takes six slots: start X, Y, Z,
        /// then end X, Y, Z.
        /// </summary>
        public const int ILLEGAL_ZONE_FIRST_INDEX = 104;
        /// <summary>
        /// Zone A starts at 105, and zone n starts at 105 + 6n. For example, zone D is n = 3,
        /// giving 123.
        /// </summary>
        public const int ZONE_A_START_X = 105;	//	Gantry Illegal Zone Start-IllegalZoneStartX {= 14800	DataType.Int	(SE = IllegalZoneStartX=14800)}
        public const int ZONE_A_START_Y = 106;	//	Gantry Illegal Zone Start-IllegalZoneStartY {= 15050	DataType.Int	(SE = IllegalZoneStartY=15050)}
        public const int ZONE_A_START_Z = 107;	//	Gantry Illegal Zone Start-IllegalZoneStartZ {= 11200	DataType.Int	(SE = IllegalZoneStartZ=11200)}
        public const int ZONE_A_END_X = 108;	//	Gantry Illegal Zone End-IllegalZoneEndX {= 17200	DataType.Int	(SE = IllegalZoneEndX=17200)}
        public const int ZONE_A_END_Y = 109;	//	Gantry Illegal Zone End-IllegalZoneEndY {= 18000	DataType.Int	(SE = IllegalZoneEndY=18000)}
        public const int ZONE_A_END_Z = 110;	//	Gantry Illegal Zone End-IllegalZoneEndZ {= 11900	DataType.Int	(SE = IllegalZoneEndZ=11900)}
        public const int ZONE_B_START_X = 111;	//	Gantry Illegal Zone 1-IllegalZoneStartX1 {= 19550	DataType.Int	(SE = IllegalZoneStartX1=19550)}
        public const int ZONE_B_START_Y = 112;	//	Gantry Illegal Zone 1-IllegalZoneStartY1 {= 15500	DataType.Int	(SE = IllegalZoneStartY1=15500)}
        public const int ZONE_B_START_Z = 113;	//	Gantry Illegal Zone 1-IllegalZoneStartZ1 {= 12500	DataType.Int	(SE = IllegalZoneStartZ1=12500)}
        public const int ZONE_B_END_X = 114;	//	Gantry Illegal Zone 1-IllegalZoneEndX1 {= 21950	DataType.Int	(SE = IllegalZoneEndX1=21950)}
        public const int ZONE_B_END_Y = 115;	//	Gantry Illegal Zone 1-IllegalZoneEndY1 {= 17500	DataType.Int	(SE = IllegalZoneEndY1=17500)}
        public const int ZONE_B_END_Z = 116;	//	Gantry Illegal Zone 1-IllegalZoneEndZ1 {= 13990	DataType.Int	(SE = IllegalZoneEndZ1=13990)}
        public const int ZONE_C_START_X = 117;	//	Gantry Illegal Zone 2-IllegalZoneStartX2 {= 12350	DataType.Int	(SE = IllegalZoneStartX2=12350)}
        public const int ZONE_C_START_Y = 118;	//	Gantry Illegal Zone 2-IllegalZoneStartY2 {= 15500	DataType.Int	(SE = IllegalZoneStartY2=15500)}
        public const int ZONE_C_START_Z = 119;	//	Gantry Illegal Zone 2-IllegalZoneStartZ2 {= 12500	DataType.Int	(SE = IllegalZoneStartZ2=12500)}
        public const int ZONE_C_END_X = 120;	//	Gantry Illegal Zone 2-IllegalZoneEndX2 {= 14750	DataType.Int	(SE = IllegalZoneEndX2=14750)}
        public const int ZONE_C_END_Y = 121;	//	Gantry Illegal Zone 2-IllegalZoneEndY2 {= 17500	DataType.Int	(SE = IllegalZoneEndY2=17500)}
        public const int ZONE_C_END_Z = 122;	//	Gantry Illegal Zone 2-IllegalZoneEndZ2 {= 13990	DataType.Int	(SE = IllegalZoneEndZ2=13990)}
        public const int ZONE_D_START_X = 123;	//	Gantry Illegal Zone 3-IllegalZoneStartX3 {= 18575	DataType.Int	(SE = IllegalZoneStartX3=18575)}
        public const int ZONE_D_START_Y = 124;	//	Gantry Illegal Zone 3-IllegalZoneStartY3 {= 17900	DataType.Int	(SE = IllegalZoneStartY3=17900)}
        public const int ZONE_D_START_Z = 125;	//	Gantry Illegal Zone 3-IllegalZoneStartZ3 {= 11100	DataType.Int	(SE = IllegalZoneStartZ3=11100)}
        public const int ZONE_D_END_X = 126;	//	Gantry Illegal Zone 3-IllegalZoneEndX3 {= 23400	DataType.Int	(SE = IllegalZoneEndX3=23400)}
        public const int ZONE_D_END_Y = 127;	//	Gantry Illegal Zone 3-IllegalZoneEndY3 {= 30470	DataType.Int	(SE = IllegalZoneEndY3=30470)}
        public const int ZONE_D_END_Z = 128;	//	Gantry Illegal Zone 3-IllegalZoneEndZ3 {= 17990	DataType.Int	(SE = IllegalZoneEndZ3=17990)}

        #endregion

        // Robotic status
        #region RobotStatus // 139-146

        public const int HSM_HOME_X = 139;	//	HSM X Home-HSMHomeX {= 2700	DataType.Int	(SE = HSMHomeX=2700)}
        /// <summary>
        /// The name says shaker but the note names a Y home. Keep the slot number as it stands.
        /// </summary>
        public const int HSM_HOME_SHAKER = 140;	//	HSM Y Home-HSMHomeY {= 2150	DataType.Int	(SE = HSMHomeY=2150)}
        public const int HSM_HOME_Z = 141;	//	HSM Z Home-HSMHomeZ {= 9500	DataType.Int	(SE = HSMHomeZ=9500)}
        public const int HSM_X_RESOLUTION = 142;	//HSM X Resolution {= 2870	DataType.Int	(SE = HSMXResolution=2870)}
        public const int HSM_Z_RESOLUTION = 143;	//	HSM Z Resolution {= 3056	DataType.Int	(SE = HSMZResolution=3056)}
        public const int HSM_TEACHING_COL_OFFSET = 144;	//	HSM Teaching Col Offset {= 7950	DataType.Int	(SE = HSMTeachingColOffset=7950)}
        public const int HSM_TEACHING_MAX_X_OFFSET = 145;	//	HSM Teaching Max Offset X {= 10	DataType.Int	(SE = HSMTeachingMaxOffsetX=10)}
        public const int HSM_TEACHING_MAX_Z_OFFSET = 146;	//	HSM Teaching Max Offset Z {= 30	DataType.Int	(SE = HSMTeachingMaxOffsetZ=30)}

        #endregion

        #region BJ Begins // 150- 
        /// <summary>
        /// Slot 154 is also assigned below in the camera graph block, so any change to either
        /// constant needs to consider the other.
        /// </summary>
        public const int SYSTEM_IGNORE_SAFETY_LOGIC = 154;	//Ignore Safety Logic {=0 or 1; default 1 ignore logic. Don't modify	DataType.Enum	(SE = IgnoreSafetyLogic=1)

        #region HSM teaching Camera Graph 150-209
        /// <summary>
        /// The camera graph slots come in slope and intercept pairs. The short small set sits at
        /// 150 to 163.
        /// </summary>
        public const int SHORT_SMALL_SLOPE_GRAPH_Y_SLOPE_vs_Y_INTERCEPT = 150;
        public const int SHORT_SMALL_INTERCEPT_GRAPH_Y_SLOPE_vs_Y_INTERCEPT = 151;
        public const int SHORT_SMALL_SLOPE_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT = 152;
        public const int SHORT_SMALL_INTERCEPT_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT = 153;
        public const int SHORT_SMALL_SLOPE_GRAPH_X_SLOPE_vs_X_INTERCEPT = 154;
        public const int SHORT_SMALL_INTERCEPT_GRAPH_X_SLOPE_vs_X_INTERCEPT = 155;
        public const int SHORT_SMALL_SLOPE_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL = 156;
        public const int SHORT_SMALL_INTERCEPT_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL = 157;
        public const int SHORT_SMALL_SLOPE_GRAPH_Y_LINE1 = 158;
        public const int SHORT_SMALL_INTERCEPT_GRAPH_Y_LINE1 = 159;
        public const int SHORT_SMALL_X_PIXEL_MINIMUM_BOUNDARY = 160;
        public const int SHORT_SMALL_Y_PIXEL_MINIMUM_BOUNDARY = 161;
        public const int SHORT_SMALL_X_PIXEL_MAXIMUM_BOUNDARY = 162;
        public const int SHORT_SMALL_Y_PIXEL_MAXIMUM_BOUNDARY = 163;


        /// <summary>
        /// The small set uses the same layout as the short small set, moved up by 20 to 170.
        /// </summary>
        public const int SMALL_SLOPE_GRAPH_Y_SLOPE_vs_Y_INTERCEPT = 170;
        public const int SMALL_INTERCEPT_GRAPH_Y_SLOPE_vs_Y_INTERCEPT = 171;
        public const int SMALL_SLOPE_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT = 172;
        public const int SMALL_INTERCEPT_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT = 173;
        public const int SMALL_SLOPE_GRAPH_X_SLOPE_vs_X_INTERCEPT = 174;
        public const int SMALL_INTERCEPT_GRAPH_X_SLOPE_vs_X_INTERCEPT = 175;
        public const int SMALL_SLOPE_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL = 176;
        public const int SMALL_INTERCEPT_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL = 177;
        public const int SMALL_SLOPE_GRAPH_Y_LINE1 = 178;
        public const int SMALL_INTERCEPT_GRAPH_Y_LINE1 = 179;
        public const int SMALL_X_PIXEL_MINIMUM_BOUNDARY = 180;
        public const int SMALL_Y_PIXEL_MINIMUM_BOUNDARY = 181;
        public const int SMALL_X_PIXEL_MAXIMUM_BOUNDARY = 182;
        public const int SMALL_Y_PIXEL_MAXIMUM_BOUNDARY = 183;
        public const int X_OFFSET_TIPS_LENGTH_TO_CAMERA_CENTER = 184;
        public const int Y_OFFSET_TIPS_LENGTH_TO_CAMERA_CENTER = 185;

        /// <summary>
        /// This set has three coefficients, A, B and C, for the Y physical graph, where the other
        /// sets have a slope and intercept pair. That shifts every entry after it by one.
        /// </summary>
        public const int SLOPE_GRAPH_Y_SLOPE_vs_Y_INTERCEPT = 186;
        public const int INTERCEPT_GRAPH_Y_SLOPE_vs_Y_INTERCEPT = 187;
        public const int COEFFICIENT_A_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT = 188;
        public const int COEFFICIENT_B_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT = 189;
        public const int COEFFICIENT_C_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT = 190;
        public const int SLOPE_GRAPH_X_SLOPE_vs_X_INTERCEPT = 191;
        public const int INTERCEPT_GRAPH_X_SLOPE_vs_X_INTERCEPT = 192;
        public const int SLOPE_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL = 193;
        public const int INTERCEPT_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL = 194;
        public const int SLOPE_GRAPH_Y_LINE1 = 195;
        public const int INTERCEPT_GRAPH_Y_LINE1 = 196;
        public const int X_OFFSET_TIPS_TO_CAMERA_CENTER = 197;
        public const int Y_OFFSET_TIPS_TO_CAMERA_CENTER = 198;

        public const int Z_CURRENT_LIMIT_THRESHOLD = 199;

        /// <summary>
        /// The outer small set repeats the first ten entries of the short small layout, starting at
        /// 200.
        /// </summary>
        public const int OUTER_SMALL_SLOPE_GRAPH_Y_SLOPE_vs_Y_INTERCEPT = 200;
        public const int OUTER_SMALL_INTERCEPT_GRAPH_Y_SLOPE_vs_Y_INTERCEPT = 201;
        public const int OUTER_SMALL_SLOPE_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT = 202;
        public const int OUTER_SMALL_INTERCEPT_GRAPH_Y_PHYSICAL_vs_Y_INTERCEPT = 203;
        public const int OUTER_SMALL_SLOPE_GRAPH_X_SLOPE_vs_X_INTERCEPT = 204;
        public const int OUTER_SMALL_INTERCEPT_GRAPH_X_SLOPE_vs_X_INTERCEPT = 205;
        public const int OUTER_SMALL_SLOPE_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL = 206;
        public const int OUTER_SMALL_INTERCEPT_GRAPH_X_PHYSICAL_vs_X_LINE1PIXEL = 207;
        public const int OUTER_SMALL_SLOPE_GRAPH_Y_LINE1 = 208;
        public const int OUTER_SMALL_INTERCEPT_GRAPH_Y_LINE1 = 209;

        #endregion

        public const int TIP_END_PIXEL_X = 210;
        public const int TIP_END_PIXEL_Y = 211;

        #region TeachingWorkspace Vert_Offsets 212-218
        /// <summary>
        /// One Z height offset per workspace, at 212 to 218, in the order listed.
        /// </summary>
        public const int THERMAL_CYCLER_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD = 212;
        public const int BUFFER_PLATE_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD = 213;
        public const int TIP_BOXES_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD = 214;
        public const int BEADS_AND_BUFFER_WITH_CALPLATE_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD = 215;
        public const int BEADS_AND_BUFFER_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD = 216;
        public const int REAGENT_PLATE_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD = 217;
        public const int TUBE_HOLDER_Z_HEIGHT_OFFSET_FROM_MAX_THRESHOLD = 218;
        #endregion

        // TeachingOffset 250-295
        #region TeachingOffset // 250-295
        public const int TEACH_OFFSET_FIRST_INDEX = 250;
        /// <summary>
        /// Mirrors the teaching area block exactly, plus 200. For example, slot 51 pairs with 251,
        /// so the two layouts have to change together.
        /// </summary>
        public const int TEACH_OFFSET_THERMAL_CYCLER_HOMEX = 251;	//Gantry X Position-TecharearTCHomePositionX {= 12800	DataType.Int	(SE = TecharearTCHomePositionX=12800)}
        public const int TEACH_OFFSET_THERMAL_CYCLER_HOMEY = 252;	//Gantry Y Position-TecharearTCHomePositionY {= 12700	DataType.Int	(SE = TecharearTCHomePositionY=12700)}
        public const int TEACH_OFFSET_THERMAL_CYCLER_DISTANCEFROMHOMEZ = 253;	//	Gantry Z Position-TecharearTCHomePositionZ {= 10250	DataType.Int	(SE = TecharearTCHomePositionZ=10250)}
        public const int TEACH_OFFSET_BUFFER_PLATE_HOMEX = 254;	//	Gantry X Position-TecharearBPHomePositionX {= 9500	DataType.Int	(SE = TecharearBPHomePositionX=9500)}
        public const int TEACH_OFFSET_BUFFER_PLATE_HOMEY = 255;	//	Gantry Y Position-TecharearBPHomePositionY {= 30650	DataType.Int	(SE = TecharearBPHomePositionY=30650)}
        public const int TEACH_OFFSET_BUFFER_PLATE_DISTANCEFROMHOMEZ = 256;	//	Gantry Z Position-TecharearBPHomePositionZ {= 10950	DataType.Int	(SE = TecharearBPHomePositionZ=10950)}
        public const int TEACH_OFFSET_REAGENT_PLATE_HOMEX = 257;	//	Gantry X Position-TecharearRPHomePositionX {= 9800	DataType.Int	(SE = TecharearRPHomePositionX=9800)}
        public const int TEACH_OFFSET_REAGENT_PLATE_HOMEY = 258;	//	Gantry Y Position-TecharearRPHomePositionY {= 35000	DataType.Int	(SE = TecharearRPHomePositionY=35000)}
        public const int TEACH_OFFSET_REAGENT_PLATE_DISTANCEFROMHOMEZ = 259;	//Gantry Z Position-TecharearRPHomePositionZ {= 14490	DataType.Int	(SE = TecharearRPHomePositionZ=14490)}
        public const int TEACH_OFFSET_STRIP_TUBE_HOMEX = 260;	//	Gantry X Position-TecharearSTHomePositionX {= 28200	DataType.Int	(SE = TecharearSTHomePositionX=28200)}
        public const int TEACH_OFFSET_STRIP_TUBE_HOMEY = 261;	//	Gantry Y Position-TecharearSTHomePositionY {= 35000	DataType.Int	(SE = TecharearSTHomePositionY=35000)}
        public const int TEACH_OFFSET_STRIP_TUBE_DISTANCEFROMHOMEZ = 262;	//	Gantry Z Position-TecharearSTHomePositionZ {= 8850	DataType.Int	(SE = TecharearSTHomePositionZ=8850)}
        public const int TEACH_OFFSET_TIPBOX1_HOMEX = 263;	//Gantry X Position-TecharearTB1HomePositionX {= 28765	DataType.Int	(SE = TecharearTB1HomePositionX=28765)}
        public const int TEACH_OFFSET_TIPBOX1_HOMEY = 264;	//	Gantry Y Position-TecharearTB1HomePositionY {= 9710	DataType.Int	(SE = TecharearTB1HomePositionY=9710)}
        public const int TEACH_OFFSET_TIPBOX1_DISTANCEFROMHOMEZ = 265;	//	Gantry Z Position-TecharearTB1HomePositionZ {= 13200	DataType.Int	(SE = TecharearTB1HomePositionZ=13200)}
        public const int TEACH_OFFSET_TIPBOX2_HOMEX = 266;	//	Gantry X Position-TecharearTB2HomePositionX {= 28765	DataType.Int	(SE = TecharearTB2HomePositionX=28765)}
        public const int TEACH_OFFSET_TIPBOX2_HOMEY = 267;	//	Gantry Y Position-TecharearTB2HomePositionY {= 9710	DataType.Int	(SE = TecharearTB2HomePositionY=9710)}
        public const int TEACH_OFFSET_TIPBOX2_DISTANCEFROMHOMEZ = 268;	//	Gantry Z Position-TecharearTB2HomePositionZ {= 8500	DataType.Int	(SE = TecharearTB2HomePositionZ=8500)}
        public const int TEACH_OFFSET_TIPBOX3_HOMEX = 269;	//	Gantry X Position-TecharearTB3HomePositionX {= 28765	DataType.Int	(SE = TecharearTB3HomePositionX=28765)}
        public const int TEACH_OFFSET_TIPBOX3_HOMEY = 270;	//	Gantry Y Position-TecharearTB3HomePositionY {= 18815	DataType.Int	(SE = TecharearTB3HomePositionY=18815)}
        public const int TEACH_OFFSET_TIPBOX3_DISTANCEFROMHOMEZ = 271;	//	Gantry Z Position-TecharearTB3HomePositionZ {= 13200	DataType.Int	(SE = TecharearTB3HomePositionZ=13200)}
        public const int TEACH_OFFSET_TIPBOX4_HOMEX = 272;	//	Gantry X Position-TecharearTB4HomePositionX {= 28765	DataType.Int	(SE = TecharearTB4HomePositionX=28765)}
        public const int TEACH_OFFSET_TIPBOX4_HOMEY = 273;	//	Gantry Y Position-TecharearTB4HomePositionY {= 18815	DataType.Int	(SE = TecharearTB4HomePositionY=18815)}
        public const int TEACH_OFFSET_TIPBOX4_DISTANCEFROMHOMEZ = 274;	//	Gantry Z Position-TecharearTB4HomePositionZ {= 8500	DataType.Int	(SE = TecharearTB4HomePositionZ=8500)}
        public const int TEACH_OFFSET_BEAD_AND_BUFFER_PLATE_HOMEX = 275;	//	Gantry X Position-TecharearBBPHomePositionX {= 9000	DataType.Int	(SE = TecharearBBPHomePositionX=9000)}
        public const int TEACH_OFFSET_BEAD_AND_BUFFER_PLATE_HOMEY = 276;	//	Gantry Y Position-TecharearBBPHomePositionY {= 30350	DataType.Int	(SE = TecharearBBPHomePositionY=30350)}
        public const int TEACH_OFFSET_BEAD_AND_BUFFER_PLATE_DISTANCEFROMHOMEZ = 277;	//	Gantry Z Position-TecharearBBPHomePositionZ {= 11000	DataType.Int	(SE = TecharearBBPHomePositionZ=11000)}
        public const int TEACH_OFFSET_TIPS_WASTE_HOMEX = 278;	//	Gantry X Position-TecharearTWHomePositionX {= 31500	DataType.Int	(SE = TecharearTWHomePositionX=31500)}
        public const int TEACH_OFFSET_TIPS_WASTE_HOMEY = 279;	//	Gantry Y Position-TecharearTWHomePositionY {= 22450	DataType.Int	(SE = TecharearTWHomePositionY=22450)}
        public const int TEACH_OFFSET_TIPS_WASTE_DISTANCEFROMHOMEZ = 280;	//	Gantry Z Position-TecharearTWHomePositionZ {= 4500	DataType.Int	(SE = TecharearTWHomePositionZ=4500)}
        public const int TEACH_OFFSET_LIQUID_WASTE_HOMEX = 281;	//	Gantry X Position-TecharearLWHomePositionX {= 19100	DataType.Int	(SE = TecharearLWHomePositionX=19100)}
        public const int TEACH_OFFSET_LIQUID_WASTE_HOMEY = 282;	//	Gantry Y Position-TecharearLWHomePositionY {= 39980	DataType.Int	(SE = TecharearLWHomePositionY=39980)}
        public const int TEACH_OFFSET_LIQUID_WASTE_DISTANCEFROMHOMEZ = 283;	//	Gantry Z Position-TecharearLWHomePositionZ {= 4300	DataType.Int	(SE = TecharearLWHomePositionZ=4300)}
        public const int TEACH_OFFSET_ETHANOL_RESERVOIR_HOMEX = 284;	//	Gantry X Position-TecharearERHomePositionX {= 31500	DataType.Int	(SE = TecharearERHomePositionX=31500)}
        public const int TEACH_OFFSET_ETHANOL_RESERVOIR_HOMEY = 285;	//	Gantry Y Position-TecharearERHomePositionY {= 39900	DataType.Int	(SE = TecharearERHomePositionY=39900)}
        public const int TEACH_OFFSET_ETHANOL_RESERVOIR_DISTANCEFROMHOMEZ = 286;	//	Gantry Z Position-TecharearERHomePositionZ {= 4300	DataType.Int	(SE = TecharearERHomePositionZ=4300)}
        public const int TEACH_OFFSET_HOT_TOP_HOMEX = 287;	//	Gantry X Position-TecharearHTHomePositionX {= 20600	DataType.Int	(SE = TecharearHTHomePositionX=20600)}
        public const int TEACH_OFFSET_HOT_TOP_HOMEY = 288;	//	Gantry Y Position-TecharearHTHomePositionY {= 24000	DataType.Int	(SE = TecharearHTHomePositionY=24000)}
        public const int TEACH_OFFSET_HOT_TOP_DISTANCEFROMHOMEZ = 289;	//	Gantry Z Position-TecharearHTHomePositionZ {= 12690	DataType.Int	(SE = TecharearHTHomePositionZ=12690)}
        public const int TEACH_OFFSET_TIPS_DETECTION_HOMEX = 290;	//	Gantry X Position-TecharearTDHomePositionX {= 28200	DataType.Int	(SE = TecharearTDHomePositionX=28200)}
        public const int TEACH_OFFSET_TIPS_DETECTION_HOMEY = 291;	//	Gantry Y Position-TecharearTDHomePositionY {= 9710	DataType.Int	(SE = TecharearTDHomePositionY=9710)}
        public const int TEACH_OFFSET_TIPS_DETECTION_DISTANCEFROMHOMEZ = 292;	//	Gantry Z Position-TecharearTDHomePositionZ {= 10450	DataType.Int	(SE = TecharearTDHomePositionZ=10450)}
        public const int TEACH_OFFSET_TUBE_HOLDER_HOMEX = 293;	//	Gantry X Position-TecharearTHHomePositionX {= 9190	DataType.Int	(SE = TecharearTHHomePositionX=9190)}
        public const int TEACH_OFFSET_TUBE_HOLDER_HOMEY = 294;	//	Gantry Y Position-TecharearTHHomePositionY {= 43140	DataType.Int	(SE = TecharearTHHomePositionY=43140)}
        public const int TEACH_OFFSET_TUBE_HOLDER_DISTANCEFROMHOMEZ = 295;

        #endregion

        #region modulePartNumber in BJ // 300-306
        /// <summary>
        /// Part number slots for the replaceable modules run 300 to 306.
        /// </summary>
        public const int WASTE_BIN_HOLDER = 300;
        public const int PIPETTE_BARREL = 301;
        public const int RUBBER_SEAL = 302;
        public const int BARCODE_SCANNER_COVER = 303;
        public const int CHILLER_DRAINAGE_PURGING = 304;
        public const int DECK_BARCODE = 305;
        public const int LED_COVER = 306;
        #endregion


        #region unknown Parameters in KEVIN   // 330-331
        /// <summary>
        /// Device version and serial number are kept at 330 and 331.
        /// </summary>
        public const int INSTRUMENT_DEVICE_VERSION = 330;
        public const int INSTRUMENT_SERIAL_NUMBER = 331;
        #endregion

        #region unknown Parameters in KEVIN    // New to KC 399
        /// <summary>
        /// Must stay the highest slot index. Any new slot has to go below 399.
        /// </summary>
        public const int LAYOUT_VERSION = 399;
        /**
         * THIS MUST BE NEVER MODIFIED
         * last index number must always refer to the layout version
         */
        #endregion

        #endregion
    }
}
