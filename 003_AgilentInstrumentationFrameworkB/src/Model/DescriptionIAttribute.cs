/*
 * Attaches a fixed text to a code element; EnumHelper reads it from enum members and returns it
 * through GetDescription.
 */
using System;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    public class DescriptionAttribute : Attribute
    {
        private string m_description;
        public DescriptionAttribute(string value)
        {
            m_description = value;
        }

        public string GetDescription
        {
            get { return m_description; }
        }
    }
}
