/*
 * Choice between sequential and parallel running, with Sequential as the zero default.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public enum ProcessBehaviour
    {
        Sequential,
        Parallel
    }
}
