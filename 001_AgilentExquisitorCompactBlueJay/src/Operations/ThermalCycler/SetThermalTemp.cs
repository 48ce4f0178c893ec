using Agilent.Exquisitor.Compact.Infrastructure;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.ThermalCycler
{
    /// <summary>
    /// Set thermal temperature operation
    /// </summary>
    public class SetThermalTemp : TemperatureOperation
    {
        /// <summary>
        /// Initial SetThermalTemp instance
        /// </summary>
        public SetThermalTemp()
            :base()
        {
            m_name = "Set Thermal Temp";
            // The range is clamped here, but the 0.25 °C resolution described in the remarks is
            // not enforced by this setter.
            Module = ModuleName.THERMAL_CYCLER;
        }

        #region Properties

        /// <summary>
        /// Gets zone
        /// </summary>
        [XmlAttribute]
        public ThermalZone Zone { get; set; }

        /// <summary>
        /// Gets or sets the value of the temperature in Celsius to set the Thermal Cycler to.
        /// <remarks>The temperature value must be in 0.25 resolution increments,
        /// meaning the value can only have the decimal equal to 0.00, 0.25, 0.50, or 0.75</remarks>
        /// </summary>
        [XmlAttribute]
        public override float Temperature
        {
            get { return base.Temperature; }
            set
            {
                // The value is clamped into 4..99 °C, so 2.0 is stored as 4.0 and 120 is stored as
                // 99. It is not rounded to a 0.25 step.
                base.Temperature = Util.GetValidValueInRange(value, MinTemperature, MaxTemperature);
            }
        }

        /// <summary>
        /// Gets or sets Minimum value for Temperature
        /// </summary> 
        [XmlIgnore]
        public float MinTemperature { get { return 4.0f;} }

        /// <summary>
        /// Gets or sets Maximum value for Temperature
        /// </summary>
        [XmlIgnore]
        public float MaxTemperature { get { return 99.0f; } }

        #endregion
    }
}
