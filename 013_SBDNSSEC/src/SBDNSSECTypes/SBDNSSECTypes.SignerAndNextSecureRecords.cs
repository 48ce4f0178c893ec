/*
 * Models two DNSSEC resource records: a delegation signer record holding a key tag, algorithm,
 * digest type and digest, and a next-secure record holding a next domain name and a type bitmap.
 * Both classes plug into the base resource record through overrides. Read parses FData, which
 * base.Read fills first. CalcRData reports the RDATA size and SaveRData writes it, so the two must
 * agree byte for byte. Each class has a nested MetaClass singleton whose @new builds a fresh
 * instance. Validate on the delegation signer rebuilds a public key record's wire data, hashes it,
 * and compares the result with the stored digest.
 */
using SBUtils;
using SBDNSSECUtils;
using SBSHA;
using SBSHABase;
using SBSHA2;

namespace SBDNSSECTypes
{
	/// <summary>
	/// Encapsulates DNS DS record.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElDNSDelegationSignerRecord : TElDNSResourceRecord
	{
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElDNSResourceRecord.MetaClass
		{
			public new static TElDNSDelegationSignerRecord.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			#region Methods

			protected internal MetaClass() : base()
			{
			}

			#endregion

			#region Properties
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElDNSDelegationSignerRecord);
				}
			}
			#endregion

			public override object @new()
			{
				return new TElDNSDelegationSignerRecord();
			}

			#region Fields

			/// <summary>
			/// Created once at type initialization; both Instance and GetMetaClass return this same
			/// object.
			/// </summary>
			internal static readonly TElDNSDelegationSignerRecord.MetaClass instance = new TElDNSDelegationSignerRecord.MetaClass();
			#endregion
		}


		#region Methods
		protected internal byte FAlgorithm;
		protected internal byte[] FDigest;
		protected internal byte FDigestType;
		protected internal ushort FKeyTag;
		/// <summary>
		/// RDATA is a two-byte key tag, an algorithm byte, a digest type byte, then the digest; a
		/// 20-byte digest gives 24.
		/// </summary>
		protected internal override int CalcRData()
		{
			return (FDigest == null ? 0 : FDigest.Length) + 4;
		}

		/// <summary>
		/// Writes exactly the CalcRData count of bytes from Index onward, so Buffer must already
		/// have that much room past Index.
		/// </summary>
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			// Writes the key tag as the two bytes that Read decodes from offset 0 and moves Index
			// past them.
			SBUtils.__Global.SwapUInt16(FKeyTag, ref Buffer, ref Index);
			Buffer[Index] = FAlgorithm;
			Index = Index + 1;
			Buffer[Index] = FDigestType;
			Index = Index + 1;
			int LLen = (FDigest == null ? 0 : FDigest.Length);
			if (LLen > 0)
			{
				System.Buffer.BlockCopy(FDigest, 0, Buffer, Index, LLen);
				Index = Index + LLen;
			}
		}


		protected override void Dispose(bool Disposing)
		{
			if (ep)
				return;
			try
			{
				// The digest is dropped only on explicit disposal; the finally block still runs
				// base.Dispose if this step throws.
				if (Disposing)
					FDigest = null;
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}

		/// <summary>
		/// Initializes an instance of the TElDNSDelegationSignerRecord class.
		/// </summary>
		public TElDNSDelegationSignerRecord() : base()
		{
			FAlgorithm = 0;
			// Starts with an empty digest, so a new record's RDATA size is 4.
			SBUtils.__Global.SetLength(ref FDigest, 0);
			FDigestType = 0;
			FKeyTag = 0;
			this.ResourceType = TSBDNSResourceType.dnsDelegationSigner;
		}

		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			// When Source is another record type, only the base part is assigned and these fields
			// keep their values.
			if (Source is TElDNSDelegationSignerRecord)
			{
				FAlgorithm = (Source as TElDNSDelegationSignerRecord).FAlgorithm;
				FDigest = SBUtils.__Global.CloneArray((Source as TElDNSDelegationSignerRecord).FDigest);
				FDigestType = (Source as TElDNSDelegationSignerRecord).FDigestType;
				FKeyTag = (Source as TElDNSDelegationSignerRecord).FKeyTag;
			}
		}

		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			base.Read(Buffer, ref Offset);
			// Fewer than 4 bytes raises error code 42812; exactly 4 bytes is accepted and leaves
			// an empty digest.
			if ((FData == null ? 0 : FData.Length) < 4)
				throw new SBDNSSECUtils.EElDNSSECError(string.Format("Invalid Delegation Signer (DS) record data size: {0} (expected at least 4 bytes)", (FData == null) ? 0 : FData.Length), 42812, 0);
			FKeyTag = SBUtils.__Global.SwapUInt16(FData, 0u);
			FAlgorithm = FData[2];
			FDigestType = FData[3];
			// The digest takes every byte after the fourth, so 36 bytes of data yield a 32-byte
			// digest.
			SBUtils.__Global.SetLength(ref FDigest, (FData == null ? 0 : FData.Length) - 4);
			if ((FDigest == null ? 0 : FDigest.Length) > 0)
				System.Buffer.BlockCopy(FData, 4, FDigest, 0, (FDigest == null ? 0 : FDigest.Length));
		}

		/// <summary>
		/// Returns 0 on a match, 42774 for a null key, 42775 when the key tag or algorithm differs,
		/// 42773 for an unhandled digest type and 42777 when the digests differ.
		/// </summary>
		public int Validate(TElDNSPublicKeyRecord Key)
		{
			int result;
			byte[] LBuffer = null;
			byte[] LDigest;
			int I;
			try
			{
				LDigest = SBUtils.__Global.EmptyArray;
				if (Key == null)
					return 42774;
				if ((Key.KeyTag != FKeyTag) || (Key.Algorithm != FAlgorithm))
					return 42775;
				// Sizes the name part as its length plus one, plus one more byte for a nonempty
				// name; "example.com" (11 characters) gives 13, which fits a label-length form
				// ending in a zero byte.
				I = ((Key.Name == null ? 0 : Key.Name.Length) + 1);
				if (I > 1)
					I++;
				// The extra 4 bytes hold the two flag bytes, the protocol byte and the algorithm
				// byte that follow the name.
				SBUtils.__Global.SetLength(ref LBuffer, I + 4 + (Key.PublicKey == null ? 0 : Key.PublicKey.Length));
				I = 0;
				// The name is lowercased before hashing, so the letter case of Key.Name does not
				// change the digest.
				SBDNSSECUtils.__Global.WriteDomainName(Key.Name.ToLower(), ref LBuffer, ref I);
				SBUtils.__Global.SwapUInt16(Key.Flags, ref LBuffer, ref I);
				LBuffer[I] = Key.Protocol;
				I++;
				LBuffer[I] = Key.Algorithm;
				I++;
				System.Buffer.BlockCopy(Key.PublicKey, 0, LBuffer, I, (Key.PublicKey == null ? 0 : Key.PublicKey.Length));
				// Digest type 1 hashes with SHA-1 and type 2 with SHA-256; the stored digest must
				// equal the full hash output.
				switch (FDigestType)
				{
					case 1:
						{
							LDigest = SBUtils.__Global.DigestToByteArray160(SBSHA.__Global.HashSHA1(LBuffer));
							if (SBUtils.__Global.CompareMem(FDigest, LDigest))
								result = 0;
							else
								result = 42777;
							return result;
						}
					case 2:
						{
							LDigest = SBUtils.__Global.DigestToByteArray256(SBSHA2.__Global.HashSHA256(LBuffer, 0, (uint)(LBuffer == null ? 0 : LBuffer.Length)));
							if (SBUtils.__Global.CompareMem(FDigest, LDigest))
								result = 0;
							else
								result = 42777;
							return result;
						}
					default:
						{
							return 42773;
						}

				}

			}

			finally
			{
				LBuffer = null;
				LDigest = null;
			}

		}


		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return TElDNSDelegationSignerRecord.MetaClass.instance;
		}
		#endregion


		#region Properties
		public byte Algorithm
		{
			get
			{
				return FAlgorithm;
			}

			set
			{
				FAlgorithm = value;
			}

		}

		public byte[] Digest
		{
			get
			{
				return FDigest;
			}

			set
			{
				FDigest = value;
			}

		}

		public byte DigestType
		{
			get
			{
				return FDigestType;
			}

			set
			{
				FDigestType = value;
			}

		}

		public ushort KeyTag
		{
			get
			{
				return FKeyTag;
			}

			set
			{
				FKeyTag = value;
			}

		}

		#endregion
	}


	#region Declarations
	/// <summary>
	/// Encapsulates DNS NSEC record.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElDNSNextSecureRecord : TElDNSResourceRecord
	{
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElDNSResourceRecord.MetaClass
		{
			public new static TElDNSNextSecureRecord.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			#region Methods

			protected internal MetaClass() : base()
			{
			}

			#endregion

			#region Properties
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElDNSNextSecureRecord);
				}
			}
			#endregion

			public override object @new()
			{
				return new TElDNSNextSecureRecord();
			}

			#region Fields

			internal static readonly TElDNSNextSecureRecord.MetaClass instance = new TElDNSNextSecureRecord.MetaClass();
			#endregion
		}


		#region Methods
		protected internal string FNextDomainName;
		/// <summary>
		/// Type bitmap: the bit for type code N sits in byte N &gt;&gt; 3 at the position chosen by
		/// Bits[N &amp; 7]. Each run of 32 bytes covers 256 codes and forms one window on the wire.
		/// </summary>
		protected internal byte[] FResources;
		/// <summary>
		/// Code 46 maps to byte 5, bit index 6; any code past the end of the array reads as false.
		/// </summary>
		protected internal bool GetResourceByCode(ushort Index)
		{
			bool result = false;
			ushort I;

			#region if
			I = (System.UInt16)(((System.UInt32)Index) >> 3);
			if (I >= (FResources == null ? 0 : FResources.Length))
				return result;
			#endregion

			Index &= 7;
			return (FResources[I] & __Global.Bits[Index]) != 0;
		}

		protected internal bool GetResourceByType(TSBDNSResourceType Index)
		{
			return GetResourceByCode(SBDNSSECUtils.__Global.ResourceTypeToCode(Index));
		}

		/// <summary>
		/// Setting a code beyond the array grows it to I + 1 bytes, so code 257 grows it to 33
		/// bytes; clearing such a code changes nothing.
		/// </summary>
		protected internal void SetResourceByCode(ushort Index, bool Value)
		{
			ushort I = (System.UInt16)(((System.UInt32)Index) >> 3);
			if (I >= (FResources == null ? 0 : FResources.Length))
			{
				if (Value == false)
					return;
				SBUtils.__Global.SetLength(ref FResources, I + 1);
			}
			Index &= 7;
			if (Value)
				FResources[I] = (byte)((byte)(FResources[I]) | (byte)(__Global.Bits[Index]));
			else
				FResources[I] = (byte)((byte)(FResources[I]) & (byte)(__Global.NotBits[Index]));
		}

		protected internal void SetResourceByType(TSBDNSResourceType Index, bool Value)
		{
			SetResourceByCode(SBDNSSECUtils.__Global.ResourceTypeToCode(Index), Value);
		}

		/// <summary>
		/// Counts the name as its length plus 2, then adds a 2-byte header and the bytes up to the
		/// last nonzero one for each window. With nonzero bytes only at 5 and 33, the windows add
		/// 2+6 and 2+2.
		/// </summary>
		protected internal override int CalcRData()
		{
			int result;
			int I, J;
			result = (FNextDomainName == null ? 0 : FNextDomainName.Length) + 2;
			J = 0;
			// Bytes are grouped in runs of 32; a 2-byte header is added for every run that holds a
			// nonzero byte.
			for (I = 0; I <= (FResources == null ? 0 : FResources.Length) - 1; I++)
			{
				// J holds the last nonzero offset plus one, so trailing zero bytes in a window are
				// not counted and all-zero windows add nothing.
				if ((J > 0) && ((I & 31) == 0))
				{
					result += 2;
					result += J;
					J = 0;
				}

				if (FResources[I] != 0)
					J = (I & 31) + 1;
			}

			if (J > 0)
			{
				result += 2;
				result += J;
			}

			return result;
		}

		/// <summary>
		/// Must produce the same byte count as CalcRData, since that figure is used as the RDATA
		/// size.
		/// </summary>
		protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
		{
			int I, BlockNum = default(int), Count = 0;

			SBDNSSECUtils.__Global.WriteDomainName(FNextDomainName, ref Buffer, ref Index);
			// Walks the same 32-byte groups as CalcRData and writes only groups holding a nonzero
			// byte.
			for (I = 0; I <= (FResources == null ? 0 : FResources.Length) - 1; I++)
			{
				if ((Count > 0) && ((I & 31) == 0))
				{
					StoreNonZeroBlock(ref BlockNum, I, Buffer, ref Index, Count);
					Count = 0;
				}

				if (FResources[I] != 0)
					Count = (I & 31) + 1;
			}

			// Flushes the last group, which the loop never reaches at a 32-byte boundary.
			if (Count > 0)
				StoreNonZeroBlock(ref BlockNum, I, Buffer, ref Index, Count);
		}

		private void StoreNonZeroBlock(ref int BlockNum, int I, byte[] Buffer, ref int Index, int Count)
		{
			BlockNum = (I - 1) >> 5;
			// Window number and length are each stored as one byte, followed by Count bitmap bytes
			// taken from the window's start at BlockNum * 32.
			Buffer[Index] = (byte)BlockNum;
			Index = Index + 1;
			Buffer[Index] = (byte)Count;
			Index = Index + 1;
			System.Buffer.BlockCopy(FResources, BlockNum << 5, Buffer, Index, Count);
			Index = Index + Count;
		}


		protected override void Dispose(bool Disposing)
		{
			if (ep)
				return;
			try
			{
				if (Disposing)
					FResources = null;
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}

		/// <summary>
		/// Initializes an instance of the TElDNSNextSecureRecord class.
		/// </summary>
		public TElDNSNextSecureRecord() : base()
		{
			// A new record has an empty next name and an empty bitmap, so CalcRData gives 2 before
			// any types are set.
			this.FNextDomainName = "";
			SBUtils.__Global.SetLength(ref FResources, 0);
			this.ResourceType = TSBDNSResourceType.dnsNextSecure;
		}

		public override void Assign(TElDNSResourceRecord Source)
		{
			base.Assign(Source);
			if (Source is TElDNSNextSecureRecord)
			{
				FNextDomainName = (Source as TElDNSNextSecureRecord).FNextDomainName;
				FResources = SBUtils.__Global.CloneArray((Source as TElDNSNextSecureRecord).FResources);
			}
		}

		/// <summary>
		/// After the next domain name, the data is a series of windows, each a window number, a
		/// length byte, then that many bitmap bytes. Parsing stops without error if a header is cut
		/// short or a length runs past the data.
		/// </summary>
		public override void Read(byte[] Buffer, ref ushort Offset)
		{
			base.Read(Buffer, ref Offset);
			ushort FDataOffset = 0;
			FNextDomainName = SBDNSSECUtils.__Global.ReadDomainName(FData, ref FDataOffset);
			ushort A;
			while (FDataOffset < (FData == null ? 0 : FData.Length))
			{
				A = FData[FDataOffset];
				FDataOffset++;
				if (FDataOffset >= (FData == null ? 0 : FData.Length))
					return;
				byte B = FData[FDataOffset];
				FDataOffset++;
				if (B > (FData == null ? 0 : FData.Length) - FDataOffset)
					return;
				if (B > 0)
				{
					// The bitmap only grows, so bytes set by earlier windows stay; window 1 with
					// length 2 needs 34 bytes.
					if ((FResources == null ? 0 : FResources.Length) < (A << 5) + B)
						SBUtils.__Global.SetLength(ref FResources, (A << 5) + B);
					// Copies the window's bytes to offset window * 32, placing each code's bit
					// where GetResourceByCode looks for it.
					System.Buffer.BlockCopy(FData, FDataOffset, FResources, (A << 5), B);
					FDataOffset = (System.UInt16)(FDataOffset + B);
				}

			}

		}

		public override TElDNSResourceRecord.MetaClass GetMetaClass()
		{
			return TElDNSNextSecureRecord.MetaClass.instance;
		}
		#endregion


		#region Properties
		public string NextDomainName
		{
			get
			{
				return FNextDomainName;
			}

			set
			{
				FNextDomainName = value;
			}

		}

		/// <summary>
		/// The indexer is published under the name ResourceByCode and reads or sets the bitmap bit
		/// for a raw type code.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("ResourceByCode")]
		public bool this[ushort Index]
		{
			get
			{
				return GetResourceByCode(Index);
			}

			set
			{
				SetResourceByCode(Index, value);
			}

		}

		/// <summary>
		/// Converts the type enum to its numeric code through ResourceTypeToCode, then reads the
		/// bitmap bit for that code.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public bool get_ResourceByType(TSBDNSResourceType Index)
		{
			return GetResourceByType(Index);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void set_ResourceByType(TSBDNSResourceType Index, bool value)
		{
			SetResourceByType(Index, value);
		}
		#endregion


	}
	#endregion


}
