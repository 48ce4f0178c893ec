namespace Agilent.Instrumentation.Framework.Comm.Protocol
{
	/// <summary>
	/// The part of a connection handler (TCP server, UDP server, message queue, CAN bus) that
	/// ProtocolHandle and ProtocolLoader reach through the untyped Handler.
	/// </summary>
	public interface IProtocolBase
	{
		ProtocolBuffer Buffer { get; set; }

		/// <summary>
		/// False when the connection has no packet XML, so no message header is parsed.
		/// </summary>
		bool HasPacket { get; set; }

		bool Send(int dwTimeout);

		bool Receive(int dwTimeout);
	}
}
