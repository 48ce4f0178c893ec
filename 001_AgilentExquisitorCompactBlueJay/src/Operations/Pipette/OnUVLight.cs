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
        /// This field is only written through Density, which clamps the value against the
        /// duty-cycle bounds that are current at that moment.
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
            get { return m_density; }
            // The bounds are read when Density is set. Changing MinDutyCycle or MaxDutyCycle
            // afterwards does not re-clamp the stored value, and the order in which XML attributes
            // are deserialized decides which bounds apply.
            set { m_density = Util.GetValidValueInRange(value, MinDutyCycle, MaxDutyCycle); }
        }
   }
}
