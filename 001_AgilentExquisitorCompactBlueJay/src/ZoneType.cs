namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// AutoTeachWell Zone Type.
    /// </summary>
    public enum ZoneType
    {
        /// <summary>
        /// The zone a
        /// </summary>
        ZoneA,

        /// <summary>
        /// The zone b
        /// </summary>
        ZoneB,

        /// <summary>
        /// The zone c.
        /// </summary>
        ZoneC,

        /// <summary>
        /// The zone d.
        /// </summary>
        ZoneD,

        /// <summary>
        /// ZoneUndefined is last, after ZoneA; an unset field holds ZoneA, not ZoneUndefined.
        /// </summary>
        ZoneUndefined
    }
}
