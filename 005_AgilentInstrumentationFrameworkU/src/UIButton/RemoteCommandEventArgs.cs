using System;

namespace Agilent.Instrumentation.Framework.UI.UIButton
{
    /// <summary>
    /// A command sent to a button by the remote interface: "expand 12" gives Arg1 "expand" and
    /// Arg2 "12".
    /// </summary>
    public class RemoteCommandEventArgs : EventArgs
    {
        private string m_Arg1;
        private string m_Arg2;

        public RemoteCommandEventArgs(string arg1, string arg2)
        {
            m_Arg1 = arg1;
            m_Arg2 = arg2;
        }

        public string Arg1
        {
            get { return m_Arg1; }
        }

        public string Arg2
        {
            get { return m_Arg2; }
        }
    }
}
