/*
 * Wraps one HTTP request made by WebRequest.Create and sends it as a JSON GET, a JSON POST, or a
 * GET whose body is saved to a file, reducing each outcome to a RedCargoWebResponse.
 * HttpRequestorHelper.RegisterRequestor registers the Rebex HttpRequestCreator, which lets
 * WebRequest.Create return the Rebex HttpRequest the constructor casts to, so it has to run before
 * any helper is built. Callers add headers and then call a request method. Error replies arrive
 * through WebException and are read the same way as successful ones, through
 * GetRedCargoWebResponse.
 */
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using System;
using System.Net;
using System.Text;
using System.IO;
using Rebex.Net;

namespace Agilent.Instrumentation.Framework.Core.RedCargoServices
{
    public static class HttpRequestorHelper
    {
        /// <summary>
        /// Register Requestor. This method must be called first before doing HTTP based method.
        /// </summary>
        public static void RegisterRequestor()
        {
            // A registration failure is only logged and swallowed, so nothing here tells the
            // caller that later requests lack the Rebex handler.
            try
            {
                var httpRequestCreator = new HttpRequestCreator();
                httpRequestCreator.Register();
            }
            catch (Exception ex)
            {
                HandleException.Process("RequestorHelper.RegisterRequestor", ex);
            }
        }
    }
    
    public class WebRequestHelper
    {
        private const string GET_METHOD = "GET";
        private const string POST_METHOD = "POST";
        private const string REQUEST_CONTENT_TYPE_JSON   = "application/json; charset=utf-8";
        private const string REQUEST_CONTENT_TYPE_STREAM = "application/octet-stream;";
        /// <summary>
        /// The single request built from the URI; each method below sets its method and content
        /// type on it and sends it.
        /// </summary>
        private HttpRequest m_httpWebRequest;
        /// <summary>
        /// Read between chunks in GetStreamWebRequest; setting it true ends the copy after the
        /// current chunk, leaving a partial file while isDone still comes back true. Nothing resets
        /// it, so a cancelled instance also stops after the first chunk of any later download.
        /// </summary>
        private bool m_isGetStreamWebRequestCancel = false;

        /// <summary>
        /// Class Constructor from uri
        /// </summary>
        public WebRequestHelper(string uri)
        {
            m_httpWebRequest = (HttpRequest)WebRequest.Create(uri);
        }

        public bool IsGetStreamWebRequestCancel
        {
            get
            {
                return m_isGetStreamWebRequestCancel;
            }
            set
            {
                m_isGetStreamWebRequestCancel = value;
            }
        }

        /// <summary>
        /// Send http web request header
        /// </summary>
        public void SendHttpWebRequestHeader(string xaConstant, string xaValue)
        {
            // Headers have to be added before a request method runs, since those methods send the
            // request.
            m_httpWebRequest.Headers.Add(xaConstant, xaValue);
        }

        /// <summary>
        /// Handle Get Json based web request
        /// </summary>
        public RedCargoWebResponse GetWebRequest()
        {
            RedCargoWebResponse redCargoWebResponse = new RedCargoWebResponse();

            try
            {
                m_httpWebRequest.Method = GET_METHOD;
                m_httpWebRequest.ContentType = REQUEST_CONTENT_TYPE_JSON;

                // Status codes the client treats as errors arrive as a WebException instead of
                // through this using block.
                using (HttpResponse response = (HttpResponse)m_httpWebRequest.GetResponse())
                {
                    redCargoWebResponse = this.GetRedCargoWebResponse(response);
                }
            }
            catch (WebException ex)
            {
                DebugLogger.Instance.AddDebug("WebRequestHelper", "GetWebRequest()", ex.ToString());
                // ex.Response is null when no HTTP reply arrived, e.g. a DNS or connection
                // failure, which leaves statusCode 0 and content null in the result.
                using (HttpResponse response = (HttpResponse)ex.Response)
                {
                    if (response != null)
                        redCargoWebResponse = this.GetRedCargoWebResponse(response);
                }
            }
            
            DebugLogger.Instance.AddDebug("WebRequestHelper", "GetWebRequest()", 
                string.Format("Status Code: {0}, Code Desc: {1}", redCargoWebResponse.statusCode, redCargoWebResponse.statusCodeDescription));
            
            return redCargoWebResponse;
        }

        /// <summary>
        /// Handle Post Json based web request 
        /// </summary>
        public RedCargoWebResponse PostWebRequest(string jsonString)
        {
            RedCargoWebResponse redCargoWebResponse = new RedCargoWebResponse();

            // ContentLength is the UTF-8 byte count, not the character count; e.g. a two-character
            // string containing é sends three bytes.
            var data = System.Text.Encoding.UTF8.GetBytes(jsonString);
            
            try
            {
                m_httpWebRequest.Method = POST_METHOD;
                m_httpWebRequest.ContentType = REQUEST_CONTENT_TYPE_JSON;
                m_httpWebRequest.ContentLength = data.Length;

                // The body is written and its stream closed before GetResponse reads the reply.
                using (Stream stream = m_httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (HttpResponse response = (HttpResponse)m_httpWebRequest.GetResponse())
                {
                    redCargoWebResponse = this.GetRedCargoWebResponse(response);
                }
            }
            catch (WebException ex)
            {
                // Same recovery as GetWebRequest, except that the exception text is not logged
                // here.
                using (HttpResponse response = (HttpResponse)ex.Response)
                {
                    if (response != null)
                        redCargoWebResponse = this.GetRedCargoWebResponse(response);
                }
            }

            DebugLogger.Instance.AddDebug("WebRequestHelper", "PostWebRequest()", 
                string.Format("Status Code: {0}, Code Desc: {1}", redCargoWebResponse.statusCode, redCargoWebResponse.statusCodeDescription));
            return redCargoWebResponse;
        }

        /// <summary>
        /// Format and populate red cargo web response.
        /// </summary>
        private RedCargoWebResponse GetRedCargoWebResponse(HttpResponse httpWebResponse)
        {
            RedCargoWebResponse redCargoWebResponse = new RedCargoWebResponse();
            // statusCode keeps the number and statusCodeDescription the status's ToString name,
            // e.g. 404 and NotFound.
            redCargoWebResponse.statusCode = (int)httpWebResponse.StatusCode;
            redCargoWebResponse.statusCodeDescription = httpWebResponse.StatusCode.ToString();

            using (Stream stream = httpWebResponse.GetResponseStream())
            {
                // StreamReader decodes as UTF-8 by default, detecting a byte order mark, and the
                // text is encoded back to UTF-8, so content holds the body as UTF-8 text rather
                // than the raw bytes received.
                using (StreamReader reader = new StreamReader(stream)) //Convert stream into string
                {
                    string value = reader.ReadToEnd();
                    redCargoWebResponse.content = Encoding.UTF8.GetBytes(value);
                }
            }
            return redCargoWebResponse;
        }

        /// <summary>
        /// Handle Get Stream based web request
        /// </summary>
        public RedCargoWebResponse GetStreamWebRequest(string path, out bool isDone)
        {
            // define web response output
            RedCargoWebResponse redCargoWebResponse = new RedCargoWebResponse();
            // isDone becomes true only after the copy loop finishes, including when cancellation
            // stops it early.
            isDone = false;

            try
            {
                m_httpWebRequest.Method = GET_METHOD;
                m_httpWebRequest.ContentType = REQUEST_CONTENT_TYPE_STREAM;

                using (HttpResponse response = (HttpResponse)m_httpWebRequest.GetResponse())
                {
                    redCargoWebResponse.statusCode = (int)response.StatusCode;
                    redCargoWebResponse.statusCodeDescription = response.StatusCode.ToString();

                    using (Stream stream = response.GetResponseStream())
                    {
                        int bytesReceivedCounter = 0;
                        int bytesReceived = 0;
                        int bufferSize = 4096;
                        byte[] buffer = new byte[bufferSize];
                        // FileMode.Create replaces any existing file at path, and if reading fails
                        // midway the bytes written so far stay on disk.
                        FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
                        using (FileStream outStream = fs)
                        {
                            do
                            {
                                // Read returns 0 at the end of the body, which ends the loop; each
                                // chunk is at most 4096 bytes.
                                bytesReceived = stream.Read(buffer, 0, bufferSize);
                                if (bytesReceived > 0)
                                {
                                    bytesReceivedCounter += bytesReceived;
                                    outStream.Write(buffer, 0, bytesReceived);
                                }
                            }
                            while (bytesReceived > 0 && m_isGetStreamWebRequestCancel == false);
                        }
                        DebugLogger.Instance.AddDebug("WebRequestHelper", "GetStreamWebRequest()", string.Format("bytes counter: {0}", bytesReceivedCounter));
                        isDone = true;
                    }
                }
            }
            catch (WebException ex)
            {
                // On an error reply the result is rebuilt from the error body, so content is
                // filled here but stays null after a successful download.
                isDone = false;
                DebugLogger.Instance.AddDebug("WebRequestHelper", "GetStreamWebRequest()", ex.ToString());
                using (HttpResponse response = (HttpResponse)ex.Response)
                {
                    if (response != null)
                        redCargoWebResponse = this.GetRedCargoWebResponse(response);
                }
            }

            DebugLogger.Instance.AddDebug("WebRequestHelper", "GetStreamWebRequest()",
                string.Format("Status Code: {0}, Code Desc: {1}", redCargoWebResponse.statusCode, redCargoWebResponse.statusCodeDescription));
            return redCargoWebResponse;
        }
    }
}
