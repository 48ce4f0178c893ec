/*
 * Names the layers an error action can belong to, alongside the CURRENT and ABOVE entries.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public enum ErrorActionLevel
    {
        None,
        ModulesController,
        ProtocolHandler,
        UILayer,
        CURRENT,
        ABOVE,
    }
}
