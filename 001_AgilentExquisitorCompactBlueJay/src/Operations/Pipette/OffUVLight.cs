using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette
{
    /// <summary>
    /// Off UV light operation
    /// </summary>
    public class OffUVLight : Operation
    {
        /// <summary>
        /// Initial OffUVLight instance
        /// </summary>
        public OffUVLight()
        {
            // This derives from Operation directly, not from TipsOperation, so it has no location,
            // row or channel fields.
            m_name = "Off UV Light";
            Module = ModuleName.PIPETTE;
        }
    }
}
