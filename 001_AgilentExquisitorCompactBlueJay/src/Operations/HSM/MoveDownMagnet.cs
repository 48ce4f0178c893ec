/*
 * Describes a magnet move-down step with TipsOperation's location, column, row and channel fields.
 */
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.HSM
{
    public class MoveDownMagnet : TipsOperation
    {
        public MoveDownMagnet()
            : base()
        {
            // Replaces the pipette module set by the base constructor.
            Module = ModuleName.HEATER_SHAKER_MAGHET;
            m_description = "Move down magnet";
            m_name = "Move down magnet";
        }
    }
}
