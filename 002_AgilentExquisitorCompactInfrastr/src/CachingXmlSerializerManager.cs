using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// Keeps one XmlSerializer per set of extra types, because a serializer built with extra
    /// types is a new dynamic assembly that is never unloaded.
    /// </summary>
    public static class CachingXmlSerializerManager
    {
        private static readonly Dictionary<string, XmlSerializer> s_serializers = new Dictionary<string, XmlSerializer>();

        /// <summary>
        /// Returns the serializer registered for the key, or null.
        /// </summary>
        public static XmlSerializer Get(Type[] key)
        {
            XmlSerializer serializer;
            lock (s_serializers)
            {
                s_serializers.TryGetValue(GetKey(key), out serializer);
            }
            return serializer;
        }

        /// <summary>
        /// Registers the serializer for the key and returns it.
        /// </summary>
        public static XmlSerializer Create(Type[] key, XmlSerializer serializer)
        {
            lock (s_serializers)
            {
                s_serializers[GetKey(key)] = serializer;
            }
            return serializer;
        }

        private static string GetKey(Type[] key)
        {
            return string.Join(";", key.Select(n => n.AssemblyQualifiedName).ToArray());
        }
    }
}
