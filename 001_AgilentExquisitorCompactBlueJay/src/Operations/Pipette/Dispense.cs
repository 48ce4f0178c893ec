/*
 * Pipette dispense step adding an EmptyTips flag and a blowout volume, which passes through
 * Util.GetValidValueInRange with bounds 0 and 200; both are XML attributes.
 */
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette
{
    public class Dispense : TipsVolumeOperation
    {
        private float m_blowOutVolume;

        [XmlAttribute]
        public bool EmptyTips { get; set; }

        [XmlAttribute]
        public float BlowOutVolume
        {
            get { return m_blowOutVolume; }
            set { m_blowOutVolume = Util.GetValidValueInRange(value, 0, 200); }
        }

        public Dispense()
        {
            m_name = "Dispense";
        }
    }
}
