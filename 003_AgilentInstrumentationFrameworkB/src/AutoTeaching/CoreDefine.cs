/*
 * Gives names to gantry EEPROM teach-point slots, one per deck station and axis, so callers can
 * read or write a station's stored coordinates. Each constant is only an alias of an `Eeprom` slot
 * constant, and the station names here do not match the `Eeprom` names they alias. For example,
 * `MAGNET` takes the bead and buffer plate slot, `READER` the tube holder slot and `HOME_POSITION`
 * the hot top slot. The three nested classes use the same member names, so the X, Y and Z slots of
 * one station are reached by the same name in each class. Because the members are `const`, the
 * slot numbers are copied into each caller when it is compiled.
 */
using Agilent.Exquisitor.Compact.BlueJay;

namespace Agilent.Instrumentation.Framework.Bluejay.AutoTeaching
{
    /// <summary>
    /// Fixed module addresses the application writes to.
    /// </summary>
    public static class CoreDefine
    {
        /// <summary>
        /// Gantry EEPROM teach point slots per deck station, taken from the teach-area block of
        /// 001 Eeprom (slots 51 to 95); the module reads the teach points back from the same slots.
        /// </summary>
        public static class EEPROM
        {
            /// <summary>
            /// Home X slot of each station.
            /// </summary>
            public static class DeckStationXOffset
            {
                /// <summary>
                /// Read each member by the slot it aliases, not by its name alone: `PLATE_E` and
                /// `PLATE_F` are the first and second tip box slots, and `TIPBOX3` is the third.
                /// </summary>
                public const int MAGNET = Eeprom.TEACHAREA_BEAD_AND_BUFFER_PLATE_HOMEX;
                public const int PLATE_B = Eeprom.TEACHAREA_BUFFER_PLATE_HOMEX;
                public const int PLATE_C = Eeprom.TEACHAREA_REAGENT_PLATE_HOMEX;
                public const int PLATE_D = Eeprom.TEACHAREA_ETHANOL_RESERVOIR_HOMEX;
                public const int PLATE_E = Eeprom.TEACHAREA_TIPBOX1_HOMEX;
                public const int PLATE_F = Eeprom.TEACHAREA_TIPBOX2_HOMEX;
                /// <summary>
                /// `PLATEF_OFFSET` holds the fourth tip box X slot. It is a separate slot from
                /// `PLATE_F`, which holds the second tip box.
                /// </summary>
                public const int PLATEF_OFFSET = Eeprom.TEACHAREA_TIPBOX4_HOMEX;
                public const int WASTE_BIN = Eeprom.TEACHAREA_LIQUID_WASTE_HOMEX;
                public const int READER = Eeprom.TEACHAREA_TUBE_HOLDER_HOMEX;
                public const int TIPBOX3 = Eeprom.TEACHAREA_TIPBOX3_HOMEX;
                public const int TIP_STRIP = Eeprom.TEACHAREA_STRIP_TUBE_HOMEX;
                public const int PCR_STATION = Eeprom.TEACHAREA_THERMAL_CYCLER_HOMEX;
                public const int TIP_WASTE = Eeprom.TEACHAREA_TIPS_WASTE_HOMEX;
                /// <summary>
                /// `HOME_POSITION` aliases the hot top X slot.
                /// </summary>
                public const int HOME_POSITION = Eeprom.TEACHAREA_HOT_TOP_HOMEX;
            }

            /// <summary>
            /// Home Y slot of each station.
            /// </summary>
            public static class DeckStationYOffset
            {
                /// <summary>
                /// Keep each Y member on the same station as the X member of the same name, so that
                /// a name used for a station's X slot also finds its Y slot.
                /// </summary>
                public const int MAGNET = Eeprom.TEACHAREA_BEAD_AND_BUFFER_PLATE_HOMEY;
                public const int PLATE_B = Eeprom.TEACHAREA_BUFFER_PLATE_HOMEY;
                public const int PLATE_C = Eeprom.TEACHAREA_REAGENT_PLATE_HOMEY;
                public const int PLATE_D = Eeprom.TEACHAREA_ETHANOL_RESERVOIR_HOMEY;
                public const int PLATE_E = Eeprom.TEACHAREA_TIPBOX1_HOMEY;
                public const int PLATE_F = Eeprom.TEACHAREA_TIPBOX2_HOMEY;
                public const int PLATEF_OFFSET = Eeprom.TEACHAREA_TIPBOX4_HOMEY;
                public const int WASTE_BIN = Eeprom.TEACHAREA_LIQUID_WASTE_HOMEY;
                public const int READER = Eeprom.TEACHAREA_TUBE_HOLDER_HOMEY;
                public const int TIPBOX3 = Eeprom.TEACHAREA_TIPBOX3_HOMEY;
                public const int TIP_STRIP = Eeprom.TEACHAREA_STRIP_TUBE_HOMEY;
                public const int PCR_STATION = Eeprom.TEACHAREA_THERMAL_CYCLER_HOMEY;
                public const int TIP_WASTE = Eeprom.TEACHAREA_TIPS_WASTE_HOMEY;
                public const int HOME_POSITION = Eeprom.TEACHAREA_HOT_TOP_HOMEY;
            }

            /// <summary>
            /// Distance-from-home Z slot of each station.
            /// </summary>
            public static class DeckStationZOffset
            {
                /// <summary>
                /// The Z slots hold the distance from home, not a home value. They are matched by
                /// name with the X and Y members above.
                /// </summary>
                public const int MAGNET = Eeprom.TEACHAREA_BEAD_AND_BUFFER_PLATE_DISTANCEFROMHOMEZ;
                public const int PLATE_B = Eeprom.TEACHAREA_BUFFER_PLATE_DISTANCEFROMHOMEZ;
                public const int PLATE_C = Eeprom.TEACHAREA_REAGENT_PLATE_DISTANCEFROMHOMEZ;
                public const int PLATE_D = Eeprom.TEACHAREA_ETHANOL_RESERVOIR_DISTANCEFROMHOMEZ;
                public const int PLATE_E = Eeprom.TEACHAREA_TIPBOX1_DISTANCEFROMHOMEZ;
                public const int PLATE_F = Eeprom.TEACHAREA_TIPBOX2_DISTANCEFROMHOMEZ;
                /// <summary>
                /// As in X and Y, `PLATEF_OFFSET` here is the fourth tip box Z slot.
                /// </summary>
                public const int PLATEF_OFFSET = Eeprom.TEACHAREA_TIPBOX4_DISTANCEFROMHOMEZ;
                public const int WASTE_BIN = Eeprom.TEACHAREA_LIQUID_WASTE_DISTANCEFROMHOMEZ;
                public const int READER = Eeprom.TEACHAREA_TUBE_HOLDER_DISTANCEFROMHOMEZ;
                public const int TIPBOX3 = Eeprom.TEACHAREA_TIPBOX3_DISTANCEFROMHOMEZ;
                public const int TIP_STRIP = Eeprom.TEACHAREA_STRIP_TUBE_DISTANCEFROMHOMEZ;
                public const int PCR_STATION = Eeprom.TEACHAREA_THERMAL_CYCLER_DISTANCEFROMHOMEZ;
                public const int TIP_WASTE = Eeprom.TEACHAREA_TIPS_WASTE_DISTANCEFROMHOMEZ;
                /// <summary>
                /// `HOME_POSITION` aliases the hot top Z slot.
                /// </summary>
                public const int HOME_POSITION = Eeprom.TEACHAREA_HOT_TOP_DISTANCEFROMHOMEZ;
            }
        }
    }
}
