/*
 * Implements ICANCommunication without talking to any bus: StartListen and the raw Write report 1,
 * IsListening reports false, and GetErrorMessage returns the same text for every code. The filter
 * methods, Write(CANData) and the CANData-returning GetCANFormat throw NotSupportedException. The
 * parameterless StartListen forwards the DeviceID, Baudrate and BufferSize properties, so set
 * those first. Events are raised through small helpers that skip the call when no handler is
 * attached.
 */
using System;
using System.Collections.Generic;
using Agilent.Common.Compact.Logging;

namespace Agilent.Common.Compact.IO
{
    public class CANBusCommunication : ICANCommunication
    {
        public event EventHandler<DataReceivedEventArgs> ResponseReceived;

        public event EventHandler<CANDataReceivedEventArgs> CANResponseReceived;

        public event EventHandler<DisconnectedEventArgs> Disconnected;

        public byte DeviceID { get; set; }
        public uint Baudrate { get; set; }
        public int BufferSize { get; set; }

        public ushort TransmissionInterval { get; set; }

        /// <summary>
        /// Holds whatever list a caller assigns and starts null; the Add and Remove methods below
        /// throw instead of editing it.
        /// </summary>
        public List<byte> FilterDestinationAddress { get; set; }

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
        /// Ignores its arguments and returns 1; IsListening keeps reporting false afterwards.
        /// </summary>
        public int StartListen(byte deviceID, uint baudrate, int bufferSize)
        {
            return  1;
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

        public string GetErrorMessage(int errorCode)
        {
            return "Error";
        }

        private void Log(LogData message)
        {
            Logger.Instance.Log(message);
        }

        private void Log(Exception exception)
        {
            Logger.Instance.Log(exception);
        }

        public int StartListen()
        {
            // Passes the current property values, so any changes to DeviceID, Baudrate or
            // BufferSize made before this call are the ones used.
            return StartListen(DeviceID, Baudrate, BufferSize);
        }

        public void OnResponseReceived(DataReceivedEventArgs e)
        {
            // The null check keeps a call with no subscribers from throwing
            // NullReferenceException; the method is public, so outside code can raise
            // ResponseReceived on this instance.
            if (ResponseReceived != null) ResponseReceived(this, e);
        }
        /// <summary>
        /// Sets all four outputs to zero or null whatever the inputs, so callers must handle a null
        /// canID and null data.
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
