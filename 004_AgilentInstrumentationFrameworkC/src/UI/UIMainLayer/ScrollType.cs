namespace Agilent.Instrumentation.Framework.Core.UI.UIMainLayer
{
    /// <summary>
    /// Direction a layer scrolls in (the "scroll.type" attribute): not at all, up and down, or
    /// left and right.
    /// </summary>
    public enum ScrollType
    {
        None,
        Vertical,
        Horizontal
    }
}
