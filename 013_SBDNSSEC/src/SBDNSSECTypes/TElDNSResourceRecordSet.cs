/*
 * Keeps an ordered list of DNS resource records and checks DNSSEC signatures over them. Records
 * enter through Add, AddCopy, Insert or Assign, and the overloads that take a type build the
 * concrete record class with CreateResourceByType. The Find methods scan forward from a start
 * index and return the first matching position or -1. Verify gathers the records a signature
 * covers, prepares and sorts them in a temporary set, and writes the signature and those records
 * into one stream. It then hands that stream to VerifyDSA or VerifyRSA. FOwnRecords decides
 * whether Delete frees a removed record.
 */
using System;
using System.Collections;
using System.IO;
using SBUtils;
using SBDNSSECUtils;

namespace SBDNSSECTypes
{
public class TElDNSResourceRecordSet 
{
	protected internal System.Collections.ArrayList FList;
	
	/// <summary>
	/// When true, Delete frees the removed record and Clear nulls each slot. Verify's temporary set
	/// turns it off.
	/// </summary>
	protected internal bool FOwnRecords;

	/// <summary>
	/// Maps each listed type to its record class and any other type to the plain
	/// TElDNSResourceRecord. The type is assigned afterwards, so even the fallback record keeps the
	/// requested type.
	/// </summary>
	protected virtual TElDNSResourceRecord CreateResourceByType(TSBDNSResourceType ResourceType)
	{
		TElDNSResourceRecord result;
		switch (ResourceType)
		{
			case TSBDNSResourceType.dnsIPv4Address:
				result = new TElDNSIPv4AddressRecord();
				break;
			case TSBDNSResourceType.dnsNameServer:
				result = new TElDNSNameServerRecord();
				break;
			case TSBDNSResourceType.dnsCanonicalName:
				result = new TElDNSCanonicalNameRecord();
				break;
			case TSBDNSResourceType.dnsStartOfAuthority:
				result = new TElDNSStartOfAuthorityRecord();
				break;
			case TSBDNSResourceType.dnsWellKnownService:
				result = new TElDNSWellKnownServiceRecord();
				break;
			case TSBDNSResourceType.dnsDomainNamePointer:
				result = new TElDNSDomainNamePointerRecord();
				break;
			case TSBDNSResourceType.dnsHostInfo:
				result = new TElDNSHostInfoRecord();
				break;
			case TSBDNSResourceType.dnsMailInfo:
				result = new TElDNSMailInfoRecord();
				break;
			case TSBDNSResourceType.dnsMailExchange:
				result = new TElDNSMailExchangeRecord();
				break;
			case TSBDNSResourceType.dnsTextStrings:
				result = new TElDNSTextStringsRecord();
				break;
			case TSBDNSResourceType.dnsIPv6Address:
				result = new TElDNSIPv6AddressRecord();
				break;
			case TSBDNSResourceType.dnsServiceLocation:
				result = new TElDNSServiceLocationRecord();
				break;
			case TSBDNSResourceType.dnsExtensions:
				result = new TElDNSExtensionsRecord();
				break;
			case TSBDNSResourceType.dnsDelegationSigner:
				result = new TElDNSDelegationSignerRecord();
				break;
			case TSBDNSResourceType.dnsSignature:
				result = new TElDNSSignatureRecord();
				break;
			case TSBDNSResourceType.dnsNextSecure:
				result = new TElDNSNextSecureRecord();
				break;
			case TSBDNSResourceType.dnsPublicKey:
				result = new TElDNSPublicKeyRecord();
				break;
			case TSBDNSResourceType.dnsNextSecure3:
				result = new TElDNSNextSecure3Record();
				break;
			case TSBDNSResourceType.dnsNextSecure3Param:
				result = new TElDNSNextSecure3ParamRecord();
				break;
			default:
				result = new TElDNSResourceRecord();
				break;
		}
		result.ResourceType = ResourceType;
		return result;
	}

	protected internal int GetCount() 
	{
		return FList.Count;
	}

	protected internal TElDNSResourceRecord GetItem(int Index) 
	{
		return FList[Index] as TElDNSResourceRecord;
	}

	/// <summary>
	/// Both tables turn the value returned by VerifyDetached, used as an index from 0 to 3, into
	/// this class's result codes. An index outside that range throws, and the enclosing catch turns
	/// that into 42777.
	/// </summary>
	private static readonly  int[] kp = new int[4] {0, 42776, 42775, 42777};
	private static readonly  int[] kq = new int[4] {0, 42776, 42775, 42777};
	protected  int VerifyDSA(System.IO.Stream Data, TElDNSSignatureRecord Signature, TElDNSPublicKeyRecord Key)
	{
		int result;
		SBPublicKeyCrypto.TElDSAKeyMaterial Mat = new SBPublicKeyCrypto.TElDSAKeyMaterial();
		try
		{
			try
			{
				// The key starts with a size byte T. A value above 8 is rejected with 42775 before
				// any parsing.
				int T = Key.PublicKey[0];
				if (T > 8)
				{
					result = 42775;
					return result;
				}
				byte[] P = null;
				SBUtils.__Global.SetLength(ref P, 20);
				// Each of the three large blocks is 64 + 8·T bytes, so T = 0 gives 64 and T = 8
				// gives 128. The key is read as the T byte, then a 20-byte block, then three such
				// blocks, so T = 1 needs 1 + 20 + 3·72 = 237 bytes.
				T = 64 + T * 8;
				byte[] G = null;
				SBUtils.__Global.SetLength(ref G, T);
				byte[] Q = null;
				SBUtils.__Global.SetLength(ref Q, T);
				byte[] Y = null;
				SBUtils.__Global.SetLength(ref Y, T);
				Buffer.BlockCopy(Key.PublicKey, 1, P, 0, 20);
				int OfsInKey = 21;
				Buffer.BlockCopy(Key.PublicKey, OfsInKey, G, 0, T);
				OfsInKey += T;
				Buffer.BlockCopy(Key.PublicKey, OfsInKey, Q, 0, T);
				OfsInKey += T;
				Buffer.BlockCopy(Key.PublicKey, OfsInKey, Y, 0, T);
				Mat.ImportPublicKey(G, 0, T, P, 0, 20, Q, 0, T, Y, 0, T);
			}
			catch
			{
				result = 42775;
				return result;
			}
			SBPublicKeyCrypto.TElDSAPublicKeyCrypto Verifier = new SBPublicKeyCrypto.TElDSAPublicKeyCrypto(5, null);
			try
			{
				Verifier.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				Verifier.KeyMaterial = Mat;
				try
				{
					System.IO.Stream Sgn = new MemoryStream();
					try
					{
						Sgn.Write(Signature.Signature, 0, Signature.Signature.Length);
						// Rewinding after Write is needed so the verifier reads from the first
						// signature byte rather than from the end of the stream.
						Sgn.Position = 0;
						result = kp[(int)Verifier.VerifyDetached(Data, Sgn, 0, 0)];
					}
					finally
					{
						{
							object __tempObject0 = Sgn;
							SBUtils.__Global.FreeAndNil(ref __tempObject0);
							Sgn = __tempObject0 as System.IO.Stream;
						}
					}
				}
				catch
				{
					result = 42777;
					return result;
				}
			}
			finally
			{
				{
					object __tempObject1 = Verifier;
					SBUtils.__Global.FreeAndNil(ref __tempObject1);
					Verifier = __tempObject1 as SBPublicKeyCrypto.TElDSAPublicKeyCrypto;
				}
			}
		}
		finally
		{
			{
				object __tempObject2 = Mat;
				SBUtils.__Global.FreeAndNil(ref __tempObject2);
				Mat = __tempObject2 as SBPublicKeyCrypto.TElDSAKeyMaterial;
			}
		}
		return result;
	}

	protected  int VerifyRSA(System.IO.Stream Data, TElDNSSignatureRecord Signature, TElDNSPublicKeyRecord Key)
	{
		int result;
		SBPublicKeyCrypto.TElRSAKeyMaterial Mat = new SBPublicKeyCrypto.TElRSAKeyMaterial();
		try
		{
			try
			{
				// A non-zero first byte is the length W of the block that follows it. A zero first
				// byte means W comes from bytes 1 and 2 through SwapUInt16, and the block starts
				// at offset 3. The bytes after that block form the other LoadPublic input. For
				// example, a first byte of 3 gives bytes 1 to 3 as the W block and the remainder
				// from offset 4.
				if (Key.PublicKey[0] == 0)
				{
					ushort W = System.Convert.ToUInt16(SBUtils.__Global.SwapUInt16(Key.PublicKey, 1));
					Mat.LoadPublic(Key.PublicKey, W + 3, Key.PublicKey.Length - W - 3, Key.PublicKey, 3, W);
				}
				else
				{
					ushort W = System.Convert.ToUInt16(Key.PublicKey[0]);
					Mat.LoadPublic(Key.PublicKey, W + 1, Key.PublicKey.Length - W - 1, Key.PublicKey, 1, W);
				}
			}
			catch
			{
				result = 42775;
				return result;
			}
			int Mode;
			// Maps the signature's algorithm number to the verifier mode: 1 → 2, 5 and 7 → 3, 8 →
			// 8, 10 → 10. Any other number returns 42773 before a verifier is built, and the outer
			// finally still frees the key material.
			switch (Signature.Algorithm)
			{
				case 1: 
					Mode = 2;
					break;
				case 5: case 7: 
					Mode = 3;
					break;
				case 8: 
					Mode = 8;
					break;
				case 10: 
					Mode = 10;
					break;
				default: 
					result = 42773;
					return result;
			}
			SBPublicKeyCrypto.TElRSAPublicKeyCrypto Verifier = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(Mode, null);
			try
			{
				Verifier.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				Verifier.KeyMaterial = Mat;
				try
				{
					System.IO.Stream Sgn = new MemoryStream();
					try
					{
						Sgn.Write(Signature.Signature, 0, Signature.Signature.Length);
						Sgn.Position = 0;
						result = kq[(int)Verifier.VerifyDetached(Data, Sgn, 0, 0)];
					}
					finally
					{
						{
							object __tempObject0 = Sgn;
							SBUtils.__Global.FreeAndNil(ref __tempObject0);
							Sgn = __tempObject0 as System.IO.Stream;
						}
					}
				}
				catch
				{
					result = 42777;
					return result;
				}
			}
			finally
			{
				{
					object __tempObject1 = Verifier;
					SBUtils.__Global.FreeAndNil(ref __tempObject1);
					Verifier = __tempObject1 as SBPublicKeyCrypto.TElRSAPublicKeyCrypto;
				}
			}
		}
		finally
		{
			{
				object __tempObject2 = Mat;
				SBUtils.__Global.FreeAndNil(ref __tempObject2);
				Mat = __tempObject2 as SBPublicKeyCrypto.TElRSAKeyMaterial;
			}
		}
		return result;
	}

	/// <summary>
	/// New sets start empty and own their records.
	/// </summary>
	public TElDNSResourceRecordSet()
		: base()
	{
		FList = new System.Collections.ArrayList();
		FOwnRecords = true;
	}

	/// <summary>
	/// Returns the new record so the caller can fill it in. The list holds that same object.
	/// </summary>
	public TElDNSResourceRecord Add(TSBDNSResourceType ResourceType)
	{
		TElDNSResourceRecord result = CreateResourceByType(ResourceType);
		FList.Add(result);
		return result;
	}

	/// <summary>
	/// Stores the given object itself, not a copy, and returns its index. AddCopy stores a fresh
	/// copy instead.
	/// </summary>
	public int Add(TElDNSResourceRecord ResourceRecord)
	{
		int result = FList.Add(ResourceRecord);
		return result;
	}

	public int AddCopy(TElDNSResourceRecord ResourceRecord)
	{
		int result = 0;
		TElDNSResourceRecord Rec = CreateResourceByType(ResourceRecord.ResourceType);
		Rec.Assign(ResourceRecord);
		result = FList.Add(Rec);
		return result;
	}

	/// <summary>
	/// Clears first, then rebuilds each record with the class for its type and copies its contents,
	/// so the two sets share no record objects.
	/// </summary>
	public virtual void Assign(TElDNSResourceRecordSet Source)
	{
		Clear();
		int Index;
		int stop0 = Source.Count - 1;
		Index = 0;
		if (Index <= stop0)
			do
			{
				Add(Source[Index].ResourceType).Assign(Source[Index]);
				Index++;
			}
			while (Index != stop0 + 1);
	}

	/// <summary>
	/// With ownership on, slots are set to null from the last index down before the list is
	/// emptied. With ownership off, the list is just emptied. An empty list is left untouched.
	/// </summary>
	public void Clear()
	{
		if (FList.Count > 0)
		{
			if (FOwnRecords)
			{
				int I;
				int stop1 = 0;
				I = FList.Count - 1;
				if (I >= stop1)
					do
					{
						if (FList[I] != null)
							FList[I] = null;
						I--;
					}
					while (I != stop1 - 1);
			}
			FList.Clear();
		}
	}

	/// <summary>
	/// The record is fetched and taken out before it is freed, and it is freed only when the set
	/// owns its records. An Index outside the list throws from GetItem before anything changes.
	/// </summary>
	public void Delete(int Index)
	{
		TElDNSResourceRecord Rec = GetItem(Index);
		FList.RemoveAt(Index);
		if (FOwnRecords)
		{
			{
				object __tempObject0 = Rec;
				SBUtils.__Global.FreeAndNil(ref __tempObject0);
				Rec = __tempObject0 as TElDNSResourceRecord;
			}
		}
	}

	/// <summary>
	/// Matches the type exactly and the owner name case-insensitively through SameText. A Start at
	/// or past Count returns -1 at once. Passing the returned index + 1 as Start continues to the
	/// next match.
	/// </summary>
	public int Find(string Criteria, TSBDNSResourceType ResourceType, int Start)
	{
		int Index = -1;
		if (Start >= FList.Count)
			return Index;
		int stop0 = FList.Count - 1;
		Index = Start;
		if (Index <= stop0)
			do
			{
				if ((FList[Index] as TElDNSResourceRecord).ResourceType == ResourceType ? SBUtils.__Global.SameText((FList[Index] as TElDNSResourceRecord).Name, Criteria) : false)
				{
					return Index;
				}
				Index++;
			}
			while (Index != stop0 + 1);
		return -1;
	}

	/// <summary>
	/// Same scan as Find but ignores the owner name.
	/// </summary>
	public int FindAny(TSBDNSResourceType ResourceType, int Start)
	{
		int Index = -1;
		if (Start >= FList.Count)
			return Index;
		int stop0 = FList.Count - 1;
		Index = Start;
		if (Index <= stop0)
			do
			{
				if ((FList[Index] as TElDNSResourceRecord).ResourceType == ResourceType)
				{
					return Index;
				}
				Index++;
			}
			while (Index != stop0 + 1);
		return -1;
	}

	/// <summary>
	/// Only public-key records with a matching owner are cast to TElDNSPublicKeyRecord. After that,
	/// both the key tag and the algorithm must match.
	/// </summary>
	public int FindKey(string Owner, ushort KeyTag, byte Algorithm, int Start)
	{
		int Index = -1;
		if (Start >= FList.Count)
			return Index;
		int stop0 = FList.Count - 1;
		Index = Start;
		if (Index <= stop0)
			do
			{
				if ((FList[Index] as TElDNSResourceRecord).ResourceType == TSBDNSResourceType.dnsPublicKey ? SBUtils.__Global.SameText((FList[Index] as TElDNSResourceRecord).Name, Owner) : false)
				{
					if ((FList[Index] as TElDNSPublicKeyRecord).KeyTag == KeyTag ? (FList[Index] as TElDNSPublicKeyRecord).Algorithm == Algorithm : false)
					{
						return Index;
					}
				}
				Index++;
			}
			while (Index != stop0 + 1);
		return -1;
	}

	/// <summary>
	/// Matches a signature record whose owner name and signer both equal Criteria
	/// (case-insensitive) and whose covered type matches.
	/// </summary>
	public int FindSelfSignedSignature(string Criteria, TSBDNSResourceType CoveredType, int Start)
	{
		TElDNSResourceRecord Rec;
		int Index = -1;
		if (Start >= FList.Count)
			return Index;
		int stop0 = FList.Count - 1;
		Index = Start;
		if (Index <= stop0)
			do
			{
				Rec = FList[Index] as TElDNSResourceRecord;
				if (Rec.ResourceType == TSBDNSResourceType.dnsSignature ? SBUtils.__Global.SameText(Rec.Name, Criteria) : false)
				{
					if (((Rec as TElDNSSignatureRecord).CoveredType == CoveredType) ? SBUtils.__Global.SameText((Rec as TElDNSSignatureRecord).Signer, Criteria) : false)
					{
						return Index;
					}
				}
				Index++;
			}
			while (Index != stop0 + 1);
		return -1;
	}

	/// <summary>
	/// Returns the first signature for the name and covered type, whatever its signer or key.
	/// </summary>
	public int FindSignature(string Criteria, TSBDNSResourceType CoveredType, int Start)
	{
		TElDNSResourceRecord Rec;
		int Index = -1;
		if (Start >= FList.Count)
			return Index;
		int stop0 = FList.Count - 1;
		Index = Start;
		if (Index <= stop0)
			do
			{
				Rec = FList[Index] as TElDNSResourceRecord;
				if (Rec.ResourceType == TSBDNSResourceType.dnsSignature ? SBUtils.__Global.SameText(Rec.Name, Criteria) : false)
				{
					if ((Rec as TElDNSSignatureRecord).CoveredType == CoveredType)
					{
						return Index;
					}
				}
				Index++;
			}
			while (Index != stop0 + 1);
		return -1;
	}

	/// <summary>
	/// Narrows FindSignature to signatures made with Key: both the key tag and the algorithm must
	/// equal the key's.
	/// </summary>
	public int FindSignature(string Criteria, TSBDNSResourceType CoveredType, TElDNSPublicKeyRecord Key, int Start)
	{
		TElDNSResourceRecord Rec;
		int Index = -1;
		if (Start >= FList.Count)
			return Index;
		int stop0 = FList.Count - 1;
		Index = Start;
		if (Index <= stop0)
			do
			{
				Rec = FList[Index] as TElDNSResourceRecord;
				if (Rec.ResourceType == TSBDNSResourceType.dnsSignature ? SBUtils.__Global.SameText(Rec.Name, Criteria) : false)
				{
					if (((Rec as TElDNSSignatureRecord).CoveredType == CoveredType) ? ((Rec as TElDNSSignatureRecord).KeyTag == Key.KeyTag) : false)
					{
						if ((Rec as TElDNSSignatureRecord).Algorithm == Key.Algorithm)
						{
							return Index;
						}
					}
				}
				Index++;
			}
			while (Index != stop0 + 1);
		return -1;
	}

	/// <summary>
	/// The reverse of FindSelfSignedSignature: the covered type must match, and the signer must
	/// differ from Criteria.
	/// </summary>
	public int FindSignatureByUpperLevel(string Criteria, TSBDNSResourceType CoveredType, int Start)
	{
		TElDNSResourceRecord Rec;
		int Index = -1;
		if (Start >= FList.Count)
			return Index;
		int stop0 = FList.Count - 1;
		Index = Start;
		if (Index <= stop0)
			do
			{
				Rec = FList[Index] as TElDNSResourceRecord;
				if (Rec.ResourceType == TSBDNSResourceType.dnsSignature ? SBUtils.__Global.SameText(Rec.Name, Criteria) : false)
				{
					if (((Rec as TElDNSSignatureRecord).CoveredType == CoveredType) && (!SBUtils.__Global.SameText((Rec as TElDNSSignatureRecord).Signer, Criteria)))
					{
						return Index;
					}
				}
				Index++;
			}
			while (Index != stop0 + 1);
		return -1;
	}

	public int IndexOf(TElDNSResourceRecord Resource)
	{
		int result = FList.IndexOf(Resource);
		return result;
	}

	public TElDNSResourceRecord Insert(int Index, TSBDNSResourceType ResourceType)
	{
		TElDNSResourceRecord result = CreateResourceByType(ResourceType);
		FList.Insert(Index, result);
		return result;
	}

	/// <summary>
	/// Removes without freeing even when the set owns its records, unlike Delete. Returns the
	/// former index, or -1 when the record is absent.
	/// </summary>
	public int Remove(TElDNSResourceRecord Resource)
	{
		int result = FList.IndexOf(Resource);
		if (result >= 0)
			FList.RemoveAt(result);
		return result;
	}

	/// <summary>
	/// Orders the list in place with TElDNSResourceRecordComparer. Verify sorts its gathered
	/// records this way before writing them.
	/// </summary>
	public void Sort()
	{
		FList.Sort(new TElDNSResourceRecordComparer());
	}

	public int Verify(TElDNSSignatureRecord Signature, TElDNSPublicKeyRecord Key)
	{
		int result;
		// The checks run in order and stop at the first failure. A null key gives 42774.
		if (Key == null)
		{
			result = 42774;
			return result;
		}
		// A mismatched algorithm, a signer differing from the key's name, a mismatched key tag, a
		// key whose ZoneKey is false, or empty key data each give 42775.
		if ((Signature.Algorithm != Key.Algorithm) || (string.Compare(Signature.Signer, Key.Name, true) != 0) || (Signature.KeyTag != Key.KeyTag) || (!Key.ZoneKey) || (Key.PublicKey == null) || (Key.PublicKey.Length == 0))
		{
			result = 42775;
			return result;
		}
		// The signature must itself be an entry of this set, otherwise the result is 42768. A
		// non-zero result from Validate is returned unchanged.
		int RIndex = FList.IndexOf(Signature);
		if (RIndex < 0)
		{
			result = 42768;
			return result;
		}
		result = Signature.Validate();
		if (result != 0)
			return result;
		TElDNSResourceRecordSet Rrs = new TElDNSResourceRecordSet();
		try
		{
			// Rrs holds the same record objects as this set, so it is set not to own them, and
			// Delete on it does not free them.
			Rrs.OwnRecords = false;
			int I;
			// Only records placed before the signature are gathered. Each must have the
			// signature's covered code and its owner name, compared case-insensitively.
			int stop0 = RIndex - 1;
			I = 0;
			if (I <= stop0)
				do
				{
					if ((this[I].ResourceCode == Signature.CoveredCode) ? string.Compare(this[I].Name, Signature.Name, true) == 0 : false)
						Rrs.Add(this[I]);
					I++;
				}
				while (I != stop0 + 1);
			// If no covered record precedes the signature, the result is 42769.
			if (Rrs.Count == 0)
			{
				result = 42769;
				return result;
			}
			string R = Signature.Name.ToLower();
			// When the signature counts fewer labels than the owner name has, the name is rebuilt
			// as "*." plus what ExtractLabels returns for Signature.Labels labels, for example
			// Labels = 2 on a four-label name. A Labels value equal to or above the count leaves
			// the lower-cased name as it is.
			if (Signature.Labels < SBDNSSECUtils.__Global.LabelCount(R))
				R = "*." + SBDNSSECUtils.__Global.ExtractLabels(R, Signature.Labels);
			int stop1 = Rrs.Count - 1;
			I = 0;
			if (I <= stop1)
				do
				{
					// Prepare runs on the shared record objects with the chosen owner and the
					// signature's original TTL, so it changes the records stored in this set as
					// well.
					Rrs[I].Prepare(R, Signature.OriginalTTL);
					I++;
				}
				while (I != stop1 + 1);
			Rrs.Sort();
			System.IO.Stream Str = new MemoryStream();
			try
			{
				// The signature record is written first and the sorted records after it, all into
				// one stream, which is rewound before verification.
				Signature.Prepare(Signature.Signer, Signature.OriginalTTL);
				Signature.Write(Str);
				int stop2 = Rrs.Count - 1;
				I = 0;
				if (I <= stop2)
					do
					{
						Rrs[I].Write(Str);
						I++;
					}
					while (I != stop2 + 1);
				Str.Position = 0;
				// Algorithms 3 and 6 go to VerifyDSA, and 1, 5, 7, 8 and 10 go to VerifyRSA. Any
				// other algorithm gives 42773.
				switch (Signature.Algorithm)
				{
					case 5: case 6: case 7: case 8: case 10: case 1: case 3: 
						if ((Signature.Algorithm == 6) || (Signature.Algorithm == 3))
						{
							result = VerifyDSA(Str, Signature, Key);
						}
						else
						{
							result = VerifyRSA(Str, Signature, Key);
						}
						break;
					default: 
						result = 42773;
						break;
				}
			}
			finally
			{
				{
					object __tempObject0 = Str;
					SBUtils.__Global.FreeAndNil(ref __tempObject0);
					Str = __tempObject0 as System.IO.Stream;
				}
			}
		}
		finally
		{
			{
				object __tempObject1 = Rrs;
				SBUtils.__Global.FreeAndNil(ref __tempObject1);
				Rrs = __tempObject1 as TElDNSResourceRecordSet;
			}
		}
		return result;
	}

	public int Count
	{
		get
		{
			return GetCount();
		}
	}

	/// <summary>
	/// Read-only indexer. It returns null when the slot holds null or an object that is not a
	/// resource record.
	/// </summary>
	[System.Runtime.CompilerServices.IndexerName("Items")]
	public TElDNSResourceRecord this[int Index]
	{
		get
		{
			return GetItem(Index);
		}
	}

	public bool OwnRecords 
	{
		get 
		{
			return FOwnRecords;
		}
		set 
		{
			FOwnRecords = value;
		}
	}

	/// <summary>
	/// Singleton descriptor that creates a plain set and reports its type. TElDNSCache replaces it
	/// with its own.
	/// </summary>
	public class MetaClass
	{
		protected internal MetaClass() : base()
		{
		}
		
		internal static readonly MetaClass instance = new MetaClass();
		public static MetaClass Instance
		{
			get
			{
				return instance;
			}
		}
		
		
		public virtual object @new()
		{
			return new TElDNSResourceRecordSet();
		}
		
		public virtual System.Type ActualType
		{
			get
			{
				return typeof(TElDNSResourceRecordSet);
			}
		}
	}
	public virtual MetaClass GetMetaClass()
	{
		return MetaClass.Instance;
	}
}
}
