/*
 * Byte enum: Disable is 0 and Enable takes 1 by implicit increment.
 */
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum HotTopPreheat : byte
    {
        Disable = 0,
        Enable
    }
}
