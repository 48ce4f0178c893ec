namespace Agilent.Instrumentation.Framework.EventBroker.Matchers
{
    /// <summary>
    /// Given with a subscription: it is called for a publication only when every matcher of the
    /// subscription returns true for it.
    /// </summary>
    public interface ISubscriptionMatcher
    {
        bool Match(string topic, object publisher, object subscriber);
    }
}
