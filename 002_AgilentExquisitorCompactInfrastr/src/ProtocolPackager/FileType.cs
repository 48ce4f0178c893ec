/*
 * File kinds in a protocol package; through XmlSerializer, Unknown reads and writes as an empty
 * string, and every other member by its name.
 */
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    public enum FileType
    {
        [XmlEnum("")]
        Unknown,
        Protocol,
        Configuration,
        LiquidClass,
        ThermalProfile,
        ErrorHandler,
        Complete
    }
}
