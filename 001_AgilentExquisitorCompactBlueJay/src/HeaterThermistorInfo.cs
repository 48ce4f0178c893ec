using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Heater thermistor info
    /// </summary>
    public class HeaterThermistorInfo
    {
        /// <summary>
        /// Initial HeaterThermistorInfo instance
        /// </summary>
        /// <param name="thermistor1">Thermistor 1 value</param>
        /// <param name="thermistor2">Thermistor 2 value</param>
        public HeaterThermistorInfo(double thermistor1, double thermistor2)
        {
            // Both readings are fixed at construction, because the property setters are private.
            Thermistor1Temperature = thermistor1;
            Thermistor2Temperature = thermistor2;
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating thermistor value1
        /// </summary>
        public double Thermistor1Temperature { get; private set; }

        /// <summary>
        /// Gets a value indicating thermistor value2
        /// </summary>
        public double Thermistor2Temperature { get; private set; }
        #endregion
    }
}
