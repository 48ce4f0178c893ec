namespace Agilent.Instrumentation.Framework.UI.UIScrollBar
{
    /// <summary>
    /// Border of a box or list; the value is the pen style it is drawn with (0 solid, 5 none).
    /// </summary>
    public enum EBorderStyle
    {
        FixedSingle = 0,
        None = 5
    }
}
