namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>
    /// the protocol query string
    /// </summary>
    public class ProtocolQueryStringModel
    {
        /// <summary>
        /// the client hardware version
        /// </summary>
        public string MyHwVersion
        {
            // The hardware and firmware versions are held as text exactly as given. Nothing here
            // trims, checks or fills them, so an unset value stays null.
            get;
            set;
        }

        /// <summary>
        /// the client firmware version
        /// </summary>
        public string MyFwVersion
        {
            get;
            set;
        }

        /// <summary>
        /// the protocol version
        /// </summary>
        public string Version
        {
            // Version and Tag may be null. Any code that builds a query from this model decides
            // how to handle a missing value.
            get;
            set;
        }

        /// <summary>
        /// the protocol API tag
        /// </summary>
        public string Tag
        {
            get;
            set;
        }
    }
}
