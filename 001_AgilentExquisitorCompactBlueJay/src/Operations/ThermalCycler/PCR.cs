/*
 * Describes a thermal-cycler run step in the PCR module: a profile file name, a zone, an optional
 * cycle override clamped to 1 through 255, a sample type and a profile type. The profile type is
 * stored as a string for XML and translated into the ThermalProfileType enum each time that string
 * is set, so the enum is only ever assigned from there.
 */
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.ThermalCycler
{
    public class PCR : Operation
    {
        private int m_customCycles;
        private string m_thermalProfileTypeString;
        private string m_sampleType;

        public PCR()
        {
            m_name = "PCR";
            this.Module = "PCR";
        }

        [XmlAttribute]
        public string PCRFile { get; set; }

        [XmlAttribute]
        public ThermalZone Zone { get; set; }

        [XmlAttribute]
        public bool UseCustomCycles { get; set; }

        [XmlAttribute]
        public int CustomCycles
        {
            get { return m_customCycles; }
            set
            {
                // Out-of-range counts are pulled to the nearest bound rather than rejected: 0 or
                // -5 becomes 1, 300 becomes 255, and 42 stays 42.
                if (value < 1)
                {
                    m_customCycles = 1;
                }
                else if (value > 255)
                {
                    m_customCycles = 255;
                }
                else
                {
                    m_customCycles = value;
                }
            }
        }

        /// <summary>
        /// Has no XmlAttribute, so XmlSerializer writes it as a child element instead.
        /// </summary>
        public string SampleType
        {
            get { return m_sampleType; }
            set { m_sampleType = value; }
        }

        [XmlIgnore]
        public ThermalProfileType ThermalProfileType { get; private set; }

        [XmlAttribute]
        public string ThermalProfileTypeString
        {
            get
            {
                return m_thermalProfileTypeString;
            }
            set
            {
                m_thermalProfileTypeString = value;
                // Matching is exact and case-sensitive; null, "precapture" or any other unmatched
                // text falls to None, while the raw string is still kept and written back
                // unchanged.
                switch (m_thermalProfileTypeString)
                {
                    case "None":
                        ThermalProfileType = ThermalProfileType.None;
                        break;
                    case "PreCapture":
                        ThermalProfileType = ThermalProfileType.PreCapture;
                        break;
                    case "PostCapture":
                        ThermalProfileType = ThermalProfileType.PostCapture;
                        break;
                    default:
                        ThermalProfileType = ThermalProfileType.None;
                        break;
                }
            }
        }
    }
}
