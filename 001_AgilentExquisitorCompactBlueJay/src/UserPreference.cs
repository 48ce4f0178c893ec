/*
 * Holds user-adjustable run settings, such as safety overrides, tip-detection retries, hot-top
 * temperatures and auto-teach Z current steps, with defaults filled in by the constructor. Because
 * XmlSerializer calls the parameterless constructor before reading, any setting absent from a
 * saved file keeps its default here. Only Version is an XML attribute; every other property is
 * written as a child element.
 */
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class UserPreference
    {
        public UserPreference()
        {
            TravelPathEnable = true;
            // Same value as CANFlags.TIPS_SENSE_DEFAULT_RETRY.
            TipsDetectionRetry = 2;
            IgnoreSafetyLogic = false;
            IgnoreMainDoor = false;
            SystemCANLogsRetrieve = true;
            // 105 is also the upper bound SetThermalLidTemp accepts for lid temperature.
            ZoneAHotTopTemperature = 105;
            ZoneBHotTopTemperature = 105;
            ForceSensingEnabled = true;
            ScatterTipsWasteEnabled = true;
            // Same value as CANFlags.TIPS_SENSE_LOCATION_DEFAULT_RETRY.
            TipsSenseLocationMaxRetry = 20;
            AutoTeachZCurrentStart = 1000;
            AutoTeachZCurrentIncrement = 20;
            AutoTeachZCurrentDecrement = 100;
            ManualTeachOffsetVerifyEnabled = true;
            ManualTeachOffsetMaxXDifference = 2;
            ManualTeachOffsetMaxYDifference = 2;
            ManualTeachOffsetMaxZDifference = 2;
            LogPCRTemperatureAtRemoteCAN = false;
            Version = "1.0.1808.2001";
        }
        public bool TravelPathEnable { get; set; }
        public int TipsDetectionRetry { get; set; }
        public bool IgnoreSafetyLogic { get; set; }
        public bool IgnoreMainDoor { get; set; }
        public bool SystemCANLogsRetrieve { get; set; }
        public float ZoneAHotTopTemperature { get; set; }
        public float ZoneBHotTopTemperature { get; set; }
        public bool ForceSensingEnabled { get; set; }
        public bool ScatterTipsWasteEnabled { get; set; }
        public int TipsSenseLocationMaxRetry { get; set; }
        public int AutoTeachZCurrentStart { get; set; }
        public int AutoTeachZCurrentIncrement { get; set; }
        public int AutoTeachZCurrentDecrement { get; set; }
        public bool ManualTeachOffsetVerifyEnabled { get; set; }
        public float ManualTeachOffsetMaxXDifference { get; set; }
        public float ManualTeachOffsetMaxYDifference { get; set; }
        public float ManualTeachOffsetMaxZDifference { get; set; }
        public bool LogPCRTemperatureAtRemoteCAN { get; set; }

        [XmlAttribute]
        public string Version { get; set; }
    }
}
