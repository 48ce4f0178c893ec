using Agilent.Common.Compact.IO;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Checksum;
using Agilent.Exquisitor.Compact.RemoteCAN;
using Agilent.Instrumentation.Framework.Comm.CANBus;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace CommonCompactTestProject
{
    /// <summary>
    ///This is a test class for RemoteCANTest and is intended
    ///to contain all RemoteCANTest Unit Tests
    ///</summary>
    [TestClass]
    public class RemoteCANUnitTest
    {
        public RemoteCANUnitTest()
        {
        }

        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }
        private TestContext testContextInstance;

        /// <summary>
        ///A test for CalculateChecksum
        ///</summary>
        [TestMethod()]
        public void TestChecksumCalculation()
        {
            byte[] DataBuffer = { 0x00, 0x00, 0x00, 0x00, 0x95, 0x00, 0x04, 0x24, 0x06, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            ushort checksumResult;
            checksumResult = CRC.GetCRC16_CITT(DataBuffer);
            Assert.AreEqual<ushort>(0xFE4F, checksumResult);
        }

        /// <summary>
        /// A test for VerifyCRC
        /// </summary>
        [TestMethod()]
        public void TestVerifyChecksum()
        {
            byte[] DataBuffer = { 0x00, 0x00, 0x00, 0x00, 0x95, 0x00, 0x04, 0x24, 0x06, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            bool verify;

            // A zero expected value must not verify, since this packet's checksum is 0xFE4F.
            verify = CRC.VerifyCRC16_CITT(DataBuffer, 0);
            Assert.IsFalse(verify);

            verify = CRC.VerifyCRC16_CITT(DataBuffer, 0xFE4F);
            Assert.IsTrue(verify);

            // Altering one byte must change the checksum, so the old value no longer verifies.
            DataBuffer[0] = 1;    // change an element and try again, should fail
            verify = CRC.VerifyCRC16_CITT(DataBuffer, 0xFE4F);
            Assert.IsFalse(verify);
        }

        /// <summary>
        /// A test for CreateFrame
        /// </summary>
        [TestMethod()]
        public void TestCreateFrame()
        {
            // Frame layout: 4 start bytes, 14-byte packet, 2-byte checksum, the same packet and
            // checksum again, then 1 end byte, 37 bytes in all.
            byte[] FullFrame = new byte[4 + 14 + 2 + 14 + 2+1];
            byte[] TestPacket = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] data = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            byte[] Stx = { 0x02, 0x00, 0x00, 0x00 };
            byte[] Etx = { 0x01 };

            // The 8 data bytes fill offsets 6 to 13, so the whole 14-byte packet is set before its
            // checksum is taken.
            Buffer.BlockCopy(data, 0, TestPacket, 6, data.Length);

            // create the test packet with checksums
            ushort crcOrg = CRC.GetCRC16_CITT(TestPacket);
            // BitConverter follows the machine's byte order, so on little-endian hosts the low
            // checksum byte comes first in the frame.
            byte[] crcPacketOrg = BitConverter.GetBytes(crcOrg);

            Buffer.BlockCopy(Stx, 0, FullFrame, 0, Stx.Length);
            Buffer.BlockCopy(TestPacket, 0, FullFrame, Stx.Length, TestPacket.Length);
            Buffer.BlockCopy(crcPacketOrg, 0, FullFrame, Stx.Length + TestPacket.Length, crcPacketOrg.Length);
            // The second copy must start after the first packet and its checksum: 4 + 14 + 2 = 20.
            Buffer.BlockCopy(TestPacket, 0, FullFrame, 20, TestPacket.Length);   // 20 = Stx.Length + TestPacket.Length + crcPacketOrg.Length
            Buffer.BlockCopy(crcPacketOrg, 0, FullFrame, 20+TestPacket.Length, crcPacketOrg.Length); // 34 = 20 + TestPacket.Length
            // The end byte sits at 4 + (14 + 2) * 2 = 36, the last index of the 37-byte frame.
            Buffer.BlockCopy(Etx, 0, FullFrame, 36, Etx.Length);    //36 = Stx.Length + (TestPacket.Length + crcPacketOrg.Length)*2;

        }

        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Stopping the engine while its listener thread waits for a client ends that thread
        /// without an exception left on it, which would end the program. (The test host keeps
        /// running past such an exception, so the thread's body is run under a catch here.)
        /// </summary>
        [TestMethod()]
        public void TestStopEngineWhileWaitingForClient()
        {
            // StartEngine's TCP side; its CAN side would read this process's CAN receive queue.
            RemoteCAN remoteCAN = NewRemoteCAN();
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            typeof(RemoteCAN).GetField("m_tcpListener", Private).SetValue(remoteCAN, listener);
            ManualResetEvent ready = new ManualResetEvent(false);
            remoteCAN.UpdateStatus = delegate (string status) { ready.Set(); };
            ThreadStart newConnectionThread = (ThreadStart)Delegate.CreateDelegate(typeof(ThreadStart), remoteCAN, "NewConnectionThread");
            Exception left = null;
            Thread listening = new Thread(delegate () { try { newConnectionThread(); } catch (Exception ex) { left = ex; } });
            listening.Start();
            Assert.IsTrue(ready.WaitOne(5000));
            Thread.Sleep(500);

            remoteCAN.StopEngine();

            Assert.IsTrue(listening.Join(5000));
            Assert.IsNull(left, Convert.ToString(left));
        }

        /// <summary>
        /// A CAN answer that cannot be sent because the client's socket is closed is reported on
        /// the status list with the client's address.
        /// </summary>
        [TestMethod()]
        public void TestCANResponseToClosedClient()
        {
            RemoteCAN remoteCAN = NewRemoteCAN();
            string status = null;
            remoteCAN.UpdateStatus = delegate (string message) { status = message; };
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (TcpClient pc = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
            {
                // The fields as NewConnectionThread sets them for a connected client.
                TcpClient client = listener.AcceptTcpClient();
                typeof(RemoteCAN).GetField("m_client", Private).SetValue(remoteCAN, client);
                typeof(RemoteCAN).GetField("m_clientAddress", Private).SetValue(remoteCAN, "127.0.0.1");
                typeof(RemoteCAN).GetField("m_currentStream", Private).SetValue(remoteCAN, client.GetStream());
                client.Client.Close();

                CANData answer = new CANData(0x02, 0x03, 0x0A, 0x01, 0x21, 0x01, 0, 0, new byte[8], null);
                typeof(RemoteCAN).GetMethod("CANBase_CANResponseReceived", Private).Invoke(remoteCAN, new object[] { null, new CANDataReceivedEventArgs(answer) });
            }
            listener.Stop();
            Assert.AreEqual("Unable write into client 127.0.0.1", status);
        }

        /// <summary>
        /// A RemoteCAN with the CAN side StartEngine gives it, but not reading the receive queue.
        /// </summary>
        private static RemoteCAN NewRemoteCAN()
        {
            RemoteCAN remoteCAN = new RemoteCAN(0);
            CANBase canBase = new CANBase(false, null, new CANNode("REMOTECAN", 0x02), string.Empty, false, null, false, false, null);
            typeof(RemoteCAN).GetField("m_canBase", Private).SetValue(remoteCAN, canBase);
            return remoteCAN;
        }
    }
}
