/*
 * Disable is 0 and Enable 1; later members continue from CumulativeMode at 2 to ResetCounters at
 * 7, so Off (4) is not Disable (0).
 */
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum MotorRotationCountOption
    {
        Disable = 0,
        Enable,
        // Members the application (003) uses.
        CumulativeMode,
        IncrementalMode,
        Off,
        On,
        RESETCOUNT,
        ResetCounters
    }
}
