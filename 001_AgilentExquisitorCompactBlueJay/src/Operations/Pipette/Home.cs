/*
 * Parameterless pipette step that sets only its name and the PIPETTE module tag.
 */
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
 
namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette
{
    public class Home : Operation
    {
        public Home()
        {
            m_name = "Home";
            this.Module = "PIPETTE";
        }
    }
}
