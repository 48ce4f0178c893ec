/*
 * Parameterless step that only sets its display name and the BULK_RESERVOIR module tag on the base
 * Operation.
 */
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
 
namespace Agilent.Exquisitor.Compact.BlueJay.Operations.BulkReservoir
{
    public class OpenBulkLid : Operation
    {
        public OpenBulkLid()
        {
            m_name = "Open Bulk Lid";
            this.Module = "BULK_RESERVOIR";
        }
    }
}
