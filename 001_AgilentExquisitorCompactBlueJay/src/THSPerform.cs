namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// First payload byte of CameraCommand.CAM_TH_SENSOR_PERFORM.
    /// </summary>
    public enum THSPerform : byte
    {
        THS_RESET_ALL = 0x00,
        THS_START_BROADCAST = 0x01,
        THS_STOP_BROADCAST = 0x02
    }
}
