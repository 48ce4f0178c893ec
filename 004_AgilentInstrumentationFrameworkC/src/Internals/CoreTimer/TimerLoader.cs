using System;
using System.Collections.Generic;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.Core.Internals.CoreTimer
{
    /// <summary>
    /// Starts the core timers of AppSetting.xml. Each enabled timer publishes its EventID through
    /// the event broker and raises it once per Interval, on the UI thread, while the application's
    /// message loop runs.
    /// </summary>
    public class TimerLoader
    {
        #region Fields

        /// <summary>
        /// The running timers; kept so that they are not collected.
        /// </summary>
        private static List<TimerLoader> m_Timers = new List<TimerLoader>();

        private System.Windows.Forms.Timer m_Timer;
        private TimerSetting m_Setting;

        /// <summary>
        /// Publication raised on every tick.
        /// </summary>
        public EventHandler OnTimerTick;

        #endregion

        private TimerLoader(TimerSetting setting)
        {
            m_Setting = setting;

            CEventBroker.getInstance().AddPublication(setting.EventID, this, ref OnTimerTick);

            m_Timer = new System.Windows.Forms.Timer();
            m_Timer.Interval = setting.Interval;
            m_Timer.Tick += new EventHandler(Timer_Tick);
            m_Timer.Enabled = true;
        }

        /// <summary>
        /// Start every enabled timer in the list; disabled ones are skipped.
        /// </summary>
        public static void LoadTimers(TimerSettingCollection timerList)
        {
            foreach (TimerSetting setting in timerList)
            {
                if (!setting.Enabled)
                {
                    continue;
                }

                try
                {
                    m_Timers.Add(new TimerLoader(setting));
                }
                catch (Exception ex)
                {
                    HandleException.Process("TimerLoader.cs - LoadTimers() : " + setting.TimerName + " : " + ex.Message);
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (OnTimerTick != null)
            {
                OnTimerTick(this, EventArgs.Empty);
            }
        }
    }
}
