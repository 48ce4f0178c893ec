/*
 * Describes one setting file in a protocol package, with every serialized member written as an XML
 * attribute. Setting the Category string also derives the typed SettingCategory. That enum is
 * XmlIgnore'd, so only the string travels in XML, and the enum is rebuilt whenever the string is
 * deserialized.
 */
using System.Xml.Serialization;
namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    public class ProtocolSetting
    {
        [XmlAttribute]
        public string FileName { get; set; }
        [XmlAttribute]
        public string Version { get; set; }
        private string m_category;
        [XmlAttribute]
        public string Category
        {
            get
            {
                return m_category;
            }
            set
            {
                // An unchanged value returns early; before the first assignment the field is null
                // and SettingCategory is None, so assigning null also returns here and leaves
                // None.
                if (m_category == value)
                {
                    return;
                }
                m_category = value;
                // Matching is exact and case-sensitive: "LabwareTable" gives LabwareTable, but
                // "labwaretable" or any other unlisted text gives None.
                switch (m_category)
                {
                    case "LabwareTable":
                        this.SettingCategory = SettingCategory.LabwareTable;
                        break;

                    case "ThermalConfig":
                        this.SettingCategory = SettingCategory.ThermalConfig;
                        break;

                    case "LabwareDictionary":
                        this.SettingCategory = SettingCategory.LabwareDictionary;
                        break;

                    default:
                        this.SettingCategory = SettingCategory.None;
                        break;
                }
            }
        }
        /// <summary>
        /// The setter is private, so only the Category setter changes this value.
        /// </summary>
        [XmlIgnore]
        public SettingCategory SettingCategory { get; private set; }
    }
}
