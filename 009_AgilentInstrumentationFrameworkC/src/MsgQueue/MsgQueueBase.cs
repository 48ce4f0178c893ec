/*
 * Bridges a native message queue to the framework's receive events. The constructor turns its
 * arguments into a MsgQueueOptions and creates the queue. Send pushes the bytes of the current
 * Buffer, while the three-argument Receive loads the packet layout and event list and then hands
 * reading to a thread. That thread waits on the queue handle, passes a process-wide gate event,
 * reads under a process-wide lock, queues the packet, maps it to an event name and fires that
 * event. A subscriber then takes the packet with Dequeue, and the finalizer closes the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Comm.ReceiveEvent;
using Agilent.Instrumentation.Framework.Comm.Protocol;
using Agilent.Instrumentation.Framework.Comm.PacketField;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.NativeMethod;

namespace Agilent.Instrumentation.Framework.Comm.MsgQueue
{
    /// <summary>
    /// Wraps one Windows CE point-to-point message queue: Send writes the current Buffer, and
    /// Receive starts a background thread that reads packets, queues them and fires the receive
    /// event matched to each packet's message ID.
    /// </summary>
    public class MsgQueueBase : IProtocolBase
    {
        /// <summary>
        /// SetLastError keeps the native error code available after a failed call, which the
        /// receiving thread logs when a read fails.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr CreateMsgQueue(string lpszName, MsgQueueOptions lpOptions);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr OpenMsgQueue(IntPtr hSrcProc, IntPtr hMsgQ, MsgQueueOptions lpOptions);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool CloseMsgQueue(IntPtr hMsgQ);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, int cbBufferSize, out int lpNumberOfBytesRead, int dwTimeout, out int pdwFlags);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool WriteMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, int cbDataSize, int dwTimeout, int dwFlags);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool GetMsgQueueInfo(IntPtr hMsgQ, [In, Out] MsgQueueInfo lpInfo);

        //非同步搭配使用
        //Waits until one or all of the specified objects are in the signaled state or the time-out interval elapses.
        [DllImport("coredll.dll", SetLastError = true)]
        static extern Int32 WaitForSingleObject(IntPtr hHandle, Int32 dwMilliseconds);

        /// <summary>
        /// Handle returned by CreateMsgQueue; every native call here uses it, and only the
        /// finalizer closes it.
        /// </summary>
        private IntPtr _hMsgQ = IntPtr.Zero;
        private ProtocolBuffer _Buffer = new ProtocolBuffer();
        private Thread _ReceivingThread;

        /// <summary>
        /// Defaults to true, so Receive loads a packet layout from XML unless a caller sets this to
        /// false first.
        /// </summary>
        private Boolean _hasPacket = true;
        private MsgQueueOptions _lpMsgOptions;
        private MsgQueueInfo _lpMsgInfo;
        /// <summary>
        /// Maximum message length given to the constructor; the receiving thread sizes each read
        /// buffer to it.
        /// </summary>
        private int intMessageLength;

        /// <summary>
        /// Both are set by the three-argument Receive before the reading thread starts, and only
        /// that thread reads them.
        /// </summary>
        private PacketFieldLoader _Packet;
        private ReceiveEventCollection ReceiveEventList;

        /// <summary>
        /// When true, the receiving thread skips the shared send gate and reads as soon as the
        /// queue is signaled.
        /// </summary>
        private bool m_bypassWaitEvent = false;
        // 初始化，让线程預设为可执行
        public static object s_lockObject = new object();
        public static ManualResetEvent s_waitForSentEvent = new ManualResetEvent(true);
        /// <summary>
        /// Packets read by the thread wait here until Dequeue; the queue object itself is the lock
        /// both sides take.
        /// </summary>
        private Queue<ProtocolBuffer> m_protocolBufferQueue = new Queue<ProtocolBuffer>();

        public bool BypassWaitEvent
        {
            get { return m_bypassWaitEvent; }
            set
            {
                if (m_bypassWaitEvent != value)
                {
                    m_bypassWaitEvent = value;
                }
            }
        }
        
        /// <summary>
        /// Creates the native queue at once; forReading becomes the 1 or 0 read-access value inside
        /// the options, which stay readable through lpMsgOptions.
        /// </summary>
        public MsgQueueBase(string queueName, bool forReading, int maxMessageLength, int maxMessages, MsgQueueFlags flags)
        {
            intMessageLength = maxMessageLength;
            lpMsgOptions = new MsgQueueOptions(forReading, maxMessageLength, maxMessages, (int)flags);
            hMsgQ = CreateMsgQueue(queueName, lpMsgOptions);
        }
        /// <summary>
        /// Runs when the object is collected; the handle stays open until then, as no other member
        /// closes it.
        /// </summary>
        ~MsgQueueBase()
        {
            CloseMsgQueue(_hMsgQ);
        }

        public Boolean HasPacket
        {
            set { _hasPacket = value; }
            get { return _hasPacket; }
        }
        public IntPtr hMsgQ
        {
            set { _hMsgQ = value; }
        }
        public MsgQueueOptions lpMsgOptions
        {
            set { _lpMsgOptions = value; }
            get { return _lpMsgOptions; }
        }
        /// <summary>
        /// Each read asks the native queue for fresh state; the return value of GetMsgQueueInfo is
        /// ignored, so on failure the fields after dwSize stay zero.
        /// </summary>
        public MsgQueueInfo lpMsgInfo
        {
            get
            {
                _lpMsgInfo = new MsgQueueInfo();
                _lpMsgInfo.dwSize = Marshal.SizeOf(_lpMsgInfo);
                GetMsgQueueInfo(_hMsgQ, _lpMsgInfo);
                return _lpMsgInfo;
            }
        }

        public ProtocolBuffer Buffer
        {
            set { _Buffer = value; }
            get { return _Buffer; }
        }

        public Queue<ProtocolBuffer> ProtocolBufferQueue
        {
            set { m_protocolBufferQueue = value; }
            get { return m_protocolBufferQueue; }
        }

        /// <summary>
        /// Copies the bytes of the current Buffer into an array and writes them as one message with
        /// dwTimeout as the native time-out. Returns the native result, or false when the call
        /// throws (for example when the native library cannot be loaded); the exception is logged,
        /// not rethrown.
        /// </summary>
        public Boolean Send(int dwTimeout)
        {
            byte[] TxBuffer = Buffer.Bytes.ToArray();
            Boolean result = false;

            try
            {
                result = WriteMsgQueue(_hMsgQ, TxBuffer, TxBuffer.Length, dwTimeout, 1);
            }
            catch (Exception ex)
            {
                HandleException.Process("MsgQueueBase.cs - Send() : " + ex.Message + ", StackTrace: " + ex.StackTrace);
                return false;
            }
            return result;
        }
        
        public Boolean Receive(int dwTimeout)
        {
            byte[] RxBuffer = new byte[1024];
            int lpNumberOfBytesRead = 0;    //to receive number read bytes
            int dwFlags = 0;                //to receive the flag associated with the message read (0/1)
            Boolean bResult = false;
            return bResult;
        }
        /// <summary>
        /// Must run before any packet arrives, because the thread reads _Packet and
        /// ReceiveEventList. When HasPacket is false no field layout is loaded, and every read
        /// packet fires the event keyed by ConnectionID.
        /// </summary>
        public Boolean Receive(int dwTimeout, string ConnectionID, string XMLPacketFile)
        {
            if (HasPacket)
            {
                // The parts are joined with no separator added, so CommLayer.Path and
                // CommSetting.CommFolder must carry their own trailing separators.
                _Packet = new PacketFieldLoader(CommLayer.Path + CommSetting.CommFolder + XMLPacketFile);
                // Built from the layout's message ID field, the same field GetEnumID later reads
                // to name the event for each packet.
                ReceiveEventList = ReceiveEventLoader.CreateReceiveEventList(_Packet.PacketField[FieldType.MessageID], ConnectionID, this);
            }
            else
            {
                // ConnectionID is passed for both arguments; in this mode ThreadReceiving fires
                // the event named by ReceiveEventList.ConnectionID for every packet.
                ReceiveEventList = ReceiveEventLoader.CreateReceiveEventList(ConnectionID, ConnectionID, this);
            }

            //new thread
            ThreadStart receivingStart = delegate
            {
                ThreadReceiving(dwTimeout);
            };
            // Each call starts a fresh thread, so a second call on the same instance starts a
            // second reader on the same handle.
            _ReceivingThread = new Thread(receivingStart);
            _ReceivingThread.Priority = ThreadPriority.Normal;
            // A background thread, so its endless loop does not keep the process alive on exit.
            _ReceivingThread.IsBackground = true;
            _ReceivingThread.Start();

            return true;
        }

        /// <summary>
        /// Loops for the life of the process. Each pass blocks on the queue handle, then under
        /// s_lockObject reads one message, queues it and fires one event. An exception in a pass is
        /// logged and the loop goes on with the next pass.
        /// </summary>
        private void ThreadReceiving(int dwTimeout)
        {
            int lpNumberOfBytesRead = 0;    //to receive number read bytes
            int dwFlags = 0;                //to receive the flag associated with the message read (0/1)
            Boolean bResult = false;
            
            while (true)
            {
                // Allocated fresh each pass, so it starts zeroed and is never reused by a later
                // read.
                byte[] RxBuffer = new byte[this.intMessageLength];
                string EnumID = "";

                try
                {
                    // A time-out of -1 waits with no limit, and 0 is the result for a signaled
                    // handle; any other result skips the read and loops again.
                    int dwWaitResult = WaitForSingleObject(_hMsgQ, -1);
                    if (dwWaitResult == 0)
                    {
                        if (!BypassWaitEvent)
                        {
                            // 若無訊號阻塞，反之，有訊號通過
                            s_waitForSentEvent.WaitOne();
                        }

                        lock (s_lockObject)
                        {
                            // dwTimeout applies only to this read, after the wait has already seen
                            // the queue signaled; the full buffer length is passed, so a message
                            // up to the configured maximum fits.
                            bResult = ReadMsgQueue(_hMsgQ, RxBuffer, RxBuffer.Length, out lpNumberOfBytesRead, dwTimeout, out dwFlags);
                            if (bResult)
                            {
                                // The whole RxBuffer, not just lpNumberOfBytesRead bytes, goes
                                // into the packet, so bytes past the message are zero.
                                ProtocolBuffer Buffer = new ProtocolBuffer(RxBuffer);
                                // The setter allows a null queue; then packets are not stored, but
                                // their event still fires.
                                if (ProtocolBufferQueue != null)
                                {
                                    // Enqueued under the queue object's lock, as Dequeue takes
                                    // packets out under it on the subscriber's thread.
                                    lock (ProtocolBufferQueue)
                                    {
                                        ProtocolBufferQueue.Enqueue(Buffer);
                                    }
                                }
                                
                                // With a layout, the ID comes from the packet's message ID bytes.
                                // GetEnumID gives null when the layout has a separator or no enum
                                // entry matches, and then no event fires.
                                EnumID = HasPacket ? _Packet.GetEnumID(Buffer.Bytes) : ReceiveEventList.ConnectionID;
                                if (EnumID != null)
                                {
                                    
                                    // Fired while s_lockObject is still held, so every handler
                                    // finishes before any queue in the process reads its next
                                    // message.
                                    ReceiveEventList[EnumID].FireEvent(null);
                                }
                            }
                            else
                            {
                                // Read right after the failed ReadMsgQueue, before any other
                                // native call can change it; the code is logged and the loop waits
                                // again.
                                int LastError = NativeMethod.GetLastError();
                                ErrorLogger.Instance.AddError("8000", "MsgQueueBase.cs - ThreadReceiving: Error Code", LastError.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleException.Process("MsgQueueBase.cs - ThreadReceiving() : " + ex.Message + " Enum: " + EnumID + ", StackTrace: " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Returns the oldest queued packet, or null when the queue is empty or an exception is
        /// caught, for example when ProtocolBufferQueue is null. It locks the same object the
        /// receiving thread locks while enqueuing.
        /// </summary>
        public ProtocolBuffer Dequeue()
        {
            try
            {
                Queue<ProtocolBuffer> protocolBufferQueue = ProtocolBufferQueue;
                lock (protocolBufferQueue)
                {
                    if (ProtocolBufferQueue.Count > 0)
                    {
                        return ProtocolBufferQueue.Dequeue();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("MsgQueueBase.cs - Dequeue() : " + ex.Message);
                return null;
            }
        }

    }

}
