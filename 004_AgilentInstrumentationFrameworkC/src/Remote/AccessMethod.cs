namespace Agilent.Instrumentation.Framework.Core.Remote
{
    /// <summary>
    /// How a remote command acts on a control: raise its event, click it, scroll it by a page
    /// (MouseScroll*) or by a fine step (PrecisionScroll*).
    /// </summary>
    public enum AccessMethod
    {
        Event,
        MouseClick,
        MouseScrollUp,
        MouseScrollDown,
        MouseScrollLeft,
        MouseScrollRight,
        PrecisionScrollUp,
        PrecisionScrollDown,
        PrecisionScrollLeft,
        PrecisionScrollRight
    }
}
