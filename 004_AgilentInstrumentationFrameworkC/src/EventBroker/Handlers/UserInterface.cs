using System.Windows.Forms;
using Agilent.Instrumentation.Framework.EventBroker.Interfaces;

namespace Agilent.Instrumentation.Framework.EventBroker.Handlers
{
    /// <summary>
    /// Calls the subscriber on the UI thread and waits for it: through Invoke when raised on
    /// another thread, directly when raised on the UI thread or while no window exists yet.
    /// </summary>
    public class UserInterface : IHandler
    {
        public void Handle(object subscriber, System.EventHandler handler, object sender, System.EventArgs e)
        {
            Control control = GetUIControl(subscriber);
            if (control != null && control.InvokeRequired)
            {
                control.Invoke(handler, new object[] { sender, e });
            }
            else
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// A control whose thread runs the UI: the subscriber itself when it is a control with a
        /// window, else the first open form with a window; null when there is none.
        /// </summary>
        internal static Control GetUIControl(object subscriber)
        {
            Control control = subscriber as Control;
            if (control != null && control.IsHandleCreated && !control.IsDisposed)
            {
                return control;
            }
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.IsHandleCreated && !form.IsDisposed)
                    {
                        return form;
                    }
                }
            }
            catch (System.InvalidOperationException)
            {
                // The form list changed on the UI thread while it was read here: take none.
            }
            return null;
        }
    }
}
