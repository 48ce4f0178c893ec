namespace Agilent.Instrumentation.Framework.Core.HistoryQueue
{
    /// <summary>
    /// The history lists, in the order HistoryQueueBase creates their queues (the value is the
    /// queue index).
    /// </summary>
    public enum HistoryQueueListType
    {
        TopList = 0,
        RecentList = 1
    }
}
