/*
 * Pairs a type's events with their publication attributes and its methods with their subscription
 * attributes, reading the type and each of its base classes. Both methods walk from the given type
 * up the BaseType chain and read only the members declared at each level. They return one pair per
 * attribute found, in the order of that walk, and keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Agilent.Instrumentation.Framework.EventBroker.Attributes
{
    /// <summary>
    /// Finds the [EventPublication] events and [EventSubscription] methods of a type for
    /// CEventBroker.Register: instance members, public or not, including those of base classes.
    /// </summary>
    internal static class AttributeReader
    {
        /// <summary>
        /// DeclaredOnly makes each level report only its own members, so the BaseType loops meet
        /// each member once and still reach private members of base classes, which a single query
        /// on the derived type would leave out.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static List<KeyValuePair<EventInfo, EventPublicationAttribute>> GetPublications(Type type)
        {
            List<KeyValuePair<EventInfo, EventPublicationAttribute>> result = new List<KeyValuePair<EventInfo, EventPublicationAttribute>>();
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (EventInfo ei in t.GetEvents(Members))
                {
                    // An event that carries two publication attributes yields two pairs, one for
                    // each attribute.
                    foreach (EventPublicationAttribute attr in ei.GetCustomAttributes(typeof(EventPublicationAttribute), false))
                    {
                        result.Add(new KeyValuePair<EventInfo, EventPublicationAttribute>(ei, attr));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An overridden method is taken once, from the most derived class, with the attributes
        /// of every level, so it is not called twice.
        /// </summary>
        public static List<KeyValuePair<MethodInfo, EventSubscriptionAttribute>> GetSubscriptions(Type type)
        {
            List<KeyValuePair<MethodInfo, EventSubscriptionAttribute>> result = new List<KeyValuePair<MethodInfo, EventSubscriptionAttribute>>();
            Dictionary<MethodInfo, bool> seen = new Dictionary<MethodInfo, bool>();
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(Members))
                {
                    if (mi.IsVirtual)
                    {
                        // Overrides share one base definition, and the walk starts at the most
                        // derived type, so the first one met is the most derived override and the
                        // base versions met later are skipped.
                        MethodInfo baseDefinition = mi.GetBaseDefinition();
                        if (seen.ContainsKey(baseDefinition))
                        {
                            continue;
                        }
                        seen.Add(baseDefinition, true);
                    }
                    foreach (EventSubscriptionAttribute attr in mi.GetCustomAttributes(typeof(EventSubscriptionAttribute), true))
                    {
                        result.Add(new KeyValuePair<MethodInfo, EventSubscriptionAttribute>(mi, attr));
                    }
                }
            }
            return result;
        }
    }
}
