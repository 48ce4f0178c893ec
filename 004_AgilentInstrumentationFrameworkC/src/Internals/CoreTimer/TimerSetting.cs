namespace Agilent.Instrumentation.Framework.Core.Internals.CoreTimer
{
    /// <summary>
    /// One CoreSetting/CoreTimer entry: the element name, the period in milliseconds, the event
    /// topic raised on every tick and whether the timer runs.
    /// </summary>
    public class TimerSetting
    {
        #region Members
        string m_TimerName;
        int m_Interval;
        string m_EventID;
        bool m_Enabled;
        #endregion

        #region Properties

        /// <summary>
        /// Name of the timer (the setting element's name)
        /// </summary>
        public string TimerName
        {
            get { return m_TimerName; }
            set { m_TimerName = value; }
        }

        /// <summary>
        /// Period in milliseconds
        /// </summary>
        public int Interval
        {
            get { return m_Interval; }
            set { m_Interval = value; }
        }

        /// <summary>
        /// Event broker topic raised on every tick
        /// </summary>
        public string EventID
        {
            get { return m_EventID; }
            set { m_EventID = value; }
        }

        /// <summary>
        /// Only enabled timers are started
        /// </summary>
        public bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        #endregion
    }
}
