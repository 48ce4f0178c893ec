/*
 * Keeps a process-wide list of property types that callers can register, read back as an array, or
 * empty.
 */
using System;
using System.Collections.Generic;

namespace Agilent.Exquisitor.Compact.PropertiesExtensibility
{
    public static class PropertyServiceManager
    {
        /// <summary>
        /// This list is static, so every caller shares it, and a type registered twice is stored
        /// twice.
        /// </summary>
        static List<Type> m_typeList = new List<Type>();
        
        public static void RegisterPropertyType(Type type)
        {
            m_typeList.Add ( type );
        }

        public static Type[] GetAll()
        {
            // ToArray returns a copy, so types registered later do not appear in an array already
            // returned.
            return m_typeList.ToArray();
        }

        public static void ClearAll()
        {
            m_typeList.Clear();
        }
    }
}
