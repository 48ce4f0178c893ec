/*
 * Holds the delegate, sender and EventArgs of one publication from the moment Background.Handle
 * queues it until a worker dequeues it and calls the delegate.
 */
using System;

namespace Agilent.Instrumentation.Framework.EventBroker.MessageData
{
    /// <summary>
    /// One publication waiting in a Background handler's queue.
    /// </summary>
    internal class BackgroundMessage
    {
        public readonly EventHandler Handler;
        public readonly object Sender;
        public readonly System.EventArgs Args;

        public BackgroundMessage(EventHandler handler, object sender, System.EventArgs args)
        {
            Handler = handler;
            Sender = sender;
            Args = args;
        }
    }
}
