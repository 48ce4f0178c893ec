using System;

namespace Agilent.Instrumentation.Framework.EventBroker
{
    /// <summary>
    /// Marks a method void (object, EventArgs) - or (object, T) with T an EventArgs type - that
    /// CEventBroker.Register subscribes to Topic, public or private. HandlerType is one of the
    /// Handlers classes and says on which thread the method runs. Written as [EventSubscription]
    /// or [EventSubscriptionAttribute]; one method may carry several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class EventSubscriptionAttribute : Attribute
    {
        #region Declaration
        private readonly string m_topic;
        private readonly Type m_handlerType;
        #endregion

        #region Constructor
        public EventSubscriptionAttribute(string topic, Type handlerType)
        {
            m_topic = topic;
            m_handlerType = handlerType;
        }
        #endregion

        #region Properties
        public string Topic
        {
            get { return m_topic; }
        }

        public Type HandlerType
        {
            get { return m_handlerType; }
        }
        #endregion
    }
}
