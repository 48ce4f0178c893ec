using Agilent.Exquisitor.Compact.Infrastructure.Checksum;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The RemoteCAN program (012) as the device runs it: started from its own Main, it bridges a
    /// TCP client on port 9999 of this machine to the CAN bus, whose boards are the stand-in in
    /// stubs/native. It runs in its own process, so its CAN receive queue and settings are its own.
    /// </summary>
    [TestClass]
    public class RemoteCANBridgeUnitTest
    {
        private const int PORT = 9999;
        private const int FRAME_LENGTH = 37;
        // The PC side's CAN ID; RemoteCAN itself is 0x02 and does not pass on frames addressed to it.
        private const byte PC = 0x01;
        private const byte CHILLER = 0x0A;
        private const byte PRIORITY = 0x02;
        private const byte COMMAND = 0x21;
        private const byte DROPPED_COMMAND = 0x22;

        private Process m_remoteCAN;

        [TestInitialize]
        public void StartRemoteCAN()
        {
            // Another run's RemoteCAN may still hold the port (bounded wait).
            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (!IsPortFree())
            {
                Assert.IsTrue(DateTime.Now < deadline, "port 9999 stays in use");
                Thread.Sleep(250);
            }
            string exe = typeof(Agilent.Exquisitor.Compact.RemoteCAN.RemoteCAN).Assembly.Location;
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + exe + "\"");
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = "/";
            m_remoteCAN = Process.Start(startInfo);
        }

        [TestCleanup]
        public void StopRemoteCAN()
        {
            if (m_remoteCAN == null)
            {
                return;
            }
            if (!m_remoteCAN.HasExited)
            {
                m_remoteCAN.Kill();
            }
            m_remoteCAN.WaitForExit(5000);
            m_remoteCAN.Dispose();
        }

        /// <summary>
        /// A SET frame sent over TCP reaches the chiller board, whose answer comes back as a type-2
        /// frame; a GET then returns the value the SET carried.
        /// </summary>
        [TestMethod]
        public void ForwardFrameAndReturnAnswerTest()
        {
            using (TcpClient client = Connect())
            {
                NetworkStream stream = client.GetStream();
                Send(stream, Frame(0x04, COMMAND, new byte[] { 0x09, 0xF6 }, false));
                byte[] block = ReadAnswer(stream, 5000);
                Assert.IsNotNull(block, "no answer to the SET");
                CollectionAssert.AreEqual(new byte[] { 0x03, CHILLER, PC, COMMAND, PRIORITY, 0x01, 0x00 },
                    new byte[] { block[0], block[1], block[2], block[3], block[4], block[5], block[6] });

                Send(stream, Frame(0x05, COMMAND, new byte[0], false));
                block = ReadAnswer(stream, 5000);
                Assert.IsNotNull(block, "no answer to the GET");
                CollectionAssert.AreEqual(new byte[] { 0x02, CHILLER, PC, COMMAND, 0x02, 0x09, 0xF6 },
                    new byte[] { block[0], block[1], block[2], block[3], block[5], block[6], block[7] });
            }
        }

        /// <summary>
        /// A type-2 frame whose two blocks both fail their CRC is dropped: nothing comes back, and a
        /// later GET shows the board never got its value.
        /// </summary>
        [TestMethod]
        public void DropFrameWithBadCRCTest()
        {
            using (TcpClient client = Connect())
            {
                NetworkStream stream = client.GetStream();
                Send(stream, Frame(0x04, DROPPED_COMMAND, new byte[] { 0x09, 0xF6 }, true));
                Assert.IsNull(ReadAnswer(stream, 1500), "a frame with bad CRCs was answered");

                Send(stream, Frame(0x05, DROPPED_COMMAND, new byte[0], false));
                byte[] block = ReadAnswer(stream, 5000);
                Assert.IsNotNull(block, "no answer to the GET");
                Assert.AreEqual(0x02, block[0]);
                Assert.AreEqual(8, block[5]);
                CollectionAssert.AreEqual(new byte[8], new byte[] { block[6], block[7], block[8], block[9], block[10], block[11], block[12], block[13] });
            }
        }

        private static bool IsPortFree()
        {
            try
            {
                TcpListener listener = new TcpListener(IPAddress.Any, PORT);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Connects to the program once its listener is up (bounded wait).
        /// </summary>
        private TcpClient Connect()
        {
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (true)
            {
                Assert.IsFalse(m_remoteCAN.HasExited, "RemoteCAN ended");
                try
                {
                    return new TcpClient("127.0.0.1", PORT);
                }
                catch (SocketException)
                {
                    if (DateTime.Now > deadline)
                    {
                        throw;
                    }
                    Thread.Sleep(250);
                }
            }
        }

        /// <summary>
        /// Type 2: 02 00 00 00, a 14-byte block {0x90 + command type, source, destination, DataID,
        /// priority, size, 8 data bytes} with its CRC16-CCITT (LE), the block again with its CRC, a
        /// sequence byte.
        /// </summary>
        private static byte[] Frame(byte commandType, byte dataID, byte[] data, bool badCRC)
        {
            byte[] block = new byte[14];
            block[0] = (byte)(0x90 + commandType);
            block[1] = PC;
            block[2] = CHILLER;
            block[3] = dataID;
            block[4] = PRIORITY;
            block[5] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, block, 6, data.Length);
            ushort crc = CRC.GetCRC16_CITT(block);
            byte[] crcBytes = BitConverter.GetBytes(badCRC ? (ushort)~crc : crc);

            byte[] frame = new byte[FRAME_LENGTH];
            frame[0] = 0x02;
            Buffer.BlockCopy(block, 0, frame, 4, 14);
            Buffer.BlockCopy(crcBytes, 0, frame, 18, 2);
            Buffer.BlockCopy(block, 0, frame, 20, 14);
            Buffer.BlockCopy(crcBytes, 0, frame, 34, 2);
            frame[36] = 0x01;
            return frame;
        }

        private static void Send(NetworkStream stream, byte[] frame)
        {
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Reads one answer frame within timeout ms and returns its first block once the frame is
        /// checked to be type 2 with both CRCs right; null when nothing came.
        /// </summary>
        private static byte[] ReadAnswer(NetworkStream stream, int timeout)
        {
            byte[] frame = new byte[FRAME_LENGTH];
            int read = 0;
            stream.ReadTimeout = timeout;
            try
            {
                while (read < FRAME_LENGTH)
                {
                    int length = stream.Read(frame, read, FRAME_LENGTH - read);
                    Assert.AreNotEqual(0, length, "RemoteCAN closed the connection");
                    read += length;
                }
            }
            catch (IOException)
            {
                Assert.AreEqual(0, read, "answer frame cut short");
                return null;
            }
            Assert.AreEqual(2, BitConverter.ToInt32(frame, 0));
            byte[] block = new byte[14];
            Buffer.BlockCopy(frame, 4, block, 0, 14);
            Assert.IsTrue(CRC.VerifyCRC16_CITT(block, BitConverter.ToUInt16(frame, 18)));
            byte[] second = new byte[14];
            Buffer.BlockCopy(frame, 20, second, 0, 14);
            CollectionAssert.AreEqual(block, second);
            Assert.IsTrue(CRC.VerifyCRC16_CITT(second, BitConverter.ToUInt16(frame, 34)));
            Assert.AreEqual(0x01, frame[36]);
            return block;
        }
    }
}
