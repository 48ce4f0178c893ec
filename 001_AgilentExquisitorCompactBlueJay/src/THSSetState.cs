/*
 * Commands with implicit values: RESET is 0, START_BROADCAST 1, STOP_BROADCAST 2.
 */
using Agilent.Common.Compact.IO;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum THSSetState
    {
        RESET,
        START_BROADCAST,
        STOP_BROADCAST  
    }
}
