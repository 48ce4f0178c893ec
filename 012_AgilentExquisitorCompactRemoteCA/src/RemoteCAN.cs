/*
 * Bridges a single TCP client and a CAN bus. StartEngine opens the CAN bus as device 0x02 and a
 * TCP listener, then a background thread accepts one client at a time and passes each chunk it
 * reads to TCPProcessing together with the CAN bus and two callbacks. CAN responses raised by the
 * bus are logged and, while a client stream exists, packed into a 37-byte CRC-protected frame and
 * sent to that client. A second thread per connection sends an empty keep-alive every two seconds;
 * both send paths share m_lockObj, and any failure clears m_isConnected, which ends the
 * per-connection loops so the listener thread returns to accepting.
 */
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.IO.Codec;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Checksum;
using Agilent.Instrumentation.Framework.Comm.CANBus;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Agilent.Exquisitor.Compact.RemoteCAN
{
    public class RemoteCAN
    {

        private CANCodec m_canCodec = new CANCodec();
        /// <summary>
        /// Serializes writes to m_client's socket: the response forwarder's BeginSend and the
        /// keep-alive Send both take it, so frames and pings are issued one at a time.
        /// </summary>
        private object m_lockObj = new object();
        private const string BAUDRATE = "CAN_SPEED_500";
        /// <summary>
        /// Milliseconds MonitorConnectionThread sleeps between keep-alive sends.
        /// </summary>
        private const int ALIVE_PING_RATE = 2000;
        /// <summary>
        /// Zero-length payload sent as the keep-alive.
        /// </summary>
        private byte[] APP_PING = new byte[0];
        readonly byte[] CAN_BASIC = new byte[4];
        readonly byte[] APP_COMMAND = new byte[] { 0x01, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Four-byte prefix written at the start of each frame that CANBase_CANResponseReceived
        /// forwards to the client.
        /// </summary>
        readonly byte[] CAN_CHECKSUM = new byte[] { 0x02, 0x00, 0x00, 0x00 };
        private int m_intListenerPort;

        private TcpListener m_tcpListener;
        private CANBase m_canBase;
        /// <summary>
        /// Guards closing and clearing m_currentStream in DisposeCurrentStream.
        /// </summary>
        private readonly object m_lockStreamObject = new object();
        private Stream m_currentStream;
        /// <summary>
        /// True while a client is connected; the read loop in NewConnectionThread and
        /// MonitorConnectionThread run only while it stays true, and a failure in either, or in
        /// forwarding a CAN response, sets it false.
        /// </summary>
        private bool m_isConnected;
        private System.Threading.Timer m_timer;

        /// <summary>
        /// The accepted client, replaced on each accept and used by both send paths.
        /// </summary>
        private TcpClient m_client;
        private AsyncCallback m_onSendInstrumentCallBack;
        private string m_clientAddress;

        /// <summary>
        /// Receives each status line after it is logged; it is invoked from background threads, so
        /// a Windows Forms handler must marshal to the UI thread itself.
        /// </summary>
        public Action<string> UpdateStatus;
        /// <summary>
        /// Invoked with command strings that TCPProcessing reports through OnCommandReceive.
        /// </summary>
        public Action<string> TriggerCommand;

        #region constructor
        /// <summary>
        /// Listens on port 9999, sets the storage and comm folders, and starts a timer that calls
        /// timer_tick at once and then every 60 seconds.
        /// </summary>
        public RemoteCAN()
        {
            this.m_intListenerPort = 9999;
            AppSetting.AppRootFolder = "/Storage Card/RemoteCAN/";
            CommSetting.CommFolder = "/Comm/";
            m_timer = new System.Threading.Timer(timer_tick, this, 0, 60000);
        }

        /// <summary>
        /// Only sets the port; the folder settings and timer of the parameterless constructor are
        /// not applied here.
        /// </summary>
        public RemoteCAN(int ListeningPortNumber)
        {
            this.m_intListenerPort = ListeningPortNumber;
        }

        #endregion constructor
        #region Public Property Members
        /// <summary>
        /// Null until StartEngine creates the CAN bus.
        /// </summary>
        public ICANCommunication CANCommunicator
        {
            get { return m_canBase; }
        }
        public bool IsLogPCR { get; set; }
        #endregion Public Property Members

        #region Public Member Methods

        /// <summary>
        /// A second call while the listener exists returns at once, so the CAN bus and listener are
        /// created once per start/stop cycle.
        /// </summary>
        public void StartEngine()
        {

            if (m_tcpListener != null)
            {
                return;
            }

            CANQueue rxQueue = new CANQueue("canRx_input", 14, 100, Agilent.Instrumentation.Framework.Comm.MsgQueue.MsgQueueFlags.MSGQUEUE_ALLOW_BROKEN, true, string.Empty);
            CANNode canNode = new CANNode("REMOTECAN", 0);
            // The bus runs at the BAUDRATE speed and takes device ID 0x02, which
            // CANBase_CANResponseReceived uses to drop responses addressed to this node.
            m_canBase = new CANBase(false, rxQueue, canNode, BAUDRATE, false, null, false, false, null);
            m_canBase.DeviceID = 0x02;

            m_canBase.StartCANBus(258, "CANBus", "CANPacket.xml");
            // Subscribed after StartCANBus; responses arriving from here on are forwarded to the
            // client.
            m_canBase.CANResponseReceived += CANBase_CANResponseReceived;


            m_tcpListener = new TcpListener(IPAddress.Any, this.m_intListenerPort);
            var endpoint = new IPEndPoint(IPAddress.Any, this.m_intListenerPort);
            m_tcpListener.Start();

            // The accept/read loop runs on its own thread so StartEngine returns right away.
            var listeningThread = new Thread(NewConnectionThread);
            listeningThread.Start();
            OnUpdateUI(string.Format("TCP Server {0} started", m_intListenerPort));
        }

        /// <summary>
        /// Needs a prior StartEngine, since it uses the listener and CAN bus created there.
        /// Clearing m_isConnected ends the keep-alive loop on its next pass.
        /// </summary>
        public void StopEngine()
        {
            m_tcpListener.Stop();
            m_tcpListener = null;
            m_isConnected = false;

            m_canBase.Dispose();
        }


        #endregion

        #region Private Method Members
        /// <summary>
        /// Forwards CAN traffic to the TCP client: frames with source 0x99 and frames addressed to
        /// this node's DeviceID are dropped, the rest are logged with their header fields in hex
        /// and, when a client stream exists, sent as one 37-byte frame.
        /// </summary>
        private void CANBase_CANResponseReceived(object sender, CANDataReceivedEventArgs e)
        {
            var canData = e.Data;

            //not process CAN request
            if (e.Data.SourceAddress == 0x99)
            {
                return;
            }
            if (e.Data.DestinationAddress == m_canBase.DeviceID)
            {
                return;
            }

            var rawData = string.Format("<<[TCP], SrcID:{0}, DstID:{1}, Priority:{2}, CMD:{3}, CAN:{4}, SendByte:{5}|{6}",
                canData.SourceAddress.ToString("X2"),
                canData.DestinationAddress.ToString("X2"),
                canData.Priority.ToString("X2"),
                canData.DataID.ToString("X2"),
                canData.Command.ToString("X2"),
                canData.DataSize.ToString("X2"),
                                        BitConverter.ToString(canData.DataBytes, 0, canData.DataSize)
                                        );

            RawDataLogger.Instance.AddLog(string.Format("{0} - {1}", SystemDateTime.Now.ToString("hh.mm.ss.ffff"), rawData));
            if (m_currentStream != null)
            {
                // Layout: bytes 0-3 the CAN_CHECKSUM prefix, 4-17 the 14-byte block, 18-19 its
                // CRC, 20-33 the block again, 34-35 the CRC again, 36 the value 0x01.
                var buffer = new byte[37];//send 18+18+1 byte
                // Six header bytes followed by room for eight data bytes; unused data bytes stay
                // zero and are still covered by the CRC. Example: command 0x10, source 0x05,
                // destination 0x03, DataID 0x20, priority 0x01, size 2, data AA BB gives 10 05 03
                // 20 01 02 AA BB 00 00 00 00 00 00.
                var buffer1 = new byte[14];
                buffer1[0] = e.Data.Command;
                buffer1[1] = e.Data.SourceAddress;
                buffer1[2] = e.Data.DestinationAddress;
                buffer1[3] = e.Data.DataID;
                buffer1[4] = e.Data.Priority;
                buffer1[5] = e.Data.DataSize;
                Buffer.BlockCopy(e.Data.DataBytes, 0, buffer1, 6, e.Data.DataBytes.Length);
                ushort crc = CRC.GetCRC16_CITT(buffer1);
                // GetBytes writes the 16-bit CRC in the platform's byte order.
                var crcBytes = BitConverter.GetBytes(crc);

                Buffer.BlockCopy(CAN_CHECKSUM, 0, buffer, 0, 4);
                Buffer.BlockCopy(buffer1, 0, buffer, 4, buffer1.Length);
                Buffer.BlockCopy(crcBytes, 0, buffer, 4 + buffer1.Length, 2);

                //step2: block checksum
                Buffer.BlockCopy(buffer1, 0, buffer, 4 + 14 + 2, buffer1.Length);
                Buffer.BlockCopy(crcBytes, 0, buffer, 4 + 14 + 2 + 14, 2);
                buffer[36] = 0x01;
                try
                {
                    // The delegate is created once and reused for every send.
                    if (m_onSendInstrumentCallBack == null)
                    {
                        m_onSendInstrumentCallBack = OnSendInstrument;
                    }
                    lock (m_lockObj)
                    {
                        // BeginSend returns without waiting for the send to finish; the lock keeps
                        // this call from overlapping the keep-alive Send.
                        m_client.Client.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, m_onSendInstrumentCallBack, null);
                    }

                }
                catch (Exception ex)
                {
                    // A failed send counts as a lost client, ending both per-connection loops.
                    m_isConnected = false;
                    HandleException.Process("CANBase_CANResponseReceived", ex);
                    var strIP = m_clientAddress;
                    OnUpdateUI(string.Format("Unable write into client {0}", strIP));
                }
            }
        }
        /// <summary>
        /// Completion callback for the forwarded frames; its body is empty.
        /// </summary>
        private void OnSendInstrument(IAsyncResult result)
        {
        }

        #endregion

        #region Delegate Methods
        /// <summary>
        /// Serves one client at a time: it waits for a connection, reads until that connection
        /// ends, then cleans up and waits again, until StopEngine clears m_tcpListener.
        /// </summary>
        private void NewConnectionThread()
        {
            if (m_tcpListener == null)
            {
                return;
            }


            while (m_tcpListener != null)
            {
                // Closes the previous client's stream before the next accept; on the first pass
                // there is none.
                DisposeCurrentStream();

                m_isConnected = false;
                // Reset for each new client.
                TCPProcessing.s_showWarningOnce = true;
                OnUpdateUI("RemoteCAN is ready for accept new connection.");
                Application.DoEvents();
                try
                {
                    m_client = m_tcpListener.AcceptTcpClient(); //if got new client, this is not null, and able to do read write
                }
                catch (Exception ex)
                {
                    // StopEngine stopped the listener while this thread waited for a client: the
                    // thread ends here, and StartEngine starts a new one.
                    HandleException.Process("NewConnectionThread", ex);
                    return;
                }
                // Read buffer reused for every read on this connection, so one read returns at
                // most 740 bytes.
                var data = new byte[740];
                m_clientAddress = ((IPEndPoint)m_client.Client.RemoteEndPoint).Address.ToString();
                OnUpdateUI(string.Format("{0} - {1} Client connected", SystemDateTime.Now.ToString("hh.mm.ss.ffff"), m_clientAddress));
                // Setting the stream lets CANBase_CANResponseReceived start forwarding to this
                // client.
                m_currentStream = m_client.GetStream();  // on connection, this stream is not null, can do Stream.Read(...)
                m_isConnected = true;
                // A new keep-alive thread starts for each connection and stops once m_isConnected
                // goes false.
                var thMonitorConnection = new Thread(MonitorConnectionThread);
                thMonitorConnection.Start();
                while (m_isConnected)
                {
                    try
                    {
                        // TCP keeps no message boundaries, so one read may hold part of a message
                        // or several; each chunk is copied to an array of its exact length and
                        // handed to a fresh TCPProcessing.
                        int length = m_currentStream.Read(data, 0, data.Length); //block here to wait for client send data.
                        // Zero bytes means the client closed its side; clearing the flag and
                        // continuing leaves the loop.
                        if (length == 0)
                        {
                            m_isConnected = false;
                            continue;
                        }
                        var bytes = new byte[length];
                        Array.Copy(data, bytes, length);

                        var tcpProcess = new TCPProcessing(bytes, m_canBase, OnUpdateUI, OnCommandReceive);
                        tcpProcess.Run();
                    }
                    catch (Exception ex)
                    {
                        // A read error ends this connection; the outer loop then disposes the
                        // stream and accepts again.
                        m_isConnected = false;
                        HandleException.Process("NewThreadConnection", ex);
                        OnUpdateUI(string.Format("{0} - {1} Client disconnected. {2}", SystemDateTime.Now.ToString("hh.mm.ss.ffff"), m_clientAddress, ex.Message));
                        m_clientAddress = string.Empty;
                    }
                }
                DebugLogger.Instance.AddDebug("RemoteCAN", "NewConnectionThread", "Exit while(m_isConnected) loop");
            }
        }

        /// <summary>
        /// Pings the client every ALIVE_PING_RATE ms with an empty send under m_lockObj; an
        /// exception from the send clears m_isConnected and the client address.
        /// </summary>
        private void MonitorConnectionThread()
        {
            while (m_isConnected)
            {
                try
                {
                    Thread.Sleep(ALIVE_PING_RATE);
                    lock (m_lockObj)
                    {
                        m_client.Client.Send(APP_PING, SocketFlags.None);
                    }

                }
                catch (Exception ex)
                {
                    m_isConnected = false;
                    HandleException.Process("MonitorConnectionThread", ex);
                    OnUpdateUI(string.Format("{0} - alive packet failure.", SystemDateTime.Now.ToString("hh.mm.ss.ffff")));
                    m_clientAddress = string.Empty;
                }
            }
            DebugLogger.Instance.AddDebug("RemoteCAN", "MonitorConnectionThread", "Exit while(m_isConnected) loop");
        }

        /// <summary>
        /// Close, dispose and null under m_lockStreamObject; with m_currentStream null,
        /// CANBase_CANResponseReceived stops forwarding.
        /// </summary>
        private void DisposeCurrentStream()
        {
            lock (m_lockStreamObject)
            {
                if (m_currentStream != null)
                {
                    m_currentStream.Close();
                    m_currentStream.Dispose();
                    m_currentStream = null;
                }
            }
        }
        #endregion delegate methods
        #region Memory Status Code
        /// <summary>
        /// Mirrors the native memory-status structure filled by GlobalMemoryStatus; fields must
        /// keep this order and size for marshalling to fill them.
        /// </summary>
        public struct MemoryStatus
        {
            internal UInt32 dwLength;
            public Int32 MemoryLoad;
            public Int32 TotalPhysical;
            public Int32 AvailablePhysical;
            public Int32 TotalPageFile;
            public Int32 AvailablePageFile;
            public Int32 TotalVirtual;
            public Int32 AvailableVirtual;
        }

        /// <summary>
        /// Imported from coredll, the Windows CE system library.
        /// </summary>
        [DllImport("coredll", EntryPoint = "GlobalMemoryStatus")]
        internal static extern void GlobalMemoryStatus(out MemoryStatus status);

        /// <summary>
        /// Fills a new MemoryStatus through the native call and returns it by value.
        /// </summary>
        private static MemoryStatus GetMemoryStatus()
        {
            MemoryStatus tmpStatus = new MemoryStatus();
            GlobalMemoryStatus(out tmpStatus);
            return tmpStatus;
        }
        #endregion
        /// <summary>
        /// Each status message goes to RawDataLogger first, then to UpdateStatus if a handler is
        /// attached; it is called from the listener, keep-alive and CAN event paths.
        /// </summary>
        private void OnUpdateUI(string data)
        {
            RawDataLogger.Instance.AddLog(data);
            if (UpdateStatus != null)
            {
                UpdateStatus(data);
            }
           
        }
        /// <summary>
        /// Passed to each TCPProcessing as its command callback; does nothing when TriggerCommand
        /// has no handler.
        /// </summary>
        private void OnCommandReceive(string command)
        {
            if (TriggerCommand != null)
            {
                TriggerCommand(command);
            }
        }

        /// <summary>
        /// Timer callback set up by the parameterless constructor; its body is empty.
        /// </summary>
        private static void timer_tick(object obj)
        {

        }
    }
}
