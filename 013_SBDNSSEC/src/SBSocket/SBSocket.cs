/*
 * Shared socket constants and helpers: a lazily probed IPv6 flag, state, type and error codes, and
 * name resolution. ResolveHostName maps a literal or host name to one address of the wanted
 * family. CreateResolver builds a DNS resolver from settings, and CheckLookupResult turns that
 * resolver's lookup outcome into a boolean or an exception.
 */
using System;

using System.IO;
using System.Net;
using System.Net.Sockets;
using SBUtils;
using SBWinsock;
using SBConstants;
using SBSocks;
using SBWebTunnel;
using SBDNSSEC;
using SBDNSSECUtils;
using SBDNSSECTypes;

namespace SBSocket
{
	public class __Global
	{
		/// <summary>
		/// Null until the first probe; once set, the probe is never repeated.
		/// </summary>
		static internal bool ?SupportsIPv6;
		static public void SupportsIPv6Initialize()
		{
			if (!SupportsIPv6.HasValue)
			{
				// Set false first, so an exception from either IPv6 socket constructor below
				// leaves it false, not null.
				SupportsIPv6 = false;

				try
				{
					var TestSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
					TestSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
					SupportsIPv6 = true;
				}
				catch
				{
				}
			}

		}

		public static int LastNetError = 0;

		public const int issNotASocket = 0;
		public const int issInitializing = 1;
		public const int issInitialized = 2;
		public const int issBound = 3;
		public const int issConnected = 4;
		public const int issListening = 5;
		public const int issConnecting = 6;

		public const int istStream = 0;
		public const int istDatagram = 1;

		public const int elSocks4 = 0;
		public const int elSocks5 = 1;

		public const int saNoAuthentication = 0;
		public const int saUsercode = 1;

		public const int wtaNoAuthentication = 0;
		public const int wtaBasic = 1;
		public const int wtaDigest = 2;
		public const int wtaNTLM = 3;

		public const int bpFlexible = 0;
		public const int bpStrict = 1;

		// Errors extensions
		public const int ERROR_FACILITY_SOCKET = 0x17000;
		public const int ERROR_SOCKET_PROTOCOL_ERROR_FLAG = 0x800;

		/// <summary>
		/// Each code is 0x17000 + 0x800 + n: 0x17800 is 96256, so 96257 is n = 1 and 96269 is n =
		/// 13.
		/// </summary>
		public const int SB_SOCKET_ERROR_WINSOCK_INIT_FAILED 				= 96257;
		public const int SB_SOCKET_ERROR_WRONG_SOCKET_STATE 				= 96258;
		public const int SB_SOCKET_ERROR_NOT_A_SOCKET						= 96259;
		public const int SB_SOCKET_ERROR_INVALID_ADDRESS					= 96260;
		public const int SB_SOCKET_ERROR_ACCEPT_FAILED						= 96261;
		public const int SB_SOCKET_ERROR_ADDRESS_FAMILY_MISMATCH 			= 96262;
		public const int SB_SOCKET_ERROR_INVALID_SOCKET_TYPE		 		= 96263;
		public const int SB_SOCKET_ERROR_SOCKS_NEGOTIATION_FAILED 			= 96264;
		public const int SB_SOCKET_ERROR_SOCKS_AUTH_FAILED			 		= 96265;
		public const int SB_SOCKET_ERROR_SOCKS_FAILED_TO_RESOLVE_DESTINATION_ADDRESS = 96266;
		public const int SB_SOCKET_ERROR_DNS_SECURITY_FAILURE				= 96267;
		public const int SB_SOCKET_ERROR_DNS_TIMEOUT						= 96268;
		public const int SB_SOCKET_ERROR_WEBTUNNEL_NEGOTIATION_FAILED	 	= 96269;

		public const int SOCKET_ERROR 		=			-1;
		public const Object INVALID_SOCKET 	=		null;

		public const int WSAETIMEDOUT	  	= 10060;
		public const int WSAEWOULDBLOCK		= 10035;
		public const int WSAECONNRESET		= 10054;
		public const int WSAEISCONN			= 10056;
		public const int WSAEADDRINUSE		= 10048;
		public const int WSAEINPROGRESS		= 10036;
		public const int WSAESHUTDOWN		= 10058;

		/// <summary>
		/// These aliases keep the Winsock numbers, so platform error codes compare equal to them.
		/// </summary>
		public const int SB_SOCKET_ERROR_CODE_TIMEDOUT				= WSAETIMEDOUT;
		public const int SB_SOCKET_ERROR_CODE_WOULDBLOCK			= WSAEWOULDBLOCK;
		public const int SB_SOCKET_ERROR_CODE_CONNRESET				= WSAECONNRESET;
		public const int SB_SOCKET_ERROR_CODE_ADDRINUSE				= WSAEADDRINUSE;
		public const int SB_SOCKET_ERROR_CODE_ISCONN				= WSAEISCONN;
		public const int SB_SOCKET_ERROR_CODE_INPROGRESS			= WSAEINPROGRESS;
		public const int SB_SOCKET_ERROR_CODE_SHUTDOWN				= WSAESHUTDOWN;

		internal const int DEF_BUFFER_SIZE 		= 16384;

		internal const int SD_RECEIVE			= 0x00;
		internal const int SD_SEND				= 0x01;
		internal const int SD_BOTH				= 0x02;

		internal const int IP_MULTICAST_IF		= 9;
		internal const int IP_MULTICAST_TTL		= 10;
		internal const int IP_MULTICAST_LOOP		= 11;
		internal const int IP_ADD_MEMBERSHIP		= 12;
		internal const int IP_DROP_MEMBERSHIP	= 13;



		static internal IPAddress ResolveHostName(String HostName, bool UseIPv6)
		{
			IPHostEntry HostEntry;
			int Cnt;
			IPAddress Result;

			try
			{
				// A literal is returned without DNS; a non-literal makes Parse throw and falls
				// through to DNS.
				Result = IPAddress.Parse(HostName);
				// An IPv6 literal is dropped when UseIPv6 is false, and the text goes to DNS
				// instead.
				if (Result.AddressFamily == AddressFamily.InterNetworkV6 && !UseIPv6)
					Result = null;
				else
					return Result;
			}
			catch
			{
				Result = null;
			}

			HostEntry = Dns.Resolve(HostName);

			// The first IPv6 entry wins; with none, the IPv4 scan still runs as a fallback. If
			// neither matches, null is returned, and lookup exceptions propagate.
			if (UseIPv6)
			{
				for (Cnt = 0; Cnt <= HostEntry.AddressList.Length - 1; Cnt++)
				{
					if (HostEntry.AddressList[Cnt].AddressFamily == AddressFamily.InterNetworkV6)
					{
						Result = HostEntry.AddressList[Cnt];
						return Result;
					}
				}
			}

			for (Cnt = 0; Cnt <= HostEntry.AddressList.Length - 1; Cnt++)
			{
				if (HostEntry.AddressList[Cnt].AddressFamily == AddressFamily.InterNetwork)
				{
					Result = HostEntry.AddressList[Cnt];
					return Result;
				}
			}
			return Result;
		}

		/// <summary>
		/// Returns a new resolver on each call, with its key events wired to the settings object's
		/// handlers.
		/// </summary>
		static internal TElDNSResolver CreateResolver(TElDNSSettings Settings)
		{
			TElDNSResolver Result = new TElDNSResolver();

			Result.Port = Settings.Port;
			Result.Servers.Assign(Settings.Servers);
			Result.QueryTimeout = Settings.QueryTimeout;
			Result.TotalTimeout = Settings.TotalTimeout;
			Result.UseIPv6 = Settings.UseIPv6;
			Result.UseSecurity = Settings.UseSecurity;
			Result.OnKeyNeeded += Settings.HandleKeyNeeded;
			Result.OnKeyValidate += Settings.HandleKeyValidate;

			return Result;
		}

		static internal bool CheckLookupResult(bool UseSecurity, byte AllowedStatuses, int LookupResult, byte SecurityStatus)
		{
			// Checked first, so a timeout never surfaces as a security failure.
			if (LookupResult == 42755)
				throw new EElDNSSECTimeoutError();

			// Only with security on and a result other than 42754: the status passes if it shares
			// a bit with AllowedStatuses, e.g. allowed 0x03 and status 0x04 give 0 and throw.
			if (UseSecurity && LookupResult != 42754)
				if ((AllowedStatuses & SecurityStatus) == 0)
					throw new EElDNSSECSecurityFailureError(SecurityStatus);

			// Non-zero codes that pass the checks return false, not an exception.
			return LookupResult == 0;
		}


	}

    /// <summary>
    /// Empty subclass exposing every __Global static under this name.
    /// </summary>
    public class Unit: __Global { }
}
