/*
 * Keeps a layer drawn pressed between pointer down and up, and offers remote commands to
 * subscribers through the event broker. The constructor registers the publication under a name
 * built from the form and layer names, and disposing removes it under the same stored name. A
 * remote command string is split at its first space into the two arguments of
 * RemoteCommandEventArgs.
 */
using System;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UI.UITitleLayer;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.UI.UIButton
{
    /// <summary>
    /// A layer that is drawn pressed while touched. Its tap is published as "Form.Name.Click";
    /// a remote command is published as "Form.Name.UIButtonRemoteFireEvent".
    /// </summary>
    public class UIButton : Agilent.Instrumentation.Framework.UI.UILayer.UILayer
    {
        public event EventHandler UIButtonRemoteFireEvent;
        private string m_RemoteEventName;

        public UIButton(UITitleLayerProperties p)
            : base(p)
        {
            // Form "Main" and name "Ok" give "Main.Ok.UIButtonRemoteFireEvent"; the name is kept
            // so the removal matches the registration.
            m_RemoteEventName = p.FormName + "." + p.Name + ".UIButtonRemoteFireEvent";
            CEventBroker.getInstance().AddPublication(m_RemoteEventName, this, ref UIButtonRemoteFireEvent);
        }

        protected override void UIBaseMouseDown(object sender, MouseEventArgs e)
        {
            Pressed = true;
            base.UIBaseMouseDown(sender, e);
        }

        protected override void UIBaseMouseUp(object sender, MouseEventArgs e)
        {
            Pressed = false;
            base.UIBaseMouseUp(sender, e);
        }

        /// <summary>
        /// args is "command input"; the command is handed on without pointer input.
        /// </summary>
        public override void RaiseRemoteAccessMethod(object args, ref object rets)
        {
            string command = args as string;
            // Nothing is raised when args is not a string or when no handler is attached.
            if (command == null || UIButtonRemoteFireEvent == null)
            {
                return;
            }
            // Only the first space splits: "reset" gives Arg1 "reset" and an empty Arg2, and "set
            // a b" gives Arg2 "a b".
            int space = command.IndexOf(' ');
            string arg1 = space < 0 ? command : command.Substring(0, space);
            string arg2 = space < 0 ? string.Empty : command.Substring(space + 1);
            UIButtonRemoteFireEvent(this, new RemoteCommandEventArgs(arg1, arg2));
        }

        protected override void UIBaseDisposing()
        {
            CEventBroker.getInstance().RemovePublication(m_RemoteEventName, this, ref UIButtonRemoteFireEvent);
            base.UIBaseDisposing();
        }
    }
}
