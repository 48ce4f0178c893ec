/*
 * Wraps a .NET Socket in a state machine that connects, binds, listens, accepts and moves stream
 * or datagram data, optionally through a SOCKS4/4A/5 proxy or an HTTP CONNECT tunnel, and it can
 * also run the server side of a SOCKS handshake. Connect picks SocksConnect, HTTPConnect or
 * AsyncConnect. The proxy paths point FRemoteAddress/FRemotePort at the proxy, call AsyncConnect,
 * restore the target and then negotiate over the same socket. AsyncConnect starts BeginConnect and
 * waits on FOpDoneFlag, which the completion callback sets after updating FState. Bytes that
 * arrive after a proxy reply are pushed into FBuffer by ReturnData, and Receive and CanReceive
 * drain that buffer before touching the socket. Send and Receive share a per-second bandwidth
 * window kept in the Fbl fields, and DoAfterConnect resets it.
 */
using System;
using System.Net;
using System.Collections;
using System.ComponentModel;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SBUtils;

namespace SBSocket
{
	public partial class TElSocket : TSBControlBase
	{
		// socket states
		private const int sockNone = 0;
		private const int sockCreating = 1;
		/// <summary>
		/// sockConnecting has the same value as sockCreating, so a test for one also matches the
		/// other; Close checks this value when FSocket is still null.
		/// </summary>
		private const int sockConnecting = 1;
		private const int sockCreated = 2;
		private const int sockBinding = 3;
		private const int sockConnected = 4;
		private const int sockListening = 5;
		private const int sockAsyncConnecting = 6;

		// socket types
		private const int stStream = 0;
		/// <summary>
		/// Selects the SocketType that Init creates; AsyncConnect and StartAsyncConnect set stream
		/// before creating a handle.
		/// </summary>
		private const int stDgram = 1;

		// SOCKS settings
		private const int socksVersion5 = 1;
		private const int socksNoAuth = 0;
		private const int socksRFCAuth = 1;
		/// <summary>
		/// Second byte of a SOCKS4 reply: SocksConnect checks it for the granted code, and
		/// SSocksSetReply writes either the granted or the rejected code.
		/// </summary>
		private const byte socks4RequestGranted = 90;
		private const byte socks4RequestRejected = 91;
		/// <summary>
		/// Address-type byte of SOCKS5 requests and replies; it decides what follows: 4 address
		/// bytes, a length-prefixed name, or 16 address bytes.
		/// </summary>
		private const byte socks5AddrIPv4 = 1;
		private const byte socks5AddrDomain = 3;
		private const byte socks5AddrIPv6 = 4;

		// web tunnel authentication
		private const int tunnelAuthBasic = 1;
		private const int tunnelAuthDigest = 2;
		private const int tunnelAuthNTLM = 3;

		/// <summary>
		/// Under the strict policy, Send, Receive, CanSend and CanReceive enforce the speed limits
		/// per one-second window; any other policy value passes the requested length through
		/// unlimited.
		/// </summary>
		private const int bandwidthPolicyStrict = 1;

		// error codes
		private const int errWrongSocketState = 96258;
		private const int errNotASocket = 96259;
		private const int errInvalidAddress = 96260;
		private const int errAddressFamilyMismatch = 96262;
		private const int errSocksNegotiationFailed = 96264;
		private const int errSocksAuthFailed = 96265;
		private const int errSocksHostNotFound = 96266;
		private const int errProxyProtocol = 96269;
		private const int errMissingEvent = 42832;
		/// <summary>
		/// Winsock error numbers, compared with SocketException.ErrorCode and stored in
		/// LastNetError; WSAEWOULDBLOCK marks a connect that is still pending.
		/// </summary>
		private const int WSAEWOULDBLOCK = 10035;
		private const int WSAEINPROGRESS = 10036;
		private const int WSAEADDRINUSE = 10048;
		private const int WSAECONNRESET = 10054;
		private const int WSAEISCONN = 10056;
		private const int WSAETIMEDOUT = 10060;

		/// <summary>
		/// The live handle. It is null until Init creates it and again after Close; Accept(int)
		/// replaces it with the accepted connection.
		/// </summary>
		protected Socket FSocket;
		protected int FLastAsyncError;
		/// <summary>
		/// FUseIPv6 is the user's preference and counts only when the platform supports IPv6;
		/// FUsingIPv6 records the family of the handle actually in use, and Close clears it.
		/// </summary>
		protected bool FUseIPv6;
		protected bool FUsingIPv6;
		protected int FSktType;

		protected bool FDisposed;

		/// <summary>
		/// Current state, one of the sock* constants. Most public calls check it first and throw
		/// EElSocketError with errWrongSocketState when it does not fit.
		/// </summary>
		protected int FState;
		protected TElDNSSettings FDNS;
		protected SBDNSSECTypes.TSBDNSKeyNeededEvent FOnDNSKeyNeeded;
		protected SBDNSSECTypes.TSBDNSKeyValidateEvent FOnDNSKeyValidate;
		protected TSBDNSResolveEvent FOnDNSResolve;
		protected string FRemoteAddress;
		protected int FRemotePort;
		protected string FBoundAddress;
		protected int FBoundPort;
		protected string FListenAddress;
		protected int FListenPort;
		protected int FListenPortRangeFrom;
		protected int FListenPortRangeTo;
		protected int FIncomingSpeedLimit;
		protected int FOutgoingSpeedLimit;
		protected int FBandwidthPolicy;
		/// <summary>
		/// Bandwidth bookkeeping per direction: the tick count at which the current one-second
		/// window began and the bytes moved within it. DoAfterConnect resets both directions.
		/// </summary>
		protected int FblLastSentTime;
		protected int FblLastRecvTime;
		protected int FblLastSentSize;
		protected int FblLastRecvSize;

		/// <summary>
		/// OnSocketConnectCallback signals this when BeginConnect completes, and AsyncConnect waits
		/// on it; Init creates it for stream sockets only.
		/// </summary>
		protected ManualResetEvent FOpDoneFlag;
		protected TElClientSocketBinding FLocalBinding;

		/// <summary>
		/// Read-ahead buffer: the unread bytes occupy FBuffer from FBufStart up to FBufLen.
		/// ReturnData puts proxy leftovers here and Receive fills it from the socket; FBufLen &gt;
		/// FBufStart means data is pending.
		/// </summary>
		protected byte[] FBuffer;
		protected int FBufStart;
		protected int FBufLen;
		/// <summary>
		/// Set by Close when it is called without a handle while FState holds the connecting value.
		/// </summary>
		protected bool CloseRequest;
		protected int FSocksAuthentication;
		protected string FSocksPassword;
		protected int FSocksPort;
		protected bool FSocksResolveAddress;
		protected string FSocksServer;
		protected string FSocksUserCode;
		protected int FSocksVersion;
		protected bool FUseSocks;
		protected bool FSocksUseIPv6;
		protected bool FUseWebTunneling;
		protected string FWebTunnelAddress;
		protected int FWebTunnelAuthentication;
		protected string FWebTunnelPassword;
		protected int FWebTunnelPort;
		protected string FWebTunnelUserId;
		/// <summary>
		/// Extra header lines that GetRequestHeaders splices into each CONNECT request the tunnel
		/// builds; the constructor seeds one user-agent line.
		/// </summary>
		protected SBStringList.TElStringList FWebTunnelRequestHeaders;
		protected SBStringList.TElStringList FWebTunnelResponseHeaders;
		protected string FWebTunnelResponseBody;

		/// <summary>
		/// HTTP status of the first proxy reply that carried a code. Connect and AsyncConnect zero
		/// it, so it reflects the latest attempt.
		/// </summary>
		protected int FProxyResult;

		/// <summary>
		/// Header terminators that SocksSendReceive scans for when NeedDoubleCRLF is set; a bare LF
		/// pair also ends the headers.
		/// </summary>
		private static readonly byte[] DoubleCRLF = new byte[] { 13, 10, 13, 10 };
		private static readonly byte[] DoubleLF = new byte[] { 10, 10 };

		/// <summary>
		/// Joins the configured request headers, each followed by CRLF, so the result fits between
		/// the fixed CONNECT lines and the closing blank line. An empty list gives an empty string.
		/// </summary>
		protected string GetRequestHeaders()
		{
			string res = "";
			int i__1 = (int)FWebTunnelRequestHeaders.Count - 1;
			for (int i = 0; i <= i__1; i++)
				res = res + FWebTunnelRequestHeaders[i] + (char)(13) + (char)(10);

			return res;
		}

		/// <summary>
		/// StartAsyncConnect runs this when FState is already sockConnected. It records the local
		/// endpoint the OS picked and resets the bandwidth counters through DoAfterConnect.
		/// </summary>
		protected void FinishAsyncConnect()
		{
			FState = sockConnected;
			FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
			FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
			DoAfterConnect();
		}

		/// <summary>
		/// Starts fresh bandwidth windows for both directions, so a new connection is not throttled
		/// by traffic from an earlier one. This overridable hook runs after the connect paths
		/// succeed.
		/// </summary>
		protected virtual void DoAfterConnect()
		{
			FblLastSentTime = SBUtils.__Global.GetTickCount();
			FblLastRecvTime = FblLastSentTime;
			FblLastSentSize = 0;
			FblLastRecvSize = 0;
		}

		/// <summary>
		/// Opens a tunnel through an HTTP proxy. It connects to FWebTunnelAddress:FWebTunnelPort,
		/// sends CONNECT for the stored target and reads the reply headers, and it repeats the
		/// request while an authentication scheme still needs another round. It returns 0 on an
		/// HTTP 1.0/1.1 reply with a 2xx code, and otherwise errProxyProtocol or AsyncConnect's
		/// error; on failure after connecting, the socket is closed. NextHeader carries a Digest
		/// authorization line out to Connect, so a retry on a new connection can reuse it.
		/// </summary>
		protected int HTTPConnect(int Timeout, ref string NextHeader)
		{
			byte[] Buf = null;
			byte[] T2 = null;
			byte[] T3 = null;
			string Header = "";
			string AType = "";
			string tempStr = null;
			SBHTTPAuth.AUTH_SEQ ASeq = default(SBHTTPAuth.AUTH_SEQ);
			SBUtils.__Global.SetLength(ref Buf, 2048);
			FWebTunnelResponseHeaders.Clear();
			FWebTunnelResponseBody = "";

			// Saves the real target, then points the remote fields at the proxy, because
			// AsyncConnect connects to FRemoteAddress/FRemotePort; the finally below restores them
			// even if AsyncConnect throws.
			string ThisAddress = FRemoteAddress;
			ushort ThisPort = (ushort)FRemotePort;
			FRemoteAddress = FWebTunnelAddress;
			FRemotePort = FWebTunnelPort;
			bool doAuth = false;
			// Every mode except none and Basic starts an HTTP auth sequence. Its RequestURI is the
			// CONNECT target in host:port form, e.g. "host.test:443".
			if (FWebTunnelAuthentication != 0 && FWebTunnelAuthentication != tunnelAuthBasic)
			{
				SBHTTPAuth.__Global.AuthInit(ref ASeq);
				ASeq.RequestURI = string.Format("{0}:{1}", ThisAddress, ThisPort);
				ASeq.RequestMethod = 8;
				AType = "";
				doAuth = true;
			}
			int Result;
			try
			{
				Result = AsyncConnect(Timeout);
			}
			finally
			{
				FRemoteAddress = ThisAddress;
				FRemotePort = ThisPort;
			}

			try
			{
				// Nothing is sent unless the proxy connection succeeded; otherwise Result keeps
				// AsyncConnect's error code.
				if (FState == sockConnected)
				{
					byte[] TempBuf;
					do
					{
						// Each pass of the loop rebuilds the whole CONNECT request. Credentials
						// are used only when user id and password are both non-empty; otherwise
						// the request carries no authorization header.
						int i;
						/* Build HTTP request */
						if (0 != FWebTunnelAuthentication && FWebTunnelUserId != null 
							&& FWebTunnelUserId.Length > 0 && FWebTunnelPassword != null 
							&& FWebTunnelPassword.Length > 0)
						{
							if (FWebTunnelAuthentication != tunnelAuthBasic)
							{
								if (FWebTunnelAuthentication == tunnelAuthDigest)
								{
									// Digest needs the challenge from a previous reply (AType, the
									// text after the scheme word in Proxy-Authenticate). With a
									// challenge, the computed header is also copied to NextHeader;
									// without one, the header that Connect passed in is reused.
									if (AType != null && AType.Length > 0)
									{
										SBHTTPAuth.__Global.AddAuthorizationHeader(
											ref tempStr, "Digest", AType, FWebTunnelUserId, FWebTunnelPassword, 
											ref doAuth, true, ref ASeq);
										NextHeader = tempStr;
									}
									else
										tempStr = NextHeader;
								}
								else if (FWebTunnelAuthentication == tunnelAuthNTLM)
								{
									// NTLM calls the auth library on every pass with the latest
									// challenge text, which is empty on the first pass, so each
									// round can produce the next message.
									SBHTTPAuth.__Global.AddAuthorizationHeader(ref tempStr, "NTLM", AType, FWebTunnelUserId, 
										FWebTunnelPassword, ref doAuth, true, ref ASeq);
								}

								// special handling of IPv6 address literals
								bool isIPv6 = false;
								try
								{
									IPAddress address = IPAddress.Parse(ThisAddress);
									if (address.AddressFamily == AddressFamily.InterNetworkV6)
										isIPv6 = true;		// is an IPv6 address
								}
								catch (ArgumentNullException) { throw; } // rethrow exception
								catch (FormatException) { }             // is not an IPv6 address

								// IPv6 literals are bracketed so the port separator stays
								// unambiguous: target ::1 with port 443 gives CONNECT [::1]:443
								// and the same Host value.
								if (isIPv6)
								{
									Header = string.Format("CONNECT [{0}]:{1} HTTP/1.1\r\n" +
										"Host: [{0}]:{1}\r\n" +
										"Proxy-Connection: keep-alive\r\n" +
										GetRequestHeaders() +
										"{2}\r\n\r\n", ThisAddress, ThisPort.ToString(), tempStr);
								}
								else
								{
									Header = string.Format("CONNECT {0}:{1} HTTP/1.1\r\n" +
										"Host: {0}:{1}\r\n" +
										"Proxy-Connection: keep-alive\r\n" +
										GetRequestHeaders() +
										"{2}\r\n\r\n", ThisAddress, ThisPort.ToString(), tempStr);
								}
							}
							else
							{
								// Basic scheme: user:password in ASCII, Base64-encoded into
								// Proxy-Authorization. For example, user a with password b encodes
								// a:b as YTpi.
								string TUP = FWebTunnelUserId + ':' + FWebTunnelPassword;
								i = 0;
								SBEncoding.__Global.Base64Encode(
									System.Text.Encoding.ASCII.GetBytes(TUP),
									ref T2, ref i, false);
								SBUtils.__Global.SetLength(ref T2, i);
								if (i > 0)
								{
									SBEncoding.__Global.Base64Encode(
										System.Text.Encoding.ASCII.GetBytes(TUP),
										ref T2, ref i, false);
									SBUtils.__Global.SetLength(ref T2, i);
								}

								// special handling of IPv6 address literals
								bool isIPv6 = false;
								try
								{
									IPAddress address = IPAddress.Parse(ThisAddress);
									if (address.AddressFamily == AddressFamily.InterNetworkV6)
										isIPv6 = true;		// is an IPv6 address
								}
								catch (ArgumentNullException) { throw; } // rethrow exception
								catch (FormatException) { }              // is not an IPv6 address

								if (isIPv6)
								{
									Header = string.Format("CONNECT [{0}]:{1} HTTP/1.1\r\n" +
										"Host: [{0}]:{1}\r\n" +
										GetRequestHeaders() +
										"Proxy-Authorization: Basic {2}\r\n\r\n",
										ThisAddress, ThisPort.ToString(),
										System.Text.Encoding.ASCII.GetString(T2, 0, T2.Length));
								}
								else
								{
									Header = string.Format("CONNECT {0}:{1} HTTP/1.1\r\n" +
										"Host: {0}:{1}\r\n" +
										GetRequestHeaders() +
										"Proxy-Authorization: Basic {2}\r\n\r\n",
										ThisAddress, ThisPort.ToString(),
										System.Text.Encoding.ASCII.GetString(T2, 0, T2.Length));
								}
							}
						}
						else
						{
							// special handling of IPv6 address literals
							bool isIPv6 = false;
							try
							{
								IPAddress address = IPAddress.Parse(ThisAddress);
								if (address.AddressFamily == AddressFamily.InterNetworkV6)
									isIPv6 = true;		// is an IPv6 address
							}
							catch (ArgumentNullException) { throw; } // rethrow exception
							catch (FormatException) { }              // is not an IPv6 address

							if (isIPv6)
							{
								Header = string.Format("CONNECT [{0}]:{1} HTTP/1.1\r\n" +
									"Host: [{0}]:{1}\r\n" +
									"Proxy-Connection: keep-alive\r\n" +
									GetRequestHeaders() +
									"\r\n", ThisAddress, ThisPort.ToString());
							}
							else
							{
								Header = string.Format("CONNECT {0}:{1} HTTP/1.1\r\n" +
									"Host: {0}:{1}\r\n" +
									GetRequestHeaders() +
									"\r\n", ThisAddress, ThisPort.ToString());
							}
						}
						// The request is copied into the 2048-byte Buf, which then serves as both
						// the send and the receive buffer of SocksSendReceive.
						TempBuf = Encoding.ASCII.GetBytes(Header);
						int DataLen;
						if (TempBuf != null)
							DataLen = TempBuf.Length;
						else
							DataLen = 0;
						SBUtils.__Global.Move(TempBuf, 0, Buf, 0, DataLen);
						int WasSent;
						int WasRead = 0;
						// Sends the request and reads until a blank line (CRLF CRLF or LF LF) ends
						// the reply headers; a timeout or socket error marks this attempt as a
						// protocol failure.
						if (!SocksSendReceive(Timeout, ref Buf, DataLen, out WasSent, 
							ref Buf, 2048, out WasRead, true))
							Result = errProxyProtocol;

						if (WasSent < 7+5)
							Result = errProxyProtocol;

						if (Result == errProxyProtocol)
							break;

						/* Parse HTTP answer */
						int Version = (int)0, Minor = (int)0, Code = (int)0;
						try
						{
							// The status line is read at fixed offsets: for "HTTP/1.1 407 ..."
							// byte 5 is 1 (version), byte 7 is 1 (minor) and bytes 9 to 11 are
							// 407. Digits that fail to parse leave the zeros, which then fail the
							// version test below.
							Version = Int16.Parse(Encoding.ASCII.GetString(Buf, 5, 1));
							Minor = Int16.Parse(Encoding.ASCII.GetString(Buf, 7, 1));
							Code = Int16.Parse(Encoding.ASCII.GetString(Buf, 9, 3));
						}
						catch
						{
						}
						// AType becomes the challenge text of Proxy-Authenticate, which the next
						// Digest or NTLM pass uses; it is empty when the header is absent.
						AType = GetProxyAuthHost(Buf);
						if (Version == 1 && (Minor == 0 || Minor == 1))
							Result = 0;
						else
							Result = errProxyProtocol;

						// Any 2xx code ends the authentication loop, whatever the auth library
						// left in doAuth.
						if (Code / 100 == 2)
							doAuth = false;

						// Only the first reply with a code is recorded, together with its headers
						// and body; AsyncConnect cleared FProxyResult, so later rounds in the loop
						// do not overwrite it.
						if (FProxyResult == 0 && Code > 0)
						{
							FProxyResult = Code;
							SaveResponseData(Buf, WasRead);
						}

						// A non-2xx reply is fatal once doAuth is clear, and buffered data is then
						// discarded. With doAuth still set, for example on a 407 during Digest or
						// NTLM, the loop sends the next request.
						if (Code / 100 != 2 && !doAuth)
						{
							Result = errProxyProtocol;
							FBufLen = 0;
							FBufStart = 0;
						}
						if (Result == 0)
						{
							AType = GetProxyAuthHost(Buf);
							/* receive additional data */
							SBUtils.__Global.SetLength(ref T3, WasRead);
							SBUtils.__Global.Move(Buf, 0, T3, 0, WasRead);
							// Bytes read past the end of the headers already belong to the
							// tunnelled stream, so ReturnData pushes them back and the next
							// Receive delivers them. For example, WasRead 150 with CRLF CRLF at
							// 100 hands back bytes 104 to 149; the LF LF form skips 2 bytes
							// instead of 4.
							WasSent = SBUtils.__Global.SBPos(SBUtils.__Global.CRLFCRLFByteArray, T3, 0);
							if (WasSent >= 0 && WasSent < WasRead - 5)
							{
								ReturnData(Buf, WasSent + 4, WasRead - (WasSent + 4));
							}
							else
							{
								WasSent = SBUtils.__Global.SBPos(SBUtils.__Global.LFLFByteArray, T3, 0);
								if (WasSent >= 0 && WasSent < WasRead - 3)
								{
									ReturnData(Buf, WasSent + 2, WasRead - (WasSent + 2));
								}
							}
						}
					} while (doAuth);
				}
			}
			finally
			{
				// Ends the auth sequence on every exit path, and drops a proxy connection whose
				// negotiation failed, so a failed call leaves no half-open tunnel.
				SBHTTPAuth.__Global.AuthTerm(ref ASeq);

				if (FState == sockConnected && Result != 0)
					Close(true);
			}

			return Result;
		}

		/// <summary>
		/// Resizes FBuffer to the handed-back bytes plus any unread ones, places the handed-back
		/// bytes first, and resets FBufStart to 0 and FBufLen to the new length. The proxy paths
		/// call it right after connecting with an empty buffer: 46 returned bytes give FBufLen 46,
		/// and Receive serves them before reading the socket.
		/// </summary>
		protected void ReturnData(byte[] Data, int Start, int DataLen)
		{
			SBUtils.__Global.SetLength(ref FBuffer, DataLen + FBufLen - FBufStart);
			SBUtils.__Global.Move(FBuffer, FBufStart, FBuffer, DataLen, FBufLen - FBufStart);
			SBUtils.__Global.Move(Data, Start, FBuffer, 0, DataLen);
			FBufStart = 0;
			if (FBuffer != null)
				FBufLen = FBuffer.Length;
			else
				FBufLen = 0;
		}

		/// <summary>
		/// Connects through a SOCKS proxy: it connects to FSocksServer:FSocksPort, then runs a
		/// SOCKS5 or SOCKS4/4A handshake for the saved target on that socket. It returns 0 on
		/// success, errSocksNegotiationFailed or the SOCKS5 reply code when the handshake fails, or
		/// AsyncConnect's error when the proxy cannot be reached. A failed handshake closes the
		/// socket in the inner finally.
		/// </summary>
		protected int SocksConnect(int Timeout)
		{
			int Err;
			byte[] Buf = null;
			byte[] AStr = null;
			IPAddress AIP = null;
			byte[] TA = null;

			try
			{
				//
				// Connecting to SOCKS server
				//
				AStr = Encoding.ASCII.GetBytes(FRemoteAddress);
				// The target is captured before FRemoteAddress is switched to the proxy; AStr
				// already holds its ASCII bytes for the request forms that carry a domain name.
				string AOldHost = FRemoteAddress;
				ushort AOldPort = (ushort)FRemotePort;
				FRemoteAddress = FSocksServer;
				FRemotePort = FSocksPort;
				try
				{
					Err = AsyncConnect(Timeout);
				}
				finally
				{
					FRemoteAddress = AOldHost;
					FRemotePort = AOldPort;
				}

				AIP = null;

				// Negotiation runs only over an established proxy connection; otherwise
				// AsyncConnect's code is returned.
				if (State == sockConnected)
				{
					int L;
					int f;
					int workSize;
					// Err starts as the generic failure, so the early returns up to the connect
					// reply report errSocksNegotiationFailed and trigger the close in the finally.
					Err = errSocksNegotiationFailed;
					L = 1024;
					SBUtils.__Global.SetLength(ref Buf, L);

					try
					{
						if (FSocksVersion == socksVersion5)
						{
							// HANDLING SOCKS5 here
							workSize = 4;

							// The method-selection greeting is written as one integer: 4 bytes
							// when username/password auth is configured, 3 bytes for no auth. The
							// proxy answers with version 5 and the method it chose.
							if (FSocksAuthentication == socksRFCAuth)
								SBUtils.__Global.PlaceIntToByteArray(ref Buf, 0, 0x02000205);
							else if (FSocksAuthentication == socksNoAuth)
							{
								SBUtils.__Global.PlaceIntToByteArray(ref Buf, 0, 0x00000105);
								workSize = 3;
							}

							// method negotiation
							if (!SocksSendReceive(Timeout, ref Buf, workSize, out f, 
								ref Buf, 1024, out f, false))
								return Err;
							// Method 255 means the proxy accepted none of the offered methods;
							// method 2 asks for the username/password sub-negotiation.
							if (Buf[0] == 5 && Buf[1] == 255)
								return Err; // no acceptable method
							if (Buf[0] == 5 && Buf[1] == 2)
							{
								// username/password authentication
								if (FSocksUserCode != null)
									f = FSocksUserCode.Length;
								else
									f = 0;
								// Sub-negotiation packet: 1, user length, user, password length,
								// password. For user bob and password pw, f = 3, Buf[5] = 2, the
								// password sits at 6 to 7, and h = 2 + 3 + 3 = 8 bytes. The
								// proxy's second reply byte must be 0.
								Buf[0] = 1;
								Buf[1] = (byte)f;
								if (f > 0)
									SBUtils.__Global.Move(Encoding.ASCII.GetBytes(FSocksUserCode), 0, Buf, 2, f);

								int h;
								if (FSocksPassword != null)
									h = FSocksPassword.Length;
								else
									h = 0;
								Buf[0 + f + 2] = (byte)h;
								if (h > 0)
									SBUtils.__Global.Move(Encoding.ASCII.GetBytes(FSocksPassword), 0, 
										Buf, 0 + f + 3, h);
								h = h + f + 3;

								if (!SocksSendReceive(Timeout, ref Buf, h, out f, 
									ref Buf, 1024, out f, false))
									return Err;
								if (Buf[1] != 0)
									return Err;
							}

							// connect request
							workSize = 8;
							// Connect request layout: 5, 1 (connect), 0, address type, address,
							// then a 2-byte port. workSize starts at 8 (a 4-byte header plus an
							// IPv4 address) and becomes 20 for IPv6.
							AIP = null;
							try
							{
								AIP = IPAddress.Parse(AOldHost);
							}
							catch (FormatException) { }

							if (AIP == null)
							{
								// A host name that does not parse is either sent as a
								// length-prefixed domain for the proxy to resolve, or resolved
								// locally with SocksUseIPv6 choosing the family. For host.test,
								// workSize = 5 + 9 = 14, with the port at bytes 14 and 15.
								if (FSocksResolveAddress)
								{
									int g;
									if (AStr != null)
										g = AStr.Length;
									else
										g = 0;
									SBUtils.__Global.Move(AStr, 0, Buf, 5, g);
									Buf[4] = (byte)g;
									Buf[2] = 0;
									Buf[3] = socks5AddrDomain;
									workSize = 5 + g;
								}
								else
								{
									try
									{
										// Any failure here, including a null resolve result, is
										// caught and returns the negotiation error.
										AIP = FDNS.ResolveHostName(AOldHost, FSocksUseIPv6);
										AIP.GetAddressBytes().CopyTo(Buf, 4);
										if (AIP.AddressFamily == AddressFamily.InterNetworkV6)
											workSize += 12;
									}
									catch
									{
										return Err;
									}
									Buf[2] = 0;
									if (AIP.AddressFamily == AddressFamily.InterNetworkV6)
										Buf[3] = socks5AddrIPv6;
									else
										Buf[3] = socks5AddrIPv4;
								}
							}
							else
							{
								AIP.GetAddressBytes().CopyTo(Buf, 4);
								if (AIP.AddressFamily == AddressFamily.InterNetworkV6)
									workSize += 12;
								Buf[2] = 0;
								if (AIP.AddressFamily == AddressFamily.InterNetworkV6)
									Buf[3] = socks5AddrIPv6;
								else
									Buf[3] = socks5AddrIPv4;
							}

							Buf[0] = 5;
							Buf[1] = 1;
							// The port goes big-endian after the address: 443 becomes 0x01 then
							// 0xBB.
							Buf[0 + workSize] = (byte)(AOldPort >> 8 & 0xff);
							Buf[0 + workSize + 1] = (byte)(AOldPort & 0xff);
							workSize += 2;

							if (!SocksSendReceive(Timeout, ref Buf, workSize, out f, 
								ref Buf, 1024, out f, false))
								return Err;
							// The reply's second byte is the SOCKS5 status, and it becomes the
							// return value: 0 means granted, and any other value is returned as is
							// and closes the socket in the finally.
							Err = Buf[1];

							int replySize;
							// The reply length depends on its address type: 10 for IPv4, 4 + 1 +
							// name length + 2 for a domain, 22 for IPv6. Anything read beyond that
							// length already belongs to the target stream and is pushed back into
							// FBuffer.
							byte AConnectStatus = Buf[3];
							if (AConnectStatus == socks5AddrIPv4)
								replySize = 10;
							else if (AConnectStatus == socks5AddrDomain)
								replySize = 4 + 1 + Buf[4] + 2;
							else if (AConnectStatus == socks5AddrIPv6)
								replySize = 4 + 16 + 2;
							else
								replySize = -1;
							if (replySize == -1)
								return Err;
							if (replySize < f)
								ReturnData(Buf, replySize, f - replySize);
						}
						else
						{
							// HANDLING SOCKS4 here
							Buf[0] = 0x04;
							// SOCKS4 request: 4, 1 (connect), port big-endian at 2 to 3, IPv4
							// address at 4 to 7, user id from 8, then a zero terminator. With user
							// bob, workSize = 3 + 8 + 1 = 12 and Buf[11] = 0.
							Buf[1] = 1;
							Buf[2] = (byte)(AOldPort >> 8 & 0xff);
							Buf[3] = (byte)(AOldPort & 0xff);
							if (FSocksUserCode != null)
								f = FSocksUserCode.Length;
							else
								f = 0;
							if (f > 0)
								SBUtils.__Global.Move(Encoding.ASCII.GetBytes(FSocksUserCode), 0, Buf, 8, f);
							workSize = f + 8 + 1;
							Buf[0 + workSize - 1] = 0;
							AIP = null;

							// SOCKS4 does not support IPv6 addresses
							try
							{
								// An IPv6 literal is treated like a name that did not parse, so it
								// takes the name path below.
								AIP = IPAddress.Parse(AOldHost);
								if (AIP.AddressFamily == AddressFamily.InterNetworkV6)
									AIP = null;
							}
							catch (FormatException) { }

							if (AIP == null)
							{
								if (FSocksResolveAddress)
								{
									/* Socks V.4A Request */
									if (AStr != null)
										f = AStr.Length;
									else
										f = 0;
									// SOCKS4A form: a fixed value is written at bytes 4 to 7, and
									// the host name follows the user id's terminator with a zero
									// of its own. For user bob and host h.test, workSize goes from
									// 12 to 12 + 6 + 1 = 19 and Buf[18] = 0.
									SBUtils.__Global.PlaceIntToByteArray(ref Buf, 4, 0xff000000);
									SBUtils.__Global.Move(AStr, 0, Buf, 0 + workSize, f);
									workSize = workSize + f + 1;
									Buf[0 + workSize - 1] = 0;
								}
								else
								{
									// Without proxy-side resolution, the name is resolved locally
									// as IPv4 and its 4 bytes are copied to offset 4.
									AIP = FDNS.ResolveHostName(AOldHost, false);
									if (AIP == null)
										return Err;

									TA = AIP.GetAddressBytes();

									Array.Copy(TA, 0, Buf, 4, TA.Length);
								}
							}
							else
							{
								// IPAddress.Address gives the IPv4 address as a number, which
								// PlaceIntToByteArray writes into bytes 4 to 7.
								SBUtils.__Global.PlaceIntToByteArray(ref Buf, 4, (uint)AIP.Address);
							}

							// Only reply code 90 (socks4RequestGranted) succeeds. The SOCKS4 reply
							// is 8 bytes, and any extra bytes read with it are handed back for
							// Receive.
							if (!SocksSendReceive(Timeout, ref Buf, workSize, out f, 
								ref Buf, 1024, out f, false))
								return Err;
							else if (Buf[1] == socks4RequestGranted)
								Err = 0;
							else
								return Err;
							if (Err == 0 && f > 8)
								ReturnData(Buf, 8, f - 8);
						}
					}
					finally
					{
						// Closes gracefully on any failed negotiation, including one cut short by
						// an exception, because Err is still non-zero then.
						if (Err != 0 && State == sockConnected)
							Close(false);
					}
				}
			}
			finally
			{
				Buf = null;
				TA = null;
			}

			return Err;
		}

		/// <summary>
		/// Creates the OS handle for FSktType and the requested family, moving FState from sockNone
		/// through sockCreating to sockCreated, and returns 0 or the socket error. In sockCreated,
		/// or when a handle already exists, it only resets the read buffer and reports success;
		/// other states throw.
		/// </summary>
		protected int Init(bool UseIPv6)
		{
			int Result;

			if ((FState != sockNone) && (FState != sockCreated))
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Init"),
					errWrongSocketState, 0);

			FBufStart = 0;
			FBufLen = 0;

			if (FState == sockNone)
			{
				FState = sockCreating;

				if (FSocket == null)
				{
					Result = 0;
					try
					{
						if (FSktType == stStream)
						{
							// create stream socket.
							if (UseIPv6)
								FSocket = new Socket(AddressFamily.InterNetworkV6,
									System.Net.Sockets.SocketType.Stream,
									ProtocolType.IP);
							else
								FSocket = new Socket(AddressFamily.InterNetwork,
									System.Net.Sockets.SocketType.Stream,
									ProtocolType.IP);

							// Only stream sockets get the completion event that AsyncConnect waits
							// on.
							FOpDoneFlag = new ManualResetEvent(false);
						}
						else if (FSktType == stDgram)
						{
							// create datagram socket.
							if (UseIPv6)
								FSocket = new Socket(AddressFamily.InterNetworkV6,
									System.Net.Sockets.SocketType.Dgram,
									ProtocolType.IP);
							else
								FSocket = new Socket(AddressFamily.InterNetwork,
									System.Net.Sockets.SocketType.Dgram,
									ProtocolType.IP);
						}

						// Records the family actually in use; later connects and SendTo check
						// their targets against it.
						if (UseIPv6)
							FUsingIPv6 = true;
					}
					catch (SocketException E)
					{
						// On failure FState drops back to sockNone, so Init can be called again.
						__Global.LastNetError = E.ErrorCode;
						Result = __Global.LastNetError;
						FState = sockNone;
					}
					catch
					{
						__Global.LastNetError = -1;
						Result = -1;
						FState = sockNone;
					}
				}
				else
					Result = 0;
			}
			else
				Result = 0;

			if (Result == 0)
				FState = sockCreated;

			return Result;
		}

		/// <summary>
		/// Sends one request and collects a reply for the proxy handshakes, all within one Timeout
		/// in milliseconds (0 waits forever). The send phase waits for writability and issues a
		/// single Send. The read phase zeroes readBuf and appends reads until data arrives or, with
		/// NeedDoubleCRLF, a blank line ends the HTTP headers. It returns false on timeout, poll or
		/// send error, receive error, or a closed connection. Callers pass the same array as
		/// sendBuf and readBuf; that works because the request goes out before readBuf is cleared.
		/// </summary>
		protected bool SocksSendReceive(int Timeout, ref byte[] sendBuf, int sendBufSize, out int wasSent, 
			ref byte[] readBuf, int readBufSize, out int wasRead, [Optional][DefaultParameterValue(false)] bool NeedDoubleCRLF)
		{
			wasSent = 0;
			wasRead = 0;
			int pollTime;
			int pollResult;
			uint elapsed;
			uint startTime = (uint)SBUtils.__Global.GetTickCount();
			int offset;
			int received = 0;
			byte[] tempBuf = null;

			// wait until the socket is writable and send the request
			while (true)
			{
				// The remaining time is converted to microseconds for Socket.Poll: Timeout 5000
				// with 1200 ms elapsed polls for 3,800,000 microseconds.
				elapsed = SBUtils.__Global.TickDiff(startTime, (uint)SBUtils.__Global.GetTickCount());
				if (Timeout > 0 && (int)elapsed >= Timeout)
					return false;

				if (Timeout == 0)
					pollTime = -1;
				else
					pollTime = (Timeout - (int)elapsed) * 1000;

				pollResult = -1;
				try
				{
					if (FSocket.Poll(pollTime, SelectMode.SelectWrite))
						pollResult = 1;
					else
						pollResult = 0;
				}
				catch (SocketException E)
				{
					__Global.LastNetError = E.ErrorCode;
					pollResult = -1;
				}
				catch
				{
					pollResult = -1;
				}

				// A poll that merely timed out (0) loops back, and the elapsed check above then
				// ends the call.
				if (pollResult != 0 && pollResult != -1)
				{
					if (Send(sendBuf, 0, sendBufSize, ref wasSent) != 0)
						return false;
					break;
				}

				if (pollResult == -1)
					return false;
			}

			// read the answer
			offset = 0;
			// The reply overwrites the request bytes from offset 0; only the first readBufSize
			// bytes are zeroed.
			SBUtils.__Global.FillChar(readBuf, readBufSize, (byte)0, 0);

			while (true)
			{
				elapsed = (uint)SBUtils.__Global.GetTickCount() - startTime;
				if (Timeout > 0 && (int)elapsed >= Timeout)
					return false;

				if (Timeout == 0)
					pollTime = -1;
				else
					pollTime = (Timeout - (int)elapsed) * 1000;

				pollResult = -1;
				try
				{
					if (FSocket.Poll(pollTime, SelectMode.SelectRead))
						pollResult = 1;
					else
						pollResult = 0;
				}
				catch (SocketException E)
				{
					__Global.LastNetError = E.ErrorCode;
					pollResult = -1;
				}

				if (pollResult != 0 && pollResult != -1)
				{
					// Each read takes at most the space left in readBuf, and offset and
					// readBufSize move together, so chunks land next to each other. With 2048
					// bytes and a first read of 600, the next read is limited to 1448 at offset
					// 600.
					SBUtils.__Global.SetLength(ref tempBuf, readBufSize);
					if (Receive(ref tempBuf, readBufSize, ref received) != 0 || received == 0)
						return false;

					SBUtils.__Global.Move(tempBuf, 0, readBuf, offset, received);
					offset += received;
					wasRead += received;
					readBufSize -= received;

					if (NeedDoubleCRLF)
					{
						// The whole received prefix is rescanned after each chunk, so a terminator
						// split across two reads is still found.
						for (int i = 0; i <= wasRead - 4; i++)
						{
							if (SBUtils.__Global.CompareMem(readBuf, i, DoubleCRLF, 0, DoubleCRLF.Length))
								return true;
						}

						for (int i = 0; i <= wasRead - 2; i++)
						{
							if (SBUtils.__Global.CompareMem(readBuf, i, DoubleLF, 0, DoubleLF.Length))
								return true;
						}
					}
					else
						return true;
				}
				else if (pollResult == -1)
					return false;
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread when BeginConnect finishes. Under a lock on the socket
		/// object it records either sockConnected or the error code, then signals FOpDoneFlag to
		/// wake the waiting connect. All exceptions are caught here.
		/// </summary>
		protected void OnSocketConnectCallback(IAsyncResult ar)
		{
			try
			{
				TElSocket Socket = ar.AsyncState as TElSocket;
				bool success = false;
				int lastError = -1;
				try
				{
					Socket.FSocket.EndConnect(ar);
					success = true;
				}
				catch (SocketException ex)
				{
					lastError = ex.ErrorCode;
				}
				// This lock pairs with the one in StartAsyncConnect, so StartAsyncConnect's own
				// state update cannot overwrite the sockConnected set here.
				Monitor.Enter(Socket);
				try
				{
					if (success)
						Socket.FState = sockConnected;
					else
						Socket.FLastAsyncError = lastError;

					FOpDoneFlag.Set();
				}
				finally
				{
					Monitor.Exit(Socket);
				}
			}
			catch { }
		}

		/// <summary>
		/// Non-blocking counterpart of AsyncConnect, used by AsyncConnectEx: it resolves the
		/// target, creates and optionally binds the handle, starts BeginConnect and returns without
		/// waiting. After BeginConnect it returns -1 with LastNetError WSAEWOULDBLOCK and FState
		/// sockAsyncConnecting; if the callback has already finished, FState is sockConnected and
		/// FinishAsyncConnect runs. Failures return the error code with FState back at sockCreated.
		/// </summary>
		protected int StartAsyncConnect()
		{
			IPAddress IP;

			int Result;

			if ((State != sockNone) && (State != sockCreated) && (State != sockBinding))
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "StartAsyncConnect"),
					errWrongSocketState, 0);

			bool useIPv6;
			// An existing handle fixes the family; otherwise IPv6 is tried only when the platform
			// supports it and UseIPv6 is set.
			if (FSocket != null)
				useIPv6 = FUsingIPv6;
			else
				useIPv6 = __Global.SupportsIPv6 == true ? FUseIPv6 : false;

			IP = FDNS.ResolveHostName(FRemoteAddress, useIPv6);

			if (IP == null)
				throw new EElSocketError("Invalid address", errInvalidAddress, 0);

			// An IPv4 result forces an IPv4 handle, and it is rejected with
			// errAddressFamilyMismatch when the existing handle is IPv6.
			if (IP.AddressFamily == AddressFamily.InterNetwork)
			{
				if (FUsingIPv6)
					throw new EElSocketError("Socket handle is IPv6 and could not be used with IPv4 address",
						errAddressFamilyMismatch, 0);
				useIPv6 = false;
			}

			if (FSocket == null)
			{
				SocketType = stStream;

				if (Init(useIPv6) != 0)
					throw new EElSocketError("Not a socket", errNotASocket, 0);
			}

			// A configured local interface address triggers an outgoing bind first, unless the
			// socket is already bound.
			Result = 0;

			// bind local socket
			if ((FLocalBinding.LocalIntfAddress != null) && (FLocalBinding.LocalIntfAddress.Length > 0) &&
				(FState != sockBinding))
				Result = Bind(true);

			if (Result != 0)
				return Result;

			if ((State != sockCreated) && (State != sockBinding))
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "StartAsyncConnect"),
					errWrongSocketState, 0);

			try
			{
				// The callback may run as soon as BeginConnect is called, so FState is set first
				// and re-read under the lock below.
				FState = sockConnecting;
				var ipEndpoint = new IPEndPoint(IP, Port);
				FSocket.BeginConnect(ipEndpoint, OnSocketConnectCallback, this);

				Result = -1;
				__Global.LastNetError = WSAEWOULDBLOCK;
			}
			catch (SocketException E)
			{
				__Global.LastNetError = E.ErrorCode;
				Result = __Global.LastNetError;
				FState = sockCreated;
			}
			catch
			{
				__Global.LastNetError = -1;
				Result = -1;
				FState = sockCreated;
			}

			if (Result != 0)
			{
				Monitor.Enter(this);

				int lastError = __Global.LastNetError;
				if (lastError != WSAEWOULDBLOCK && lastError != WSAEISCONN && lastError != WSAEINPROGRESS)
				{
					FState = sockCreated;
					Result = lastError;
				}
				else if (lastError == WSAEISCONN)
					FState = sockConnected;
				else if (FState != sockConnected)
					FState = sockAsyncConnecting;

				Monitor.Exit(this);
			}
			else
				FState = sockConnected;

			// Errors other than a pending connect leave FState at sockCreated and return
			// LastNetError.
			if (FState == sockConnected)
				FinishAsyncConnect();
			else
				if (FState != sockAsyncConnecting)
					Result = __Global.LastNetError;

			return Result;
		}

		/// <summary>
		/// Forwards the DNS settings' key request to OnDNSKeyNeeded with this socket as sender;
		/// without a handler, Key and ReleaseKey are left as the resolver passed them.
		/// </summary>
		protected void HandleDNSKeyNeeded(object Sender, string Owner, ushort KeyTag, byte Algorithm,
			 ref SBDNSSECTypes.TElDNSPublicKeyRecord Key, ref bool ReleaseKey)
		{
			if (FOnDNSKeyNeeded != null)
				FOnDNSKeyNeeded(this, Owner, KeyTag, Algorithm, ref Key, ref ReleaseKey);
		}

		/// <summary>
		/// Unlike the other two forwarders, a missing OnDNSKeyValidate handler raises
		/// errMissingEvent instead of leaving Valid unchanged.
		/// </summary>
		protected void HandleDNSKeyValidate(object Sender, SBDNSSECTypes.TElDNSPublicKeyRecord Key, ref bool Valid)
		{
			if (FOnDNSKeyValidate != null)
				FOnDNSKeyValidate(this, Key, ref Valid);
			else
				throw new EElSocketError(
					"DNS key validation handler is not assigned. Please handle the OnDNSKeyValidate event and " +
					"implement proper key validation code there.", errMissingEvent, 0);
		}

		protected void HandleDNSResolve(object Sender, string HostName, SBDNSSECTypes.TElDNSResourceRecordSet Response, 
			int ResolveResult, byte SecurityStatus)
		{
			if (FOnDNSResolve != null)
				FOnDNSResolve(this, HostName, Response, ResolveResult, SecurityStatus);
		}

		/// <summary>
		/// Calls Assign on the binding object that is already held; the field keeps its own
		/// instance, and the same pattern applies to the DNS settings and the request header list.
		/// </summary>
		protected void SetLocalBinding(TElClientSocketBinding value)
		{
			FLocalBinding.Assign(value);
		}

		/// <summary>
		/// Reverse-resolves BoundAddress through the system resolver; it returns an empty string
		/// unless the socket is bound or connected.
		/// </summary>
		protected string GetLocalHostName()
		{
			string Result = "";
			IPHostEntry it;
			if (State == sockBinding || State == sockConnected)
			{
				it = Dns.GetHostByAddress(BoundAddress);
				if (it != null)
					Result = it.HostName;
			}
			return Result;
		}

		/// <summary>
		/// The address is stored in ASCII (Punycode) form so resolvers get a plain name, and
		/// GetAddress converts it back; bücher.test is stored as xn--bcher-kva.test. Changing it is
		/// refused once the socket is connecting, connected or listening.
		/// </summary>
		protected void SetAddress(string Value)
		{
			if ((FState != sockNone) && (FState != sockCreated) && (FState != sockBinding))
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "SetAddress"),
					errWrongSocketState, 0);

			FRemoteAddress = SBPunycode.__Global.ToASCII(Value);
		}

		protected string GetAddress()
		{
			return SBPunycode.__Global.ToUnicode(FRemoteAddress);
		}

		protected void SetWebTunnelRequestHeaders(SBStringList.TElStringList Value)
		{
			FWebTunnelRequestHeaders.Assign(Value);
		}

		protected void SetWebTunnelAddress(string Value)
		{
			FWebTunnelAddress = SBPunycode.__Global.ToASCII(Value);
		}

		protected string GetWebTunnelAddress()
		{
			return SBPunycode.__Global.ToUnicode(FWebTunnelAddress);
		}

		protected void SetPort(int Value)
		{
			if ((FState != sockNone) && (FState != sockCreated) && (FState != sockBinding))
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "SetPort"),
					errWrongSocketState, 0);

			FRemotePort = Value;
		}

		/// <summary>
		/// UseSocks and UseWebTunneling exclude each other: enabling one clears the other through
		/// its property setter, and disabling one changes nothing else.
		/// </summary>
		protected void SetUseSocks(bool Value)
		{
			FUseSocks = Value;
			if (Value)
				UseWebTunneling = false;
		}

		protected void SetUseWebTunneling(bool Value)
		{
			FUseWebTunneling = Value;
			if (Value)
				UseSocks = false;
		}

		/// <summary>
		/// The type can change only while no handle exists; setting the current value is accepted
		/// in any state.
		/// </summary>
		protected void SetSocketType(int Value)
		{
			if (FSktType != Value)
			{
				if (FState != sockNone)
					throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State.ToString(), "SetSocketType"),
						errWrongSocketState, 0);
				FSktType = Value;
			}
		}

		/// <summary>
		/// Reads the peer from the live handle, so it needs a socket; the Address property returns
		/// the configured target instead.
		/// </summary>
		protected string GetRemoteAddress()
		{
			return ((IPEndPoint)FSocket.RemoteEndPoint).Address.ToString();
		}

		protected void SetDNS(TElDNSSettings ASettings)
		{
			FDNS.Assign(ASettings);
		}

		/// <summary>
		/// On explicit disposal it closes the socket gracefully and frees both header lists.
		/// FDisposed makes repeat calls do nothing, and on the first call the finally runs
		/// base.Dispose even if Close throws.
		/// </summary>
		protected internal override void Dispose(bool Disposing)
		{
			if (!FDisposed)
				try
				{
					// dispose managed resources.
					if (Disposing)
					{
						// Disconnect socket, if it connected.
						Close(false);

						// FreeAndNil takes an object reference, so each list goes through Temp and
						// the field receives the result back.
						object Temp = FWebTunnelRequestHeaders;
						SBUtils.__Global.FreeAndNil(ref Temp);
						FWebTunnelRequestHeaders = Temp as SBStringList.TElStringList;
						Temp = FWebTunnelResponseHeaders;
						SBUtils.__Global.FreeAndNil(ref Temp);
						FWebTunnelResponseHeaders = Temp as SBStringList.TElStringList;

						GC.SuppressFinalize(this);
					}

					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
		}

		/// <summary>
		/// Starts in sockNone as a stream socket with SOCKS5, the strict bandwidth policy and no
		/// limits. It hooks the DNS settings' events, so key and resolve callbacks surface as this
		/// object's events.
		/// </summary>
		public TElSocket(System.ComponentModel.Component Owner)
		{
			__Global.SupportsIPv6Initialize();
			FSocket = null;
			FUseIPv6 = false;
			FUsingIPv6 = false;
			FSktType = stStream;
			FState = sockNone;
			// The 16384-byte read-ahead buffer also sets the size above which Receive reads
			// straight into the caller's array.
			SBUtils.__Global.SetLength(ref FBuffer, 16384);
			FSocksVersion = socksVersion5;
			FProxyResult = 0;
			FLocalBinding = new TElClientSocketBinding();
			FDNS = new TElDNSSettings();
			FDNS.OnKeyNeeded += HandleDNSKeyNeeded;
			FDNS.OnKeyValidate += HandleDNSKeyValidate;
			FDNS.OnResolve += HandleDNSResolve;
			FBandwidthPolicy = bandwidthPolicyStrict;
			FWebTunnelRequestHeaders = new SBStringList.TElStringList();
			// Default header line that goes into each CONNECT request unless the list is changed.
			FWebTunnelRequestHeaders.Add("User-agent: SecureBlackbox");
			FWebTunnelResponseHeaders = new SBStringList.TElStringList();
			FWebTunnelResponseBody = "";
		}

		// Closes socket.

		// When the Forced is set to False, a shutdown is performed prior to
		// closing the socket. This allows for graceful shutdown. When the Forced
		// is True, it ensures that the socket has closed.
		public void Close(bool Forced)
		{
			// Clearing the read buffer discards any bytes that ReturnData or Receive left unread.
			if (FSocket != null)
			{
				FBufStart = 0;
				FBufLen = 0;

				// to comply with rfc 1122, if the socket is not forced to close,
				// we call shutdown.
				if (!Forced)
				{
					try
					{
						FSocket.Shutdown(SocketShutdown.Both);
					}
					catch {}
				}

				// The handle is detached from the field before it is closed, and FState returns to
				// sockNone, so Init can create a new one.
				Socket oldHandle = FSocket;
				// Close and set to invalid socket.
				FSocket = null;

				oldHandle.Close();
				FUsingIPv6 = false;

				FState = sockNone;
			}
			else
			{
				// Without a handle, only the connecting state (value 1, shared with sockCreating)
				// is reset, and CloseRequest records the request.
				if (FState == sockConnecting)
				{
					CloseRequest = true;
					FState = sockNone;
				}
			}
		}

		// Connects to the remote host specified in the RemoteAddress property.

		// The call waits until the connection has been completed or aborted, or
		// until Timeout milliseconds have passed. A Timeout of 0 waits without limit.
		public int AsyncConnect(int Timeout)
		{
			// Blocking connect to FRemoteAddress:Port: it resolves, creates and binds the handle
			// as needed, starts BeginConnect, then waits on FOpDoneFlag for up to Timeout ms. It
			// returns 0 or a Winsock code, and a timeout yields WSAETIMEDOUT. The proxy paths
			// reuse it after swapping the remote fields.
			IPAddress IP;
			int Result;

			// clear proxy result
			FProxyResult = 0;

			if ((FState != sockNone) && (FState != sockCreated) && (FState != sockBinding))
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "AsyncConnect"),
					errWrongSocketState, 0);

			bool useIPv6;
			if (FSocket != null)
				useIPv6 = FUsingIPv6;
			else
				useIPv6 = __Global.SupportsIPv6 == true ? FUseIPv6 : false;

			// Surrounding spaces in the configured address are trimmed before resolution: "
			// host.test " resolves as host.test.
			IP = FDNS.ResolveHostName(FRemoteAddress.Trim(), useIPv6);

			if (IP == null)
				throw new EElSocketError("Invalid address", errInvalidAddress, 0);

			if (IP.AddressFamily == AddressFamily.InterNetwork)
			{
				if (FUsingIPv6)
					throw new EElSocketError("Socket handle is IPv6 and could not be used with IPv4 address",
						errAddressFamilyMismatch, 0);
				useIPv6 = false;
			}

			if (FSocket == null)
			{
				SocketType = stStream;
				if (Init(useIPv6) != 0)
					throw new EElSocketError("Not a socket", errNotASocket, 0);
			}

			// bind local socket
			Result = 0;
			if ((FLocalBinding.LocalIntfAddress != null) && (FLocalBinding.LocalIntfAddress.Length > 0) && (FState != sockBinding))
				Result = Bind(true);

			if (Result != 0)
				return Result;

			try
			{
				// Cleared so an error left from an earlier attempt is not reported for this one.
				FLastAsyncError = 0;
				FSocket.BeginConnect(new IPEndPoint(IP, Port), OnSocketConnectCallback, this);
				__Global.LastNetError = WSAEWOULDBLOCK;

				bool opDone;

				if (Timeout == 0)
					opDone = FOpDoneFlag.WaitOne();
				else
					opDone = FOpDoneFlag.WaitOne(Timeout, false);

				// The event is manual-reset, so it is reset here so that the next connect blocks
				// again.
				FOpDoneFlag.Reset();

				// A timeout is raised as a SocketException so it shares the catch path and sets
				// LastNetError to WSAETIMEDOUT.
				if (!opDone)
					throw new SocketException(WSAETIMEDOUT);

				if (FState == sockConnected)
				{
					FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
					FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
					Result = 0;
				}
				else
				{
					__Global.LastNetError = FLastAsyncError;
					Result = __Global.LastNetError;
				}
			}
			catch (SocketException E)
			{
				__Global.LastNetError = E.ErrorCode;
				Result = __Global.LastNetError;
			}
			catch
			{
				__Global.LastNetError = -1;
				Result = -1;
			}

			if (Result == 0)
				FState = sockConnected;

			if (FState == sockConnected)
				DoAfterConnect();

			return Result;
		}

		public static void FinalizeWinSock()
		{
			/* nothing to do */
		}

		public static void InitializeWinSock()
		{
			/* nothing to do */
		}

		// Translates a host name to IP address.

		// This function can be called to retrieve the first IP address used by the
		// host.
		public string IPFromHost(string Host, bool UseIPv6)
		{
			// Uses the same DNS settings as the connect paths, with UseIPv6 choosing the family to
			// look up.
			IPAddress IP = FDNS.ResolveHostName(Host, UseIPv6);

			return IP.ToString();
		}

		// Reads incoming data on the socket.

		// For connection-oriented sockets (stream sockets), calling receive can
		// return a successful return code while the returned length is zero. This
		// normally means that the peer has closed the virtual circuit, and no more
		// receives can be performed. However, if the length passed into the receive
		// function is itself zero, the successful return code of zero bytes read
		// should be ignored.
		public int Receive(ref byte[] Data, int DataLen, ref int Received)
		{
			// Serves buffered bytes first and reads the socket only when FBuffer holds nothing
			// unread. Requests larger than FBuffer read straight into Data, capped by Available;
			// smaller ones fill FBuffer and recurse once to copy out. It returns 0 or the Winsock
			// error, with Received set.
			int Result;
			int dwLimit;

			if (State != sockConnected)
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Receive"),
					errWrongSocketState, 0);

			// For example, 100 unread bytes with DataLen 40 copy 40 and advance FBufStart by 40;
			// DataLen 200 copies all 100 and empties the buffer.
			if (FBufLen > FBufStart)
			{
				Result = 0;

				if ((FBufLen - FBufStart) > DataLen)
					Received = DataLen;
				else
					Received = FBufLen - FBufStart;

				SBUtils.__Global.Move(FBuffer, FBufStart, Data, 0, Received);

				if (Received < (FBufLen - FBufStart))
					FBufStart += Received;
				else
				{
					FBufStart = 0;
					FBufLen = 0;
				}
			}
			else
			{
				int result;

				if (FIncomingSpeedLimit > 0)
				{
					if (FBandwidthPolicy == bandwidthPolicyStrict)
					{
						int workTime = SBUtils.__Global.GetTickCount();
						while (true)
						{
							// Strict limit: a window older than 1000 ms starts fresh with the full
							// quota; otherwise the read is capped to what remains. With a limit of
							// 1000 B/s and 700 used, at most 300 are read; with all 1000 used, it
							// sleeps in 100 ms steps until the window expires.
							if (SBUtils.__Global.TickDiff((uint)FblLastRecvTime, (uint)workTime) >= 1000)
							{
								FblLastRecvSize = 0;
								dwLimit = (int)SBUtils.__Global.Min((long)DataLen, (long)FIncomingSpeedLimit);
								FblLastRecvTime = workTime;
								break;
							}

							dwLimit = (int)SBUtils.__Global.Min((long)DataLen, (long)(FIncomingSpeedLimit - FblLastRecvSize));

							if (dwLimit <= 0)
							{
								Thread.Sleep(100);
								workTime = SBUtils.__Global.GetTickCount();
							}
							else
								break;
						}
					}
					else
						dwLimit = DataLen;
				}
				else
					dwLimit = DataLen;

				try
				{
					// Reads bigger than the buffer bypass it, and Available caps them at what is
					// already queued.
					if (dwLimit > (FBuffer != null ? FBuffer.Length : 0))
					{
						dwLimit = (int)SBUtils.__Global.Min((long)FSocket.Available, (long)dwLimit);

						result = FSocket.Receive(Data, dwLimit, SocketFlags.None); /* no limit */
						FblLastRecvSize += result;
					}
					else
					{
						// Without a speed limit the buffer is filled as far as it holds: a
						// 100-byte request may read up to 16384 bytes, and the rest stays for
						// later calls. With a limit the read stays at dwLimit, so the quota holds.
						if (FIncomingSpeedLimit == 0)
							dwLimit = FBuffer != null ? FBuffer.Length : 0;

						result = FSocket.Receive(FBuffer, dwLimit, SocketFlags.None); /* limit */
						FblLastRecvSize += result;

						// The recursion serves from the buffer just filled; a zero-byte read means
						// the peer closed, and Received becomes 0.
						FBufLen = result;
						if (FBufLen > 0)
							Receive(ref Data, DataLen, ref Received);
						else
							Received = 0;

						return 0;
					}
				}
				catch (SocketException E)
				{
					Received = 0;
					__Global.LastNetError = E.ErrorCode;
					result = -1;
				}
				catch
				{
					Received = 0;
					result = -1;
				}

				if (result == -1)
				{ /* socket_error */
					Received = 0;
					Result = __Global.LastNetError;
				}
				else
				{
					Received = result;
					Result = 0;
				}
			}

			return Result;
		}

		// Sends data on the socket.

		// Send sends buffer data to the peer to which the socket is connected. This
		// function can be used only with a connected socket. The successful
		// completion of a Send call does not indicate that the data was
		// successfully delivered.

		// To send data in a connectionless state, use the SendTo method.
		public int Send(byte[] Data, int Start, int Len, ref int Sent)
		{
			// Sends at most one chunk: with a strict outgoing limit, Len is cut to the quota left
			// in the current window, so Sent may be less than Len and callers must loop, as SSend
			// does. It returns 0 or the Winsock error.
			int Result;

			if (State != sockConnected)
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Send"),
					errWrongSocketState, 0);

			int DataLen = Len;
			int dwLimit;
			if (FOutgoingSpeedLimit > 0)
			{
				if (FBandwidthPolicy == bandwidthPolicyStrict)
				{
					int time = SBUtils.__Global.GetTickCount();
					while (true)
					{
						if (SBUtils.__Global.TickDiff((uint)FblLastSentTime, (uint)time) >= 1000)
						{
							FblLastSentSize = 0;
							dwLimit = (int)SBUtils.__Global.Min((long)DataLen, (long)FOutgoingSpeedLimit);
							FblLastSentTime = time;
							break;
						}

						// For example, a limit of 500 B/s with 200 already sent in this window and
						// Len 1000 sends 300.
						dwLimit = (int)SBUtils.__Global.Min((long)DataLen, (long)(FOutgoingSpeedLimit - FblLastSentSize));

						if (dwLimit <= 0)
						{
							Thread.Sleep(100);
							time = SBUtils.__Global.GetTickCount();
						}
						else
							break;
					}
				}
				else
					dwLimit = DataLen;
			}
			else
				dwLimit = DataLen;

			int result;
			try
			{
				result = FSocket.Send(Data, Start, dwLimit, SocketFlags.None);
			}
			catch (SocketException E)
			{
				__Global.LastNetError = E.ErrorCode;
				result = -1;
			}
			catch
			{
				__Global.LastNetError = -1;
				result = -1;
			}

			if (result == -1)
			{
				/* socket_error */
				Sent = 0;
				Result = __Global.LastNetError;
			}
			else
			{
				Sent = result;
				FblLastSentSize += Sent;
				Result = 0;
			}

			return Result;
		}


		//
		// Datagram Communication
		//

		// Receive data in datagram socket

		// ReceiveFrom can read incoming data from the socket and also obtain the
		// source endpoint. If the socket is connected, the connected peer address
		// is returned.
		public int ReceiveFrom(ref byte[] Data, int DataLen, ref int Received,
			 ref string RemoteAddress, ref ushort RemotePort)
		{
			// A connected socket reads through Receive and reports the stored peer; a bound socket
			// reads one datagram and reports its sender; any other state throws, so an unconnected
			// socket must be bound before it can receive.
			int Result;

			if (State == sockConnected)
			{
				Result = Receive(ref Data, DataLen, ref Received);
				RemoteAddress = FRemoteAddress;
				RemotePort = (ushort)FRemotePort;
			}
			else
			{
				if (State == sockBinding)
				{
					IPEndPoint Sender;
					// Placeholder endpoint of the handle's family, which ReceiveFrom overwrites
					// with the sender.
					if (FSocket.AddressFamily == AddressFamily.InterNetworkV6)
						Sender = new IPEndPoint(IPAddress.IPv6Any, 0);
					else
						Sender = new IPEndPoint(IPAddress.Any, 0);
					EndPoint tempRemoteEP = Sender;

					try
					{
						Received = FSocket.ReceiveFrom(Data, DataLen, SocketFlags.None, ref tempRemoteEP);
						Sender = (IPEndPoint)tempRemoteEP;
						RemotePort = (ushort)Sender.Port;
						RemoteAddress = Sender.Address.ToString();
						Result = 0;
					}
					catch (SocketException E)
					{
						Received = 0;
						__Global.LastNetError = E.ErrorCode;
						Result = __Global.LastNetError;
					}
				}
				else
					throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "ReceiveFrom"),
						errWrongSocketState, 0);
			}

			return Result;
		}

		// Sends data in datagram (unconnected) mode

		// SendTo sends data to a specific endpoint using a connectionless socket.
		// If the socket has been connected, the data is sent to the connected peer.
		public int SendTo(byte[] Data, int Start, int Len, ref int Sent, 
			string RemoteAddress, ushort RemotePort)
		{
			// Sends one datagram to RemoteAddress:RemotePort and creates the handle on first use;
			// a connected socket goes through Send and ignores the address. It returns 0 or the
			// error code.
			IPEndPoint EndPoint;
			IPAddress FC;

			int Result;

			if (State == sockConnected)
			{
				return Send(Data, Start, Len, ref Sent);
			}

			if ((State != sockCreated) && (State != sockBinding))
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State.ToString(), "SendTo"),
					errWrongSocketState, 0);

			// With a local interface configured, it binds first, which also creates the handle;
			// FRemoteAddress is restored afterwards.
			if (FLocalBinding.LocalIntfAddress != null && FLocalBinding.LocalIntfAddress.Length > 0)
			{
				string oldHost = FRemoteAddress;
				try
				{
					Result = Bind(true);
					if (Result != 0)
					{
						Sent = 0;
						Result = __Global.LastNetError;
						return Result;
					}
				}
				finally
				{
					FRemoteAddress = oldHost;
				}
			}

			// On a fresh object, the target's family chooses the handle family, and IPv6 is used
			// only when supported and UseIPv6 is set.
			if (State == sockNone)
			{
				FC = FDNS.ResolveHostName(RemoteAddress, __Global.SupportsIPv6 == true ? FUseIPv6 : false);
				if (FC == null)
					throw new EElSocketError("Invalid address", errInvalidAddress, 0);

				if (FC.AddressFamily == AddressFamily.InterNetworkV6)
				{
					if (Init(__Global.SupportsIPv6 == true ? FUseIPv6 : false) != 0)
						throw new EElSocketError("Not a socket", errNotASocket, 0);
				}
				else
				{
					if (Init(false) != 0)
						throw new EElSocketError("Not a socket", errNotASocket, 0);
				}
			}
			else
			{
				// With an existing handle, the target is resolved with the global resolver and
				// must match the handle's family in both directions.
				FC = __Global.ResolveHostName(RemoteAddress, FUsingIPv6);
				if (FC == null)
					throw new EElSocketError("Invalid address", errInvalidAddress, 0);

				if (FUsingIPv6 && (FC.AddressFamily == AddressFamily.InterNetwork) ||
					((FUsingIPv6 == false) && (FC.AddressFamily == AddressFamily.InterNetworkV6)))
					throw new EElSocketError("Socket handle is IPv6 and could not be used with IPv4 address", errAddressFamilyMismatch, 0);
			}

			EndPoint = new IPEndPoint(FC, (int)RemotePort);

			try
			{
				Sent = FSocket.SendTo(Data, Start, Len, SocketFlags.None, EndPoint);
				// A first send on an unbound handle makes the OS pick a local endpoint; it is
				// recorded in BoundAddress and BoundPort while FState stays at sockCreated.
				if (FState == sockCreated && FSocket.LocalEndPoint != null)
				{
					FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
					FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
					if (((IPEndPoint)FSocket.LocalEndPoint).Address.AddressFamily == AddressFamily.InterNetworkV6)
					{
						FUsingIPv6 = true;
					}
				}
				Result = 0;
			}
			catch (SocketException E)
			{
				__Global.LastNetError = E.ErrorCode;
				Result = __Global.LastNetError;
			}
			catch
			{
				__Global.LastNetError = -1;
				Result = -1;
			}

			return Result;
		}
		//
		//   End of Datagram Communication
		//

		// Connects to the remote host.

		// Connect initiates a connection to the remote host, directly or through
		// the configured SOCKS proxy or web tunnel.
		public int Connect(int Timeout)
		{
			// Dispatches by mode, with SOCKS checked first, although the setters keep only one
			// mode enabled.
			FProxyResult = 0;
			string Header;
			int Result;
			if (FUseSocks)
				Result = SocksConnect(Timeout);
			else
			if (FUseWebTunneling)
			{
				Header = "";
				Result = HTTPConnect(Timeout, ref Header);
				// A failed tunnel that produced a Digest header is retried once on a new
				// connection, with that header sent in the first request.
				if (Result != 0 && Header != null && Header.Length > 0)
					Result = HTTPConnect(Timeout, ref Header);
			}
			else
				Result = AsyncConnect(Timeout);

			return Result;
		}

		// Checks whether local socket has data to read.

		// CanReceive determines the status of a socket by polling it (without
		// performing a receive). WaitTime is given in milliseconds.
		public bool CanReceive([Optional][DefaultParameterValue(0)] int WaitTime)
		{
			int curTime;
			bool Result;

			// Unread buffered bytes count as readable without polling, so data handed back by the
			// proxy code is reported too.
			if (FBufLen > FBufStart)
			{
				Result = true;
				return Result;
			}

			if ((State != sockConnected) && (FSktType == stStream))
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "CanReceive"),
					errWrongSocketState, 0);

			if (FIncomingSpeedLimit > 0)
			{
				curTime = SBUtils.__Global.GetTickCount();

				// With a strict limit and a zero wait, a quota already used up in the current
				// window reports false rather than letting Receive sleep.
				if ((FBandwidthPolicy == bandwidthPolicyStrict) && (WaitTime == 0) &&
					(SBUtils.__Global.TickDiff((uint)FblLastRecvTime, (uint)curTime) < 1000) &&
					(FblLastRecvSize >= FIncomingSpeedLimit))
				{
					Result = false;
					return Result;
				}
			}

			try
			{
				// WaitTime in ms becomes microseconds for Poll, and -1 passes through as an
				// infinite wait; 250 ms polls for 250000 microseconds.
				if (WaitTime != -1)
					WaitTime *= 1000;

				Result = FSocket.Poll(WaitTime, SelectMode.SelectRead);
			}
			catch (SocketException E)
			{
				__Global.LastNetError = E.ErrorCode;
				Result = false;
			}

			return Result;
		}

		// Checks whether local socket is ready for writing.

		// CanSend determines the status of a socket by polling it (without
		// performing a send). WaitTime is given in milliseconds.
		public bool CanSend([Optional][DefaultParameterValue(0)] int WaitTime)
		{
			int curTime;
			bool Result;

			if ((State != sockConnected) && (FSktType == stStream))
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "CanSend"),
					errWrongSocketState, 0);

			if (FOutgoingSpeedLimit > 0)
			{
				curTime = SBUtils.__Global.GetTickCount();

				if ((FBandwidthPolicy == bandwidthPolicyStrict) && (WaitTime == 0) &&
					(SBUtils.__Global.TickDiff((uint)FblLastSentTime, (uint)curTime) < 1000) &&
					(FblLastSentSize >= FOutgoingSpeedLimit))
				{
					Result = false;
					return Result;
				}
			}

			try
			{
				if (WaitTime != -1)
					WaitTime *= 1000;

				Result = FSocket.Poll(WaitTime, SelectMode.SelectWrite);
			}
			catch (SocketException E)
			{
				__Global.LastNetError = E.ErrorCode;
				// A polling failure reports true here, whereas CanReceive reports false;
				// LastNetError keeps the code.
				Result = true;
			}
			catch
			{
				__Global.LastNetError = -1;
				Result = true;
			}

			return Result;
		}

		// Checks whether pending connection request is available on local end.

		// After a Listen call, a connection request may be pending on the local
		// machine waiting for acceptance. Use CanAccept to determine the presence
		// of a connection request before calling Accept, so that the call will
		// not block.
		public bool CanAccept([Optional][DefaultParameterValue(0)] int WaitTime)
		{
			// A listening socket polls readable when a connection is waiting; WaitTime is
			// converted from ms to microseconds as in CanReceive.
			try
			{
				if (WaitTime != -1)
					WaitTime *= 1000;

				return FSocket.Poll(WaitTime, SelectMode.SelectRead);
			}
			catch (SocketException E)
			{
				__Global.LastNetError = E.ErrorCode;
				return false;
			}
		}

		// Associates the listening address and port with the socket.
		public int Bind()
		{
			return Bind(false);
		}

		// Associates a local address with a socket.

		// For outgoing connections, Bind associates the local IP address and port
		// number from OutgoingLocalBinding with the socket. For incoming
		// connections, it associates ListenAddress and ListenPort with the socket.
		public int Bind(bool Outgoing)
		{
			// Binds either the outgoing local binding or the listen address, creates the handle
			// when in sockNone, and moves to sockBinding on success. A port range is walked upward
			// past ports that are in use. It returns 0 or the error code, and an interface address
			// that does not parse throws.
			string IntfAddress;
			IPAddress TA, FC;
			int FPort;
			bool IsIPv6;
			int Result;

			if ((FState != sockNone) && (FState != sockCreated))
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Bind"),
					errWrongSocketState, 0);

			if (Outgoing)
				IntfAddress = FLocalBinding.LocalIntfAddress;
			else
				IntfAddress = FListenAddress;

			// No interface address means the wildcard address of the preferred family.
			if ((IntfAddress == null) || (IntfAddress.Length == 0))
			{
				IsIPv6 = __Global.SupportsIPv6 == true ? FUseIPv6 : false;
				if (IsIPv6)
					TA = IPAddress.IPv6Any;
				else
					TA = IPAddress.Any;
			}
			else
			{
				try
				{
					TA = IPAddress.Parse(IntfAddress);
				}
				catch
				{
					throw new EElSocketError("Invalid address", errInvalidAddress, 0);
				}

				IsIPv6 = TA.AddressFamily == AddressFamily.InterNetworkV6;
			}

			if (FState == sockNone)
			{
				// For an outgoing bind the remote's family wins: an IPv4 target switches to an
				// IPv4 handle and, without an explicit interface, to IPv4 Any.
				if (Outgoing && IsIPv6)
				{
					FC = FDNS.ResolveHostName(FRemoteAddress, true);
					if (FC != null)
					{
						IsIPv6 = FC.AddressFamily == AddressFamily.InterNetworkV6;
						if (!IsIPv6)
						{
							if ((IntfAddress == null) || (IntfAddress.Length == 0))
								TA = IPAddress.Any;
						}
					}
					else
						throw new EElSocketError("Invalid address", errInvalidAddress, 0);
				}
				if (Init(IsIPv6) != 0)
					throw new EElSocketError("Not a socket", errNotASocket, 0);
			}
			try
			{
				// A fixed port wins, and port 0 with no range lets the OS choose; otherwise the
				// search starts at the range's lower end, raised to at least 1.
				if (Outgoing)
					if (FLocalBinding.Port != 0 || (FLocalBinding.PortRangeFrom == 0 && FLocalBinding.PortRangeTo == 0))
						FPort = (int)FLocalBinding.Port;
					else
						FPort = (int)SBUtils.__Global.Max((long)FLocalBinding.PortRangeFrom, 1L);
				else
					if (FListenPort != 0 || (FListenPortRangeFrom == 0 && FListenPortRangeTo == 0))
						FPort = FListenPort;
					else
						FPort = (int)SBUtils.__Global.Max((long)FListenPortRangeFrom, 1L);

				while (true)
				{
					try
					{
						FSocket.Bind(new IPEndPoint(TA, FPort));
						break;
					}
					catch (SocketException E)
					{
						// Only address-in-use errors advance through the range. With range 5000 to
						// 5002, a busy 5000 tries 5001 and then 5002; if that one is busy too,
						// FPort 5003 exceeds the top and the error is rethrown into the outer
						// catch.
						if (E.ErrorCode == WSAEADDRINUSE)
						{
							if (Outgoing)
							{
								if (FLocalBinding.Port != 0 || (FLocalBinding.PortRangeFrom == 0 && FLocalBinding.PortRangeTo == 0))
									throw;

								FPort++;
								if ((FLocalBinding.PortRangeTo <= 0 && FPort > 65535) || FPort > FLocalBinding.PortRangeTo)
									throw;
							}
							else
							{
								if (FListenPort != 0 || (FListenPortRangeFrom == 0 && FListenPortRangeTo == 0))
									throw;

								FPort++;
								if ((FListenPortRangeTo <= 0 && FPort > 65535) || FPort > FListenPortRangeTo)
									throw;
							}
						}
						else
							throw;
					}
				}

				// Records the endpoint actually bound, which shows the port the OS chose when 0
				// was requested.
				FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
				FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
				Result = 0;
			}
			catch (SocketException E)
			{
				__Global.LastNetError = E.ErrorCode;
				Result = __Global.LastNetError;
			}
			catch
			{
				__Global.LastNetError = -1;
				Result = -1;
			}

			if (Result == 0)
				FState = sockBinding;

			return Result;
		}

		// Establish socket to listen for incoming connection.

		// Listen is called after Bind to receive new incoming connections.
		public int Listen()
		{
			int Result;

			if (State != sockBinding)
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Listen"),
					errWrongSocketState, 0);

			try
			{
				// The backlog allows a single pending connection.
				FSocket.Listen(1);
				FState = sockListening;
				Result = 0;
			}
			catch (SocketException E)
			{
				__Global.LastNetError = E.ErrorCode;
				Result = __Global.LastNetError;
			}
			catch
			{
				__Global.LastNetError = -1;
				Result = -1;
			}

			return Result;
		}

		// Accept new incoming connection.

		// Accept extracts the first connection on the queue of pending
		// connections and replaces the listening socket with it.
		public int Accept(int Timeout)
		{
			// Takes one pending connection and swaps it in for the listening handle, which is
			// closed; afterwards this object is a connected socket with the peer as its remote
			// address. Socket.Accept blocks until a client connects.
			Socket t;
			int Result;

			if (State != sockListening)
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Accept"),
					errWrongSocketState, 0);

			try
			{
				t = FSocket.Accept();
				if (t == null)
					throw new Exception("");

				FSocket.Close();

				FSocket = t;

				FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
				FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
				FRemoteAddress = ((IPEndPoint)FSocket.RemoteEndPoint).Address.ToString();
				FRemotePort = ((IPEndPoint)FSocket.RemoteEndPoint).Port;
				Result = 0;
			}
			catch (SocketException E)
			{
				__Global.LastNetError = E.ErrorCode;
				Result = __Global.LastNetError;
			}
			catch
			{
				__Global.LastNetError = -1;
				Result = -1;
			}

			if (Result == 0)
				FState = sockConnected;

			return Result;
		}

		// Accepts an incoming connection request. A new socket is created for the
		// connection.

		// The Timeout parameter specifies the number of milliseconds to wait for
		// a new connection before the call returns without one.
		public void Accept(int Timeout, ref TElSocket Socket)
		{
			// Leaves this object listening and returns the connection in a new TElSocket. Socket
			// stays null when no client arrives within Timeout ms, and a Timeout of 0 polls once
			// without waiting.
			System.Net.Sockets.Socket NewSocket;
			Socket = null;

			if (State != sockListening)
				throw new EElSocketError(string.Format("Wrong socket state {0} in {1}", State, "Accept"),
					errWrongSocketState, 0);

			if (FSocket.Poll(Timeout * 1000, SelectMode.SelectRead))
			{
				NewSocket = FSocket.Accept();
				if (NewSocket == null)
					throw new Exception("");

				// The new object is set straight to sockConnected with the accepted handle, and
				// its IPv6 flags are copied from the listener.
				Socket = new TElSocket();
				Socket.FState = sockConnected;
				Socket.FSocket = NewSocket;
				Socket.FUseIPv6 = FUseIPv6;
				Socket.FUsingIPv6 = FUsingIPv6;
				Socket.FBoundAddress = ((IPEndPoint)NewSocket.LocalEndPoint).Address.ToString();
				Socket.FBoundPort = ((IPEndPoint)NewSocket.LocalEndPoint).Port;
				Socket.FRemoteAddress = ((IPEndPoint)NewSocket.RemoteEndPoint).Address.ToString();
				Socket.FRemotePort = ((IPEndPoint)NewSocket.RemoteEndPoint).Port;
			}
		}

		/* Performs an async connection and handles secondary socket events */
		public int AsyncConnectEx(int Timeout, TElSocket SecondarySocket, bool SecSend, 
			bool SecRecv, TElSocketSecondaryEvent SecEvent)
		{
			// Connects while also watching a secondary socket. StartAsyncConnect begins the
			// connect, then a Select loop runs until the callback moves FState out of
			// sockAsyncConnecting or Timeout ms pass. Readiness of the secondary socket raises
			// SecEvent, whose Abort flag can cancel the connect, and an error on this socket
			// closes it. It returns 0, WSAETIMEDOUT, -1 on abort, or the last network error.
			int Result;
			if ((FLocalBinding.LocalIntfAddress != null && FLocalBinding.LocalIntfAddress.Length > 0) && 
				(FState != sockBinding))
				Result = Bind(true);
			else
				Result = 0;

			if (Result != 0)
				return Result;

			StartAsyncConnect();
			ArrayList Read = new ArrayList();
			ArrayList Write = new ArrayList();
			ArrayList Error = new ArrayList();
			int elapsed = 0;
			while (State == sockAsyncConnecting && (elapsed < Timeout || Timeout == 0))
			{
				Read.Clear();
				Write.Clear();
				Error.Clear();
				// Socket.Select trims the lists to the ready sockets, so they are rebuilt on every
				// pass.
				Write.Add(FSocket);
				if (SecSend)
					Write.Add(SecondarySocket.FSocket);
				if (SecRecv)
					Read.Add(SecondarySocket.FSocket);
				Error.Add(FSocket);
				Error.Add(SecondarySocket.FSocket);

				int waitTime;
				// Select takes microseconds; the remaining time is converted as in the other wait
				// loops, and -1 waits without limit.
				if (Timeout != 0)
					waitTime = (Timeout - elapsed) * 1000;
				else
					waitTime = -1;

				DateTime time = DateTime.Now;
				int selres = -1;
				try
				{
					Socket.Select(Read, Write, Error, waitTime);
					selres = Read.Count + Write.Count + Error.Count;
				}
				catch (SocketException E)
				{
					__Global.LastNetError = E.ErrorCode;
					selres = -1;
				}
				catch
				{
					selres = -1;
				}

				if (selres > 0)
				{
					bool Abort = false;

					if (IsInSet(FSocket, Error))
					{
						Result = __Global.LastNetError;
						FState = sockCreated;
						this.Close(true);
						return Result;
					}

					if (IsInSet(SecondarySocket.FSocket, Read) || IsInSet(SecondarySocket.FSocket, Write))
					{
						/* Event direction and flag */
						int direction = 0;
						// direction ends as 2 when the secondary socket is writable and 0 when it
						// is only readable.
						if (IsInSet(SecondarySocket.FSocket, Read))
							direction = 0;
						if (IsInSet(SecondarySocket.FSocket, Write))
							if (direction == 0) direction = 2; else direction = 1;
						Abort = false;
						if (SecEvent != null)
							SecEvent(this, SecondarySocket, direction, ref Abort);
					}

					// Writability of this socket loops straight back, so the loop condition
					// re-tests whether the callback has set sockConnected.
					if (IsInSet(FSocket, Write))
						continue;

					if (Abort)
					{
						FState = sockCreated;
						this.Close(true);
						Result = -1;
						return Result;
					}
				}
				else
					if (selres == -1)
					{
						FState = sockCreated;
						Result = __Global.LastNetError;
						return Result;
					}

				// Each pass adds its duration plus 0.5 ms, rounded: 12.3 ms adds 13.
				elapsed += (int)Math.Round((DateTime.Now - time).TotalMilliseconds + 0.5);
			}
			// Any state other than sockConnected at this point is reported as WSAETIMEDOUT, with
			// FState set back to sockCreated.
			if (State != sockConnected)
			{
				FState = sockCreated;
				Result = WSAETIMEDOUT;
			}
			else
				Result = 0;

			if (FState == sockConnected)
				DoAfterConnect();

			return Result;
		}

		/// <summary>
		/// HandleDNSKeyNeeded invokes handlers added here, passing this socket as sender.
		/// </summary>
		public event SBDNSSECTypes.TSBDNSKeyNeededEvent OnDNSKeyNeeded
		{
			add {
				FOnDNSKeyNeeded += value;
			}
			remove {
				FOnDNSKeyNeeded -= value;
			}
		}

		public event SBDNSSECTypes.TSBDNSKeyValidateEvent OnDNSKeyValidate
		{
			add {
				FOnDNSKeyValidate += value;
			}
			remove {
				FOnDNSKeyValidate -= value;
			}
		}

		public event TSBDNSResolveEvent OnDNSResolve
		{
			add {
				FOnDNSResolve += value;
			}
			remove {
				FOnDNSResolve -= value;
			}
		}

		public string LocalHostName
		{
			get {
				return GetLocalHostName();
			}
		}

		/// <summary>
		/// Peer address of the live connection, while Address gives the configured target.
		/// </summary>
		public string RemoteAddress
		{
			get {
				return GetRemoteAddress();
			}
		}

		/// <summary>
		/// HTTP status from the first coded reply of the last web-tunnel connect, or 0 if none
		/// arrived.
		/// </summary>
		public int ProxyResult
		{
			get {
				return FProxyResult;
			}
		}

		public int SocketType
		{
			get {
				return FSktType;
			}
			set {
				SetSocketType(value);
			}
		}

		public int State
		{
			get {
				return FState;
			}
		}

		public bool UsingIPv6
		{
			get {
				return FUsingIPv6;
			}
		}

		public int BoundPort
		{
			get {
				return FBoundPort;
			}
		}

		public string BoundAddress
		{
			get {
				return FBoundAddress;
			}
		}

		/// <summary>
		/// Exposes the underlying handle; Close, Init and Accept(int) change which object this
		/// returns.
		/// </summary>
		public Socket NativeSocket
		{
			get {
				return FSocket;
			}
		}

		// Remote machine host name to send data

		// This can be an IP address or a machine name.

		// If the property is set to an unconvertable host name, an exception occurs
		// when AsyncConnect or Connect is called.
		public string Address
		{
			get {
				return GetAddress();
			}
			set {
				SetAddress(value);
			}
		}

		// Specifies the remote port the socket should connect to.
		public int Port
		{
			get {
				return FRemotePort;
			}
			set {
				SetPort(value);
			}
		}

		// Specifies the port number that the listening socket should be bound to.

		// If ListenPort is 0, a port from the range ListenPortRangeFrom to
		// ListenPortRangeTo may be used. The address bound to the listening socket
		// can be specified in ListenAddress.
		public int ListenPort
		{
			get {
				return FListenPort;
			}
			set {
				FListenPort = value;
			}
		}

		// Specifies the lower bound of the range of local port numbers from which to
		// choose for the listening socket
		public int ListenPortRangeFrom
		{
			get {
				return FListenPortRangeFrom;
			}
			set {
				FListenPortRangeFrom = (int)value;
			}
		}

		// Specifies the upper bound of the range of local port numbers from which to
		// choose for the listening socket
		public int ListenPortRangeTo
		{
			get {
				return FListenPortRangeTo;
			}
			set {
				FListenPortRangeTo = (int)value;
			}
		}

		// Specifies the IP address to which the listening socket will bind.

		// If this property is omitted, the socket binds to all available IP
		// addresses.
		public string ListenAddress
		{
			get {
				return FListenAddress;
			}
			set {
				FListenAddress = value;
			}
		}

		// Local address and port range to bind for outgoing connections.
		public TElClientSocketBinding OutgoingLocalBinding
		{
			get {
				return FLocalBinding;
			}
			set {
				SetLocalBinding(value);
			}
		}

		// Limiting incoming traffic (bytes/second)

		// Set IncomingSpeedLimit to limit the number of bytes per second
		// received by the program. To disable the limiting, set this property to 0
		// (the default setting).
		public int IncomingSpeedLimit
		{
			get {
				return FIncomingSpeedLimit;
			}
			set {
				FIncomingSpeedLimit = value;
			}
		}

		// Limiting outbound traffic (bytes/second)

		// Set OutgoingSpeedLimit to limit the number of bytes per second sent by the
		// program. If the property is set to 0 (default), the data transfer speed
		// is not limited.
		public int OutgoingSpeedLimit
		{
			get {
				return FOutgoingSpeedLimit;
			}
			set {
				FOutgoingSpeedLimit = value;
			}
		}

		public int SocksAuthentication
		{
			get {
				return FSocksAuthentication;
			}
			set {
				FSocksAuthentication = value;
			}
		}

		public string SocksPassword
		{
			get {
				return FSocksPassword;
			}
			set {
				FSocksPassword = value;
			}
		}

		public int SocksPort
		{
			get {
				return FSocksPort;
			}
			set {
				FSocksPort = value;
			}
		}

		public bool SocksResolveAddress
		{
			get {
				return FSocksResolveAddress;
			}
			set {
				FSocksResolveAddress = value;
			}
		}

		public string SocksServer
		{
			get {
				return FSocksServer;
			}
			set {
				FSocksServer = value;
			}
		}

		public bool SocksUseIPv6
		{
			get {
				return FSocksUseIPv6;
			}
			set {
				FSocksUseIPv6 = value;
			}
		}

		public string SocksUserCode
		{
			get {
				return FSocksUserCode;
			}
			set {
				FSocksUserCode = value;
			}
		}

		public int SocksVersion
		{
			get {
				return FSocksVersion;
			}
			set {
				FSocksVersion = value;
			}
		}

		public bool UseSocks
		{
			get {
				return FUseSocks;
			}
			set {
				SetUseSocks(value);
			}
		}

		public bool UseIPv6
		{
			get {
				return FUseIPv6;
			}
			set {
				FUseIPv6 = value;
			}
		}

		public bool UseWebTunneling
		{
			get {
				return FUseWebTunneling;
			}
			set {
				SetUseWebTunneling(value);
			}
		}

		public string WebTunnelAddress
		{
			get
			{
				return GetWebTunnelAddress();
			}
			set
			{
				SetWebTunnelAddress(value);
			}
		}

		public int WebTunnelAuthentication
		{
			get {
				return FWebTunnelAuthentication;
			}
			set {
				FWebTunnelAuthentication = value;
			}
		}

		public string WebTunnelPassword
		{
			get {
				return FWebTunnelPassword;
			}
			set {
				FWebTunnelPassword = value;
			}
		}

		public int WebTunnelPort
		{
			get {
				return FWebTunnelPort;
			}
			set {
				FWebTunnelPort = value;
			}
		}

		public string WebTunnelUserId
		{
			get {
				return FWebTunnelUserId;
			}
			set {
				FWebTunnelUserId = value;
			}
		}

		public SBStringList.TElStringList WebTunnelRequestHeaders
		{
			get {
				return FWebTunnelRequestHeaders;
			}
			set {
				SetWebTunnelRequestHeaders(value);
			}
		}

		public SBStringList.TElStringList WebTunnelResponseHeaders
		{
			get {
				return FWebTunnelResponseHeaders;
			}
		}

		public string WebTunnelResponseBody
		{
			get {
				return FWebTunnelResponseBody;
			}
		}

		public TElDNSSettings DNS
		{
			get {
				return FDNS;
			}
			set {
				SetDNS(value);
			}
		}

		/// <summary>
		/// Socket.Select removes non-ready sockets from the lists, so membership means ready.
		/// </summary>
		private bool IsInSet(Socket ASocket, ArrayList ASet)
		{
			return ASet.Contains(ASocket);
		}

		/// <summary>
		/// Extracts the challenge parameters from a Proxy-Authenticate header: it skips the header
		/// name and one character, then the scheme word and its space, and keeps everything up to
		/// CR. Proxy-Authenticate: Digest realm="r", nonce="n" gives realm="r", nonce="n". Without
		/// the header it returns an empty string.
		/// </summary>
		private string GetProxyAuthHost(byte[] Buf)
		{
			string res = "";
			string s = SBUtils.__Global.StringOfBytes(Buf);
			int p = s.IndexOf("Proxy-Authenticate:");
			if (p >= 0)
			{
				s = s.Remove(0, p + "Proxy-Authenticate:".Length + 1);
				p = s.IndexOf(' ');
				s = s.Remove(0, p + 1);
				int t3__ = (int)(s?.Length ?? 0) - 1;
				for (int i = 0; i <= t3__; i++)
					if ((s[i] == 13))
						break;
					else
						res = res + (new string(s[i], 1));
			}
			return res;
		}

		/// <summary>
		/// Splits a saved proxy reply into FWebTunnelResponseBody (everything after CRLF CRLF) and
		/// FWebTunnelResponseHeaders (each line after the status line). For HTTP/1.1 407 X, A: 1,
		/// B: 2, a blank line, then body, the headers are A: 1 and B: 2 and the body is body.
		/// </summary>
		private void SaveResponseData(byte[] Buf, int Size)
		{
			byte[] wb = null;
			SBUtils.__Global.SetLength(ref wb, Size);
			SBUtils.__Global.Move(Buf, 0, wb, 0, Size);
			string S;

			int pos = SBUtils.__Global.SBPos(SBUtils.__Global.CRLFCRLFByteArray, wb, 0);
			int sepLen = SBUtils.__Global.CRLFCRLFByteArray != null ? SBUtils.__Global.CRLFCRLFByteArray.Length : 0;
			int wbLen = wb != null ? wb.Length : 0;

			FWebTunnelResponseBody = SBUtils.__Global.StringOfBytes(
				SBUtils.__Global.SBCopy(wb, pos + sepLen, wbLen - (pos + sepLen)));

			// Truncated to the header block, so the last header line has no CRLF after it; the
			// scan then stops and that line is taken up to pos.
			SBUtils.__Global.SetLength(ref wb, pos);

			int l = SBUtils.__Global.CRLFByteArray != null ? SBUtils.__Global.CRLFByteArray.Length : 0;
			int len = SBUtils.__Global.SBPos(SBUtils.__Global.CRLFByteArray, wb, 0) + l;
			do
			{
				int old = len;
				len = SBUtils.__Global.SBPos(SBUtils.__Global.CRLFByteArray, wb, len);
				if (len == -1)
					S = SBUtils.__Global.StringOfBytes(SBUtils.__Global.SBCopy(wb, old, pos - old));
				else
				{
					S = SBUtils.__Global.StringOfBytes(SBUtils.__Global.SBCopy(wb, old, len - old));
					len += l;
				}
				FWebTunnelResponseHeaders.Add(S);

			} while (!(len == -1));
		}

		//
		// utility procs
		//

		// raises exception
		private void HTTPError(int Code)
		{
			// The handshake helpers report failure through this; the message is fixed and only
			// Code varies.
			throw new EElSocketError("Socks negotiation failed", Code, 0);
		}

		/// <summary>
		/// Blocking read of exactly Count bytes, looping over Receive until all arrive; each wait
		/// uses Timeout ms (0 forever) per read, not for the whole call. A zero-byte read is
		/// reported as WSAECONNRESET. With ReportErrorOnFailure, an error throws via HTTPError with
		/// ReportErrorCode, or with the error itself when that is 0; otherwise ErrCode carries it
		/// and the partly filled array is returned.
		/// </summary>
		private byte[] SReceive(int Count, ref int ErrCode, bool ReportErrorOnFailure, int ReportErrorCode, int Timeout)
		{
			int Received, Timeout2;

			byte[] Buf = null, Data = null;

			try
			{
				ErrCode = 0;
				Received = 0;

				if (Timeout == 0)
					Timeout2 = -1;
				else
					Timeout2 = Timeout;

				SBUtils.__Global.SetLength(ref Data, Count);
				int offs = 0;
				while (true)
				{
					if (Count <= 0)
						break;

					if (CanReceive(Timeout2))
					{
						SBUtils.__Global.SetLength(ref Buf, Count);
						ErrCode = Receive(ref Buf, Count, ref Received);
						if (ErrCode == 0)
							SBUtils.__Global.Move(Buf, 0, Data, offs, Received);
					}
					else
						ErrCode = WSAETIMEDOUT;

					if (ErrCode == 0)
					{
						if (Received == 0)
						{
							ErrCode = WSAECONNRESET;
							break;
						}
						offs += Received;
						Count -= Received;
					}
					else
					{
						break;
					}
				}

				if ((ErrCode != 0) && ReportErrorOnFailure)
				{
					if (ReportErrorCode == 0)
						ReportErrorCode = ErrCode;

					HTTPError(ReportErrorCode);
				}
			}
			finally
			{
				Buf = null;
			}

			return Data;
		}

		// reads a zero-terminated string, reports error
		private byte[] SGetString(ref int ErrCode, bool ReportErrorOnFailure,
			int ReportErrorCode, ref int Err, int Timeout)
		{
			// Reads a zero-terminated string one byte at a time, up to 256 bytes without the
			// terminator. At 256 bytes Err becomes -1; SocksAccept passes the same ErrCode
			// variable for both ErrCode and Err, so there the overflow also counts as a failure
			// and is reported.
			byte[] AByte = null; 
			SBUtils.__Global.SetLength(ref AByte, 0);
			int counter;
			byte[] Buf = null;
			SBUtils.__Global.SetLength(ref Buf, 256);
			counter = 0;

			while (true)
			{
				AByte = SReceive(1, ref ErrCode, false, 0, Timeout);
				if (ErrCode == 0)
					if (AByte[0] != 0)
					{
						Buf[counter] = AByte[0];
						counter++;
						if (counter >= 256)
						{
							Err = -1; break;
						}
					}
					else
						break;
				else
					break;
			}

			if (ErrCode == 0)
				SBUtils.__Global.SetLength(ref Buf, counter);
			else
				if (ReportErrorOnFailure)
				{
					if (ReportErrorCode == 0)
						ReportErrorCode = ErrCode;
					HTTPError(ReportErrorCode);
				}
			AByte = null;
			return Buf;
		}

		// reports error
		private int SSend(byte[] Buffer, int Count, bool ReportErrorOnFailure,
			int ReportErrorCode, int Timeout)
		{
			// Sends all Count bytes from offset 0, looping because Send may cut a chunk to the
			// bandwidth quota; each wait lasts up to Timeout ms (0 forever). It returns 0 or the
			// error, and throws through HTTPError when asked.
			int Err = 0;
			int Timeout2;
			int Sent = 0;

			if (Timeout == 0)
				Timeout2 = -1;
			else
				Timeout2 = Timeout;

			int offs = 0;
			while (true)
			{
				if (Count <= 0)
					break;

				if (CanSend(Timeout2))
					Err = Send(Buffer, offs, Count, ref Sent);
				else
					Err = WSAETIMEDOUT;

				if (Err != 0)
					break;

				offs += Sent;
				Count -= Sent;
			}

			if ((Err != 0) && ReportErrorOnFailure)
			{
				if (ReportErrorCode == 0)
					ReportErrorCode = Err;
				HTTPError(ReportErrorCode);
			}
			return Err;
		}

		private void SSocksSetReply(bool Success, int Timeout)
		{
			// SOCKS4 server reply: 8 bytes, all zero except the status byte, so the port and
			// address fields are 0.
			byte[] B = null; SBUtils.__Global.SetLength(ref B, 8);
			SBUtils.__Global.FillChar(B, B?.Length ?? 0, (byte)0, 0);
			if (Success)
				B[1] = socks4RequestGranted;
			else
				B[1] = socks4RequestRejected;

			SSend(B, B?.Length ?? 0, true, errSocksNegotiationFailed, Timeout);
			B = null;
		}

		private void SSocksSetReply5(byte Code, int Timeout)
		{
			// SOCKS5 server reply of 10 bytes: the given status, IPv4 address type, and a zero
			// address and port.
			byte[] B = null; SBUtils.__Global.SetLength(ref B, 10);

			SBUtils.__Global.FillChar(B, B?.Length ?? 0, (byte)0, 0);
			B[0] = 5;
			B[1] = Code;
			B[3] = socks5AddrIPv4;

			SSend(B, B?.Length ?? 0, true, errSocksNegotiationFailed, Timeout);
			B = null;
		}

		// adds new authentication method
		private void SSocksAddAuthMethod(int V, ref int[] AuthMethods)
		{
			// Grows the array by one and appends V, so null becomes a one-element array.
			int id = AuthMethods?.Length ?? 0;
			SBUtils.__Global.SetLength(ref AuthMethods, id + 1);
			AuthMethods[id] = V;
		}

		/* Accepts connection from SOCKS client and negotiates and validates
		 * the information sent by the client.
		 */
		public void SocksAccept
			(int Timeout, TSBSocksAuthMethodChooseEvent OnAuthMethodChoose,
			 TSBSocksAuthPasswordEvent OnAuthPassword, 
			 TSBSocksConnectEvent OnConnect, 
			 bool CloseConnectionOnError, 
			 bool ResolveAddress)
		{
			// Server side of the SOCKS handshake on an accepted connection. It reads two bytes to
			// tell SOCKS4 from SOCKS5, negotiates authentication through OnAuthMethodChoose and
			// OnAuthPassword, reads the requested target, asks OnConnect whether to accept, and
			// sends the reply. Failures throw EElSocketError through HTTPError, and with
			// CloseConnectionOnError the socket is closed first. Relaying data is not part of this
			// method.
			byte[] Buf = null;
			int ErrCode = 0;
			byte[] AStr = null, 
				AUsername = null, 
				APassword = null, 
				AName = null;
			int[] AuthMethods = null;
			try
			{
				try
				{
					int ServerPort;
					string ServerAddress = "";
					int addrLen;
					int Err;
					int Index;
					int AuthMethod = socksRFCAuth;
					bool Cancel;
					bool Authenticate;
					bool AcceptConnection;
					IPAddress AIP;

					SBUtils.__Global.SetLength(ref AUsername, 0);
					SBUtils.__Global.SetLength(ref APassword, 0);
					SBUtils.__Global.SetLength(ref AName, 0);
					SBUtils.__Global.SetLength(ref Buf, 2);
					// Byte 0 is the version; byte 1 is the command for SOCKS4 and the number of
					// offered methods for SOCKS5.
					Buf = SReceive(2, ref ErrCode, true, errSocksNegotiationFailed, Timeout);

					if (Buf[0] == 4)
					{
						if (Buf[1] == 1)
						{
							/* read port, ip */
							Buf = SReceive(6, ref ErrCode, true, errSocksNegotiationFailed, Timeout);
							// The port arrives big-endian: bytes 0x1F 0x90 give 8080.
							ServerPort = Buf[0] << 8 | Buf[1];
							SBUtils.__Global.SetLength(ref AStr, 4);
							SBUtils.__Global.Move(Buf, 2, AStr, 0, 4);
							/* read username with trailing zero */
							AUsername = SGetString(ref ErrCode, true, errSocksNegotiationFailed, ref ErrCode, Timeout);

							// When the first three address bytes are zero, the request is SOCKS4A
							// and a host name follows the user id.
							if (AStr[0] == 0 && AStr[1] == 0 && AStr[2] == 0)
							{
								/* SOCKS4A: a domain name follows */
								try
								{
									AName = SGetString(ref ErrCode, true, errSocksNegotiationFailed, ref ErrCode, Timeout);

									if (ResolveAddress)
									{
										try
										{
											ServerAddress = IPFromHost(SBUtils.__Global.UTF8ToStr(AName), false);
											AIP = IPAddress.Parse(ServerAddress);
											AStr = AIP.GetAddressBytes();
											if (ServerAddress == null || ServerAddress.Length == 0)
												throw new EElSocketError("");
										}
										catch
										{
											/* no host found */
											HTTPError(errSocksHostNotFound);
										}
									}
									else
										ServerAddress = SBUtils.__Global.UTF8ToStr(AName);
								}
								catch
								{
									// A failure while reading or resolving the SOCKS4A host name
									// sends a rejection before rethrowing.
									SSocksSetReply(false, Timeout);
									throw;
								}
							}
							else
							{
								ServerAddress = SBUtils.__Global.IntToStr((int)AStr[0]) + "." +
									SBUtils.__Global.IntToStr((int)AStr[1]) + "." +
									SBUtils.__Global.IntToStr((int)AStr[2]) + "." +
									SBUtils.__Global.IntToStr((int)AStr[3]);
							}

							// choose authentication
							Cancel = false;
							// SOCKS4 has no method negotiation, so both methods are offered to the
							// handler, and username auth is the default choice.
							if (OnAuthMethodChoose != null)
							{
								SBUtils.__Global.SetLength(ref AuthMethods, 2);
								AuthMethods[0] = socksNoAuth;
								AuthMethods[1] = socksRFCAuth;
								OnAuthMethodChoose(this, AuthMethods, ref AuthMethod, ref Cancel);
							}

							Authenticate = false;
							if (!Cancel && AuthMethod == socksRFCAuth)
							{
								// SOCKS4 carries no password, so OnAuthPassword gets the user id
								// and an empty string; without that handler, authentication fails.
								if (OnAuthPassword != null)
									OnAuthPassword(this, SBUtils.__Global.UTF8ToStr(AUsername), "", ref Authenticate);
							}
							else if (!Cancel)
								Authenticate = true;

							if (!Authenticate)
							{
								SSocksSetReply(false, Timeout);
								HTTPError(errSocksAuthFailed);
							}

							// check if the connection should be accepted
							AcceptConnection = true;
							if (OnConnect != null)
								OnConnect(this, ServerAddress, ServerPort, ref AcceptConnection);

							SSocksSetReply(AcceptConnection, Timeout);
							if (!AcceptConnection)
								HTTPError(errSocksNegotiationFailed);
						}
						else
							HTTPError(errSocksNegotiationFailed);
					}
					else if (Buf[0] == 5)
					{
						/* read offered authentication methods */
						Buf = SReceive(Buf[1], ref ErrCode, true, errSocksNegotiationFailed, Timeout);
						// Only method bytes 0 (no auth) and 2 (username/password) are mapped;
						// other offered methods are ignored.
						int Count = Buf != null ? Buf.Length : 0;
						for (Index = 0; Index <= Count - 1; Index++)
						{
							if (Buf[Index] == 0 /* no auth */)
								SSocksAddAuthMethod(socksNoAuth, ref AuthMethods);
							else if (Buf[Index] == 2 /* rfc auth */)
								SSocksAddAuthMethod(socksRFCAuth, ref AuthMethods);
						}

						Cancel = false;
						if (OnAuthMethodChoose != null)
							OnAuthMethodChoose(this, AuthMethods, ref AuthMethod, ref Cancel);

						// 255 tells the client that none of its methods was accepted. Cancellation
						// or a choice outside the two methods leads here and then to
						// errSocksAuthFailed after the reply is sent.
						Err = 255; // no acceptable method

						if (!Cancel)
						{
							if (AuthMethod == socksNoAuth)
								Err = 0;
							else if (AuthMethod == socksRFCAuth)
								Err = 2;
						}

						/* send chosen method */
						SBUtils.__Global.SetLength(ref Buf, 2);
						Buf[0] = 5;
						Buf[1] = (byte)Err;
						ErrCode = SSend(Buf, 2, true, errSocksNegotiationFailed, Timeout);

						if (Err == 2) // RFC auth
						{
							/* read user name */
							Buf = SReceive(2, ref ErrCode, false, 0, Timeout);
							// The sub-negotiation starts with version 1 and the user-name length.
							if ((ErrCode != 0) || (Buf[0] != 1))
								HTTPError(errSocksAuthFailed);

							// Reads the user name and the following password-length byte in one
							// go: a user length of 3 reads 4 bytes, the last being the password
							// length.
							Buf = SReceive(Buf[1] + 1, ref ErrCode, true, errSocksAuthFailed, Timeout);

							int BufLen = Buf != null ? Buf.Length : 0;
							SBUtils.__Global.SetLength(ref AUsername, BufLen - 1);
							SBUtils.__Global.Move(Buf, 0, AUsername, 0, AUsername != null ? AUsername.Length : 0);

							/* read password */
							APassword = SReceive(Buf[BufLen - 1], ref ErrCode, true, errSocksAuthFailed, Timeout);

							// The reply is 1, 0 for accepted credentials and 1, 1 otherwise; a
							// rejection then throws after sending.
							Authenticate = false;
							if (OnAuthPassword != null)
								OnAuthPassword(this, SBUtils.__Global.UTF8ToStr(AUsername), SBUtils.__Global.UTF8ToStr(APassword), ref Authenticate);

							/* send result of user check to client */
							SBUtils.__Global.SetLength(ref Buf, 2);
							Buf[0] = 1;

							if (Authenticate)
								Buf[1] = 0;
							else
								Buf[1] = 1;

							ErrCode = SSend(Buf, 2, true, errSocksAuthFailed, Timeout);

							if (!Authenticate)
								HTTPError(errSocksAuthFailed);
						}
						else
							if (Err != 0)
								HTTPError(errSocksAuthFailed);

						/* receive socks command */
						Buf = SReceive(4, ref ErrCode, true, errSocksNegotiationFailed, Timeout);
						// The request must be version 5, connect command 1 and reserved byte 0;
						// other commands are refused.
						if (Buf[0] != 5 || Buf[1] != 1 || Buf[2] != 0)
							HTTPError(errSocksNegotiationFailed);

						/* read requested address */
						addrLen = 0;
						switch (Buf[3])
						{
							case socks5AddrIPv4:
								AStr = SReceive(4, ref ErrCode, true, errSocksNegotiationFailed, Timeout);
								ServerAddress = SBUtils.__Global.IntToStr((int)AStr[0]) + "." +
									SBUtils.__Global.IntToStr((int)AStr[1]) + "." +
									SBUtils.__Global.IntToStr((int)AStr[2]) + "." +
									SBUtils.__Global.IntToStr((int)AStr[3]);
								addrLen = 4;
								break;

							case socks5AddrDomain:
								Buf = SReceive(1, ref ErrCode, true, errSocksNegotiationFailed, Timeout);
								AName = SReceive(Buf[0], ref ErrCode, true, errSocksNegotiationFailed, Timeout);
								// Domain targets are answered with the IPv4 address type whether
								// or not resolution ran; a failed resolve sends status 4 before
								// throwing.
								if (ResolveAddress)
								{
									try
									{
										ServerAddress = IPFromHost(SBUtils.__Global.UTF8ToStr(AName), FUseIPv6);
										if (ServerAddress == null || ServerAddress.Length == 0)
											throw new EElSocketError("");
									}
									catch
									{
										// no host found
										SSocksSetReply5(4, Timeout);
										HTTPError(errSocksHostNotFound);
									}
									addrLen = 4;
								}
								else
								{
									ServerAddress = SBUtils.__Global.UTF8ToStr(AName);
									addrLen = 4;
								}
								break;

							case socks5AddrIPv6:
								AStr = SReceive(16, ref ErrCode, true, errSocksNegotiationFailed, Timeout);
								ServerAddress = "";
								// The IPv6 target becomes eight 4-digit hex groups joined by
								// colons, with the trailing colon cut: bytes 20 01 00 00 start
								// 2001:0000.
								for (Index = 0; Index <= 8 - 1; Index++)
									ServerAddress = ServerAddress + SBUtils.__Global.IntToHex(AStr[Index * 2], 2) +
										SBUtils.__Global.IntToHex(AStr[(Index * 2) + 1], 2) + ":";
								SBUtils.__Global.SetLength(ref ServerAddress, (ServerAddress != null ? ServerAddress.Length : 0) - 1);
								addrLen = 16;
								break;

							default:
								HTTPError(errSocksNegotiationFailed);
								break;
						}
						// The port follows the address, big-endian as in SOCKS4.
						Buf = SReceive(2, ref ErrCode, true, errSocksNegotiationFailed, Timeout);
						ServerPort = Buf[0] << 8 | Buf[1];

						AcceptConnection = true;
						if (OnConnect != null)
							OnConnect(this, ServerAddress, ServerPort, ref AcceptConnection);

						// The reply is 5, status, 0, address type, then a zero address and port:
						// 10 bytes for addrLen 4 and 22 for 16. Status 2 marks a refusal by
						// OnConnect.
						SBUtils.__Global.SetLength(ref Buf, 6 + addrLen);
						SBUtils.__Global.FillChar(Buf, Buf != null ? Buf.Length : 0, (byte)0, 0);
						Buf[0] = 5;

						if (!AcceptConnection)
							Buf[1] = 2;

						if (addrLen == 4)
							Buf[3] = socks5AddrIPv4;
						else
							Buf[3] = socks5AddrIPv6;

						SSend(Buf, Buf != null ? Buf.Length : 0, true, errSocksNegotiationFailed, Timeout);

						if (!AcceptConnection)
							HTTPError(errSocksNegotiationFailed);
					}
					else
						HTTPError(errSocksNegotiationFailed);
				}
				catch
				{
					// Any failure, including an exception from a handler, optionally closes the
					// connection and is then rethrown.
					if (CloseConnectionOnError)
					{
						try
						{
							Close(true);
						}
						catch { }
					}
					throw;
				}
			}
			finally
			{
				Buf = null;
				AStr = null;
				AUsername = null;
				APassword = null;
				AName = null;
				AuthMethods = null;
			}
		}
	}
}
