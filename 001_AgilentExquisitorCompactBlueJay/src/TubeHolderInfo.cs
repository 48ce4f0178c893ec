using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.BlueJay;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Tube holder information
    /// </summary>
    public class TubeHolderInfo : Deck
    {
        /// <summary>
        /// Sample tube informaiton
        /// </summary>
        public SampleTube TubeHolder { get; set; }
    }
}
