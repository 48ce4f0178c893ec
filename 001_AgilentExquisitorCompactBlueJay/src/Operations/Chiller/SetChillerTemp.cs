/*
 * Chiller temperature step for module CHILLER_1; the overridden Temperature setter sends each
 * value through Util.GetValidValueInRange with bounds 4 and 12 before storing it in the base.
 */
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Chiller
{
    public class SetChillerTemp : TemperatureOperation
    {
        public SetChillerTemp()
        {
            m_name = "Set Chiller Temp";
            this.Module = "CHILLER_1";
        }

        [XmlAttribute]
        public override float Temperature
        {
            get { return base.Temperature; }
            set { base.Temperature = Util.GetValidValueInRange(value, 4, 12); }
        }
    }
}
