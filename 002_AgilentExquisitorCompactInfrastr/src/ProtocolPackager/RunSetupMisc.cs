using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    /// <summary>
    /// Run setup options that are not files.
    /// </summary>
    public class RunSetupMisc
    {
        /// <summary>
        /// Application name of the protocol.
        /// </summary>
        [XmlAttribute]
        public string Application { get; set; }

        /// <summary>
        /// Whether samples may be aliquoted for quality control.
        /// </summary>
        [XmlAttribute]
        public bool SupportAliquotSampleForQC { get; set; }
    }
}
