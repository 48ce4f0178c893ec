/*
 * Distinguishes the two kinds of protocol element: a process or an operation.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public enum ProtocolElement
    {
        Process,
        Operation
    }
}
