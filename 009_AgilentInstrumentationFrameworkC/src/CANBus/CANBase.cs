/*
 * Sends and receives CAN frames through a driver opened as "SSP1:" and through a message queue.
 * StartCANBus sets up the receive side in three steps: it builds a message-queue handler sized
 * from the CANQueue, subscribes MsgQ_Receive to that queue's receive topic on the event broker,
 * and then sets the baud rate. Incoming buffers are unpacked by ByteArrayReconstruct and raised
 * through CANResponseReceived, subject to the destination filter. Outgoing frames are packed by
 * GetCANFormat and pushed by Write with a driver I/O control. Write and SetCANBaudRate share
 * MsgQueueBase's static lock and sent-event, so driver calls from all CANBase instances are
 * serialized and each signals that event when it finishes.
 */
using Agilent.Common.Compact.IO;
using Agilent.Instrumentation.Framework.Comm.MsgQueue;
using Agilent.Instrumentation.Framework.Comm.Protocol;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.NativeMethod;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.EventBroker.Matchers;
using System;
using System.Collections.Generic;

namespace Agilent.Instrumentation.Framework.Comm.CANBus
{
    public class CANBase : IProtocolBase, ICANCommunication, IDisposable
    {
        /// <summary>
        /// Values are ordinal speed codes, not bit rates. The constructor parses a name such as
        /// "can_speed_250" (case ignored) to 3, stores 3 in Baudrate, and SetCANBaudRate later
        /// hands that 3 to the driver.
        /// </summary>
        public enum CANBaudRate : int
        {
            CAN_SPEED_1000 = 0,
            CAN_SPEED_800 = 1,
            CAN_SPEED_500 = 2,
            CAN_SPEED_250 = 3,
            CAN_SPEED_125 = 4,
            CAN_SPEED_100 = 5,
            CAN_SPEED_50 = 6,
            CAN_SPEED_20 = 7,
            CAN_SPEED_10 = 8
        };

        private string strMsgQConnID = "CANMsgQ";
        private string strMsgQEnumID = "CAN";
        private bool Host = false;
        private bool m_isFilteringDestinationAddress = false;
        private bool m_isLogRawCANLog = false;
        private bool m_isFilterSourceOnRawDataLog = false;
        /// <summary>
        /// These two values are stamped into every frame this instance builds or decodes.
        /// ByteArrayReconstruct copies these fields rather than reading the flags from the received
        /// bytes.
        /// </summary>
        private byte ExtendedID = 1;
        private byte RemoteTransmissionRequest = 0;

        private int bufferSize = 0;

        /// <summary>
        /// StartCANBus reads its name, size limits and flags to create the receive handler, so it
        /// must be non-null before StartCANBus runs.
        /// </summary>
        private CANQueue RxQueue = null;
        /// <summary>
        /// The constructor replaces this with the caller's node, so DeviceID reads and writes act
        /// on that shared CANNode object.
        /// </summary>
        private CANNode SrcNode = new CANNode();
        /// <summary>
        /// Created by StartCANBus. BypassWaitEvent, Write, SetCANBaudRate and MsgQ_Receive all
        /// reach the queue handler through it, so they rely on StartCANBus having run first.
        /// </summary>
        private ProtocolBase MsgQProtocol = null;
        private string strMsgQPacketXML = string.Empty;
        private ushort transmissionInterval = 100;
        private uint baudRate = 0;
        /// <summary>
        /// Assigned only when destination filtering is on at construction. Otherwise it stays null,
        /// and Add/RemoveFilterDestinationAddress do nothing.
        /// </summary>
        private List<byte> DestinationAddressFilterList = null;
        private List<byte> m_rawDataSourceAddressFilterList = null;

        /// <summary>
        /// Handlers are added and removed under lock(this), so concurrent += and -= cannot lose a
        /// subscription.
        /// </summary>
        private event EventHandler<CANDataReceivedEventArgs> canResponseReceived;
        public event EventHandler<CANDataReceivedEventArgs> CANResponseReceived
        {
            add { lock (this) { canResponseReceived += value; } }
            remove { lock (this) { canResponseReceived -= value; } }
        }

       
        // Windows CreateFile mode for opening CAN driver under CF.
        
        private const Int32 OPEN_EXISTING = 3;
        // Windows CreateFile (attribute) value for compatibility.
        private const Int32 FILE_ATTRIBUTE_NORMAL = 0x80;
        // I/O Control string for CAN virtual driver (internal to Windows Mobile)
        private const Int32 IOCTL_CAN_TX = 0x220008;
        private const Int32 IOCTL_CAN_SPEED_SET = 0x22000C;
        private const Int32 INVALID_HANDLE_VALUE = -1;
       
        
        /// <summary>
        /// An empty CANBaudRate string leaves Baudrate at 0, the CAN_SPEED_1000 code. A name that
        /// fails to parse, or a null string reaching Enum.Parse, is caught by the inner handler and
        /// leaves Baudrate unchanged.
        /// </summary>
        public CANBase(bool Host, CANQueue RxQueue, CANNode SrcNode, string CANBaudRate, bool isFilterAddressOn, List<byte> FilterAddressList, 
            bool isLogRawCANLog, bool isFilterRawDataSource, List<byte> filterRawDataSourceList)
        {
            try
            {
                this.Host = Host;                
                this.RxQueue = RxQueue;                
                this.SrcNode = SrcNode;
                if (CANBaudRate != string.Empty)
                {
                    try
                    {
                        CANBase.CANBaudRate cbr = (CANBase.CANBaudRate)Enum.Parse(typeof(CANBase.CANBaudRate), CANBaudRate, true);
                        this.Baudrate = (uint)cbr;
                    }
                    catch (Exception ex)
                    {
                        HandleException.Process("CANBase.cs - CANBase: " + ex.Message);
                    }
                }
                this.IsFilteringDestinationAddress = isFilterAddressOn;
                if (IsFilteringDestinationAddress)
                {
                    this.DestinationAddressFilterList = FilterAddressList;
                }
                // The raw-log source list is kept only when that filter is enabled, mirroring the
                // destination list above.
                this.IsFilterSourceOnRawDataLog = isFilterRawDataSource;
                if (this.IsFilterSourceOnRawDataLog)
                    this.m_rawDataSourceAddressFilterList = filterRawDataSourceList;

                m_isLogRawCANLog = isLogRawCANLog;
            }
            catch (Exception e)
            {
                HandleException.Process("CANBase.cs - CANBase: " + e.Message);
            }
        }

        #region Device Specific Methods
        public bool HasPacket
        {
            get;
            set;
        }

        public ProtocolBuffer Buffer
        {
            get;
            set;
        }

        /// <summary>
        /// Reads and writes the flag on the queue handler. Both directions fail until StartCANBus
        /// has created MsgQProtocol and its handler.
        /// </summary>
        public bool BypassWaitEvent
        {
            get
            {
                return ((MsgQueueBase)this.MsgQProtocol.Receiver.Handler).BypassWaitEvent;
            }
            set
            {
                ((MsgQueueBase)this.MsgQProtocol.Receiver.Handler).BypassWaitEvent = value;
            }
        }

        /// <summary>
        /// Writes through to SrcNode, the CANNode passed to the constructor, so other holders of
        /// that node see the new ID. The byte-level Write overload sends from this ID.
        /// </summary>
        public byte DeviceID
        {
            get
            {
                return this.SrcNode.ID;
            }
            set
            {
                if (this.SrcNode.ID != value)
                {
                    this.SrcNode.ID = value;
                }
            }
        }

        /// <summary>
        /// Holds a CANBaudRate code, not bits per second. It reaches the driver only through
        /// SetCANBaudRate, which StartCANBus calls once.
        /// </summary>
        public uint Baudrate
        {
            get
            {
                return this.baudRate;
            }
            set
            {
                if (this.baudRate != value)
                {
                    this.baudRate = value;
                }
            }
        }

        public int BufferSize
        {
            get
            {
                return this.bufferSize;
            }

            set
            {
                if (   this.bufferSize != value)
                {
                    this.bufferSize = value;
                }
            }
        }

        public ushort TransmissionInterval
        {
            get
            {
                return this.transmissionInterval;
            }
            set
            {
                if (this.transmissionInterval != value)
                {
                    this.transmissionInterval = value;
                }
            }
        }

        public bool IsFilteringDestinationAddress
        {
            get
            {
                return m_isFilteringDestinationAddress;
            }
            set
            {
                if (m_isFilteringDestinationAddress != value) this.m_isFilteringDestinationAddress = value;
            }
        }

        public bool IsFilterSourceOnRawDataLog
        {
            get
            {
                return m_isFilterSourceOnRawDataLog;
            }
            set
            {
                if (m_isFilterSourceOnRawDataLog != value) m_isFilterSourceOnRawDataLog = value;
            }
        }


        #region ILogicalDevice
        /// <summary>
        /// Forwards the stored DeviceID, Baudrate and BufferSize to the overload below, which
        /// returns 0 without touching the driver.
        /// </summary>
        public int InitializeDevice()
        {
            return this.InitializeDevice(this.DeviceID, this.Baudrate, this.BufferSize);
        }

        public int InitializeDevice(byte deviceID, uint baudrate, int bufferSize)
        {
            return 0;
        }

        public int StartListen()
        {
            return StartListen(this.DeviceID, this.Baudrate, this.BufferSize);
        }

        /// <summary>
        /// Returns 0 without opening anything; receiving is actually set up by StartCANBus.
        /// </summary>
        public int StartListen(byte deviceID, uint baudrate, int bufferSize)
        {
            return 0;
        }

        public void Dispose()
        {
        }

        public bool IsListening()
        {
            return true;
        }

        public string GetErrorMessage(int errorCode)
        {            
            return "Error";
        }

        #endregion

        #region IProtocolBase

        /// <summary>
        /// Order matters: the handler must exist before the subscription and the Receive call use
        /// it, and the baud rate is set last. Both the subscription topic and the Receive call use
        /// the fixed strMsgQConnID, giving the topic "CANMsgQ.CAN.Receive".
        /// </summary>
        public void StartCANBus(int dwTimeout, string ConnectionID, string strXMLPacketFile)
        {
            // try to initiate msg queue object to allow receiving
            MsgQProtocol = new ProtocolBase(strMsgQConnID, strXMLPacketFile);
            MsgQProtocol.Receiver.Handler = MsgQueueLoader.CreateMsgQHandler(RxQueue.Name, true, RxQueue.MaxMessageLength,
                    RxQueue.MaxMessages, RxQueue.Flags);
            EventBroker.CEventBroker.getInstance().AddSubscription(strMsgQConnID + "." + strMsgQEnumID + ".Receive", this, MsgQ_Receive,
                    new Background(), new ISubscriptionMatcher[0]);

            ((MsgQueueBase)MsgQProtocol.Receiver.Handler).Receive(dwTimeout, strMsgQConnID, strXMLPacketFile);

            // always set baud rate after initial.
            int i = SetCANBaudRate((int)Baudrate);
            // SetCANBaudRate returns 1 on success and 0 otherwise. A failure is passed to
            // HandleException.Process and is not retried here.
            if (i != 1)
            {
                HandleException.Process("CANBase.cs - StartCANBus():Failed to set CAN baud rate!");
            }
        }

        /// <summary>
        /// Opens the driver, sends the speed code as a one-element int array via
        /// IOCTL_CAN_SPEED_SET, and closes the handle in finally, so the early returns of 0 still
        /// close it. It holds MsgQueueBase.s_lockObject, so it cannot interleave with Write. Unlike
        /// Write it does not reset s_waitForSentEvent beforehand; it only sets it on exit when
        /// BypassWaitEvent is false.
        /// </summary>
        public int SetCANBaudRate(int baudRate)
        {
            Int32 dwBytesWritten = 0;
            Int32 hdl = 0;
            bool setok = false;
            int[] dwBaud = { baudRate };

            lock (MsgQueueBase.s_lockObject)
            {
                try
                {
                    hdl = NativeMethod.CreateFile("SSP1:", 0, 0, 0, OPEN_EXISTING,
                                            FILE_ATTRIBUTE_NORMAL, NativeMethod.NULL);
                    if (hdl == INVALID_HANDLE_VALUE)
                    {
                        return 0;
                    }
                    if (NativeMethod.DeviceIoControl(hdl, IOCTL_CAN_SPEED_SET, dwBaud, 1, 0, 0, ref dwBytesWritten, 0) == true)
                    {
                        setok = true;
                    }                
                    else
                    {
                        return 0;
                    }                
                }
                catch (Exception e)
                {
                    HandleException.Process("CANBase.cs - SetCANBaudRate: " + e.Message);
                    setok = false;
                }
                finally
                {
                    NativeMethod.CloseHandle(hdl);
                    if (!BypassWaitEvent) MsgQueueBase.s_waitForSentEvent.Set();
                }
                return setok ? 1 : 0;
            }
        }

        /// <summary>
        /// Reverses the GetCANFormat packing for a buffer whose frame starts at index 1, so bytes
        /// needs at least 14 entries; index 0 is never read. Example: bytes[1]=0x51 and
        /// bytes[2]=0x29 give Priority 1 and Command 2. SourceAddress is (0x51&lt;&lt;5)&amp;0xE0 =
        /// 0x20, plus (0x29&gt;&gt;3)&amp;0x1C = 0x04, plus 0x29&amp;0x07 = 0x01, which is 0x25.
        /// The ExtendedID bit (bit 3 of bytes[2]) falls outside both masks.
        /// </summary>
        public CANData ByteArrayReconstruct(byte[] bytes)
        {
            CANData d = new CANData();

            d.Priority = Convert.ToByte((bytes[1] >> 6) & 0x03);
            d.Command = Convert.ToByte((bytes[1] >> 3) & 0x07);
            d.SourceAddress = Convert.ToByte(((bytes[1] << 5) & 0xe0) | ((bytes[2] >> 3) & 0x1c | bytes[2] & 0x07));
            d.DestinationAddress = bytes[3];
            d.DataID = bytes[4];
            d.ExtendedID = this.ExtendedID;
            d.RemoteTransmissionRequest = this.RemoteTransmissionRequest;
            // Only the low four bits are the length, so the RTR bit at bit 6 never affects
            // DataSize.
            d.DataSize = Convert.ToByte(bytes[5] & 0x0f);

            if (d.DataSize > 0)
            {
                Array.Copy(bytes, 6, d.DataBytes, 0, d.DataSize);
            }

            // RawData keeps the 13 frame bytes without the leading index-0 byte, which is the same
            // layout GetCANFormat builds.
            d.RawData = new byte[13];
            Array.Copy(bytes, 1, d.RawData, 0, 13);

            return d;
        }

        /// <summary>
        /// Builds the 13-byte driver frame. Byte 0 holds priority (2 bits), commandType (3 bits)
        /// and the top 3 source bits. Byte 1 holds source bits 2-4 in its top 3 bits, the
        /// ExtendedID flag at bit 3, and source bits 0-1. Then come the destination, DataID (from
        /// the command argument), a length byte with RTR at bit 6, and room for 8 payload bytes
        /// from index 5. Example: priority 1, commandType 2 and source 0x25 give byte 0 =
        /// 0x40|0x10|0x01 = 0x51 and byte 1 = 0x20|0x08|0x01 = 0x29.
        /// </summary>
        public CANData GetCANFormat(bool isCAN2, byte sourceID, byte deviceID, int priority, byte commandType, byte command, byte[] payload)
        {
            
             CANData d = new CANData();

             d.Priority = (byte)priority;
             d.Command = commandType;
             d.SourceAddress = sourceID;
             d.DestinationAddress = deviceID;
             d.DataID = command;
             // A null payload yields DataSize 0, so neither copy below runs.
             d.DataSize = (byte)((null == payload) ? 0 : payload.Length);
             d.ExtendedID = this.ExtendedID;
             d.RemoteTransmissionRequest = this.RemoteTransmissionRequest;

             if (d.DataSize > 0)
             {
                 Array.Copy(payload, 0, d.DataBytes, 0, d.DataSize);
             }

                d.RawData = new byte[13];

             d.RawData[0] = Convert.ToByte((((d.Priority & 0x03) << 6) | ((d.Command & 0x07) << 3) | (d.SourceAddress >> 5) & 0x07));
             d.RawData[1] = Convert.ToByte((((d.SourceAddress & 0x1c) << 3) | ((d.ExtendedID & 0x01) << 3) | (d.SourceAddress & 0x03)));
             d.RawData[2] = d.DestinationAddress;
             d.RawData[3] = d.DataID;
             d.RawData[4] = Convert.ToByte((((d.RemoteTransmissionRequest & 0x01) << 6) | (d.DataSize & 0x0F)));
             if (d.DataSize > 0)
             {
                 Array.Copy(d.DataBytes, 0, d.RawData, 5, d.DataSize);
             }
             return d;
        }

        /// <summary>
        /// Serialized with SetCANBaudRate on MsgQueueBase.s_lockObject. Unless BypassWaitEvent is
        /// set, s_waitForSentEvent is reset before sending and set again in finally, so it is
        /// signalled on success, failure and exception alike. The driver handle is opened per call
        /// and closed in finally. Returns 1 only when DeviceIoControl succeeds; exceptions are
        /// caught and passed to HandleException.Process.
        /// </summary>
        public int Write(CANData data)
        {
            Int32 dwBytesWritten = 0;
            Int32 hdl = 0;
            bool writeok = false;
            string sCANRawDataLog = string.Empty;

            lock (MsgQueueBase.s_lockObject)
            {
                try
                {
                    if (!BypassWaitEvent)
                    {
                        MsgQueueBase.s_waitForSentEvent.Reset();
                    }

                    // The log line is written before the send, so it appears even when the driver
                    // write fails. Only the first DataSize payload bytes are rendered, as hex.
                    if (m_isLogRawCANLog)
                    {
                        sCANRawDataLog = string.Format(">> SrcID:{0}, DstID:{1}, Priority:{2}, CMD:{3}, CAN:{4}, SendByte:{5}|{6}",
                            data.SourceAddress.ToString("X2"),
                            data.DestinationAddress.ToString("X2"),
                            data.Priority.ToString("X2"),
                            data.DataID.ToString("X2"),
                            data.Command.ToString("X2"),
                            data.DataSize.ToString("X2"),
                            BitConverter.ToString(data.DataBytes, 0, data.DataSize));
                        RawDataLogger.Instance.AddLog(sCANRawDataLog);
                    }

                    hdl = NativeMethod.CreateFile("SSP1:", 0, 0, 0, OPEN_EXISTING,
                                            FILE_ATTRIBUTE_NORMAL, NativeMethod.NULL);
                    if (hdl == INVALID_HANDLE_VALUE)
                    {
                        return 0;
                    }
                    // Only RawData reaches the driver; the other CANData fields serve just the log
                    // line.
                    if (NativeMethod.DeviceIoControl(hdl, IOCTL_CAN_TX, data.RawData, data.RawData.Length, null, 0, ref dwBytesWritten, 0) == true)
                    {
                        writeok = true;
                    }
                    else
                    {
                        return 0;
                    }
                
                }
                catch (Exception e)
                {
                    HandleException.Process("CANBase.cs - Write: " + e.Message);
                    writeok = false;
                }
                finally
                {
                    NativeMethod.CloseHandle(hdl);
                    if (!BypassWaitEvent)
                    {
                        MsgQueueBase.s_waitForSentEvent.Set();
                    }
                }
                return writeok ? 1 : 0;
            }
        }

        /// <summary>
        /// Byte-level form of ICANCommunication.Write: ControlByte1 is the priority, ControlByte2
        /// the command type and command[0] the DataID; the frame goes out from this DeviceID.
        /// </summary>
        public int Write(byte destination, byte ControlByte1, byte ControlByte2, byte[] command, byte[] data)
        {
            // A null data array gives a frame with no payload, and command must hold at least one
            // byte.
            return Write(GetCANFormat(true, this.DeviceID, destination, ControlByte1, ControlByte2, command[0], data));
        }

        public bool Send(int dwTimeout)
        {
            return true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns true without reading; incoming frames arrive through MsgQ_Receive instead.
        /// </summary>
        public bool Receive(int dwTimeout)
        {
            return true;
        }
        /// <summary>
        /// A frame passes when filtering is off, or when filtering is on and the list contains its
        /// destination. With filtering on and a null list, every frame is dropped. A handler that
        /// throws stops the later handlers in the invocation list, and the exception is caught here
        /// rather than reaching MsgQ_Receive.
        /// </summary>
        protected void OnCANResponseReceived(CANData data)
        {
            try
            {
                if (!IsFilteringDestinationAddress || (IsFilteringDestinationAddress && DestinationAddressFilterList != null && DestinationAddressFilterList.Contains(data.DestinationAddress)))
                {
                    if (this.canResponseReceived != null)
                    {
                        this.canResponseReceived.Invoke(this, new CANDataReceivedEventArgs(data));
                    }
                }
            }
            catch (Exception e)
            {
                HandleException.Process("CANBase.cs - OnCANResponseReceived: " + e.Message);
            }            
        }
        /// <summary>
        /// Runs for each broker receive event: it dequeues one buffer, decodes it, raises
        /// CANResponseReceived, then logs it. The raw log skips frames whose source is in the
        /// raw-data source list, so that list suppresses logging rather than selecting what to log.
        /// The destination filter applied to the event has no effect on logging.
        /// </summary>
        public void MsgQ_Receive(Object sender, EventArgs e)
        {
            bool rawdatafilter = false;
            string sCANRawDataLog = string.Empty;
            
            ProtocolBuffer mBuffer;
            try
            {
                mBuffer = ((MsgQueueBase)MsgQProtocol.Receiver.Handler).Dequeue();
                if (mBuffer != null)
                {
                    CANData cd = ByteArrayReconstruct(mBuffer.Bytes);


                    OnCANResponseReceived(cd);
                    if (IsFilterSourceOnRawDataLog && (m_rawDataSourceAddressFilterList != null && m_rawDataSourceAddressFilterList.Contains(cd.SourceAddress)))
                        rawdatafilter = true;
                    else
                        rawdatafilter = false;
                    if (!rawdatafilter && m_isLogRawCANLog)
                    {
                        
                        sCANRawDataLog = string.Format("<< SrcID:{0}, DstID:{1}, Priority:{2}, CMD:{3}, CAN:{4}, ReceivedByte:{5}|{6}",
                                cd.SourceAddress.ToString("X2"),
                                cd.DestinationAddress.ToString("X2"),
                                cd.Priority.ToString("X2"),
                                cd.DataID.ToString("X2"),
                                cd.Command.ToString("X2"),
                                cd.DataSize.ToString("X2"),
                                BitConverter.ToString(cd.DataBytes, 0, cd.DataSize));
                        RawDataLogger.Instance.AddLog(sCANRawDataLog);
                        
                    }                   
                    
                }
                else
                {
                    // An empty dequeue is recorded as an error rather than thrown.
                    ErrorLogger.Instance.AddError("CANBase.cs - MsgQ_Receive:", "mBuffer is null", "");
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("CANBase.cs - MsgQ_Receive: " + ex.Message);
            }
            finally
            {
                mBuffer = null;
            }
        }        
        private event EventHandler<DataReceivedEventArgs> responseReceived;
        public event EventHandler<DataReceivedEventArgs> ResponseReceived
        {
            add { lock (this) { responseReceived += value; } }
            remove { lock (this) { responseReceived -= value; } }
        }
        private event EventHandler<DisconnectedEventArgs> disconnected;
        public event EventHandler<DisconnectedEventArgs> Disconnected
        {
            add { lock (this) { disconnected += value; } }
            remove { lock (this) { disconnected -= value; } }
        }

        /// <summary>
        /// Ignores duplicates, and does nothing when the list was never assigned because filtering
        /// was off at construction. The list is the caller's own List object, so additions show up
        /// there too.
        /// </summary>
        public void AddFilterDestinationAddress(byte address)
        {
            try
            {
                if (DestinationAddressFilterList != null && !DestinationAddressFilterList.Contains(address))
                {
                    this.DestinationAddressFilterList.Add(address);
                }
            }
            catch (Exception e)
            {
                HandleException.Process("CANBase.cs - AddFilterDestinationAddress: " + e.Message);
            }
        }

        /// <summary>
        /// Removes the one matching entry if present, and does nothing when the list is null.
        /// </summary>
        public void RemoveFilterDestinationAddress(byte address)
        {
            try
            {
                if (DestinationAddressFilterList != null && DestinationAddressFilterList.Contains(address))
                {
                    this.DestinationAddressFilterList.Remove(address);
                }
            }
            catch (Exception e)
            {
                HandleException.Process("CANBase.cs - RemoveFilterDestinationAddress: " + e.Message);
            }
        }
    }
}
