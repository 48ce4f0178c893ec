/*
 * Tips-off step; it adds nothing beyond its name to TipsOperation.
 */
namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette
{
    public class OffTips : TipsOperation
    {
        public OffTips()
        {
            m_name = "Off Tips";
        }
    }
}
