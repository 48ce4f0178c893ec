/*
 * Drives one direction of a connection. The Handler object is set after construction and is one of
 * the comm-layer TCP, UDP, queue or CAN types. The connection ID and packet XML given to the
 * constructor are handed to that handler when receiving starts. Buffer goes through IProtocolBase
 * to the handler's ProtocolBuffer. StartReceive picks the handler's start call from its exact
 * runtime type, and StopReceive undoes it.
 */
using System;
using Agilent.Instrumentation.Framework.Comm.PacketField;
using Agilent.Instrumentation.Framework.Comm.ReceiveEvent;


namespace Agilent.Instrumentation.Framework.Comm.Protocol
{
	/// <summary>
	/// Handles sending or receiving for one side of a protocol.
	/// </summary>
	public class ProtocolHandle
	{
		private PacketFieldLoader _Packet;
		private bool _ForReading;
		private object _Handler;
		private System.Threading.Thread _ReceivingThread;
		private ReceiveEventCollection ReceiveEventList;
		private string strConnID;
		private string strPacketXml;

		public object Handler
		{
			get
			{
				return _Handler;
			}
			set
			{
				_Handler = value;
			}
		}

		/// <summary>
		/// A reading handle only exposes the handler's bytes, so set does nothing. A sending handle
		/// only accepts new bytes, so get returns null.
		/// </summary>
		public byte[] Buffer
		{
			get
			{
				if (_ForReading)
				{
					return ((IProtocolBase)Handler).Buffer.Bytes;
				}
				else return null;
			}
			set
			{
				if (!_ForReading)
				{
					((IProtocolBase)Handler).Buffer.Bytes = value;
				}
				
			}
		}

		public System.Threading.Thread ReceivingThread
		{
			get
			{
				return _ReceivingThread;
			}
			set
			{
				_ReceivingThread = value;
			}
		}

		public ProtocolHandle(string ConnectionID, string PacketXml, bool ForReading)
		{
			strConnID = ConnectionID;
			strPacketXml = PacketXml;
			_ForReading = ForReading;
		}

		/// <summary>
		/// receive data from comm layer
		/// </summary>
		/// <param name="dwTimeout">timeout value</param>
		public void StartReceive(int dwTimeout)
		{
			int intPort;
			// Types are compared by full name, so a subclass of one of these handlers matches no
			// branch and nothing starts. TCP and UDP servers listen on their own ListeningPortNo
			// and ignore dwTimeout; the queue and CAN handlers receive it.
			if (this.Handler.GetType().FullName == typeof(Agilent.Instrumentation.Framework.Comm.TCPServer.TCPServerBase).FullName)   
			{
				intPort = ((Agilent.Instrumentation.Framework.Comm.TCPServer.TCPServerBase) Handler).ListeningPortNo;
				((Agilent.Instrumentation.Framework.Comm.TCPServer.TCPServerBase) Handler).StartTCPListening(strConnID, strPacketXml, intPort);
			}
			else if (this.Handler.GetType().FullName == typeof(Agilent.Instrumentation.Framework.Comm.UDPServer.UDPServerBase).FullName)
			{
				intPort = ((Agilent.Instrumentation.Framework.Comm.UDPServer.UDPServerBase) Handler).ListeningPortNo;
				((Agilent.Instrumentation.Framework.Comm.UDPServer.UDPServerBase) Handler).StartUDPListening(strConnID, strPacketXml, intPort);
			}
			else if (this.Handler.GetType().FullName == typeof(Agilent.Instrumentation.Framework.Comm.MsgQueue.MsgQueueBase).FullName)
			{
				((Agilent.Instrumentation.Framework.Comm.MsgQueue.MsgQueueBase) Handler).Receive(dwTimeout, strConnID, strPacketXml);
			}
			else if (this.Handler.GetType().FullName == typeof(Agilent.Instrumentation.Framework.Comm.CANBus.CANBase).FullName)
			{
				((Agilent.Instrumentation.Framework.Comm.CANBus.CANBase) Handler).StartCANBus(dwTimeout, strConnID, strPacketXml);
			}
		}

		/// <summary>
		/// stop receiving data from comm layer
		/// </summary>
		public void StopReceive()
		{
			// A UDP server is stopped through its own call. Any other handler is stopped only if a
			// thread was stored in ReceivingThread; the field is then cleared, so a second call
			// does nothing.
			if(this.Handler.GetType().FullName==typeof(Agilent.Instrumentation.Framework.Comm.UDPServer.UDPServerBase).FullName)
			{
				((Agilent.Instrumentation.Framework.Comm.UDPServer.UDPServerBase)Handler).StopUDPReceive();
			}
			else if (ReceivingThread != null)
			{
				ReceivingThread.Abort();
				ReceivingThread = null;
			}
		}

		/// <summary>
		/// thread for receiving
		/// </summary>
		/// <param name="dwTimeout">timeout</param>
		private void ThreadReceiving (int dwTimeout)
		{
			// Polls every 100 ms. After each Receive, the handler's bytes are mapped to an enum ID
			// and the matching receive event is fired. Bytes that yield no ID are dropped.
			while (true)
			{
				System.Threading.Thread.Sleep(100);
				((IProtocolBase)Handler).Receive(dwTimeout);
				ProtocolBuffer CBuf = new ProtocolBuffer(Buffer);
				string EnumID;
				EnumID = _Packet.GetEnumID(CBuf.Bytes);
				if (EnumID != null)
				{
					ReceiveEventList[EnumID].FireEvent(CBuf);
				}
			}
		}
	}
}
