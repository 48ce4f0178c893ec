// Stand-in for Rebex.Net.HttpResponse (Rebex HTTP): an HTTP response, over HttpWebResponse.
using System;
using System.IO;
using System.Net;

namespace Rebex.Net
{
    /// <summary>
    /// An HTTP response: status code and body stream. The explicit conversion wraps the
    /// HttpWebResponse of a request or of a WebException.
    /// </summary>
    public class HttpResponse : IDisposable
    {
        private readonly HttpWebResponse m_response;

        private HttpResponse(HttpWebResponse response)
        {
            m_response = response;
        }

        public static explicit operator HttpResponse(WebResponse response)
        {
            if (response == null)
                return null;

            HttpWebResponse httpResponse = response as HttpWebResponse;
            if (httpResponse == null)
                throw new InvalidCastException("Not an HTTP response: " + response.ResponseUri);

            return new HttpResponse(httpResponse);
        }

        public HttpStatusCode StatusCode
        {
            get { return m_response.StatusCode; }
        }

        public Stream GetResponseStream()
        {
            return m_response.GetResponseStream();
        }

        public void Dispose()
        {
            m_response.Close();
        }
    }
}
