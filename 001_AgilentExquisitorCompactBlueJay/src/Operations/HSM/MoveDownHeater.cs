using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.HSM
{
    /// <summary>
    /// Move down heater operation
    /// </summary>
    public class MoveDownHeater : TipsOperation
    {
        /// <summary>
        /// Initial MoveDownHeater instance
        /// </summary>
        public MoveDownHeater()
            : base()
        {
            // Derived constructors run after the base one, so this replaces the pipette default
            // set in TipsOperation.
            Module = ModuleName.HEATER_SHAKER_MAGHET;
            // Description and name carry the same text, so keep both in step if the wording
            // changes.
            m_description = "Move down heater";
            m_name = "Move down heater";
        }
    }
}
