/*
 * Defines the in-memory form of one CAN frame, plus the event arguments and enums that travel with
 * it. CANData holds the identifier fields, the payload with its declared size, and the raw bytes
 * it was read from. CANCodec fills it when encoding or decoding, and CANDataReceivedEventArgs
 * wraps it for the CANResponseReceived event. DataReceivedEventArgs carries a source ID with plain
 * bytes, and DisconnectedEventArgs carries an interface and a device number.
 */
using System;

namespace Agilent.Common.Compact.IO
{
    public class CANData
    {
        private byte m_priority;
        private byte m_command;
        private byte m_sourceAddress;
        private byte m_destinationAddress;
        private byte m_dataID;
        private byte m_dataSize;
        private byte m_extendedID;
        private byte m_remoteTransmissionRequest;
        /// <summary>
        /// Starts as an 8-byte zero buffer so the codec can copy up to eight payload bytes straight
        /// in; DataSize, not the array length, tells how many of them are real.
        /// </summary>
        private byte[] m_dataBytes = new byte[8];
        private byte[] m_rawData;

        public CANData()
        {
            /* do nothing */
        }

        /// <summary>
        /// Assigns through the properties, so the passed dataBytes array replaces the default
        /// 8-byte buffer even when it is null, and it is stored as the same array reference rather
        /// than a copy.
        /// </summary>
        public CANData(byte priority, byte command, byte sourceAddress, byte destinationAddress, byte dataID, byte dataSize, byte extendedID, byte remoteTransimissionRequest, byte[] dataBytes, byte[] rawData)
        {
            Priority = priority;
            Command = command;
            SourceAddress = sourceAddress;
            DestinationAddress = destinationAddress;
            DataID = dataID;
            DataSize = dataSize;
            ExtendedID = extendedID;
            RemoteTransmissionRequest = remoteTransimissionRequest;
            DataBytes = dataBytes;
            RawData = rawData;
        }

        public byte Priority
        {
            get
            {
                return m_priority;
            }
            set
            {
                // Every setter here uses this compare-before-assign pattern, which gives the same
                // result as a plain assignment; no change notification is raised.
                if (m_priority != value) 
                {
                    m_priority = value;
                }
            }
        }
        public byte Command
        {
            get
            {
                return m_command;
            }
            set
            {
                if (m_command != value) 
                {
                    m_command = value;
                }
            }
        }
        public byte SourceAddress
        {
            get
            {
                return m_sourceAddress;
            }
            set
            {
                if (m_sourceAddress != value) 
                {
                    m_sourceAddress = value;
                }
            }
        }
        public byte DestinationAddress
        {
            get
            {
                return m_destinationAddress;
            }
            set
            {
                if (m_destinationAddress != value) 
                {
                    m_destinationAddress = value;
                }
            }
        }
        public byte DataID
        {
            get
            {
                return m_dataID;
            }
            set
            {
                if (m_dataID != value) 
                {
                    m_dataID = value;
                }
            }
        }
        public byte DataSize
        {
            get 
            {
                return m_dataSize;
            }
            set
            {
                if (m_dataSize != value) 
                {
                    m_dataSize = value;
                }
            }
        }
        public byte ExtendedID
        {
            get
            {
                return m_extendedID;
            }
            set
            {
                if (m_extendedID != value)
                {
                    m_extendedID = value;
                }
            }
        }
        public byte RemoteTransmissionRequest
        {
            get
            {
                return m_remoteTransmissionRequest;
            }
            set
            {
                if (m_remoteTransmissionRequest != value)
                {
                    m_remoteTransmissionRequest = value;
                }
            }
        }
        public byte[] DataBytes
        {
            get
            {
                return m_dataBytes;
            }
            set
            {
                // Arrays are compared by reference, so assigning a different array with equal
                // contents still replaces the stored one.
                if (m_dataBytes != value)
                {
                    m_dataBytes = value;
                }
            }
        }
        public byte[] RawData
        {
            get
            {
                return m_rawData;
            }
            set
            {
                if (m_rawData != value) 
                {
                    m_rawData = value;
                }
            }
        }
        /// <summary>
        /// A new CANData starts with this set to Start, the first HandshakeLevel member, until a
        /// caller sets it.
        /// </summary>
        public HandshakeLevel HandshakeLevel { get; set; }
    }
    /// <summary>
    /// Wraps one CANData for the CANResponseReceived event; Data can be set only here, in the
    /// constructor.
    /// </summary>
    public class CANDataReceivedEventArgs : EventArgs
    {
        public CANDataReceivedEventArgs(CANData data)
        {
            Data = data;
        }

        public CANData Data { get; private set; }
    }

    /// <summary>
    /// Used by ResponseReceived; the byte array is kept as passed, not copied.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(byte sourceID, byte[] data)
        {
            Data = data;
            SourceID = sourceID;
        }

        public byte[] Data { get; private set; }
        public byte SourceID { get; private set; }
    }

    /// <summary>
    /// Both values go into private properties, so only code inside this class can read them back.
    /// </summary>
    public class DisconnectedEventArgs : EventArgs
    {
        public DisconnectedEventArgs(int interfaceID, int deviceID)
        {
            Interface = interfaceID;
            DeviceID = deviceID;
        }

        private int Interface { get; set; }
        private int DeviceID { get; set; }
    }

    /// <summary>
    /// Members take the values 0, 1 and 2 in the order listed.
    /// </summary>
    public enum HandshakeLevel
    {
        Start,
        Responsed,
        Completed
    }

    /// <summary>
    /// Members are numbered from 0, so a default InstrumentStatus value is NoStatus.
    /// </summary>
    public enum InstrumentStatus
    {
        NoStatus,
        Transition,
        Ready,
        Deploying,
        Warning,
        Offline
    }
}
