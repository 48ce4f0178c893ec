/*
 * Holds a list of test point properties and saves or loads it through a file manager. Each save or
 * load passes the file manager an array of this instance's registered property types. Loading
 * changes only the property list and leaves the rest of the instance as it was.
 */
using System;
using System.Collections.Generic;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.PropertiesExtensibility
{
    public class ProtocolMapping
    {
        FileManager<ProtocolMapping> m_fileManager = new FileManager<ProtocolMapping>();

        public ProtocolMapping()
        {
            TestPointProperties = new List<TestPointPropertyBase>();
            RegisteredPropertiesType = new List<Type>();
        }

        public List<TestPointPropertyBase> TestPointProperties { get; set; }

        List<Type> RegisteredPropertiesType { get; set; }

        public void Load(string filename)
        {
            // The loaded properties replace those of this instance.
            var loaded = m_fileManager.Load(RegisteredPropertiesType.ToArray(), filename);
            // Takes over the loaded object's list itself rather than copying its items into the
            // current list.
            TestPointProperties = loaded.TestPointProperties;
        }

        public void Save(string filename)
        {
            m_fileManager.Write(this, RegisteredPropertiesType.ToArray(), filename);          
        }
    }
}
