using System;

namespace Agilent.Instrumentation.Framework.RemoteInterface
{
    /// <summary>
    /// Event args of "ApplicationEvent.RemoteControl": one remote command line split at ':'.
    /// </summary>
    public class ApplicationAccessArgs : EventArgs
    {
        public string[] remoteCmdArr;

        public ApplicationAccessArgs(string[] remoteCmdArr)
        {
            this.remoteCmdArr = remoteCmdArr;
        }
    }
}
