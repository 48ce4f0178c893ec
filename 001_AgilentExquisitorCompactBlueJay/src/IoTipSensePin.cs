/*
 * Byte mask with one input, IN_TIPS_SENSE, on bit 0 (value 1).
 */
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum IoTipSensePin : byte
    {
        IN_TIPS_SENSE = 1 //HSM
    }
}
