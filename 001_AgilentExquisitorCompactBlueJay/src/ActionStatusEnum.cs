/*
 * Action-status kinds numbered from 1, so zero matches no member.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum ActionStatusEnum
    {
        Door = 1,
        TeachMode = 2,
        FirmwareTick = 3
    }
}
