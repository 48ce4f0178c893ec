using Agilent.Exquisitor.Compact.Infrastructure;
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.HSM
{
    /// <summary>
    /// Move up heater operation
    /// </summary>
    public class MoveUpHeater : TipsOperation
    {
        /// <summary>
        /// Initial MoveUpHeater instance
        /// </summary>
        public MoveUpHeater()
            :base()
        {
            // This replaces the pipette default assigned by the base constructor, which runs
            // first.
            Module = ModuleName.HEATER_SHAKER_MAGHET;
            m_description = "Move up heater";
            m_name = "Move up heater";
        }

        #region Properties

        /// <summary>
        /// Column number, for magnet used
        /// </summary>
        [XmlAttribute]
        public override ushort Column
        {
            get { return base.Column; }
            // The value is clamped into 1..11 instead of being rejected. For example, 12 is stored
            // as 11 and 0 is stored as 1, which allows one column fewer than MoveUpMagnet.
            set { base.Column = Util.GetValidValueInRange(value, 1, 11); }
        }

        #endregion
    }
}
