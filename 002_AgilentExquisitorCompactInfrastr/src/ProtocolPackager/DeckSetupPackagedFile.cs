using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    /// <summary>
    /// Deck setup file of the run setup.
    /// </summary>
    public class DeckSetupPackagedFile
    {
        /// <summary>
        /// File name.
        /// </summary>
        [XmlAttribute]
        public string FileName { get; set; }
    }
}
