/*
 * Attribute data naming the broker topic an event is published under and the restriction its
 * publisher states. Both values are fixed at construction and read back unchanged.
 */
using System;

namespace Agilent.Instrumentation.Framework.EventBroker
{
    /// <summary>
    /// Marks an event (EventHandler or EventHandler&lt;T&gt;) that CEventBroker.Register publishes
    /// under Topic. Written as [EventPublication] or [EventPublicationAttribute].
    /// </summary>
    [AttributeUsage(AttributeTargets.Event, AllowMultiple = true)]
    public sealed class EventPublicationAttribute : Attribute
    {
        #region Declaration
        private readonly string m_topic;
        private readonly HandlerRestriction m_handlerRestriction;
        #endregion

        #region Constructor
        /// <summary>
        /// Chains to the two-argument constructor with HandlerRestriction.None, so a plain
        /// [EventPublication("topic")] states no restriction.
        /// </summary>
        public EventPublicationAttribute(string topic)
            : this(topic, HandlerRestriction.None)
        {
        }

        public EventPublicationAttribute(string topic, HandlerRestriction handlerRestriction)
        {
            // The topic is stored as given; null or empty is not rejected here.
            m_topic = topic;
            m_handlerRestriction = handlerRestriction;
        }
        #endregion

        #region Properties
        public string Topic
        {
            get { return m_topic; }
        }

        public HandlerRestriction HandlerRestriction
        {
            get { return m_handlerRestriction; }
        }
        #endregion
    }
}
