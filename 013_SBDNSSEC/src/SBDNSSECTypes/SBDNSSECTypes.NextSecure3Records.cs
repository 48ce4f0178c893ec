/*
 * Models two DNS resource records as subclasses of TElDNSResourceRecord. The first holds an
 * algorithm, flags, an iteration count, a salt, a next owner name and a per-type bitmap; the
 * second holds only the algorithm, flags, iterations and salt. Read calls base.Read and then
 * parses FData into the fields. CalcRData sizes the encoded data and SaveRData writes it, so the
 * two must stay in step. The type bitmap is stored flat, one bit per type code, and is split into
 * 32-byte windows only when it is encoded or decoded. Each class has a MetaClass singleton whose
 * @new creates a fresh instance.
 */
using System;
using SBDNSSECConsts;
using SBDNSSECTypes;
using SBDNSSECUtils;
using SBDNSSECUtils.SBDNSSECFixUtils;
using SBDSAUtils;
using SBRSA;
using SBRSAUtils;
using SBECCUtils;
using SBBigNumUtils;
using SBBigNum;
using SBSHA2;
using SBSHA1;
using SBMD5;
using SBUtils;
using SBSystem;
using SBStrUtils;
using SBASN1Tree;
using SBASN1;
using SBTypes;
using SBStrUtils.SBStrUtilsFix;
using SBDNS;
using SBDNSResolver;
using SBDNSMessages;
using SBStrConvert;
using SBNames;

namespace SBDNSSECTypes
{
using SBRSATypes = SBRSA.SBRSATypes;
using TSBRSASignatureScheme = SBRSATypes.TSBRSASignatureScheme;

using SBX509 = SBX509;
using TPublicKeyInfo = SBX509.TPublicKeyInfo;


/// <summary>
/// Record whose OptOut is bit 0 of FFlags and whose type set is a bitmap addressed by numeric type
/// code.
/// </summary>
public class TElDNSNextSecure3Record : TElDNSResourceRecord
{
    protected internal byte FAlgorithm;
    protected internal byte FFlags;
    protected internal UInt16 FIterations;
    protected internal byte[] FNextOwnerName;
    /// <summary>
    /// Flat type bitmap: byte n holds codes 8n to 8n+7, so byte 32w starts window w. Trailing zero
    /// bytes are allowed and are trimmed when encoding.
    /// </summary>
    protected internal byte[] FResources;
    protected internal byte[] FSalt;
    protected internal bool GetOptOut()
    {
        bool result = false;
        result = (FFlags & 1) != 0;
        return result;
    }

    /// <summary>
    /// Splits the code into a byte index (code &gt;&gt; 3) and a bit number (code &amp; 7), and
    /// tests that bit through the Bits table. For example, code 46 reads byte 5, bit 6. Any code
    /// past the end of the bitmap reads as false.
    /// </summary>
    protected internal bool GetResourceByCode(UInt16 Index)
    {
        int i = 0;
        UInt16 j = 0;
        bool result = false;
        i = (int) ((uint)Index >> 3);
        j = (UInt16) i;
        if ((j) >= ((FResources == null) ? 0 : (FResources.Length)))
        {
            return result;
        }
        else
        {
            Index = (UInt16) ((Index) & ((int)7));
            result = (FResources[j] & __Global.Bits[Index]) != 0;
            return result;
        }
    }

    protected internal bool GetResourceByType(TSBDNSResourceType Index)
    {
        return GetResourceByCode(SBDNSSECUtils.__Global.ResourceTypeToCode(Index));
    }

    protected internal void SetOptOut(bool Value)
    {
        if (Value)
            FFlags = (byte)((int)FFlags | ((int)1));
        else
            FFlags = (byte) ((FFlags) & ~((int)1));
    }

    /// <summary>
    /// Clearing a bit beyond the bitmap returns at once, so the array grows only when a bit is set,
    /// and then only to the byte that holds it. For example, setting code 46 on an empty bitmap
    /// makes it 6 bytes long.
    /// </summary>
    protected internal void SetResourceByCode(UInt16 Index, bool Value)
    {
        int i = 0;
        UInt16 j = 0;
        i = (int) ((uint)Index >> 3);
        j = (UInt16) i;
        if ((j) >= ((FResources == null) ? 0 : (FResources.Length)))
        {
            if (!Value)
                return;

            SBUtils.__Global.SetLength(ref FResources, i + 1);
        }

        Index = (UInt16) ((Index) & ((int)7));
        if (Value)
            FResources[j] = (byte) ((FResources[j]) | (__Global.Bits[Index]));
        else
            FResources[j] = (byte) ((FResources[j]) & (__Global.NotBits[Index]));
    }

    protected internal void SetResourceByType(TSBDNSResourceType Index, bool Value)
    {
        SetResourceByCode(SBDNSSECUtils.__Global.ResourceTypeToCode(Index), Value);
    }

    private void WriteBlock(ref int BN, int I, byte[] Buffer, ref int Index, int BlockSize)
    {
        BN = (I - 1) / 32;
        Buffer[Index] = (byte)BN;
        Index = Index + 1;
        Buffer[Index] = (byte)BlockSize;
        Index = Index + 1;
        Array.Copy(FResources, BN * 32, Buffer, Index, BlockSize);
        Index += BlockSize;
    }

    /// <summary>
    /// The fixed part counts algorithm, flags, two iteration bytes and the salt length byte (5),
    /// the salt, one byte for the next owner name length, and then the name itself.
    /// </summary>
    protected internal override int CalcRData()
    {
        int i = 0;
        int j = 0;
        int k = 0;
        int result = 0;
        i = 5 + ((FSalt == null) ? 0 : (FSalt.Length)) + 1 + ((FNextOwnerName == null) ? 0 : (FNextOwnerName.Length));
        j = 0;
        k = ((FResources == null) ? 0 : (FResources.Length)) - 1;
        // Each group of 32 bitmap bytes forms one window. j tracks the trimmed length of the
        // current window, up to and including its last non-zero byte, so trailing zero bytes are
        // never counted.
        for (int __index = 0; __index <= k; ++__index)
        {
            // At the start of every 32-byte group the previous window, if it held any set bit, is
            // charged 2 header bytes plus its trimmed length. Windows that are all zero are
            // skipped entirely.
            if ((j > 0) && ((__index & 31) == 0))
            {
                i = i + 2;
                i = i + j;
                j = 0;
            }

            if (FResources[__index] != 0)
                j = (__index & 31) + 1;
        }

        // Charges the last window, which the loop never closes. For example, a 4-byte salt, a
        // 20-byte name and set bits only in bytes 0 and 5 give 5+4+1+20+2+6 = 38.
        if (j > 0)
        {
            i = i + 2;
            i = i + j;
        }

        result = i;
        return result;
    }


    /// <summary>
    /// Writes the same fields in the same order that CalcRData counts, advancing Index past each
    /// one. Any change here needs a matching change there.
    /// </summary>
    protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
    {
        int i = 0;
        int __index = 0;
        int blockNumber = 0;
        Buffer[Index] = FAlgorithm;
        Index = Index + 1;
        Buffer[Index] = FFlags;
        Index = Index + 1;
        SBUtils.__Global.SwapUInt16(FIterations, ref Buffer, ref Index);
        i = ((FSalt == null) ? 0 : (FSalt.Length));
        Buffer[Index] = (byte)i;
        Index = Index + 1;
        if (i > 0)
        {
            Array.Copy(FSalt, 0, Buffer, Index, i);
            Index += i;
        }

        i = ((FNextOwnerName == null) ? 0 : (FNextOwnerName.Length));
        Buffer[Index] = (byte)i;
        Index = Index + 1;
        if (i > 0)
        {
            Array.Copy(FNextOwnerName, 0, Buffer, Index, i);
            Index += i;
        }

        i = 0;
        // Same window trimming as CalcRData. A window is flushed when the loop reaches the first
        // byte of the next window, and only if it had a non-zero byte.
        for (__index = 0; __index < ((FResources == null) ? 0 : (FResources.Length)); ++__index)
        {
            if ((i > 0) && ((__index & 31) == 0))
            {
                WriteBlock(ref blockNumber, __index, Buffer, ref Index, i);
                i = 0;
            }

            if (FResources[__index] != 0)
                i = (__index & 31) + 1;
        }

        // Flushes the final window. Here __index equals the bitmap length, so WriteBlock still
        // resolves the window that holds the last byte.
        if (i > 0)
            WriteBlock(ref blockNumber, __index, Buffer, ref Index, i);
    }

    protected override void Dispose(bool Disposing)
    {
        if (ep)
            return;

        try
        {
            if (Disposing)
            {
                FNextOwnerName = null;
                FResources = null;
                FSalt = null;
            }
        }
        finally
        {
            base.Dispose(Disposing);
        }
    }



    /// <summary>
    /// Starts with zero numeric fields and empty arrays, so a record that is never read encodes as
    /// 6 bytes with no bitmap.
    /// </summary>
    public TElDNSNextSecure3Record() 
    {
        FAlgorithm = 0;
        FFlags = 0;
        FIterations = 0;
        SBUtils.__Global.SetLength(ref FNextOwnerName, 0);
        SBUtils.__Global.SetLength(ref FResources, 0);
        SBUtils.__Global.SetLength(ref FSalt, 0);
        this.ResourceType = TSBDNSResourceType.dnsNextSecure3;
    }

    /// <summary>
    /// Base fields are copied for any source. The record-specific fields are copied only from
    /// another instance of this class, and each array is cloned through CloneArray.
    /// </summary>
    public override void Assign(TElDNSResourceRecord Source)
    {
        base.Assign(Source);
        if (Source is TElDNSNextSecure3Record)
        {
            FAlgorithm = (Source as TElDNSNextSecure3Record).FAlgorithm;
            FFlags = (Source as TElDNSNextSecure3Record).FFlags;
            FIterations = (Source as TElDNSNextSecure3Record).FIterations;
            FNextOwnerName = SBUtils.__Global.CloneArray((Source as TElDNSNextSecure3Record).FNextOwnerName);
            FResources = SBUtils.__Global.CloneArray((Source as TElDNSNextSecure3Record).FResources);
            FSalt = SBUtils.__Global.CloneArray((Source as TElDNSNextSecure3Record).FSalt);
        }
    }

    /// <summary>
    /// After base.Read, this parses FData as algorithm, flags, iterations, a length-prefixed salt,
    /// a length-prefixed next owner name, and then window blocks. On each truncation check it
    /// returns early, so the fields not yet reached keep their previous values.
    /// </summary>
    public override void Read(byte[] Buffer, ref UInt16 Offset)
    {
        ushort i = 0;
        byte j = 0;
        byte k = 0;

        base.Read(Buffer, ref Offset);
        int dataLen = (FData == null) ? 0 : FData.Length;
        if (dataLen < 5)
            return;
        FAlgorithm = FData[0];
        FFlags = FData[1];
        FIterations = SBUtils.__Global.SwapUInt16(FData, 2);
        k = FData[4];
        if (5 + k > dataLen)
            return;
        SBUtils.__Global.SetLength(ref FSalt, k);
        Array.Copy(FData, 5, FSalt, 0, k);
        i = (ushort) (5 + k);
        // When the data ends right after the salt, the next owner name and the bitmap are left
        // untouched.
        if (i >= dataLen)
            return;
        k = FData[i];
        i = (ushort) (i + 1);
        if (i + k > dataLen)
            return;
        SBUtils.__Global.SetLength(ref FNextOwnerName, k);
        Array.Copy(FData, i, FNextOwnerName, 0, k);
        i = (ushort) (i + k);
        // Each block is a window number, a length and that many bytes. A block with length 0
        // consumes only its two header bytes.
        while (true)
        {
            // Normal exit: the data ended exactly on a block boundary.
            if ((UInt32)(i) >= (UInt32)(((FData == null) ? 0 : (FData.Length)))) break;
            j = FData[i];
            i = (ushort) (i + 1);
            // The data ends with a window number but no length byte.
            if ((UInt32)(i) >= (UInt32)(((FData == null) ? 0 : (FData.Length)))) return;
            k = FData[i];
            i = (ushort) (i + 1);
            if (k > 0)
            {
                if (i + k > dataLen)
                    return;
                // Resizes the bitmap to end at this window's last byte, e.g. window 1 with 3 bytes
                // gives length 35. Windows are expected in ascending order, because a later lower
                // window would shrink the array.
                SBUtils.__Global.SetLength(ref FResources, (j * 32) + k);
                Array.Copy(FData, i, FResources, j * 32, k);
                i = (ushort) (i + (k));
            }
        }

    }

    /// <summary>
    /// Returns the shared singleton rather than a new object, so callers can compare metaclasses by
    /// reference.
    /// </summary>
    public override TElDNSResourceRecord.MetaClass GetMetaClass()
    {
        return TElDNSNextSecure3Record.MetaClass.instance;
    }

    public byte Algorithm
    {
        get { return FAlgorithm; }
        set { FAlgorithm = value; }
    }

    public byte Flags
    {
        get { return FFlags; }
        set { FFlags = value; }
    }

    public UInt16 Iterations
    {
        get { return FIterations; }
        set { FIterations = value; }
    }

    public byte[] NextOwnerName
    {
        get { return FNextOwnerName; }
        set { FNextOwnerName = value; }
    }

    public bool OptOut
    {
        get
        {
            return GetOptOut();
        }

        set
        {
            SetOptOut(value);
        }
    }

    /// <summary>
    /// Exposes the bitmap by numeric type code under the name ResourceByCode. Reads past the end
    /// give false, and writes may grow the bitmap.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("ResourceByCode")]
    public bool this[UInt16 Index]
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
    /// Maps the enum value to its numeric code with ResourceTypeToCode and then looks up the
    /// bitmap.
    /// </summary>
    public bool get_ResourceByType(TSBDNSResourceType Index)
    {
        return GetResourceByType(Index);
    }

    public void set_ResourceByType(TSBDNSResourceType Index, bool value)
    {
        SetResourceByType(Index, value);
    }

    public byte[] Salt
    {
        get { return FSalt; }
        set { FSalt = value; }
    }

    public class MetaClass : TElDNSResourceRecord.MetaClass
    {
        internal static readonly TElDNSNextSecure3Record.MetaClass instance = new TElDNSNextSecure3Record.MetaClass();
        protected internal MetaClass() {}
        public static TElDNSNextSecure3Record.MetaClass Instance
        {
            get { return instance; }
        }

        public override System.Type ActualType
        {
            get { return typeof(TElDNSNextSecure3Record); }
        }

        public override object @new()
        {
            return new TElDNSNextSecure3Record();
        }



    }
}
}
namespace SBDNSSECTypes
{
using SBRSATypes = SBRSA.SBRSATypes;
using TSBRSASignatureScheme = SBRSATypes.TSBRSASignatureScheme;

using SBX509 = SBX509;
using TPublicKeyInfo = SBX509.TPublicKeyInfo;




/// <summary>
/// Record that holds only the hashing parameters: algorithm, flags (bit 0 is OptOut), iterations
/// and salt.
/// </summary>
public class TElDNSNextSecure3ParamRecord : TElDNSResourceRecord
{
    protected internal byte FAlgorithm;
    protected internal byte FFlags;
    protected internal UInt16 FIterations;
    protected internal byte[] FSalt;
    protected internal bool GetOptOut()
    {
        bool result = false;
        result = (FFlags & 1) != 0;
        return result;
    }

    protected internal void SetOptOut(bool Value)
    {
        if (Value)
            FFlags = (byte)((int)FFlags | ((int)1));
        else
            FFlags = (byte) ((FFlags) & ~((int)1));
    }

    /// <summary>
    /// Counts algorithm, flags, two iteration bytes and the salt length byte (5), plus the salt.
    /// For example, an 8-byte salt gives 13.
    /// </summary>
    protected internal override int CalcRData()
    {
        return 5 +  (((FSalt == null) ? 0 : (FSalt.Length)));
    }

    /// <summary>
    /// Writes exactly the bytes that CalcRData counts. The layout matches the leading fields of the
    /// other record.
    /// </summary>
    protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
    {
        int i = 0;
        Buffer[Index] = FAlgorithm;
        Index = Index + 1;
        Buffer[Index] = FFlags;
        Index = Index + 1;
        SBUtils.__Global.SwapUInt16(FIterations, ref Buffer, ref Index);
        i = ((FSalt == null) ? 0 : (FSalt.Length));
        Buffer[Index] = (byte)i;
        Index = Index + 1;
        if (i > 0)
        {
            Array.Copy(FSalt, 0, Buffer, Index, i);
            Index += i;
        }
    }

    protected override void Dispose(bool Disposing)
    {
        if (ep)
            return;

        try
        {
            if (Disposing)
                FSalt = null;
        }
        finally
        {
            base.Dispose(Disposing);
        }
    }



    /// <summary>
    /// With an empty salt, a fresh record encodes as 5 bytes.
    /// </summary>
    public TElDNSNextSecure3ParamRecord() 
    {
        FAlgorithm = 0;
        FFlags = 0;
        FIterations = 0;
        SBUtils.__Global.SetLength(ref FSalt, 0);
        this.ResourceType = TSBDNSResourceType.dnsNextSecure3Param;
    }

    /// <summary>
    /// Parameter fields are copied only from another instance of this class, and the salt is cloned
    /// through CloneArray.
    /// </summary>
    public override void Assign(TElDNSResourceRecord Source)
    {
        base.Assign(Source);
        if (Source is TElDNSNextSecure3ParamRecord)
        {
            FAlgorithm = (Source as TElDNSNextSecure3ParamRecord).FAlgorithm;
            FFlags = (Source as TElDNSNextSecure3ParamRecord).FFlags;
            FIterations = (Source as TElDNSNextSecure3ParamRecord).FIterations;
            FSalt = SBUtils.__Global.CloneArray((Source as TElDNSNextSecure3ParamRecord).FSalt);
        }
    }

    /// <summary>
    /// After base.Read, this parses FData. Under 5 bytes, nothing is changed. If the salt length
    /// byte claims more bytes than remain, the algorithm, flags and iterations are updated but the
    /// salt keeps its previous value.
    /// </summary>
    public override void Read(byte[] Buffer, ref UInt16 Offset)
    {
        base.Read(Buffer, ref Offset);
        int dataLen = (FData == null) ? 0 : FData.Length;
        if (dataLen < 5)
            return;
        FAlgorithm = FData[0];
        FFlags = FData[1];
        FIterations = SBUtils.__Global.SwapUInt16(FData, 2);
        if (5 + FData[4] > dataLen)
            return;
        SBUtils.__Global.SetLength(ref FSalt, FData[4]);
        Array.Copy(FData, 5, FSalt, 0, FData[4]);
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass()
    {
        return TElDNSNextSecure3ParamRecord.MetaClass.instance;
    }

    public byte Algorithm
    {
        get { return FAlgorithm; }
        set { FAlgorithm = value; }
    }

    public byte Flags
    {
        get { return FFlags; }
        set { FFlags = value; }
    }

    public UInt16 Iterations
    {
        get { return FIterations; }
        set { FIterations = value; }
    }

    public bool OptOut
    {
        get
        {
            return GetOptOut();
        }

        set
        {
            SetOptOut(value);
        }
    }

    public byte[] Salt
    {
        get { return FSalt; }
        set { FSalt = value; }
    }

    public class MetaClass : TElDNSResourceRecord.MetaClass
    {
        internal static readonly TElDNSNextSecure3ParamRecord.MetaClass instance = new TElDNSNextSecure3ParamRecord.MetaClass();
        protected internal MetaClass() {}
        public static TElDNSNextSecure3ParamRecord.MetaClass Instance
        {
            get { return instance; }
        }

        public override System.Type ActualType
        {
            get { return typeof(TElDNSNextSecure3ParamRecord); }
        }

        public override object @new()
        {
            return new TElDNSNextSecure3ParamRecord();
        }



    }
}
}
