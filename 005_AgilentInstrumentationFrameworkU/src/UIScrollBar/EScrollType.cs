namespace Agilent.Instrumentation.Framework.UI.UIScrollBar
{
    /// <summary>
    /// Direction of a list's scroll bar.
    /// </summary>
    public enum EScrollType
    {
        None,
        Vertical,
        Horizontal
    }
}
