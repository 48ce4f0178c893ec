/*
 * Parameterless HSM step that sets its name and copies that name into the description; it adds no
 * members.
 */
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
 
namespace Agilent.Exquisitor.Compact.BlueJay.Operations.HSM
{
    public class OffHeat : Operation
    {
        public OffHeat()
        {
            m_name = "Off Heater";
            this.Module = "HSM";
            m_description = m_name;
        }
    }
}
