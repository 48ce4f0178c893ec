/*
 * Names three memory figures, numbered from zero: load, available physical and available virtual.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    public enum TypeOfMem
    {
        MemoryLoad = 0,
        AvailablePhysical,
        AvailableVirtual
    }
}
