// Stand-in for ComponentPro.Net.SecurityMode (ComponentPro mail client): how a connection is secured.
namespace ComponentPro.Net
{
    /// <summary>
    /// None: plain connection. Explicit: the session is switched to TLS (STARTTLS) after connecting.
    /// </summary>
    public enum SecurityMode
    {
        None,
        Explicit
    }
}
