using System.Xml.Serialization;

using Agilent.Exquisitor.Compact.BlueJay.Operations;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Common.Compact.Logging;
using Agilent.Common.Compact.IO;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations
{
    /// <summary>
    /// Base operation carrying a chiller target temperature.
    /// </summary>
    public class TemperatureOperation : Operation
    {
        /// <summary>
        /// Set the Chiller target temperature
        /// </summary>
        [XmlAttribute()]
        public virtual float Temperature
        {
            // Serialized as an XML attribute so operation scripts can set it inline.
            get;
            set;
        }
    }
}
