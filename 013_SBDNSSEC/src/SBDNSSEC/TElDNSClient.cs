/*
 * Sends one DNS query over UDP and waits for the matching reply, using a datagram socket created
 * in the constructor and pointed at port 53 by default. Lookup builds a TElDNSMessage request,
 * gives OnSending a chance to change it, serializes it and sends it to Address and Port. It then
 * waits for a datagram whose source port and leading ID match, and parses it into the caller's
 * Response. The socket is bound only for the length of the call unless Activate was called first,
 * and OnTimeout decides whether a timed-out wait goes on.
 */
using System;
using System.Collections.Generic;

using SBConstants;
using SBDNSSECTypes;
using SBDNSSECUtils;
using SBStreams;
using SBStrUtils;
using SBUtils;
using SBSocket;


namespace SBDNSSEC
{
    public class TElDNSClient : TSBComponentBase
    {
        public class MetaClass :MarshalByRefObject
        {
            public virtual System.Type ActualType { get { return typeof(TElDNSClient); } }
            public virtual Object @new() { return new TElDNSClient(); }

            protected internal MetaClass() { }
            public static MetaClass Instance { get { return instance; } }
            internal static readonly MetaClass instance = new MetaClass();
        }

        /// <summary>
        /// Last query ID handed out; Lookup increments it before each request.
        /// </summary>
        protected internal ushort FIDCounter;

        protected internal TElSocket FSocket;

        protected internal ushort FTimeout;

        protected internal bool FUseRecursion;

        protected internal bool FUseSecurity;

        protected internal TSBDNSClientSendingEvent FOnSending;

        protected internal TSBDNSClientTimeoutEvent FOnTimeout;

        protected internal virtual void DoSending(TElDNSMessage Request)
        {
            if (FOnSending != null)
                FOnSending(this, Request);
        }

        /// <summary>
        /// Returns false unless an OnTimeout handler sets its ref argument to true, so with no
        /// handler the first timeout ends the wait.
        /// </summary>
        protected internal virtual bool DoTimeout()
        {
            bool Result; 
            Result = false;
            if (FOnTimeout != null)
                FOnTimeout(this, ref Result);
            return Result;
        }

        /// <summary>
        /// Checks for null first, so it is the only socket accessor here that works without
        /// FSocket; the Get/Set helpers below forward straight to FSocket.
        /// </summary>
        protected internal bool GetActive() { return (FSocket != null) && (FSocket.State == TSBSocketState.ssDataReady || FSocket.State == TSBSocketState.ssConnected); }

        protected internal string GetAddress() { return FSocket.Address; }

        protected internal TElClientSocketBinding GetBinding() { return FSocket.OutgoingLocalBinding; }

        protected internal string GetBoundAddress() { return FSocket.BoundAddress; }

        protected internal ushort GetBoundPort() { return (ushort)FSocket.BoundPort; }

        protected internal ushort GetPort() { return (ushort)FSocket.Port; }

        protected internal void SetAddress(string Value) { FSocket.Address = Value; }

        protected internal void SetBinding(TElClientSocketBinding Value) { FSocket.OutgoingLocalBinding.Assign(Value as TElCustomSocketBinding); }

        protected internal void SetPort(ushort Value) { FSocket.Port = Value; }

        protected internal bool GetUseIPv6() { return FSocket.UseIPv6; }

        protected internal bool GetUsingIPv6() { return FSocket.UsingIPv6; }

        protected internal void SetUseIPv6(bool Value) { FSocket.UseIPv6 = Value; }

		public TElDNSClient()  : base()
		{
			FIDCounter = 0;
			FTimeout = 5000;
			FUseRecursion = true;
			FUseSecurity = false;
			// Every address, port, binding and IPv6 property forwards to this socket, so it must
			// exist before any of them is used.
			FSocket = new TElSocket(null);
			FSocket.Port = 53;
			FSocket.SocketType = TSBSocketType.stDatagram;
		}


		public void Activate()
		{
			if (!Active)
				FSocket.Bind(true);
		}


		public void Deactivate()
		{
			if (Active)
				FSocket.Close(true);
		}


		/// <summary>
		/// Maps the enum to its numeric code and delegates to the byte overload.
		/// </summary>
		public void Lookup(string Name, TSBDNSResourceType ResourceType, ref TElDNSMessage Response)
		{
			Lookup(Name, (byte)SBDNSSECUtils.__Global.ResourceTypeToCode(ResourceType), ref Response);
		}


		/// <summary>
		/// Fills Response with the parsed reply; if Response is null a new message is created for
		/// it, otherwise the given object is cleared and reused.
		/// </summary>
		public void Lookup(string Name, byte ResourceCode, ref TElDNSMessage Response)
		{
			bool LocallyActivated; 
			int ErrorCode; 
			int AddrFrom; 
			TElDNSMessage Request;
			TElDNSQuestion Question; 
			System.IO.MemoryStream Buf; 
			byte[] pBuf;
			bool NeedCreateObject; 
			string FromAddr = null; 
			ushort FromPort = 0;
			if (Response != null)
				Response.Clear();
			// Records whether the socket was already bound so the finally block closes it only
			// when this call bound it.
			LocallyActivated = Active;
			if (!Active)
				Activate();
			try
			{
				Request = new TElDNSMessage();
				try
				{
					Request.MessageType = TSBDNSMessageType.dnsQuery;
					Request.Operation = TSBDNSOperationCode.dnsStandardQuery;
					Request.RecursionDesired = FUseRecursion;
					// Wraps before incrementing, so IDs run 1 to 65535 and 0 is never sent: after
					// 65535 the next ID is 1.
					if (FIDCounter == UInt16.MaxValue)
						FIDCounter = 0;
					FIDCounter++;
					Request.ID = FIDCounter;
					Question = Request.Questions.Add();
					Question.Name = Name;
					Question.ResourceCode = ResourceCode;
					// Turns on the extensions block with a 4096-byte payload size and the DNSSEC
					// OK flag, so Write appends an extensions record.
					if (FUseSecurity)
					{
						Request.Extensions.Enabled = true;
						Request.Extensions.PayloadSize = 4096;
						Request.Extensions.DNSSECOK = true;
					}
					// Raised before serialization, so changes a handler makes to Request go out on
					// the wire.
					DoSending(Request);
					Buf = new System.IO.MemoryStream();
					try
					{
						Request.Write(Buf);
						AddrFrom = 0;
						pBuf = Buf.GetBuffer();
						// GetBuffer can return more bytes than were written, so the length is
						// taken from Buf.Length; AddrFrom receives the count actually sent.
						ErrorCode = FSocket.SendTo(pBuf, 0, (int)(Buf.Length), ref AddrFrom, FSocket.Address, (ushort)FSocket.Port);
						pBuf = null;
						if (AddrFrom != Buf.Length)
							throw new EElSocketError("Socket error", ErrorCode, 0);
					}
					finally
					{
						{
							Object R = Buf; SBUtils.__Global.FreeAndNil(ref R); Buf = (R as System.IO.MemoryStream);
						}
					}
					while(true)
					{
						while(true)
						{
							// Each pass waits up to FTimeout; when nothing arrives, a handler
							// returning true starts another wait of the same length.
							if (FSocket.CanReceive(FTimeout))
								break;
							if (!DoTimeout())
								throw new EElSocketError("Socket timed out", 10060, 0);
						}
						SBUtils.__Global.SetLength(ref pBuf, 16384);
						ErrorCode = FSocket.ReceiveFrom(ref pBuf, 16384, ref AddrFrom, ref FromAddr, ref FromPort);
						if (AddrFrom == 0)
							throw new EElSocketError("Socket error", ErrorCode, 0);
						// Datagrams from a port other than the server port, or shorter than 2
						// bytes or with a different leading ID, are discarded and the wait starts
						// again.
						if (FromPort != (ushort)FSocket.Port)
							continue;
						if (AddrFrom < 2 || SBUtils.__Global.SwapUInt16(pBuf, (uint)0) != Request.ID)
							continue;
						break;
					}
					// AddrFrom holds the received byte count here, so the 16384-byte buffer is cut
					// to the datagram's size before parsing.
					SBUtils.__Global.SetLength(ref pBuf,AddrFrom);
					NeedCreateObject = (Response == null);
					if (NeedCreateObject)
						Response = new TElDNSMessage();
					try
					{
						Response.Read(pBuf);
					}
					catch
					{
						// Only a message this method created is freed on a parse error; a
						// caller-supplied Response is left to the caller.
						if (NeedCreateObject)
						{
							Object R = Response; SBUtils.__Global.FreeAndNil(ref R); Response = (R as TElDNSMessage);
						}
						throw;
					}
					SBUtils.__Global.SetLength(ref pBuf, 0);
				}
				finally
				{
					{
						Object R = Request; SBUtils.__Global.FreeAndNil(ref R); Request = (R as TElDNSMessage);
					}
				}
			}
			finally
			{
				if (!LocallyActivated)
					Deactivate();
				pBuf = null;
			}
		}


        public virtual MetaClass GetMetaClass() { return MetaClass.Instance; }

        public event TSBDNSClientSendingEvent OnSending { add { FOnSending = (TSBDNSClientSendingEvent)Delegate.Combine(FOnSending, value); } remove { FOnSending = (TSBDNSClientSendingEvent)Delegate.Remove(FOnSending, value); } }
        public event TSBDNSClientTimeoutEvent OnTimeout { add { FOnTimeout = (TSBDNSClientTimeoutEvent)Delegate.Combine(FOnTimeout, value); } remove { FOnTimeout = (TSBDNSClientTimeoutEvent)Delegate.Remove(FOnTimeout, value); } }
        public bool Active { get { return GetActive(); } }
        public string BoundAddress { get { return GetBoundAddress(); } }
        public ushort BoundPort { get { return GetBoundPort(); } }
        public bool UsingIPv6 { get { return GetUsingIPv6(); } }
        public string Address { get { return GetAddress(); } set { SetAddress(value); } }
        public TElClientSocketBinding Binding { get { return GetBinding(); } set { SetBinding(value); } }
        public ushort Port { get { return GetPort(); } set { SetPort(value); } }
        public ushort Timeout { get { return FTimeout; } set { FTimeout = value; } }
        public bool UseIPv6 { get { return GetUseIPv6(); } set { SetUseIPv6(value); } }
        public bool UseRecursion { get { return FUseRecursion; } set { FUseRecursion = value; } }
        public bool UseSecurity { get { return FUseSecurity; } set { FUseSecurity = value; } }
	} 
}
