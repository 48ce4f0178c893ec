namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>
    /// Store protocol models
    /// </summary>
    public class ProtocolModel
    {
        /// <summary>
        /// the response id
        /// </summary>
        public string Id
        {
            // The id is kept as text rather than a number, so nothing parses or range-checks it
            // here, and an unset id stays null.
            get;
            set;
        }

        /// <summary>
        /// the response protocol name
        /// </summary>
        public string ProtocolName
        {
            get;
            set;
        }

        /// <summary>
        /// the response version
        /// </summary>
        public string Version
        {
            // Version, MinHwVersion and MinFwVersion are plain strings. Comparing them as text
            // ranks "10" before "9", so split and parse them before deciding whether a device
            // meets a minimum.
            get;
            set;
        }

        /// <summary>
        /// the response minimum hwr version
        /// </summary>
        public string MinHwVersion
        {
            get;
            set;
        }

        /// <summary>
        /// the response minimum firmware version
        /// </summary>
        public string MinFwVersion
        {
            get;
            set;
        }

        /// <summary>
        /// the response protocol file size
        /// </summary>
        public string FileSize
        {
            // File size is text too. A missing size stays null rather than becoming zero, so
            // callers must parse it and handle null.
            get;
            set;
        }

        /// <summary>
        /// the response protocol file checksum
        /// </summary>
        public string Checksum
        {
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

        /// <summary>
        /// the protocol need_to_download flag
        /// </summary>
        public bool NeedToDownload
        {
            // This flag is false on a new instance, so an object whose flag was never set reads as
            // needing no download.
            get;
            set;
        }

        /// <summary>
        /// the protocol default flag
        /// </summary>
        public bool IsSetToDefault
        {
            // This flag is also false unless it is set.
            get;
            set;
        }
    }
}
