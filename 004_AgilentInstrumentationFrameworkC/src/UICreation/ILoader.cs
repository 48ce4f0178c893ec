namespace Agilent.Instrumentation.Framework.Core.UICreation
{
    /// <summary>
    /// A UI loader; it holds the loaded XML documents until disposed.
    /// </summary>
    public interface ILoader
    {
        void Dispose();
    }
}
