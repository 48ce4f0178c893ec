using System;
using Agilent.Instrumentation.Framework.EventBroker.Interfaces;
using Agilent.Instrumentation.Framework.EventBroker.Matchers;

namespace Agilent.Instrumentation.Framework.EventBroker
{
    /// <summary>
    /// One subscriber's method under one topic, with the handler that says on which thread it is
    /// called. Once removed it is no longer called, even for a publication already on its way
    /// (a Background queue or a UI thread Invoke).
    /// </summary>
    internal class Subscription
    {
        #region Declaration
        private readonly string m_topic;
        private readonly object m_subscriber;
        private readonly Delegate m_method;
        private readonly EventHandler m_invoke;
        private readonly IHandler m_handler;
        private readonly ISubscriptionMatcher[] m_matchers;
        private volatile bool m_removed = false;
        #endregion

        #region Constructor
        /// <param name="method">The subscriber's delegate as given; RemoveSubscription compares with it.</param>
        /// <param name="invoke">Calls method with the publication's sender and EventArgs.</param>
        public Subscription(string topic, object subscriber, Delegate method, EventHandler invoke, IHandler handler, ISubscriptionMatcher[] matchers)
        {
            m_topic = topic;
            m_subscriber = subscriber;
            m_method = method;
            m_invoke = invoke;
            m_handler = handler;
            m_matchers = matchers;
        }
        #endregion

        #region Properties
        public string Topic
        {
            get { return m_topic; }
        }

        public object Subscriber
        {
            get { return m_subscriber; }
        }

        public Delegate Method
        {
            get { return m_method; }
        }

        public ISubscriptionMatcher[] Matchers
        {
            get { return m_matchers; }
        }
        #endregion

        #region Methods
        public void Handle(object sender, System.EventArgs e)
        {
            m_handler.Handle(m_subscriber, Invoke, sender, e);
        }

        public void Remove()
        {
            m_removed = true;
        }

        private void Invoke(object sender, System.EventArgs e)
        {
            if (!m_removed)
            {
                m_invoke(sender, e);
            }
        }
        #endregion
    }
}
