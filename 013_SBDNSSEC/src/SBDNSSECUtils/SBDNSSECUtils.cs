/*
 * Converts between DNS enum values and their numeric codes, and reads and writes the wire pieces
 * of DNS messages: length-prefixed name labels, IPv4 and IPv6 addresses and length-prefixed
 * strings. The buffer writers take the buffer and a position by ref and advance the position past
 * what they wrote, so calls placed one after another lay out fields back to back. None of them
 * grows the buffer, so the caller must size it first. The name helpers count, cut and compare
 * domain names label by label from the right. The exception types carry the codes these helpers
 * throw.
 */
using System;

using SBDNSSECTypes;

namespace SBDNSSECUtils
{
	#region Auxiliary code

	//Utility functions

	public class __Global
	{
		/// <summary>
		/// Any enum value not listed, including dnsUnknownResource, throws EElDNSSECError instead
		/// of producing a code.
		/// </summary>
		internal static ushort ResourceTypeToCode(TSBDNSResourceType AType)
		{
			switch (AType)
			{
				case TSBDNSResourceType.dnsIPv4Address:
					return 1;
				case TSBDNSResourceType.dnsNameServer:
					return 2;
				case TSBDNSResourceType.dnsCanonicalName:
					return 5;
				case TSBDNSResourceType.dnsStartOfAuthority:
					return 6;
				case TSBDNSResourceType.dnsWellKnownService:
					return 11;
				case TSBDNSResourceType.dnsDomainNamePointer:
					return 12;
				case TSBDNSResourceType.dnsHostInfo:
					return 13;
				case TSBDNSResourceType.dnsMailInfo:
					return 14;
				case TSBDNSResourceType.dnsMailExchange:
					return 15;
				case TSBDNSResourceType.dnsTextStrings:
					return 16;
				case TSBDNSResourceType.dnsIPv6Address:
					return 28;
				case TSBDNSResourceType.dnsServiceLocation:
					return 33;
				case TSBDNSResourceType.dnsExtensions:
					return 41;
				case TSBDNSResourceType.dnsDelegationSigner:
					return 43;
				case TSBDNSResourceType.dnsSignature:
					return 46;
				case TSBDNSResourceType.dnsNextSecure:
					return 47;
				case TSBDNSResourceType.dnsPublicKey:
					return 48;
				case TSBDNSResourceType.dnsNextSecure3:
					return 50;
				case TSBDNSResourceType.dnsNextSecure3Param:
					return 51;
				case TSBDNSResourceType.dnsAll:
					return 255;

				default:
					throw new EElDNSSECError("Invalid resource type", 42802);
			}
		}

		/// <summary>
		/// Inverse of ResourceTypeToCode for the same twenty codes, but an unlisted code such as 99
		/// returns dnsUnknownResource rather than throwing.
		/// </summary>
		internal static TSBDNSResourceType ResourceCodeToType(ushort ACode)
		{
			switch (ACode)
			{
				case 1:
					return TSBDNSResourceType.dnsIPv4Address;
				case 2:
					return TSBDNSResourceType.dnsNameServer;
				case 5:
					return TSBDNSResourceType.dnsCanonicalName;
				case 6:
					return TSBDNSResourceType.dnsStartOfAuthority;
				case 11:
					return TSBDNSResourceType.dnsWellKnownService;
				case 12:
					return TSBDNSResourceType.dnsDomainNamePointer;
				case 13:
					return TSBDNSResourceType.dnsHostInfo;
				case 14:
					return TSBDNSResourceType.dnsMailInfo;
				case 15:
					return TSBDNSResourceType.dnsMailExchange;
				case 16:
					return TSBDNSResourceType.dnsTextStrings;
				case 28:
					return TSBDNSResourceType.dnsIPv6Address;
				case 33:
					return TSBDNSResourceType.dnsServiceLocation;
				case 41:
					return TSBDNSResourceType.dnsExtensions;
				case 43:
					return TSBDNSResourceType.dnsDelegationSigner;
				case 46:
					return TSBDNSResourceType.dnsSignature;
				case 47:
					return TSBDNSResourceType.dnsNextSecure;
				case 48:
					return TSBDNSResourceType.dnsPublicKey;
				case 50:
					return TSBDNSResourceType.dnsNextSecure3;
				case 51:
					return TSBDNSResourceType.dnsNextSecure3Param;
				case 255:
					return TSBDNSResourceType.dnsAll;

				default:
					return TSBDNSResourceType.dnsUnknownResource;
			}
		}

		/// <summary>
		/// Needs at least 16 bytes. It takes one 16-bit group per 2-byte step (i = 0, 2, …, 14) and
		/// prints each in uppercase hex without leading zeros, so 0x0DB8 prints as DB8. It never
		/// shortens zero runs to '::'.
		/// </summary>
		internal static String IPv6ToString(byte[] Buffer)
		{
			ushort v;
			System.Text.StringBuilder sb;
			String retval = "";

			sb = new System.Text.StringBuilder();
			try
			{
				int i = 0;
				do
				{
					v = SBUtils.__Global.SwapUInt16(Buffer, (uint)i);
					if (i > 0)
						sb.Append(':');
					sb.Append(v.ToString("X"));
					i += 2;
				} while (i != 16);
			}
			finally
			{
				retval = sb.ToString();
				sb = null;
			}

			return retval;
		}

		/// <summary>
		/// Joins labels with '.' and leaves Offset after the name's encoding here, either past the
		/// zero terminator or past a two-byte pointer. start is saved for the pointer check.
		/// Running out of buffer ends reading quietly and returns what was collected, which is
		/// empty if Offset begins at or past the end.
		/// </summary>
		internal static string ReadDomainName(byte[] Buffer, ref ushort Offset)
		{
			byte l;
			ushort ptr;
			ushort start = Offset;
			byte[] t = null;
			String retval;

			try
			{
				retval = "";

				l = 0;
				do
				{
					if (Offset >= ((Buffer != null) ? ((System.Array)Buffer).Length : 0))
						break;

					/* read label length plus two high bits responsible for pointers/compression */
					l = Buffer[Offset];
					Offset++;

					/* two highest bits: xxxx-xxxx: X - message compressed, Z - message not compressed (label) */
					if (l > 0x3F)
					{
						/* comression is used here, fetch the offset */
						ptr = (ushort)((l & 0x3F) << 8);

						/* read what's left */
						if (Offset >= ((Buffer != null) ? ((System.Array)Buffer).Length : 0))
							break;
						// Any length byte above 0x3F is read as a pointer made of 14 bits: its low
						// 6 bits, then the next byte. E.g. 0xC0 0x0C gives ((0xC0 & 0x3F) << 8) |
						// 0x0C = 12.
						ptr = (ushort)(ptr | Buffer[Offset]);
						Offset++;

						/* a pointer must refer to data located before the start of this name */
						if (ptr >= start)
							break;

						// Appends the pointed-to labels by reading recursively from ptr. Each
						// accepted pointer lies strictly before the start of its own name, so each
						// nested read starts earlier in the buffer and the chain must end. The
						// caller's Offset stays after the pointer bytes.
						if (retval.Length > 0) retval = retval + ".";
						retval = retval + ReadDomainName(Buffer, ref ptr);

						/* we don't adjust Offset because if only two bits are set, we'd loop infinitely */
						break;
					}
					else
					{
						if (l > 0)
						{
							/* read the label from the current buffer position */
							if (Offset >= ((Buffer != null) ? ((System.Array)Buffer).Length : 0))
								break;

							// Clips a truncated label to the bytes left, so Offset lands exactly
							// on the end and the next bounds check ends the loop.
							l = (byte)SBUtils.__Global.Min(l, (uint)(((Buffer != null) ? ((System.Array)Buffer).Length : 0) - Offset));

							SBUtils.__Global.SetLength(ref t, l);
							System.Buffer.BlockCopy(Buffer, (int)Offset, t, 0, l);

							if (retval.Length > 0) retval = retval + ".";
							retval = retval + SBUtils.__Global.StringOfBytes(t);

							/* Fix Address */
							Offset += l;
						}
					}
				} while (l != 0); /* a zero-length label terminator signals the end of the name */
			}
			finally
			{
				t = null;
			}

			return retval;
		}

		internal static void WriteDomainName(String Name, System.IO.Stream Stream)
		{
			byte[] t;

			try
			{
				t = SBUtils.__Global.BytesOfString(Name);

				byte l = 0;
				int x;
				int s = 0;

				int __stop2 = ((t != null) ? ((System.Array)t).Length : 0) - 1;
				for (x = 0; x <= __stop2; ++x)
				{
					/* if label separator is encountered, write the label out and reset label length */
					if (t[x] != (char)('.'))
					{
						l++;
					}
					else
					{
						if (l > 0)
							WriteLabel(Stream, l, t, s);
						l = 0;
						// s moves to the first byte after the dot, where the next label starts.
						s = x + 1;
					}
				}

				// The last label has no dot after it, so it is written here. Resetting l makes the
				// final call write only the zero terminator.
				if (l > 0)
				{
					WriteLabel(Stream, l, t, s);
					l = 0;
				}

				/* A zero-length label terminates the name */
				WriteLabel(Stream, l, t, s);
			}
			finally
			{
				t = null;
			}
		}

		/// <summary>
		/// With B = 0 only the length byte goes out, which is how the terminator is written.
		/// </summary>
		private static void WriteLabel(System.IO.Stream Stream, byte B, byte[] Buffer, int Start)
		{
			Stream.WriteByte(B);
			if (B > 0)
				Stream.Write(Buffer, Start, B);
		}

		/// <summary>
		/// Uses the same encoding as the stream overload but writes into Buffer at Index, which
		/// ends one past the terminator. This needs room for up to the name's byte length plus two.
		/// </summary>
		internal static void WriteDomainName(String Name, ref byte[] Buffer, ref int Index)
		{
			byte[] t;

			try
			{
				t = SBUtils.__Global.BytesOfString(Name);

				byte l = 0;

				int x;
				int s = 0;

				int __stop3 = ((t != null) ? ((System.Array)t).Length : 0) - 1;
				for (x = 0; x <= __stop3; ++x)
				{
					/* if label separator is encountered, write the label out and reset label length */
					if (t[x] != (char)('.'))
					{
						l++;
					}
					else
					{
						if (l > 0)
							WriteLabelToBuffer(Buffer, ref Index, l, t, s);
						l = 0;
						s = x + 1;
					}
				}

				if (l > 0)
				{
					WriteLabelToBuffer(Buffer, ref Index, l, t, s);
					l = 0;
				}

				/* A zero-length label terminates the name */
				WriteLabelToBuffer(Buffer, ref Index, l, t, s);
			}
			finally
			{
				t = null;
			}
		}

		/// <summary>
		/// Buffer is not resized, so writing past its end throws IndexOutOfRangeException or, from
		/// BlockCopy, ArgumentException.
		/// </summary>
		private static void WriteLabelToBuffer(byte[] Buffer, ref int Index, byte B, byte[] Data, int Start)
		{
			Buffer[Index] = B;
			Index = Index + 1;
			if (B > 0)
			{
				System.Buffer.BlockCopy(Data, Start, Buffer, Index, B);
				Index += B;
			}
		}

		/// <summary>
		/// Writes four bytes and advances Index by 4. A part count other than four, or a part
		/// Convert.ToByte rejects (e.g. '256'), throws 42816. If a later part fails, the earlier
		/// bytes are already written and Index is already advanced.
		/// </summary>
		internal static void WriteIPv4Address(string Address, ref byte[] Buffer, ref int Index)
		{
			string[] s;

			try
			{
				s = SBUtils.__Global.StringSplit(Address, '.', true);

				if (((s != null) ? ((System.Array)s).Length : 0) != 4)
					throw new EElDNSSECError(String.Format("Invalid IPv4 address: {0}", Address), 42816);

				int __stop4 = 3;
				int i;
				for (i = 0; i <= __stop4; ++i)
				{
					try
					{
						Buffer[Index] = (byte)(Convert.ToByte(s[i]));
					}
					catch
					{
						throw new EElDNSSECError(String.Format("Invalid IPv4 address: {0}", Address), 42816);
					}
					Index = Index + 1;
				}
			}
			finally
			{
				s = null;
			}
		}

		/// <summary>
		/// Exactly eight groups are required, so forms shortened with '::' fail with 42817. Each
		/// group is parsed as hex with surrounding spaces allowed, e.g. ' db8 ' gives 0x0DB8.
		/// </summary>
		internal static void WriteIPv6Address(string Address, ref byte[] Buffer, ref int Index)
		{
			string[] sa;

			try
			{
				sa = SBUtils.__Global.StringSplit(Address, ':', true);

				if (((sa != null) ? ((System.Array)sa).Length : 0) != 8)
					throw new EElDNSSECError(String.Format("Invalid IPv6 address or unsupported format: {0}", Address), 42817);

				int __stop5 = 7;
				int s;
				for (s = 0; s <= __stop5; ++s)
				{
					try
					{
						SBUtils.__Global.SwapUInt16(UInt16.Parse(sa[s], System.Globalization.NumberStyles.AllowLeadingWhite |
														System.Globalization.NumberStyles.AllowTrailingWhite |
														System.Globalization.NumberStyles.AllowHexSpecifier), ref Buffer, ref Index);
					}
					catch
					{
						throw new EElDNSSECError(String.Format("Invalid IPv6 address or unsupported format: {0}", Address), 42817);
					}
				}

			}
			finally
			{
				sa = null;
			}
		}

		/// <summary>
		/// Writes a length byte, then the bytes, advancing Index by length + 1. When BytesOfString
		/// yields no bytes, only the length byte 0 is written.
		/// </summary>
		internal static void WriteString(String Str, ref byte[] Buffer, ref int Index)
		{
			int l;
			byte[] t;

			try
			{
				t = SBUtils.__Global.BytesOfString(Str);

				l = ((t != null) ? ((System.Array)t).Length : 0);
				Buffer[Index] = (byte)(l);
				Index = Index + 1;
				if (l > 0)
				{
					System.Buffer.BlockCopy(t, 0, Buffer, Index, l);
					Index += l;
				}
			}
			finally
			{
				t = null;
			}
		}

		/// <summary>
		/// dnsInvalidVersion and dnsSignatureFailure share 16, so RCodeToResponseCode needs its
		/// flag to tell them apart.
		/// </summary>
		internal static ushort ResponseCodeToRCode(TSBDNSResponseCode ACode)
		{
			switch (ACode)
			{
				case TSBDNSResponseCode.dnsNoError:
					return 0;
				case TSBDNSResponseCode.dnsInvalidRequest:
					return 1;
				case TSBDNSResponseCode.dnsServerError:
					return 2;
				case TSBDNSResponseCode.dnsNameError:
					return 3;
				case TSBDNSResponseCode.dnsNotImplemented:
					return 4;
				case TSBDNSResponseCode.dnsQueryRefused:
					return 5;
				case TSBDNSResponseCode.dnsNameExists:
					return 6;
				case TSBDNSResponseCode.dnsRRSetExists:
					return 7;
				case TSBDNSResponseCode.dnsRRSetNotExists:
					return 8;
				case TSBDNSResponseCode.dnsNotAuthoritative:
					return 9;
				case TSBDNSResponseCode.dnsNotInZone:
					return 10;
				case TSBDNSResponseCode.dnsInvalidVersion:
				case TSBDNSResponseCode.dnsSignatureFailure:
					return 16;
				case TSBDNSResponseCode.dnsKeyNotRecognized:
					return 17;
				case TSBDNSResponseCode.dnsSignatureTimeout:
					return 18;
				case TSBDNSResponseCode.dnsInvalidKeyMode:
					return 19;
				case TSBDNSResponseCode.dnsDuplicateKeyName:
					return 20;
				case TSBDNSResponseCode.dnsAlgorithmNotSupported:
					return 21;
				case TSBDNSResponseCode.dnsBadTruncation:
					return 22;

				default:
					throw new EElDNSSECError("Invalid response code", 42804);
			}
		}

		internal static TSBDNSResponseCode RCodeToResponseCode(UInt16 ACode, bool UsedInExtensions = true)
		{
			TSBDNSResponseCode retval;

			switch (ACode)
			{
				case 0:
					retval = TSBDNSResponseCode.dnsNoError;
					break;
				case 1:
					retval = TSBDNSResponseCode.dnsInvalidRequest;
					break;
				case 2:
					retval = TSBDNSResponseCode.dnsServerError;
					break;
				case 3:
					retval = TSBDNSResponseCode.dnsNameError;
					break;
				case 4:
					retval = TSBDNSResponseCode.dnsNotImplemented;
					break;
				case 5:
					retval = TSBDNSResponseCode.dnsQueryRefused;
					break;
				case 6:
					retval = TSBDNSResponseCode.dnsNameExists;
					break;
				case 7:
					retval = TSBDNSResponseCode.dnsRRSetExists;
					break;
				case 8:
					retval = TSBDNSResponseCode.dnsRRSetNotExists;
					break;
				case 9:
					retval = TSBDNSResponseCode.dnsNotAuthoritative;
					break;
				case 10:
					retval = TSBDNSResponseCode.dnsNotInZone;
					break;
				// With UsedInExtensions true (the default), 16 reads as dnsInvalidVersion;
				// otherwise it reads as dnsSignatureFailure.
				case 16:
					if (UsedInExtensions)
						retval = TSBDNSResponseCode.dnsInvalidVersion;
					else
						retval = TSBDNSResponseCode.dnsSignatureFailure;
					break;
				case 17:
					retval = TSBDNSResponseCode.dnsKeyNotRecognized;
					break;
				case 18:
					retval = TSBDNSResponseCode.dnsSignatureTimeout;
					break;
				case 19:
					retval = TSBDNSResponseCode.dnsInvalidKeyMode;
					break;
				case 20:
					retval = TSBDNSResponseCode.dnsDuplicateKeyName;
					break;
				case 21:
					retval = TSBDNSResponseCode.dnsAlgorithmNotSupported;
					break;
				case 22:
					retval = TSBDNSResponseCode.dnsBadTruncation;
					break;
				default:
					// 0xF01 to 0xFFF (3841 to 4095) map to dnsPrivate. Any other unlisted code,
					// e.g. 11, maps to dnsUnknownResponse, so this direction never throws.
					if (ACode >= 0xF01 && ACode <= 0xFFF)
						retval = TSBDNSResponseCode.dnsPrivate;
					else
						retval = TSBDNSResponseCode.dnsUnknownResponse;
					break;
			}

			return retval;
		}

		/// <summary>
		/// Opcode 3 has no enum value here. OpCodeToOperationCode maps 3, and anything above 5, to
		/// dnsUnknownOperation.
		/// </summary>
		internal static byte OperationCodeToOpCode(TSBDNSOperationCode ACode)
		{
			switch (ACode)
			{
				case TSBDNSOperationCode.dnsStandardQuery:
					return 0;
				case TSBDNSOperationCode.dnsInverseQuery:
					return 1;
				case TSBDNSOperationCode.dnsStatusRequest:
					return 2;
				case TSBDNSOperationCode.dnsNotification:
					return 4;
				case TSBDNSOperationCode.dnsUpdate:
					return 5;

				default:
					throw new EElDNSSECError("Invalid operation code", 42803);
			}
		}

		internal static TSBDNSOperationCode OpCodeToOperationCode(byte ACode)
		{
			switch (ACode)
			{
				case 0:
					return TSBDNSOperationCode.dnsStandardQuery;
				case 1:
					return TSBDNSOperationCode.dnsInverseQuery;
				case 2:
					return TSBDNSOperationCode.dnsStatusRequest;
				case 4:
					return TSBDNSOperationCode.dnsNotification;
				case 5:
					return TSBDNSOperationCode.dnsUpdate;

				default:
					return TSBDNSOperationCode.dnsUnknownOperation;
			}
		}

		/// <summary>
		/// E.g. on a 12-byte buffer, Offset 11 passes and 12 throws. A null Buffer counts as length
		/// 0, so any offset fails for it.
		/// </summary>
		internal static void CheckBufferBounds(byte[] Buffer, ushort Offset)
		{
			if (Offset >= ((Buffer != null) ? ((System.Array)Buffer).Length : 0))
				throw new EElDNSSECError(String.Format("Out of buffer. Offset: {0}. Buffer size: {1}", Offset, ((Buffer != null) ? ((System.Array)Buffer).Length : 0)), 42800);
		}

		internal static bool IsSubdomain(string Subdomain, string Domain)
		{
			bool retval;
			int ofs;

			ofs = (Subdomain != null ? Subdomain.Length : 0) - (Domain != null ? Domain.Length : 0);
			retval = ofs >= 0;
			if (!retval)
				return retval;

			retval = string.Compare(Domain, 0, Subdomain, ofs, (Domain != null ? Domain.Length : 0), true) == 0;
			if (!retval)
				return retval;

			if (ofs > 0 && (Domain != null ? Domain.Length : 0) > 0)
				retval = Subdomain[ofs - 1] == '.';

			return retval;
		}

		/// <summary>
		/// Counts dots plus one, minus one for a leading '*'. So '*.example.com' gives 2,
		/// 'example.com.' gives 3 and an empty name gives 0.
		/// </summary>
		internal static int LabelCount(String Domain)
		{
			int i;
			int retval = 0;

			if ((Domain != null ? Domain.Length : 0) == 0)
				return retval;

			i = -1;
			do
			{
				i = Domain.IndexOf(".", i + 1);
				retval++;
			} while (i >= 0);

			if (Domain[0] == (char)('*')) retval--;

			return retval;
		}

		/// <summary>
		/// Scans backward to the Count-th dot from the right. For 'a.b.example.com' with Count 2,
		/// it passes the dots before 'com' and 'example' and returns 'example.com'. With fewer dots
		/// than Count, or a negative Count, it returns the whole Domain.
		/// </summary>
		internal static string ExtractLabels(string Domain, int Count)
		{
			int i;
			String retval;

			if ((Domain != null ? Domain.Length : 0) == 0 || (Count == 0))
			{
				retval = SBUtils.__Global.EmptyString;
				return retval;
			}

			for (i = (Domain != null ? Domain.Length : 0) - 1; i >= 0; i--)
			{
				if (Domain[i] == (char)('.'))
				{
					Count--;
					if (Count == 0)
					{
						retval = Domain.Substring(i + 1);
						return retval;
					}
				}
			}

			return Domain;
		}

		private static string ExtractLastLabel(string Name, ref int Index)
		{
			int i = Index;
			while (true)
			{
				if (!(i >= 0 && (Name[i] != (char)('.'))))
					break;
				i--;
			}

			string t;
			if (i < 0)
				if (Index < 0)
					t = SBUtils.__Global.EmptyString;
				else
					t = Name.Substring(0, Index + 1);
			else
				t = Name.Substring(i + 1, Index - i);
			Index = i - 1;

			return t;
		}

		/// <summary>
		/// Compares labels from the right, ignoring case, and stops at the first difference. An
		/// empty name sorts first. If every compared label matches, the name that runs out first
		/// sorts first: 'example.com' against 'a.example.com' matches 'com' and 'example', then
		/// Name1 is exhausted, so the result is -1.
		/// </summary>
		internal static int CompareDomainNames(String Name1, String Name2)
		{
			int i1;
			int i2;
			String lbl1;
			String lbl2;
			int retval;

			if (SBUtils.__Global.SameText(Name1, Name2)) retval = 0;
			else
			{
				i1 = (Name1 != null ? Name1.Length : 0) - 1;
				i2 = (Name2 != null ? Name2.Length : 0) - 1;

				if (i1 < 0)
					retval = -1;
				else if (i2 < 0) retval = 1;
				else
				{

					do
					{
						lbl1 = ExtractLastLabel(Name1, ref i1);
						lbl2 = ExtractLastLabel(Name2, ref i2);
						retval = string.Compare(lbl1, lbl2, true);
					} while (!(retval != 0 || (i1 < 0) || (i2 < 0)));
				}

				if (retval == 0 && (i1 < 0) && (i2 >= 0)) retval = -1;
				else if (retval == 0 && (i2 < 0) && (i1 >= 0)) retval = 1;
			}

			return retval;
		}

		#endregion
	}

	public class Unit : __Global
	{
	}

	/* TElDNSSECError */
	/// <summary>
	/// Indicates request status and errors.
	/// </summary>
	public class EElDNSSECError : SBUtils.ESecureBlackboxError
	{
		public EElDNSSECError(string Message) : base(Message)
		{
		}

		public EElDNSSECError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		public EElDNSSECError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message,
																											Code,
																											InsertCodeToErrorMessage,
																											Fake)
		{
		}
	}

	/* class TElDNSSECTimeoutError */
	/// <summary>
	/// Signifies that timeout has occured while resolving a host name.
	/// </summary>
	public class EElDNSSECTimeoutError : EElDNSSECError
	{
		/// <summary>
		/// Every instance carries this fixed message and code 42833.
		/// </summary>
		public EElDNSSECTimeoutError() : base("Timeout occured while resolving a host name", 42833)
		{
		}
	}

	/* class TElDNSSECSecurityFailureError */
	/// <summary>
	/// Signifies that security failure while resolving a host name (one of the records obtained was BOGUS or had an invalid RRSIG).
	/// </summary>
	public partial class EElDNSSECSecurityFailureError : EElDNSSECError
	{
		protected byte FStatus;

		/// <summary>
		/// holds security information about DNS query (sequence of records) status: bogus, insecure, secure, or indeterminate.
		/// </summary>
		public byte Status
		{
			get => FStatus;
		}

		private static readonly string[] StatusNames = new string[]{"INSECURE", "INDETERMINATE", String.Empty, "BOGUS", String.Empty,
																									String.Empty,
																									String.Empty,
																									"SECURE"};
	}
}
