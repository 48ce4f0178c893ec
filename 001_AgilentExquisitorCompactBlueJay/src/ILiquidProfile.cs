namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Looks up liquid handling classes by name. Add a class before trying to get it by that name.
    /// </summary>
    public interface ILiquidProfile
    {
        /// <summary>
        /// Adds the liquid class.
        /// </summary>
        /// <param name="liquid">The liquid.</param>
        void AddLiquidClass(LiquidClass liquid);

        /// <summary>
        /// Gets the liquid class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Liquid Class</returns>
        LiquidClass GetLiquidClass(string name);
    }
}
