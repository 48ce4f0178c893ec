/*
 * Lets one thread wait on a two-step exchange of CAN messages while another thread reports its
 * progress. SetResponse releases WaitResponse. SetComplete records the completion time and
 * releases both waits, so a thread waiting for the response is not left blocked when the
 * completion arrives first. SetAbort stores an exception and releases both waits. Each wait checks
 * that exception before and after blocking, so an abort that came earlier or during the wait is
 * rethrown instead of returning.
 */
using System;
using Agilent.Common.Compact.IO;
using System.Threading;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class HandshakeResult
    {
        public void SetResponse(CANData response)
        {
            // This marks the caller's CANData object itself, not a copy.
            response.HandshakeLevel = HandshakeLevel.Responsed;
            m_response = response;
            m_waitResponse.Set();
        }

        public void SetAbort(Exception ex)
        {
            m_lastState = ex;
            m_waitResponse.Set();
            m_waitCompletion.Set();
        }

        public void SetComplete(CANData completion)
        {
            completion.HandshakeLevel = HandshakeLevel.Completed;
            m_completedTime = DateTime.Now;

            m_complete = completion;
            m_waitCompletion.Set();
            m_waitResponse.Set();
        }

        /// <summary>
        /// WaitOne without a timeout blocks until a Set call and then returns true. After Dispose
        /// has closed the event, it throws ObjectDisposedException.
        /// </summary>
        public bool WaitResponse()
        {
            if (m_lastState != null) throw m_lastState;
            bool wait = m_waitResponse.WaitOne();
            if (m_lastState != null) throw m_lastState;
            return wait;
        }

        public bool WaitCompletion()
        {
            if (m_lastState != null) throw m_lastState;
            bool wait = m_waitCompletion.WaitOne();
            if (m_lastState != null) throw m_lastState;
            return wait;
        }

        public void Dispose()
        {
            m_waitResponse.Close();
            m_waitCompletion.Close();
        }

        public DateTime CompletedTime
        {
            get { return m_completedTime; }
        }

        private Exception m_lastState;
        private CANData m_response;
        private CANData m_complete;
        /// <summary>
        /// Manual reset: once set, the event stays signalled, so every later wait returns at once.
        /// </summary>
        private ManualResetEvent m_waitResponse = new ManualResetEvent(false);
        private ManualResetEvent m_waitCompletion = new ManualResetEvent(false);

        /// <summary>
        /// Stays MinValue until SetComplete runs.
        /// </summary>
        private DateTime m_completedTime = DateTime.MinValue;
    }
}
