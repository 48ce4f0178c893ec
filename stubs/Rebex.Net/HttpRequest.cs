// Stand-in for Rebex.Net.HttpRequest (Rebex HTTP): an HTTP request, over HttpWebRequest.
using System;
using System.IO;
using System.Net;

namespace Rebex.Net
{
    /// <summary>
    /// An HTTP request. The explicit conversion wraps the HttpWebRequest that WebRequest.Create
    /// returns for an http(s) URI.
    /// </summary>
    public class HttpRequest
    {
        private readonly HttpWebRequest m_request;

        private HttpRequest(HttpWebRequest request)
        {
            m_request = request;
        }

        public static explicit operator HttpRequest(WebRequest request)
        {
            if (request == null)
                return null;

            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest == null)
                throw new InvalidCastException("Not an HTTP request: " + request.RequestUri);

            return new HttpRequest(httpRequest);
        }

        public WebHeaderCollection Headers
        {
            get { return m_request.Headers; }
        }

        public string Method
        {
            get { return m_request.Method; }
            set { m_request.Method = value; }
        }

        public string ContentType
        {
            get { return m_request.ContentType; }
            set { m_request.ContentType = value; }
        }

        public long ContentLength
        {
            get { return m_request.ContentLength; }
            set { m_request.ContentLength = value; }
        }

        public Stream GetRequestStream()
        {
            return m_request.GetRequestStream();
        }

        /// <summary>
        /// Send the request. An HTTP error status throws WebException whose Response converts to
        /// HttpResponse.
        /// </summary>
        public WebResponse GetResponse()
        {
            return m_request.GetResponse();
        }
    }
}
