using System;

namespace Agilent.Instrumentation.Framework.Comm.Protocol
{
	/// <summary>
	/// Respond for the base of a protocol.
	/// </summary>
	///	<remarks>
	///	Support (UDP Client (from net.Dll)), (UDPServer                 
	///			(from CommLayer)), (TCPClient (from NET.Dll)), (TCPServer 
	///				(Supported by CommLayer)), (MsgQueue (Supported by CommLayer)) 
	///					ProtocolBase[TCPServer type]
	///conenction identifier        packet format from packet manager
	///connection name              string
	///connection type              string
	///direction                    0 - both sender/receiver 1 - sender 2 - receiver
	///sender definition            user creater, need to be handled differently.
	///socket                       System.Net.Socket
	///tcp client object            System.Net.TCPClient
	///listener                     TCPListener
	///connection state             bool
	///receiver definition          user created-object


	///ProtocolBase[UDPServer type]
	///conenction identifier        packet format from packet manager
	///connection name              string
	///connection type              string
	///direction                    0 - both sender/receiver 1 - sender 2 - receiver
	///sender definition            user creater, need to be handled differently.
	///local port                   int
	///port                         int
	///file description             object
	///buffer                       char[]
	///Buffer head                  int
	///Buffer length                int
	///connection state             bool
	///receiver definition          user created~-object

	///ProtocolBase[udp client type]
	///conenction identifier        packet format from packet manager
	///connection name              string
	///connection type              string
	///direction                    0 - both sender/receiver 1 - sender 2 - receiver
	///sender definition            user creater, need to be handled differently.
	///udp object                   System.NET.UDP
	///connection state             bool
	///receiver definition          user created-object

	///ProtocolBase[msgqueue type]
	///conenction identifier        packet format from packet manager
	///connection name              string
	///connection type              string
	///direction                    0 - both sender/receiver 1 - sender 2 - receiver
	///sender definition            
	///                             Msgqueue Model - none existed (only could be manually-defined-receiver)
	///                             Msgq description -  TCPserverModel
	///local msgq                   System.Threading.FMsgq
	///msgq name                    string
	///max message length           Fint 
	///max messages                 Fint
	///flags                        FMsgQueuesFlags enum(0,1)
	///receiver description         - the same as sender
	///local msgq                   System.Threading.FMsgq
	///msgq name                    string
	///max message length           Fint 
	///max messages                 Fint
	///flags                        FMsgQueuesFlags enum(0,1)
	///connection state             bool
	///	</remarks>

	public class ProtocolBase
	{
		/// <summary>
		/// The sender and receiver sides of one connection. The TCP and UDP loaders assign the same
		/// handler to both sides.
		/// </summary>
		private ProtocolHandle _Sender;
		private ProtocolHandle _Receiver;

		public ProtocolHandle Sender
		{
			get
			{
				return _Sender;
			}
			set
			{
				_Sender = value;
			}
		}

		public ProtocolHandle Receiver
		{
			get
			{
				return _Receiver;
			}
			set
			{
				_Receiver = value;
			}
		}

       /// <summary>
       /// Only the receiver knows the connection ID and packet XML. The sender starts with empty
       /// values and is not marked for reading.
       /// </summary>
       public ProtocolBase(string ConnectionID, string PacketXml)
        {
		   _Sender   = new ProtocolHandle("", "", false);
		   _Receiver = new ProtocolHandle(ConnectionID, PacketXml, true);
        }
	
	}
}
