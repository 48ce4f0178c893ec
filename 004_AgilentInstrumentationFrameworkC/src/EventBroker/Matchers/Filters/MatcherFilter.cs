namespace Agilent.Instrumentation.Framework.EventBroker.Matchers.Filters
{
    /// <summary>
    /// Applies the matchers given with a publication and with a subscription.
    /// </summary>
    internal static class MatcherFilter
    {
        /// <summary>
        /// True when every publication matcher and every subscription matcher accepts the pair;
        /// a null or empty list accepts everything.
        /// </summary>
        public static bool Match(string topic, object publisher, object subscriber,
            IPublicationMatcher[] publicationMatchers, ISubscriptionMatcher[] subscriptionMatchers)
        {
            if (publicationMatchers != null)
            {
                foreach (IPublicationMatcher matcher in publicationMatchers)
                {
                    if (!matcher.Match(topic, publisher, subscriber))
                    {
                        return false;
                    }
                }
            }
            if (subscriptionMatchers != null)
            {
                foreach (ISubscriptionMatcher matcher in subscriptionMatchers)
                {
                    if (!matcher.Match(topic, publisher, subscriber))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
