/*
 * Event arguments carrying one read-only log flag, set through the constructor and read through
 * EnableLog.
 */
using System;

namespace Agilent.Instrumentation.Framework.Bluejay.Event
{
    class SelfTestEnableLogChangedEvent : EventArgs
    {
        private bool m_isEnableLog = false;

        public bool EnableLog
        {
            get { return m_isEnableLog; }
        }

        public SelfTestEnableLogChangedEvent(bool enableLog) { m_isEnableLog = enableLog; }
    }
}
