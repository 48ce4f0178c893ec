using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations
{
    /// <summary>
    /// Tips movement operation
    /// </summary>
    public class TipsOperation : Operation
    {
        /// <summary>
        /// Intial TipsOperartion instance
        /// </summary>
        public TipsOperation()
        {
            // Every operation built from this base targets the pipette module unless a derived
            // constructor overrides Module afterwards, as the heater/shaker/magnet moves do.
            Module = ModuleName.PIPETTE;    // default
        }

        /// <summary>
        /// Gets or sets location
        /// </summary>
        [XmlAttribute]
        public DeckStation Location { get; set; }

        /// <summary>
        /// Column number
        /// </summary>
        [XmlAttribute]
        public virtual ushort Column { get; set; }

        /// <summary>
        /// Row number
        /// </summary>
        [XmlAttribute]
        public string Row { get; set; }

        /// <summary>
        /// Pipette channel Available 1 to 12
        /// </summary>
        [XmlAttribute]
        public string PipetteChannel { get; set; }

    }
}
