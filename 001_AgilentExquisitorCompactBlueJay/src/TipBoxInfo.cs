using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Tip box information
    /// </summary>
    public class TipBoxInfo : Deck
    {
        /// <summary>
        /// Gets or sets tip box.
        /// </summary>
        public TipBox TipBox { get; set; }
    }
}
