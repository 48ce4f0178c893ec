/*
 * Pipette mix step that adds a cycle count, aspirate and dispense heights above the well bottom, a
 * pre-aspirate volume and a blowout volume to the tip-volume operation. Every setter passes
 * through Util.GetValidValueInRange with fixed bounds before storing.
 */
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette
{
    public class Mix : TipsVolumeOperation
    {
        private float m_preAspirateVolume;
        private ushort m_cycle;
        private float m_distanceFromWellBottomAspirate;
        private float m_distanceFromWellBottomDispense;
        private float m_blowoutVolume;

        [XmlAttribute]
        public ushort Cycle
        {
            get { return m_cycle; }
            // Bounds are 1 to 100, and the result is kept in a ushort field.
            set { m_cycle = Util.GetValidValueInRange(value, 1, 100); }
        }

        [XmlAttribute]
        public float DistanceFromWellBottomAspirate
        {
            get { return m_distanceFromWellBottomAspirate; }
            // The aspirate and dispense heights share the same 0 to 20 bounds but are stored
            // separately.
            set { m_distanceFromWellBottomAspirate = Util.GetValidValueInRange(value, 0, 20); }
        }

        [XmlAttribute]
        public float DistanceFromWellBottomDispense
        {
            get { return m_distanceFromWellBottomDispense; }
            set { m_distanceFromWellBottomDispense = Util.GetValidValueInRange(value, 0, 20); }
        }

        [XmlAttribute]
        public float PreAspirateVolume
        {
            get { return m_preAspirateVolume; }
            set { m_preAspirateVolume = Util.GetValidValueInRange(value, 0, 200); }
        }

        [XmlAttribute]
        public float BlowoutVolume
        {
            get { return m_blowoutVolume; }
            // Uses the same 0 to 200 bounds as the Dispense blowout volume.
            set { m_blowoutVolume = Util.GetValidValueInRange(value, 0, 200); }
        }

        public Mix()
        {
            m_name = "Mix";
        }
    }
}
