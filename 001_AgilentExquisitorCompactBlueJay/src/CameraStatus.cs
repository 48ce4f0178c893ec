namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Camera Status
    /// </summary>
    public enum CameraStatus
    {
        IDLE = 0,
        BUSY = 1,
        /// <summary>
        /// 255 is the error state. It is not a continuation of the 0 and 1 states.
        /// </summary>
        ERROR = 255
    }
}
