/*
 * Protocol categories used in package XML; None serializes as an empty string through its XmlEnum
 * attribute, every other member by its name.
 */
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    public enum ProtocolCategory
    {
        [XmlEnum("")]
        None,
        S4QPre,
        S4QPost,
        S4QC,
        S4Pre,
        S4Post,
        S4C,
        S8QPre,
        S8QPost,
        S8QC,
        S8Pre,
        S8Post,
        S8C,
        Cat96
    }
}
