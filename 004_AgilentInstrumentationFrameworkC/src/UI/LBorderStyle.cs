namespace Agilent.Instrumentation.Framework.Core.UI
{
    /// <summary>
    /// Layer border style; the value is passed on as the pen style (0 solid, 5 no outline).
    /// </summary>
    public enum LBorderStyle
    {
        BORDER_SOLID = 0,
        BORDER_NONE = 5
    }
}
