using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
	/// <summary>
	/// Run information.
	/// </summary>
	public class RunInfo
    {
        /// <summary>
        /// ID of file name in FileInfo.
        /// </summary>
        [XmlAttribute]
        public int ID { get; set; }

        /// <summary>
        /// Behaviour type of each run.
        /// </summary>
        [XmlAttribute]
        public RunBehavior RunBehavior { get; set; }
    }
}
