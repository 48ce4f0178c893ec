/*
 * Extension method that returns the DescriptionAttribute text on an enum member, found by
 * reflection on the member's field and cached per value after that.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    public static class EnumHelper
    {
        /// <summary>
        /// Static cache shared by every caller; only values that carried a description are added to
        /// it.
        /// </summary>
        private static Dictionary<Enum, DescriptionAttribute> m_descriptionDictionary = new Dictionary<Enum, DescriptionAttribute>();
        public static string GetDescription(this Enum value)
        {
            string str = null;
            if (m_descriptionDictionary.ContainsKey(value))
                str = m_descriptionDictionary[value].GetDescription;
            else
            {
                Type type = value.GetType();
                FieldInfo fieldInfo = type.GetField(value.ToString());

                DescriptionAttribute[] descriptions = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

                // Members without the attribute are not cached, so each call reflects again and
                // returns null.
                if (descriptions.Length > 0)
                {
                    m_descriptionDictionary.Add(value, descriptions[0]);
                    str = descriptions[0].GetDescription;
                }
            }
            return str;
        }
    }
}
