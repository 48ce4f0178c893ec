namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Ramp phases. The numeric values matter wherever they are compared.
    /// </summary>
    public enum RampStatus
    {
        Idle = 0,	//Do nothing wait for ramp command to be issued.
        Ramping,//Changing temperature
        Overshoot,//Ramp mode
        /// <summary>
        /// Has the same value as Overshoot, so the two cannot be told apart at run time.
        /// </summary>
        Undershoot = Overshoot,//Ramp mode
        PIDRegion,//PID Mode
        // Members the application (003) uses.
        COMPLETING,
        Plateau,
        RampStatus_Reached
    }
}
