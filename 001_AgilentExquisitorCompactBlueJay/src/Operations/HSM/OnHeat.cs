/*
 * HSM heater-on step with its own unsigned Duration and a temperature routed through
 * Util.GetValidValueInRange with bounds 45 and 75 before it reaches the base TemperatureOperation.
 */
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.HSM
{
    public class OnHeat : TemperatureOperation
    {
        public OnHeat() : base()
        {
            m_name = "On Heater";
            this.Module = "HSM";
            m_description = "Turn on heater";
        }

        [XmlAttribute]
        public uint Duration { get; set; }

        [XmlAttribute]
        public override float Temperature 
        {
            get { return base.Temperature; }
            set { base.Temperature = Util.GetValidValueInRange(value, 45, 75); }
        }
    }
}
