namespace Agilent.Instrumentation.Framework.Core.UI
{
    /// <summary>
    /// Where a layer picture without a location is placed.
    /// </summary>
    public enum LAlignment
    {
        LEFT,
        RIGHT,
        TOP,
        BOTTOM,
        CENTER
    }
}
