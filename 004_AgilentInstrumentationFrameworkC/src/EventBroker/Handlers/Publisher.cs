using Agilent.Instrumentation.Framework.EventBroker.Interfaces;

namespace Agilent.Instrumentation.Framework.EventBroker.Handlers
{
    /// <summary>
    /// Calls the subscriber at once on the thread that raised the publication.
    /// </summary>
    public class Publisher : IHandler
    {
        public void Handle(object subscriber, System.EventHandler handler, object sender, System.EventArgs e)
        {
            handler(sender, e);
        }
    }
}
