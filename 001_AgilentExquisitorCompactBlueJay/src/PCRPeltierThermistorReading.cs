namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Peltier thermistor readings. Thermistors 1 and 2 belong to zone A, and 3 and 4 to zone B.
    /// </summary>
    public class PCRPeltierThermistorReading
    {
        // Zone A
        public double Thermistor1 { get; set; }

        // Zone A
        public double Thermistor2 { get; set; }

        // Zone B
        public double Thermistor3 { get; set; }

        // Zone B
        public double Thermistor4 { get; set; }
    }
}
