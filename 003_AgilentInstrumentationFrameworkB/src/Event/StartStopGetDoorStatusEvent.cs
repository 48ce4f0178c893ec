/*
 * Event arguments carrying one read-only start-or-stop flag, set by the constructor and read
 * through isStart.
 */
using System;

namespace Agilent.Instrumentation.Framework.Bluejay.Event
{
    class StartStopGetDoorStatusEvent : EventArgs
    {
        private bool m_isStart;

        public bool isStart
        {
            get { return m_isStart; }
        }

        public StartStopGetDoorStatusEvent(bool isStart) { m_isStart = isStart; }
    }
}
