/*
 * Pipette aspirate step adding pre- and post-aspirate volumes to the tip-volume operation; both
 * setters route through Util.GetValidValueInRange with bounds 0 and 200 before storing.
 */
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette
{
    public class Aspirate : TipsVolumeOperation
    {
        private float m_preAspirateVolume;
        private float m_postAspirateVolume;

        [XmlAttribute]
        public float PreAspirateVolume
        {
            get { return m_preAspirateVolume; }
            set { m_preAspirateVolume = Util.GetValidValueInRange(value, 0, 200); }
        }

        [XmlAttribute]
        public float PostAspirateVolume
        {
            get { return m_postAspirateVolume; }
            set { m_postAspirateVolume = Util.GetValidValueInRange(value, 0, 200); }
        }

        public Aspirate()
        {
            // Only the name is set in this constructor; no Module is assigned here, unlike Home.
            m_name = "Aspirate";
        }
    }
}
