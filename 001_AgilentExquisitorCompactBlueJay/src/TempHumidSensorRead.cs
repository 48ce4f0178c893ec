namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// This is the class, which is used to store the temp and humid sensor reading
    /// </summary>
    public class TempHumidSensorRead
    {        
        /// <summary>
        /// Temperature
        /// </summary>
        public float Temperature { set; get; }

        /// <summary>
        /// Humidity
        /// </summary>
        public float Humidity { set; get; }
    }
}
