namespace Agilent.Instrumentation.Framework.EventBroker.Matchers
{
    /// <summary>
    /// Given with a publication: a subscriber of its topic is called only when every matcher of
    /// the publication returns true for it.
    /// </summary>
    public interface IPublicationMatcher
    {
        bool Match(string topic, object publisher, object subscriber);
    }
}
