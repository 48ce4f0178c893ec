using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Single-bit masks covering all eight bits of the output port. Set or clear one bit without
    /// touching the others.
    /// </summary>
    public enum IoOutputPin : byte
    {
        OUT_TEACH = 1,
        OUT_LOCK_DOOR = 2,                // power control
        OUT_FAN1_STOP = 4,           // power control
        OUT_FAN2_STOP = 8,           // power control
        OUT_RESET_LED = 16,
        OUT_OFF_24V_48V = 32,
        OUT_RESET_USB = 64,
        OUT_BALLAST_ON = 128,

        // Pin numbers of the same outputs (OUTPUTn is bit n-1).
        OUTPUT1 = OUT_TEACH,
        OUTPUT2 = OUT_LOCK_DOOR,
        OUTPUT8 = OUT_BALLAST_ON,
        // Members the application (003) uses.
        PIN_GP_CONTROLLED_POWER_1 = OUT_OFF_24V_48V
    }


}
