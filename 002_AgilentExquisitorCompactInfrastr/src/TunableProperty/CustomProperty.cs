/*
 * Bindable model of one tunable property with display text, unit choice, input limits and a
 * permission flag. Most setters raise PropertyChanged with the property's name; PropertyName,
 * UnitList, NumberOfDecimalPlace, MinRange and MaxRange are plain auto-properties and raise
 * nothing. IsEditable, Description, UnitList, MinRange and MaxRange are XmlIgnore'd, so after
 * deserialization they keep the values the constructor gave them.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Agilent.Exquisitor.Compact.Infrastructure.TunableProperty
{
    public class CustomProperty : INotifyPropertyChanged
    {
        private bool m_isEditable;
        private string m_description;
        private string m_displayName;
        private SupportedUnit m_unitInfo;
        private double m_minInput;
        private double m_maxInput;
        /// <summary>
        /// Backs IsRequireAdvancedUserLevelAndAbovePermission.
        /// </summary>
        private bool m_m_isRequireAdvancedUserLevelAndAbovePermission;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The constructor goes through the setters, but PropertyChanged has no subscribers yet, so
        /// no events fire. All numeric limits start at 0.0, NumberOfDecimalPlace at 0 and UnitInfo
        /// at an empty SupportedUnit.
        /// </summary>
        public CustomProperty()
        {
            IsEditable = false;
            PropertyName = string.Empty;
            DisplayName = string.Empty;
            UnitList = new List<SupportedUnit>();
            UnitInfo = new SupportedUnit();
            MinInput = 0.0;
            MaxInput = 0.0;
            MinRange = 0.0;
            MaxRange = 0.0;
            IsRequireAdvancedUserLevelAndAbovePermission = false;
        }

        [XmlIgnore]
        public bool IsEditable
        {
            get
            {
                return m_isEditable;
            }
            set
            {
                // The notifying setters raise the event on every assignment, even when the new
                // value equals the old one.
                m_isEditable = value;
                RaisePropertyChanged("IsEditable");
            }
        }
        [XmlAttribute]
        public string PropertyName { get; set; }
        [XmlIgnore]
        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
                RaisePropertyChanged("Description");
            }
        }
        [XmlAttribute]
        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
            set
            {
                m_displayName = value;
                RaisePropertyChanged("DisplayName");
            }
        }
        /// <summary>
        /// Not serialized, so after loading this holds only the empty list the constructor made,
        /// while UnitInfo is read back as a child element.
        /// </summary>
        [XmlIgnore]
        public List<SupportedUnit> UnitList { get; set; }
        [XmlElement]
        public SupportedUnit UnitInfo
        {
            get
            {
                return m_unitInfo;
            }
            set
            {
                m_unitInfo = value;
                RaisePropertyChanged("UnitInfo");
            }
        }

        [XmlAttribute("DecimalPlace")]
        public uint NumberOfDecimalPlace { get; set; }
        /// <summary>
        /// Saved as the XML attribute "Min", and MaxInput as "Max".
        /// </summary>
        [XmlAttribute("Min")]
        public double MinInput
        {
            get
            {
                return m_minInput;
            }
            set
            {
                m_minInput = value;
                RaisePropertyChanged("MinInput");
            }
        }

        [XmlAttribute("Max")]
        public double MaxInput
        {
            get
            {
                return m_maxInput;
            }
            set
            {
                m_maxInput = value;
                RaisePropertyChanged("MaxInput");
            }
        }
        /// <summary>
        /// MinRange and MaxRange are separate from MinInput and MaxInput and stay out of XML, so
        /// after loading they read 0.0 until set.
        /// </summary>
        [XmlIgnore]
        public double MinRange { get; set; }
        [XmlIgnore]
        public double MaxRange { get; set; }
        [XmlAttribute]
        public bool IsRequireAdvancedUserLevelAndAbovePermission
        {
            get
            {
                return m_m_isRequireAdvancedUserLevelAndAbovePermission;
            }
            set
            {
                m_m_isRequireAdvancedUserLevelAndAbovePermission = value;
                RaisePropertyChanged("IsRequireAdvancedUserLevelAndAbovePermission");
            }
        }

        /// <summary>
        /// Raises nothing when no one has subscribed; otherwise passes this object as the sender.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
