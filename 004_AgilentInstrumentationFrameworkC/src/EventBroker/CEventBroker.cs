/*
 * Routes events from publishers to subscribers by topic string through one process-wide instance.
 * Subscriptions live in a dictionary keyed by topic. Register also keeps a Registration per
 * object, recording the delegates it attached and the subscriptions it created, and Unregister
 * reverses exactly those. Every read or write of either collection takes m_lock, while handlers
 * and reflection calls run outside it. Fire receives a Publication, snapshots its topic's
 * subscribers, drops duplicates, asks MatcherFilter, and passes each remaining subscriber the call
 * through Handle.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Agilent.Instrumentation.Framework.EventBroker.Attributes;
using Agilent.Instrumentation.Framework.EventBroker.Interfaces;
using Agilent.Instrumentation.Framework.EventBroker.Matchers;
using Agilent.Instrumentation.Framework.EventBroker.Matchers.Filters;

namespace Agilent.Instrumentation.Framework.EventBroker
{
    /// <summary>
    /// The application-wide event broker. Publishers hand over an event under a topic
    /// (AddPublication, or [EventPublication] with Register); raising it calls every method
    /// subscribed to that topic (AddSubscription, or [EventSubscription] with Register), each on
    /// the thread its handler names. Publications and subscriptions may come and go from any
    /// thread.
    /// </summary>
    public sealed class CEventBroker
    {
        #region Declaration
        /// <summary>
        /// Created once when the type initializes; the private constructor leaves getInstance as
        /// the only way to reach the broker.
        /// </summary>
        private static readonly CEventBroker m_instance = new CEventBroker();

        /// <summary>
        /// Guards m_subscriptions and m_registrations, since neither List nor Dictionary supports
        /// concurrent writers by itself.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Maps each topic to its subscriptions in the order they were added. A topic's key is
        /// removed when its last subscription goes, so a key never maps to an empty list.
        /// </summary>
        private readonly Dictionary<string, List<Subscription>> m_subscriptions = new Dictionary<string, List<Subscription>>();
        private readonly List<Registration> m_registrations = new List<Registration>();

        /// <summary>
        /// What Register wired for one object, so that Unregister can undo it.
        /// </summary>
        private class Registration
        {
            public object Item;
            /// <summary>
            /// Holds the exact delegates added to each event, kept because removing a handler needs
            /// the same delegate that was added.
            /// </summary>
            public List<KeyValuePair<EventInfo, Delegate>> Publications = new List<KeyValuePair<EventInfo, Delegate>>();
            public List<Subscription> Subscriptions = new List<Subscription>();
        }
        #endregion

        #region Constructor
        private CEventBroker()
        {
        }

        public static CEventBroker getInstance()
        {
            return m_instance;
        }
        #endregion

        #region Register
        /// <summary>
        /// Publishes every [EventPublication] event of item and subscribes every
        /// [EventSubscription] method of it, private ones included. Registering an object that is
        /// already registered does nothing.
        /// </summary>
        public void Register(object item)
        {
            // The registration is claimed under the lock before any wiring happens. A second
            // Register of the same object, even from another thread, therefore returns at the
            // duplicate check instead of wiring twice.
            Registration registration = new Registration();
            registration.Item = item;
            lock (m_lock)
            {
                if (FindRegistration(item) >= 0)
                {
                    return;
                }
                m_registrations.Add(registration);
            }

            // Reflection and handler construction run outside the lock. Each attribute's
            // HandlerType is instantiated through its parameterless constructor.
            Type type = item.GetType();
            foreach (KeyValuePair<MethodInfo, EventSubscriptionAttribute> entry in AttributeReader.GetSubscriptions(type))
            {
                Subscription subscription = CreateSubscription(entry.Value.Topic, item, entry.Key,
                    (IHandler)Activator.CreateInstance(entry.Value.HandlerType));
                registration.Subscriptions.Add(subscription);
                Add(subscription);
            }
            foreach (KeyValuePair<EventInfo, EventPublicationAttribute> entry in AttributeReader.GetPublications(type))
            {
                // Publications declared by attribute carry no matchers. Each event gets its own
                // Publication, whose Fire method is bound as a delegate of the event's own handler
                // type.
                Publication publication = new Publication(entry.Value.Topic, item, null);
                Delegate fire = Delegate.CreateDelegate(entry.Key.EventHandlerType, publication, typeof(Publication).GetMethod("Fire"));
                // Calling the add accessor by reflection, non-public ones included, attaches the
                // delegate as if item had written event += fire.
                entry.Key.GetAddMethod(true).Invoke(item, new object[] { fire });
                registration.Publications.Add(new KeyValuePair<EventInfo, Delegate>(entry.Key, fire));
            }
        }

        /// <summary>
        /// Undoes Register for item. Subscriptions added with AddSubscription stay.
        /// </summary>
        public void Unregister(object item)
        {
            Registration registration;
            lock (m_lock)
            {
                // Subscriptions come off under the lock, so Fire cannot copy a half-removed set.
                // The event accessors are invoked afterwards, outside the lock.
                int index = FindRegistration(item);
                if (index < 0)
                {
                    return;
                }
                registration = m_registrations[index];
                m_registrations.RemoveAt(index);
                foreach (Subscription subscription in registration.Subscriptions)
                {
                    Remove(subscription);
                }
            }
            foreach (KeyValuePair<EventInfo, Delegate> entry in registration.Publications)
            {
                entry.Key.GetRemoveMethod(true).Invoke(item, new object[] { entry.Value });
            }
        }

        private int FindRegistration(object item)
        {
            for (int i = 0; i < m_registrations.Count; i++)
            {
                // Identity decides, not Equals, so two distinct objects that compare equal are
                // registered separately.
                if (ReferenceEquals(m_registrations[i].Item, item))
                {
                    return i;
                }
            }
            return -1;
        }

        private static Subscription CreateSubscription(string topic, object subscriber, MethodInfo method, IHandler handler)
        {
            // Expects the subscriber method to take (sender, args), and the second parameter's
            // type chooses the delegate shape. A method with fewer than two parameters throws
            // IndexOutOfRangeException here.
            Type argsType = method.GetParameters()[1].ParameterType;
            if (argsType == typeof(System.EventArgs))
            {
                EventHandler eventHandler = (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), subscriber, method);
                return new Subscription(topic, subscriber, eventHandler, eventHandler, handler, null);
            }
            // For a derived args type, say MyArgs, this builds an EventHandler<MyArgs>. It then
            // calls Adapt<MyArgs> by reflection, because the type is known only at run time, to
            // get a plain EventHandler the Subscription can invoke.
            Delegate typed = Delegate.CreateDelegate(typeof(EventHandler<>).MakeGenericType(argsType), subscriber, method);
            EventHandler invoke = (EventHandler)typeof(CEventBroker).GetMethod("Adapt", BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(argsType).Invoke(null, new object[] { typed });
            return new Subscription(topic, subscriber, typed, invoke, handler, null);
        }

        private static EventHandler Adapt<TEventArgs>(EventHandler<TEventArgs> handler) where TEventArgs : System.EventArgs
        {
            // The cast throws InvalidCastException if a publisher raises the topic with args of
            // another type.
            return delegate(object sender, System.EventArgs e) { handler(sender, (TEventArgs)e); };
        }
        #endregion

        #region Publication
        /// <summary>
        /// Adds the broker to publishedEvent (the publisher's event field), so raising it calls
        /// every subscriber of topic. handlerRestriction does not change delivery.
        /// </summary>
        public void AddPublication(string topic, object publisher, ref EventHandler publishedEvent,
            HandlerRestriction handlerRestriction = HandlerRestriction.None, IPublicationMatcher[] matchers = null)
        {
            // Every call adds a new Publication, so adding the same topic and publisher twice puts
            // them on the event twice.
            publishedEvent += new Publication(topic, publisher, matchers).Fire;
        }

        public void AddPublication<TEventArgs>(string topic, object publisher, ref EventHandler<TEventArgs> publishedEvent,
            HandlerRestriction handlerRestriction = HandlerRestriction.None, IPublicationMatcher[] matchers = null)
            where TEventArgs : System.EventArgs
        {
            publishedEvent += new Publication(topic, publisher, matchers).Fire;
        }

        /// <summary>
        /// Takes the broker off publishedEvent for this topic and publisher; nothing happens when
        /// it is not on it.
        /// </summary>
        public void RemovePublication(string topic, object publisher, ref EventHandler publishedEvent)
        {
            publishedEvent = (EventHandler)RemovePublication(topic, publisher, publishedEvent);
        }

        public void RemovePublication<TEventArgs>(string topic, object publisher, ref EventHandler<TEventArgs> publishedEvent)
            where TEventArgs : System.EventArgs
        {
            publishedEvent = (EventHandler<TEventArgs>)RemovePublication(topic, publisher, publishedEvent);
        }

        private static Delegate RemovePublication(string topic, object publisher, Delegate publishedEvent)
        {
            if (publishedEvent == null)
            {
                return null;
            }
            // GetInvocationList returns a copy, so removing from publishedEvent inside the loop
            // does not disturb the loop. Every matching Publication is removed, not only the
            // first, and Delegate.Remove yields null once the list is empty.
            foreach (Delegate d in publishedEvent.GetInvocationList())
            {
                Publication publication = d.Target as Publication;
                if (publication != null && publication.Topic == topic && ReferenceEquals(publication.Publisher, publisher))
                {
                    publishedEvent = Delegate.Remove(publishedEvent, d);
                }
            }
            return publishedEvent;
        }

        /// <summary>
        /// Calls the subscribers of the publication's topic that the matchers accept. A topic
        /// with no subscriber is not an error. A method subscribed both by its attribute and by
        /// AddSubscription (as screens do) is called once.
        /// </summary>
        internal void Fire(Publication publication, object sender, System.EventArgs e)
        {
            // The subscriber list is copied under the lock, and handlers run after the lock is
            // released. A handler may therefore add or remove subscriptions, even on its own
            // topic, without altering this round of calls.
            Subscription[] subscriptions;
            lock (m_lock)
            {
                List<Subscription> list;
                if (!m_subscriptions.TryGetValue(publication.Topic, out list))
                {
                    return;
                }
                subscriptions = list.ToArray();
            }
            for (int i = 0; i < subscriptions.Length; i++)
            {
                Subscription subscription = subscriptions[i];
                // Skips a subscription when an earlier entry has the same subscriber, delegate
                // target and method; at worst FindIndex returns i itself. Example: an attribute
                // subscription at index 0 and the same method added through AddSubscription at
                // index 2 give FindIndex 0 at i = 2, so only index 0 runs.
                if (Array.FindIndex(subscriptions, s => ReferenceEquals(s.Subscriber, subscription.Subscriber) && ReferenceEquals(s.Method.Target, subscription.Method.Target)
                    && s.Method.Method.MethodHandle == subscription.Method.Method.MethodHandle) < i)
                {
                    continue;
                }
                // A matcher rejection only skips this subscriber; the remaining subscribers still
                // run.
                if (MatcherFilter.Match(publication.Topic, publication.Publisher, subscription.Subscriber,
                    publication.Matchers, subscription.Matchers))
                {
                    subscription.Handle(sender, e);
                }
            }
        }
        #endregion

        #region Subscription
        /// <summary>
        /// Subscribes handler to topic; handlerKind (new Handlers.Publisher(), UserInterface(),
        /// UserInterfaceAsync() or Background()) says on which thread it is called.
        /// </summary>
        public void AddSubscription(string topic, object subscriber, EventHandler handler, IHandler handlerKind,
            ISubscriptionMatcher[] matchers = null)
        {
            // The same handler is passed as both the stored and the invoked delegate, since plain
            // EventArgs needs no adapter.
            Add(new Subscription(topic, subscriber, handler, handler, handlerKind, matchers));
        }

        public void AddSubscription<TEventArgs>(string topic, object subscriber, EventHandler<TEventArgs> handler, IHandler handlerKind,
            ISubscriptionMatcher[] matchers = null)
            where TEventArgs : System.EventArgs
        {
            // The caller's typed delegate is kept next to its Adapt wrapper, and the wrapper is
            // what gets invoked.
            Add(new Subscription(topic, subscriber, handler, Adapt(handler), handlerKind, matchers));
        }

        /// <summary>
        /// Removes the latest subscription of handler by subscriber to topic; nothing happens
        /// when there is none.
        /// </summary>
        public void RemoveSubscription(string topic, object subscriber, EventHandler handler)
        {
            RemoveSubscription(topic, subscriber, (Delegate)handler);
        }

        public void RemoveSubscription<TEventArgs>(string topic, object subscriber, EventHandler<TEventArgs> handler)
            where TEventArgs : System.EventArgs
        {
            RemoveSubscription(topic, subscriber, (Delegate)handler);
        }

        private void RemoveSubscription(string topic, object subscriber, Delegate handler)
        {
            lock (m_lock)
            {
                List<Subscription> list;
                if (!m_subscriptions.TryGetValue(topic, out list))
                {
                    return;
                }
                // Searches from the end and stops at the first match, so when there are duplicates
                // only the latest goes. Delegate Equals compares target and method, so a newly
                // built delegate for the same method still matches.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (ReferenceEquals(list[i].Subscriber, subscriber) && Equals(list[i].Method, handler))
                    {
                        Remove(list[i]);
                        return;
                    }
                }
            }
        }

        private void Add(Subscription subscription)
        {
            lock (m_lock)
            {
                List<Subscription> list;
                // A topic's list is created when its first subscription arrives.
                if (!m_subscriptions.TryGetValue(subscription.Topic, out list))
                {
                    list = new List<Subscription>();
                    m_subscriptions.Add(subscription.Topic, list);
                }
                list.Add(subscription);
            }
        }

        /// <summary>
        /// Called under m_lock.
        /// </summary>
        private void Remove(Subscription subscription)
        {
            // Tells the subscription it is being removed, before it is dropped from its topic
            // list.
            subscription.Remove();
            List<Subscription> list;
            if (m_subscriptions.TryGetValue(subscription.Topic, out list))
            {
                list.Remove(subscription);
                // Dropping the empty list lets Fire return early for a topic that has no
                // subscribers.
                if (list.Count == 0)
                {
                    m_subscriptions.Remove(subscription.Topic);
                }
            }
        }
        #endregion
    }
}
