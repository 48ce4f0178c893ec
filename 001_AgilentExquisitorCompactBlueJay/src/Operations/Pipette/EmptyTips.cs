using Agilent.Exquisitor.Compact.Infrastructure;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette
{
    /// <summary>
    /// Empty tips volume operation
    /// </summary>
    public class EmptyTips : TipsVolumeOperation
    {
        /// <summary>
        /// Initial EmptyTips instance
        /// </summary>
        public EmptyTips()
            :base()
        {
            // All pipetting fields and the PIPETTE module come from the base classes unchanged;
            // only the name differs.
            m_name = "Empty Tips";
        }
    }
}
