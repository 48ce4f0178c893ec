using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Reservoir information
    /// </summary>
    public class ReservoirInfo : Deck
    {
        /// <summary>
        /// Gets or sets reservoir
        /// </summary>
        public Reservoir Reservoir { get; set; }
    }
}
