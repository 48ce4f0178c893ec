/*
 * Defines six DNS resource record types that parse their own record data and write it back: mail
 * info, mail exchange, text strings, IPv6 address, service location, extensions and public key.
 * Each class overrides Read, which first lets the base class read the common record header and raw
 * data, then decodes the typed fields from either FData or the message buffer. For output,
 * CalcRData reports the record data size and SaveRData writes the fields at a running Index; the
 * extensions record instead overrides Write and emits its whole wire form itself. Assign copies
 * the typed fields after the base fields, and each nested MetaClass singleton lets callers create
 * a record of the matching type through @new.
 */
namespace SBDNSSECTypes {
  using System;
  using System.IO;
  using SBDNSSECUtils;
  using SBStringList;
  using SBUtils;

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  public class TElDNSMailInfoRecord : TElDNSResourceRecord {
    protected internal string FMailboxForErrors;
    protected internal string FResponsibleMailbox;

    /// <summary>
    /// Each domain name counts as its character length plus 2: one extra length byte from splitting
    /// at dots and the closing zero byte. For example, "a.b" (3 characters) is written as 1 'a' 1
    /// 'b' 0, which is 5 bytes.
    /// </summary>
    protected internal override int CalcRData() {
      return ((FMailboxForErrors != null) ? FMailboxForErrors.Length: 0) + 2 + ((FResponsibleMailbox != null) ? FResponsibleMailbox.Length: 0) + 2;
    }

    protected internal override void SaveRData(ref byte[] Buffer, ref int Index) {
      SBDNSSECUtils.__Global.WriteDomainName(this.FMailboxForErrors, ref Buffer, ref Index);
      SBDNSSECUtils.__Global.WriteDomainName(this.FResponsibleMailbox, ref Buffer, ref Index);
    }
    public TElDNSMailInfoRecord() {
      this.FMailboxForErrors = "";
      this.FResponsibleMailbox = "";
      this.ResourceType = TSBDNSResourceType.dnsMailInfo;
    }
    public override void Assign(TElDNSResourceRecord Source) {
      base.Assign(Source);
      if ((Source) is TElDNSMailInfoRecord) {
        this.FMailboxForErrors = (((TElDNSMailInfoRecord)Source).FMailboxForErrors);
        this.FResponsibleMailbox = (((TElDNSMailInfoRecord)Source).FResponsibleMailbox);
      }
    }

    /// <summary>
    /// i keeps the offset from before base.Read and is then moved 2 bytes on. Both names are read
    /// from the whole message Buffer at that position rather than from FData, and only when the
    /// record carries data, so an empty record keeps its current names.
    /// </summary>
    public override void Read(byte[] Buffer, ref ushort Offset) {
      var i = Offset;
      base.Read(Buffer, ref Offset);
      i += 2;
      if ((((FData != null) ? FData.Length: 0) > 0)) {
        this.FMailboxForErrors = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref i);
        this.FResponsibleMailbox = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref i);
      }
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass() => MetaClass.instance;

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : TElDNSResourceRecord.MetaClass {
      protected internal MetaClass() { }
      internal static readonly MetaClass instance = new MetaClass();
      public override Type ActualType {
        get {
          return typeof(TElDNSMailInfoRecord);
        }
      }
      public override object @new() => new TElDNSMailInfoRecord();
      public static new MetaClass Instance {
        get {
          return instance;
        }
      }
    }


    public string MailboxForErrors {
      get {
        return this.FMailboxForErrors;
      }
      set {
        this.FMailboxForErrors = value;
      }
    }

    public string ResponsibleMailbox {
      get {
        return this.FResponsibleMailbox;
      }
      set {
        this.FResponsibleMailbox = value;
      }
    }
}

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  public class TElDNSMailExchangeRecord : TElDNSResourceRecord {
    protected internal string FExchange;
    protected internal ushort FPreference;

    /// <summary>
    /// This is 2 bytes of preference plus the exchange name at its length plus 2. For example,
    /// "mail.example.com" (16 characters) gives 2 + 16 + 2 = 20, matching 2 bytes of preference and
    /// 18 bytes for 4mail7example3com0.
    /// </summary>
    protected internal override int CalcRData() {
      return 2 + ((FExchange != null) ? FExchange.Length: 0) + 2;
    }

    /// <summary>
    /// The order matters: the big-endian preference comes first, then the exchange name, so the
    /// layout matches what Read expects.
    /// </summary>
    protected internal override void SaveRData(ref byte[] Buffer, ref int Index) {
      SBUtils.__Global.SwapUInt16(this.FPreference, ref Buffer, ref Index);
      SBDNSSECUtils.__Global.WriteDomainName(this.FExchange, ref Buffer, ref Index);
    }
    public TElDNSMailExchangeRecord() {
      this.FExchange = "";
      this.FPreference = 0;
      this.ResourceType = TSBDNSResourceType.dnsMailExchange;
    }
    public override void Assign(TElDNSResourceRecord Source) {
      base.Assign(Source);
      if ((Source) is TElDNSMailExchangeRecord) {
        this.FExchange = (((TElDNSMailExchangeRecord)Source).FExchange);
        this.FPreference = (((TElDNSMailExchangeRecord)Source).FPreference);
      }
    }

    /// <summary>
    /// Like the mail info record, this reads from the message Buffer at the pre-header offset plus
    /// 2, not from FData. CheckBufferBounds runs before each field is read.
    /// </summary>
    public override void Read(byte[] Buffer, ref ushort Offset) {
      var i = Offset;
      base.Read(Buffer, ref Offset);
      i += 2;
      if ((((FData != null) ? FData.Length: 0) > 0)) {
        SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, i);
        this.FPreference = SBUtils.__Global.SwapUInt16(Buffer, (uint)i);
        i += 2;
        SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, i);
        this.FExchange = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref i);
      }
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass() => MetaClass.instance;

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : TElDNSResourceRecord.MetaClass {
      protected internal MetaClass() { }
      internal static readonly MetaClass instance = new MetaClass();
      public override Type ActualType {
        get {
          return typeof(TElDNSMailExchangeRecord);
        }
      }
      public override object @new() => new TElDNSMailExchangeRecord();
      public static new MetaClass Instance {
        get {
          return instance;
        }
      }
    }


    public string Exchange {
      get {
        return this.FExchange;
      }
      set {
        this.FExchange = value;
      }
    }

    public ushort Preference {
      get {
        return this.FPreference;
      }
      set {
        this.FPreference = value;
      }
    }
}

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  public class TElDNSTextStringsRecord : TElDNSResourceRecord {
    /// <summary>
    /// Holds the decoded character strings in order. Each one becomes a single length-prefixed
    /// string in the record data.
    /// </summary>
    protected internal TElStringList FLines;

    protected internal int GetCount() => FLines.Count;

    protected internal string GetLine(int Index) {

      return FLines[Index];
    }

    protected internal void SetLine(int Index, string Value) {
      FLines[Index] = Value;
    }

    /// <summary>
    /// The total is one length byte plus the encoded byte count for each line. Counting bytes from
    /// BytesOfString rather than characters means multi-byte characters are counted correctly. An
    /// empty list gives 0.
    /// </summary>
    protected internal override int CalcRData() {
      int Result = 0;
      byte[] C = null;
      try {
        C = SBUtils.__Global.EmptyArray;
        var stop0 = FLines.Count - 1;
        for (int I = 0; I <= stop0; I++) {
          C = SBUtils.__Global.BytesOfString(FLines[I]);
          Result += 1 + ((C != null) ? C.Length: 0);
        }
      }
      finally {
        C = null;
      }
      return Result;
    }

    protected internal override void SaveRData(ref byte[] Buffer, ref int Index) {
      var stop0 = FLines.Count - 1;
      for (int I = 0; I <= stop0; I++) {
        SBDNSSECUtils.__Global.WriteString(FLines[I], ref Buffer, ref Index);
      }
    }
    public TElDNSTextStringsRecord() {
      this.FLines = new TElStringList();
      this.ResourceType = TSBDNSResourceType.dnsTextStrings;
    }
    public override void Assign(TElDNSResourceRecord Source) {
      base.Assign(Source);
      if ((Source) is TElDNSTextStringsRecord)
        this.FLines.Assign((((TElDNSTextStringsRecord)Source).FLines));
    }

    public override void Read(byte[] Buffer, ref ushort Offset) {
      base.Read(Buffer, ref Offset);
      for (int I = 0; I < ((FData != null) ? FData.Length: 0); I++)
        if (FData[I] > 0) {
          // This is reached when the declared length runs past the end of FData. CheckBufferBounds
          // is then given the array length itself as the index.
          if (I + FData[I] >= FData.Length)
            SBDNSSECUtils.__Global.CheckBufferBounds(FData, (ushort)FData.Length);
          string S = SBUtils.__Global.StringOfBytes(FData, I + 1, FData[I]);
          FLines.Add(S);
          I += FData[I];
        }
      SBUtils.__Global.SetLength(ref FData, 0);
    }

    /// <summary>
    /// Returns the index that the string list assigns to the new line.
    /// </summary>
    public int Add(string S) => FLines.Add(S);
    public void Clear() => FLines.Clear();
    public void Delete(int Index) => FLines.RemoveAt(Index);
    public override TElDNSResourceRecord.MetaClass GetMetaClass() => MetaClass.instance;

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : TElDNSResourceRecord.MetaClass {
      protected internal MetaClass() { }
      internal static readonly MetaClass instance = new MetaClass();
      public override Type ActualType {
        get {
          return typeof(TElDNSTextStringsRecord);
        }
      }
      public override object @new() => new TElDNSTextStringsRecord();
      public static new MetaClass Instance {
        get {
          return instance;
        }
      }
    }


    public int Count {
      get {
        return GetCount();
      }
    }

    /// <summary>
    /// Exposed to other .NET languages under the indexer name Lines. Reading or writing an index
    /// goes straight to the string list, so an out-of-range index fails there.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("Lines")]
    public string this[int Index] {
      get {
        return GetLine(Index);
      }
      set {
        SetLine(Index, value);
      }
    }
}

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  public class TElDNSIPv6AddressRecord : TElDNSResourceRecord {
    protected internal string FAddress;

    /// <summary>
    /// An IPv6 address is always 16 bytes of record data, whatever FAddress holds.
    /// </summary>
    protected internal override int CalcRData() => 16;

    protected internal override void SaveRData(ref byte[] Buffer, ref int Index) => SBDNSSECUtils.__Global.WriteIPv6Address(this.FAddress, ref Buffer, ref Index);

    public TElDNSIPv6AddressRecord() {
      this.FAddress = "";
      this.ResourceType = TSBDNSResourceType.dnsIPv6Address;
    }
    public override void Assign(TElDNSResourceRecord Source) {
      base.Assign(Source);
      if ((Source) is TElDNSIPv6AddressRecord)
        this.FAddress = (((TElDNSIPv6AddressRecord)Source).FAddress);
    }

    /// <summary>
    /// The record data must be exactly 16 bytes; any other length, including none, raises
    /// EElDNSSECError before FAddress changes. The text form comes from IPv6ToString.
    /// </summary>
    public override void Read(byte[] Buffer, ref ushort Offset) {
      base.Read(Buffer, ref Offset);
      if ((((FData != null) ? FData.Length: 0) != 16))
        throw new SBDNSSECUtils.EElDNSSECError(string.Format("Invalid IPv6 (AAAA) record data size: {0} (expected 16 bytes)", ((FData != null) ? FData.Length: 0)), 42807, 0);
      FAddress = SBDNSSECUtils.__Global.IPv6ToString(FData);
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass() => MetaClass.instance;

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : TElDNSResourceRecord.MetaClass {
      protected internal MetaClass() { }
      internal static readonly MetaClass instance = new MetaClass();
      public override Type ActualType {
        get {
          return typeof(TElDNSIPv6AddressRecord);
        }
      }
      public override object @new() => new TElDNSIPv6AddressRecord();
      public static new MetaClass Instance {
        get {
          return instance;
        }
      }
    }


    public string Address {
      get {
        return this.FAddress;
      }
      set {
        this.FAddress = value;
      }
    }
}

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  public class TElDNSServiceLocationRecord : TElDNSResourceRecord {
    /// <summary>
    /// FDomain, FProtocol and FService are taken from the owner name by Read. They are not written
    /// by SaveRData, which only emits priority, weight, port and target.
    /// </summary>
    protected internal string FDomain;
    protected internal ushort FPort;
    protected internal ushort FPriority;
    protected internal string FProtocol;
    protected internal string FService;
    protected internal string FTarget;
    protected internal ushort FWeight;

    /// <summary>
    /// This is three 2-byte numbers (6) plus the target name at its length plus 2.
    /// </summary>
    protected internal override int CalcRData() {
      return 6 + ((FTarget != null) ? FTarget.Length: 0) + 2;
    }

    protected internal override void SaveRData(ref byte[] Buffer, ref int Index) {
      SBUtils.__Global.SwapUInt16(this.FPriority, ref Buffer, ref Index);
      SBUtils.__Global.SwapUInt16(this.FWeight, ref Buffer, ref Index);
      SBUtils.__Global.SwapUInt16(this.FPort, ref Buffer, ref Index);
      SBDNSSECUtils.__Global.WriteDomainName(this.FTarget, ref Buffer, ref Index);
    }
    public TElDNSServiceLocationRecord() {
      this.FDomain = "";
      this.FPort = 0;
      this.FPriority = 0;
      this.FProtocol = "";
      this.FService = "";
      this.FTarget = "";
      this.FWeight = 0;
      this.ResourceType = TSBDNSResourceType.dnsServiceLocation;
    }
    public override void Assign(TElDNSResourceRecord Source) {
      base.Assign(Source);
      if ((Source) is TElDNSServiceLocationRecord) {
        this.FDomain = (((TElDNSServiceLocationRecord)Source).FDomain);
        this.FPort = (((TElDNSServiceLocationRecord)Source).FPort);
        this.FPriority = (((TElDNSServiceLocationRecord)Source).FPriority);
        this.FProtocol = (((TElDNSServiceLocationRecord)Source).FProtocol);
        this.FService = (((TElDNSServiceLocationRecord)Source).FService);
        this.FTarget = (((TElDNSServiceLocationRecord)Source).FTarget);
        this.FWeight = (((TElDNSServiceLocationRecord)Source).FWeight);
      }
    }

    /// <summary>
    /// Splits the owner name _SERVICE._PROTOCOL.DOMAIN. For example, with "_sip._tcp.example.com",
    /// P=4 gives service "sip". Removing 5 characters leaves "_tcp.example.com", whose P=4 gives
    /// protocol "tcp", and the domain is "example.com". The owner name and what follows the first
    /// dot must each be at least 2 characters and begin with '_', or EElDNSSECError is raised.
    /// </summary>
    public override void Read(byte[] Buffer, ref ushort Offset) {
      base.Read(Buffer, ref Offset);
      FDomain = "";
      FProtocol = "";
      FService = "";
      if ((((FName != null) ? FName.Length: 0) < 2 || FName[0] != '_'))
        throw new SBDNSSECUtils.EElDNSSECError(string.Format("Invalid Service Location name format: {0} (expected _SERVICE._PROTOCOL.DOMAIN.NAME)", FName), 42813, 0);
      string S = FName;
      int P = S.IndexOf('.');
      // With no dot left, the whole remainder, leading underscore included, becomes the service.
      // Read returns without touching priority, weight, port or target.
      if (P < 0) {
        FService = S;
        return;
      }
      FService = S.Substring(1, P - 1);
      S = S.Remove(0, P + 1);
      if ((((S != null) ? S.Length: 0) < 2 || S[0] != '_'))
        throw new SBDNSSECUtils.EElDNSSECError(string.Format("Invalid Service Location name format: {0} (expected _SERVICE._PROTOCOL.DOMAIN.NAME)", FName), 42813, 0);
      P = S.IndexOf('.');
      // As with the service, a missing dot ends Read early, leaving the numeric fields and target
      // as they were.
      if (P < 0) {
        FProtocol = S;
        return;
      }
      FProtocol = S.Substring(1, P - 1);
      S = S.Remove(0, P + 1);
      FDomain = S;
      // The record data is decoded from FData starting at offset 0, in order: priority, weight,
      // port, each a big-endian 16-bit value, then the target name.
      ushort Pos = 0;
      FPriority = SBUtils.__Global.SwapUInt16(FData, (uint)Pos);
      Pos += 2;
      FWeight = SBUtils.__Global.SwapUInt16(FData, (uint)Pos);
      Pos += 2;
      FPort = SBUtils.__Global.SwapUInt16(FData, (uint)Pos);
      Pos += 2;
      FTarget = SBDNSSECUtils.__Global.ReadDomainName(FData, ref Pos);
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass() => MetaClass.instance;

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : TElDNSResourceRecord.MetaClass {
      protected internal MetaClass() { }
      internal static readonly MetaClass instance = new MetaClass();
      public override Type ActualType {
        get {
          return typeof(TElDNSServiceLocationRecord);
        }
      }
      public override object @new() => new TElDNSServiceLocationRecord();
      public static new MetaClass Instance {
        get {
          return instance;
        }
      }
    }


    public string Domain {
      get {
        return this.FDomain;
      }
      set {
        this.FDomain = value;
      }
    }

    public ushort Port {
      get {
        return this.FPort;
      }
      set {
        this.FPort = value;
      }
    }

    public ushort Priority {
      get {
        return this.FPriority;
      }
      set {
        this.FPriority = value;
      }
    }

    public string Protocol {
      get {
        return this.FProtocol;
      }
      set {
        this.FProtocol = value;
      }
    }

    public string Service {
      get {
        return this.FService;
      }
      set {
        this.FService = value;
      }
    }

    public string Target {
      get {
        return this.FTarget;
      }
      set {
        this.FTarget = value;
      }
    }

    public ushort Weight {
      get {
        return this.FWeight;
      }
      set {
        this.FWeight = value;
      }
    }
}

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  public class TElDNSExtensionsRecord : TElDNSResourceRecord {
    protected internal ushort FFlags;
    protected internal ushort FPayloadSize;
    protected internal ushort FResponseCode;
    protected internal byte FVersion;

    /// <summary>
    /// Bit 0x8000, the top bit of the 16-bit flags, is the DNSSEC OK bit. Setting it with |= and
    /// clearing it with the mask 32767 (0x7FFF) leaves every other flag bit unchanged.
    /// </summary>
    protected internal bool GetDNSSECOK() => ((FFlags & 32768) != 0);

    protected internal void SetDNSSECOK(bool Value) {
      if (Value)
        FFlags |= 32768;
      else
        FFlags &= 32767;
    }
    public TElDNSExtensionsRecord() {
      this.FFlags = 0;
      this.FPayloadSize = 0;
      this.FResponseCode = 0;
      this.FVersion = 0;
      this.ResourceType = TSBDNSResourceType.dnsExtensions;
    }
    public override void Assign(TElDNSResourceRecord Source) {
      base.Assign(Source);
      if ((Source) is TElDNSExtensionsRecord) {
        this.FFlags = (((TElDNSExtensionsRecord)Source).FFlags);
        this.FPayloadSize = (((TElDNSExtensionsRecord)Source).FPayloadSize);
        this.FResponseCode = (((TElDNSExtensionsRecord)Source).FResponseCode);
        this.FVersion = (((TElDNSExtensionsRecord)Source).FVersion);
      }
    }

    /// <summary>
    /// Reuses the header fields for extension data. The class slot becomes the payload size, and
    /// the 32-bit TTL is split into the extended response code (top byte), the version (next byte)
    /// and the flags (low 16 bits). The name, class and TTL are then set to empty or zero before
    /// base.Read runs.
    /// </summary>
    public override void Read(byte[] Buffer, ref ushort Offset) {
      FName = "";
      FPayloadSize = FClass;
      FClass = 0;
      // Shifting right by 20 and masking with 0x0FF0 keeps the top TTL byte, already moved up by 4
      // bits. For example, a top byte of 0x01 gives a response code of 0x010 = 16. Write shifts it
      // back down by 4.
      FResponseCode = (ushort)(FTimeToLive >> 20 & 0x0FF0);
      FVersion = (byte)(FTimeToLive >> 16);
      FFlags = (ushort)FTimeToLive;
      FTimeToLive = 0;
      base.Read(Buffer, ref Offset);
    }

    /// <summary>
    /// Writes the record by hand instead of using the base layout. The fields are, in order: a zero
    /// byte for the root name, the type code, the payload size in the class slot, then the response
    /// code's upper byte and the version in the first TTL half. These are followed by the flags in
    /// the second TTL half, the data length, and finally the data bytes. Each 16-bit value goes
    /// through the same 2-byte Buffer, big-endian.
    /// </summary>
    public override void Write(Stream Stream) {
      var Buffer = default(byte[]);
      try {
        SBUtils.__Global.SetLength(ref Buffer, 2);  Buffer[0] = 0;
        Stream.WriteByte(0);
        SBUtils.__Global.SwapUInt16(FTypeCode, ref Buffer);
        Stream.Write(Buffer, 0, 2);
        SBUtils.__Global.SwapUInt16(FPayloadSize, ref Buffer);
        Stream.Write(Buffer, 0, 2);
        // Only bits 4 to 11 of FResponseCode survive here, matching how Read stores them.
        Buffer[0] = (byte)(FResponseCode >> 4);
        Buffer[1] = FVersion;
        Stream.Write(Buffer, 0, 2);
        SBUtils.__Global.SwapUInt16(FFlags, ref Buffer);
        Stream.Write(Buffer, 0, 2);
        SBUtils.__Global.SwapUInt16((ushort)((FData != null) ? FData.Length: 0), ref Buffer);
        Stream.Write(Buffer, 0, 2);
        if ((((FData != null) ? FData.Length: 0) > 0))
          Stream.Write(FData, 0, FData.Length);
      }
      finally {
        Buffer = null;
      }
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass() => MetaClass.instance;

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : TElDNSResourceRecord.MetaClass {
      protected internal MetaClass() { }
      internal static readonly MetaClass instance = new MetaClass();
      public override Type ActualType {
        get {
          return typeof(TElDNSExtensionsRecord);
        }
      }
      public override object @new() => new TElDNSExtensionsRecord();
      public static new MetaClass Instance {
        get {
          return instance;
        }
      }
    }


    public bool DNSSECOK {
      get {
        return GetDNSSECOK();
      }
      set {
        SetDNSSECOK(value);
      }
    }

    public ushort Flags {
      get {
        return this.FFlags;
      }
      set {
        this.FFlags = value;
      }
    }

    public ushort PayloadSize {
      get {
        return this.FPayloadSize;
      }
      set {
        this.FPayloadSize = value;
      }
    }

    public ushort ResponseCode {
      get {
        return this.FResponseCode;
      }
      set {
        this.FResponseCode = value;
      }
    }

    public byte Version {
      get {
        return this.FVersion;
      }
      set {
        this.FVersion = value;
      }
    }
}

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  public class TElDNSPublicKeyRecord : TElDNSResourceRecord {
    protected internal byte FAlgorithm;
    protected internal ushort FFlags;
    protected internal ushort FKeyTag;
    protected internal byte FProtocol;
    protected internal byte[] FPublicKey;

    protected internal override int CalcRData() {
      return 4 + ((FPublicKey != null) ? FPublicKey.Length: 0);
    }

    /// <summary>
    /// Bit 0x0001 of the flags marks a secure entry point, and bit 0x0100 (256) marks a zone key.
    /// </summary>
    protected internal bool GetSecureEntryPoint() => ((FFlags & 1) != 0);

    protected internal bool GetZoneKey() => ((FFlags & 256) != 0);

    /// <summary>
    /// Computes the key tag from the record data. For algorithm 1, the tag is the two key bytes
    /// just before the last byte; a key of 2 bytes or fewer gives 0. Otherwise the record data is
    /// summed as big-endian 16-bit words: flags, then protocol and algorithm, then key bytes, with
    /// even indexes as high bytes and odd ones as low. The carry is then folded in. For example,
    /// flags 256, protocol 3, algorithm 8 and key {1,2,3} sum to 256 + 776 + 256 + 2 + 768 = 2058.
    /// </summary>
    protected internal void RecalcKeyTag() {
      uint Sig = default(uint);
      int Index = default(int);
      if (FAlgorithm == 1) {
        FKeyTag = 0;
        Index = ((FPublicKey != null) ? FPublicKey.Length: 0);
        if (Index > 2)
          FKeyTag = (ushort)(FPublicKey[Index - 3] << 8 | FPublicKey[Index - 2]);
      }
      else {
        Sig = (uint)(FFlags + (FProtocol << 8 | FAlgorithm));
        var stop0 = ((FPublicKey != null) ? FPublicKey.Length: 0) - 1;
        for (Index = 0; Index <= stop0; Index++) {
          if ((Index & 1) != 0)
            Sig += FPublicKey[Index];
          else
            Sig += (uint)(FPublicKey[Index] << 8);
        }
        // This adds the bits above 16 back into the low half before truncating. Without it, the
        // carries from a long key would be lost.
        Sig += Sig >> 16 & 0xFFFF;
        FKeyTag = (ushort)(Sig & 0xFFFF);
      }
    }

    /// <summary>
    /// The layout is flags (big-endian), protocol, algorithm and then the raw key bytes, giving the
    /// 4 + key length that CalcRData reports. An empty key writes only the 4 header bytes.
    /// </summary>
    protected internal override void SaveRData(ref byte[] Buffer, ref int Index) {
      var Size = default(int);
      SBUtils.__Global.SwapUInt16(this.FFlags, ref Buffer, ref Index);
      Buffer[Index] = this.FProtocol;
      Index = Index + 1;
      Buffer[Index] = this.FAlgorithm;
      Index = Index + 1;
      Size = ((FPublicKey != null) ? FPublicKey.Length: 0);
      if (Size > 0) {
        System.Buffer.BlockCopy(FPublicKey, 0, Buffer, Index, Size);
        Index = Index + Size;
      }
    }

    /// <summary>
    /// This setter and the three after it recompute the key tag only when the value actually
    /// changes. An equal value leaves KeyTag untouched.
    /// </summary>
    protected internal void SetAlgorithm(byte Value) {
      if (FAlgorithm != Value) {
        FAlgorithm = Value;
        RecalcKeyTag();
      }
    }

    protected internal void SetFlags(ushort Value) {
      if (FFlags != Value) {
        FFlags = Value;
        RecalcKeyTag();
      }
    }

    protected internal void SetProtocol(byte Value) {
      if (FProtocol != Value) {
        FProtocol = Value;
        RecalcKeyTag();
      }
    }

    protected internal void SetPublicKey(byte[] Value) {
      if (!SBUtils.__Global.CompareMem(FPublicKey, Value)) {
        // The incoming array is cloned, so later changes to the caller's array do not alter the
        // key or bypass RecalcKeyTag.
        FPublicKey = SBUtils.__Global.CloneArray(Value);
        RecalcKeyTag();
      }
    }

    /// <summary>
    /// Unlike the plain setters, this one always recomputes the key tag, even when the bit was
    /// already in the requested state. The mask 65534 (0xFFFE) clears only bit 0.
    /// </summary>
    protected internal void SetSecureEntryPoint(bool Value) {
      if (Value)
        FFlags |= 1;
      else
        FFlags &= 65534;
      RecalcKeyTag();
    }

    protected internal void SetZoneKey(bool Value) {
      if (Value)
        FFlags |= 256;
      else
        FFlags &= 65279;
      // The mask 65279 (0xFEFF) clears only the zone key bit before the tag is recomputed.
      RecalcKeyTag();
    }

    /// <summary>
    /// base.Dispose sits in a finally block, so it runs even if releasing the key reference throws.
    /// </summary>
    protected override void Dispose(bool Disposing) {
      if (!ep)
        try {
          if (Disposing)
            FPublicKey = null;
        }
        finally {
          base.Dispose(Disposing);
        }
    }

    public TElDNSPublicKeyRecord() {
      this.FAlgorithm = 0;
      this.FFlags = 0;
      this.FKeyTag = 0;
      // Starts the protocol at 3 and the key as an empty array, so CalcRData and RecalcKeyTag can
      // run on a new record.
      this.FProtocol = 3;
      SBUtils.__Global.SetLength(ref FPublicKey, 0);
      this.ResourceType = TSBDNSResourceType.dnsPublicKey;
    }
    public override void Assign(TElDNSResourceRecord Source) {
      base.Assign(Source);
      if ((Source) is TElDNSPublicKeyRecord) {
        this.FAlgorithm = (((TElDNSPublicKeyRecord)Source).FAlgorithm);
        this.FFlags = (((TElDNSPublicKeyRecord)Source).FFlags);
        this.FKeyTag = (((TElDNSPublicKeyRecord)Source).FKeyTag);
        this.FProtocol = (((TElDNSPublicKeyRecord)Source).FProtocol);
        // The key is cloned so that the two records do not share one array. KeyTag is copied
        // directly rather than recomputed, since the fields it depends on are copied unchanged.
        this.FPublicKey = SBUtils.__Global.CloneArray((((TElDNSPublicKeyRecord)Source).FPublicKey));
      }
    }

    /// <summary>
    /// At least 4 bytes of record data are required, or EElDNSSECError is raised. The first two
    /// bytes are the big-endian flags, followed by the protocol and algorithm. Everything after
    /// that becomes a fresh key array, and the tag is recomputed from the new fields at the end.
    /// </summary>
    public override void Read(byte[] Buffer, ref ushort Offset) {
      base.Read(Buffer, ref Offset);
      if ((((FData != null) ? FData.Length: 0) < 4))
        throw new SBDNSSECUtils.EElDNSSECError(string.Format("Invalid Public Key (DNSKEY) record data size: {0} (expected at least 4 bytes)", ((FData != null) ? FData.Length: 0)), 42810, 0);
      FFlags = (ushort)(FData[0] << 8 | FData[1]);
      FProtocol = FData[2];
      FAlgorithm = FData[3];
      SBUtils.__Global.SetLength(ref FPublicKey, ((FData != null) ? FData.Length: 0) - 4);
      if ((((FPublicKey != null) ? FPublicKey.Length: 0) > 0))
        System.Buffer.BlockCopy(FData, 4, FPublicKey, 0, ((FPublicKey != null) ? FPublicKey.Length: 0));
      RecalcKeyTag();
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass() => MetaClass.instance;

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : TElDNSResourceRecord.MetaClass {
      protected internal MetaClass() { }
      internal static readonly MetaClass instance = new MetaClass();
      public override Type ActualType {
        get {
          return typeof(TElDNSPublicKeyRecord);
        }
      }
      public override object @new() => new TElDNSPublicKeyRecord();
      public static new MetaClass Instance {
        get {
          return instance;
        }
      }
    }


    public byte Algorithm {
      get {
        return this.FAlgorithm;
      }
      set {
        SetAlgorithm(value);
      }
    }

    public ushort Flags {
      get {
        return this.FFlags;
      }
      set {
        SetFlags(value);
      }
    }

    /// <summary>
    /// Read-only: the value is derived by RecalcKeyTag from the flags, protocol, algorithm and key.
    /// </summary>
    public ushort KeyTag {
      get {
        return this.FKeyTag;
      }
    }

    public byte Protocol {
      get {
        return this.FProtocol;
      }
      set {
        SetProtocol(value);
      }
    }

    /// <summary>
    /// The getter returns the stored array itself. Editing its bytes in place does not run
    /// RecalcKeyTag, whereas assigning through the setter does.
    /// </summary>
    public byte[] PublicKey {
      get {
        return this.FPublicKey;
      }
      set {
        SetPublicKey(value);
      }
    }

    public bool SecureEntryPoint {
      get {
        return GetSecureEntryPoint();
      }
      set {
        SetSecureEntryPoint(value);
      }
    }

    public bool ZoneKey {
      get {
        return GetZoneKey();
      }
      set {
        SetZoneKey(value);
      }
    }
}
} // SBDNSSECTypes
