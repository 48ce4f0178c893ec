using Agilent.Exquisitor.Compact.Infrastructure;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.ThermalCycler
{
    /// <summary>
    /// Set thermal temperature with duration operation
    /// </summary>
    public class SetThermalTempWithDuration : SetThermalTemp
    {
        /// <summary>
        /// This starts at 1 so that the default lies inside MinDuration..MaxDuration; a default of
        /// 0 would sit below the minimum.
        /// </summary>
        private ushort m_duration = 1; // in seconds

        /// <summary>
        /// Initial SetThermalTempWithDuration instance
        /// </summary>
        public SetThermalTempWithDuration()
            :base()
        {
            // The Module set to the thermal cycler by SetThermalTemp is inherited, and only the
            // name changes.
            m_name = "Set Thermal Temp with Duration";
        }

        #region Properties

        /// <summary>
        /// Gets or sets custom duration
        /// </summary>
        [XmlAttribute]
        public bool UseCustomDuration { get; set; }

        /// <summary>
        /// Gets or sets custom temperature duration in seconds
        /// </summary>
        [XmlAttribute]
        public ushort Duration
        {
            get { return m_duration; }
            // The value is clamped into 1..65534 seconds, so 0 becomes 1 and 65535
            // (ushort.MaxValue) becomes 65534.
            set { m_duration = Util.GetValidValueInRange(value, MinDuration, MaxDuration); }
        }

        /// <summary>
        /// Gets or sets Minimum value for Duration
        /// </summary>
        [XmlIgnore]
        public ushort MinDuration { get { return 1; } }

        /// <summary>
        /// Gets or sets Maximum value for Duration
        /// </summary>
        [XmlIgnore]
        public ushort MaxDuration { get { return 65534; } }

        #endregion
    }
}
