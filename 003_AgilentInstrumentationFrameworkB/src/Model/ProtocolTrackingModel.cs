namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>
    /// the protocol tracking model
    /// </summary>
    public class ProtocolTrackingModel
    {
        /// <summary>
        /// Gets or sets protocol version before
        /// </summary>
        /// <value>
        /// The version before.
        /// </value>
        public string VersionBefore
        {
            // Both version fields are free text and have no link to each other. Nothing here
            // checks that the after value differs from or follows the before value, and either one
            // may be null.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets protocol after
        /// </summary>
        /// <value>
        /// The version after.
        /// </value>
        public string VersionAfter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the store id.
        /// </summary>
        /// <value>
        /// The store id.
        /// </value>
        public string StoreId
        {
            // Store id and serial number are plain strings with no format check. An unset value
            // stays null.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device serial number.
        /// </summary>
        /// <value>
        /// The device serial number.
        /// </value>
        public string SerialNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the operation.
        /// </summary>
        /// <value>
        /// The operation.
        /// </value>
        public string Operation
        {
            // Operation, status and source accept any text, not a fixed list of values. Consumers
            // should allow for values they do not recognise and for null.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets operation status.
        /// </summary>
        /// <value>
        /// The operation status.
        /// </value>
        public string OperationStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public string Source
        {
            get;
            set;
        }
    }
}
