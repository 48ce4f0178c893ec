/*
 * Base step adding an unsigned Duration as an XML attribute; OnShake derives from it.
 */
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations
{
    public class TimeOperation : Operation
    {
        [XmlAttribute]
        public uint Duration { get; set; }
    }
}
