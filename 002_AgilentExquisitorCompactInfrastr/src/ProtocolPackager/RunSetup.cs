using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    /// <summary>
    /// Run setup files of a protocol package.
    /// </summary>
    public class RunSetup
    {
        /// <summary>
        /// Information files of the run setup wizard.
        /// </summary>
        [XmlElement("Information")]
        public List<InformationPackagedFile> RunSetupInformation { get; set; }

        /// <summary>
        /// Deck setup file.
        /// </summary>
        [XmlElement("DeckSetup")]
        public DeckSetupPackagedFile RunSetupDeckSetup { get; set; }

        /// <summary>
        /// Other run setup options.
        /// </summary>
        [XmlElement("Misc")]
        public RunSetupMisc RunSetupMisc { get; set; }
    }
}
