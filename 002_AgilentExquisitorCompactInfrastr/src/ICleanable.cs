/*
 * Assembly-internal contract for objects that offer a single CleanUp step.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    internal interface ICleanable
    {
        void CleanUp();
    }
}
