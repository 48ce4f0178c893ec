using System;
using System.Linq;

namespace Agilent.Exquisitor.Compact.BlueJay.Modules
{
    /// <summary>
    /// Parameters for the common shared functionality that perform handshake with the device.
    /// </summary>
    class HandShakeParameters
    {
        /// <summary>
        /// Backing field with no setter, so the result object is fixed at construction; callers
        /// read it back through HandshakeResult to get the outcome of the exchange.
        /// </summary>
        private HandshakeResult m_handShakeResult;

        /// <summary>
        /// Initializes a new instance of the HandShakeParameters class.
        /// </summary>
        /// <param name="deviceID">Represents the id of the device.</param>
        /// <param name="payload">Represents the payload to be set or get.</param>
        /// <param name="moduleCommand">represents the command to be sent when requesting for status(byte reply)</param>
        /// <param name="setget">Represents whether to set or get from the device</param>
        /// <param name="isSkipWaitCompletionNotification">Represents whether to skip wait completion notification otherwise wait for command completion</param>
        /// <param name="handShakeResult">Result Object to be filled when ProcessCommand returns true</param>
        public HandShakeParameters(byte deviceID, byte[] payload, byte moduleCommand, Command setget, bool isSkipWaitCompletionNotification,
            HandshakeResult handShakeResult)
        {
            this.DeviceID = deviceID;
            // The payload array is kept by reference, so changes the caller makes to it after
            // construction are seen here.
            this.Payload = payload;          
            this.ModuleCommand = moduleCommand;
            this.SetGet = setget;
            this.IsSkipWaitCompletionNotification = isSkipWaitCompletionNotification;
            // The result object is stored as given, not copied, so whatever fills it is visible to
            // the code that passed it in.
            this.m_handShakeResult = handShakeResult;
        }

        
        /// <summary>
        /// Gets or sets the DeviceID
        /// </summary>
        public byte DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the Payload
        /// </summary>
        public byte[] Payload { get; set; }

        /// <summary>
        /// Gets or sets the Module Command
        /// </summary>
        public byte ModuleCommand { get; set; }

        /// <summary>
        /// Gets or sets the Set/Get
        /// </summary>
        public Command SetGet { get; set; }

        /// <summary>
        /// Gets or sets the boolean to decide whether to skip notification
        /// </summary>
        public bool IsSkipWaitCompletionNotification { get; set; }

        /// <summary>
        /// Gets the Handshake Result object
        /// </summary>
        public HandshakeResult HandshakeResult
        {
            // Returns the same instance handed to the constructor, which may be null if none was
            // supplied.
            get { return this.m_handShakeResult; }
        }
    }
}
