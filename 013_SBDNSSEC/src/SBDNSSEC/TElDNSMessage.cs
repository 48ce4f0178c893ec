/*
 * Holds one DNS message and converts it to and from the wire format. Read clears the message,
 * decodes the 12-byte header, then reads the question, answer, authority and additional sections
 * in that order, advancing a shared offset through the buffer. Any extensions record found among
 * the additionals is moved into Extensions. Write emits the header, the four sections and, when
 * Extensions is enabled, a trailing extensions record. Numeric codes and their enum forms
 * (OpCode/Operation, RCode/ResponseCode) are kept in step by the setters and by UnpackFlags.
 */
using System;

using SBConstants;
using SBDNSSECTypes;
using SBDNSSECUtils;
using SBStreams;
using SBStrUtils;
using SBUtils;
using SBSocket;




namespace SBDNSSEC
{
	public class TElDNSMessage 
    {
        public class MetaClass 
        {
            public virtual System.Type ActualType { get { return typeof(TElDNSMessage); } }
            public virtual Object @new() { return new TElDNSMessage(); }

            protected internal MetaClass() { }
            public static MetaClass Instance { get { return instance; } }
            internal static readonly MetaClass instance = new MetaClass();
        }


        protected internal bool FAuthenticated;

        protected internal bool FAuthoritative;

        protected internal bool FCheckingDisabled;

        protected internal TElDNSMessageExtensions FExtensions;

        protected internal ushort FID;

        /// <summary>
        /// Raw response code; Read may widen it beyond 4 bits by merging the extensions record's
        /// code, while PackFlags writes only the low 4 bits.
        /// </summary>
        protected internal ushort FRCode;

        /// <summary>
        /// Raw 4-bit opcode kept alongside FOperation; SetOpCode and SetOperation update both so
        /// they agree.
        /// </summary>
        protected internal byte FOpCode;

        protected internal TSBDNSOperationCode FOperation;

        protected internal bool FRecursionAvailable;

        protected internal bool FRecursionDesired;

        protected internal TSBDNSResponseCode FResponseCode;

        protected internal bool FTruncated;

        protected internal TSBDNSMessageType FType;

        protected internal TElDNSQuestionList FQuestions;

        protected internal TElDNSResourceRecordSet FAnswers;

        protected internal TElDNSResourceRecordSet FAuthorities;

        protected internal TElDNSResourceRecordSet FAdditionals;

        protected internal bool FZ;



        /// <summary>
        /// Builds the 16-bit header flags word: bit 15 for a response, opcode in bits 11-14, then
        /// AA, TC, RD, RA, Z, AD and CD from bit 10 down to bit 4, and the rcode in the low 4 bits.
        /// Example: a response with RecursionDesired, RecursionAvailable and RCode 3 packs to
        /// 32768+256+128+3 = 33155.
        /// </summary>
        protected internal virtual ushort PackFlags()
		{
			ushort result; 
			result = 0;
			if (FType == TSBDNSMessageType.dnsResponse)
				result = (ushort)(result | (ushort)32768);
			// Masks to 4 bits before shifting so an opcode above 15 cannot spill into the QR bit.
			result = (ushort)(result | (ushort)((int)(FOpCode & 15) << 11));
			if (FAuthoritative)
				result = (ushort)(result | (ushort)1024);
			if (FTruncated)
				result = (ushort)(result | (ushort)512);
			if (FRecursionDesired)
				result = (ushort)(result | (ushort)256);
			if (FRecursionAvailable)
				result = (ushort)(result | (ushort)128);
			if (FZ)
				result = (ushort)(result | (ushort)64);
			if (FAuthenticated)
				result = (ushort)(result | (ushort)32);
			if (FCheckingDisabled)
				result = (ushort)(result | (ushort)16);
			result = (ushort)(result | (ushort)(FRCode & 15));
			return result;
		}


		/// <summary>
		/// Inverse of PackFlags; also derives FOperation and FResponseCode from the raw codes so
		/// both representations match the wire.
		/// </summary>
		protected internal virtual void UnpackFlags(ushort Value)
		{
			if ((Value & 32768) == 0)
				FType = TSBDNSMessageType.dnsQuery;
			else
				FType = TSBDNSMessageType.dnsResponse;
			// 30720 masks bits 11-14, the opcode field.
			FOpCode = (byte)((Value & 30720) >> 11);
			FOperation = SBDNSSECUtils.__Global.OpCodeToOperationCode(FOpCode);
			FAuthoritative = !((Value & 1024) == 0);
			FTruncated = !((Value & 512) == 0);
			FRecursionDesired = !((Value & 256) == 0);
			FRecursionAvailable = !((Value & 128) == 0);
			FZ = !((Value & 64) == 0);
			FAuthenticated = !((Value & 32) == 0);
			FCheckingDisabled = !((Value & 16) == 0);
			FRCode = (ushort)(Value & 15);
			FResponseCode = SBDNSSECUtils.__Global.RCodeToResponseCode(FRCode, true);
		}


		/// <summary>
		/// Appends a new question and lets it parse itself, advancing Offset past it.
		/// </summary>
		protected internal virtual void ReadQuestion(byte[] Buffer, ref ushort Offset)
		{
			TElDNSQuestion V; 
			V = FQuestions.Add();
			V.Read(Buffer, ref Offset);
		}


		/// <summary>
		/// Reads the common record header (owner name, 2-byte type, 2-byte class, 4-byte TTL), then
		/// either skips the record or adds a typed record to Records that reads its own data and
		/// moves Offset past it.
		/// </summary>
		protected internal virtual void ReadResourceRecord(byte[] Buffer, ref ushort Offset, TElDNSResourceRecordSet Records)
		{
			string V; 
			ushort RType; 
			ushort RClass; 
			uint RTTL; 
			TElDNSResourceRecord Record;  
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);
			V = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref Offset);
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);
			RType = SBUtils.__Global.SwapUInt16(Buffer, Offset);
			Offset += 2;
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);
			RClass = SBUtils.__Global.SwapUInt16(Buffer, Offset);
			Offset += 2;
			SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);
			RTTL = SBUtils.__Global.SwapUInt32(Buffer, Offset);
			Offset += 4;
			// Records with a type other than 41 and a class other than 1 are not stored: the
			// 2-byte data length is read and Offset jumps over that many bytes. RType is reused
			// here to hold the length.
			if (RType != 41 && RClass != 1)
			{
				SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);
				RType = SBUtils.__Global.SwapUInt16(Buffer, Offset);
				Offset += 2;
				Offset += RType;
				return;
			}
			// The record object's class is chosen from the numeric type, so its Read parses the
			// type-specific data.
			Record = Records.Add(SBDNSSECUtils.__Global.ResourceCodeToType(RType));
			Record.Name = V;
			Record.ResourceClass = RClass;
			Record.ResourceCode = RType;
			Record.TimeToLive = RTTL;
			Record.Read(Buffer, ref Offset);
		}


		/// <summary>
		/// The collection setters copy the contents of Value into the existing owned list instead
		/// of replacing it, so references taken from the properties remain valid.
		/// </summary>
		protected internal void SetAdditionals(TElDNSResourceRecordSet Value)
		{
			FAdditionals.Assign(Value);
		}


		protected internal void SetAnswers(TElDNSResourceRecordSet Value)
		{
			FAnswers.Assign(Value);
		}


		protected internal void SetAuthorities(TElDNSResourceRecordSet Value)
		{
			FAuthorities.Assign(Value);
		}


		protected internal void SetExtensions(TElDNSMessageExtensions Value)
		{
			FExtensions.Assign(Value);
		}


		protected internal void SetQuestions(TElDNSQuestionList Value)
		{
			FQuestions.Assign(Value);
		}


		/// <summary>
		/// Converts only when the value changes; setting the same value leaves FOperation
		/// untouched.
		/// </summary>
		protected internal void SetOpCode(byte Value)
		{
			if (FOpCode != Value)
			{
				FOperation = SBDNSSECUtils.__Global.OpCodeToOperationCode(Value);
				FOpCode = Value;
			}
		}


		protected internal void SetOperation(TSBDNSOperationCode Value)
		{
			if (FOperation != Value)
			{
				FOpCode = SBDNSSECUtils.__Global.OperationCodeToOpCode(Value);
				FOperation = Value;
			}
		}


		protected internal void SetRCode(ushort Value)
		{
			if (FRCode != Value)
			{
				FResponseCode = SBDNSSECUtils.__Global.RCodeToResponseCode(Value, true);
				FRCode = Value;
			}
		}


		protected internal void SetResponseCode(TSBDNSResponseCode Value)
		{
			if (FResponseCode != Value)
			{
				FRCode = SBDNSSECUtils.__Global.ResponseCodeToRCode(Value);
				FResponseCode = Value;
			}
		}


		/// <summary>
		/// Defaults describe an empty standard query with no error; Clear sets different values
		/// (unknown operation and response code).
		/// </summary>
		public TElDNSMessage() : base()
		{
			FID = 0;
			FAuthoritative = false;
			FOperation = TSBDNSOperationCode.dnsStandardQuery;
			FRecursionAvailable = false;
			FRecursionDesired = false;
			FResponseCode = TSBDNSResponseCode.dnsNoError;
			FTruncated = false;
			FType = TSBDNSMessageType.dnsQuery;
			FExtensions = new TElDNSMessageExtensions();
			FQuestions = new TElDNSQuestionList();
			FAnswers = new TElDNSResourceRecordSet();
			FAuthorities = new TElDNSResourceRecordSet();
			FAdditionals = new TElDNSResourceRecordSet();
			FZ = false;
		}


		/// <summary>
		/// Deep-copies by assigning into this message's own section and extension objects.
		/// </summary>
		public virtual void Assign(TElDNSMessage Source)
		{
			FAuthenticated = Source.FAuthenticated;
			FAuthoritative = Source.FAuthoritative;
			FCheckingDisabled = Source.FCheckingDisabled;
			FExtensions.Assign(Source.FExtensions);
			FID = Source.FID;
			FOpCode = Source.FOpCode;
			FOperation = Source.FOperation;
			FRCode = Source.FRCode;
			FRecursionAvailable = Source.FRecursionAvailable;
			FRecursionDesired = Source.FRecursionDesired;
			FResponseCode = Source.FResponseCode;
			FTruncated = Source.FTruncated;
			FType = Source.FType;
			FQuestions.Assign(Source.FQuestions);
			FAnswers.Assign(Source.FAnswers);
			FAuthorities.Assign(Source.FAuthorities);
			FAdditionals.Assign(Source.FAdditionals);
		}


		public virtual void Clear()
		{
			FAuthenticated = false;
			FAuthoritative = false;
			FCheckingDisabled = false;
			FExtensions.Clear();
			FID = 0;
			FOpCode = (byte)0;
			FOperation = TSBDNSOperationCode.dnsUnknownOperation;
			FRCode = 0;
			FRecursionAvailable = false;
			FRecursionDesired = false;
			FResponseCode = TSBDNSResponseCode.dnsUnknownResponse;
			FTruncated = false;
			FType = TSBDNSMessageType.dnsQuery;
			FQuestions.Clear();
			FAnswers.Clear();
			FAuthorities.Clear();
			FAdditionals.Clear();
		}


		/// <summary>
		/// Parses a complete message; fewer than 12 bytes raises error 42801. The header holds ID,
		/// flags and four 16-bit counts at offsets 0, 2, 4, 6, 8 and 10, all read big-endian.
		/// </summary>
		public virtual void Read(byte[] Buffer)
		{
			int BufSize; 
			int I; 
			int RACount; 
			int RAnCount; 
			int RNsCount; 
			int RNrCount; 
			ushort Offset; 
			// Clearing first means a message reused for several reads never keeps records from an
			// earlier one.
			Clear();
			BufSize = (Buffer == null) ? 0 : Buffer.Length;
			if (BufSize < 12)
				throw new SBDNSSECUtils.EElDNSSECError(string.Format("Invalid DNS message size: {0} (expected at least 12 bytes)", new Object[] { (Buffer == null) ? 0 : Buffer.Length }), 42801, 0);
			FID = SBUtils.__Global.SwapUInt16(Buffer, (uint)0);
			UnpackFlags(SBUtils.__Global.SwapUInt16(Buffer, (uint)2));
			RACount = SBUtils.__Global.SwapUInt16(Buffer, (uint)4);
			RAnCount = SBUtils.__Global.SwapUInt16(Buffer, (uint)6);
			RNsCount = SBUtils.__Global.SwapUInt16(Buffer, (uint)8);
			RNrCount = SBUtils.__Global.SwapUInt16(Buffer, (uint)10);
			// Sections start right after the fixed 12-byte header and are read in wire order, each
			// item moving Offset forward for the next.
			Offset = 12;
			if (RACount > 0)
			{
				int _stop_ = RACount - 1;
				I = 0;
                if (I <= _stop_)
                {
                    _stop_++;
                    do
                    {
                        SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);
                        ReadQuestion(Buffer, ref Offset);
                        ++I;
                    } while (I != _stop_);
                }
			}
			if (RAnCount > 0)
			{
				int _stop_ = RAnCount - 1;
				I = 0;
                if (I <= _stop_)
                {
                    _stop_++;
                    do
                    {
                        SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);
                        ReadResourceRecord(Buffer, ref Offset, FAnswers);
                        ++I;
                    } while (I != _stop_);
                }
			}
			if (RNsCount > 0)
			{
				int _stop_ = RNsCount - 1;
				I = 0;
                if (I <= _stop_)
                {
                    _stop_++;
                    do
                    {
                        SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);
                        ReadResourceRecord(Buffer, ref Offset, FAuthorities);
                        ++I;
                    } while (I != _stop_);
                }
			}
			if (RNrCount > 0)
			{
				int _stop_ = RNrCount - 1;
				I = 0;
                if (I <= _stop_)
                {
                    _stop_++;
                    do
                    {
                        SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);
                        ReadResourceRecord(Buffer, ref Offset, FAdditionals);
                        ++I;
                    } while (I != _stop_);
                }
				{
					int _stop2_ = FAdditionals.Count - 1;
					I = 0;
                    if (I <= _stop2_)
                    {
                        _stop2_++;
                        do
                        {
                            if (FAdditionals[I].ResourceType == TSBDNSResourceType.dnsExtensions)
                            {
                                FExtensions.Assign(FAdditionals[I] as TElDNSExtensionsRecord);
                                FRCode = (ushort)(FRCode | FExtensions.ResponseCode);
                                FExtensions.ResponseCode = FRCode;
                                FAdditionals.Delete(I);
                                break;
                            }
                            ++I;
                        } while (I != _stop2_);
                    }
				}
			}
		}


		/// <summary>
		/// Serializes into a temporary memory stream and copies it to Stream only at the end, so an
		/// exception while building leaves Stream unwritten.
		/// </summary>
		public virtual void Write(System.IO.Stream Stream)
		{
			int I; 
			System.IO.Stream Buf; 
			byte[] pTmp = null;
            Buf = new System.IO.MemoryStream();
			try
			{
				SBUtils.__Global.SwapUInt16(FID, ref pTmp);
				Buf.Write(pTmp, 0, 2);
				SBUtils.__Global.SwapUInt16(PackFlags(), ref pTmp);
				Buf.Write(pTmp, 0, 2);
				SBUtils.__Global.SwapUInt16((ushort)(FQuestions.Count), ref pTmp);
				Buf.Write(pTmp, 0, 2);
				SBUtils.__Global.SwapUInt16((ushort)(FAnswers.Count), ref pTmp);
				Buf.Write(pTmp, 0, 2);
				SBUtils.__Global.SwapUInt16((ushort)(FAuthorities.Count), ref pTmp);
				Buf.Write(pTmp, 0, 2);
				// The additional count includes one extra record when extensions are enabled,
				// matching the extensions record appended after the additionals below.
				if (FExtensions.Enabled)
					SBUtils.__Global.SwapUInt16((ushort)(FAdditionals.Count + 1), ref pTmp);
				else
					SBUtils.__Global.SwapUInt16((ushort)FAdditionals.Count, ref pTmp);
				Buf.Write(pTmp, 0, 2);
				{
					int _stop_ = FQuestions.Count - 1;
					I = 0;
                    if (I <= _stop_)
                    {
                        _stop_++;
                        do
                        {
                            FQuestions[I].Write(Buf);
                            ++I;
                        } while (I != _stop_);
                    }
				}
				{
					int _stop_ = FAnswers.Count - 1;
					I = 0;
                    if (I <= _stop_)
                    {
                        _stop_++;
                        do
                        {
                            FAnswers[I].Write(Buf);
                            ++I;
                        } while (I != _stop_);
                    }
				}
				{
					int _stop_ = FAuthorities.Count - 1;
					I = 0;
                    if (I <= _stop_)
                    {
                        _stop_++;
                        do
                        {
                            FAuthorities[I].Write(Buf);
                            ++I;
                        } while (I != _stop_);
                    }
				}
				{
					int _stop_ = FAdditionals.Count - 1;
					I = 0;
                    if (I <= _stop_)
                    {
                        _stop_++;
                        do
                        {
                            FAdditionals[I].Write(Buf);
                            ++I;
                        } while (I != _stop_);
                    }
				}
				// The extensions record is built from FExtensions at write time rather than stored
				// in FAdditionals, so Read and Write move it in and out of that list
				// symmetrically.
				if (FExtensions.Enabled)
				{
					TElDNSExtensionsRecord Extensions; 
					Extensions = new TElDNSExtensionsRecord();
					try
					{
						Extensions.Flags = FExtensions.Flags;
						Extensions.PayloadSize = FExtensions.PayloadSize;
						Extensions.ResponseCode = FExtensions.ResponseCode;
						Extensions.Version = FExtensions.Version;
						Extensions.Write(Buf);
					}
					finally
					{
						Extensions = null;
					}
				}
				SBStreams.__Global.CopyStream(Buf, Stream, 0, Buf.Length, false);
			}
			finally
			{
				{
					Object R = Buf; SBUtils.__Global.FreeAndNil(ref R); Buf = (R as System.IO.Stream);
				}
				pTmp = null;
			}
		}


        public virtual MetaClass GetMetaClass() { return MetaClass.Instance; }
        public bool Authenticated { get { return FAuthenticated; } set { FAuthenticated = value; } }
        public bool Authoritative { get { return FAuthoritative; } set { FAuthoritative = value; } }
        public bool CheckingDisabled { get { return FCheckingDisabled; } set { FCheckingDisabled = value; } }
        public TElDNSMessageExtensions Extensions { get { return FExtensions; } set { SetExtensions(value); } }
        public ushort ID { get { return FID; } set { FID = value; } }
        public TSBDNSMessageType MessageType { get { return FType; } set { FType = value; } }
        public byte OpCode { get { return FOpCode; } set { SetOpCode(value); } }
        public TSBDNSOperationCode Operation { get { return FOperation; } set { SetOperation(value); } }
        public ushort RCode { get { return FRCode; } set { SetRCode(value); } }
        public bool RecursionAvailable { get { return FRecursionAvailable; } set { FRecursionAvailable = value; } }
        public bool RecursionDesired { get { return FRecursionDesired; } set { FRecursionDesired = value; } }
        public TSBDNSResponseCode ResponseCode { get { return FResponseCode; } set { SetResponseCode(value); } }
        public bool Truncated { get { return FTruncated; } set { FTruncated = value; } }
        public bool Z { get { return FZ; } set { FZ = value; } }
        public TElDNSQuestionList Questions { get { return FQuestions; } set { SetQuestions(value); } }
        public TElDNSResourceRecordSet Answers { get { return FAnswers; } set { SetAnswers(value); } }
        public TElDNSResourceRecordSet Authorities { get { return FAuthorities; } set { SetAuthorities(value); } }
        public TElDNSResourceRecordSet Additionals { get { return FAdditionals; } set { SetAdditionals(value); } }
	} 
}
