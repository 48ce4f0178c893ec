namespace Agilent.Instrumentation.Framework.Core.UI
{
    /// <summary>
    /// Layer fill: one solid colour or a gradient from StartColor to EndColor.
    /// </summary>
    public enum LFillStyle
    {
        FILL_SOLID,
        FILL_GRADIENT
    }
}
