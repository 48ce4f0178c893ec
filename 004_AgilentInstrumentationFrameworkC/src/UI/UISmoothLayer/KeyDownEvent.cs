using System;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer
{
    /// <summary>
    /// Event args of "Form.Key.Down": the key pressed on the current form.
    /// </summary>
    public class KeyDownEvent : EventArgs
    {
        public Keys mKey;

        public KeyDownEvent(Keys key)
        {
            mKey = key;
        }
    }
}
