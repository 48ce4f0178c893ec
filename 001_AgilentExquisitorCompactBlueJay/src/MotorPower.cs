/*
 * Motor power flag: On is 0x01 and Off is 0x00.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum MotorPower
    {
        On  = 0x01,
        Off = 0x00
    }
}
