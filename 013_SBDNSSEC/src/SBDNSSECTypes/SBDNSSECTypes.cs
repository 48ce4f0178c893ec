/*
 * Models DNS resource records: a base record that keeps owner name, class, type and TTL, and
 * subclasses for the A, NS, CNAME, SOA, WKS, PTR and HINFO kinds of data. Parsing runs through
 * Read. The base copies the length-prefixed RDATA from a message buffer into FData and advances
 * the caller's offset. Subclasses then decode their fields either from FData or, for domain names,
 * from the message itself at the RDATA start. Serializing runs through Prepare, which sizes and
 * fills FData through the subclass's CalcRData and SaveRData; Write then copies FData to a stream.
 */
using System;
using SBConstants;
using SBDNSCommon;
using SBDNSSECUtils;
using SBUtils;
using System.IO;

namespace SBDNSSECTypes {
	
	/// <summary>
	/// dnsInsecure, dnsIndeterminate, dnsBogus and dnsSecure are distinct single-bit values, so
	/// several can be combined with OR in one byte.
	/// </summary>
	public class __Global {
		public const byte dnsInsecure = 0x01;
		public const byte dnsIndeterminate = 0x02;
		public const byte dnsBogus = 0x04;
		public const byte dnsSecure = 0x08;
		/// <summary>
		/// Bits[i] is the mask for bit i counted from the least significant end, and NotBits[i] is
		/// its complement for clearing that bit with AND; the WKS bitmap indexes them as 7 - i % 8.
		/// </summary>
		internal static readonly byte[] Bits = new byte[] { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };
		internal static readonly byte[] NotBits = new byte[] { 0xFE, 0xFD, 0xFB, 0xF7, 0xEF, 0xDF, 0xBF, 0x7F };
	}

	public class Unit : __Global {}

	// -- TElDNSResourceRecord --

	public partial class TElDNSResourceRecord : TSBDisposableBase {
		
		#region Portability helpers
		
		public byte[] Data    { get {return FData;}    }
		public string Name    { get {return FName;}    set {FName = value;}    }
		public ushort ResourceClass { get {return FClass;}   set {FClass = value;}  }
		/// <summary>
		/// Setting the code goes through SetCode, which also remaps ResourceType; setting
		/// ResourceType likewise remaps the code, so the two stay paired.
		/// </summary>
		public ushort ResourceCode { get {return FTypeCode;} set {SetCode(value);}  }
		public TSBDNSResourceType ResourceType { get {return FType;}    set {SetType(value);}    }
		public uint TimeToLive { get {return FTimeToLive;} set {FTimeToLive = value;}   }

		public class MetaClass {
			protected internal MetaClass() {}
			public static MetaClass Instance { get { return instance; } }
			
			
			internal static readonly MetaClass instance = new MetaClass();
			public virtual System.Type ActualType { get { return typeof(TElDNSResourceRecord); } }
			public virtual object @new()
			{
				return new TElDNSResourceRecord();
			}
		}
		#endregion

		protected internal ushort FClass;
		/// <summary>
		/// Holds only the raw RDATA after Read, but the complete serialized record after Prepare;
		/// Write emits whatever it holds at that moment.
		/// </summary>
		protected internal byte[] FData;
		protected internal string FName;
		protected internal uint FTimeToLive;
		protected internal TSBDNSResourceType FType;
		protected internal ushort FTypeCode;
		
		/// <summary>
		/// Stores the numeric type and maps it to the enum; an unchanged value skips the mapping.
		/// </summary>
		protected internal void SetCode(ushort Value)
		{
			if (FTypeCode != Value)
			{
				FTypeCode = Value;
				FType = SBDNSSECUtils.__Global.ResourceCodeToType(Value);
			}
		}
		
		/// <summary>
		/// dnsUnknownResource maps to code 0, matching the constructor's defaults; every other type
		/// gets its code from ResourceTypeToCode.
		/// </summary>
		protected internal void SetType(TSBDNSResourceType Value)
		{
			if (FType != Value)
			{
				FType = Value;
				if (Value != TSBDNSResourceType.dnsUnknownResource)
					FTypeCode = SBDNSSECUtils.__Global.ResourceTypeToCode(Value);
				else
					FTypeCode = 0;
			}
		}

		protected override void Dispose(bool Disposing)
		{
			// Nothing is done when ep is true; otherwise base.Dispose sits in finally so it runs
			// even if clearing FData throws.
			if ( !ep )
			{
				try
				{
					if (Disposing)
						FData = null;
				}
				finally {
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// FType and FTypeCode are set directly to the unknown pair, so a subclass constructor that
		/// then assigns ResourceType passes the change check in SetType and gets its type code
		/// filled in.
		/// </summary>
		public TElDNSResourceRecord() : base()
		{
			FClass = 0;
			SBUtils.__Global.SetLength(ref FData, 0);
			FName = "";
			FTimeToLive = 0;
			FType = TSBDNSResourceType.dnsUnknownResource;
			FTypeCode = 0;
		}
		
		/// <summary>
		/// Copies only owner name, TTL and the enum type. FType is written directly rather than
		/// through SetType, so FTypeCode, FClass and FData keep this object's values. Subclasses
		/// call this first and then copy their own fields when Source is of their class.
		/// </summary>
		public virtual void Assign(TElDNSResourceRecord Source)
		{
			FName = Source.FName;
			FTimeToLive = Source.FTimeToLive;
			FType = Source.FType;
		}
		
		/// <summary>
		/// Rebuilds FData as one complete record: owner name, type code, class, the given TTL,
		/// RDATA length, then RDATA, with each writer continuing at Index where the previous one
		/// stopped. The size allows name length plus 2, then 2+2+4+2 for type, class, TTL and
		/// length, then CalcRData. Example: an A record named "a.com" needs 5+2+10+4 = 21 bytes.
		/// </summary>
		public virtual void Prepare(string CanonicalName, uint OriginalTTL)
		{
			int RDataSize, Index;
			
			// The array is sized from this before anything is written, so a subclass's CalcRData
			// has to cover every byte its SaveRData writes, or the writes would run past the end.
			RDataSize = CalcRData();
			SBUtils.__Global.SetLength(ref FData, ((CanonicalName != null) ? CanonicalName.Length : 0) + 2 + 2 + 2 + 4 + 2 + RDataSize);
			Index = 0;
			SBDNSSECUtils.__Global.WriteDomainName(CanonicalName, ref FData, ref Index);
			SBUtils.__Global.SwapUInt16(FTypeCode, ref FData, ref Index);
			SBUtils.__Global.SwapUInt16(FClass, ref FData, ref Index);
			SBUtils.__Global.SwapUInt32(OriginalTTL, ref FData, ref Index);
			SBUtils.__Global.SwapUInt16((ushort)RDataSize, ref FData, ref Index);
			SaveRData(ref FData, ref Index);
		}
		
		/// <summary>
		/// Offset must point at the two-byte RDATA length field. On return it points just past the
		/// RDATA, and FData holds a copy of those bytes. A zero length leaves FData empty and moves
		/// Offset by 2 only.
		/// </summary>
		public virtual void Read(byte[] Buffer, ref ushort Offset)
		{
			int Size;

			// Emptied first so that a failed or zero-length read leaves no bytes from an earlier
			// read or Prepare.
			SBUtils.__Global.SetLength(ref FData, 0);
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);
			Size = SBUtils.__Global.SwapUInt16(Buffer, Offset);
			Offset += 2;
			if (Size > 0)
			{
				SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);
				// The sum is computed as int, so the comparison is not affected by ushort
				// wraparound. Example: Offset 100, Size 20 and a 110-byte buffer fail, reporting
				// 10 bytes available.
				if (Offset + Size > Buffer.Length)
					throw new EElDNSSECError(String.Format("Invalid resource record data size: {0} (only {1} bytes available)", new object[] {Size, Buffer.Length - Offset}), 42806, 0);
				SBUtils.__Global.SetLength(ref FData, Size);
				System.Buffer.BlockCopy(Buffer, Offset, FData, 0, Size);
				Offset += (ushort)Size;
			}
		}
		
		/// <summary>
		/// Writes nothing when FData is empty, as it is after a WKS Read; Prepare has to run first
		/// to get a full record out.
		/// </summary>
		public virtual void Write(Stream Stream)
		{
			if (FData != null && FData.Length > 0)
				Stream.Write(FData, 0, FData.Length);
		}
		
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

	}	// TElDNSResourceRecord

	// -- TElDNSIPv4AddressRecord --

	public class TElDNSIPv4AddressRecord: TElDNSResourceRecord {

		#region Portability helpers
		
		public new class MetaClass : TElDNSResourceRecord.MetaClass {
			protected internal MetaClass() {}
			public static new MetaClass Instance { get { return instance; } }
			
			internal static new readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType { get { return typeof(TElDNSIPv4AddressRecord); } }
			public override object @new() { return new TElDNSIPv4AddressRecord();}
		}
		#endregion

		protected internal string FAddress;
		
		/// <summary>
		/// Four address bytes, the exact amount WriteIPv4Address is given room for.
		/// </summary>
		protected internal override int CalcRData()
		{
			return 4;
		}
		
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			SBDNSSECUtils.__Global.WriteIPv4Address(FAddress, ref Buffer, ref Index);
		}
		
		public TElDNSIPv4AddressRecord() : base()
		{
			FAddress = "";
			ResourceType = TSBDNSResourceType.dnsIPv4Address;
		}
		
		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if (Source is TElDNSIPv4AddressRecord)
				FAddress = (Source as TElDNSIPv4AddressRecord).FAddress;
		}
		
		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			base.Read(Buffer, ref Offset);
			if ((FData != null ? FData.Length : 0) != 4)
				throw new EElDNSSECError(String.Format("Invalid IPv4 (A) record data size: {0} (expected 4 bytes)", new object[] {FData != null ? FData.Length : 0}), 42806, 0);
			FAddress = String.Format("{0}.{1}.{2}.{3}", new object[] {(int)FData[0], (int)FData[1], (int)FData[2], (int)FData[3]});
		}
		
		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public string Address { get {return FAddress;} set {FAddress = value;}    }

	}	// TElDNSIPv4AddressRecord

	// -- TElDNSNameServerRecord --

	public class TElDNSNameServerRecord: TElDNSResourceRecord {

		#region Portability helpers
		
		public new class MetaClass : TElDNSResourceRecord.MetaClass {
			protected internal MetaClass() {}
			public static new MetaClass Instance { get { return instance; } }
			
			internal static new readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType { get { return typeof(TElDNSNameServerRecord); } }
			public override object @new() { return new TElDNSNameServerRecord();}
		}
		#endregion

		protected internal string FHostName;
		
		/// <summary>
		/// Host name length plus the same 2 extra bytes Prepare allows for the owner name.
		/// </summary>
		protected internal override int CalcRData()
		{
			return ((FHostName != null) ? FHostName.Length : 0) + 2;
		}
		
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			SBDNSSECUtils.__Global.WriteDomainName(FHostName, ref Buffer, ref Index);
		}
		
		public TElDNSNameServerRecord() : base()
		{
			FHostName = "";
			ResourceType = TSBDNSResourceType.dnsNameServer;
		}
		
		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if (Source is TElDNSNameServerRecord)
				FHostName = (Source as TElDNSNameServerRecord).FHostName;
		}
		
		/// <summary>
		/// S keeps the position of the length field, because base.Read moves Offset past the RDATA.
		/// S + 2 is where the RDATA starts in the message. The name is parsed from the whole
		/// message at that position rather than from FData, and the parse moves only S, so the
		/// caller's Offset stays past the RDATA.
		/// </summary>
		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			ushort S = Offset;
			base.Read(Buffer, ref Offset);
			S += 2;
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, S);
			FHostName = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref S);
		}
		
		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public string HostName { get {return FHostName;} set {FHostName = value;}    }

	}	// TElDNSNameServerRecord

	// -- TElDNSCanonicalNameRecord --

	public class TElDNSCanonicalNameRecord: TElDNSResourceRecord {

		#region Portability helpers
		
		public new class MetaClass : TElDNSResourceRecord.MetaClass {
			protected internal MetaClass() {}
			public static new MetaClass Instance { get { return instance; } }
			
			internal static new readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType { get { return typeof(TElDNSCanonicalNameRecord); } }
			public override object @new() { return new TElDNSCanonicalNameRecord();}
		}
		#endregion

		protected internal string FDomain;
		
		/// <summary>
		/// Domain length plus 2, the same allowance as for the other single-name records.
		/// </summary>
		protected internal override int CalcRData()
		{
			return ((FDomain != null) ? FDomain.Length : 0) + 2;
		}
		
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			SBDNSSECUtils.__Global.WriteDomainName(FDomain, ref Buffer, ref Index);
		}
		
		public TElDNSCanonicalNameRecord() : base()
		{
			FDomain = "";
			ResourceType = TSBDNSResourceType.dnsCanonicalName;
		}
		
		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if (Source is TElDNSCanonicalNameRecord)
				FDomain = (Source as TElDNSCanonicalNameRecord).FDomain;
		}
		
		/// <summary>
		/// Same scheme as the name server record: the domain is read from the message at S + 2,
		/// while Offset has already been moved past the RDATA by base.Read.
		/// </summary>
		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			ushort S = Offset;
			base.Read(Buffer, ref Offset);
			S += 2;
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, S);
			FDomain = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref S);
		}
		
		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public string Domain { get {return FDomain;} set {FDomain = value;}    }

	}	// TElDNSCanonicalNameRecord

	// -- TElDNSStartOfAuthorityRecord --

	public class TElDNSStartOfAuthorityRecord: TElDNSResourceRecord {

		#region Portability helpers
		
		public uint Expire { get {return FExpire;} set {FExpire = value;}   }
		public uint MinimumTTL { get {return FMinimumTTL;} set {FMinimumTTL = value;}   }
		public string Person    { get {return FPerson;}    set {FPerson = value;}    }
		public uint Refresh { get {return FRefresh;} set {FRefresh = value;}   }
		public uint RefreshRetry { get {return FRefreshRetry;} set {FRefreshRetry = value;}   }
		public uint Serial { get {return FSerial;} set {FSerial = value;}   }
		public string Server    { get {return FServer;}    set {FServer = value;}    }
		
		public new class MetaClass : TElDNSResourceRecord.MetaClass {
			protected internal MetaClass() {}
			public static new MetaClass Instance { get { return instance; } }
			
			internal static new readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType { get { return typeof(TElDNSStartOfAuthorityRecord); } }
			public override object @new() { return new TElDNSStartOfAuthorityRecord();}
		}
		#endregion

		protected internal uint FExpire;
		protected internal uint FMinimumTTL;
		protected internal string FPerson;
		protected internal uint FRefresh;
		protected internal uint FRefreshRetry;
		protected internal uint FSerial;
		protected internal string FServer;
		
		/// <summary>
		/// Two names, each with 2 extra bytes, plus five 32-bit counters. Example: Server "ns.a"
		/// and Person "h.a" give 4+2+3+2+20 = 31 bytes.
		/// </summary>
		protected internal override int CalcRData()
		{
			return ((FServer != null) ? FServer.Length : 0) + 2 + ((FPerson != null) ? FPerson.Length : 0) + 2 + 5 * 4;
		}
		
		/// <summary>
		/// The write order matches Read: server, person, serial, refresh, retry, expire, minimum
		/// TTL.
		/// </summary>
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			SBDNSSECUtils.__Global.WriteDomainName(FServer, ref Buffer, ref Index);
			SBDNSSECUtils.__Global.WriteDomainName(FPerson, ref Buffer, ref Index);
			SBUtils.__Global.SwapUInt32(FSerial, ref Buffer, ref Index);
			SBUtils.__Global.SwapUInt32(FRefresh, ref Buffer, ref Index);
			SBUtils.__Global.SwapUInt32(FRefreshRetry, ref Buffer, ref Index);
			SBUtils.__Global.SwapUInt32(FExpire, ref Buffer, ref Index);
			SBUtils.__Global.SwapUInt32(FMinimumTTL, ref Buffer, ref Index);
		}
		
		public TElDNSStartOfAuthorityRecord() : base()
		{
			FExpire = 0;
			FMinimumTTL = 0;
			FPerson = "";
			FRefresh = 0;
			FRefreshRetry = 0;
			FSerial = 0;
			FServer = "";
			ResourceType = TSBDNSResourceType.dnsStartOfAuthority;
		}
		
		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if (Source is TElDNSStartOfAuthorityRecord)
			{
				FExpire = (Source as TElDNSStartOfAuthorityRecord).FExpire;
				FMinimumTTL = (Source as TElDNSStartOfAuthorityRecord).FMinimumTTL;
				FRefresh = (Source as TElDNSStartOfAuthorityRecord).FRefresh;
				FRefreshRetry = (Source as TElDNSStartOfAuthorityRecord).FRefreshRetry;
				FPerson = (Source as TElDNSStartOfAuthorityRecord).FPerson;
				FSerial = (Source as TElDNSStartOfAuthorityRecord).FSerial;
				FServer = (Source as TElDNSStartOfAuthorityRecord).FServer;
			}
		}
		
		/// <summary>
		/// Fields are read from the message starting at the RDATA, S = Offset + 2. Each name read
		/// advances S through ReadDomainName. Each counter is preceded by a bounds check at S and
		/// followed by S += 4. Offset itself was already placed past the RDATA by base.Read.
		/// </summary>
		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			ushort S = Offset;
			base.Read(Buffer, ref Offset);
			S += 2;
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, S);
			FServer = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref S);
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, S);
			FPerson = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref S);
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, S);
			FSerial = SBUtils.__Global.SwapUInt32(Buffer, S);
			S += 4;
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, S);
			FRefresh = SBUtils.__Global.SwapUInt32(Buffer, S);
			S += 4;
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, S);
			FRefreshRetry = SBUtils.__Global.SwapUInt32(Buffer, S);
			S += 4;
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, S);
			FExpire = SBUtils.__Global.SwapUInt32(Buffer, S);
			S += 4;
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, S);
			FMinimumTTL = SBUtils.__Global.SwapUInt32(Buffer, S);
			S += 4;
		}
		
		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		

	}	// TElDNSStartOfAuthorityRecord

	// -- TElDNSWellKnownServiceRecord --

	public class TElDNSWellKnownServiceRecord: TElDNSResourceRecord {

		#region Portability helpers
		
		public string Address    { get {return FAddress;}    set {FAddress = value;}    }
		/// <summary>
		/// Count is the bitmap length in bytes times 8, so it is always a multiple of 8 and can
		/// exceed the highest set bit by up to 7 or more.
		/// </summary>
		public int Count { get {return GetCount();}}
		/// <summary>
		/// Reading an index past the bitmap yields false, while writing one grows the bitmap.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Bits")]
		public bool this[int Index] {
			get { return GetBit(Index); }
			set { SetBit(Index, value);}
		}
		public byte Protocol { get {return FProtocol;} set {FProtocol = value;}   }
		
		public new class MetaClass : TElDNSResourceRecord.MetaClass {
			protected internal MetaClass() {}
			public static new MetaClass Instance { get { return instance; } }
			
			internal static new readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType { get { return typeof(TElDNSWellKnownServiceRecord); } }
			public override object @new() { return new TElDNSWellKnownServiceRecord();}
		}
		#endregion

		protected internal string FAddress;
		protected internal byte[] FBits;
		protected internal byte FProtocol;
		
		/// <summary>
		/// Index i lives in byte i / 8 under mask Bits[7 - i % 8], so bits run from the most
		/// significant end of each byte. Example: index 10 is byte 1, D = 5, mask 0x20. Indices
		/// beyond the array read as false, and negative ones throw 42808.
		/// </summary>
		protected internal bool GetBit(int Index)
		{
			int B;
			byte D;
			
			if (Index < 0)
				throw new EElDNSSECError(String.Format("Invalid index value: {0}", new object[] {Index}), 42808, 0);
			B = Index / 8;
			D = (byte)(7 - (int)(Index % 8));
			if ((FBits != null ? FBits.Length : 0) <= B)
				return false;
			else
				return (FBits[B] & SBDNSSECTypes.__Global.Bits[D]) != 0;
		}
		
		protected internal int GetCount()
		{
			return ((FBits != null) ? FBits.Length : 0) * 8;
		}
		
		/// <summary>
		/// Setting or clearing beyond the end first grows the array to B + 1 bytes. When a clear
		/// leaves the last byte zero, that byte is dropped; only that one byte is trimmed, so zero
		/// bytes before it remain. Example: on an empty bitmap, setting index 10 gives 2 bytes and
		/// Count 16, and clearing it again leaves 1 zero byte and Count 8.
		/// </summary>
		protected internal void SetBit(int Index, bool Value)
		{
			int B;
			byte D;
			
			if (Index < 0)
				throw new EElDNSSECError(String.Format("Invalid index value: {0}", new object[] {Index}), 42808, 0);
			B = Index / 8;
			D = (byte)(7 - (int)(Index % 8));
			if ((FBits != null ? FBits.Length : 0) <= B)
				SBUtils.__Global.SetLength(ref FBits, B + 1);
			if (Value)
				FBits[B] |= SBDNSSECTypes.__Global.Bits[D];
			else
			{
				FBits[B] &= SBDNSSECTypes.__Global.NotBits[D];
				if (FBits[B] == 0 && (FBits != null ? FBits.Length : 0) == B + 1)
					SBUtils.__Global.SetLength(ref FBits, B);
			}
		}
		
		/// <summary>
		/// Four address bytes and one protocol byte come ahead of the bitmap.
		/// </summary>
		protected internal override int CalcRData()
		{
			return 5 + ((FBits != null) ? FBits.Length : 0);
		}
		
		/// <summary>
		/// Layout: address, protocol byte, then the bitmap bytes exactly as stored, so bit order on
		/// output is the same as in GetBit.
		/// </summary>
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			int Size;
			
			SBDNSSECUtils.__Global.WriteIPv4Address(FAddress, ref Buffer, ref Index);
			Buffer[Index] = FProtocol;
			Index += 1;
			Size = (FBits != null) ? FBits.Length : 0;
			if (Size > 0)
			{
				System.Buffer.BlockCopy(FBits, 0, Buffer, Index, Size);
				Index += Size;
			}
		}
		
		protected override void Dispose(bool Disposing)
		{
			if ( !ep )
			{
				try
				{
					if (Disposing)
						FBits = null;
				}
				finally {
					base.Dispose(Disposing);
				}
			}
		}
		
		public TElDNSWellKnownServiceRecord() : base()
		{
			SBUtils.__Global.SetLength(ref FBits, 0);
			FAddress = "";
			FProtocol = 0;
			ResourceType = TSBDNSResourceType.dnsWellKnownService;
		}
		
		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if (Source is TElDNSWellKnownServiceRecord)
			{
				FAddress = (Source as TElDNSWellKnownServiceRecord).FAddress;
				FProtocol = (Source as TElDNSWellKnownServiceRecord).FProtocol;
				FBits = SBUtils.__Global.CloneArray((Source as TElDNSWellKnownServiceRecord).FBits);
			}
		}
		
		public void Clear()
		{
			SBUtils.__Global.SetLength(ref FBits, 0);
		}
		
		/// <summary>
		/// Splits RDATA into 4 address bytes, 1 protocol byte and the rest as the bitmap; fewer
		/// than 5 bytes throws 42809. FData is emptied at the end, so Write outputs nothing until
		/// Prepare rebuilds it.
		/// </summary>
		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			base.Read(Buffer, ref Offset);
			if ((FData != null ? FData.Length : 0) < 5)
				throw new EElDNSSECError(String.Format("Invalid Well-Known-Service (WKS) record data size: {0} (expected at least 5 bytes)", new object[] {FData != null ? FData.Length : 0}), 42809, 0);
			FAddress = String.Format("{0}.{1}.{2}.{3}", new object[] {FData[0], FData[1], FData[2], FData[3]});
			FProtocol = FData[4];
			// Exactly 5 bytes of RDATA give an empty bitmap, and the copy below is skipped.
			SBUtils.__Global.SetLength(ref FBits, (FData != null ? FData.Length : 0) - 5);
			if (((FBits != null) ? FBits.Length : 0) > 0)
				System.Buffer.BlockCopy(FData, 5, FBits, 0, (FBits != null) ? FBits.Length : 0);
			SBUtils.__Global.SetLength(ref FData, 0);
		}
		
		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

	}	// TElDNSWellKnownServiceRecord

	// -- TElDNSDomainNamePointerRecord --

	public class TElDNSDomainNamePointerRecord: TElDNSResourceRecord {

		#region Portability helpers
		
		public new class MetaClass : TElDNSResourceRecord.MetaClass {
			protected internal MetaClass() {}
			public static new MetaClass Instance { get { return instance; } }
			
			internal static new readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType { get { return typeof(TElDNSDomainNamePointerRecord); } }
			public override object @new() { return new TElDNSDomainNamePointerRecord();}
		}
		#endregion

		protected internal string FDomain;
		
		/// <summary>
		/// Domain length plus 2, as for the canonical name record.
		/// </summary>
		protected internal override int CalcRData()
		{
			return ((FDomain != null) ? FDomain.Length : 0) + 2;
		}
		
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			SBDNSSECUtils.__Global.WriteDomainName(FDomain, ref Buffer, ref Index);
		}
		
		public TElDNSDomainNamePointerRecord() : base()
		{
			FDomain = "";
			ResourceType = TSBDNSResourceType.dnsDomainNamePointer;
		}
		
		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if (Source is TElDNSDomainNamePointerRecord)
				FDomain = (Source as TElDNSDomainNamePointerRecord).FDomain;
		}
		
		/// <summary>
		/// The domain is read from the message at S + 2, the RDATA start, while base.Read has
		/// already moved Offset past the RDATA.
		/// </summary>
		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			ushort S = Offset;
			base.Read(Buffer, ref Offset);
			S += 2;
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, S);
			FDomain = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref S);
		}
		
		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		public string Domain { get {return FDomain;} set {FDomain = value;}    }

	}	// TElDNSDomainNamePointerRecord

	// -- TElDNSHostInfoRecord --

	public class TElDNSHostInfoRecord: TElDNSResourceRecord {

		#region Portability helpers
		
		public string CPU    { get {return FCPU;}    set {FCPU = value;}    }
		public string OS    { get {return FOS;}    set {FOS = value;}    }
		
		public new class MetaClass : TElDNSResourceRecord.MetaClass {
			protected internal MetaClass() {}
			public static new MetaClass Instance { get { return instance; } }
			
			internal static new readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType { get { return typeof(TElDNSHostInfoRecord); } }
			public override object @new() { return new TElDNSHostInfoRecord();}
		}
		#endregion

		protected internal string FCPU;
		protected internal string FOS;
		
		/// <summary>
		/// Each string takes a one-byte length prefix plus its characters. Example: "abc" and "de"
		/// give 1+3+1+2 = 7 bytes.
		/// </summary>
		protected internal override int CalcRData()
		{
			return 1 + ((FCPU != null) ? FCPU.Length : 0) + 1 + ((FOS != null) ? FOS.Length : 0);
		}
		
		/// <summary>
		/// CPU is written before OS, the order Read expects.
		/// </summary>
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			SBDNSSECUtils.__Global.WriteString(FCPU, ref Buffer, ref Index);
			SBDNSSECUtils.__Global.WriteString(FOS, ref Buffer, ref Index);
		}
		
		public TElDNSHostInfoRecord() : base()
		{
			FCPU = "";
			FOS = "";
			ResourceType = TSBDNSResourceType.dnsHostInfo;
		}
		
		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if (Source is TElDNSHostInfoRecord)
			{
				FCPU = (Source as TElDNSHostInfoRecord).FCPU;
				FOS = (Source as TElDNSHostInfoRecord).FOS;
			}
		}
		
		/// <summary>
		/// D indexes FData, not the message. The string fields are parsed only when FData is not
		/// empty. A zero-length string leaves that field at its
		/// previous value.
		/// </summary>
		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			ushort D;
			
			base.Read(Buffer, ref Offset);
			D = 0;
			if ((FData != null ? FData.Length : 0) > 0)
			{
				SBDNSSECUtils.__Global.CheckBufferBounds(FData, D);
				// Each string is a length byte at D followed by that many bytes, and the length is
				// checked against FData before copying. Example: FData 3,'a','b','c',2,'d','e'
				// gives CPU "abc", moves D to 4, then gives OS "de".
				if (FData[D] > 0)
				{
					if (D + 1 + FData[D] > FData.Length)
						throw new EElDNSSECError(String.Format("Invalid Host Info (HINFO) record data size: {0}", new object[] {FData.Length}), 42806, 0);
					FCPU = SBUtils.__Global.StringOfBytes(FData, D + 1, FData[D]);
					// D moves past the length byte and the CPU bytes, onto the OS length byte.
					D += (ushort)(FData[D] + 1);
				}
				SBDNSSECUtils.__Global.CheckBufferBounds(FData, D);
				if (FData[D] > 0)
				{
					if (D + 1 + FData[D] > FData.Length)
						throw new EElDNSSECError(String.Format("Invalid Host Info (HINFO) record data size: {0}", new object[] {FData.Length}), 42806, 0);
					FOS = SBUtils.__Global.StringOfBytes(FData, D + 1, FData[D]);
				}
			}
		}
		
		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

	}	// TElDNSHostInfoRecord
}
