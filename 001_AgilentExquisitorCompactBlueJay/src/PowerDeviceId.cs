/*
 * Byte IDs numbered 0 to 4 in declaration order, PWM_LED_R through PWM_FAN2_ON.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum PowerDeviceId : byte
    {
        PWM_LED_R = 0,
        PWM_LED_G,
        PWM_LED_B,
        PWM_FAN1_ON,
        PWM_FAN2_ON
    }
}
