/*
 * Exception type for socket-layer errors; its three constructors only forward their arguments
 * unchanged to the matching ESecureBlackboxError constructors.
 */
using System.Net.Sockets;
using SBUtils;
using SBWinsock;
using SBSocketCommon;
using SBConstants;

namespace SBSocket
{
	public class EElSocketError: ESecureBlackboxError
	{
		public EElSocketError(string Message) : base(Message) {}
		public EElSocketError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake) {}
		public EElSocketError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}

	}
}
