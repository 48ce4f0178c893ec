namespace Agilent.Instrumentation.Framework.Core.DateAndTime
{
    /// <summary>
    /// One time zone as the OS keeps it (TIME_ZONE_INFORMATION): biases in minutes, where local
    /// time = UTC - Bias, the standard and daylight names with their change-over dates, and the
    /// name shown in lists.
    /// </summary>
    public class TimeZoneInformation
    {
        #region Members
        int m_Bias;
        string m_StandardName = string.Empty;
        SYSTEMTIME m_StandardDate;
        int m_StandardBias;
        string m_DaylightName = string.Empty;
        SYSTEMTIME m_DaylightDate;
        int m_DaylightBias;
        string m_DisplayName = string.Empty;
        #endregion

        #region Properties

        public int Bias
        {
            get { return m_Bias; }
            set { m_Bias = value; }
        }

        public string StandardName
        {
            get { return m_StandardName; }
            set { m_StandardName = value; }
        }

        public SYSTEMTIME StandardDate
        {
            get { return m_StandardDate; }
            set { m_StandardDate = value; }
        }

        public int StandardBias
        {
            get { return m_StandardBias; }
            set { m_StandardBias = value; }
        }

        public string DaylightName
        {
            get { return m_DaylightName; }
            set { m_DaylightName = value; }
        }

        public SYSTEMTIME DaylightDate
        {
            get { return m_DaylightDate; }
            set { m_DaylightDate = value; }
        }

        public int DaylightBias
        {
            get { return m_DaylightBias; }
            set { m_DaylightBias = value; }
        }

        /// <summary>
        /// Name shown in the time zone list; the OS call does not carry it.
        /// </summary>
        public string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }

        #endregion
    }
}
