/*
 * Run options for a protocol; Default serializes to XML as an empty string.
 */
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    public enum RunBehavior
    {
        [XmlEnum("")]
        Default,
        PromptBeforeRun
    }
}
