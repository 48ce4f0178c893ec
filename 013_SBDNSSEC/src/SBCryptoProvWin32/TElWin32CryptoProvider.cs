/*
 * Wraps the Windows CryptoAPI as a crypto provider. It builds a list of installed CSP descriptors,
 * answers capability queries from that list, and hands out keys and contexts for encryption,
 * decryption, signing, verification and hashing. Each key or context it creates is recorded in
 * FKeys or FContexts under FLock, and ReleaseKey or ReleaseCryptoContext is what removes and
 * disposes it. Work follows an Init, Update, Final order: Update calls mostly spool data or feed a
 * CAPI hash, and the Final calls do the RSA or DSA work through SignPKI, VerifyPKI and DecryptPKI.
 * CryptoAPI keeps big integers little-endian, so signatures and ciphertexts are byte-reversed on
 * the way in and out. OAEP and PSS run in another provider chosen by the provider manager, after
 * the secret key is exported into it.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
namespace SBCryptoProvWin32
{
  /// <summary>
  /// Provider class whose fields are all created in Init and freed in Deinit, so an instance must
  /// be initialized before any other member touches FKeys, FContexts, FLock or FProviderInfos.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  public class TElWin32CryptoProvider : SBCryptoProv.TElExternalCryptoProvider
  {
    #region ADDITIONAL AND INTERNAL CLASS MEMBERS AND SERVICE ROUTINES

    /// <summary>
    /// Registry of keys created or cloned here. ReleaseKey disposes only keys found in it, and
    /// CloneKey refuses any key that is not in it. Always accessed under FLock.
    /// </summary>
    protected internal System.Collections.ArrayList FKeys;
    /// <summary>
    /// Registry of contexts returned by the Init methods. ReleaseCryptoContext disposes only
    /// contexts found here. Guarded by FLock like FKeys.
    /// </summary>
    protected internal System.Collections.ArrayList FContexts;
    /// <summary>
    /// Reader-writer lock guarding FKeys and FContexts. Every WaitToRead or WaitToWrite in this
    /// class is paired with Done in a finally block, so an exception inside never leaves it held.
    /// </summary>
    protected internal SBSharedResource.TElSharedResource FLock;
    /// <summary>
    /// When true, DecryptPKI makes a second attempt under the Enhanced provider name if decryption
    /// through a container registered with the Base provider fails. Init sets it to true.
    /// </summary>
    protected internal bool FTryEnhancedCryptoProvider;
    /// <summary>
    /// When true, signature sizes come from a CryptSignHash size query and SignFinal asks SignPKI
    /// for the exact length. When false, both use the fixed SB_MAX_OPRESULT_SIZE bound without a
    /// CAPI call.
    /// </summary>
    protected internal bool FNativeSizeCalculation;
    /// <summary>
    /// Value that GetProviderProp reports for the window-handle property. Init sets it to 0, and
    /// SetProviderProp returns early for that property without writing it.
    /// </summary>
    protected internal uint FWindowHandle;
    /// <summary>
    /// CSP descriptors in the order RefreshProviderInfos added them. Every lookup in this class
    /// takes the first provider that matches, so this order decides which CSP serves an algorithm.
    /// </summary>
    protected internal System.Collections.ArrayList FProviderInfos;
    /// <summary>
    /// Text of the last signing failure. Non-PSS SignPKI resets it at the start, and SignFinal puts
    /// it into its exception message.
    /// </summary>
    protected internal string FLastSigningError;
    
    /// <summary>
    /// Creates a descriptor for provider type Handle and the given name and keeps it only when its
    /// Init returns true. Otherwise the descriptor is disposed and dropped, and false is returned,
    /// so RefreshProviderInfos can try another name for the same CSP.
    /// </summary>
    protected internal bool AddProviderInfo(uint Handle, string Name, bool FIPSCompliant)
    {
      TElWin32ProviderInfo Info = new TElWin32ProviderInfo();
      bool Result = Info.Init((int)(Handle), Name, true, FIPSCompliant);
      if (Result)
        FProviderInfos.Add(Info);
      else
      {
        // Applies to the rejected descriptor the same two-step disposal that ClearProviderInfos
        // applies to kept ones.
        Info.SecurityCriticalDispose();
        object Obj = Info;
        SBUtils.__Global.FreeAndNil(ref Obj);
        // FreeAndNil takes an untyped object reference, so the typed variable is routed through
        // Obj and cast back. The same pattern recurs throughout this class.
        Info = Obj as TElWin32ProviderInfo;
      }
      return Result;
    }
    
    /// <summary>
    /// Rebuilds the descriptor list from scratch from the option flags. Each enabled flag adds one
    /// descriptor, and entries whose Init fails are left out. The order of the checks below becomes
    /// the lookup priority: Base, Strong, Enhanced, AES, DSS, and the rest after them.
    /// </summary>
    protected internal void RefreshProviderInfos()
    {
      // _this is only an alias of this; using it or this directly makes no difference.
      TElWin32CryptoProvider _this = this;
      _this.ClearProviderInfos();
      // Relies on CreateOptions returning TElWin32CryptoProviderOptions; every options cast in
      // this class depends on that.
      TElWin32CryptoProviderOptions Options = (TElWin32CryptoProviderOptions) _this.Options;
      if (Options.FUseBaseCSP)
        /* Microsoft Base Cryptographic Provider v1.0 */
        _this.AddProviderInfo(1, "Microsoft Base Cryptographic Provider v1.0", false);
      if (Options.FUseStrongCSP)
        /* Microsoft Strong Cryptographic Provider */
        _this.AddProviderInfo(1, "Microsoft Strong Cryptographic Provider", false);
      if (Options.FUseEnhancedCSP)
        /* Microsoft Enhanced Cryptographic Provider v1.0 */
        _this.AddProviderInfo(1, "Microsoft Enhanced Cryptographic Provider v1.0", true);
      // The AES CSP is registered under its regular name first. The Prototype name is tried only
      // when that descriptor fails, so at most one AES entry is added.
      if (Options.FUseAESCSP && !_this.AddProviderInfo(24, "Microsoft Enhanced RSA and AES Cryptographic Provider", true))
        /* Microsoft Enhanced RSA and AES Cryptographic Provider (Prototype) */
        _this.AddProviderInfo(24, "Microsoft Enhanced RSA and AES Cryptographic Provider (Prototype)", true);
      if (Options.FUseDSSCSP)
        /* Microsoft Base DSS Cryptographic Provider */
        _this.AddProviderInfo(3, "Microsoft Base DSS Cryptographic Provider", false);
      if (Options.FUseBaseDSSDHCSP)
        /* Microsoft Base DSS and Diffie-Hellman Cryptographic Provider */
        _this.AddProviderInfo(13, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", false);
      if (Options.FUseEnhancedDSSDHCSP)
        /* Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider */
        _this.AddProviderInfo(13, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true);
      if (Options.FUseRSASchannelCSP)
        /* Microsoft RSA SChannel Cryptographic Provider */
        _this.AddProviderInfo(12, "Microsoft RSA SChannel Cryptographic Provider", false);
      if (Options.FUseRSASignatureCSP)
        /* Microsoft RSA Signature Cryptographic Provider */
        _this.AddProviderInfo(2, "Microsoft RSA Signature Cryptographic Provider", false);
      // The four elliptic-curve entries are added with empty names; only their type numbers, 14
      // through 17, identify them to Init.
      if (Options.FUseECDSASigCSP)
        _this.AddProviderInfo(14, "", false);
      if (Options.FUseECNRASigCSP)
        _this.AddProviderInfo(15, "", false);
      if (Options.FUseECDSAFullCSP)
        _this.AddProviderInfo(16, "", false);
      if (Options.FUseECNRAFullCSP)
        _this.AddProviderInfo(17, "", false);
      if (Options.FUseDHSchannelCSP)
        /* Microsoft DH SChannel Cryptographic Provider */
        _this.AddProviderInfo(18, "Microsoft DH SChannel Cryptographic Provider", false);
      // This single option adds two descriptors, of types 71 and 75, each with its own name.
      if (Options.FUseCPGOST)
      {
        /* Crypto-Pro GOST R 34.10-94 Cryptographic Service Provider */
        _this.AddProviderInfo(71, "Crypto-Pro GOST R 34.10-94 Cryptographic Service Provider", false);
        /* Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider */
        _this.AddProviderInfo(75, "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider", false);
      }
    }
    
    /// <summary>
    /// Disposes each descriptor in two steps and then empties the list. It runs without FLock,
    /// unlike ClearKeys and ClearContexts.
    /// </summary>
    protected internal void ClearProviderInfos()
    {
      // Last is computed once before the loop, which is fine because the loop does not change the
      // list's length.
      for (int I = 0, Last = FProviderInfos.Count - 1; I <= Last; I++)
      {
        ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).SecurityCriticalDispose();
        ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).Dispose();
      }
      FProviderInfos.Clear();
    }
    
    /// <summary>
    /// Empties the key registry under the write lock without disposing the keys. Keys still
    /// referenced elsewhere survive, but ReleaseKey no longer recognizes them and will leave them
    /// alone.
    /// </summary>
    protected internal void ClearKeys()
    {
      FLock.WaitToWrite();
      try
      {
        FKeys.Clear();
      }
      finally
      {
        FLock.Done();
      }
    }
    
    /// <summary>
    /// Empties the context registry under the write lock in the same way; the contexts themselves
    /// are not disposed here.
    /// </summary>
    protected internal void ClearContexts()
    {
      FLock.WaitToWrite();
      try
      {
        FContexts.Clear();
      }
      finally
      {
        FLock.Done();
      }
    }
    
    /// <summary>
    /// Like the OID overload of CreateKey but without the IsAlgorithmSupported check. DecryptKey
    /// uses it to wrap an unwrapped session key of any cipher it could import. Params is not used.
    /// </summary>
    protected internal SBCryptoProv.TElCustomCryptoKey InternalCreateKey(byte[] AlgOID, byte[] AlgParams, SBCryptoProv.TElCPParameters Params = null)
    {
      SBCryptoProv.TElCustomCryptoKey Result = new TElWin32CryptoKey(this);
      ((TElWin32CryptoKey) Result).FAlgorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);
      // The key is registered so that ReleaseKey will later dispose it like any other key from
      // this provider.
      FLock.WaitToWrite();
      try
      {
        FKeys.Add(Result);
      }
      finally
      {
        FLock.Done();
      }
      return Result;
    }
    
    /// <summary>
    /// Signs an existing CAPI hash handle with key spec KeySpec, writing at OutBufStartIndex. On
    /// success OutBufSize becomes the byte count written. When the buffer is too small it returns
    /// false with OutBufSize set to the required size. When CryptSignHash itself fails it returns
    /// false with OutBufSize set to 0, and SignPKI reads that 0 as the cue to retry with the other
    /// key spec.
    /// </summary>
    protected internal bool TrySignHash(SBCryptoProv.TElCustomCryptoContext Context, uint Hash, uint KeySpec, ref byte[] OutBuf, int OutBufStartIndex, ref int OutBufSize)
    {
      bool Result = false;
      byte[] Buffer = null;
      uint OutSize = 0;
      int TotalSize;
      int I;
      byte B;
      byte[] R;
      byte[] S;
      GCHandle Hndl;
      // A null output pointer makes CryptSignHash report only the needed length in OutSize. If
      // even this query fails, Result is false and the outer else sets OutBufSize to 0.
      if (FNativeSizeCalculation)
        Result = SBWinCrypt.__Global.CryptSignHash(Hash, KeySpec, null, 0, IntPtr.Zero, ref OutSize) != 0;
      else
      {
        // Without native sizing, the fixed maximum is assumed and no CAPI call is made here.
        OutSize = (uint)(__Global.SB_MAX_OPRESULT_SIZE);
        Result = true;
      }
      if (Result)
      {
        // DSA requirements get 16 extra bytes, because the DSA branch below may write an
        // EncodeSignature result instead of the raw CAPI bytes.
        if (Context.Algorithm == SBConstants.__Global.SB_ALGORITHM_PKI_DSA)
          OutSize = (uint)((int)(OutSize) + 16);
        // Caller buffer too small: report the needed size and fail before signing. For example, an
        // OutBufSize of 128 against a query result of 256 leaves OutBufSize at 256 and returns
        // false.
        if ((int)(OutBufSize) < (int)(OutSize))
        {
          OutBufSize = (int)(OutSize);
          Result = false;
        }
        else
        {
          // The signature goes into a temporary buffer rather than OutBuf, because its bytes still
          // have to be reordered or re-encoded.
          SBUtils.__Global.SetLength(ref Buffer, (int)(OutSize));
          // The buffer is pinned so its address stays fixed during the native call; the handle is
          // always freed in finally.
          Hndl = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
          try
          {
            Result = SBWinCrypt.__Global.CryptSignHash(Hash, KeySpec, null, 0, SBUtils.__Global.UnsafeAddrOfPinnedArrayElement(Hndl), ref OutSize) != 0;
          }
          finally
          {
            Hndl.Free();
          }
          if (!Result)
          {
            // The Win32 error is read right after the failed call, before any other API call can
            // overwrite it.
            FLastSigningError = "Win32 error: " + Marshal.GetLastWin32Error();
            OutBufSize = 0;
            return Result;
          }
          // Non-DSA signatures come back little-endian and are copied reversed into OutBuf. A
          // 256-byte result whose first CAPI byte is 01 and last is FF lands as FF first and 01
          // last.
          if (Context.Algorithm != SBConstants.__Global.SB_ALGORITHM_PKI_DSA)
          {
            TotalSize = (int)(OutSize - 1);
            for (I = 0; I <= TotalSize; I++)
              OutBuf[(int)(I + OutBufStartIndex)] = Buffer[(int)(OutSize - I - 1)];
            OutBufSize = (int)(OutSize);
          }
          else
          {
            // A 40-byte DSA result is r and s, 20 bytes each and little-endian. Reversing all 40
            // bytes yields s big-endian followed by r big-endian, which is why R is taken from
            // offset 20 and S from offset 0.
            if (OutSize == 40)
            {
              for (I = 0; I <= (int)(OutSize / 2 - 1); I++)
              {
                B = Buffer[(int)(OutSize - I - 1)];
                Buffer[(int)(OutSize - I - 1)] = Buffer[(int)(I)];
                Buffer[(int)(I)] = B;
              }
              TotalSize = 0;
              R = SBUtils.__Global.CloneBuffer(Buffer, 20, 20);
              S = SBUtils.__Global.CloneBuffer(Buffer, 0, 20);
              // EncodeSignature is called first with TotalSize 0 to learn the encoded length, then
              // again into a buffer sized to that length.
              SBDSA.__Global.EncodeSignature(R, S, ref Buffer, ref TotalSize);
              SBUtils.__Global.SetLength(ref Buffer, TotalSize);
              SBDSA.__Global.EncodeSignature(R, S, ref Buffer, ref TotalSize);
              // The encoded form is checked against the caller's buffer again, because its length
              // is known only now.
              if (TotalSize <= OutBufSize)
              {
                SBUtils.__Global.Move(Buffer, 0, OutBuf, OutBufStartIndex, TotalSize);
                OutBufSize = TotalSize;
              }
              else
              {
                OutBufSize = TotalSize;
                Result = false;
              }
            }
            else
              if ((int)(OutSize) <= OutBufSize)
              {
                OutBufSize = (int)(OutSize);
                SBUtils.__Global.Move(Buffer, 0, OutBuf, OutBufStartIndex, OutBufSize);
              }
              else
              {
                OutBufSize = (int)(OutSize);
                Result = false;
              }
          }
        }
      }
      else
        OutBufSize = 0;
      return Result;
    }
    
    /// <summary>
    /// Decrypts an RSA ciphertext with the certificate key through CryptDecrypt with Final set. The
    /// key handle comes from the cached provider when caching is on, from the container named in
    /// the certificate's key-provider property, or from the key's own FHandle when no certificate
    /// is attached. CAPI failures return false rather than throwing.
    /// </summary>
    protected internal bool DecryptPKI(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
    {
      TElWin32CryptoProvider _this = this;
      // Only contexts created by this provider carry the key and flags read below.
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      bool Result = false;
      int I;
      byte[] RevBuf = null;
      IntPtr Cert;
      uint InfoSize = 0;
      IntPtr Prop;
      SBWinCrypt._CRYPT_KEY_PROV_INFO ContNfo;
      string CSPName;
      string Container;
      /* Provider handle; need this for CryptAquireContext call. */
      uint h;
      uint hKey = 0;
      uint Len;
      IntPtr q;
      TElWin32CryptoContext Ctx = (TElWin32CryptoContext) Context;
      // OAEP is not done through CryptDecrypt; it is routed to an exported copy of the key in
      // another provider.
      if (Ctx.FUseOAEP)
      {
        Result = _this.DecryptPKIOAEP(Context, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize);
        return Result;
      }
      // ((Bits - 1) >> 3) + 1 is the modulus length in bytes rounded up: 2048 bits gives 256 and
      // 1025 bits gives 129. A smaller OutSize returns false with the needed size, which is how
      // DecryptFinal queries the size with OutSize 0.
      if (OutSize < ((Ctx.FKey.Bits - 1) >> 3) + 1)
      {
        OutSize = ((Ctx.FKey.Bits - 1) >> 3) + 1;
        return Result;
      }
      // The ciphertext is reversed into CAPI's little-endian order in a new array; the caller's
      // Buffer is not modified.
      SBUtils.__Global.SetLength(ref RevBuf, Size);
      for (I = 0; I <= Size - 1; I++)
      {
        RevBuf[(int)(I)] = Buffer[StartIndex + Size - I - 1];
      }
      Cert = IntPtr.Zero;
      if ((IntPtr) ((TElWin32CryptoKey) Ctx.FKey).FCertContext != IntPtr.Zero)
      {
        Cert = ((TElWin32CryptoKey) Ctx.FKey).FCertContext;
      }
      // With a certificate context attached, the private key lives in a CAPI key container.
      if (Cert != IntPtr.Zero)
        if (((TElWin32CryptoProviderOptions) FOptions).FCacheKeyContexts && ((TElWin32CryptoKey) Ctx.FKey).FCachedProv != 0)
        {
          // Cached path: the user key is taken from the cached provider and destroyed afterwards,
          // while the provider handle itself stays cached on the key.
          if (SBWinCrypt.__Global.CryptGetUserKey(((TElWin32CryptoKey) Ctx.FKey).FCachedProv, ((TElWin32CryptoKey) Ctx.FKey).FCachedKeySpec, ref hKey) != 0)
          {
            Len = (uint)((Object) (RevBuf) == null ? 0 : ((System.Array)(Object)RevBuf).Length);
            // CryptDecrypt works in place on unmanaged memory and shrinks Len to the plaintext
            // length, so the ciphertext is first copied into a CoTaskMem block.
            q = Marshal.AllocCoTaskMem((int)(Len));
            Marshal.Copy(RevBuf, 0, q, (int)(Len));
            // The third argument is Final, set because the whole RSA block is decrypted at once.
            if (SBWinCrypt.__Global.CryptDecrypt(hKey, 0, 1, 0, q, ref Len) != 0)
            {
              Marshal.Copy(q, OutBuffer, OutStartIndex, (int)(Len));
              OutSize = (int)(Len);
              Result = true;
            }
            Marshal.FreeCoTaskMem(q);
            SBWinCrypt.__Global.CryptDestroyKey(hKey);
          }
        }
        else
        {
          // Two-call pattern: the first call returns only the size of the CRYPT_KEY_PROV_INFO
          // property, and the second fills the allocated block.
          SBWinCrypt.__Global.CertGetCertificateContextProperty(Cert, SBWinCrypt.__Global.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref InfoSize);
          Prop = Marshal.AllocCoTaskMem((int)(InfoSize));
          if (SBWinCrypt.__Global.CertGetCertificateContextProperty(Cert, SBWinCrypt.__Global.CERT_KEY_PROV_INFO_PROP_ID, Prop, ref InfoSize) != 0)
          {
            h = 0;
            ContNfo = new SBWinCrypt._CRYPT_KEY_PROV_INFO();
            // Container name, provider name, provider type, flags and key spec are all read from
            // this structure and reused in the acquisition below.
            Marshal.PtrToStructure(Prop, ContNfo);
            Container = Marshal.PtrToStringUni(ContNfo.pwszContainerName);
            CSPName = Marshal.PtrToStringUni(ContNfo.pwszProvName);
            // Opens the certificate's container; SetProvPINs is applied to the new handle before
            // the key is touched.
            if (SBWinCrypt.__Global.CryptAcquireContext(ref h, Container, CSPName, ContNfo.dwProvType, ContNfo.dwFlags) != 0)
            {
              ((TElWin32CryptoKey) Ctx.FKey).SetProvPINs(h);
              if (SBWinCrypt.__Global.CryptGetUserKey(h, ContNfo.dwKeySpec, ref hKey) != 0)
              {
                Len = (uint)((Object) (RevBuf) == null ? 0 : ((System.Array)(Object)RevBuf).Length);
                q = Marshal.AllocCoTaskMem((int)(Len));
                Marshal.Copy(RevBuf, 0, q, (int)(Len));
                if (SBWinCrypt.__Global.CryptDecrypt(hKey, 0, 1, 0, q, ref Len) != 0)
                {
                  Marshal.Copy(q, OutBuffer, OutStartIndex, (int)(Len));
                  OutSize = (int)(Len);
                  Result = true;
                }
                Marshal.FreeCoTaskMem(q);
                SBWinCrypt.__Global.CryptDestroyKey(hKey);
              }
              // With caching on, the freshly opened provider and key spec are stored on the key
              // for later calls instead of being released.
              if (((TElWin32CryptoProviderOptions) FOptions).FCacheKeyContexts)
              {
                ((TElWin32CryptoKey) Ctx.FKey).FCachedProv = h;
                ((TElWin32CryptoKey) Ctx.FKey).FCachedKeySpec = ContNfo.dwKeySpec;
              }
              else
                if (h != 0)
                  SBWinCrypt.__Global.CryptReleaseContext(h, 0);
            }
            // Second attempt only when nothing has succeeded yet, the option is on, and the
            // container is registered under the Base provider name. It reopens the same container
            // under the Enhanced name with the same type and flags.
            if (!Result && FTryEnhancedCryptoProvider && CSPName == "Microsoft Base Cryptographic Provider v1.0")
            {
              if (SBWinCrypt.__Global.CryptAcquireContext(ref h, Container, "Microsoft Enhanced Cryptographic Provider v1.0", ContNfo.dwProvType, ContNfo.dwFlags) != 0)
              {
                ((TElWin32CryptoKey) Ctx.FKey).SetProvPINs(h);
                if (SBWinCrypt.__Global.CryptGetUserKey(h, ContNfo.dwKeySpec, ref hKey) != 0)
                {
                  Len = (uint)((Object) (RevBuf) == null ? 0 : ((System.Array)(Object)RevBuf).Length);
                  q = Marshal.AllocCoTaskMem((int)(Len));
                  Marshal.Copy(RevBuf, 0, q, (int)(Len));
                  if (SBWinCrypt.__Global.CryptDecrypt(hKey, 0, 1, 0, q, ref Len) != 0)
                  {
                    Marshal.Copy(q, OutBuffer, OutStartIndex, (int)(Len));
                    OutSize = (int)(Len);
                    Result = true;
                  }
                  Marshal.FreeCoTaskMem(q);
                  SBWinCrypt.__Global.CryptDestroyKey(hKey);
                }
                if (((TElWin32CryptoProviderOptions) FOptions).FCacheKeyContexts)
                {
                  ((TElWin32CryptoKey) Ctx.FKey).FCachedProv = h;
                  ((TElWin32CryptoKey) Ctx.FKey).FCachedKeySpec = ContNfo.dwKeySpec;
                }
                else
                  if (h != 0)
                    SBWinCrypt.__Global.CryptReleaseContext(h, 0);
              }
            }
          }
          // The property block is freed after both attempts, because Container and ContNfo are
          // read from it up to this point.
          Marshal.FreeCoTaskMem(Prop);
        }
      else
      {
        /* Key has no associated CAPI key container; check if it has been
        * imported to the default provider. */
        Len = (uint)((Object) (RevBuf) == null ? 0 : ((System.Array)(Object)RevBuf).Length);
        // No certificate: the key's own FHandle is used directly and is not destroyed here, since
        // the key owns it.
        q = Marshal.AllocCoTaskMem((int)(Len));
        Marshal.Copy(RevBuf, 0, q, (int)(Len));
        // As above, Final is set and Len comes back as the plaintext length.
        if (SBWinCrypt.__Global.CryptDecrypt(((TElWin32CryptoKey) Ctx.FKey).FHandle, 0, 1, 0, q, ref Len) != 0)
        {
          Marshal.Copy(q, OutBuffer, OutStartIndex, (int)(Len));
          OutSize = (int)(Len);
          Result = true;
        }
        Marshal.FreeCoTaskMem(q);
      }
      return Result;
    }
    
    /// <summary>
    /// Decrypts with OAEP by exporting the RSA secret and decrypting in a provider picked by the
    /// manager for RSA decryption with OAEP parameters. The required size is (Bits &gt;&gt; 3) + 1,
    /// so 2048 bits asks for 257 bytes, one more than DecryptPKI asks for. The result is true
    /// whenever Decrypt returns without throwing.
    /// </summary>
    protected internal bool DecryptPKIOAEP(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
    {
      TElWin32CryptoProvider _this = this;
      SBCryptoProv.TElCustomCryptoKey CPKey;
      SBCryptoProv.TElCustomCryptoProvider CPProv;
      int SecretSize;
      byte[] SecretValue = null;
      SBCryptoProv.TElCPParameters CPParams;
      TElWin32CryptoContext WinCtx;
      int ResBufSize;
      bool Result = false;
      ResBufSize = (((TElWin32CryptoContext) Context).FKey.Bits >> 3) + 1;
      if (OutSize < ResBufSize)
      {
        OutSize = (int)(ResBufSize);
        return Result;
      }
      WinCtx = (TElWin32CryptoContext) Context;
      // Export is impossible for non-exportable keys, so this path throws instead of returning
      // false.
      if (!WinCtx.FKey.IsExportable)
        throw new EElWin32CryptoProviderError("Failed to export secret key");
      CPParams = new SBCryptoProv.TElCPParameters();
      try
      {
        _this.FillOAEPParams(CPParams, WinCtx);
        // The OAEP parameters are passed into the provider selection as well as into the Decrypt
        // call.
        CPProv = _this.GetCryptoProviderManager().GetSuitableProvider(
          SBCryptoProv.__Global.SB_OPERATION_DECRYPT,
          SBConstants.__Global.SB_ALGORITHM_PKI_RSA,
          0,
          WinCtx.FKey,
          CPParams
        );
        CPKey = CPProv.CreateKey(SBConstants.__Global.SB_ALGORITHM_PKI_RSA, 0, null);
        try
        {
          SecretSize = 0;
          // ExportSecret is called twice: with SecretSize 0 to learn the length, then into a
          // buffer of that size.
          WinCtx.FKey.ExportSecret(ref SecretValue, 0, ref SecretSize, null);
          SBUtils.__Global.SetLength(ref SecretValue, SecretSize);
          WinCtx.FKey.ExportSecret(ref SecretValue, 0, ref SecretSize, null);
          CPKey.ImportSecret(SecretValue, 0, SecretSize, null);
          CPProv.Decrypt(SBConstants.__Global.SB_ALGORITHM_PKI_RSA, 0, CPKey, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize, CPParams, null, null);
          Result = true;
        }
        finally
        {
          // The temporary key is released in the other provider even if Decrypt throws.
          CPProv.ReleaseKey(ref CPKey);
        }
      }
      finally
      {
        // The parameter object is freed in every case, after the inner finally has released the
        // key.
        object Obj = CPParams;
        SBUtils.__Global.FreeAndNil(ref Obj);
        CPParams = Obj as SBCryptoProv.TElCPParameters;
      }
      return Result;
    }
    
    /// <summary>
    /// Signs a precomputed hash with the certificate key. It maps the digest to a CALG, obtains a
    /// provider handle (cached, from the certificate's container, or the key's FProv), loads the
    /// digest into a CAPI hash with HP_HASHVAL, and calls TrySignHash with the key spec and, if
    /// allowed, the alternative spec. Handles are then cached or released. PSS goes elsewhere.
    /// </summary>
    protected internal bool SignPKI(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
    {
      TElWin32CryptoProvider _this = this;
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      bool Result = false;
      TElWin32CryptoContext Ctx = (TElWin32CryptoContext) Context;
      uint hHash = 0, KeySpec, HashAlg;
      byte[] HashBuffer;
      uint hKey = 0, AlternativeKeySpec, hExtKey;
      bool KeyGotten, ReleaseProv;
      string CSPName;
      string Container;
      IntPtr Cert;
      uint KeyInfoSize = 0;
      IntPtr KeyInfo;
      SBWinCrypt._CRYPT_KEY_PROV_INFO ContNfo;
      GCHandle Hndl;
      bool IsExtendedAlg;
      int I;
      if (Ctx.FUsePSS)
      {
        Result = _this.SignPKIPSS(Context, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize);
        return Result;
      }
      // Cleared so that any error message seen by SignFinal belongs to this call.
      FLastSigningError = "";
      // With the prefix flag the bytes are used as given. Otherwise TryDecodeASN1EncodedHash
      // strips a DigestInfo wrapper and may overwrite Ctx.FHashAlgorithm, which the switch below
      // reads.
      if (Ctx.FUseAlgorithmPrefix)
        HashBuffer = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
      else
        HashBuffer = _this.TryDecodeASN1EncodedHash(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref Ctx.FHashAlgorithm);
      KeySpec = 0;
      AlternativeKeySpec = 0;
      ReleaseProv = false;
      Cert = IntPtr.Zero;
      // A certificate context means the private key sits in a CAPI container that must be located.
      if ((IntPtr) ((TElWin32CryptoKey) Ctx.FKey).FCertContext != IntPtr.Zero)
      {
        Cert = ((TElWin32CryptoKey) Ctx.FKey).FCertContext;
      }
      /* Determinate hash algorithm to be used. */
      switch (Ctx.FHashAlgorithm)
      {
        // Maps each supported digest to its CAPI identifier. Any other digest throws here, before
        // any handle has been acquired, so nothing needs releasing.
        case SBConstants.__Global.SB_ALGORITHM_DGST_MD5: { 
          HashAlg = SBWinCrypt.__Global.CALG_MD5; 
          break; 
        } 
        case SBConstants.__Global.SB_ALGORITHM_DGST_MD2: { 
          HashAlg = SBWinCrypt.__Global.CALG_MD2; 
          break; 
        } 
        case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1: { 
          HashAlg = SBWinCrypt.__Global.CALG_SHA1; 
          break; 
        } 
        case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256: { 
          HashAlg = SBWinCrypt.__Global.CALG_SHA_256; 
          break; 
        } 
        case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384: { 
          HashAlg = SBWinCrypt.__Global.CALG_SHA_384; 
          break; 
        } 
        case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512: { 
          HashAlg = SBWinCrypt.__Global.CALG_SHA_512; 
          break; 
        } 
        // CALG_SSL3_SHAMD5 is the CAPI hash whose value is the 36-byte MD5 plus SHA-1
        // concatenation.
        case SBConstants.__Global.SB_ALGORITHM_DGST_SSL3: { 
          HashAlg = SBWinCrypt.__Global.CALG_SSL3_SHAMD5; 
          break; 
        } 
        default:
        {
          throw new EElWin32CryptoProviderError(string.Format("Unsupported hash algorithm ({0})", Ctx.FHashAlgorithm));
        }
      }
      // SHA-256, SHA-384 and SHA-512 also get a second handle on the RSA and AES provider, tried
      // when hash creation on the main handle fails.
      IsExtendedAlg = Ctx.FHashAlgorithm == SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 || Ctx.FHashAlgorithm == SBConstants.__Global.SB_ALGORITHM_DGST_SHA384 || Ctx.FHashAlgorithm == SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
      hKey = 0;
      hExtKey = 0;
      if (Cert != IntPtr.Zero)
        if (((TElWin32CryptoProviderOptions) FOptions).FCacheKeyContexts && ((TElWin32CryptoKey) Ctx.FKey).FCachedProv != 0)
        {
          // Cached path: the stored provider is reused, and ReleaseProv stays false so the finally
          // block neither releases nor re-stores it.
          hKey = ((TElWin32CryptoKey) Ctx.FKey).FCachedProv;
          if (IsExtendedAlg)
          {
            // The AES handle is cached separately and opened lazily; it is stored on the key only
            // once AcquireCertificateContextAES succeeds.
            hExtKey = ((TElWin32CryptoKey) Ctx.FKey).FCachedAESProv;
            if (hExtKey == 0 && ((TElWin32CryptoKey) Ctx.FKey).AcquireCertificateContextAES(ref hExtKey))
              ((TElWin32CryptoKey) Ctx.FKey).FCachedAESProv = hExtKey;
          }
          KeySpec = ((TElWin32CryptoKey) Ctx.FKey).FCachedKeySpec;
          // The alternative spec is always the other of AT_SIGNATURE and AT_KEYEXCHANGE.
          if (KeySpec == SBWinCrypt.__Global.AT_SIGNATURE)
            AlternativeKeySpec = SBWinCrypt.__Global.AT_KEYEXCHANGE;
          else
            AlternativeKeySpec = SBWinCrypt.__Global.AT_SIGNATURE;
          /* Do not release captured CSP handle because caching is ON. */
          ReleaseProv = false;
        }
        else
        {
          // Same two-call property read as in DecryptPKI; the block is freed in finally.
          SBWinCrypt.__Global.CertGetCertificateContextProperty(Cert, SBWinCrypt.__Global.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref KeyInfoSize);
          KeyInfo = Marshal.AllocCoTaskMem((int)(KeyInfoSize));
          try
          {
            if (SBWinCrypt.__Global.CertGetCertificateContextProperty(Cert, SBWinCrypt.__Global.CERT_KEY_PROV_INFO_PROP_ID, KeyInfo, ref KeyInfoSize) != 0)
            {
              ContNfo = new SBWinCrypt._CRYPT_KEY_PROV_INFO();
              Marshal.PtrToStructure(KeyInfo, ContNfo);
              Container = Marshal.PtrToStringUni(ContNfo.pwszContainerName);
              CSPName = Marshal.PtrToStringUni(ContNfo.pwszProvName);
              // ReleaseProv marks that this call opened hKey, so the finally block must either
              // cache it or release it.
              if (SBWinCrypt.__Global.CryptAcquireContext(ref hKey, Container, CSPName, ContNfo.dwProvType, ContNfo.dwFlags) != 0)
              {
                ((TElWin32CryptoKey) Ctx.FKey).SetProvPINs(hKey);
                ReleaseProv = true;
              }
              if (IsExtendedAlg)
              {
                // The AES provider is opened on the same container. Its result is not checked:
                // hExtKey is simply tested before use.
                SBWinCrypt.__Global.CryptAcquireContext(ref hExtKey, Container, "Microsoft Enhanced RSA and AES Cryptographic Provider", SBWinCrypt.__Global.PROV_RSA_AES, ContNfo.dwFlags);
                if (hExtKey != 0)
                  ((TElWin32CryptoKey) Ctx.FKey).SetProvPINs(hExtKey);
              }
              // If the property read failed, hKey keeps its initial 0 and the check below returns
              // early.
              KeySpec = ContNfo.dwKeySpec;
              if (KeySpec == SBWinCrypt.__Global.AT_SIGNATURE)
                AlternativeKeySpec = SBWinCrypt.__Global.AT_KEYEXCHANGE;
              else
                AlternativeKeySpec = SBWinCrypt.__Global.AT_SIGNATURE;
            }
          }
          finally
          {
            Marshal.FreeCoTaskMem(KeyInfo);
          }
        }
      else
      {
        /* Key has no associated CAPI key container. Attempt to locate
        * it in the default provider. */
        hKey = ((TElWin32CryptoKey) Ctx.FKey).FProv;
        // Without a certificate the key's FProv is used with AT_KEYEXCHANGE first. ReleaseProv
        // stays false, so FProv is never released here.
        KeySpec = SBWinCrypt.__Global.AT_KEYEXCHANGE;
        AlternativeKeySpec = SBWinCrypt.__Global.AT_SIGNATURE;
      }
      // No provider: release any AES handle opened above, record the reason, and return false.
      // This happens before the try, so the caching logic in finally does not run.
      if (hKey == 0)
      {
        if (hExtKey != 0)
          SBWinCrypt.__Global.CryptReleaseContext(hExtKey, 0);
        FLastSigningError = "Failed to acquire key context";
        return Result;
      }
      try
      {
        // The hash object is created on the main provider first, and on the AES handle for SHA-2
        // when that fails.
        KeyGotten = SBWinCrypt.__Global.CryptCreateHash(hKey, HashAlg, 0, 0, ref hHash) != 0;
        if (!KeyGotten && IsExtendedAlg && hExtKey != 0)
          KeyGotten = SBWinCrypt.__Global.CryptCreateHash(hExtKey, HashAlg, 0, 0, ref hHash) != 0;
        if (KeyGotten)
        {
          Hndl = GCHandle.Alloc(HashBuffer, GCHandleType.Pinned);
          try
          {
            // HP_HASHVAL installs the precomputed digest in the hash object instead of hashing
            // data; the digest stays pinned for the call.
            if (SBWinCrypt.__Global.CryptSetHashParam(hHash, SBWinCrypt.__Global.HP_HASHVAL, SBUtils.__Global.UnsafeAddrOfPinnedArrayElement(Hndl), 0) != 0)
            {
              // The caller's OutSize is saved because a failed TrySignHash overwrites it with 0,
              // and the retry needs the original capacity.
              I = OutSize;
              /* Sign the hash. */
              Result = _this.TrySignHash(Context, hHash, KeySpec, ref OutBuffer, OutStartIndex, ref OutSize);
              /* If signing failed, and user allows us to try the alternative key spec. */
              if (!Result && OutSize == 0 && ((TElWin32CryptoProviderOptions) FOptions).FTryAlternativeKeySpecOnFailure)
              {
                // The retry runs only after a real signing failure (OutSize 0), not after a
                // too-small buffer, and only when the option allows it.
                OutSize = I;
                Result = _this.TrySignHash(Context, hHash, AlternativeKeySpec, ref OutBuffer, OutStartIndex, ref OutSize);
              }
            }
          }
          finally
          {
            Hndl.Free();
          }
          // The hash object exists only when KeyGotten is true, so it is destroyed inside this
          // branch.
          SBWinCrypt.__Global.CryptDestroyHash(hHash);
        }
        else
          FLastSigningError = "Win32 error: " + Marshal.GetLastWin32Error();
      }
      finally
      {
        // With caching on, the first handles this call opened are stored on the key (provider, key
        // spec and AES handle) instead of being released. The cached path never reaches here with
        // ReleaseProv true.
        if (((TElWin32CryptoProviderOptions) FOptions).FCacheKeyContexts && ((TElWin32CryptoKey) Ctx.FKey).FCachedProv == 0 && ReleaseProv)
        {
          ((TElWin32CryptoKey) Ctx.FKey).FCachedProv = hKey;
          ((TElWin32CryptoKey) Ctx.FKey).FCachedKeySpec = KeySpec;
          ((TElWin32CryptoKey) Ctx.FKey).FCachedAESProv = hExtKey;
        }
        else
        {
          // Otherwise a provider opened by this call is released, while a cached provider or the
          // key's FProv is left open.
          if (ReleaseProv && hKey != 0)
            /* Key has been aquired, release it. */
            SBWinCrypt.__Global.CryptReleaseContext(hKey, 0);
          // With caching on, the AES handle is stored even when the main handle was not; otherwise
          // it is released.
          if (((TElWin32CryptoProviderOptions) FOptions).FCacheKeyContexts)
            ((TElWin32CryptoKey) Ctx.FKey).FCachedAESProv = hExtKey;
          else
            if (hExtKey != 0)
              SBWinCrypt.__Global.CryptReleaseContext(hExtKey, 0);
        }
      }
      return Result;
    }
    
    /// <summary>
    /// Signs with PSS by exporting the RSA secret into a provider the manager picks for detached
    /// RSA signing with PSS parameters. It follows the same size rule ((Bits &gt;&gt; 3) + 1),
    /// export check and two-pass ExportSecret as DecryptPKIOAEP, and returns true whenever Sign
    /// does not throw.
    /// </summary>
    protected internal bool SignPKIPSS(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
    {
      TElWin32CryptoProvider _this = this;
      SBCryptoProv.TElCustomCryptoKey CPKey;
      SBCryptoProv.TElCustomCryptoProvider CPProv;
      int SecretSize;
      byte[] SecretValue = null;
      SBCryptoProv.TElCPParameters CPParams;
      TElWin32CryptoContext WinCtx;
      int ResBufSize;
      bool Result = false;
      ResBufSize = (((TElWin32CryptoContext) Context).FKey.Bits >> 3) + 1;
      if (OutSize < ResBufSize)
      {
        OutSize = (int)(ResBufSize);
        return Result;
      }
      WinCtx = (TElWin32CryptoContext) Context;
      if (!WinCtx.FKey.IsExportable)
        throw new EElWin32CryptoProviderError("Failed to export secret key");
      CPParams = new SBCryptoProv.TElCPParameters();
      try
      {
        _this.FillPSSParams(CPParams, WinCtx);
        CPProv = _this.GetCryptoProviderManager().GetSuitableProvider(
          SBCryptoProv.__Global.SB_OPERATION_SIGN_DETACHED,
          SBConstants.__Global.SB_ALGORITHM_PKI_RSA,
          0,
          WinCtx.FKey,
          CPParams
        );
        CPKey = CPProv.CreateKey(SBConstants.__Global.SB_ALGORITHM_PKI_RSA, 0, null);
        try
        {
          SecretSize = 0;
          WinCtx.FKey.ExportSecret(ref SecretValue, 0, ref SecretSize, null);
          SBUtils.__Global.SetLength(ref SecretValue, SecretSize);
          WinCtx.FKey.ExportSecret(ref SecretValue, 0, ref SecretSize, null);
          CPKey.ImportSecret(SecretValue, 0, SecretSize, null);
          // The true argument asks the other provider for a detached signature, matching the
          // operation it was selected for.
          CPProv.Sign(SBConstants.__Global.SB_ALGORITHM_PKI_RSA, CPKey, true, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize, CPParams, null, null);
          Result = true;
        }
        finally
        {
          CPProv.ReleaseKey(ref CPKey);
        }
      }
      finally
      {
        object Obj = CPParams;
        SBUtils.__Global.FreeAndNil(ref Obj);
        CPParams = Obj as SBCryptoProv.TElCPParameters;
      }
      return Result;
    }
    
    /// <summary>
    /// Verifies a signature with CryptVerifySignature. It returns 0 on acceptance and 1 when the
    /// last error is NTE_BAD_SIGNATURE, and throws for other Win32 errors. The result starts at 3
    /// and is returned only if none of those outcomes is reached. The signature is first converted
    /// to CAPI byte layout.
    /// </summary>
    protected internal int VerifyPKI(SBCryptoProv.TElCustomCryptoContext Context, byte[] HashBuffer, byte[] SigBuffer)
    {
      TElWin32CryptoProvider _this = this;
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      int Result = 3;
      TElWin32CryptoContext Ctx = (TElWin32CryptoContext) Context;
      byte[] Sig = null;
      byte[] R = null;
      byte[] S_ = null;
      byte[] HashBuf;
      GCHandle Hndl;
      /* Provider handle. */
      uint Prov;
      /* Key handle. */
      uint Key;
      int SigSize, I, LenR, LenS, Err, LastError;
      /* Hash algorithm parameter. */
      uint HashAlg;
      /* Hash handle. */
      uint Hash = 0;
      /* Key spec to use. */
      uint KeySpec, AlternativeKeySpec;
      uint Res;
      bool ProvReleaseContext, KeyDestroy;
      // A null signature counts as 0 bytes.
      SigSize = (int)((Object) (SigBuffer) == null ? 0 : ((System.Array)(Object)SigBuffer).Length);
      // Non-DSA signatures are simply reversed into little-endian order.
      if (Context.Algorithm != SBConstants.__Global.SB_ALGORITHM_PKI_DSA)
      {
        /* Revert the signature. */
        SBUtils.__Global.SetLength(ref Sig, SigSize);
        for (I = 0; I <= SigSize - 1; I++)
          Sig[(int)(I)] = SigBuffer[(int)(SigSize - I - 1)];
        // The hash value is prepared exactly as SignPKI does, including the possible update of
        // Ctx.FHashAlgorithm from a DigestInfo.
        if (Ctx.FUseAlgorithmPrefix)
          HashBuf = SBUtils.__Global.CloneBuffer(HashBuffer, 0, HashBuffer == null ? 0 : HashBuffer.Length);
        else
          HashBuf = _this.TryDecodeASN1EncodedHash(HashBuffer, ref Ctx.FHashAlgorithm);
      }
      else
      {
        // DecodeSignature is called first to learn the R and S lengths, then again into arrays of
        // those sizes. Only the second call's failure is treated as a malformed signature.
        LenR = 0;
        LenS = 0;
        SBDSA.__Global.DecodeSignature(SigBuffer, ref R, ref LenR, ref S_, ref LenS);
        SBUtils.__Global.SetLength(ref R, LenR);
        SBUtils.__Global.SetLength(ref S_, LenS);
        if (!SBDSA.__Global.DecodeSignature(SigBuffer, ref R, ref LenR, ref S_, ref LenS))
          throw new EElWin32CryptoProviderError("Bad signature formatting");
        R = __Global.TrimParam(R);
        S_ = __Global.TrimParam(S_);
        // CAPI expects 40 bytes: R reversed into bytes 0 to 19 and S reversed into bytes 20 to 39.
        // Zero-filling first means shorter values keep zero high bytes: a 19-byte R fills bytes 0
        // to 18 and byte 19 stays 0.
        SBUtils.__Global.SetLength(ref Sig, 40);
        SBUtils.__Global.FillChar(Sig, (int)((Object) (Sig) == null ? 0 : ((System.Array)(Object)Sig).Length), (byte)(0), 0);
        LenR = R == null ? 0 : R.Length;
        for (I = 0; I <= LenR - 1; I++)
          Sig[(int)(I)] = R[(int)(LenR - I - 1)];
        LenS = S_ == null ? 0 : S_.Length;
        for (I = 0; I <= LenS - 1; I++)
          Sig[(int)(20 + I)] = S_[(int)(LenS - I - 1)];
        // For DSA the hash bytes are used as given, without DigestInfo decoding.
        HashBuf = SBUtils.__Global.CloneBuffer(HashBuffer, 0, HashBuffer == null ? 0 : HashBuffer.Length);
      }
      // Same digest-to-CALG mapping as in SignPKI; unknown digests throw before any handle is
      // opened.
      switch (Ctx.FHashAlgorithm)
      {
        case SBConstants.__Global.SB_ALGORITHM_DGST_MD5: { 
          HashAlg = SBWinCrypt.__Global.CALG_MD5; 
          break; 
        } 
        case SBConstants.__Global.SB_ALGORITHM_DGST_MD2: { 
          HashAlg = SBWinCrypt.__Global.CALG_MD2; 
          break; 
        } 
        case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1: { 
          HashAlg = SBWinCrypt.__Global.CALG_SHA1; 
          break; 
        } 
        case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256: { 
          HashAlg = SBWinCrypt.__Global.CALG_SHA_256; 
          break; 
        } 
        case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384: { 
          HashAlg = SBWinCrypt.__Global.CALG_SHA_384; 
          break; 
        } 
        case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512: { 
          HashAlg = SBWinCrypt.__Global.CALG_SHA_512; 
          break; 
        } 
        case SBConstants.__Global.SB_ALGORITHM_DGST_SSL3: { 
          HashAlg = SBWinCrypt.__Global.CALG_SSL3_SHAMD5; 
          break; 
        } 
        default:
        {
          throw new EElWin32CryptoProviderError(string.Format("Unsupported hash algorithm ({0})", Ctx.FHashAlgorithm));
        }
      }
      Err = 0;
      // A key with its own provider uses it without releasing it. Its key spec comes from
      // FCachedKeySpec and falls back to AT_SIGNATURE when that is neither of the two valid specs.
      Prov = ((TElWin32CryptoKey) Ctx.FKey).FProv;
      if (Prov != 0)
      {
        ProvReleaseContext = false;
        KeySpec = ((TElWin32CryptoKey) Ctx.FKey).FCachedKeySpec;
        if (!(KeySpec == SBWinCrypt.__Global.AT_KEYEXCHANGE || KeySpec == SBWinCrypt.__Global.AT_SIGNATURE))
          KeySpec = SBWinCrypt.__Global.AT_SIGNATURE;
      }
      else
      {
        ((TElWin32CryptoKey) Ctx.FKey).AcquireCertificateContextPub(ref Prov);
        // Otherwise a public-key provider is acquired from the certificate along with its key
        // spec; the outer finally releases it.
        KeySpec = ((TElWin32CryptoKey) Ctx.FKey).FLastPubKeySpec;
        ProvReleaseContext = true;
      }
      if (KeySpec == SBWinCrypt.__Global.AT_SIGNATURE)
        AlternativeKeySpec = SBWinCrypt.__Global.AT_KEYEXCHANGE;
      else
        AlternativeKeySpec = SBWinCrypt.__Global.AT_SIGNATURE;
      try
      {
        // The hash object lives on the same provider as the key so CryptVerifySignature can
        // combine them.
        if (SBWinCrypt.__Global.CryptCreateHash(Prov, HashAlg, 0, 0, ref Hash) != 0)
        {
          try
          {
            Hndl = GCHandle.Alloc(HashBuf, GCHandleType.Pinned);
            try
            {
              // The digest is loaded with HP_HASHVAL, as in SignPKI; the pin covers only this
              // call.
              Res = SBWinCrypt.__Global.CryptSetHashParam(Hash, SBWinCrypt.__Global.HP_HASHVAL, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, 0), 0);
            }
            finally
            {
              Hndl.Free();
            }
            if (Res != 0)
            {
              /* Unfortunately, we have to try to import the key each time we want
              * to verify a signature. */
              Key = ((TElWin32CryptoKey) Ctx.FKey).FHandle;
              // A key with an existing handle uses it as is and does not destroy it.
              if (Key != 0)
              {
                KeyDestroy = false;
              }
              else
              {
                // Otherwise the user key is fetched with the primary spec and, failing that, the
                // alternative. If both fail, Key stays 0 and the verify call below fails with a
                // Win32 error.
                Key = 0;
                /* Note that situation where AT_SIGNATURE fails, but AT_KEYEXCHANGE
                * succeeds seems to be widely spread. Thus we try to acquire both
                * keys. */
                if (SBWinCrypt.__Global.CryptGetUserKey(Prov, KeySpec, ref Key) == 0 && SBWinCrypt.__Global.CryptGetUserKey(Prov, AlternativeKeySpec, ref Key) == 0)
                  Key = 0;
                // Only a key fetched in this call is destroyed afterwards.
                KeyDestroy = Key != 0;
              }
              try
              {
                Hndl = GCHandle.Alloc(Sig, GCHandleType.Pinned);
                try
                {
                  // Signature length comes from the 40-byte or reversed buffer, not from the
                  // caller's original.
                  Res = SBWinCrypt.__Global.CryptVerifySignature(Hash, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, 0), (uint)((Object) (Sig) == null ? 0 : ((System.Array)(Object)Sig).Length), Key, IntPtr.Zero, 0);
                }
                finally
                {
                  Hndl.Free();
                }
                if (Res != 0)
                  Result = 0;
                else
                {
                  // Only NTE_BAD_SIGNATURE counts as a verdict; any other error is kept in Err and
                  // thrown after cleanup.
                  LastError = Marshal.GetLastWin32Error();
                  /* NTE_BAD_SIGNATURE */
                  if (LastError == unchecked((int)0x80090006))
                    Result = 1;
                  else
                    Err = LastError;
                }
              }
              finally
              {
                /* Release the key if have imported it during this call. */
                if (KeyDestroy)
                  SBWinCrypt.__Global.CryptDestroyKey(Key);
              }
            }
            else
              Err = Marshal.GetLastWin32Error();
          }
          finally
          {
            // The hash is destroyed after verification, whatever the outcome.
            SBWinCrypt.__Global.CryptDestroyHash(Hash);
          }
        }
        else
          Err = Marshal.GetLastWin32Error();
      }
      finally
      {
        // The provider is released only when this call acquired it.
        if (ProvReleaseContext && Prov != 0)
          SBWinCrypt.__Global.CryptReleaseContext(Prov, 0);
      }
      // The error is raised only after every handle has been freed.
      if (Err != 0)
        throw new EElWin32CryptoProviderError("Win32 error: " + Err);
      return Result;
    }
    
    /// <summary>
    /// When the buffer is a DigestInfo, a single SEQUENCE holding an AlgorithmIdentifier SEQUENCE
    /// and an OCTET STRING, it returns the octet string's content and sets DefHashAlgorithm from
    /// the OID. Otherwise it returns a copy of the input and leaves DefHashAlgorithm unchanged. For
    /// example, a 35-byte SHA-1 DigestInfo yields the 20-byte digest and SHA1.
    /// </summary>
    protected internal byte[] TryDecodeASN1EncodedHash(byte[] HashBuffer, ref int DefHashAlgorithm)
    {
      byte[] Result = SBUtils.__Global.CloneBuffer(HashBuffer, 0, HashBuffer == null ? 0 : HashBuffer.Length);
      byte[] AlgID = null;
      byte[] AlgParams = null;
      SBASN1Tree.TElASN1ConstrainedTag DI;
      SBASN1Tree.TElASN1ConstrainedTag AI;
      int Alg;
      DI = new SBASN1Tree.TElASN1ConstrainedTag();
      try
      {
        // Anything with more than one top-level element, or a non-SEQUENCE top element, falls
        // through to the copy.
        if (DI.LoadFromBuffer(HashBuffer) && DI.Count == 1 && DI.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
        {
          AI = (SBASN1Tree.TElASN1ConstrainedTag) DI.GetField(0);
          if (AI.Count == 2 && AI.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) && AI.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false)
            && SBPKCS7.__Global.ProcessAlgorithmIdentifier(AI.GetField(0), ref AlgID, ref AlgParams, false) == 0)
          {
            // A signature-algorithm OID is mapped to its hash algorithm, so either kind of OID
            // sets the digest.
            Alg = SBUtils.__Global.GetAlgorithmByOID(AlgID, true);
            if (!SBUtils.__Global.IsHashAlgorithm(Alg))
              Alg = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(Alg);
            // An unknown algorithm keeps the caller's digest, but the octet string content is
            // still returned.
            if (Alg != SBConstants.__Global.SB_ALGORITHM_UNKNOWN)
              DefHashAlgorithm = Alg;
            Result = ((SBASN1Tree.TElASN1SimpleTag) AI.GetField(1)).Content;
          }
        }
      }
      finally
      {
        // The parsed tree is freed whether parsing succeeded or not.
        object Obj = DI;
        SBUtils.__Global.FreeAndNil(ref Obj);
        DI = Obj as SBASN1Tree.TElASN1ConstrainedTag;
      }
      return Result;
    }
    
    /// <summary>
    /// Uses the provider's own manager when one is set, otherwise the global default; OAEP, PSS and
    /// the fallbacks for unsupported algorithm properties go through this.
    /// </summary>
    protected internal SBCryptoProv.TElCustomCryptoProviderManager GetCryptoProviderManager()
    {
      if (FCryptoProviderManager != null)
        return FCryptoProviderManager;
      else
        return SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
    }
    #endregion
    
    /// <summary>
    /// Supplies the options subclass that every TElWin32CryptoProviderOptions cast in this class
    /// depends on.
    /// </summary>
    protected override SBCryptoProv.TElCustomCryptoProviderOptions CreateOptions()
    {
      return new TElWin32CryptoProviderOptions();
    }
    
    /// <summary>
    /// Creates the registries and lock, and sets TryEnhancedCryptoProvider to true and
    /// NativeSizeCalculation to false. RefreshProviderInfos must come last, because it starts by
    /// clearing FProviderInfos, which must already exist.
    /// </summary>
    public override void Init()
    {
      TElWin32CryptoProvider _this = this;
      FKeys = new System.Collections.ArrayList();
      FContexts = new System.Collections.ArrayList();
      FLock = new SBSharedResource.TElSharedResource();
      FTryEnhancedCryptoProvider = true;
      FNativeSizeCalculation = false;
      FWindowHandle = 0;
      FProviderInfos = new System.Collections.ArrayList();
      FLastSigningError = "";
      _this.RefreshProviderInfos();
    }
    
    /// <summary>
    /// The registries are cleared through the lock-taking helpers before FLock is freed; reversing
    /// that order would leave ClearKeys and ClearContexts without their lock. Provider descriptors
    /// are disposed individually, and then all four objects are freed.
    /// </summary>
    public override void Deinit()
    {
      TElWin32CryptoProvider _this = this;
      _this.ClearKeys();
      _this.ClearContexts();
      _this.ClearProviderInfos();
      object Obj = FKeys;
      SBUtils.__Global.FreeAndNil(ref Obj);
      FKeys = Obj as System.Collections.ArrayList;
      Obj = FContexts;
      SBUtils.__Global.FreeAndNil(ref Obj);
      FContexts = Obj as System.Collections.ArrayList;
      Obj = FLock;
      SBUtils.__Global.FreeAndNil(ref Obj);
      FLock = Obj as SBSharedResource.TElSharedResource;
      Obj = FProviderInfos;
      SBUtils.__Global.FreeAndNil(ref Obj);
      FProviderInfos = Obj as System.Collections.ArrayList;
    }
    
    /// <summary>
    /// Normalizes the constant, rejects categories disabled in options, maps a MAC to its hash,
    /// restricts symmetric modes to 0, 1 and 2, and then scans descriptors in order, skipping
    /// non-FIPS ones in FIPS mode. The first provider that has a matching entry makes the result
    /// true.
    /// </summary>
    public override bool IsAlgorithmSupported(int Algorithm, int Mode)
    {
      Algorithm = SBUtils.__Global.NormalizeAlgorithmConstant(Algorithm);
      bool Result = false;
      TElWin32CryptoProviderOptions Options = (TElWin32CryptoProviderOptions) FOptions;
      // A disabled category returns false before any provider is looked at.
      if ((SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm) && !Options.FUseForSymmetricKeyOperations) || ((SBUtils.__Global.IsHashAlgorithm(Algorithm) || SBUtils.__Global.IsMACAlgorithm(Algorithm)) && !Options.FUseForHashingOperations) || (SBUtils.__Global.IsPublicKeyAlgorithm(Algorithm) && !Options.FUseForPublicKeyOperations))
        return false;
      bool HMACAlgorithm;
      bool GenericHMAC;
      int I;
      TElWin32ProviderInfo Info;
      // For a MAC, GenericHMAC marks the constant 29448. The algorithm becomes the underlying
      // hash, and a match then also requires the provider to support 29448.
      if (SBUtils.__Global.IsMACAlgorithm(Algorithm))
      {
        HMACAlgorithm = true;
        GenericHMAC = Algorithm == 29448;
        Algorithm = SBUtils.__Global.GetHashAlgorithmByHMACAlgorithm(Algorithm);
      }
      else
      {
        HMACAlgorithm = false;
        GenericHMAC = false;
      }
      if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
        if (!(Mode == 0 || Mode == 1 || Mode == 2))
          return false;
      // For the constant 28706, any provider that lists any symmetric algorithm is enough.
      bool SymmetricKey = Algorithm == 28706;
      for (I = 0; I <= FProviderInfos.Count - 1; I++)
      {
        Info = (TElWin32ProviderInfo) FProviderInfos[(int)(I)];
        if (Options.FFIPSMode && !Info.FFIPSCompliant)
          continue;
        // A generic HMAC request is satisfied by any provider that supports 29448 directly,
        // without a per-entry scan.
        if (HMACAlgorithm && GenericHMAC && Info.IsAlgorithmSupported(29448, 0, 0, Options.FFIPSMode))
        {
          Result = true;
          break;
        }
        int Last = Info.FSupportedAlgorithms.Count - 1;
        for (int J = 0; J <= Last; J++)
        {
          // An entry matches when its algorithm is equal, HMAC support exists if a MAC was asked,
          // and the entry is FIPS-compliant if FIPS mode is on.
          if (((TElWin32AlgorithmInfo) Info.FSupportedAlgorithms[(int)(J)]).FAlgorithm == Algorithm && (HMACAlgorithm ? Info.IsAlgorithmSupported(29448, 0, 0, Options.FFIPSMode) : true) && (Options.FFIPSMode ? ((TElWin32AlgorithmInfo) Info.FSupportedAlgorithms[(int)(J)]).FFIPSCompliant : true))
          {
            Result = true;
            break;
          }
          if (SymmetricKey && SBUtils.__Global.IsSymmetricKeyAlgorithm(((TElWin32AlgorithmInfo) Info.FSupportedAlgorithms[(int)(J)]).FAlgorithm))
          {
            Result = true;
            break;
          }
        }
        // The scan stops at the first provider with a match.
        if (Result)
          break;
      }
      return Result;
    }
    
    /// <summary>
    /// AlgParams is not consulted; the OID alone selects the algorithm.
    /// </summary>
    public override bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode)
    {
      return IsAlgorithmSupported(SBUtils.__Global.GetAlgorithmByOID(AlgOID, true), Mode);
    }
    
    /// <summary>
    /// Applies the category gating from options and additionally refuses public-key encrypt and
    /// verify operations unless FUseForNonPrivateOperations is set. It then asks each eligible
    /// descriptor in order and finally checks that the key suits this provider.
    /// </summary>
    public override bool IsOperationSupported(int Operation, int Algorithm, int Mode, SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCPParameters Params)
    {
      bool Result = false;
      bool Excluded;
      TElWin32CryptoProviderOptions Options = (TElWin32CryptoProviderOptions) FOptions;
      if ((SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm) && !Options.FUseForSymmetricKeyOperations) || ((SBUtils.__Global.IsHashAlgorithm(Algorithm) || SBUtils.__Global.IsMACAlgorithm(Algorithm)) && !Options.FUseForHashingOperations) || (SBUtils.__Global.IsPublicKeyAlgorithm(Algorithm) && !Options.FUseForPublicKeyOperations))
        Excluded = true;
      else
        Excluded = SBUtils.__Global.IsPublicKeyAlgorithm(Algorithm) && (Operation == SBCryptoProv.__Global.SB_OPERATION_ENCRYPT || Operation == SBCryptoProv.__Global.SB_OPERATION_VERIFY || Operation == SBCryptoProv.__Global.SB_OPERATION_VERIFY_DETACHED) && !Options.FUseForNonPrivateOperations;
      if (Excluded)
        return false;
      for (int I = 0, Last = FProviderInfos.Count - 1; I <= Last; I++)
      {
        if (Options.FFIPSMode && !((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).FFIPSCompliant)
          continue;
        // Operation 11 is checked with operation 0 and returns as soon as a provider matches,
        // skipping the key check at the end.
        if (Operation == 11)
        {
          if (((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).IsAlgorithmSupported(Algorithm, Mode, 0, Options.FFIPSMode))
            return true;
        }
        else
          if (((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).IsAlgorithmSupported(Algorithm, Mode, Operation, Options.FFIPSMode))
          {
            Result = true;
            break;
          }
      }
      // Non-MAC operations need either no key or a TElWin32CryptoKey; keys from other providers
      // are rejected.
      return Result && (Key == null || Key is TElWin32CryptoKey || SBUtils.__Global.IsMACAlgorithm(Algorithm));
    }
    
    public override bool IsOperationSupported(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCPParameters Params)
    {
      // The Mode argument is not forwarded; 0 is passed instead.
      return IsOperationSupported(Operation, SBUtils.__Global.GetAlgorithmByOID(AlgOID, true), 0, Key, Params);
    }
    
    /// <summary>
    /// For supported algorithms, answers default key size, block size or digest size from the first
    /// descriptor that has info for the algorithm; any other property ID yields an empty buffer.
    /// Unsupported algorithms are answered by the provider manager.
    /// </summary>
    public override byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID)
    {
      TElWin32CryptoProvider _this = this;
      byte[] Result;
      int I;
      TElWin32AlgorithmInfo AlgorithmInfo;
      if (IsAlgorithmSupported(Algorithm, Mode))
      {
        Result = SBUtils.__Global.EmptyBuffer;
        if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE) || SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE) || SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE))
        {
          for (I = 0; I <= FProviderInfos.Count - 1; I++)
          {
            // Info is looked up with operation 0, FIPS off and key bits 0, so any entry for the
            // algorithm and mode qualifies.
            AlgorithmInfo = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).GetAlgorithmInfo(Algorithm, Mode, 0, false, 0);
            if (AlgorithmInfo != null)
            {
              if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE))
                Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(AlgorithmInfo.FDefaultKeySize);
              else
                if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE))
                  Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(AlgorithmInfo.FDefaultBlockSize);
                else
                  if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE))
                    Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(AlgorithmInfo.FBits);
              // Only the first provider with info is consulted.
              break;
            }
          }
        }
      }
      else
        Result = _this.GetCryptoProviderManager().GetAlgorithmProperty(Algorithm, Mode, PropID);
      return Result;
    }
    
    /// <summary>
    /// The OID overload answers only default key size and block size; a digest-size request returns
    /// an empty buffer here.
    /// </summary>
    public override byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID)
    {
      TElWin32CryptoProvider _this = this;
      byte[] Result;
      int I;
      TElWin32AlgorithmInfo AlgorithmInfo;
      int Algorithm;
      if (IsAlgorithmSupported(AlgOID, AlgParams, Mode))
      {
        Result = SBUtils.__Global.EmptyBuffer;
        if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE) || SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE))
        {
          Algorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);
          for (I = 0; I <= FProviderInfos.Count - 1; I++)
          {
            AlgorithmInfo = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).GetAlgorithmInfo(Algorithm, Mode, 0, false, 0);
            if (AlgorithmInfo != null)
            {
              if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE))
                Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(AlgorithmInfo.FDefaultKeySize);
              else
                if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE))
                  Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(AlgorithmInfo.FDefaultBlockSize);
              break;
            }
          }
        }
      }
      else
        Result = _this.GetCryptoProviderManager().GetAlgorithmProperty(AlgOID, AlgParams, Mode, PropID);
      return Result;
    }
    
    /// <summary>
    /// Returns 3 for any algorithm this provider supports and defers to the manager otherwise.
    /// </summary>
    public override int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams)
    {
      TElWin32CryptoProvider _this = this;
      if (_this.IsAlgorithmSupported(AlgOID, AlgParams, 0))
        return 3;
      return _this.GetCryptoProviderManager().GetAlgorithmClass(AlgOID, AlgParams);
    }
    
    public override int GetAlgorithmClass(int Algorithm)
    {
      TElWin32CryptoProvider _this = this;
      if (_this.IsAlgorithmSupported(Algorithm, 0))
        return 3;
      return _this.GetCryptoProviderManager().GetAlgorithmClass(Algorithm);
    }
    
    /// <summary>
    /// Lazily creates one shared instance in __Global.Win32CryptoProv and registers it as a global
    /// object the first time; later calls return the same instance.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoProvider GetDefaultInstance()
    {
      if (__Global.Win32CryptoProv == null)
      {
        __Global.Win32CryptoProv = new TElWin32CryptoProvider();
        SBUtils.__Global.RegisterGlobalObject(__Global.Win32CryptoProv);
      }
      return __Global.Win32CryptoProv;
    }
    
    /// <summary>
    /// Creates an empty key carrying only its algorithm, registers it, and throws for unsupported
    /// algorithms; Params is not used.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoKey CreateKey(int Algorithm, int Mode, SBCryptoProv.TElCPParameters Params = null)
    {
      SBCryptoProv.TElCustomCryptoKey Result;
      if (IsAlgorithmSupported(Algorithm, Mode))
      {
        Result = new TElWin32CryptoKey(this);
        ((TElWin32CryptoKey) Result).FAlgorithm = Algorithm;
        FLock.WaitToWrite();
        try
        {
          FKeys.Add(Result);
        }
        finally
        {
          FLock.Done();
        }
      }
      else
        throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", Algorithm));
      return Result;
    }
    
    /// <summary>
    /// Same as the integer overload, checking support with mode 0 and taking the algorithm from the
    /// OID.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoKey CreateKey(byte[] AlgOID, byte[] AlgParams, SBCryptoProv.TElCPParameters Params = null)
    {
      SBCryptoProv.TElCustomCryptoKey Result;
      if (IsAlgorithmSupported(AlgOID, AlgParams, 0))
      {
        Result = new TElWin32CryptoKey(this);
        ((TElWin32CryptoKey) Result).FAlgorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);
        FLock.WaitToWrite();
        try
        {
          FKeys.Add(Result);
        }
        finally
        {
          FLock.Done();
        }
      }
      else
        throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
      return Result;
    }
    
    /// <summary>
    /// Clones only keys registered here. Membership is checked under the read lock, the clone is
    /// made outside any lock, and the clone is added under the write lock unless it is already
    /// present, so the registry holds no duplicates.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoKey CloneKey(SBCryptoProv.TElCustomCryptoKey Key)
    {
      FLock.WaitToRead();
      int I;
      try
      {
        I = FKeys.IndexOf(Key);
      }
      finally
      {
        FLock.Done();
      }
      if (I < 0)
        throw new EElWin32CryptoProviderError("Invalid key material");
      SBCryptoProv.TElCustomCryptoKey Result = Key.Clone(null);
      FLock.WaitToWrite();
      try
      {
        if (FKeys.IndexOf(Result) < 0)
          FKeys.Add(Result);
      }
      finally
      {
        FLock.Done();
      }
      return Result;
    }
    
    /// <summary>
    /// Keys not in the registry are ignored, and the caller's reference is left unchanged.
    /// Registered Win32 keys get SecurityCriticalDispose before being freed.
    /// </summary>
    public override void ReleaseKey(ref SBCryptoProv.TElCustomCryptoKey Key)
    {
      FLock.WaitToWrite();
      try
      {
        int I = FKeys.IndexOf(Key);
        if (I >= 0)
        {
          FKeys.RemoveAt(I);
          if (Key is TElWin32CryptoKey)
            ((TElWin32CryptoKey) Key).SecurityCriticalDispose();
          object Obj = Key;
          SBUtils.__Global.FreeAndNil(ref Obj);
          Key = Obj as SBCryptoProv.TElCustomCryptoKey;
        }
      }
      finally
      {
        FLock.Done();
      }
    }
    
    /// <summary>
    /// Always throws; this provider has no persistent key deletion.
    /// </summary>
    public override void DeleteKey(ref SBCryptoProv.TElCustomCryptoKey Key)
    {
      throw new EElWin32CryptoProviderError("Feature not available");
    }
    
    /// <summary>
    /// Unwraps a symmetric key encrypted to the certificate's key. It opens the certificate's
    /// provider, gets the exchange key, builds a CAPI key blob around the byte-reversed wrapped
    /// key, imports it, and wraps the session key in a new TElWin32CryptoKey. That new key then
    /// owns both the session key and the provider handle.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoKey DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID, byte[] EncKeyAlgParams, SBCryptoProv.TElCustomCryptoKey Key, byte[] KeyAlgOID, byte[] KeyAlgParams, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElWin32CryptoProvider _this = this;
      // Only Win32 keys with a certificate context can unwrap; anything else throws.
      if (!(Key is TElWin32CryptoKey))
        throw new EElWin32CryptoProviderError("Unsupported key material");
      int I;
      IntPtr Cert;
      uint ProviderHandle = 0, ExchangeKey = 0, KeySpecSize;
      GCHandle Hndl;
      GCHandle Hndl1;
      TElWin32CryptoKey WinKey = (TElWin32CryptoKey) Key;
      Cert = WinKey.FCertContext;
      if (Cert == IntPtr.Zero)
        throw new EElWin32CryptoProviderError("Unsupported key material");
      TElWin32CryptoKey ResKey;
      uint ImportResult = 0, SessionKey = 0, ProvHandle, KeySpec, PropResult;
      byte[] KeyAlgID;
      byte[] EncAlgID;
      byte[] WrapBlob = null;
      byte[] KeyBlob;
      int CipherAlgBytes = 0;
      byte[] CipherInitVec = null;
      SBCryptoProv.TElCPParameters CipherParams;
      SBCryptoProv.TElCustomCryptoKey Result = null;
      ProvHandle = 0;
      // ObtainCertificateContext fills ProviderHandle, honoring the key's caching setting; failure
      // throws the decryption error.
      if (WinKey.ObtainCertificateContext(ref ProviderHandle, ref ProvHandle, false, WinKey.IsContextCachingEnabled()))
      {
        try
        {
          // The key spec property is one DWORD, 4 bytes. KeySpec stays 0 if the property is
          // missing.
          KeySpecSize = 4;
          KeySpec = 0;
          uint[] KeySpecBuf = new uint[1];
          // The one-element array is pinned so CAPI can write into it; the pin is freed right
          // after the read.
          Hndl = GCHandle.Alloc(KeySpecBuf, GCHandleType.Pinned);
          PropResult = SBWinCrypt.__Global.CertGetCertificateContextProperty(
                  Cert, 
                  SBWinCrypt.__Global.CERT_KEY_SPEC_PROP_ID, 
                  Hndl.AddrOfPinnedObject(), 
                  ref KeySpecSize
              );
          if (PropResult != 0)
            KeySpec = KeySpecBuf[0];
          Hndl.Free();
          /* Acquire the key pair of the certificate. */
          if (SBWinCrypt.__Global.CryptGetUserKey(ProviderHandle, KeySpec, ref ExchangeKey) != 0)
          {
            try
            {
              // KeyAlgID describes the certificate's key and EncAlgID the content cipher. Either
              // one being unmapped throws from GetCAPIAlgorithmID.
              KeyAlgID = _this.GetCAPIAlgorithmID(SBUtils.__Global.GetOIDByAlgorithm(WinKey.Algorithm));
              EncAlgID = _this.GetCAPIAlgorithmID(EncKeyAlgOID);
              // The wrapped key is reversed into CAPI's little-endian order.
              SBUtils.__Global.SetLength(ref WrapBlob, EncKeySize);
              for (I = 0; I <= EncKeySize - 1; I++)
                WrapBlob[(int)(I)] = EncKey[EncKeyStartIndex + EncKeySize - I - 1];
              /* Form a key blob. */
              KeyBlob = (byte[])(__Global.BLOB_ID_AND_RESERVED + EncAlgID);
              // The blob is assembled in this order: header bytes, cipher ID, exchange-key ID,
              // then the reversed wrapped key.
              KeyBlob = (byte[])((SBUtils.TBufferTypeConst)KeyBlob + KeyAlgID);
              KeyBlob = (byte[])((SBUtils.TBufferTypeConst)KeyBlob + WrapBlob);
              Hndl1 = GCHandle.Alloc(KeyBlob, GCHandleType.Pinned);
              try
              {
                /* CRYPT_NO_SALT */
                ImportResult = SBWinCrypt.__Global.CryptImportKey(ProviderHandle, SBUtils.__Global.UnsafeAddrOfPinnedArrayElement(Hndl1), (uint)((Object) (KeyBlob) == null ? 0 : ((System.Array)(Object)KeyBlob).Length), ExchangeKey, 0x10, ref SessionKey);
              }
              finally
              {
                Hndl1.Free();
              }
              // A failed import throws, and the outer finally then releases the provider, since no
              // key took ownership of it.
              if (ImportResult == 0)
                throw new EElWin32CryptoProviderError("Key decryption failed");
              /* Extract additional information from algorithm parameters */
              SBCryptoProvUtils.__Global.ExtractSymmetricCipherParams(EncKeyAlgOID, EncKeyAlgParams, ref CipherAlgBytes, ref CipherInitVec);
              CipherParams = new SBCryptoProv.TElCPParameters();
              try
              {
                // For RC2 the effective key length extracted from the algorithm parameters travels
                // as a key property.
                if (SBUtils.__Global.CompareContent(EncKeyAlgOID, SBConstants.__Global.SB_OID_RC2_CBC))
                  CipherParams.Add((byte[])SBCryptoProv.__Global.SB_KEYPROP_EFFECTIVE_KEY_LENGTH, SBCryptoProvUtils.__Global.GetBufferFromInteger(CipherAlgBytes), (byte)(0));
                // InternalCreateKey skips the support check, so any cipher CAPI could import is
                // accepted here.
                ResKey = (TElWin32CryptoKey) _this.InternalCreateKey(EncKeyAlgOID, EncKeyAlgParams, CipherParams);
                ResKey.FCertContext = IntPtr.Zero;
                // The session key and provider handle are handed to the new key, and FReleaseProv
                // makes that key responsible for releasing the provider.
                ResKey.FHandle = SessionKey;
                ResKey.FProv = ProviderHandle;
                ResKey.FReleaseProv = true;
                // RC4 takes no IV; every other cipher gets the IV extracted from the parameters.
                if (!SBUtils.__Global.CompareContent(EncKeyAlgOID, SBConstants.__Global.SB_OID_RC4))
                  ResKey.IV = CipherInitVec;
              }
              finally
              {
                object Obj = CipherParams;
                SBUtils.__Global.FreeAndNil(ref Obj);
                CipherParams = Obj as SBCryptoProv.TElCPParameters;
              }
              Result = ResKey;
            }
            finally
            {
              // The exchange key is destroyed whether or not the import worked.
              SBWinCrypt.__Global.CryptDestroyKey(ExchangeKey);
            }
          }
        }
        finally
        {
          // The provider is released only when no import succeeded, which also covers a failed
          // CryptGetUserKey; in that case the method returns null without throwing.
          if (ImportResult == 0 && ProviderHandle != 0)
            SBWinCrypt.__Global.CryptReleaseContext(ProviderHandle, 0);
        }
      }
      else
        throw new EElWin32CryptoProviderError("Key decryption failed");
      return Result;
    }
    
    /// <summary>
    /// Checks support, requires a Win32 key, finds the first descriptor that can encrypt with this
    /// algorithm, mode and key size, prepares the key object on that provider, and registers a new
    /// encrypt context.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoContext EncryptInit(int Algorithm, int Mode, SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElWin32CryptoProvider _this = this;
      uint ProviderHandle;
      TElWin32AlgorithmInfo AlgorithmInfo;
      int I, KeyBits;
      SBCryptoProv.TElCustomCryptoContext Result;
      if (IsOperationSupported(SBCryptoProv.__Global.SB_OPERATION_ENCRYPT, Algorithm, Mode, Key, Params))
      {
        if (!(Key is TElWin32CryptoKey))
          throw new EElWin32CryptoProviderError("Unsupported key material");
        ProviderHandle = 0;
        AlgorithmInfo = null;
        // Only symmetric keys pass their bit length, so the chosen provider must support that key
        // size; for public-key algorithms 0 is passed.
        if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
          KeyBits = Key.Bits;
        else
          KeyBits = 0;
        for (I = 0; I <= FProviderInfos.Count - 1; I++)
        {
          AlgorithmInfo = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).GetAlgorithmInfo(Algorithm, Mode, SBCryptoProv.__Global.SB_OPERATION_ENCRYPT, ((TElWin32CryptoProviderOptions) _this.Options).FFIPSMode, KeyBits);
          if (AlgorithmInfo != null)
          {
            ProviderHandle = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).FProvHandle;
            break;
          }
        }
        // No descriptor matched, even though the support check passed.
        if (ProviderHandle == 0)
          throw new EElWin32CryptoProviderError("Unsupported operation");
        ((TElWin32CryptoKey) Key).AcquireKeyObject(AlgorithmInfo, Mode, ProviderHandle);
        /* Create a crypto context. */
        Result = new TElWin32CryptoContext(Algorithm, Mode, Key, TSBWin32CryptoContextOperation.ccoEncrypt, this, Params);
        FLock.WaitToWrite();
        try
        {
          FContexts.Add(Result);
        }
        finally
        {
          FLock.Done();
        }
      }
      else
        throw new EElWin32CryptoProviderError("Unsupported operation");
      return Result;
    }
    
    /// <summary>
    /// The OID is mapped to an algorithm constant and AlgParams is not forwarded.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoContext EncryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      return EncryptInit(SBUtils.__Global.GetAlgorithmByOID(AlgOID, true), Mode, Key, Params, ProgressFunc, ProgressData);
    }
    
    /// <summary>
    /// Same checks, provider search and key preparation as EncryptInit; only the context is marked
    /// for decryption.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoContext DecryptInit(int Algorithm, int Mode, SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElWin32CryptoProvider _this = this;
      uint ProviderHandle;
      TElWin32AlgorithmInfo AlgorithmInfo;
      int I, KeyBits;
      SBCryptoProv.TElCustomCryptoContext Result;
      if (IsOperationSupported(SBCryptoProv.__Global.SB_OPERATION_DECRYPT, Algorithm, Mode, Key, Params))
      {
        if (!(Key is TElWin32CryptoKey))
          throw new EElWin32CryptoProviderError("Unsupported key material");
        ProviderHandle = 0;
        AlgorithmInfo = null;
        if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
          KeyBits = Key.Bits;
        else
          KeyBits = 0;
        for (I = 0; I <= FProviderInfos.Count - 1; I++)
        {
          AlgorithmInfo = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).GetAlgorithmInfo(Algorithm, Mode, SBCryptoProv.__Global.SB_OPERATION_ENCRYPT, ((TElWin32CryptoProviderOptions) _this.Options).FFIPSMode, KeyBits);
          if (AlgorithmInfo != null)
          {
            ProviderHandle = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).FProvHandle;
            break;
          }
        }
        if (ProviderHandle == 0)
          throw new EElWin32CryptoProviderError("Unsupported operation");
        ((TElWin32CryptoKey) Key).AcquireKeyObject(AlgorithmInfo, Mode, ProviderHandle);
        /* Create a crypto context. */
        Result = new TElWin32CryptoContext(Algorithm, Mode, Key, TSBWin32CryptoContextOperation.ccoDecrypt, this, Params);
        FLock.WaitToWrite();
        try
        {
          FContexts.Add(Result);
        }
        finally
        {
          FLock.Done();
        }
      }
      else
        throw new EElWin32CryptoProviderError("Unsupported operation");
      return Result;
    }
    
    /// <summary>
    /// Like the integer overload, but the context is built from the OID and parameters, so they
    /// stay available to it.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoContext DecryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElWin32CryptoProvider _this = this;
      uint ProviderHandle;
      TElWin32AlgorithmInfo AlgorithmInfo;
      int I, KeyBits, Algorithm;
      SBCryptoProv.TElCustomCryptoContext Result;
      if (IsOperationSupported(SBCryptoProv.__Global.SB_OPERATION_DECRYPT, AlgOID, AlgParams, Mode, Key, Params))
      {
        if (!(Key is TElWin32CryptoKey))
          throw new EElWin32CryptoProviderError("Unsupported key material");
        ProviderHandle = 0;
        AlgorithmInfo = null;
        Algorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);
        if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
          KeyBits = Key.Bits;
        else
          KeyBits = 0;
        for (I = 0; I <= FProviderInfos.Count - 1; I++)
        {
          AlgorithmInfo = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).GetAlgorithmInfo(Algorithm, Mode, SBCryptoProv.__Global.SB_OPERATION_ENCRYPT, ((TElWin32CryptoProviderOptions) _this.Options).FFIPSMode, KeyBits);
          if (AlgorithmInfo != null)
          {
            ProviderHandle = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).FProvHandle;
            break;
          }
        }
        if (ProviderHandle == 0)
          throw new EElWin32CryptoProviderError("Unsupported operation");
        ((TElWin32CryptoKey) Key).AcquireKeyObject(AlgorithmInfo, Mode, ProviderHandle);
        /* Create a crypto context. */
        Result = new TElWin32CryptoContext(AlgOID, AlgParams, Mode, Key, TSBWin32CryptoContextOperation.ccoDecrypt, this, Params);
        FLock.WaitToWrite();
        try
        {
          FContexts.Add(Result);
        }
        finally
        {
          FLock.Done();
        }
      }
      else
        throw new EElWin32CryptoProviderError("Unsupported operation");
      return Result;
    }
    
    /// <summary>
    /// Only detached signing exists. The non-detached check comes after the support check, there is
    /// no provider lookup, and the context is registered directly.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoContext SignInit(int Algorithm, SBCryptoProv.TElCustomCryptoKey Key, bool Detached, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      SBCryptoProv.TElCustomCryptoContext Result;
      if (IsOperationSupported(SBCryptoProv.__Global.SB_OPERATION_SIGN_DETACHED, Algorithm, 0, Key, Params))
      {
        if (!Detached)
          throw new EElWin32CryptoProviderError("Feature not available");
        /* Create a crypto context. */
        Result = new TElWin32CryptoContext(Algorithm, 0, Key, TSBWin32CryptoContextOperation.ccoSignDetached, this, Params);
        FLock.WaitToWrite();
        try
        {
          FContexts.Add(Result);
        }
        finally
        {
          FLock.Done();
        }
      }
      else
        throw new EElWin32CryptoProviderError("Unsupported operation");
      return Result;
    }
    
    /// <summary>
    /// Same as the integer overload, with the context built from the OID and parameters.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoContext SignInit(byte[] AlgOID, byte[] AlgParams, SBCryptoProv.TElCustomCryptoKey Key, bool Detached, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      SBCryptoProv.TElCustomCryptoContext Result;
      if (IsOperationSupported(SBCryptoProv.__Global.SB_OPERATION_SIGN_DETACHED, AlgOID, AlgParams, 0, Key, Params))
      {
        if (!Detached)
          throw new EElWin32CryptoProviderError("Feature not available");
        /* Create a crypto context. */
        Result = new TElWin32CryptoContext(AlgOID, AlgParams, 0, Key, TSBWin32CryptoContextOperation.ccoSignDetached, this, Params);
        FLock.WaitToWrite();
        try
        {
          FContexts.Add(Result);
        }
        finally
        {
          FLock.Done();
        }
      }
      else
        throw new EElWin32CryptoProviderError("Unsupported operation");
      return Result;
    }
    
    /// <summary>
    /// Requires a Win32 key and a descriptor that can verify the algorithm. The signature is copied
    /// into the context, so the caller's buffer may be reused before VerifyFinal.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoContext VerifyInit(int Algorithm, SBCryptoProv.TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElWin32CryptoProvider _this = this;
      uint ProviderHandle;
      TElWin32AlgorithmInfo AlgorithmInfo;
      int I;
      SBCryptoProv.TElCustomCryptoContext Result;
      if (IsOperationSupported(SBCryptoProv.__Global.SB_OPERATION_VERIFY_DETACHED, Algorithm, 0, Key, Params))
      {
        if (!(Key is TElWin32CryptoKey))
          throw new EElWin32CryptoProviderError("Unsupported key material");
        ProviderHandle = 0;
        for (I = 0; I <= FProviderInfos.Count - 1; I++)
        {
          AlgorithmInfo = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).GetAlgorithmInfo(Algorithm, 0, SBCryptoProv.__Global.SB_OPERATION_VERIFY_DETACHED, ((TElWin32CryptoProviderOptions) _this.Options).FFIPSMode, 0);
          if (AlgorithmInfo != null)
          {
            ProviderHandle = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).FProvHandle;
            break;
          }
        }
        if (ProviderHandle == 0)
          throw new EElWin32CryptoProviderError("Unsupported operation");
        /* Create a crypto context. */
        Result = new TElWin32CryptoContext(Algorithm, 0, Key, TSBWin32CryptoContextOperation.ccoVerifyDetached, this, Params);
        ((TElWin32CryptoContext) Result).FSignature = SBUtils.__Global.CloneBuffer(SigBuffer, SigStartIndex, SigSize);
        FLock.WaitToWrite();
        try
        {
          FContexts.Add(Result);
        }
        finally
        {
          FLock.Done();
        }
      }
      else
        throw new EElWin32CryptoProviderError("Unsupported operation");
      return Result;
    }
    
    /// <summary>
    /// The OID is mapped to an algorithm constant and AlgParams is not forwarded.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoContext VerifyInit(byte[] AlgOID, byte[] AlgParams, SBCryptoProv.TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      return VerifyInit(SBUtils.__Global.GetAlgorithmByOID(AlgOID, true), Key, SigBuffer, SigStartIndex, SigSize, Params, ProgressFunc, ProgressData);
    }
    
    /// <summary>
    /// Symmetric contexts encrypt whole blocks now and keep the remainder in FSpool for the next
    /// call or EncryptFinal, while RC4 encrypts everything immediately. PKI contexts only append to
    /// FSpool, and EncryptFinal encrypts the collected data.
    /// </summary>
    public override void EncryptUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (Context is TElWin32CryptoContext)
      {
        TElWin32CryptoContext WinCtx = (TElWin32CryptoContext) Context;
        uint BufSize;
        /* Depending on the context type we perform either symmetric
        * cipher or PKI 'encryption'. */
        int Err;
        int str;
        int SpLen;
        int OutBufSize;
        GCHandle Hndl;
        int IntSpLen;
        if (WinCtx.FContextType == TSBWin32CryptoContextType.cctSymCrypto)
        {
          /* Perform symmetric cipher encryption. */
          /* Determinate the output buffer length. */
          BufSize = (uint)InSize;
          // The Final argument is 0, so no padding is added; BufSize is used only by the size
          // query below.
          SBWinCrypt.__Global.CryptEncrypt(WinCtx.FKeyHandle, 0, 0, 0, IntPtr.Zero, ref BufSize, 0);
          // A null buffer or zero OutSize means a size query. The answer is the larger of CAPI's
          // figure and the input plus spooled bytes.
          if (OutBuffer == null || OutSize == 0)
          {
            /* User has asked us about sizes. */
            OutSize = (int)BufSize;
            if (OutSize < InSize + ((Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length))
              OutSize = InSize + ((Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length);
            return;
          }
          /* Encrypt the data. For the stream cipher everything is simple. */
          if (WinCtx.FAlgorithm != SBConstants.__Global.SB_ALGORITHM_CNT_RC4)
          {
            // FSpool holds plaintext left over from earlier calls that did not fill a block.
            SpLen = (Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length;
            OutBufSize = OutSize;
            /* First of all, check the buffer space. */
            if (OutBufSize < InSize + SpLen)
              throw new EElWin32CryptoProviderError("Buffer too small");
            /* Do we have enough data to complete the block (if any non-encrypted data left)? */
            if (InSize + SpLen < WinCtx.BlockSize)
            {
              /* Not enough data. Append it to the spool buffer and
              * return immediately. */
              SBUtils.__Global.SetLength(ref WinCtx.FSpool, InSize + SpLen);
              // Less than one block in total: the input is appended to the spool and nothing is
              // emitted.
              SBUtils.__Global.Move(InBuffer, InStartIndex, WinCtx.FSpool, SpLen, InSize);
              OutSize = 0;
            }
            else
            {
              /* Initial data chunk size is a minimal multiple
              * of the block size. */
              str = ((SpLen + InSize) / WinCtx.BlockSize) * WinCtx.BlockSize;
              /* Copy the unencrypted data from the spool buffer
              * to the output buffer. */
              if (SpLen > 0)
                SBUtils.__Global.Move(WinCtx.FSpool, 0, OutBuffer, OutStartIndex, SpLen);
              /* Copy rest of the initial block to the output buffer. */
              SBUtils.__Global.Move(InBuffer, InStartIndex, OutBuffer, OutStartIndex + SpLen, str - SpLen);
              /* Copy remaining data to spool. */
              SBUtils.__Global.SetLength(ref WinCtx.FSpool, InSize + SpLen - str);
              // Example with 16-byte blocks, 5 spooled bytes and 30 input bytes: str is 32, the
              // output gets the 5 spooled bytes and the first 27 input bytes, and the last 3 input
              // bytes become the new spool.
              SBUtils.__Global.Move(InBuffer, InStartIndex + str - SpLen, WinCtx.FSpool, 0, (Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length);
              /* Encrypt data in the output buffer. */
              BufSize = (uint)(str);
              // The str bytes are encrypted in place in OutBuffer from OutStartIndex, with OutSize
              // passed as its capacity.
              Hndl = GCHandle.Alloc(OutBuffer, GCHandleType.Pinned);
              try
              {
                if (SBWinCrypt.__Global.CryptEncrypt(WinCtx.FKeyHandle, 0, 0, 0, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, OutStartIndex), ref BufSize, (uint)OutSize) == 0)
                {
                  /* An error occurred. */
                  Err = Marshal.GetLastWin32Error();
                  throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Err));
                }
                else
                  OutSize = (int)(BufSize);
              }
              finally
              {
                Hndl.Free();
              }
            }
          }
          else
          {
            /* Using RC4, hence no IV. */
            SBUtils.__Global.Move(InBuffer, InStartIndex, OutBuffer, OutStartIndex, InSize);
            // RC4 copies the input to the output and encrypts it in place; the output length
            // equals the input length.
            BufSize = (uint)InSize;
            Hndl = GCHandle.Alloc(OutBuffer, GCHandleType.Pinned);
            try
            {
              if (SBWinCrypt.__Global.CryptEncrypt(WinCtx.FKeyHandle, 0, 0, 0, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, OutStartIndex), ref BufSize, (uint)OutSize) == 0)
              {
                /* An error occurred. */
                Err = Marshal.GetLastWin32Error();
                throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Err));
              }
              else
                /* No block cipher, no padding. */
                OutSize = (int)(BufSize);
            }
            finally
            {
              Hndl.Free();
            }
          }
        }
        else
          /* PKI encryption: just append data to the spool buffer. Actual
          * encryption will be performed during the EncryptFinal call. */
          if (WinCtx.FContextType == TSBWin32CryptoContextType.cctPKICrypto)
            if (OutBuffer != null)
            {
              // PKI data only accumulates, so OutSize is 0. A null OutBuffer gets a 1 back as a
              // size hint.
              IntSpLen = (Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length;
              SBUtils.__Global.SetLength(ref WinCtx.FSpool, IntSpLen + InSize);
              SBUtils.__Global.Move(InBuffer, InStartIndex, WinCtx.FSpool, IntSpLen, InSize);
              OutSize = 0;
            }
            else
              OutSize = 1;
      }
      else
        throw new EElWin32CryptoProviderError("Invalid context");
    }
    
    /// <summary>
    /// PKI contexts only append ciphertext to FSpool, and DecryptFinal decrypts it. Symmetric block
    /// ciphers decrypt whole blocks and keep leftover ciphertext in FOtherSpool. With padding 1
    /// they always hold the last decrypted block back in FSpool, so DecryptFinal can strip it. RC4
    /// decrypts in place.
    /// </summary>
    public override void DecryptUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      int SpLen;
      TElWin32CryptoContext WinCtx = (TElWin32CryptoContext) Context;
      GCHandle Hndl;
      GCHandle Hndl1;
      uint TotalSize, DataSize, PackedSize, OtherSpLen;
      int Err;
      int Offset = 0;
      byte[] Joined = null;
      // The PKI branch does not need the key handle; any other context needs a key with a CAPI
      // handle.
      if (((TElWin32CryptoContext) Context).FContextType == TSBWin32CryptoContextType.cctPKICrypto)
      {
        if (OutBuffer != null)
        {
          SpLen = (Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length;
          SBUtils.__Global.SetLength(ref WinCtx.FSpool, SpLen + InSize);
          SBUtils.__Global.Move(InBuffer, InStartIndex, WinCtx.FSpool, SpLen, InSize);
          OutSize = 0;
        }
        else
          OutSize = 1;
      }
      else
        if (WinCtx.FKey is TElWin32CryptoKey && ((TElWin32CryptoKey) WinCtx.FKey).FHandle != 0)
        {
          /* Determinate buffer length. */
          DataSize = (uint)InSize;
          // Size query: whole blocks available from the leftover ciphertext plus the input, or the
          // input length for RC4.
          if (OutBuffer == null || OutSize == 0)
          {
            if (WinCtx.FAlgorithm != SBConstants.__Global.SB_ALGORITHM_CNT_RC4)
              OutSize = (int)(((((Object) (WinCtx.FOtherSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FOtherSpool).Length) + InSize) / WinCtx.BlockSize) * WinCtx.BlockSize);
            else
              OutSize = InSize;
            return;
          }
          if (WinCtx.FAlgorithm != SBConstants.__Global.SB_ALGORITHM_CNT_RC4) /* Decrypt data as a block cipher. */
          {
            // FOtherSpool holds ciphertext not yet decrypted, while FSpool (when padding is on)
            // holds plaintext of the held-back block.
            OtherSpLen = (uint)((Object) (WinCtx.FOtherSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FOtherSpool).Length);
            if (OutSize < ((InSize + (int)(OtherSpLen)) / WinCtx.BlockSize) * WinCtx.BlockSize)
              throw new EElWin32CryptoProviderError("Buffer too small");
            // Less than one block in total: the input is appended to the leftover ciphertext and
            // nothing is emitted.
            if (InSize + (int)(OtherSpLen) < WinCtx.BlockSize)
            {
              /* Not enough data to decrypt. Append input buffer to
              * the spool and return. */
              SBUtils.__Global.SetLength(ref WinCtx.FOtherSpool, InSize + (int)(OtherSpLen));
              SBUtils.__Global.Move(InBuffer, InStartIndex, WinCtx.FOtherSpool, (int)(OtherSpLen), InSize);
              OutSize = 0;
            }
            else
            {
              /* Decrypt cipher text. */
              /* We need to decrypt all complete blocks contained in the
              * concatenation of WinCtx.OtherSpool and InBuffer. As these data
              * blocks might follow one after another in various locations,
              * we have to move them into the contiguous memory chunk first. */
              TotalSize = (uint)((((int)(OtherSpLen) + InSize) / WinCtx.BlockSize) * WinCtx.BlockSize);
              // Example with 16-byte blocks, 4 leftover bytes and 40 input bytes: TotalSize is 32.
              // With padding, the previous held block goes out first, the first 16 joined bytes
              // are decrypted after it, and the last 16 are decrypted into FSpool.
              if (WinCtx.Padding == 1)
              {
                /* The final block of the previous chunk has already been decrypted
                * and kept in the spool; return it first. The final block of this
                * chunk is held back, since it may contain padding bytes. */
                Offset = (Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length;
                // Offset is the length of the held plaintext block, 0 on the first call, and
                // shifts the rest of the output.
                SBUtils.__Global.Move(WinCtx.FSpool, 0, OutBuffer, OutStartIndex, Offset);
                SBUtils.__Global.SetLength(ref Joined, (int)(TotalSize));
                SBUtils.__Global.Move(WinCtx.FOtherSpool, 0, Joined, 0, (int)(OtherSpLen));
                SBUtils.__Global.Move(InBuffer, InStartIndex, Joined, (int)(OtherSpLen), (int)(TotalSize - OtherSpLen));
                // All but the last block of the joined ciphertext is copied behind the held block
                // for in-place decryption.
                SBUtils.__Global.Move(Joined, 0, OutBuffer, OutStartIndex + Offset, (int)(TotalSize) - WinCtx.BlockSize);
                DataSize = (uint)((int)(TotalSize) - WinCtx.BlockSize);
              }
              else
              {
                // Without padding, the leftover ciphertext and the whole blocks of input are
                // copied straight into OutBuffer and decrypted together.
                Offset = 0;
                SBUtils.__Global.Move(WinCtx.FOtherSpool, 0, OutBuffer, OutStartIndex + Offset, (int)(OtherSpLen));
                SBUtils.__Global.Move(InBuffer, InStartIndex, OutBuffer, OutStartIndex + Offset + (int)(OtherSpLen), (int)(TotalSize - OtherSpLen));
                DataSize = TotalSize;
              }
              /* Perform decryption. */
              Hndl = GCHandle.Alloc(OutBuffer, GCHandleType.Pinned);
              try
              {
                // The Final argument is 0, so CAPI strips no padding; padding is checked only in
                // DecryptFinal.
                if (SBWinCrypt.__Global.CryptDecrypt(WinCtx.FKeyHandle, 0, 0, 0, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, OutStartIndex + Offset), ref DataSize) != 0)
                {
                  // The output count includes the held block written at the front.
                  OutSize = (int)(DataSize) + Offset;
                  if (WinCtx.Padding == 1)
                  {
                    /* Decrypt the final block into the spool buffer. This is
                    * necessary to deal with the PKCS#5 padding. */
                    SBUtils.__Global.SetLength(ref WinCtx.FSpool, WinCtx.BlockSize);
                    // The held-back block is decrypted after the blocks before it, so the key's
                    // running chaining state stays in sequence, and its plaintext waits in FSpool
                    // for the next call or DecryptFinal.
                    SBUtils.__Global.Move(Joined, (int)(TotalSize) - WinCtx.BlockSize, WinCtx.FSpool, 0, WinCtx.BlockSize);
                    PackedSize = (uint)(WinCtx.BlockSize);
                    Hndl1 = GCHandle.Alloc(WinCtx.FSpool, GCHandleType.Pinned);
                    try
                    {
                      if (SBWinCrypt.__Global.CryptDecrypt(WinCtx.FKeyHandle, 0, 0, 0, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl1, 0), ref PackedSize) == 0)
                      {
                        /* An error occurred. */
                        Err = Marshal.GetLastWin32Error();
                        throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Err));
                      }
                    }
                    finally
                    {
                      Hndl1.Free();
                    }
                  }
                  /* Keep the remaining cipher text in the spool. */
                  if (InSize - (int)(TotalSize) + (int)(OtherSpLen) > 0)
                  {
                    SBUtils.__Global.SetLength(ref WinCtx.FOtherSpool, InSize - (int)(TotalSize) + (int)(OtherSpLen));
                    SBUtils.__Global.Move(InBuffer, InStartIndex + (int)(TotalSize) - (int)(OtherSpLen), WinCtx.FOtherSpool, 0, InSize - (int)(TotalSize) + (int)(OtherSpLen));
                  }
                  else
                    SBUtils.__Global.SetLength(ref WinCtx.FOtherSpool, 0);
                }
                else
                {
                  /* An error occurred. */
                  Err = Marshal.GetLastWin32Error();
                  throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Err));
                }
              }
              finally
              {
                Hndl.Free();
              }
            }
          }
          else
          {
            /* No padding is possible, hense we can perform decryption
            * in the output buffer directly. */
            SBUtils.__Global.Move(InBuffer, InStartIndex, OutBuffer, OutStartIndex, InSize);
            // RC4 has no blocks or padding, and Offset is still 0 here.
            DataSize = (uint)InSize;
            Hndl = GCHandle.Alloc(OutBuffer, GCHandleType.Pinned);
            try
            {
              if (SBWinCrypt.__Global.CryptDecrypt(WinCtx.FKeyHandle, 0, 0, 0, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, OutStartIndex + Offset), ref DataSize) != 0)
                OutSize = InSize;
              else
              {
                /* An error occurred. */
                Err = Marshal.GetLastWin32Error();
                throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Err));
              }
            }
            finally
            {
              Hndl.Free();
            }
          }
        }
        else
          throw new EElWin32CryptoProviderError("Unsupported operation");
    }
    
    /// <summary>
    /// PKI contexts either collect raw hash bytes in FSpool, when the input is already a hash, or
    /// feed the data to the separate hash context's own provider. OutSize becomes 0, or 1 as a size
    /// hint for a null buffer. Other context types are left unchanged.
    /// </summary>
    public override void SignUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      if (((TElWin32CryptoContext) Context).FContextType == TSBWin32CryptoContextType.cctPKICrypto)
      {
        if (OutBuffer != null)
        {
          int SpLen;
          TElWin32CryptoContext WinCtx = (TElWin32CryptoContext) Context;
          if (WinCtx.FInputIsHash)
          {
            SpLen = (Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length;
            SBUtils.__Global.SetLength(ref WinCtx.FSpool, SpLen + InSize);
            SBUtils.__Global.Move(InBuffer, InStartIndex, WinCtx.FSpool, SpLen, InSize);
            OutSize = 0;
          }
          else
          {
            WinCtx.FHashContext.CryptoProvider.HashUpdate(WinCtx.FHashContext, InBuffer, InStartIndex, InSize, Params, null, null);
            OutSize = 0;
          }
        }
        else
          OutSize = 1;
      }
    }
    
    /// <summary>
    /// Mirrors SignUpdate: the hash bytes are spooled or the data is hashed, and SignFinal's
    /// counterpart VerifyFinal turns the result into the signed value.
    /// </summary>
    public override void VerifyUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      if (((TElWin32CryptoContext) Context).FContextType == TSBWin32CryptoContextType.cctPKICrypto)
      {
        if (OutBuffer != null)
        {
          int SpLen;
          TElWin32CryptoContext WinCtx = (TElWin32CryptoContext) Context;
          if (WinCtx.FInputIsHash)
          {
            SpLen = (Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length;
            SBUtils.__Global.SetLength(ref WinCtx.FSpool, SpLen + InSize);
            SBUtils.__Global.Move(InBuffer, InStartIndex, WinCtx.FSpool, SpLen, InSize);
            OutSize = 0;
          }
          else
          {
            WinCtx.FHashContext.CryptoProvider.HashUpdate(WinCtx.FHashContext, InBuffer, InStartIndex, InSize, Params, null, null);
            OutSize = 0;
          }
        }
        else
          OutSize = 1;
      }
    }
    
    /// <summary>
    /// Symmetric contexts encrypt the spooled remainder with Final set, which adds padding; RC4 has
    /// nothing left to emit. PKI contexts encrypt the collected plaintext with the key's handle or
    /// with the certificate's public key, then reverse the result into big-endian order.
    /// </summary>
    public override void EncryptFinal(SBCryptoProv.TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (Context is TElWin32CryptoContext)
      {
        TElWin32CryptoContext WinCtx = (TElWin32CryptoContext) Context;
        uint BufSize = 0;
        uint Lngth;
        int Err;
        GCHandle Hndl;
        byte Swap;
        int I;
        uint KeyHandle = 0;
        uint AcquiredKeyHandle = 0;
        uint KeySpec, AltKeySpec;
        bool ReleaseKey = false;
        if (WinCtx.FContextType == TSBWin32CryptoContextType.cctSymCrypto)
        {
          if (WinCtx.FAlgorithm != SBConstants.__Global.SB_ALGORITHM_CNT_RC4)
          {
            // The size query with Final set returns the padded length. With 16-byte blocks, 5
            // spooled bytes need 16, and 16 spooled bytes need 32.
            BufSize = (uint)((Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length);
            Lngth = BufSize;
            /* Determinate output buffer length. */
            SBWinCrypt.__Global.CryptEncrypt(WinCtx.FKeyHandle, 0, 1, 0, IntPtr.Zero, ref Lngth, 0);
          }
          else
            Lngth = 0;
          // Size query: the needed length, or 1 when it is 0 so that the answer is never zero.
          if (Buffer == null || Size == 0)
          {
            /* User has asked us about sizes. */
            if (Lngth != 0)
              Size = (int)(Lngth);
            else
              Size = 1;
            return;
          }
          if (WinCtx.FAlgorithm != SBConstants.__Global.SB_ALGORITHM_CNT_RC4)
          {
            /* Copy data. */
            if (BufSize > 0)
              SBUtils.__Global.Move(WinCtx.FSpool, 0, Buffer, StartIndex, (int)(BufSize));
            // The spool is copied into the caller's buffer and encrypted there in place, with Size
            // as capacity.
            Hndl = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
            try
            {
              /* Encrypt final (padded) block. */
              if (SBWinCrypt.__Global.CryptEncrypt(WinCtx.FKeyHandle, 0, 1, 0, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, StartIndex), ref BufSize, (uint)Size) != 0)
              {
                Size = (int)(BufSize);
                /* Clear the spool buffer. */
                SBUtils.__Global.SetLength(ref WinCtx.FSpool, 0);
              }
              else
              {
                /* Unable to encrypt the last block, bail out. */
                Err = Marshal.GetLastWin32Error();
                throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Err));
              }
            }
            finally
            {
              Hndl.Free();
            }
          }
          else
            Size = 0;
        }
        else
          if (WinCtx.FContextType == TSBWin32CryptoContextType.cctPKICrypto)
          {
            // For PKI the spool is the whole plaintext, and the key comes from FHandle or, failing
            // that, from the certificate's public-key provider.
            BufSize = (uint)((Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length);
            Lngth = BufSize;
            /* Determinate the output buffer length. */
            KeyHandle = ((TElWin32CryptoKey) WinCtx.FKey).FHandle;
            if (KeyHandle == 0)
            {
              ((TElWin32CryptoKey) WinCtx.FKey).AcquireCertificateContextPub(ref AcquiredKeyHandle);
              if (AcquiredKeyHandle != 0)
              {
                KeySpec = ((TElWin32CryptoKey) WinCtx.FKey).FLastPubKeySpec;
                if (KeySpec == SBWinCrypt.__Global.AT_SIGNATURE)
                  AltKeySpec = SBWinCrypt.__Global.AT_KEYEXCHANGE;
                else
                  AltKeySpec = SBWinCrypt.__Global.AT_SIGNATURE;
                // The key is fetched with the primary spec and then the alternative; if both fail,
                // KeyHandle stays 0.
                if (SBWinCrypt.__Global.CryptGetUserKey(AcquiredKeyHandle, KeySpec, ref KeyHandle) == 0 && SBWinCrypt.__Global.CryptGetUserKey(AcquiredKeyHandle, AltKeySpec, ref KeyHandle) == 0)
                  KeyHandle = 0;
              }
              // ReleaseKey is set even when acquisition failed; the finally block checks each
              // handle before releasing it.
              ReleaseKey = true;
            }
            else
              ReleaseKey = false;
            try
            {
              // The size query sits inside the try, so a size-only call still releases the
              // acquired handles on return.
              SBWinCrypt.__Global.CryptEncrypt(KeyHandle, 0, 1, 0, IntPtr.Zero, ref Lngth, (uint)Size);
              if (Buffer == null || Size == 0)
              {
                if (Lngth != 0)
                  Size = (int)(Lngth);
                else
                  Size = 1;
                return;
              }
              if (BufSize > 0)
                SBUtils.__Global.Move(WinCtx.FSpool, 0, Buffer, StartIndex, (int)(BufSize));
              Hndl = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
              try
              {
                if (SBWinCrypt.__Global.CryptEncrypt(KeyHandle, 0, 1, 0, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, StartIndex), ref BufSize, (uint)Size) != 0)
                {
                  Size = (int)(BufSize);
                  /* Clear the spool buffer. */
                  SBUtils.__Global.SetLength(ref WinCtx.FSpool, 0);
                  /* Original CryptoAPI returns encrypted data in the wrong byte order.
                  * Here we fix this. */
                  for (I = 0; I <= Size / 2 - 1; I++)
                  {
                    // Swaps byte pairs from both ends. A 256-byte result swaps 128 pairs; an odd
                    // size leaves the middle byte in place.
                    Swap = Buffer[StartIndex + I];
                    Buffer[StartIndex + I] = Buffer[StartIndex + Size - I - 1];
                    Buffer[StartIndex + Size - I - 1] = Swap;
                  }
                }
                else
                {
                  /* Error encrypting the block. */
                  Err = Marshal.GetLastWin32Error();
                  throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Err));
                }
              }
              finally
              {
                Hndl.Free();
              }
            }
            finally
            {
              // The key is destroyed before its provider context is released.
              if (ReleaseKey)
              {
                if (KeyHandle != 0)
                  SBWinCrypt.__Global.CryptDestroyKey(KeyHandle);
                if (AcquiredKeyHandle != 0)
                  SBWinCrypt.__Global.CryptReleaseContext(AcquiredKeyHandle, 0);
              }
            }
          }
      }
      else
        throw new EElWin32CryptoProviderError("Invalid context");
    }
    
    /// <summary>
    /// For PKI contexts, decrypts the whole spool through DecryptPKI, first asking for the size.
    /// For symmetric contexts, FSpool holds the last decrypted block, from which PKCS#5 padding is
    /// stripped.
    /// </summary>
    public override void DecryptFinal(SBCryptoProv.TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      TElWin32CryptoContext WinCtx = (TElWin32CryptoContext) Context;
      int BufSize, PaddingSize, J;
      byte[] TempBuf = null;
      if (((TElWin32CryptoContext) Context).FContextType == TSBWin32CryptoContextType.cctPKICrypto)
      {
        // BufSize 0 makes DecryptPKI return false and report the needed size (the modulus bytes,
        // or one more with OAEP); TempBuf stays unused.
        BufSize = 0;
        /* Determinate decrypted data length. */
        DecryptPKI(WinCtx, WinCtx.FSpool, 0, (Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length, ref TempBuf, 0, ref BufSize);
        // Size query: reports the needed size, or 1 when it is 0.
        if (Buffer == null)
        {
          /* User has asked us about sizes. */
          Size = (int)(BufSize);
          if (Size == 0)
            Size = 1;
        }
        else
        {
          if (Size < BufSize)
            throw new EElWin32CryptoProviderError("Buffer too small");
          /* Decrypt. */
          if (!DecryptPKI(WinCtx, WinCtx.FSpool, 0, (Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length, ref Buffer, StartIndex, ref Size))
            throw new EElWin32CryptoProviderError("Decryption failed");
        }
      }
      else
        if (WinCtx.FKey is TElWin32CryptoKey && ((TElWin32CryptoKey) WinCtx.FKey).FHandle != 0)
          if (Size == 0)
            /* Just determinate the effective bytecount (not including
            * possible RC2/3DES IV. */
            Size = (Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length;
          else
            if (((Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length) > 0)
            {
              /* Take care of the padding. */
              PaddingSize = WinCtx.FSpool[((Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length) - 1];
              BufSize = (Object) (WinCtx.FSpool) == null ? 0 : ((System.Array)(Object)WinCtx.FSpool).Length;
              // A padding length beyond the held data is rejected.
              if (PaddingSize > BufSize)
                throw new EElWin32CryptoProviderError("Invalid symmetric cipher padding");
              // Each of the last PaddingSize bytes must equal that length.
              for (J = 0; J <= PaddingSize - 1; J++)
              {
                if (WinCtx.FSpool[(int)(BufSize - J - 1)] != PaddingSize)
                  throw new EElWin32CryptoProviderError("Invalid symmetric cipher padding");
              }
              // What remains is the plaintext tail. A 16-byte block with 3 padding bytes yields 13
              // bytes.
              Size = BufSize - PaddingSize;
              /* Copy data. */
              SBUtils.__Global.Move(WinCtx.FSpool, 0, Buffer, StartIndex, Size);
            }
            else
              /* No data to decrypt. */
              Size = 0;
        else
          Size = 0;
    }
    
    /// <summary>
    /// Works out the value to sign once and keeps it in FSignSource: the spooled hash bytes, or the
    /// finished hash context's digest. It then determines the size and calls SignPKI. Contexts
    /// other than PKI are left unchanged.
    /// </summary>
    public override void SignFinal(SBCryptoProv.TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      if (((TElWin32CryptoContext) Context).FContextType == TSBWin32CryptoContextType.cctPKICrypto)
      {
        TElWin32CryptoContext WinCtx = (TElWin32CryptoContext) Context;
        byte[] Src = null;
        byte[] TempBuf = null;
        /* Determinate the hash value. */
        if (((Object) (WinCtx.FSignSource) == null ? 0 : ((System.Array)(Object)WinCtx.FSignSource).Length) == 0)
          if (WinCtx.FInputIsHash)
            WinCtx.FSignSource = WinCtx.FSpool;
          else
          {
            // The hash context is finished and released here, and FSignSource keeps its digest, so
            // a later call skips this block and does not finalize twice.
            if (WinCtx.FHashContext != null)
            {
              Src = WinCtx.FHashContext.CryptoProvider.HashFinal(WinCtx.FHashContext, null, null, null);
              if (WinCtx.FHashContext.CryptoProvider != null)
                WinCtx.FHashContext.CryptoProvider.ReleaseCryptoContext(ref WinCtx.FHashContext);
            }
            else
              Src = SBUtils.__Global.EmptyBuffer;
            // Without a hash context the value is an empty buffer.
            WinCtx.FSignSource = Src;
          }
        int BufSize;
        /* Determinate the signature size. */
        if (FNativeSizeCalculation)
        {
          // Native sizing runs SignPKI with no buffer and size 0, so TrySignHash stops at its size
          // check and reports the length; SignPKI still performs its own handle setup.
          BufSize = 0;
          SignPKI(WinCtx, WinCtx.FSignSource, 0, (Object) (WinCtx.FSignSource) == null ? 0 : ((System.Array)(Object)WinCtx.FSignSource).Length, ref TempBuf, 0, ref BufSize);
        }
        else
          BufSize = __Global.SB_MAX_OPRESULT_SIZE;
        // Size query: reports the needed size, or 1 when it is 0.
        if (Buffer == null)
        {
          Size = (int)(BufSize);
          if (Size == 0)
            Size = 1;
        }
        else
        {
          // The caller's buffer must hold the size found above; a signing failure then throws with
          // the stored error text.
          if (Size < BufSize)
            throw new EElWin32CryptoProviderError("Buffer too small");
          if (!SignPKI(WinCtx, WinCtx.FSignSource, 0, (Object) (WinCtx.FSignSource) == null ? 0 : ((System.Array)(Object)WinCtx.FSignSource).Length, ref Buffer, StartIndex, ref Size))
            throw new EElWin32CryptoProviderError(string.Format("Signing failed: {0}", FLastSigningError));
        }
      }
    }
    
    /// <summary>
    /// Returns 3 for contexts other than PKI. For PKI contexts it computes the verification once
    /// and stores the outcome in the context, so repeated calls return the same result without
    /// touching the already released hash context.
    /// </summary>
    public override int VerifyFinal(SBCryptoProv.TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElWin32CryptoProvider _this = this;
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      int Result;
      if (((TElWin32CryptoContext) Context).FContextType != TSBWin32CryptoContextType.cctPKICrypto)
        return 3;
      TElWin32CryptoContext WinCtx = (TElWin32CryptoContext) Context;
      // A finished verification returns its stored result.
      if (WinCtx.FOperationDone)
        Result = WinCtx.FOperationResult;
      else
      {
        byte[] Src = null;
        if (((Object) (WinCtx.FSignSource) == null ? 0 : ((System.Array)(Object)WinCtx.FSignSource).Length) == 0)
          if (WinCtx.FInputIsHash)
            WinCtx.FSignSource = WinCtx.FSpool;
          else
          {
            if (WinCtx.FHashContext != null)
            {
              Src = WinCtx.FHashContext.CryptoProvider.HashFinal(WinCtx.FHashContext, null, null, null);
              if (WinCtx.FHashContext.CryptoProvider != null)
                WinCtx.FHashContext.CryptoProvider.ReleaseCryptoContext(ref WinCtx.FHashContext);
            }
            else
              Src = SBUtils.__Global.EmptyBuffer;
            WinCtx.FSignSource = Src;
          }
        // The stored signature from VerifyInit is checked against the hash value prepared above.
        Result = _this.VerifyPKI(WinCtx, WinCtx.FSignSource, WinCtx.FSignature);
        WinCtx.FOperationResult = Result;
        WinCtx.FOperationDone = true;
      }
      return Result;
    }
    
    /// <summary>
    /// Finds the first descriptor that can hash the algorithm and registers a context. Under the
    /// write lock it then creates the CAPI objects: an HMAC over an imported plaintext key for
    /// MACs, one hash otherwise, or MD5 plus SHA-1 for the SSL3 digest.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoContext HashInit(int Algorithm, SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElWin32CryptoProvider _this = this;
      uint ProviderHandle;
      TElWin32AlgorithmInfo AlgorithmInfo;
      int I;
      uint Hash = 0, HmacKey = 0;
      byte[] HmacKeyBlob = null;
      int KeySize;
      SBWinCrypt.HMAC_INFO HmacInfo;
      GCHandle Hndl;
      uint Res;
      SBCryptoProv.TElCustomCryptoContext Result;
      if (IsOperationSupported(SBCryptoProv.__Global.SB_OPERATION_HASH, Algorithm, 0, Key, Params))
      {
        ProviderHandle = 0;
        AlgorithmInfo = null;
        for (I = 0; I <= FProviderInfos.Count - 1; I++)
        {
          AlgorithmInfo = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).GetAlgorithmInfo(Algorithm, 0, SBCryptoProv.__Global.SB_OPERATION_HASH, ((TElWin32CryptoProviderOptions) _this.Options).FFIPSMode, 0);
          if (AlgorithmInfo != null)
          {
            ProviderHandle = ((TElWin32ProviderInfo) FProviderInfos[(int)(I)]).FProvHandle;
            break;
          }
        }
        if (ProviderHandle == 0)
          throw new EElWin32CryptoProviderError("Unsupported operation");
        /* Create a crypto context. */
        Result = new TElWin32CryptoContext(Algorithm, 0, Key, TSBWin32CryptoContextOperation.ccoHash, this, Params);
        // The lock is held across all the CAPI work below, not just the registry update.
        FLock.WaitToWrite();
        try
        {
          FContexts.Add(Result);
          if (SBUtils.__Global.IsMACAlgorithm(Algorithm))
          {
            // A key with a null value gives a key length of 0.
            KeySize = (Object) (Key.Value) == null ? 0 : ((System.Array)(Object)Key.Value).Length;
            /* Prepare simple key blob. */
            SBUtils.__Global.SetLength(ref HmacKeyBlob, 12 + KeySize);
            // The blob is a 12-byte header followed by the key. Bytes 0 and 1 hold the blob type
            // and version, bytes 4 to 7 come from the low byte of CALG_RC2 and the literal 102,
            // and bytes 8 to 11 hold the key length little-endian. A 20-byte key gives 14 00 00 00
            // there and a 32-byte blob.
            HmacKeyBlob[0] = (byte)((byte)(SBWinCrypt.__Global.PLAINTEXTKEYBLOB));
            HmacKeyBlob[1] = (byte)((byte)(SBWinCrypt.__Global.CUR_BLOB_VERSION));
            HmacKeyBlob[2] = (byte)(0);
            HmacKeyBlob[3] = (byte)(0);
            HmacKeyBlob[4] = (byte)((byte)(SBWinCrypt.__Global.CALG_RC2));
            HmacKeyBlob[5] = (byte)((byte)(102));
            HmacKeyBlob[6] = (byte)(0);
            HmacKeyBlob[7] = (byte)(0);
            HmacKeyBlob[8] = (byte)(KeySize & 0xFF);
            HmacKeyBlob[9] = (byte)((KeySize >> 8) & 0xFF);
            HmacKeyBlob[10] = (byte)((KeySize >> 16) & 0xFF);
            HmacKeyBlob[11] = (byte)((KeySize >> 24) & 0xFF);
            // The raw key bytes follow the header at offset 12.
            SBUtils.__Global.Move(Key.Value, 0, HmacKeyBlob, 12, KeySize);
            Hndl = GCHandle.Alloc(HmacKeyBlob, GCHandleType.Pinned);
            try
            {
              Res = SBWinCrypt.__Global.CryptImportKey(ProviderHandle, SBUtils.__Global.UnsafeAddrOfPinnedArrayElement(Hndl), (uint)((Object) (HmacKeyBlob) == null ? 0 : ((System.Array)(Object)HmacKeyBlob).Length), 0, 0x100, ref HmacKey);
            }
            finally
            {
              Hndl.Free();
            }
            if (Res != 0)
            {
              // An HMAC hash is created over the imported key; the inner hash algorithm is set
              // next through HMAC_INFO.
              if (SBWinCrypt.__Global.CryptCreateHash(ProviderHandle, SBWinCrypt.__Global.CALG_HMAC, HmacKey, 0, ref Hash) != 0)
              {
                HmacInfo = new SBWinCrypt.HMAC_INFO();
                // The underlying hash comes from the matching descriptor's Win32 algorithm ID.
                HmacInfo.HashAlgid = (uint)(AlgorithmInfo.FWin32Algorithm);
                HmacInfo.pbInnerString = IntPtr.Zero;
                HmacInfo.cbInnerString = 0;
                HmacInfo.pbOuterString = IntPtr.Zero;
                HmacInfo.cbOuterString = 0;
                // The structure is pinned so CAPI can read it during the call.
                Hndl = GCHandle.Alloc(HmacInfo, GCHandleType.Pinned);
                try
                {
                  SBWinCrypt.__Global.CryptSetHashParam(Hash, SBWinCrypt.__Global.HP_HMAC_INFO, Hndl.AddrOfPinnedObject(), 0);
                }
                finally
                {
                  Hndl.Free();
                }
                ((TElWin32CryptoContext) Result).FProvHandle = ProviderHandle;
                ((TElWin32CryptoContext) Result).FHashHandle = Hash;
                ((TElWin32CryptoContext) Result).FKeyHandle = HmacKey;
              }
              else
                throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Marshal.GetLastWin32Error()));
            }
            else
              throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Marshal.GetLastWin32Error()));
          }
          else
            if (AlgorithmInfo.FAlgorithm != SBConstants.__Global.SB_ALGORITHM_DGST_SSL3)
            {
              // Ordinary digests use the descriptor's Win32 algorithm ID directly.
              Hash = 0;
              if (SBWinCrypt.__Global.CryptCreateHash(ProviderHandle, (uint)(AlgorithmInfo.FWin32Algorithm), 0, 0, ref Hash) != 0)
              {
                ((TElWin32CryptoContext) Result).FProvHandle = ProviderHandle;
                ((TElWin32CryptoContext) Result).FHashHandle = Hash;
              }
            }
            else
            {
              /* SSL3 hash is computed as a concatenation of MD5 and SHA1 hashes. */
              Hash = 0;
              // The SSL3 digest uses two hash objects: MD5 in FHashHandle and SHA-1 in
              // FExtraHashHandle. HashUpdate feeds both, and HashFinal joins their values.
              if (SBWinCrypt.__Global.CryptCreateHash(ProviderHandle, SBWinCrypt.__Global.CALG_MD5, 0, 0, ref Hash) != 0)
              {
                ((TElWin32CryptoContext) Result).FProvHandle = ProviderHandle;
                ((TElWin32CryptoContext) Result).FHashHandle = Hash;
              }
              Hash = 0;
              if (SBWinCrypt.__Global.CryptCreateHash(ProviderHandle, SBWinCrypt.__Global.CALG_SHA1, 0, 0, ref Hash) != 0)
                ((TElWin32CryptoContext) Result).FExtraHashHandle = Hash;
            }
        }
        finally
        {
          FLock.Done();
        }
      }
      else
        throw new EElWin32CryptoProviderError("Unsupported operation");
      return Result;
    }
    
    /// <summary>
    /// Maps the OID to a hash algorithm. An unknown OID throws here; AlgParams is not used.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoContext HashInit(byte[] AlgOID, byte[] AlgParams, SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      int Algorithm = SBUtils.__Global.GetHashAlgorithmByOID(AlgOID);
      if (Algorithm == SBConstants.__Global.SB_ALGORITHM_UNKNOWN)
        throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
      return HashInit(Algorithm, Key, Params, ProgressFunc, ProgressData);
    }
    
    /// <summary>
    /// Feeds the same bytes to the main hash and, when present, the extra SHA-1 hash of the SSL3
    /// digest; any CAPI failure throws.
    /// </summary>
    public override void HashUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      TElWin32CryptoContext WinCtx = (TElWin32CryptoContext) Context;
      int Err;
      // The buffer is pinned and addressed at StartIndex, so only Size bytes from there are
      // hashed.
      GCHandle Hndl = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
      uint Res;
      try
      {
        Res = SBWinCrypt.__Global.CryptHashData(WinCtx.FHashHandle, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, StartIndex), (uint)Size, 0);
      }
      finally
      {
        Hndl.Free();
      }
      if (Res == 0)
      {
        Err = Marshal.GetLastWin32Error();
        throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Err));
      }
      // The extra handle is nonzero only for the SSL3 digest, and it gets its own pin for the
      // second call.
      if (WinCtx.FExtraHashHandle != 0)
      {
        Hndl = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
        try
        {
          Res = SBWinCrypt.__Global.CryptHashData(WinCtx.FExtraHashHandle, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, StartIndex), (uint)Size, 0);
        }
        finally
        {
          Hndl.Free();
        }
        if (Res == 0)
        {
          Err = Marshal.GetLastWin32Error();
          throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Err));
        }
      }
    }
    
    /// <summary>
    /// Reads the digest length via HP_HASHSIZE as a 4-byte little-endian value, then the value via
    /// HP_HASHVAL. For the SSL3 digest it appends the SHA-1 value.
    /// </summary>
    public override byte[] HashFinal(SBCryptoProv.TElCustomCryptoContext Context, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      TElWin32CryptoContext WinCtx = (TElWin32CryptoContext) Context;
      int Err;
      uint Lngth;
      byte[] LngthBuf = null;
      GCHandle Hndl;
      uint Res;
      uint LngthBufSize = 4;
      byte[] Result = null;
      SBUtils.__Global.SetLength(ref LngthBuf, 4);
      SBUtils.__Global.FillChar(LngthBuf, 4, (byte)(0), 0);
      Hndl = GCHandle.Alloc(LngthBuf, GCHandleType.Pinned);
      try
      {
        SBWinCrypt.__Global.CryptGetHashParam(WinCtx.FHashHandle, SBWinCrypt.__Global.HP_HASHSIZE, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, 0), ref LngthBufSize, 0);
      }
      finally
      {
        Hndl.Free();
      }
      /* Determinate the total computed hash length. */
      Lngth = (uint)(LngthBuf[0] | (uint)(LngthBuf[1]) << 8 | (uint)(LngthBuf[2]) << 16 | (uint)(LngthBuf[3]) << 24);
      // The four bytes are assembled little-endian: 14 00 00 00 gives 20, the SHA-1 digest length.
      SBUtils.__Global.SetLength(ref Result, (int)(Lngth));
      LngthBufSize = Lngth;
      Hndl = GCHandle.Alloc(Result, GCHandleType.Pinned);
      try
      {
        /* Get the actual content. */
        Res = SBWinCrypt.__Global.CryptGetHashParam(WinCtx.FHashHandle, SBWinCrypt.__Global.HP_HASHVAL, SBUtils.__Global.UnsafeAddrOfPinnedArrayElement(Hndl), ref LngthBufSize, 0);
      }
      finally
      {
        Hndl.Free();
      }
      if (Res == 0)
      {
        Err = Marshal.GetLastWin32Error();
        throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Err));
      }
      // The SSL3 second value is appended behind the first: 16 MD5 bytes plus 20 SHA-1 bytes give
      // 36.
      if (WinCtx.FExtraHashHandle != 0)
      {
        LngthBufSize = 4;
        SBUtils.__Global.SetLength(ref LngthBuf, 4);
        SBUtils.__Global.FillChar(LngthBuf, 4, (byte)(0), 0);
        Hndl = GCHandle.Alloc(LngthBuf, GCHandleType.Pinned);
        try
        {
          SBWinCrypt.__Global.CryptGetHashParam(WinCtx.FExtraHashHandle, SBWinCrypt.__Global.HP_HASHSIZE, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, 0), ref LngthBufSize, 0);
        }
        finally
        {
          Hndl.Free();
        }
        /* Determinate the total computed hash length. */
        Lngth = (uint)(LngthBuf[0] | (uint)(LngthBuf[1]) << 8 | (uint)(LngthBuf[2]) << 16 | (uint)(LngthBuf[3]) << 24);
        uint TotalLength;
        // TotalLength is where the second value begins inside the enlarged result.
        TotalLength = (uint)((Object) (Result) == null ? 0 : ((System.Array)(Object)Result).Length);
        SBUtils.__Global.SetLength(ref Result, (int)(TotalLength + Lngth));
        LngthBufSize = Lngth;
        Hndl = GCHandle.Alloc(Result, GCHandleType.Pinned);
        try
        {
          /* Get the actual content. */
          Res = SBWinCrypt.__Global.CryptGetHashParam(WinCtx.FExtraHashHandle, SBWinCrypt.__Global.HP_HASHVAL, SBUtils.__Global.UnsafeAddrOfPinnedByteArrayElement(Hndl, (int)(TotalLength)), ref LngthBufSize, 0);
        }
        finally
        {
          Hndl.Free();
        }
        if (Res == 0)
        {
          Err = Marshal.GetLastWin32Error();
          throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", Err));
        }
      }
      return Result;
    }
    
    /// <summary>
    /// Unlike ReleaseKey, this throws for contexts from other providers. Registered contexts are
    /// removed, disposed in two steps and freed; unregistered Win32 contexts are left alone.
    /// </summary>
    public override void ReleaseCryptoContext(ref SBCryptoProv.TElCustomCryptoContext Context)
    {
      if (!(Context is TElWin32CryptoContext))
        throw new EElWin32CryptoProviderError("Invalid context");
      FLock.WaitToWrite();
      try
      {
        int I = FContexts.IndexOf(Context);
        if (I >= 0)
        {
          FContexts.RemoveAt(I);
          ((TElWin32CryptoContext) Context).SecurityCriticalDispose();
          object Obj = Context;
          SBUtils.__Global.FreeAndNil(ref Obj);
          Context = Obj as SBCryptoProv.TElCustomCryptoContext;
        }
      }
      finally
      {
        FLock.Done();
      }
    }
    
    /// <summary>
    /// Key storage operations are not offered by this provider and always throw.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoKeyStorage CreateKeyStorage(bool Persistent, SBCryptoProv.TElCPParameters Params = null)
    {
      throw new EElWin32CryptoProviderError("Feature not available");
    }
    
    public override void ReleaseKeyStorage(ref SBCryptoProv.TElCustomCryptoKeyStorage KeyStorage)
    {
      throw new EElWin32CryptoProviderError("Feature not available");
    }
    
    public override void DeleteKeyStorage(ref SBCryptoProv.TElCustomCryptoKeyStorage KeyStorage)
    {
      throw new EElWin32CryptoProviderError("Feature not available");
    }
    
    /// <summary>
    /// Random generation is not offered by this provider; all four random members throw.
    /// </summary>
    public override void RandomInit(byte[] BaseData, int BaseStartIndex, int BaseDataSize, SBCryptoProv.TElCPParameters Params = null)
    {
      throw new EElWin32CryptoProviderError("Unsupported operation");
    }
    
    public override void RandomSeed(byte[] Data, int DataStartIndex, int DataSize)
    {
      throw new EElWin32CryptoProviderError("Unsupported operation");
    }
    
    public override void RandomGenerate(ref byte[] Buffer, int StartIndex, int Size)
    {
      throw new EElWin32CryptoProviderError("Unsupported operation");
    }
    
    public override int RandomGenerate(int MaxValue)
    {
      throw new EElWin32CryptoProviderError("Unsupported operation");
    }
    
    /// <summary>
    /// Answers the window-handle property from FWindowHandle; every other property goes to the base
    /// class.
    /// </summary>
    public override byte[] GetProviderProp(byte[] PropID, byte[] Default = null)
    {
      if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_WINDOW_HANDLE))
        return SBCryptoProvUtils.__Global.GetBufferFromInteger((int)(FWindowHandle));
      return base.GetProviderProp(PropID, Default);
    }
    
    /// <summary>
    /// Returns early for the window-handle property without storing it; other properties go to the
    /// base class.
    /// </summary>
    public override void SetProviderProp(byte[] PropID, byte[] Value)
    {
      if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_WINDOW_HANDLE))
        return;
      base.SetProviderProp(PropID, Value);
    }
    
    /// <summary>
    /// Returns the shared metaclass instance that describes this provider type.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoProvider.MetaClass GetMetaClass()
    {
      return TElWin32CryptoProvider.MetaClass.instance;
    }
    
    /// <summary>
    /// Makes this provider type the default through the metaclass singleton.
    /// </summary>
    public static void SetAsDefault()
    {
      TElWin32CryptoProvider.MetaClass.instance.SetAsDefault();
    }
    /// <summary>
    /// Empty constructor; all state is set up in Init.
    /// </summary>
    public TElWin32CryptoProvider()
    {
    }
    
    /// <summary>
    /// Metaclass describing TElWin32CryptoProvider, with one shared instance that reports the type,
    /// creates instances and registers the type as default.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class MetaClass : SBCryptoProv.TElExternalCryptoProvider.MetaClass
    {
      protected internal MetaClass()
      {
      }
      
      public static TElWin32CryptoProvider.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }
      
      /// <summary>
      /// Created once when the metaclass type is initialized and returned by Instance.
      /// </summary>
      internal static readonly TElWin32CryptoProvider.MetaClass instance = new TElWin32CryptoProvider.MetaClass();
      
      public override System.Type ActualType
      {
        get
        {
          return typeof(TElWin32CryptoProvider);
        }
      }
      
      public override void SetAsDefault()
      {
        TElWin32CryptoProvider.MetaClass _this = this;
        _this.DoSetAsDefault(instance);
      }
      
      /// <summary>
      /// Creates a new, not yet initialized provider.
      /// </summary>
      public override object @new()
      {
        return new TElWin32CryptoProvider();
      }
    }
    
    /// <summary>
    /// Exposes the flag that enables the Enhanced-provider retry in DecryptPKI.
    /// </summary>
    public bool TryEnhancedCryptoProvider
    {
      get
      {
        return FTryEnhancedCryptoProvider;
      }
      
      set
      {
        FTryEnhancedCryptoProvider = value;
      }
    }
    
    /// <summary>
    /// Exposes the flag that TrySignHash and SignFinal use to choose between native and
    /// fixed-maximum size calculation.
    /// </summary>
    public bool NativeSizeCalculation
    {
      get
      {
        return FNativeSizeCalculation;
      }
      
      set
      {
        FNativeSizeCalculation = value;
      }
    }
    
    /// <summary>
    /// Maps an OID to the CAPI algorithm ID bytes that DecryptKey puts into its key blob; any other
    /// algorithm throws.
    /// </summary>
    private byte[] GetCAPIAlgorithmID(byte[] OID)
    {
      switch (SBUtils.__Global.GetAlgorithmByOID(OID, true))
      {
        case SBConstants.__Global.SB_ALGORITHM_PKI_RSA: { 
          
          return (byte[])__Global.CALG_RSA_KEYX_ID;
        } 
        case SBConstants.__Global.SB_ALGORITHM_CNT_DES: { 
          
          return (byte[])__Global.CALG_DES_ID;
        } 
        case SBConstants.__Global.SB_ALGORITHM_CNT_3DES: { 
          
          return (byte[])__Global.CALG_3DES_ID;
        } 
        case SBConstants.__Global.SB_ALGORITHM_CNT_RC2: { 
          
          return (byte[])__Global.CALG_RC2_ID;
        } 
        case SBConstants.__Global.SB_ALGORITHM_CNT_RC4: { 
          
          return (byte[])__Global.CALG_RC4_ID;
        } 
        case SBConstants.__Global.SB_ALGORITHM_CNT_AES128: { 
          
          return (byte[])__Global.CALG_AES_128_ID;
        } 
        case SBConstants.__Global.SB_ALGORITHM_CNT_AES192: { 
          
          return (byte[])__Global.CALG_AES_192_ID;
        } 
        case SBConstants.__Global.SB_ALGORITHM_CNT_AES256: { 
          
          return (byte[])__Global.CALG_AES_256_ID;
        } 
        default:
        {
          throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(OID)));
        }
      }
    }
    
    /// <summary>
    /// Builds the parameters that the manager and the other provider receive for OAEP: the digest
    /// OID, the hash function OID, the prefix flags and the OAEP scheme marker.
    /// </summary>
    private void FillOAEPParams(SBCryptoProv.TElCPParameters Pars, TElWin32CryptoContext WinCtx)
    {
      Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(true), (byte)(0));
      Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByAlgorithm(WinCtx.FHashAlgorithm), (byte)(0));
      Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(WinCtx.FInputIsHash), (byte)(0));
      Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID, WinCtx.FHashFuncOID, (byte)(0));
      Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, (byte[])__Global.SB_ALGSCHEME_OAEP, (byte)(0));
    }
    
    /// <summary>
    /// Builds the PSS parameters: the prefix flag, the digest OID, input-is-hash set to true, the
    /// hash function OID and the PSS scheme marker. PSS signing always receives a precomputed hash.
    /// </summary>
    private void FillPSSParams(SBCryptoProv.TElCPParameters Pars, TElWin32CryptoContext WinCtx)
    {
      Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(true), (byte)(0));
      Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByAlgorithm(WinCtx.FHashAlgorithm), (byte)(0));
      Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_INPUT_IS_HASH, SBCryptoProvUtils.__Global.GetBufferFromBool(true), (byte)(0));
      Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID, WinCtx.FHashFuncOID, (byte)(0));
      Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, (byte[])__Global.SB_ALGSCHEME_PSS, (byte)(0));
    }
  }
}
