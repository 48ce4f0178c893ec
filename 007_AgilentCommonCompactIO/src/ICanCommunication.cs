/*
 * Declares the contract shared by CANBusCommunication and CANBusSimulator. It covers three events
 * for responses and disconnection, connection settings, start and write calls that return int
 * results, a GetErrorMessage method that takes an int error code, and destination-address
 * filtering. It extends IDisposable, so callers can release a connection with a using statement.
 */
using System;

namespace Agilent.Common.Compact.IO
{
    public interface ICANCommunication : IDisposable
    {
        event EventHandler<DataReceivedEventArgs> ResponseReceived;

        event EventHandler<CANDataReceivedEventArgs> CANResponseReceived;

        event EventHandler<DisconnectedEventArgs> Disconnected;

        byte DeviceID { get; set; }
        uint Baudrate { get; set; }
        int BufferSize { get; set; }

        ushort TransmissionInterval { get; set; }

        int StartListen();
        int StartListen(byte deviceID, uint baudrate, int bufferSize);
        int Write(byte destination, byte ControlByte1, byte ControlByte2, byte[] command, byte[] data);
        int Write(CANData data);
        string GetErrorMessage(int errorCode);
        CANData GetCANFormat(bool isCAN2, byte sourceID, byte deviceID, int priority, byte commandType, byte command, byte[] payload);
        bool IsListening();
        void AddFilterDestinationAddress(byte address);
        void RemoveFilterDestinationAddress(byte address);
        bool IsFilteringDestinationAddress { get; set; }
    }
}
