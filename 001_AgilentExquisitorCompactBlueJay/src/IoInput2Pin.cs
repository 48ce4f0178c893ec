using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Bit masks for the second input port. Each value is one bit, so several can be ORed together
    /// and tested with a mask.
    /// </summary>
    public enum IoInput2Pin : byte
    {
        IN_ANY_DOOR_OPEN = 1,     //LE
        IN_UV_POWER_ON_DETECT = 2,     //TC
        IN_UV_LAMP_DETECT = 4,     //TC
        IN_WASTE_LSW1 = 8,
        IN_WASTE_LSW2 = 16,
        IN_DOOR_LSW_DETECT = 32,

        // Sensor names of the same inputs.
        DOOR_SENSE2 = IN_ANY_DOOR_OPEN,
        WASTE_DOOR_SENSE1 = IN_WASTE_LSW1,
        WASTE_DOOR_SENSE2 = IN_WASTE_LSW2,
        // Members the application (003) uses.
        Pin5_Uv
    }
}
