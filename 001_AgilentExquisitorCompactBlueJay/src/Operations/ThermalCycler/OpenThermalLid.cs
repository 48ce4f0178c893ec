/*
 * Parameterless step that only sets its display name and the PCR module tag on the base Operation.
 */
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.ThermalCycler
{
   public class OpenThermalLid : Operation
    {
        public OpenThermalLid()
        {
            m_name = "Open Thermal Lid";
            this.Module = "PCR";
        }
    }
}
