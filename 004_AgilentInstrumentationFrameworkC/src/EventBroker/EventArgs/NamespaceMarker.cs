namespace Agilent.Instrumentation.Framework.EventBroker.EventArgs
{
    /// <summary>
    /// The broker passes the publishers' own EventArgs through and defines none; this type only
    /// gives the namespace that callers import (LANSetting) something to hold.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
