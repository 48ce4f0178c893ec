namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Thermal cycler status property. Defines the current thermal cycler status. PCR cycling state.
    /// </summary>
    public enum ThermalCyclerStatus : byte
    {
        /// <summary>
        /// The hardware device not available.
        /// </summary>
        Disabled = 0,

        /// <summary>
        /// The hardware device is currently idle.
        /// </summary>
        Idle,

        /// <summary>
        /// The hardware device is currently executing an operation (e.g. moving to a destination)
        /// </summary>
        InProgress,

        /// <summary>
        /// pause the thermal cycler
        /// </summary>
        Pause,

        /// <summary>
        /// resume the thermal cycler
        /// </summary>
        Resume,

        /// <summary>
        /// Stops the thermal cycler
        /// </summary>
        Stop,

        /// <summary>
        /// update the thermal cycler to default config (clear all the thermal profile)
        /// </summary>
        ResetConfig,

        /// <summary>
        /// preheat the hot top of the thermal cycler
        /// </summary>
        HotTopPreheat,

        /// <summary>
        /// Hold Infinite
        /// </summary>
        HoldInfinite,
        // Members the application (003) uses.
        HEATER_ON,
        READY,
        Reset,
        StartStop,
        BusyRunningPCR,
        BusyRunningUserProgram
    }
}
