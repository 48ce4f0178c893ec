using System;


namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// Replacement object for the DateTime.Now property, based on the elapsed tick count since the last start or reset.
    /// SystemDateTime.Now is static equivalent for the DateTime.Now.
    /// </summary>
    public static class SystemDateTime
    {
        private static DateTime m_start;
        private static int m_startTick;

        static SystemDateTime()
        {
            m_start = DateTime.Now;
            m_startTick = Environment.TickCount;
        }

        public static void Reset()
        {
            m_start = DateTime.Now;
            m_startTick = Environment.TickCount;
        }
        // Returns time in format of DateTime structure
        public static DateTime Now
        {
            get
            {
                int currentTick = Environment.TickCount;
                // Integer subtraction wraps, so the result stays right when TickCount changes
                // sign. After about 24.8 days it turns negative.
                int elapsedMs = currentTick - m_startTick;
                if (elapsedMs > 0) return m_start.AddMilliseconds(elapsedMs);

                // When no positive elapsed time is available, the base resynchronises with the
                // wall clock instead of going backwards.
                m_start = DateTime.Now;
                m_startTick = Environment.TickCount;
                return m_start;
            }
        }
    }
}
