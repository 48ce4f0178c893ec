/*
 * Sets the PCR hot-top lid temperature, held through the range helper at 30 to 105, along with a
 * HotTopState and a thermal-block threshold bounded 10 to 50.
 */
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;


namespace Agilent.Exquisitor.Compact.BlueJay.Operations.ThermalCycler
{
    public class SetThermalLidTemp : TemperatureOperation
    {
        /// <summary>
        /// Starts at 30 by direct assignment, bypassing the range setter; 30 lies inside 10 to 50.
        /// </summary>
        private float m_thermalBlockThreshold = 30;
        public SetThermalLidTemp()
        {
            m_name = "Set Thermal Lid Temp";
            this.Module = "PCR";
        }

        [XmlAttribute]
        public HotTopState HotTopState { get; set; }

        [XmlAttribute]
        public override float Temperature
        {
            get { return base.Temperature; }
            set { base.Temperature = Util.GetValidValueInRange(value, 30, 105); }
        }

        [XmlAttribute]
        public float ThermalBlockThreshold
        {
            get { return m_thermalBlockThreshold; }
            set { m_thermalBlockThreshold = Util.GetValidValueInRange(value, 10, 50); }
        }
    }
}
