/*
 * Runs each publication of one subscription on a thread-pool worker: Handle queues the message and
 * starts a worker only when none is running, and Run drains the queue one message at a time, so
 * calls to the subscriber never overlap and keep the order raised. m_running is read and written
 * only under the m_queue lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker.Interfaces;
using Agilent.Instrumentation.Framework.EventBroker.MessageData;

namespace Agilent.Instrumentation.Framework.EventBroker.Handlers
{
    /// <summary>
    /// Calls the subscriber on a worker thread and returns at once. Publications to one
    /// subscription are queued and run one after another in the order raised (CANBase takes one
    /// received frame per call).
    /// </summary>
    public class Background : IHandler
    {
        #region Declaration
        private readonly Queue<BackgroundMessage> m_queue = new Queue<BackgroundMessage>();
        private bool m_running = false;
        #endregion

        public void Handle(object subscriber, EventHandler handler, object sender, System.EventArgs e)
        {
            lock (m_queue)
            {
                m_queue.Enqueue(new BackgroundMessage(handler, sender, e));
                if (m_running)
                {
                    return;
                }
                m_running = true;
            }
            ThreadPool.QueueUserWorkItem(Run);
        }

        private void Run(object state)
        {
            while (true)
            {
                BackgroundMessage message;
                lock (m_queue)
                {
                    if (m_queue.Count == 0)
                    {
                        // Cleared under the same lock Handle checks, so a message queued after
                        // this point starts a new worker instead of being left behind.
                        m_running = false;
                        return;
                    }
                    message = m_queue.Dequeue();
                }
                // A failing call is reported and the loop goes on, so one exception does not stop
                // later messages.
                try
                {
                    message.Handler(message.Sender, message.Args);
                }
                catch (Exception ex)
                {
                    HandleException.Process("EventBroker Background handler: " + ex.Message, ex);
                }
            }
        }
    }
}
