/*
 * Describes a magnet move-up step on the HSM module, with its column bounded to 1 through 12.
 */
using Agilent.Exquisitor.Compact.Infrastructure;
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.HSM
{
    public class MoveUpMagnet : TipsOperation
    {
        public MoveUpMagnet()
            : base()
        {
            // Replaces the pipette default set by the TipsOperation constructor.
            Module = ModuleName.HEATER_SHAKER_MAGHET;
            m_description = "Move up magnet";
            m_name = "Move up magnet";
        }

        #region Properties

        /// <summary>
        /// Column number, for magnet used
        /// </summary>
        [XmlAttribute]
        public override ushort Column
        {
            get { return base.Column; }
            // The range check happens on set, so the getter returns the stored value unchanged.
            set { base.Column = Util.GetValidValueInRange(value, 1, 12); }
        }

        #endregion
    }
}
