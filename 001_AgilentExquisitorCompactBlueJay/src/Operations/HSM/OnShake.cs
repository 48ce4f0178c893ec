/*
 * Timed HSM shaker-on step whose rotation speed goes through Util.GetValidValueInRange with bounds
 * 50 and 1800.
 */
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.HSM
{
    public class OnShake : TimeOperation
    {
        private int m_rotationSpeed;

        public OnShake()
        {
            m_name = "On Shaker";
            this.Module = "HSM";
            m_description = "On Shaker";
        }

        public int RotationSpeed
        {
            get { return m_rotationSpeed; }
            // The int is cast to ushort before the range call.
            set { m_rotationSpeed = Util.GetValidValueInRange((ushort)value, 50, 1800); }
        }
    }
}
