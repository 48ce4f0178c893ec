namespace Agilent.Instrumentation.Framework.UI.UIFileExplorer
{
    /// <summary>
    /// A change made on disk that the explorer's list is told about through UpdateList.
    /// </summary>
    public enum OperationType
    {
        Add,
        Delete
    }
}
