namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// First payload byte of ModuleCommand.MOTOR_DOOR_TEACHING_ACTION: which status is set or read.
    /// </summary>
    public enum DoorTeachingAction : byte
    {
        Door = 0x00,
        Teaching = 0x01,
        FirmwareTimeTick = 0x02
    }
}
