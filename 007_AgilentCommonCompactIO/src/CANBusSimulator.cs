/*
 * Answers every call with fixed values and never raises the CAN-response or disconnect events by
 * itself. StartListen and Write return 1, WriteAndRead hands back an all-zero 8-byte buffer, and
 * IsListening returns false. The filter methods, Write(CANData) and the CANData-returning
 * GetCANFormat throw NotSupportedException. Unlike CANBusCommunication, it has no
 * FilterDestinationAddress list, and its parameterless StartListen does not read DeviceID,
 * Baudrate or BufferSize.
 */
using System;

namespace Agilent.Common.Compact.IO
{
    public class CANBusSimulator : ICANCommunication
    {
        public event EventHandler<DataReceivedEventArgs> ResponseReceived;

        public event EventHandler<CANDataReceivedEventArgs> CANResponseReceived;

        public event EventHandler<DisconnectedEventArgs> Disconnected;

        public byte DeviceID { get; set; }
        public uint Baudrate { get; set; }
        public int BufferSize { get; set; }
        public ushort TransmissionInterval { get; set; }
        public void AddFilterDestinationAddress(byte address)
        {
            throw new NotSupportedException();
        }

        public void RemoveFilterDestinationAddress(byte address)
        {
            throw new NotSupportedException();
        }

        public bool IsFilteringDestinationAddress { get; set; }
        /// <summary>
        /// Not part of ICANCommunication, so it is reachable only through a CANBusSimulator
        /// reference; result is a new 8-byte zero array on every call, and the return is always 1.
        /// </summary>
        public int WriteAndRead(byte[] command, byte[] data, out byte[] result)
        {
            result = new byte[8];
            return 1;
        }

        public int StartListen(byte deviceID, uint baudrate, int bufferSize)
        {
            return 1;
        }

        public int Write(byte destiniation, byte ControlByte1, byte ControlByte2, byte[] command, byte[] data)
        {
            return 1;
        }

        public int Write(CANData data)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
           
        }

        /// <summary>
        /// Returns 1 directly instead of forwarding the properties, so DeviceID, Baudrate and
        /// BufferSize have no effect here.
        /// </summary>
        public int StartListen()
        {
            return 1;
        }

        public void OnResponseReceived(DataReceivedEventArgs e)
        {
            if (ResponseReceived != null) ResponseReceived(this, e);
        }

        public string GetErrorMessage(int errorCode)
        {
            return "Error";
        }

        /// <summary>
        /// Behaves as in CANBusCommunication: both control bytes are zero and canID and data are
        /// null, whatever the inputs.
        /// </summary>
        public void GetCANFormat(bool isCAN2, byte sourceID, byte deviceID, int priority, byte commandType, byte command, byte[] payload,
           out byte ControlByte1, out byte ControlByte2, out byte[] canID, out byte[] data)
        {
            ControlByte1 = 0;
            ControlByte2 = 0;
            canID = null;
            data = null;
   
        }

        public CANData GetCANFormat(bool isCAN2, byte sourceID, byte deviceID, int priority, byte commandType, byte command, byte[] payload)
        {
            throw new NotSupportedException();
        }

        public bool IsListening()
        {
            return false;
        }

        private void OnCANResponseReceived(CANDataReceivedEventArgs canData)
        {
            if (CANResponseReceived != null) CANResponseReceived(this, canData);
        }
 
        private void OnDisconnected(DisconnectedEventArgs args)
        {
            if (Disconnected != null) Disconnected(this, args);
        }
       
    }
}
