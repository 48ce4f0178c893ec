using Agilent.Common.Compact.IO;
using Agilent.Instrumentation.Framework.Comm;
using Agilent.Instrumentation.Framework.Comm.CANBus;
using Agilent.Instrumentation.Framework.Comm.Connection;
using Agilent.Instrumentation.Framework.Comm.MsgQueue;
using Agilent.Instrumentation.Framework.Comm.Protocol;
using Agilent.Instrumentation.Framework.Comm.TCPServer;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace CommonCompactTestProject
{
    /// <summary>
    /// The CAN bus as the program opens it: the shipped CANBus connection, frames written through
    /// CANBase to the driver and replies read back from the receive message queue. The device
    /// behind it is the stand-in in stubs/native.
    /// </summary>
    [TestClass]
    public class DeviceUnitTest
    {
        private const byte PCR = 0x02;
        private const byte COMMAND = 0x21;

        /// <summary>
        /// A SET is acknowledged as done (0x03, first byte 0) and a GET of the same command then
        /// returns the value that was set (0x02), each reply from the addressed board to this host.
        /// </summary>
        [TestMethod]
        public void CANBusSetThenGetTest()
        {
            CANBase can = OpenCANBus();
            BlockingCollection<CANData> replies = new BlockingCollection<CANData>();
            EventHandler<CANDataReceivedEventArgs> received = (sender, e) => { if (e.Data.DataID == COMMAND) replies.Add(e.Data); };
            can.CANResponseReceived += received;
            try
            {
                CANData reply;
                Assert.AreEqual(1, can.Write(can.GetCANFormat(true, can.DeviceID, PCR, 0x02, 0x04, COMMAND, new byte[] { 0x09, 0xF6 })));
                Assert.IsTrue(replies.TryTake(out reply, 5000), "no reply to the SET");
                Assert.AreEqual(PCR, reply.SourceAddress);
                Assert.AreEqual(can.DeviceID, reply.DestinationAddress);
                Assert.AreEqual(0x03, reply.Command);
                Assert.AreEqual(0x00, reply.DataBytes[0]);

                Assert.AreEqual(1, can.Write(can.GetCANFormat(true, can.DeviceID, PCR, 0x02, 0x05, COMMAND, null)));
                Assert.IsTrue(replies.TryTake(out reply, 5000), "no reply to the GET");
                Assert.AreEqual(0x02, reply.Command);
                Assert.AreEqual(2, reply.DataSize);
                CollectionAssert.AreEqual(new byte[] { 0x09, 0xF6 }, new byte[] { reply.DataBytes[0], reply.DataBytes[1] });
            }
            finally
            {
                can.CANResponseReceived -= received;
            }
        }

        /// <summary>
        /// A burst of GETs answered back to back, up to 50 in flight (half the receive queue): the
        /// receiving thread queues each reply while the broker's worker takes replies out, and every
        /// reply arrives.
        /// </summary>
        [TestMethod]
        public void CANBusBurstLosesNoReply()
        {
            const int BURST = 20000;
            const byte BURST_COMMAND = 0x22;
            CANBase can = OpenCANBus();
            int received = 0;
            EventHandler<CANDataReceivedEventArgs> count = (sender, e) => { if (e.Data.DataID == BURST_COMMAND) Interlocked.Increment(ref received); };
            can.CANResponseReceived += count;
            try
            {
                DateTime end = DateTime.Now.AddSeconds(10);
                for (int sent = 0; sent < BURST && DateTime.Now < end; )
                {
                    if (sent - received < 50)
                    {
                        Assert.AreEqual(1, can.Write(can.GetCANFormat(true, can.DeviceID, PCR, 0x02, 0x05, BURST_COMMAND, null)));
                        sent++;
                    }
                    else
                    {
                        Thread.Sleep(0);
                    }
                }
                while (received < BURST && DateTime.Now < end)
                {
                    Thread.Sleep(10);
                }
                Assert.AreEqual(BURST, received);
            }
            finally
            {
                can.CANResponseReceived -= count;
            }
        }

        /// <summary>
        /// A message queue reports the limits it was created with and its one reader.
        /// </summary>
        [TestMethod]
        public void MsgQueueInfoTest()
        {
            MsgQueueBase queue = new MsgQueueBase("MsgQueueInfoTest", true, 14, 100, MsgQueueFlags.MSGQUEUE_ALLOW_BROKEN);
            MsgQueueInfo info = queue.lpMsgInfo;
            Assert.AreEqual(14, info.cbMaxMessage);
            Assert.AreEqual(100, info.dwMaxMessages);
            Assert.AreEqual(1, info.wNumReaders);
            Assert.AreEqual(0, info.wNumWriters);
        }

        /// <summary>
        /// A message queue without a packet file raises "<ConnectionID>.<ConnectionID>.Receive" for
        /// each message written to it, and the message is queued for Dequeue.
        /// </summary>
        [TestMethod]
        public void MsgQueueNoPacketReceiveTest()
        {
            BlockingCollection<EventArgs> received = new BlockingCollection<EventArgs>();
            EventHandler handler = (sender, e) => received.Add(e ?? EventArgs.Empty);
            CEventBroker.getInstance().AddSubscription("MsgQTest.MsgQTest.Receive", this, handler, new Publisher());
            MsgQueueBase reader = new MsgQueueBase("MsgQTest", true, 14, 100, MsgQueueFlags.MSGQUEUE_ALLOW_BROKEN);
            MsgQueueBase writer = new MsgQueueBase("MsgQTest", false, 14, 100, MsgQueueFlags.MSGQUEUE_ALLOW_BROKEN);
            reader.HasPacket = false;
            reader.Receive(258, "MsgQTest", "");
            try
            {
                writer.Buffer = new ProtocolBuffer(new byte[] { 0x41, 0x42 });
                Assert.IsTrue(writer.Send(1000));
                EventArgs e;
                Assert.IsTrue(received.TryTake(out e, 5000), "no Receive event");
                byte[] bytes = reader.Dequeue().Bytes;
                CollectionAssert.AreEqual(new byte[] { 0x41, 0x42 }, new byte[] { bytes[0], bytes[1] });
            }
            finally
            {
                StopReceiving(reader, delegate { writer.Send(1000); });
                CEventBroker.getInstance().RemoveSubscription("MsgQTest.MsgQTest.Receive", this, handler);
            }
        }

        /// <summary>
        /// A TCP server with a packet file raises "<ConnectionID>.<message ID>.Receive" with what a
        /// client sends (the shipped CANPacket.xml names every packet "CAN").
        /// </summary>
        [TestMethod]
        public void TCPServerPacketReceiveTest()
        {
            BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
            BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
            EventHandler handler = (sender, e) => received.Add(((ProtocolBuffer)e).Bytes);
            CEventBroker.getInstance().AddSubscription("TCPTest.CAN.Receive", this, handler, new Publisher());
            CommSetting.CommFolder = "/Comm/";
            TCPServerBase server = new TCPServerBase("TCPTest", 9997, 1, 1024, null);
            server.StartTCPListening("TCPTest", "CANPacket.xml", 9997);
            TcpClient client = null;
            try
            {
                for (DateTime end = DateTime.Now.AddSeconds(10); client == null; Thread.Sleep(100))
                {
                    try { client = new TcpClient("127.0.0.1", 9997); }
                    catch (SocketException) { if (DateTime.Now > end) throw; }
                }
                client.GetStream().Write(new byte[] { 0x41, 0x42 }, 0, 2);
                byte[] bytes;
                Assert.IsTrue(received.TryTake(out bytes, 5000), "no Receive event");
                CollectionAssert.AreEqual(new byte[] { 0x41, 0x42 }, bytes);
            }
            finally
            {
                // Ends the listening thread (a waiting accept too) before the client's read ends.
                typeof(TCPServerBase).GetField("isLoop", field).SetValue(server, false);
                typeof(TCPServerBase).GetField("isExit", field).SetValue(server, true);
                ((TcpListener)typeof(TCPServerBase).GetField("tcpListener", field).GetValue(server)).Stop();
                if (client != null)
                    client.Close();
                CEventBroker.getInstance().RemoveSubscription("TCPTest.CAN.Receive", this, handler);
            }
        }

        /// <summary>
        /// Opens the shipped CANBus connection once per test run, as the program does at start; a
        /// second receiver on the same queue would take replies meant for the first.
        /// </summary>
        internal static CANBase OpenCANBus()
        {
            if (ConnectionLoader.Connection["CANBus"] == null)
            {
                CommSetting.CommFolder = "/Comm/";
                ConnectionLoader.LoadConnection(CommLayer.Path + CommSetting.CommFolder + "Connection.xml");
                ConnectionLoader.Connection["CANBus"].Protocol.Receiver.StartReceive(258);
            }
            return (CANBase)ConnectionLoader.Connection["CANBus"].Protocol.Receiver.Handler;
        }

        /// <summary>
        /// Ends a message queue's receiving thread, which loops for ever in a native wait: abort it
        /// and wake its wait with a message.
        /// </summary>
        private static void StopReceiving(MsgQueueBase reader, Action wake)
        {
            Thread receiving = (Thread)typeof(MsgQueueBase).GetField("_ReceivingThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader);
            receiving.Abort();
            for (int i = 0; i < 5 && receiving.IsAlive; i++)
            {
                wake();
                receiving.Join(1000);
            }
        }

        /// <summary>
        /// Ends the CAN receive queue's reading thread (woken with a frame), so the test host can exit.
        /// </summary>
        [AssemblyCleanup]
        public static void CloseCANBus()
        {
            BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (ConnectionBase connection in ConnectionLoader.Connection)
            {
                CANBase can = connection.Protocol.Receiver.Handler as CANBase;
                ProtocolBase queue = (can == null) ? null : (ProtocolBase)typeof(CANBase).GetField("MsgQProtocol", field).GetValue(can);
                if (queue == null)
                {
                    continue;
                }
                StopReceiving((MsgQueueBase)queue.Receiver.Handler, delegate { can.Write(can.GetCANFormat(true, can.DeviceID, PCR, 0x02, 0x05, COMMAND, null)); });
            }
        }
    }
}
