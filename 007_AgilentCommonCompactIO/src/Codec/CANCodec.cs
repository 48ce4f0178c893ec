/*
 * Converts between CANData and the byte layout of a CAN frame. EncodeCANMessage builds a CANData
 * from separate fields and a payload of at most eight bytes. DecodeCANMessage reads a raw message
 * with its control byte at index 1, identifier bytes at indexes 3 to 6 and payload from index 7.
 * GetCANID packs the identifier fields into one 32-bit value, and FormatCANLog turns a CANData
 * into one line of hex log text.
 */
using System;
using System.Linq;

namespace Agilent.Common.Compact.IO.Codec
{
    public class CANCodec
    {
        private const byte EXTENDED_ID = 0x01;
        private const byte REMOTE_TRANSMISSION_REQUEST = 0x00;
        private const string INVALID_PAYLOAD_SIZE = "Invalid payload length.";

        private const int MAX_PAYLOAD_LENGTH = 8;
        private const int SHIFT_3BIT = 3;
        private const int SHIFT_6BIT = 6;
        private const int SHIFT_7BIT = 7;
        private const int MASK_LAST1BIT = 0x01;
        private const int MASK_LAST2BIT = 0x03;
        private const int MASK_LAST3BIT = 0x07;
        private const int MASK_LAST4BIT = 0x0F;

        private const int CONTROL_BYTE1_INDEX = 1;
        private const int CONTROL_BYTE2_INDEX = 2;
        private const int CANID_BYTE1_INDEX = 3;
        private const int CANID_BYTE2_INDEX = 4;
        private const int CANID_BYTE3_INDEX = 5;
        private const int CANID_BYTE4_INDEX = 6;
        private const int DATA_BYTE1_INDEX = 7;

        /// <summary>
        /// Priority is cast to byte, so values above 255 wrap. A payload shorter than eight bytes
        /// leaves the rest of DataBytes as zeros, while a null payload gives DataSize 0 and an
        /// empty DataBytes.
        /// </summary>
        public CANData EncodeCANMessage(bool isCAN2, byte sourceID, byte destinationID, int priority, byte commandType, byte command, byte[] payload)
        {
            var canData = new CANData();
            canData.Priority = (byte)priority;
            canData.Command = commandType;
            canData.SourceAddress = sourceID;
            canData.DestinationAddress = destinationID;
            canData.DataID = command;
            canData.DataSize = (byte)(payload == null ? 0 : payload.Length);
            if (canData.DataSize > MAX_PAYLOAD_LENGTH) throw new InvalidOperationException(INVALID_PAYLOAD_SIZE);

            canData.ExtendedID = EXTENDED_ID;
            canData.RemoteTransmissionRequest = REMOTE_TRANSMISSION_REQUEST;
            if (payload != null)
            {
                Array.Copy(payload, 0, canData.DataBytes, 0, payload.Length);
            }
            else
            {
                canData.DataBytes = new byte[0];
            }
            return canData;
        }

        public CANData DecodeCANMessage(byte[] message)
        {
            var canData = new CANData();
            // Example: identifier byte 0x93 gives Priority (0x93 >> 3) & 0x03 = 2 and Command 0x93
            // & 0x07 = 3.
            canData.Priority = (byte)((message[CANID_BYTE1_INDEX] >> SHIFT_3BIT) & MASK_LAST2BIT);
            canData.Command = (byte)(message[CANID_BYTE1_INDEX] & MASK_LAST3BIT);
            canData.SourceAddress = message[CANID_BYTE2_INDEX];
            canData.DestinationAddress = message[CANID_BYTE3_INDEX];
            canData.DataID = message[CANID_BYTE4_INDEX];
            // Only the low four bits count, so the size can reach 15. Anything above 8 makes
            // Array.Copy throw ArgumentException because DataBytes holds eight bytes, and the
            // message must be at least 7 + DataSize bytes long.
            canData.DataSize = (byte)(message[CONTROL_BYTE1_INDEX] & MASK_LAST4BIT);
            if (canData.DataSize > 0)
            {
                Array.Copy(message, DATA_BYTE1_INDEX, canData.DataBytes, 0, canData.DataSize);
            }
            else
            {
                canData.DataBytes = new byte[0];
            }

            canData.RawData = message;
            return canData;
        }

        public uint GetCANID(CANData data)
        {
            var canIDBytes = new byte[4];
            // Example: ExtendedID 1, Priority 2 and Command 3 give (1 << 7) | (2 << 3) | 3 = 0x93.
            canIDBytes[0] = Convert.ToByte(((data.ExtendedID & MASK_LAST1BIT) << SHIFT_7BIT) | ((data.Priority & MASK_LAST3BIT) << SHIFT_3BIT) | (data.Command & MASK_LAST3BIT));
            canIDBytes[1] = data.SourceAddress;
            canIDBytes[2] = data.DestinationAddress;
            canIDBytes[3] = data.DataID;
            // Reversing before BitConverter makes the first identifier byte the most significant
            // one on a little-endian machine: bytes 0x93, 0x10, 0x20, 0x05 yield 0x93102005.
            Array.Reverse(canIDBytes);
            return BitConverter.ToUInt32(canIDBytes, 0);
        }

        public static string FormatCANLog(CANData data)
        {
            const string logFormat = "{0}, SrcID:{1}, DstID:{2}, Priority:{3}, CMD:{4}, CAN:{5}, Byte:{6}|{7}";
            // The CMD label shows DataID and the CAN label shows Command. The time uses a 12-hour
            // clock with AM or PM, and BitConverter.ToString prints only the first DataSize
            // payload bytes, separated by hyphens.
            var log = string.Format(logFormat, DateTime.Now.ToString("hh:mm:ss.ffff tt"), data.SourceAddress.ToString("X2"), data.DestinationAddress.ToString("X2"), data.Priority.ToString("X2"), data.DataID.ToString("X2"), data.Command.ToString("X2"), data.DataSize.ToString("X2"), BitConverter.ToString(data.DataBytes, 0, data.DataSize));
            return log;
        }
    }
}
