// Stand-in for Rebex.Net.HttpRequestCreator (Rebex HTTP): registration of the HTTP requestor.
namespace Rebex.Net
{
    /// <summary>
    /// The requests of this stand-in are the framework's own HttpWebRequest, which is registered
    /// for http and https already; Register has nothing left to do.
    /// </summary>
    public class HttpRequestCreator
    {
        public void Register()
        {
        }
    }
}
