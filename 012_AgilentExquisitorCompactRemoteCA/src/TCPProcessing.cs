/*
 * Walks one buffer of bytes received over TCP as a run of frames, each starting with a 4-byte type
 * code, and hands each frame to a handler. Type 0 and type 2 frames become CAN messages written
 * through the CANBase and logged. Type 2 carries two copies of its 14-byte block, each with a
 * CRC16-CCITT, so a damaged first copy can be replaced by the second. Type 1 frames carry an ASCII
 * command for the command callback. Each handler advances the offset past its frame and calls the
 * dispatcher again while bytes remain. An unknown type or a type 2 frame failing both CRCs ends
 * the walk.
 */
using Agilent.Common.Compact.IO;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Checksum;
using Agilent.Instrumentation.Framework.Comm.CANBus;
using System;
using System.Linq;
using System.Text;

namespace Agilent.Exquisitor.Compact.RemoteCAN
{
    public class TCPProcessing
    {
        public const int TYPE_LENGTH = 4;
        public const int DATA_LENGTH = 14;
        public const int CRC_LENGTH = 2;
        public const int SEQ_LENGTH = 1;
        /// <summary>
        /// Size of a type 2 frame: 4 + 14 + 2 + 14 + 2 + 1 = 37 bytes. That is the type code, two
        /// copies of the data block each followed by its CRC, then a sequence byte.
        /// </summary>
        public const int TOTAL_LENGTH = TYPE_LENGTH + DATA_LENGTH + CRC_LENGTH + DATA_LENGTH + CRC_LENGTH + SEQ_LENGTH;
        private byte[] m_data;
        private CANBase m_canBase;
        private Action<string> OnDataReceived;
        private Action<string> OnCommandReceived;
        /// <summary>
        /// Static, so the version warning is shown once per process across all instances, not once
        /// per buffer.
        /// </summary>
        public static bool s_showWarningOnce = true;
        public TCPProcessing(byte[] data, CANBase canBase, Action<string> onDataReceived, Action<string> onCommandReceived)
        {
            this.m_data = data;
            this.m_canBase = canBase;
            this.OnDataReceived = onDataReceived;
            this.OnCommandReceived = onCommandReceived;
        }
        /// <summary>
        /// Makes one pass over the whole buffer from offset 0, then drops the data, the CAN link
        /// and the data callback. Each instance therefore handles a single received buffer.
        /// </summary>
        public void Run()
        {
            ProcessRawTCPData(m_data, 0);
            OnDataReceived = null;
            m_data = null;
            m_canBase = null;
        }
        private void ProcessRawTCPData(byte[] bytes, int offset)
        {
            // Read in the machine's byte order. Any value other than 0, 1 or 2 falls to default,
            // which ends parsing of the remaining bytes.
            int type = BitConverter.ToInt32(bytes, offset);
            switch (type)
            {
                case 0:
                    ProcessRemoteCAN(bytes, offset);
                    break;
                case 1:
                    ProcessRemoteApp(bytes, offset);
                    break;
                case 2:
                    ProcessRemoteCAN_CRC(bytes, offset);
                    break;
                default:
                    break;
            }
        }

        private void ProcessRemoteCAN(byte[] bytes, int offset)
        {
            // The wire byte carries the priority offset by 0x90, so 0x93 gives priority 3. Smaller
            // values wrap around in the byte cast.
            var priority = (byte)(bytes[offset + 4] - 0x90);
            var sourceAddress = bytes[offset + 5];
            var destAddress = bytes[offset + 6];
            var dataId = bytes[offset + 7];
            var cmd = bytes[offset + 8];
            var size = Convert.ToInt32(bytes[offset + 9]);
            // The payload starts right after the size byte. Take returns fewer than size bytes if
            // the buffer ends first.
            var buffer = bytes.Skip(offset + 10).Take(size).ToArray();
            var canData = m_canBase.GetCANFormat(true, sourceAddress, destAddress, cmd, priority, dataId, buffer);
            var rawTime = SystemDateTime.Now;
            
            m_canBase.Write(canData);
            var rawData = string.Format(">>[TCP], SrcID:{0}, DstID:{1}, Priority:{2}, CMD:{3}, CAN:{4}, SendByte:{5}|{6}",
                                        canData.SourceAddress.ToString("X2"),
                                        canData.DestinationAddress.ToString("X2"),
                                        canData.Priority.ToString("X2"),
                                        canData.DataID.ToString("X2"),
                                        canData.Command.ToString("X2"),
                                        canData.DataSize.ToString("X2"),
                                        BitConverter.ToString(canData.DataBytes, 0, canData.DataSize)
                                        );
            if (s_showWarningOnce)
            {
                OnDataReceived(string.Format("{0} - {1}", SystemDateTime.Now.ToString("hh.mm.ss.ffff"), "Received RemoteCAN TCP format version 1.0, please check if Exquisitor is required to update"));
                s_showWarningOnce = false;
            }
            RawDataLogger.Instance.AddLog(string.Format("{0} - {1}", SystemDateTime.Now.ToString("hh.mm.ss.ffff"), rawData));

            // A type 0 frame always takes 18 bytes, the 4-byte type plus the 14-byte block,
            // whatever its payload size.
            offset = offset + 4 + DATA_LENGTH;
            if (bytes.Length > offset)
            {
                ProcessRawTCPData(bytes, offset);
            }
        }

        private void ProcessRemoteCAN_CRC(byte[] bytes, int offset)
        {
            var buffer1 = new byte[DATA_LENGTH];
            var buffer2 = new byte[DATA_LENGTH];

            var crc1 = BitConverter.ToUInt16(bytes, offset + TYPE_LENGTH + DATA_LENGTH);
            var crc2 = BitConverter.ToUInt16(bytes, offset + TYPE_LENGTH + DATA_LENGTH + CRC_LENGTH + DATA_LENGTH);
            var seq = bytes[offset + TYPE_LENGTH + DATA_LENGTH + CRC_LENGTH + DATA_LENGTH + CRC_LENGTH];

            var totalReceived = new byte[36];
            Array.Copy(bytes, offset, totalReceived, 0, totalReceived.Length);
            Array.Copy(bytes, offset + TYPE_LENGTH, buffer1, 0, DATA_LENGTH);
            Array.Copy(bytes, offset + TYPE_LENGTH + DATA_LENGTH + CRC_LENGTH, buffer2, 0, DATA_LENGTH);
            byte[] result;
            // The first copy wins whenever its CRC matches. The second is used only as a fallback,
            // and that case is reported as corrupted with both copies shown.
            if (CRC.VerifyCRC16_CITT(buffer1, crc1))
            {
                result = buffer1;

            }
            else if (CRC.VerifyCRC16_CITT(buffer2, crc2))
            {
                result = buffer2;
                OnDataReceived(string.Format("{0} - Corrupted: {1} - {2}", SystemDateTime.Now.ToString("hh.mm.ss.ffff"), BitConverter.ToString(buffer1), BitConverter.ToString(buffer2)));
                RawDataLogger.Instance.AddLog(string.Format("{0} - Corrupted: {1} - {2}", SystemDateTime.Now.ToString("hh.mm.ss.ffff"), BitConverter.ToString(buffer1), BitConverter.ToString(buffer2)));
            }
            else
            {
                // With both copies failing, the frame is dropped. Because the recursion stops
                // here, any frames after it in the buffer are not parsed either.
                return;
            }
            // The block has the same layout as a type 0 frame after its type code: priority,
            // source, destination, data ID, command, size, payload.
            var priority = (byte)(result[0] - 0x90);
            var sourceAddress = result[1];
            var destAddress = result[2];
            var dataId = result[3];
            var cmd = result[4];
            var size = Convert.ToInt32(result[5]);
            // The payload starts at index 6, so a 14-byte block holds at most 8 bytes of it. For
            // example, size 3 takes result[6] to result[8].
            var buffer = result.Skip(6).Take(size).ToArray();
            var canData = m_canBase.GetCANFormat(true, sourceAddress, destAddress, cmd, priority, dataId, buffer);
            var rawTime = SystemDateTime.Now;
            m_canBase.Write(canData);
            var rawData = string.Format(">>[TCP], SrcID:{0}, DstID:{1}, Priority:{2}, CMD:{3}, CAN:{4}, SendByte:{5}|{6}",
                                        canData.SourceAddress.ToString("X2"),
                                        canData.DestinationAddress.ToString("X2"),
                                        canData.Priority.ToString("X2"),
                                        canData.DataID.ToString("X2"),
                                        canData.Command.ToString("X2"),
                                        canData.DataSize.ToString("X2"),
                                        BitConverter.ToString(canData.DataBytes, 0, canData.DataSize)
                                        );
            RawDataLogger.Instance.AddLog(string.Format("{0} - {1}", SystemDateTime.Now.ToString("hh.mm.ss.ffff"), rawData));

            // Advances a fixed 37 bytes to the next frame's type code.
            offset = offset + TOTAL_LENGTH;
            if (bytes.Length > offset)
            {
                ProcessRawTCPData(bytes, offset);
            }
        }

        private void ProcessRemoteApp(byte[] bytes, int offset)
        {
            try
            {
                var decoder = new ASCIIEncoding();
                // The length is a single byte, so one command holds at most 255 characters.
                var size = bytes[offset + 4];
                var command = decoder.GetString(bytes, offset + 5, size);
                OnDataReceived(string.Format("{0} Receive command from host {1}", SystemDateTime.Now.ToString("hh.mm.ss.ffff"), command));
                OnCommandReceived(command);
                // The frame size is variable: the 4-byte type, 1 length byte, then size command
                // bytes.
                offset = offset + 5 + size;
                if (bytes.Length > offset)
                {
                    ProcessRawTCPData(bytes, offset);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Instance.AddDebug(string.Format("{0} {1}", SystemDateTime.Now.ToString("hh.mm.ss.ffff"), ex.ToString()));
                OnDataReceived(string.Format("{0} {1}", SystemDateTime.Now.ToString("hh.mm.ss.ffff"), ex.ToString()));
            }
        }


    }
}
