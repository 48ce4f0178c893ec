namespace Agilent.Instrumentation.Framework.Core.App
{
    /// <summary>
    /// Status kept on an AppCollection. No code sets or reads a particular value yet, so the
    /// enum names none.
    /// </summary>
    public enum FormStatus
    {
    }
}
