using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette
{
    /// <summary>
    /// On UV Light operation.
    /// </summary>
    public class OnUVLight : Operation
    {
        /// <summary>
        /// This field holds the value last written through Density; Density clamps it against
        /// the duty-cycle bounds that are current when it is read.
        /// </summary>
        private float m_density;

        /// <summary>
        /// Gets or sets MinDutyCycle
        /// </summary>
        public float MinDutyCycle { get; set; }

        /// <summary>
        /// Gets or sets MaxDutyCycle
        /// </summary>
        public float MaxDutyCycle { get; set; }

        /// <summary>
        /// MinDutyCycle and MaxDutyCycle start at 0, so until they are set any Density is clamped
        /// against 0..0.
        /// </summary>
        public OnUVLight()
        {
            m_name = "On UV Light";
            Module = ModuleName.PIPETTE;
        }

        /// <summary>
        /// Gets or sets density
        /// </summary>
        [XmlAttribute]
        public float Density
        {
            get { return Util.GetValidValueInRange(m_density, MinDutyCycle, MaxDutyCycle); }
            // The bounds are read when Density is read, so the stored value is clamped against
            // the current MinDutyCycle and MaxDutyCycle regardless of deserialization order.
            set { m_density = value; }
        }
   }
}
