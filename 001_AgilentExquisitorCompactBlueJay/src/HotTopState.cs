/*
 * Byte enum: Stop is 0 and Start takes 1 by implicit increment.
 */
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum HotTopState : byte
    {
        Stop = 0,
        Start
    }
}
