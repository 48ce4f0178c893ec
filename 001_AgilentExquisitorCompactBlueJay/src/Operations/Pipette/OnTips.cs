/*
 * Tips-on step carrying four XML-attribute settings for tip detection and use of the current X
 * location; unlike the volume steps, none of these setters applies a range check.
 */
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette
{
    public class OnTips : TipsOperation
    {
        public OnTips()
        {
            m_name = "On Tips";
        }

        [XmlAttribute]
        public bool IsEnableTipsDetection { get; set; }

        [XmlAttribute]
        public bool UseCurrentXLocation { get; set; }

        [XmlAttribute]
        public int TipsDetectionDuration { get; set; }

        [XmlAttribute]
        public int RetryTipsDetection { get; set; }
    }
}
