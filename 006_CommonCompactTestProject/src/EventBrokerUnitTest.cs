using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The event broker every screen and the core talk through. Each test uses its own topics,
    /// because the broker is one instance for the whole run.
    /// </summary>
    [TestClass]
    public class EventBrokerUnitTest
    {
        /// <summary>
        /// Subscribes the way the screens do: a private method with the attribute.
        /// </summary>
        private class Screen
        {
            public int Clicks = 0;

            [EventSubscription("EventBrokerTest.OK.Click", typeof(Publisher))]
            private void OK_Click(object sender, EventArgs e)
            {
                Clicks++;
            }
        }

        [TestMethod]
        public void TestAddPublicationReachesRegisteredPrivateSubscription()
        {
            Screen screen = new Screen();
            CEventBroker.getInstance().Register(screen);
            EventHandler click = null;
            CEventBroker.getInstance().AddPublication("EventBrokerTest.OK.Click", this, ref click);

            click(this, EventArgs.Empty);

            Assert.AreEqual(1, screen.Clicks);
            CEventBroker.getInstance().Unregister(screen);
        }

        /// <summary>
        /// A screen that also adds its attributed method with AddSubscription (as the run page
        /// does for the waste bin) is called once: a second call would open a second warning.
        /// </summary>
        [TestMethod]
        public void TestMethodSubscribedByAttributeAndAddSubscriptionCalledOnce()
        {
            Screen screen = new Screen();
            CEventBroker.getInstance().Register(screen);
            EventHandler handler = (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), screen, "OK_Click");
            CEventBroker.getInstance().AddSubscription("EventBrokerTest.OK.Click", screen, handler, new Publisher());
            EventHandler click = null;
            CEventBroker.getInstance().AddPublication("EventBrokerTest.OK.Click", this, ref click);

            click(this, EventArgs.Empty);

            Assert.AreEqual(1, screen.Clicks);
            CEventBroker.getInstance().RemoveSubscription("EventBrokerTest.OK.Click", screen, handler);
            CEventBroker.getInstance().Unregister(screen);
        }

        [TestMethod]
        public void TestUserInterfaceHandlerRunsOnUIThreadWhenRaisedFromWorker()
        {
            int handlerThread = -1;
            EventHandler handler = delegate(object sender, EventArgs e) { handlerThread = Thread.CurrentThread.ManagedThreadId; };
            EventHandler statusChanged = null;
            CEventBroker.getInstance().AddSubscription("EventBrokerTest.StatusChanged", this, handler, new UserInterface());
            CEventBroker.getInstance().AddPublication("EventBrokerTest.StatusChanged", this, ref statusChanged);
            using (Form form = new Form())
            {
                form.Show();
                Thread worker = new Thread(delegate() { statusChanged(this, EventArgs.Empty); });
                worker.Start();
                // The worker waits in Invoke until this (the UI) thread pumps its messages.
                for (DateTime end = DateTime.Now.AddSeconds(10); !worker.Join(10) && DateTime.Now < end; )
                    Application.DoEvents();
                Assert.IsFalse(worker.IsAlive, "the handler never ran on the UI thread");
            }

            Assert.AreEqual(Thread.CurrentThread.ManagedThreadId, handlerThread);
            CEventBroker.getInstance().RemoveSubscription("EventBrokerTest.StatusChanged", this, handler);
        }

        [TestMethod]
        public void TestRemoveSubscriptionStopsDelivery()
        {
            int calls = 0;
            EventHandler handler = delegate(object sender, EventArgs e) { calls++; };
            EventHandler changed = null;
            CEventBroker.getInstance().AddPublication("EventBrokerTest.Changed", this, ref changed);
            CEventBroker.getInstance().AddSubscription("EventBrokerTest.Changed", this, handler, new Publisher());
            changed(this, EventArgs.Empty);

            CEventBroker.getInstance().RemoveSubscription("EventBrokerTest.Changed", this, handler);
            changed(this, EventArgs.Empty);

            Assert.AreEqual(1, calls);
        }
    }
}
