using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    /// <summary>
    /// Packaged file.
    /// </summary>
    public class PackagedFile
    {
        /// <summary>
        /// File type.
        /// </summary>
        [XmlAttribute]
        public FileType Type { get; set; }

        /// <summary>
        /// File name.
        /// </summary>
        [XmlAttribute]
        public string FileName { get; set; }
    }
}
