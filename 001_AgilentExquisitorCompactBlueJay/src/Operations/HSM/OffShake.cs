/*
 * Parameterless HSM step that sets its name and copies that name into the description; it adds no
 * members.
 */
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
 
namespace Agilent.Exquisitor.Compact.BlueJay.Operations.HSM
{
    public class OffShake : Operation
    {
        public OffShake()
        {
            m_name = "Off Shaker";
            this.Module = "HSM";
            m_description = m_name;
        }
    }
}
