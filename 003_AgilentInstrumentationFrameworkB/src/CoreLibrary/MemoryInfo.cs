/*
 * Maps a TypeOfMem value to one of three memory readings inherited from RemoteAccessBase and
 * returns it as a string. Any other value returns a fixed message string instead of throwing.
 */
using Agilent.Instrumentation.Framework.Core.Remote;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    class MemoryInfo : RemoteAccessBase
    {
        public string GetMemory(TypeOfMem memoryType)
        {
            string result = string.Empty;
            switch (memoryType)
            {
                case TypeOfMem.MemoryLoad:
                    result = GetCurrentMemoryLoad;
                    break;
                case TypeOfMem.AvailablePhysical:
                    result = GetCurrentAvailablePhysicalMemory;
                    break;
                case TypeOfMem.AvailableVirtual:
                    result = GetCurrentAvailableVirtualMemory;
                    break;
                default:
                    result = "No memory tpye is assigned.";
                    break;
            }
            return result;
        }
    }
}
