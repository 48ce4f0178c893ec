using System;

namespace Agilent.Instrumentation.Framework.UI.UISoftKeyboard
{
    /// <summary>
    /// The key tapped on the soft keyboard: its character, or a name in braces such as
    /// "{NEXT}" or "{BACKSPACE}".
    /// </summary>
    public class KeyBoardEventArgs : EventArgs
    {
        private string m_KeyboardKeyPress;

        public KeyBoardEventArgs(string keyboardKeyPress)
        {
            m_KeyboardKeyPress = keyboardKeyPress;
        }

        public string KeyboardKeyPress
        {
            get { return m_KeyboardKeyPress; }
        }
    }
}
