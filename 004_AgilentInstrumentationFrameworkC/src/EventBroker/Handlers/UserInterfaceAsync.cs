using System.Windows.Forms;
using Agilent.Instrumentation.Framework.EventBroker.Interfaces;

namespace Agilent.Instrumentation.Framework.EventBroker.Handlers
{
    /// <summary>
    /// Queues the call to the subscriber on the UI thread (BeginInvoke) and returns at once;
    /// while no window exists yet the subscriber is called directly.
    /// </summary>
    public class UserInterfaceAsync : IHandler
    {
        public void Handle(object subscriber, System.EventHandler handler, object sender, System.EventArgs e)
        {
            Control control = UserInterface.GetUIControl(subscriber);
            if (control != null)
            {
                control.BeginInvoke(handler, new object[] { sender, e });
            }
            else
            {
                handler(sender, e);
            }
        }
    }
}
