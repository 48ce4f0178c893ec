namespace Agilent.Instrumentation.Framework.EventBroker.Interfaces
{
    /// <summary>
    /// How a subscription is called: Handlers.Publisher, UserInterface, UserInterfaceAsync or
    /// Background. Each subscription holds its own instance.
    /// </summary>
    public interface IHandler
    {
        /// <summary>
        /// Calls handler (the subscriber's method) with sender and e on this handler's thread.
        /// </summary>
        void Handle(object subscriber, System.EventHandler handler, object sender, System.EventArgs e);
    }
}
