using Agilent.Instrumentation.Framework.EventBroker.Matchers;

namespace Agilent.Instrumentation.Framework.EventBroker
{
    /// <summary>
    /// One publisher's event under one topic. Its Fire method is what the broker adds to the
    /// publisher's event, so raising the event calls every subscriber of the topic, and the event
    /// is never null while the publication stands.
    /// </summary>
    internal class Publication
    {
        #region Declaration
        private readonly string m_topic;
        private readonly object m_publisher;
        private readonly IPublicationMatcher[] m_matchers;
        #endregion

        #region Constructor
        public Publication(string topic, object publisher, IPublicationMatcher[] matchers)
        {
            m_topic = topic;
            m_publisher = publisher;
            m_matchers = matchers;
        }
        #endregion

        #region Properties
        public string Topic
        {
            get { return m_topic; }
        }

        public object Publisher
        {
            get { return m_publisher; }
        }

        public IPublicationMatcher[] Matchers
        {
            get { return m_matchers; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Bound to the publisher's EventHandler or EventHandler&lt;T&gt;.
        /// </summary>
        public void Fire(object sender, System.EventArgs e)
        {
            CEventBroker.getInstance().Fire(this, sender, e);
        }
        #endregion
    }
}
