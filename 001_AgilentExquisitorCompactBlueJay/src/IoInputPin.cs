using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Single-bit masks for the main input port, bit 0 to bit 6. Test them against the port byte
    /// with a bitwise AND.
    /// </summary>
    public enum IoInputPin : byte
    {
        IN_DOOR_CLOSE = 1,  //DN
        IN_DOOR_SENSOR1 = 2,  //DN
        IN_DOOR_SENSOR2 = 4,  //DN
        IN_FRONT_SW = 8,  //UN
        IN_DOORLOCKSENSE = 16,  //DN
        IN_UNDERVOLT = 32, //DN
        IN_OVERVOLT = 64,  //DN

        // Pin numbers of the same inputs (INPUTn is bit n-1).
        INPUT1 = IN_DOOR_CLOSE,
        INPUT2 = IN_DOOR_SENSOR1,
        INPUT3 = IN_DOOR_SENSOR2,
        INPUT5 = IN_DOORLOCKSENSE
    }

}
