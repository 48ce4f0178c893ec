/*
 * Plain holders for the result of a web call, plus a wrapper that nests one result under a single
 * property.
 */
namespace Agilent.Instrumentation.Framework.Core.RedCargoServices
{
    public class RedCargoWebResponseJson
    {
        private RedCargoWebResponse _redCargoWebResponse;

        public RedCargoWebResponse RedCargoWebResponse
        {
            get { return _redCargoWebResponse; }
            set { _redCargoWebResponse = value; }
        }
    }
    
    public class RedCargoWebResponse
    {
        /// <summary>
        /// Stays 0 when a request failed without any HTTP response, because WebRequestHelper then
        /// returns the instance unfilled.
        /// </summary>
        private int _statusCode;
        private string _statusCodeDescription;
        /// <summary>
        /// WebRequestHelper fills this with the UTF-8 bytes of the body text, and leaves it null
        /// after a successful file download.
        /// </summary>
        private byte[] _content;

        public int statusCode
        {
            get{return _statusCode;}
            set{_statusCode = value;}
        }

        public string statusCodeDescription
        { 
            get{return _statusCodeDescription;}
            set{_statusCodeDescription = value;}
        }

        public byte[] content
        { 
            get{return _content;}
            set{_content = value;}
        }
    }
}
