/*
 * Clockwise is an alias of Up, so both equal 0; Down is 1.
 */
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum PWMDirection
    {
        Up = 0,
        Down = 1,
        Clockwise = Up
    }
}
