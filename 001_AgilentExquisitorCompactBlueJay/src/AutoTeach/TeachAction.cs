namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    /// <summary>
    /// Teaching action.
    /// </summary>
    public enum TeachAction
    {
        /// <summary>
        /// The teach.
        /// </summary>
        TEACH,

        /// <summary>
        /// The verify.
        /// </summary>
        VERIFY,
        // Members the application (003) uses.
        AUTO_ALL,
        Gantry
    }
}
