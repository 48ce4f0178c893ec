/*
 * A unit option with a name and a conversion value, both XML attributes, defaulting to an empty
 * name and 0.0.
 */
using System.Xml.Serialization;
namespace Agilent.Exquisitor.Compact.Infrastructure.TunableProperty
{
    public class SupportedUnit
    {
        public SupportedUnit()
        {
            Name = string.Empty;
            ConversionValue = 0.0;
        }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public double ConversionValue { get; set; }
    }
}
