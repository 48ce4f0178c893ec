/*
 * Maps between status bytes and verification codes, merges two statuses, and computes NSEC3 name
 * hashes as raw bytes or Base32 text. The NSEC3 searches use these helpers. FindCoveringNSEC3
 * hashes a name with each SHA-1 record's parameters and tests whether the record's owner to
 * next-owner range spans it. FindClosestEncloser shortens a name one label at a time until an
 * NSEC3 owner matches its hash exactly, and keeps the index of a covering record for the next
 * closer name. Temporary TElNSEC3Hash objects are freed in finally blocks.
 */
using System;
using SBDNSSECUtils;

namespace SBDNSSEC
{
	/// <summary>
	/// This namespace provides some supplementary functions for internal use by different
	/// components/classes.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public unsafe class __Global
	{
        /// <summary>
        /// This is the inverse of StatusToVCode: 0 maps to 8, and the three listed codes map to 1,
        /// 2 and 4. Any other code throws EElDNSSECError.
        /// </summary>
        internal static byte VCodeToStatus(int ACode) 
        {
            switch (ACode) 
            {
                case 0:
                    return 8;
                case 42780:
                    return 1;
                case 42781:
                    return 2;
                case 42782:
                    return 4;
                default:
                    throw new EElDNSSECError(string.Format("Invalid verification code: {0}", (object)ACode));        
            }
        }

        internal static int /* Integer */ StatusToVCode(byte Status) 
		{
			switch (Status) 
			{
				case 1: return 42780;
				case 2: return 42781;
				case 4: return 42782;
				case 8: return 0;
				default:
                    throw new EElDNSSECError(string.Format("Invalid security status: {0}", (object)Status));
			}
		}

		/// <summary>
		/// Returns the dominant status, with 4 taking precedence over 1 and 1 over 2. The result is
		/// 8 only when neither input is 4, 1 or 2. For example, (2, 1) gives 1 and (8, 4) gives 4.
		/// </summary>
		internal static byte /* SecurityStatus */ MuxStatus(byte Status1, byte Status2) 
		{
			if (Status1 == 4 || Status2 == 4)
				return 4;
			else if (Status1 == 1 || Status2 == 1)
				return 1;
			else if (Status1 == 2 || Status2 == 2)
				return 2;
			else 
				return 8;
		}

		internal static string NSEC3HashToString(byte[] Value, bool UseLowerCase = true) 
		{
			string Result;

			// The hash bytes are Base32-encoded, and the text is lowercased unless UseLowerCase is
			// false.
			Result = SBUtils.__Global.StringOfBytes(SBEncoding.__Global.Base32EncodeBuffer(Value, true));
			if (UseLowerCase)
				Result = Result.ToLower();

			return Result;
		}

		internal static string NSEC3HashToDomainName(byte[] Value, string ZoneName, bool UseLowerCase = true) 
		{
			string Result;

			Result = NSEC3HashToString(Value, UseLowerCase);
			if ((ZoneName != null ? ZoneName.Length : 0) > 0)
				Result = Result + "." + ZoneName;

			return Result;
		}

        internal static byte[] HashNSEC3ToBuffer(string Name, byte[] Salt, int Iterations) 
		{
			byte[] Result = null;
			int Digits, SaltLen, i;
			SBSHA.TSHA1Context Context = new SBSHA.TSHA1Context();
			SBUtils.TMessageDigest160 Digest;

			// The buffer size is the name length plus one, plus one more for a non-empty name, so
			// "a.b" gives 5 bytes. WriteDomainName fills it from offset 0 with the lowercased
			// name.
			Digits = (Name != null ? Name.Length : 0) + 1;
			if (Digits > 1)
				++Digits;
			SBUtils.__Global.SetLength(ref Result, Digits);
			i = 0;
			SBDNSSECUtils.__Global.WriteDomainName(Name.ToLower(), ref Result, ref i);
			SaltLen = (Salt != null ? Salt.Length : 0);
			// The loop runs Iterations + 1 rounds. The first round hashes the encoded name and
			// then the salt; each later round hashes the previous digest and then the salt. With
			// Iterations = 0, exactly one SHA-1 is computed.
			for (i = 0; i <= Iterations; ++i) 
			{
				SBSHA.__Global.InitializeSHA1(ref Context);
				if (Digits > 0)
					SBSHA.__Global.HashSHA1(ref Context, Result, 0, (uint)Digits);
				if (SaltLen > 0)
					SBSHA.__Global.HashSHA1(ref Context, Salt, 0, (uint)SaltLen);

				Digest = SBSHA.__Global.FinalizeSHA1(ref Context);
                Result = SBUtils.__Global.DigestToByteArray160(Digest);
				// Digits is reset to the digest length so that the next round hashes the whole
				// previous digest.
				Digits = (Result != null ? Result.Length : 0);
			}

			return Result;
		}

		internal static string HashNSEC3ToString(string Name, byte[] Salt, int Iterations, bool UseLowerCase = true) 
		{
			return NSEC3HashToString(HashNSEC3ToBuffer(Name, Salt, Iterations), UseLowerCase);
		}

		internal static void GetSystemNameServers(SBStringList.TElStringList Servers, bool UseIPv6) 
		{
		}

		/// <summary>
		/// Returns the index of the first SHA-1 (algorithm 1) NSEC3 record whose owner sorts before
		/// the hashed name and whose next owner sorts after it. The range also counts as covering
		/// when the next owner wraps around to the start of the hash chain. Returns a negative index if no
		/// record covers the name.
		/// </summary>
		internal static int /* Integer */ FindCoveringNSEC3(SBDNSSECTypes.TElDNSResourceRecordSet RRset, TElNSEC3Hash Name, TElNSEC3Hash Zone) 
		{
			SBDNSSECTypes.TElDNSNextSecure3Record Record;
			int RecIndex;
			string NextNSEC3;

			RecIndex = RRset.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, 0);
			while (RecIndex >= 0) 
			{
				Record = RRset[RecIndex] as SBDNSSECTypes.TElDNSNextSecure3Record;
				if (Record.Algorithm == 1) 
				{
					// This runs with this record's salt and iteration count before Name.Domain is
					// compared against the record.
					Name.Validate(Record.Salt, Record.Iterations);
                    NextNSEC3 = NSEC3HashToDomainName(Record.NextOwnerName, Zone.Name);
					if (SBDNSSECUtils.__Global.CompareDomainNames(Record.Name, Name.Domain) < 0)  //We do not care about case becase all hashes are in lower case 
					{
						// When the owner sorts before the name, the record covers it if the next
						// owner sorts after the name or if the record wraps (next owner not after
						// owner). For example, owner "b", next "d" and name "c" match.
						if (SBDNSSECUtils.__Global.CompareDomainNames(NextNSEC3, Record.Name) <= 0 || SBDNSSECUtils.__Global.CompareDomainNames(Name.Domain, NextNSEC3) < 0)
							return RecIndex;
					}
					else if (SBDNSSECUtils.__Global.CompareDomainNames(NextNSEC3, Record.Name) <= 0 && SBDNSSECUtils.__Global.CompareDomainNames(Name.Domain, NextNSEC3) < 0)
						return RecIndex;
				}
				RecIndex = RRset.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, RecIndex + 1);
			}
			// This is reached only after FindAny reports no further NSEC3 record, so its negative
			// result is passed on.
			return RecIndex;
		}

        internal static int /* Integer */ FindCoveringNSEC3(SBDNSSECTypes.TElDNSResourceRecordSet RRset, string Name, TElNSEC3Hash Zone) 
		{
			// Name is hashed with the zone's salt and iterations, and the temporary hash is freed
			// even if the search throws.
			TElNSEC3Hash NSEC3Hash = new TElNSEC3Hash(Name, Zone.Name, Zone.Salt, Zone.Iterations);
			try 
			{
				return FindCoveringNSEC3(RRset, NSEC3Hash, Zone);
			}
			finally 
			{
				object TempObj = NSEC3Hash;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				NSEC3Hash = TempObj as TElNSEC3Hash;
			}
		}

		internal static bool /* Boolean */ FindClosestEncloser(SBDNSSECTypes.TElDNSResourceRecordSet RRset, TElNSEC3Hash Zone, string /* TSBString */ Name, out string /* TSBString */ ClosestEncloser, out int /* Integer */ ClosestEncloserIndex, out int /* Integer */ NextCloserIndex) 
		{
			bool Result = false;
			int Labels;
			bool NCECovered;
			TElNSEC3Hash NSEC3Hash;
			int NCERecIndex;

			NextCloserIndex = 0;
			ClosestEncloserIndex = -1;

			// Each pass strips one leftmost label and reuses the same hash object by resetting its
			// Name.
			Labels = SBDNSSECUtils.__Global.LabelCount(Name);
			NCECovered = false;
			ClosestEncloser = Name;
			NSEC3Hash = new TElNSEC3Hash(Name, Zone.Name, Zone.Salt, Zone.Iterations);
			try 
			{
				while (true) 
				{
					ClosestEncloserIndex = RRset.Find(NSEC3Hash.Domain, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, 0);
					// This skips exact-match records whose algorithm is not 1.
					while (ClosestEncloserIndex >= 0 && !(((RRset[ClosestEncloserIndex]) as SBDNSSECTypes.TElDNSNextSecure3Record).Algorithm == 1))
						ClosestEncloserIndex = RRset.Find(NSEC3Hash.Domain, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, ClosestEncloserIndex + 1);

					// NCECovered is cleared only at levels without an exact match. At the matching
					// level it therefore reflects a covering record found there or at the level
					// one label longer.
					if (ClosestEncloserIndex < 0)
						NCECovered = false;

					NCERecIndex = FindCoveringNSEC3(RRset, NSEC3Hash, Zone);
					if (NCERecIndex >= 0) 
					{
						NextCloserIndex = NCERecIndex;
						NCECovered = true;
					}

					if (ClosestEncloserIndex >= 0)  //The closest encloser found
					{
						// An exact match without a covering record for the next closer name is
						// rejected, and both indices become -1.
						if (!NCECovered) 
						{
							ClosestEncloserIndex = -1;	/* Invalid positive response */
							NextCloserIndex = -1;
						}
						break;
					} 
					else if (SBUtils.__Global.SameText(ClosestEncloser, Zone.Name))
						break;  //Empty non-terminal found

					--Labels;
					ClosestEncloser = SBDNSSECUtils.__Global.ExtractLabels(ClosestEncloser, Labels);
					NSEC3Hash.Name = ClosestEncloser;
				}
			}
			finally 
			{
				// Result is true only when both indices are valid, so reaching the zone apex
				// without a match yields false.
				Result = ClosestEncloserIndex >= 0 && NextCloserIndex >= 0;
				object TempObj = NSEC3Hash;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				NSEC3Hash = (TempObj) as TElNSEC3Hash;
			}

			return Result;
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
