namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Zone B thermistor readings, including hot top and heat sink.
    /// </summary>
    public class PCRPeltierHotTopHeatSinkThermistorReading
    {
        // Zone B
        public double Thermistor5 { get; set; }

        // Zone B
        public double Thermistor6 { get; set; }

        // Zone B
        public double HotTopThermistor { get; set; }

        // Zone B
        public double HeatSinkThermistor { get; set; }
    }
}
