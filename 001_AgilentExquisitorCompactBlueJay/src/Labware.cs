using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Abstract base class for all labware.
    /// </summary>
    public abstract class Labware : NamedObject
    {
        /// <summary>
        /// Labware ID
        /// </summary>
        [XmlAttribute("LabwareID")]
        public int LabwareID
        {
            // Written to the LabwareID attribute, and matched against LabwareCompatible.LabwareID
            // and Step.LabwareID.
            set;
            get;
        }
      
        /// <summary>
        /// Clone the current labware object
        /// </summary>
        /// <returns></returns>
        public abstract object Clone();
    }
}
