using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    /// <summary>
    /// Information file of the run setup.
    /// </summary>
    public class InformationPackagedFile
    {
        /// <summary>
        /// Information file type.
        /// </summary>
        [XmlAttribute]
        public InformationFileType Type { get; set; }

        /// <summary>
        /// File name.
        /// </summary>
        [XmlAttribute]
        public string FileName { get; set; }
    }
}
