/*
 * Wraps a Windows CryptoAPI key as a provider key: a key can come from a certificate context, from
 * an imported RSA, DSA or symmetric blob, from DSA parameters set one by one, or from RSA
 * generation inside a new key container. Import and generation paths find the first provider in
 * the owning provider's list that supports the algorithm (skipping non-compliant ones in FIPS
 * mode), create a container, import a Microsoft key blob and keep the resulting key and context
 * handles in fields. Certificate-backed keys instead read the key-provider property of the
 * certificate and acquire a context on demand, optionally caching it with reference counting.
 * Exports use a two-call size protocol. Reset, which the constructor and disposal both run,
 * destroys handles, releases contexts and deletes owned containers in that order before clearing
 * every blob and parameter.
 */
using System;
using SBUtils;
using SBCryptoProv;
using SBWinCrypt;
using SBASN1Tree;
using System.Runtime.InteropServices;
using static SBUtils.__Global;
using static SBWinCrypt.__Global;
using static SBCryptoProv.__Global;
using static SBCryptoProvUtils.__Global;
namespace SBCryptoProvWin32
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal partial class TElWin32CryptoKey : TElCustomCryptoKey
	{
		/// <summary>
		/// Certificate context handle; when non-zero, private-key queries go through the container
		/// named by the certificate's key-provider property rather than through FHandle.
		/// </summary>
		protected internal IntPtr FCertContext;
		
		/// <summary>
		/// Private key as produced by ParseMSKeyBlob from an exported key, or as given to
		/// ImportSecret; an empty array means no cached private material.
		/// </summary>
		protected internal byte[] FPrivateKeyBlob;
		
		protected internal byte[] FPublicKeyBlob;
		
		/// <summary>
		/// Passed to the RSA public key decoder to choose between the raw form and the other
		/// encoding; GenerateRSAKeyPair sets it because the blob it stores comes from the CSP.
		/// </summary>
		protected internal bool FRawPublicKey;
		
		protected internal byte[] FRSAM;
		
		protected internal byte[] FRSAE;
		
		protected internal byte[] FDSAP;
		
		protected internal byte[] FDSAQ;
		
		protected internal byte[] FDSAG;
		
		protected internal byte[] FDSAY;
		
		protected internal int FAlgorithm;
		
		/// <summary>
		/// CryptoAPI key handle owned by this object; it is destroyed before the provider context
		/// it belongs to is released.
		/// </summary>
		protected internal uint FHandle;
		
		/// <summary>
		/// Provider context the key handle lives in; whether Reset releases it depends on
		/// FReleaseProv.
		/// </summary>
		protected internal uint FProv;
		
		/// <summary>
		/// Context kept open between certificate key lookups when caching is on; it always holds
		/// one extra reference of its own.
		/// </summary>
		protected internal uint FCachedProv;
		
		protected internal uint FCachedAESProv;
		
		/// <summary>
		/// Key spec recorded with FCachedProv so a cache hit can return it without rereading the
		/// certificate property.
		/// </summary>
		protected internal uint FCachedKeySpec;
		
		protected internal byte[] FValue;
		
		protected internal byte[] FIV;
		
		/// <summary>
		/// True when this object owns FProv; GenerateRSAKeyPair and ImportRSAPrivateKey into the
		/// current container leave it false.
		/// </summary>
		protected internal bool FReleaseProv;
		
		protected internal int FProvType;
		
		protected internal string FProvName;
		
		/// <summary>
		/// Name of the container actually opened; empty for in-memory containers, which therefore
		/// never get deleted.
		/// </summary>
		protected internal string FContName;
		
		/// <summary>
		/// Container name requested through SetKeyProp; used as the name for new public-key and
		/// generated containers.
		/// </summary>
		protected internal string FUserContName;
		
		protected internal byte[] FKeyExchangePIN;
		
		protected internal byte[] FSignaturePIN;
		
		protected internal bool FImportedPrivateKey;
		
		protected internal bool FGeneratedPrivateKey;
		
		/// <summary>
		/// True when this object created the container and must delete it on teardown.
		/// </summary>
		protected internal bool FReleaseContainer;
		
		/// <summary>
		/// Set by Persistentiate; stops DestroyPrivateKeyContainer from deleting the container.
		/// </summary>
		protected internal bool FDoPersistentiate;
		
		/// <summary>
		/// Key spec taken from the last certificate property read by AcquireCertificateContext or
		/// its AES variant.
		/// </summary>
		protected internal uint FLastKeySpec;
		
		protected internal uint FLastPubKeySpec;
		
		protected internal bool FSecCriticalDisposed;
		
		/// <summary>
		/// Returns false when no certificate context is set; otherwise loads (or, with
		/// CheckPresenseOnly, only probes) the private key behind the certificate.
		/// </summary>
		protected internal bool LoadPrivateKeyFromWin32([DefaultParameterValue(false)] bool CheckPresenseOnly)
		{
			TElWin32CryptoKey x = this;
			IntPtr CertStore = default(IntPtr);
			IntPtr Context = default(IntPtr);
			bool result = false;
			// Only the returned context is used here; the store handle is filled as a side effect
			// of the helper.
			Context = x.GetContextAndStore(ref CertStore);
			if (Context == IntPtr.Zero)
				return result;
			return x.LoadPrivateKeyFromContext(Context, CheckPresenseOnly);
		}
		
		/// <summary>
		/// Returns FCertContext and, when it is non-zero, copies the certificate's store handle out
		/// of the marshalled CERT_CONTEXT.
		/// </summary>
		protected internal IntPtr GetContextAndStore(ref IntPtr CertStore)
		{
			CERT_CONTEXT certCtx;
			IntPtr result = FCertContext;
			if (result != IntPtr.Zero)
			{
				certCtx = new CERT_CONTEXT();
				Marshal.PtrToStructure(result, certCtx);
				CertStore = certCtx.hCertStore;
			}
			return result;
		}
		
		/// <summary>
		/// Acquires the certificate's container, tries the key spec recorded in the certificate
		/// first and the other spec second, and exports whichever key opens into FPrivateKeyBlob.
		/// </summary>
		protected internal bool LoadPrivateKeyFromContext(IntPtr Context, [DefaultParameterValue(false)] bool CheckPresenseOnly)
		{
			TElWin32CryptoKey x = this;
			uint Prov = default(uint);
			uint key = default(uint);
			uint mKIX = default(uint);
			uint value;
			bool result = false;
			value = 0;
			// With caching enabled this may hand back the cached context with an added reference,
			// so the release in the finally block is balanced either way.
			if (x.ObtainCertificateContext(ref Prov, ref value, false, x.IsContextCachingEnabled()))
			{
				// Picks the alternative spec: signature falls back to key exchange, and any other
				// recorded spec falls back to signature.
				if (value == AT_SIGNATURE)
					mKIX = AT_KEYEXCHANGE;
				else
					mKIX = AT_SIGNATURE;
				try
				{
					if (CryptGetUserKey(Prov, value, ref key) != 0)
					{
						try
						{
							result = x.LoadPrivateKeyFromKey(Prov, key, CheckPresenseOnly);
						}
						finally
						{
							// The user key handle is destroyed even when the export fails, so
							// every successful CryptGetUserKey is paired with one destroy.
							CryptDestroyKey(key);
						}
					}
					else if (CryptGetUserKey(Prov, mKIX, ref key) != 0)
					{
						try
						{
							result = x.LoadPrivateKeyFromKey(Prov, key, CheckPresenseOnly);
						}
						finally
						{
							CryptDestroyKey(key);
						}
					}
				}
				finally
				{
					if (Prov != 0) CryptReleaseContext(Prov, 0);

				}
			}
			return result;
		}
		
		/// <summary>
		/// Exports Key as a private key blob, converts it with ParseMSKeyBlob and stores the result
		/// in FPrivateKeyBlob; returns false when the CSP refuses export or the blob cannot be
		/// parsed.
		/// </summary>
		protected internal bool LoadPrivateKeyFromKey(uint Prov, uint Key, [DefaultParameterValue(false)] bool CheckPresenseOnly)
		{
			uint dataLen = default(uint);
			IntPtr blob = default(IntPtr);
			byte[] temp = default(byte[]);
			byte[] buf = default(byte[]);
			int privBlobLen = default(int);
			int privBlobBits = default(int);
			int ParseMSStatus = default(int);
			uint I = default(uint);
			uint hash = default(uint);
			uint exportKey;
			byte[] pinBuf = null;
			SetLength(ref pinBuf, 0);
			GCHandle pinHandle;
			bool LoadPrivateKeyFromKey = true;
			dataLen = 0;
			exportKey = 0;
			// Only for algorithm value 29700 is a hash object prepared and a parameter written
			// before export; every other algorithm goes straight to CryptExportKey with exportKey
			// at 0.
			if (FAlgorithm == 29700)
			{
				CryptCreateHash(Prov, 32798, 0, 0, ref hash);
				pinBuf = BytesOfString("password");
				pinHandle = GCHandle.Alloc(pinBuf, GCHandleType.Pinned);
				try
				{
					CryptHashData(hash, UnsafeAddrOfPinnedArrayElement(pinHandle), (pinBuf != null ? (uint)((Array)pinBuf).Length : 0), 0);
				}
				finally
				{
					pinHandle.Free();
				}
				I = 26143;
				SetLength(ref temp, 4);
				temp[0] = (byte)((int)(I & 0xFF));
				temp[1] = (byte)((int)(I >> 8 & 0xFF));
				temp[2] = (byte)((int)(I >> 16 & 0xFF));
				temp[3] = (byte)((int)(I >> 24 & 0xFF));
				pinHandle = GCHandle.Alloc(temp, GCHandleType.Pinned);
				try
				{
					CryptSetKeyParam(exportKey, KP_ALGID, UnsafeAddrOfPinnedArrayElement(pinHandle), 0);
				}
				finally
				{
					pinHandle.Free();
				}
			}
			// First call passes a null buffer so the CSP only reports the blob size in dataLen; a
			// non-exportable key fails here and the method returns false without allocating.
			if (CryptExportKey(Key, exportKey, PRIVATEKEYBLOB, 0, IntPtr.Zero, ref dataLen) == 0)
			{
				LoadPrivateKeyFromKey = false;
				return LoadPrivateKeyFromKey;
			}
			SetLength(ref temp, (int)dataLen);
			// Unmanaged buffer sized from the first call; freed in the finally block on every
			// path.
			blob = Marshal.AllocCoTaskMem(unchecked((int)dataLen));
			try
			{
				// Second call fills the buffer and may shrink dataLen to the bytes actually
				// written, which is why temp is resized again before copying.
				if (CryptExportKey(Key, exportKey, PRIVATEKEYBLOB, 0, blob, ref dataLen) != 0)
				{
					privBlobLen = 0;
					SetLength(ref temp, (int)dataLen);
					Marshal.Copy(blob, temp, 0, unchecked((int)(dataLen)));
					buf = null;
					// Sizing pass: with a null output buffer the parser only reports the needed
					// length in privBlobLen, and its status is ignored.
					SBMSKeyBlob.__Global.ParseMSKeyBlob(temp, ref buf, ref privBlobLen, out privBlobBits);
					SetLength(ref buf, privBlobLen);
					try
					{
						// Real pass into a buffer of the reported length; only status 0 counts as
						// success, and a copy of the buffer is kept.
						ParseMSStatus = SBMSKeyBlob.__Global.ParseMSKeyBlob(temp, ref buf, ref privBlobLen, out privBlobBits);
						if (ParseMSStatus == 0)
							FPrivateKeyBlob = CloneBuffer(buf);
						else
							LoadPrivateKeyFromKey = false;
					}
					finally
					{
					}
				}
				else
					LoadPrivateKeyFromKey = false;
			}
			finally
			{
				// The managed copy of the raw CSP blob is shortened to zero and the unmanaged
				// buffer freed whether or not parsing succeeded.
				SetLength(ref temp, 0);
				Marshal.FreeCoTaskMem(blob);
			}
			return LoadPrivateKeyFromKey;
		}
		
		/// <summary>
		/// Same two-call export and two-pass parse as LoadPrivateKeyFromKey, but for the public
		/// blob with no export key, storing into FPublicKeyBlob.
		/// </summary>
		protected internal bool LoadPublicKeyFromKey(uint Prov, uint Key)
		{
			uint dataLen = default(uint);
			IntPtr blob = default(IntPtr);
			byte[] temp = default(byte[]);
			byte[] buf = default(byte[]);
			int pubBlobLen = default(int);
			int pubBlobBits = default(int);
			int ParseMSStatus = default(int);
			bool LoadPublicKeyFromKey = true;
			dataLen = 0;
			if (CryptExportKey(Key, 0, PUBLICKEYBLOB, 0, IntPtr.Zero, ref dataLen) == 0)
			{
				LoadPublicKeyFromKey = false;
				return LoadPublicKeyFromKey;
			}
			SetLength(ref temp, (int)dataLen);
			blob = Marshal.AllocCoTaskMem(unchecked((int)dataLen));
			try
			{
				if (CryptExportKey(Key, 0, PUBLICKEYBLOB, 0, blob, ref dataLen) != 0)
				{
					pubBlobLen = 0;
					SetLength(ref temp, (int)dataLen);
					Marshal.Copy(blob, temp, 0, unchecked((int)(dataLen)));
					buf = null;
					SBMSKeyBlob.__Global.ParseMSKeyBlob(temp, ref buf, ref pubBlobLen, out pubBlobBits);
					SetLength(ref buf, pubBlobLen);
					try
					{
						ParseMSStatus = SBMSKeyBlob.__Global.ParseMSKeyBlob(temp, ref buf, ref pubBlobLen, out pubBlobBits);
						if (ParseMSStatus == 0)
							FPublicKeyBlob = CloneBuffer(buf);
						else
							LoadPublicKeyFromKey = false;
					}
					finally
					{
					}
				}
				else
					LoadPublicKeyFromKey = false;
			}
			finally
			{
				SetLength(ref temp, 0);
				Marshal.FreeCoTaskMem(blob);
			}
			return LoadPublicKeyFromKey;
		}
		
		/// <summary>
		/// Reads the key-provider property of the certificate and opens its container with the
		/// recorded name, provider, type and flags; with CheckPresenseOnly it stops once the
		/// property is readable, returns true and leaves Prov untouched.
		/// </summary>
		protected internal bool AcquireCertificateContext(ref uint Prov, [DefaultParameterValue(false)] bool CheckPresenseOnly)
		{
			TElWin32CryptoKey x = this;
			IntPtr provInfoMemPtr;
			_CRYPT_KEY_PROV_INFO keyProvInfo;
			string provName;
			string contName;
			uint dataLen;
			bool result = false;
			if (FCertContext == IntPtr.Zero)
				return result;
			dataLen = 0;
			// Sizing call: when the property is absent dataLen stays 0, the second call fails and
			// the method returns false.
			CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref dataLen);
			provInfoMemPtr = Marshal.AllocCoTaskMem(unchecked((int)dataLen));
			try
			{
				if (CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, provInfoMemPtr, ref dataLen) != 0)
				{
					keyProvInfo = new _CRYPT_KEY_PROV_INFO();
					Marshal.PtrToStructure(provInfoMemPtr, keyProvInfo);
					contName = Marshal.PtrToStringUni(keyProvInfo.pwszContainerName);
					provName = Marshal.PtrToStringUni(keyProvInfo.pwszProvName);
					try
					{
						if (CheckPresenseOnly)
							result = true;
						else
						{
							// PINs are applied only to a context that really opened, so a later
							// key operation on a smart card does not prompt.
							result = CryptAcquireContext(ref Prov, contName, provName, keyProvInfo.dwProvType, keyProvInfo.dwFlags) != 0;
							if (result)
								x.SetProvPINs(Prov);
						}
					}
					finally
					{
					}
					// The key spec is recorded whenever the property was read, even if acquiring
					// the context failed.
					FLastKeySpec = keyProvInfo.dwKeySpec;
				}
			}
			finally
			{
				Marshal.FreeCoTaskMem(provInfoMemPtr);
			}
			return result;
		}
		
		/// <summary>
		/// Opens the certificate's container by name under PROV_RSA_AES with a null provider name,
		/// so the default provider of that type serves the key while the certificate's own flags
		/// are kept.
		/// </summary>
		protected internal bool AcquireCertificateContextAES(ref uint Prov)
		{
			TElWin32CryptoKey x = this;
			IntPtr provInfoMemPtr;
			_CRYPT_KEY_PROV_INFO keyProvInfo;
			string provName;
			string contName;
			uint dataLen;
			bool result = false;
			if (FCertContext == IntPtr.Zero)
				return result;
			dataLen = 0;
			CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref dataLen);
			provInfoMemPtr = Marshal.AllocCoTaskMem(unchecked((int)dataLen));
			try
			{
				if (CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, provInfoMemPtr, ref dataLen) != 0)
				{
					keyProvInfo = new _CRYPT_KEY_PROV_INFO();
					Marshal.PtrToStructure(provInfoMemPtr, keyProvInfo);
					contName = Marshal.PtrToStringUni(keyProvInfo.pwszContainerName);
					provName = Marshal.PtrToStringUni(keyProvInfo.pwszProvName);
					try
					{
						result = CryptAcquireContext(ref Prov, contName, null, PROV_RSA_AES, keyProvInfo.dwFlags) != 0;
					}
					finally
					{
					}
					FLastKeySpec = keyProvInfo.dwKeySpec;
					if (result)
						x.SetProvPINs(Prov);
				}
			}
			finally
			{
				Marshal.FreeCoTaskMem(provInfoMemPtr);
			}
			return result;
		}
		
		/// <summary>
		/// Variant for public-key use: opens the container with the recorded provider but flags 0,
		/// and records the spec in FLastPubKeySpec instead of FLastKeySpec.
		/// </summary>
		protected internal bool AcquireCertificateContextPub(ref uint Prov)
		{
			TElWin32CryptoKey x = this;
			IntPtr provInfoMemPtr;
			_CRYPT_KEY_PROV_INFO keyProvInfo;
			string provName;
			string contName;
			uint dataLen;
			bool result = false;
			if (FCertContext == IntPtr.Zero)
				return result;
			dataLen = 0;
			CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref dataLen);
			provInfoMemPtr = Marshal.AllocCoTaskMem(unchecked((int)dataLen));
			try
			{
				if (CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, provInfoMemPtr, ref dataLen) != 0)
				{
					keyProvInfo = new _CRYPT_KEY_PROV_INFO();
					Marshal.PtrToStructure(provInfoMemPtr, keyProvInfo);
					contName = Marshal.PtrToStringUni(keyProvInfo.pwszContainerName);
					provName = Marshal.PtrToStringUni(keyProvInfo.pwszProvName);
					try
					{
						result = CryptAcquireContext(ref Prov, contName, provName, keyProvInfo.dwProvType, 0) != 0;
					}
					finally
					{
					}
					FLastPubKeySpec = keyProvInfo.dwKeySpec;
					if (result)
						x.SetProvPINs(Prov);
				}
			}
			finally
			{
				Marshal.FreeCoTaskMem(provInfoMemPtr);
			}
			return result;
		}
		
		/// <summary>
		/// Returns a provider context and key spec for the certificate key, and the caller must
		/// release the context it receives.
		/// </summary>
		protected internal bool ObtainCertificateContext(ref uint Prov, ref uint KeySpec, bool CheckPresenseOnly, bool UseCache)
		{
			TElWin32CryptoKey x = this;
			bool result;
			// Presence checks and uncached calls always read the property afresh and never touch
			// the cache.
			if ((CheckPresenseOnly) || (!UseCache))
			{
				result = x.AcquireCertificateContext(ref Prov, CheckPresenseOnly);
				if (result)
					KeySpec = FLastKeySpec;
			}
			else if (FCachedProv != 0)
			{
				// Cache hit: the cached context is returned with one added reference, so the
				// caller's release leaves the cache's own reference alive.
				Prov = FCachedProv;
				KeySpec = FCachedKeySpec;
				CryptContextAddRef(Prov, IntPtr.Zero, 0);
				result = true;
			}
			else
			{
				result = x.AcquireCertificateContext(ref Prov, CheckPresenseOnly);
				// Cache fill: the context is stored and referenced once more, so after the caller
				// releases it the count is one, held by FCachedProv until Reset or
				// DestroyPrivateKeyContainer.
				if ((result) && (Prov != 0))
				{
					KeySpec = FLastKeySpec;
					FCachedProv = Prov;
					CryptContextAddRef(Prov, IntPtr.Zero, 0);
					FCachedKeySpec = FLastKeySpec;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Decodes the stored public blob into the modulus and exponent fields (RSA branch, 29697)
		/// or into FDSAY (DSA branch, 29698); does nothing when the blob is empty, and clears the
		/// fields when decoding fails.
		/// </summary>
		protected internal void RefreshPublicKeyValues()
		{
			TElWin32CryptoKey x = this;
			int pubBlobLen;
			pubBlobLen = FPublicKeyBlob != null ? ((Array)FPublicKeyBlob).Length : 0;
			int tagLen, tagOfs;
			byte[] buf = default(byte[]);
			byte[] oidBuf = default(byte[]);
			if (pubBlobLen > 0)
			{
				if (x.Algorithm == 29697)
				{
					tagLen = 0;
					tagOfs = 0;
					// Sizing pass with empty buffers: only the required modulus and exponent
					// lengths come back in tagLen and tagOfs.
					SBRSA.__Global.DecodePublicKey(FPublicKeyBlob, ref buf, ref tagLen, ref buf, ref tagOfs, ref oidBuf, FRawPublicKey);
					
					
					// Check if successfully decoded
					if (tagLen <= 0 || tagOfs <= 0)
					{
						// Clear values and quit
						SetLength(ref FRSAM, 0);
						SetLength(ref FRSAE, 0);
					}
					else
					{
						SetLength(ref FRSAM, tagLen);
						SetLength(ref FRSAE, tagOfs);
						if (SBRSA.__Global.DecodePublicKey( FPublicKeyBlob, ref FRSAM, ref tagLen, ref FRSAE, ref tagOfs, ref oidBuf, FRawPublicKey ))
						{
							// Shrinks both arrays to the lengths the decoder actually wrote.
							SetLength(ref FRSAM, tagLen);
							SetLength(ref FRSAE, tagOfs);
							// Trim params as KEYPROP params may contain a sign bit.
							
							x.TrimParams();
						}
						else
						{
							SetLength(ref FRSAM, 0);
							SetLength(ref FRSAE, 0);
						}
					}
				}
				else if (x.Algorithm == 29698)
				{
					// The DSA public blob is expected to be a single ASN.1 element; the ASN.1 tree
					// object is freed in the finally block.
					TElASN1ConstrainedTag constrTag = new TElASN1ConstrainedTag();
					try
					{
						bool keyDecoded = false;
						if (constrTag.LoadFromBuffer(FPublicKeyBlob, 0, FPublicKeyBlob != null ? ((Array)FPublicKeyBlob).Length : 0))
						{
							// Exactly one field, and it must be tag 2 (ASN.1 INTEGER); its content
							// bytes become the public value Y, and anything else clears FDSAY.
							if (((constrTag.Count == 1) && ((constrTag.GetField(0)).CheckType(2, false))))
							{
								FDSAY = ((TElASN1SimpleTag)constrTag.GetField(0)).Content;
								keyDecoded = true;
							}
						}
						if (!keyDecoded)
							SetLength(ref FDSAY, 0);
					}
					finally
					{
						object o = constrTag;
						FreeAndNil(ref o);
						constrTag = o as TElASN1ConstrainedTag;
					}
				}
			}
		}
		
		/// <summary>
		/// Runs TrimParam over all six public parameters, RSA and DSA alike, so values compare and
		/// measure by their significant bytes.
		/// </summary>
		protected internal void TrimParams()
		{

			FRSAM = __Global.TrimParam(FRSAM);
			FRSAE = __Global.TrimParam(FRSAE);
			FDSAP = __Global.TrimParam(FDSAP);
			FDSAQ = __Global.TrimParam(FDSAQ);
			FDSAG = __Global.TrimParam(FDSAG);
			FDSAY = __Global.TrimParam(FDSAY);
		}
		
		/// <summary>
		/// Builds a CryptoAPI key for symmetric algorithms only: wraps FValue in a plaintext key
		/// blob, imports it into Prov, then sets IV and chaining mode. Throws with the Win32 error
		/// code if the import fails; asymmetric algorithms are left untouched.
		/// </summary>
		protected internal void AcquireKeyObject(TElWin32AlgorithmInfo AlgInfo, int Mode, uint Prov)
		{
			TElWin32CryptoKey x = this;
			byte[] keyBlob = default(byte[]);
			uint hProv;
			int keyLen;
			uint AwMode;
			GCHandle pinHandle;
			byte[] AwModeArray = default(byte[]);
			if (IsSymmetricKeyAlgorithm(AlgInfo.FAlgorithm))
			{
				// Any previous symmetric key handle is destroyed first, so each call leaves
				// exactly one handle in FHandle.
				if (FHandle != 0)
					CryptDestroyKey(FHandle);
				FHandle = 0;
				
				keyLen = FValue != null ? ((Array)FValue).Length : 0;
				// Blob layout is a 12-byte header (type, version, two reserved zero bytes, 4-byte
				// algorithm id, 4-byte key length, both little-endian) followed by the key; a
				// 16-byte key gives a 28-byte blob with bytes 8 to 11 equal to 16, 0, 0, 0.
				SetLength(ref keyBlob, 12 + keyLen);
				keyBlob[0] = (byte)PLAINTEXTKEYBLOB;
				keyBlob[1] = (byte)CUR_BLOB_VERSION;
				keyBlob[2] = 0;
				keyBlob[3] = 0;
				keyBlob[4] = (byte)(((uint)AlgInfo.FWin32Algorithm) & unchecked((byte)0xFF));
				keyBlob[5] = (byte)(((uint)AlgInfo.FWin32Algorithm) >> 8 & unchecked((ushort)0xFF));
				keyBlob[6] = (byte)(((uint)AlgInfo.FWin32Algorithm) >> 16 & unchecked((ulong)0xFF));
				keyBlob[7] = (byte)(((uint)AlgInfo.FWin32Algorithm) >> 24);
				keyBlob[8] = (byte)(keyLen & 0xFF);
				keyBlob[9] = (byte)(keyLen >> 8 & 0xFF);
				keyBlob[10] = (byte)(keyLen >> 16 & 0xFF);
				keyBlob[11] = (byte)(keyLen >> 24);
				
				Move(FValue, 0, keyBlob, 12, keyLen);
				
				hProv = 0;
				pinHandle = GCHandle.Alloc(keyBlob, GCHandleType.Pinned);
				try
				{
					if (CryptImportKey(Prov, UnsafeAddrOfPinnedArrayElement(pinHandle), (uint)(keyBlob != null ? ((Array)keyBlob).Length : 0), 0, 0, ref hProv) == 0)
					{
						keyLen = Marshal.GetLastWin32Error();
						throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", new Object[]{keyLen}));
					}
				}
				finally
				{
					pinHandle.Free();
				}
				
				// IV and a chaining mode are set only when Mode is neither 1 nor 5 and an IV
				// exists; mx maps 0 and 2 to CBC, 3 to CFB and anything else to 0.
				if (!(Mode == 1 || Mode == 5) && FIV != null && ((Array)FIV).Length > 0)
				{
					pinHandle = GCHandle.Alloc(FIV, GCHandleType.Pinned);
					try
					{
						CryptSetKeyParam(hProv, __Global.KP_IV, UnsafeAddrOfPinnedArrayElement(pinHandle), 0);
					}
					finally
					{
						pinHandle.Free();
					}
					AwMode = x.mx(Mode);
					SetLength(ref AwModeArray, 4);
					AwModeArray[0] = (byte)(AwMode & unchecked((byte)0xFF));
					AwModeArray[1] = (byte)(AwMode >> 8 & unchecked((uint)0xFF));
					AwModeArray[2] = (byte)(AwMode >> 16 & unchecked((ulong)0xFF));
					AwModeArray[3] = (byte)(AwMode >> 24);
					pinHandle = GCHandle.Alloc(AwModeArray, GCHandleType.Pinned);
					try
					{
						CryptSetKeyParam(hProv, __Global.KP_MODE, UnsafeAddrOfPinnedArrayElement(pinHandle), 0);
					}
					finally
					{
						pinHandle.Free();
					}
				}
				else
				{
					// Modes 1 and 5, or no IV, force ECB explicitly rather than relying on the
					// provider's default mode.
					AwMode = CRYPT_MODE_ECB;
					SetLength(ref AwModeArray, 4);
					AwModeArray[0] = (byte)(AwMode & unchecked((byte)0xFF));
					AwModeArray[1] = (byte)(AwMode >> 8 & unchecked((uint)0xFF));
					AwModeArray[2] = (byte)(AwMode >> 16 & unchecked((ulong)0xFF));
					AwModeArray[3] = (byte)(AwMode >> 24);
					pinHandle = GCHandle.Alloc(AwModeArray, GCHandleType.Pinned);
					try
					{
						CryptSetKeyParam(hProv, __Global.KP_MODE, UnsafeAddrOfPinnedArrayElement(pinHandle), 0);
					}
					finally
					{
						pinHandle.Free();
					}
				}
				
				// The key lives in the caller's context, so FReleaseProv is cleared and Reset will
				// not release Prov.
				FHandle = hProv;
				FProv = Prov;
				FReleaseProv = false;

				
			}
		}
		
		/// <summary>
		/// Releases any owned context, then creates a new key container and opens it into FProv,
		/// applying stored PINs; throws with the provider type and name if CryptAcquireContext
		/// fails.
		/// </summary>
		protected internal void CreatePrivateKeyContainer(int ProvType, string ProvName, string ContainerName, [DefaultParameterValue(false)] bool InMemoryContainer)
		{
			TElWin32CryptoKey x = this;
			byte[] namerand = default(byte[]);
			uint dwFlags;
			if (FProv != 0 && FReleaseProv)
				CryptReleaseContext(FProv, 0);
			
			// With no name given, a container name is made from "SBB" plus 16 random bytes run
			// through BinaryToString, so repeated calls do not collide.
			if ((ContainerName != null ? ContainerName.Length : 0) == 0)
			{
				SetLength(ref namerand, 16);
				SBRndGenerate(namerand, 0, (namerand != null ? ((Array)namerand).Length : 0));
				FContName = "SBB" + BinaryToString(namerand);
			}
			else
				FContName = ContainerName;
			dwFlags = CRYPT_NEWKEYSET;
			if (InMemoryContainer)
			{
				// In-memory containers are opened with CRYPT_VERIFYCONTEXT and no name, which also
				// means DestroyPrivateKeyContainer has no name to delete later.
				dwFlags = dwFlags | CRYPT_VERIFYCONTEXT;
				FContName = "";
			}
			// The local-machine option must match the flags DestroyPrivateKeyContainer uses, or
			// the delete would look in the wrong key set.
			if ((((TElWin32CryptoProviderOptions)FCryptoProvider.Options)).FUseLocalMachineAccount)
				dwFlags = dwFlags | CRYPT_MACHINE_KEYSET;
			
			// An empty provider name is passed as null so CryptoAPI picks the default provider of
			// the given type.
			if (CryptAcquireContext(ref FProv, FContName, ((ProvName != null ? ProvName.Length : 0) == 0 ? null : ProvName), unchecked((uint)ProvType), dwFlags) == 0)
				throw new EElWin32CryptoProviderError(string.Format("Failed to acquire provider context. Provider type: {0}, name: {1}.", new Object[]{ProvType, ProvName}));
			x.SetProvPINs(FProv);
			FProvType = ProvType;
			FProvName = ProvName;
			// Marks the container as owned and clears any earlier Persistentiate request, so a new
			// container is deleted on teardown unless Persistentiate is called again.
			FReleaseContainer = true;
			FDoPersistentiate = false;
		}
		
		/// <summary>
		/// Releases the owned and cached contexts, then deletes the named container with
		/// CRYPT_DELETEKEYSET unless Persistentiate was requested, and finally forgets the
		/// container name.
		/// </summary>
		protected internal void DestroyPrivateKeyContainer()
		{
			uint tempProv = 0;
			uint dwFlags;
			if (FProv != 0 && FReleaseProv)
			{
				CryptReleaseContext(FProv, 0);
				FProv = 0;
			}
			if (FCachedProv != 0)
			{
				CryptReleaseContext(FCachedProv, 0);
				FCachedProv = 0;
			}
			if (FCachedAESProv != 0)
			{
				CryptReleaseContext(FCachedAESProv, 0);
				FCachedAESProv = 0;
			}
			FCachedKeySpec = 0;
			if (((TElWin32CryptoProviderOptions)FCryptoProvider.Options).UseLocalMachineAccount)
				dwFlags = CRYPT_MACHINE_KEYSET;
			else
				dwFlags = 0;
			if ((FContName != null ? FContName.Length : 0) != 0)
			{
				if (!FDoPersistentiate)
					CryptAcquireContext(ref tempProv, FContName, FProvName, unchecked((uint)FProvType), CRYPT_DELETEKEYSET | dwFlags);
				FContName = "";
				FProvName = "";
				FReleaseContainer = false;
			}
		}
		
		/// <summary>
		/// Rebuilds the CSP public key from FDSAP, FDSAQ, FDSAG and FDSAY, but only once all four
		/// are non-empty; SetKeyProp calls this after each parameter, so the import happens when
		/// the last of the four arrives.
		/// </summary>
		protected internal void UpdateDSAPublicKey()
		{
			TElWin32CryptoKey x = this;
			bool HaveCSP;
			TElWin32ProviderInfo Info;
			int I;
			int Len;
			byte[] PubKeyBlob = default(byte[]);
			uint Handle = 0;
			try
			{
				if ((FDSAP != null ? ((Array)FDSAP).Length : 0) > 0 && (FDSAQ != null ? ((Array)FDSAQ).Length : 0) > 0 && (FDSAG != null ? ((Array)FDSAG).Length : 0) > 0 && (FDSAY != null ? ((Array)FDSAY).Length : 0) > 0)
				{
					// The old key, context and owned container are torn down first because the new
					// key goes into a fresh container.
					if (FHandle != 0)
					{
						CryptDestroyKey(FHandle);
						FHandle = 0;
					}
					if (FProv != 0 && FReleaseProv)
						CryptReleaseContext(FProv, 0);
					FProv = 0;
					if (FReleaseContainer && (FContName != null ? FContName.Length : 0) > 0)
						x.DestroyPrivateKeyContainer();
					
					HaveCSP = false;
					Info = null;
					// The first provider supporting 29698 is chosen, skipping providers not marked
					// FIPS compliant when FIPS mode is on; if none qualifies an error is thrown.
					int lastIndex = ((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos.Count - 1;
                    for (I = 0; I <= lastIndex; I++)
					{
						Info = (((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos[I]) as TElWin32ProviderInfo;
						if (((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FFIPSMode && !Info.FFIPSCompliant)
							continue;
						if (Info.IsAlgorithmSupported(29698, 0, 0, ((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FFIPSMode))
						{
							HaveCSP = true;
							break;
						}
					}
					if (!HaveCSP)
						throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", new Object[]{(short)29698}));
					
					Len = 0;
					SetLength(ref PubKeyBlob, 0);
					// Sizing pass: with an empty output the writer only reports the blob length in
					// Len.
					SBMSKeyBlob.__Global.WriteMSDSSPublicKeyBlob(FDSAP, FDSAQ, FDSAG, FDSAY, ref PubKeyBlob, 0, ref Len);
					SetLength(ref PubKeyBlob, Len);
					if (!SBMSKeyBlob.__Global.WriteMSDSSPublicKeyBlob(FDSAP, FDSAQ, FDSAG, FDSAY, ref PubKeyBlob, 0, ref Len))
						throw new EElWin32CryptoProviderError("Invalid key format");
					SetLength(ref PubKeyBlob, Len);
					// The public-key container uses the user-supplied name and lives in memory
					// when the options ask for in-memory public-key containers.
					x.CreatePrivateKeyContainer(Info.FProviderType, Info.FProviderName, FUserContName, ((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FStorePublicKeysInMemoryContainers);
					GCHandle pinHandle;
					uint importResult;
					pinHandle = GCHandle.Alloc(PubKeyBlob, GCHandleType.Pinned);
					try
					{
						importResult = CryptImportKey(FProv, UnsafeAddrOfPinnedArrayElement(pinHandle), (uint)(PubKeyBlob != null ? ((Array)PubKeyBlob).Length : 0), 0, 0, ref Handle);
					}
					finally
					{
						pinHandle.Free();
					}
					if (importResult == 0)
					{
						I = Marshal.GetLastWin32Error();
						throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", new Object[]{I}));
					}
					FHandle = Handle;
					// The key is public only, so both private-key flags are cleared while the new
					// context is marked as owned.
					FReleaseProv = true;
					FImportedPrivateKey = false;
					FGeneratedPrivateKey = false;
				}
			}
			finally
			{
				PubKeyBlob = null;
			}
		}
		
		/// <summary>
		/// Caching depends on the provider's FCacheKeyContexts option and is off for any provider
		/// that is not a TElWin32CryptoProvider.
		/// </summary>
		protected internal bool IsContextCachingEnabled()
		{
			if ((FCryptoProvider) is TElWin32CryptoProvider)
				return ((TElWin32CryptoProviderOptions)(((TElWin32CryptoProvider)FCryptoProvider).Options)).FCacheKeyContexts;
			else
				return false;
		}
		
		/// <summary>
		/// Swaps the base RSA provider for the enhanced one for keys longer than 1024 bits when the
		/// options ask for it; any other provider, or a key of 1024 bits or fewer, comes back
		/// unchanged.
		/// </summary>
		protected internal TElWin32ProviderInfo SubstituteRSAProviderIfNeeded(TElWin32ProviderInfo Info, int KeyBits)
		{
			bool UseEnh;
			int I;
			TElWin32ProviderInfo EnhProv;
			uint PlVer;
			TElWin32ProviderInfo result = Info;
			// Requires all three: more than 1024 bits, either the force or the auto-select option,
			// and the use-enhanced option; 1024 bits exactly keeps the given provider.
			if (!(KeyBits > 1024 && (((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FForceEnhancedCSPForLongKeys || ((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FAutoSelectEnhancedCSP) && ((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FUseEnhancedCSP))
				return result;
			if (!(Info.FProviderType == PROV_RSA_FULL && Info.FProviderName == "Microsoft Base Cryptographic Provider v1.0"))
				return result;
			UseEnh = false;
			// Auto-select takes precedence: with it on, only an OS major version of 6 or higher
			// switches, and the force option is not consulted; for example 2048 bits on major
			// version 10 switches.
			if (((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FAutoSelectEnhancedCSP)
			{
				PlVer = (uint)Environment.OSVersion.Version.Major;
				if (PlVer >= 6)
					UseEnh = true;
			}
			else if (((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FForceEnhancedCSPForLongKeys)
				UseEnh = true;
			
			if (!UseEnh)
				return result;
			
			int lastIndex = ((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos.Count - 1;
            // Takes the first matching enhanced provider in the list; if none is listed, the
            // original Info is returned.
            for (I = 0; I <= lastIndex; I++)
			{
				EnhProv = (((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos[I]) as TElWin32ProviderInfo;
				if (EnhProv.FProviderType == PROV_RSA_FULL && EnhProv.FProviderName == "Microsoft Enhanced Cryptographic Provider v1.0")
				{
					result = EnhProv;
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Generates an RSA key pair: resets the key, picks a provider, creates a container named
		/// after the previous user container name, generates the key there, then exports and
		/// re-imports it so the blob, handle and public values are all filled. The container is
		/// destroyed if any step throws.
		/// </summary>
		protected internal void GenerateRSAKeyPair(int Bits, TElCPParameters Params)
		{
			TElWin32CryptoKey x = this;
			bool HaveCSP;
			TElWin32ProviderInfo Info;
			int I;
			string PrevCN;
			uint Flags;
			uint Handle;
			TElWin32CryptoProviderOptions CPOptions;
			int LastError;
			// The user container name is saved because Reset clears FUserContName.
			PrevCN = FUserContName;
			this.Reset();
			FAlgorithm = 29697;
			HaveCSP = false;
			Info = null;
			int lastIndex = ((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos.Count - 1;
            for (I = 0; I <= lastIndex; I++)
			{
				Info = (((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos[I]) as TElWin32ProviderInfo;
				if (((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FFIPSMode && !Info.FFIPSCompliant)
					continue;
				if (Info.IsAlgorithmSupported(29697, 0, 0, ((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FFIPSMode))
				{
					HaveCSP = true;
					break;
				}
			}
			if (!HaveCSP)
				throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", new Object[]{(short)29697}));
			
			Info = x.SubstituteRSAProviderIfNeeded(Info, Bits);
			
			x.CreatePrivateKeyContainer(Info.FProviderType, Info.FProviderName, PrevCN, false);
			bool succeeded = false;
			try
			{
				// The upper 16 bits of the CryptGenKey flags carry the key size: 2048 bits becomes
				// 0x08000000, combined with CRYPT_EXPORTABLE so the private blob can be read back.
				Flags = unchecked((uint)((Bits & 0xFFFF) << 16)) | CRYPT_EXPORTABLE;
				CPOptions = (TElWin32CryptoProviderOptions)(FCryptoProvider.Options);
				
				Handle = 0;
				if (CryptGenKey(FProv, CALG_RSA_SIGN, Flags, ref Handle) == 0)
				{
					LastError = Marshal.GetLastWin32Error();
					throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", new Object[]{LastError}));
				}
				
				// The freshly generated key is exported into FPrivateKeyBlob, which the next step
				// imports again into the same container.
				x.LoadPrivateKeyFromKey(FProv, Handle, false);
				// Cleared here so the import into the current container, and any failure cleanup,
				// do not release or delete the context that now holds the key.
				FReleaseProv = false;
				FReleaseContainer = false;
				// Re-import into the current container replaces FHandle and sets FRSAM and FRSAE;
				// exportability of the final key follows the GenerateExportablePrivateKeys option.
				x.ImportRSAPrivateKey(FPrivateKeyBlob, 0, FPrivateKeyBlob != null ? ((Array)FPrivateKeyBlob).Length : 0, true, false, CPOptions.FGenerateExportablePrivateKeys);


				FGeneratedPrivateKey = true;
				FRawPublicKey = true;
				if (CPOptions.FGenerateExportablePrivateKeys)
					x.LoadPrivateKeyFromKey(FProv, FHandle, false);
				// The public blob comes straight from the CSP, which is why FRawPublicKey is set
				// before RefreshPublicKeyValues decodes it.
				x.LoadPublicKeyFromKey(FProv, FHandle);
				x.RefreshPublicKeyValues();
				succeeded = true;
			}
			finally
			{
				if (!succeeded)
					x.DestroyPrivateKeyContainer();
			}
		}

		
		/// <summary>
		/// Runs Reset at most once; the flag is set in a finally block so even a failing Reset is
		/// not repeated.
		/// </summary>
		protected internal void SecurityCriticalDispose()
		{
			if (!FSecCriticalDisposed)
			{
				try
				{
					this.Reset();
				}
				finally
				{
					FSecCriticalDisposed = true;
				}
			}
		}
		
		/// <summary>
		/// Applies each stored PIN to the given context, skipping any PIN that is empty.
		/// </summary>
		protected internal void SetProvPINs(uint Prov)
		{
			TElWin32CryptoKey x = this;
			if ((FKeyExchangePIN != null ? ((Array)FKeyExchangePIN).Length : 0) > 0)
				x.SetProvPIN(Prov, PP_KEYEXCHANGE_PIN, FKeyExchangePIN);
			if ((FSignaturePIN != null ? ((Array)FSignaturePIN).Length : 0) > 0)
				x.SetProvPIN(Prov, PP_SIGNATURE_PIN, FSignaturePIN);
		}
		
		protected override bool GetIsPublic()
		{
			return true;
		}
		
		/// <summary>
		/// For a certificate key, reports whether the certificate carries a readable key-provider
		/// property; otherwise only a key this object imported or generated into a named container
		/// counts as secret.
		/// </summary>
		protected override bool GetIsSecret()
		{
			TElWin32CryptoKey x = this;
			uint Key = default(uint);
			uint Prov;
			bool keyFound;
			bool result;
			if (FCertContext != IntPtr.Zero)
			{
				Prov = 0;
				
				// Acquire and verify the context. If we can obtain context and destroy key we're assuming that private key exists.
				if (x.AcquireCertificateContext(ref Prov, true))
				{
					// A presence-only acquire never opens a context, so Prov stays 0 and the else
					// branch below answers true; the key lookup runs only if a context came back.
					if (Prov != 0)
					{
						try
						{
							if ((CryptGetUserKey(Prov, AT_SIGNATURE, ref Key)) != 0 || (CryptGetUserKey(Prov, AT_KEYEXCHANGE, ref Key)) != 0)
								keyFound = true;
							else
								keyFound = false;
							result = keyFound;
							if (result)
								CryptDestroyKey(Key);
						}
						finally
						{
							CryptReleaseContext(Prov, 0);
						}
					}
					else
						result = true;
				}
				else
					result = false;
			}
			else if (FHandle != 0 && (FContName != null ? FContName.Length : 0) > 0)
				result = FImportedPrivateKey || FGeneratedPrivateKey;
			else
				result = false;
			return result;
		}
		
		/// <summary>
		/// A cached private blob proves exportability at once; otherwise the certificate path only
		/// checks that the key-provider property exists and reports that.
		/// </summary>
		protected override bool GetIsExportable()
		{
			TElWin32CryptoKey x = this;
			if ((FPrivateKeyBlob != null ? ((Array)FPrivateKeyBlob).Length : 0) > 0)
				return true;
			else
				return x.LoadPrivateKeyFromWin32(true);
		}
		
		protected override bool GetIsPersistent()
		{
			return true;
		}
		
		protected override bool GetIsValid()
		{
			return true;
		}
		
		/// <summary>
		/// Returns the key size in bits, taken from the CSP key length, from the value length, from
		/// the stored public parameters, or from the certificate's key, in that order of cases;
		/// returns 0 when none applies.
		/// </summary>
		protected override int GetBits()
		{
			TElWin32CryptoKey x = this;
			uint Key = default(uint);
			uint Prov = default(uint);
			uint ErrCode;
			int bitLen;
			uint dataLen;
			byte[] dataBuf = default(byte[]);
			GCHandle pinHandle;
			try
			{
				bitLen = 0;
				Prov = 0;
				ErrCode = 0;
				if (IsSymmetricKeyAlgorithm(FAlgorithm))
				{
					// Context is stored within object
					if (FHandle != 0)
					{
						dataLen = unchecked((uint)(sizeof(int)));
						Key = 0;
						SetLength(ref dataBuf, sizeof(int));
						FillChar(dataBuf, sizeof(int), (byte)0, 0);
						pinHandle = GCHandle.Alloc(dataBuf, GCHandleType.Pinned);
						try
						{
							if (CryptGetKeyParam(FHandle, KP_KEYLEN, UnsafeAddrOfPinnedArrayElement(pinHandle), ref dataLen, 0) != 0)
							{
								// KP_KEYLEN comes back as a little-endian 32-bit value; bytes 0,
								// 1, 0, 0 give 256 and bytes 0, 8, 0, 0 give 2048.
								bitLen = dataBuf[0] | dataBuf[1] << 8 | dataBuf[2] << 16 | dataBuf[3] << 24;
							}
							else
							{
								// Falls back to the raw value length: a 16-byte value gives 128
								// bits.
								bitLen = (FValue != null ? ((Array)FValue).Length : 0) * 8;
							}
						}
						finally
						{
							pinHandle.Free();
						}
					}
					else
					{
						bitLen = (FValue != null ? ((Array)FValue).Length : 0) * 8;
					}
				}
				else
				{
					if ((FPublicKeyBlob != null ? ((Array)FPublicKeyBlob).Length : 0) > 0)
					{
						if (FAlgorithm == 29697)
						{
							// Modulus byte length times eight: a 256-byte modulus gives 2048;
							// because TrimParams strips leading bytes this counts whole bytes, not
							// exact bits.
							bitLen = (FRSAM != null ? ((Array)FRSAM).Length : 0) << 3;
						}
						else if (FAlgorithm == 29698)
						{
							// DSA size is taken from the byte length of P in the same way; a
							// 128-byte P gives 1024.
							bitLen = (FDSAP != null ? ((Array)FDSAP).Length : 0) << 3;
						}
					}
					else
					{
						if (((FContName != null ? FContName.Length : 0) > 0 && FHandle != 0))
						{
							dataLen = unchecked((uint)(sizeof(int)));
							Key = 0;
							SetLength(ref dataBuf, sizeof(int));
							FillChar(dataBuf, sizeof(int), (byte)0, 0);
							pinHandle = GCHandle.Alloc(dataBuf, GCHandleType.Pinned);
							try
							{
								ErrCode = CryptGetKeyParam(FHandle, KP_KEYLEN, UnsafeAddrOfPinnedArrayElement(pinHandle), ref dataLen, 0);
							}
							finally
							{
								pinHandle.Free();
							}
							// The buffer was zeroed beforehand, so a failed CryptGetKeyParam
							// yields 0 bits here.
							bitLen = dataBuf[0] | dataBuf[1] << 8 | dataBuf[2] << 16 | dataBuf[3] << 24;
						}
						else
						{
							// Certificate path: ErrCode is reused only as the key spec output of
							// ObtainCertificateContext.
							if (x.ObtainCertificateContext(ref Prov, ref ErrCode, false, x.IsContextCachingEnabled()))
							{
								try
								{
									// Signature key first, then key exchange; the first one that
									// opens is measured and then destroyed.
									if ((CryptGetUserKey(Prov, AT_SIGNATURE, ref Key)) != 0 || (CryptGetUserKey(Prov, AT_KEYEXCHANGE, ref Key)) != 0)
									{
										dataLen = unchecked((uint)(sizeof(int)));
										SetLength(ref dataBuf, sizeof(int));
										FillChar(dataBuf, sizeof(int), (byte)0, 0);
										pinHandle = GCHandle.Alloc(dataBuf, GCHandleType.Pinned);
										try
										{
											CryptGetKeyParam(Key, KP_KEYLEN, UnsafeAddrOfPinnedArrayElement(pinHandle), ref dataLen, 0);
										}
										finally
										{
											pinHandle.Free();
										}
										bitLen = dataBuf[0] | dataBuf[1] << 8 | dataBuf[2] << 16 | dataBuf[3] << 24;
										CryptDestroyKey(Key);
									}
									
								}
								finally
								{
									if (Prov != 0) CryptReleaseContext(Prov, 0);
 
								}
							}
						}
					}
				}
			}
			finally
			{
				dataBuf = null;
			}
			return bitLen;
		}
		
		protected override int GetAlgorithm()
		{
			return FAlgorithm;
		}
		
		protected override TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}
		
		protected override int GetMode()
		{
			throw new EElWin32CryptoProviderError("Feature not available");
		}
		
		protected override void SetMode(int Value)
		{
			throw new EElWin32CryptoProviderError("Feature not available");
		}
		
		protected override byte[] GetIV()
		{
			return FIV;
		}
		
		/// <summary>
		/// The IV is pushed to an existing CSP key only when it is at least 8 bytes long; it is
		/// stored in FIV in every case.
		/// </summary>
		protected override void SetIV(byte[] Value)
		{
			GCHandle pinHandle;
			if (FHandle != 0 && (Value != null ? ((Array)Value).Length : 0) >= 8)
			{
				pinHandle = GCHandle.Alloc(Value, GCHandleType.Pinned);
				try
				{
					CryptSetKeyParam(FHandle, __Global.KP_IV, UnsafeAddrOfPinnedArrayElement(pinHandle), 0);
				}
				finally
				{
					pinHandle.Free();
				}
			}
			FIV = CloneArray(Value);
		}
		
		protected override byte[] GetValue()
		{
			return FValue;
		}
		
		protected override void SetValue(byte[] Value)
		{
			FValue = CloneArray(Value);
		}

		
		/// <summary>
		/// Copies the PIN into a buffer one byte longer and ends it with a zero byte, so a 4-byte
		/// PIN becomes a 5-byte terminated string for CryptSetProvParam.
		/// </summary>
		protected void SetProvPIN(uint Prov, uint PinParamConst, byte[] Value)
		{
			byte[] pin = default(byte[]);
			GCHandle pinHandle;
			SetLength(ref pin, (Value != null ? ((Array)Value).Length : 0) + 1);
			Move(Value, 0, pin, 0, (Value != null ? ((Array)Value).Length : 0));
			// Set null trailing char
			pin[(pin != null ? ((Array)pin).Length : 0) - 1] = 0;
			pinHandle = GCHandle.Alloc(pin, GCHandleType.Pinned);
			try
			{
				CryptSetProvParam(Prov, PinParamConst, UnsafeAddrOfPinnedArrayElement(pinHandle), 0);
			}
			finally
			{
				pinHandle.Free();
			}
		}
		
		/// <summary>
		/// Disposal runs the Reset-based cleanup once unless the base class asks to skip it, and
		/// the base disposal runs even if that cleanup throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			TElWin32CryptoKey x = this;
			if (Disposing)
			{
				try
				{
					if (!FSkipSecCriticalDispose && !FSecCriticalDisposed)
						x.SecurityCriticalDispose();
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		public TElWin32CryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			FCertContext = IntPtr.Zero;
			FHandle = 0;
			FProv = 0;
			// Starts as owner of its context, so any context obtained before another path clears
			// the flag will be released.
			FReleaseProv = true;
			FReleaseContainer = false;
			FCachedProv = 0;
			FCachedAESProv = 0;
			FCachedKeySpec = 0;
			FSecCriticalDisposed = false;
			this.Reset();
		}
		
		/// <summary>
		/// Frees the certificate context, destroys the key before releasing the contexts it belongs
		/// to, releases cached contexts, deletes an owned container, and clears every blob, name,
		/// PIN and flag.
		/// </summary>
		public override void Reset()
		{
			TElWin32CryptoKey x = this;
			if (FCertContext != IntPtr.Zero)
			{
				CertFreeCertificateContext(FCertContext);
				FCertContext = IntPtr.Zero;
			}
			if (FHandle != 0)
			{
				CryptDestroyKey(FHandle);
				FHandle = 0;
			}
			if (FProv != 0)
			{
				if (FReleaseProv)
					CryptReleaseContext(FProv, 0);
				FProv = 0;
			}
			if (FCachedProv != 0)
			{
				CryptReleaseContext(FCachedProv, 0);
				FCachedProv = 0;
			}
			if (FCachedAESProv != 0)
			{
				CryptReleaseContext(FCachedAESProv, 0);
				FCachedAESProv = 0;
			}
			FCachedKeySpec = 0;
			// FProv has already been released and zeroed above, so DestroyPrivateKeyContainer here
			// only deletes the container.
			if (FReleaseContainer && (FContName != null ? FContName.Length : 0) > 0)
				x.DestroyPrivateKeyContainer();
			FContName = "";
			FUserContName = "";
			SetLength(ref FPrivateKeyBlob, 0);
			SetLength(ref FPublicKeyBlob, 0);
			FRawPublicKey = false;
			FAlgorithm = 32767;
			FCertContext = IntPtr.Zero;
			FHandle = 0;
			FProv = 0;
			FImportedPrivateKey = false;
			FGeneratedPrivateKey = false;
			FDoPersistentiate = false;
			SetLength(ref FKeyExchangePIN, 0);
			SetLength(ref FSignaturePIN, 0);
		}
		
		/// <summary>
		/// Symmetric keys get Bits/8 random bytes with the algorithm kept across Reset (128 bits
		/// gives 16 bytes, 129 also 16); the RSA value goes to GenerateRSAKeyPair and anything else
		/// throws.
		/// </summary>
		public override void Generate(int Bits, [DefaultParameterValue(null)] TElCPParameters Params, [DefaultParameterValue(null)] TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] Object ProgressData)
		{
			TElWin32CryptoKey x = this;
			int algo = default(int);
			if (IsSymmetricKeyAlgorithm(FAlgorithm))
			{
				algo = FAlgorithm;
				x.Reset();
				FAlgorithm = algo;
				SetLength(ref FValue, Bits >> 3);
				SBRndGenerate(FValue, 0, (FValue != null ? ((Array)FValue).Length : 0));
			}
			else if (FAlgorithm == 29697)
				x.GenerateRSAKeyPair(Bits, Params);

			else
				throw new EElWin32CryptoProviderError("Feature not available");
		}
		
		public override void ChangeAlgorithm(int Algorithm)
		{
			throw new EElWin32CryptoProviderError("Feature not available");
		}
		
		/// <summary>
		/// Stores the public blob, tears down any previous key, context and owned container,
		/// imports RSA keys into a CSP container, then decodes the public values from the stored
		/// blob.
		/// </summary>
		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] TElCPParameters Params)
		{
			TElWin32CryptoKey x = this;
			SetLength(ref FPublicKeyBlob, Size);
			Move(Buffer, StartIndex, FPublicKeyBlob, 0, FPublicKeyBlob != null ? ((Array)FPublicKeyBlob).Length : 0);
			if (FHandle != 0)
			{
				CryptDestroyKey(FHandle);
				FHandle = 0;
			}
			if (FProv != 0 && FReleaseProv)
				CryptReleaseContext(FProv, 0);
			FProv = 0;
			if (FReleaseContainer && (FContName != null ? FContName.Length : 0) > 0)
				x.DestroyPrivateKeyContainer();
			FImportedPrivateKey = false;
			FGeneratedPrivateKey = false;
			if (FAlgorithm == 29697)
				x.ImportRSAPublicKey(Buffer, StartIndex, Size);
			x.RefreshPublicKeyValues();
		}
		
		/// <summary>
		/// Symmetric blobs are unpacked into algorithm, value and IV; asymmetric blobs are stored
		/// as the private blob and imported into a fresh container by the RSA or DSA importer.
		/// </summary>
		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] TElCPParameters Params)
		{
			TElWin32CryptoKey x = this;
			int AlgID = default(int);
			byte[] V = default(byte[]);
			byte[] I = default(byte[]);
			try
			{
				if (IsSymmetricKeyAlgorithm(FAlgorithm))
				{
					x.InternalImportPublic(Buffer, StartIndex, Size, ref AlgID, ref V, ref I);
					FAlgorithm = AlgID;
					// Value is set before the IV so that SetIV still sees the key handle state it
					// expects; no CSP key is built here.
					SetValue(V);
					SetIV(I);
				}
				else
				{
					SetLength(ref FPrivateKeyBlob, Size);
					Move(Buffer, StartIndex, FPrivateKeyBlob, 0, FPrivateKeyBlob != null ? ((Array)FPrivateKeyBlob).Length : 0);
					if (FHandle != 0)
					{
						CryptDestroyKey(FHandle);
						FHandle = 0;
					}
					if (FProv != 0 && FReleaseProv)
						CryptReleaseContext(FProv, 0);
					FProv = 0;
					if (FReleaseContainer && (FContName != null ? FContName.Length : 0) > 0)
						x.DestroyPrivateKeyContainer();
					if (FAlgorithm == 29697)
						x.ImportRSAPrivateKey(Buffer, StartIndex, Size, false, false, false);

					else if (FAlgorithm == 29698)
						x.ImportDSAPrivateKey(Buffer, StartIndex, Size);

					FImportedPrivateKey = true;
				}
			}
			finally
			{
				V = null;
				I = null;
			}
		}
		
		/// <summary>
		/// Size protocol: Size 0 or a null buffer only reports the needed length; enough room
		/// copies and sets Size; less throws. With a 270-byte blob, Size 0 gives 270, Size 300
		/// copies 270 bytes, and Size 100 throws.
		/// </summary>
		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] TElCPParameters Params)
		{
			TElWin32CryptoKey x = this;
			// Symmetric keys are serialised from the algorithm, value and IV instead of a stored
			// blob.
			if (IsSymmetricKeyAlgorithm(FAlgorithm))
				x.InternalExportPublic(FAlgorithm, FValue, FIV, ref Buffer, StartIndex, ref Size);
			else if (Size == 0 || Buffer == null)
				Size = FPublicKeyBlob != null ? ((Array)FPublicKeyBlob).Length : 0;
			else if (Size >= (FPublicKeyBlob != null ? ((Array)FPublicKeyBlob).Length : 0))
			{
				Size = FPublicKeyBlob != null ? ((Array)FPublicKeyBlob).Length : 0;
				Move(FPublicKeyBlob, 0, Buffer, StartIndex, Size);
			}
			else
				throw new EElWin32CryptoProviderError("Buffer too small");
		}
		
		/// <summary>
		/// Non-exportable keys report Size 0; otherwise the private blob is loaded from the
		/// certificate if not yet cached and then follows the same size protocol as ExportPublic.
		/// </summary>
		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] TElCPParameters Params)
		{
			TElWin32CryptoKey x = this;
			if (x.IsExportable)
			{
				if ((FPrivateKeyBlob != null ? ((Array)FPrivateKeyBlob).Length : 0) == 0)
					x.LoadPrivateKeyFromWin32(false);
				if (Size == 0 || Buffer == null)
					Size = FPrivateKeyBlob != null ? ((Array)FPrivateKeyBlob).Length : 0;
				else if (Size >= (FPrivateKeyBlob != null ? ((Array)FPrivateKeyBlob).Length : 0))
				{
					Size = FPrivateKeyBlob != null ? ((Array)FPrivateKeyBlob).Length : 0;
					Move(FPrivateKeyBlob, 0, Buffer, StartIndex, Size);
				}
				else
					throw new EElWin32CryptoProviderError("Buffer too small");
			}
			else
				Size = 0;
		}
		/// <summary>
		/// Decodes an RSA private key, converts it to a Microsoft key blob and imports it;
		/// IntoCurrentContainer reuses FProv, otherwise a new container is created on the first
		/// suitable provider, and Prot and Exportable become import flags.
		/// </summary>
		public void ImportRSAPrivateKey(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(false)] bool IntoCurrentContainer, [DefaultParameterValue(false)] bool Prot, [DefaultParameterValue(false)] bool Exportable)
		{
			TElWin32CryptoKey x = this;
			byte[] M = default(byte[]);
			byte[] E = default(byte[]);
			byte[] D = default(byte[]);
			byte[] P = default(byte[]);
			byte[] Q = default(byte[]);
			byte[] DP = default(byte[]);
			byte[] DQ = default(byte[]);
			byte[] IQ = default(byte[]);
			int tagLenE = 0;
			int tagLenD = 0;
			int tagLenP = 0;
			int tagLenQ = 0;
			int tagLenDP = 0;
			int tagLenDQ = 0;
			int tagLenIQ = 0;
			int valueLen;
			int tempklen;
			bool haveSSL;
			int I;
			int keyLen;
			TElWin32ProviderInfo Info;
			byte[] NewBlob = default(byte[]);
			uint dwFlags;
			uint Handle1 = 0;
			try
			{
				tempklen = 0;
				// Sizing pass: the decoder fills only the eight lengths, which size the arrays for
				// the real pass.
				SBRSA.__Global.DecodePrivateKey(CloneBuffer(Buffer, StartIndex, Size), ref M, ref tempklen, ref E, ref tagLenE, ref D, ref tagLenD, ref P, ref tagLenP, ref Q, ref tagLenQ, ref DP, ref tagLenDP, ref DQ, ref tagLenDQ, ref IQ, ref tagLenIQ);
				SetLength(ref M, tempklen);
				SetLength(ref E, tagLenE);
				SetLength(ref D, tagLenD);
				SetLength(ref P, tagLenP);
				SetLength(ref Q, tagLenQ);
				SetLength(ref DP, tagLenDP);
				SetLength(ref DQ, tagLenDQ);
				SetLength(ref IQ, tagLenIQ);
				if (SBRSA.__Global.DecodePrivateKey(CloneBuffer(Buffer, StartIndex, Size), ref M, ref tempklen, ref E, ref tagLenE, ref D, ref tagLenD, ref P, ref tagLenP, ref Q, ref tagLenQ, ref DP, ref tagLenDP, ref DQ, ref tagLenDQ, ref IQ, ref tagLenIQ))
				{
					// Get the key length in bits.
					SetLength(ref M, tempklen);
					SetLength(ref E, tagLenE);
					// Bit count of the modulus drives provider substitution, so a 2048-bit modulus
					// can move the key to the enhanced provider.
					valueLen = BufferBitCount(M, 0, M != null ? ((Array)M).Length : 0);
					if (!IntoCurrentContainer)
					{
						haveSSL = false;
						Info = null;
						int lastIndex = ((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos.Count - 1;
                        for (I = 0; I <= lastIndex; I++)
						{
							Info = (((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos[I]) as TElWin32ProviderInfo;
							if (((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FFIPSMode && !Info.FFIPSCompliant)
								continue;
							if (Info.IsAlgorithmSupported(29697, 0, 0, ((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FFIPSMode))
							{
								haveSSL = true;
								break;
							}
						}
						if (!haveSSL)
							throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", new Object[]{(short)29697}));
						
						Info = x.SubstituteRSAProviderIfNeeded(Info, valueLen);

						// An empty container name makes CreatePrivateKeyContainer choose a random
						// one.
						x.CreatePrivateKeyContainer(Info.FProviderType, Info.FProviderName, "", false);
					}
					keyLen = 0;
					SetLength(ref NewBlob, 0);
					// Sizing pass: the writer only reports the blob length in keyLen.
					SBMSKeyBlob.__Global.WriteMSKeyBlob(CloneBuffer(Buffer, StartIndex, Size), ref NewBlob, ref keyLen, 1);
					SetLength(ref NewBlob, keyLen);
					if (!SBMSKeyBlob.__Global.WriteMSKeyBlob(CloneBuffer(Buffer, StartIndex, Size), ref NewBlob, ref keyLen, 1))
						throw new EElWin32CryptoProviderError("Invalid key format");
					SetLength(ref NewBlob, keyLen);
					dwFlags = 0;
					if (Exportable)
						dwFlags = dwFlags | CRYPT_EXPORTABLE;
					if (Prot)
						dwFlags = dwFlags | CRYPT_USER_PROTECTED;
					GCHandle pinHandle;
					uint importResult;
					pinHandle = GCHandle.Alloc(NewBlob, GCHandleType.Pinned);
					try
					{
						importResult = CryptImportKey(FProv, UnsafeAddrOfPinnedArrayElement(pinHandle), (uint)(NewBlob != null ? ((Array)NewBlob).Length : 0), 0, dwFlags, ref Handle1);
					}
					finally
					{
						pinHandle.Free();
					}
					if (importResult == 0)
					{
						I = Marshal.GetLastWin32Error();
						throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", new Object[]{I}));
					}
					FHandle = Handle1;
					// A reused container keeps its existing ownership flag; only a container
					// created here is marked as owned.
					if (!IntoCurrentContainer)
						FReleaseProv = true;
					FRSAM = M;
					FRSAE = E;
					
				}
				else
				{
					throw new EElWin32CryptoProviderError("Invalid key format");
				}
			}
			finally
			{
				NewBlob = null;
				M = null;
				E = null;
				D = null;
				P = null;
				Q = null;
				DP = null;
				DQ = null;
				IQ = null;
			}
		}
		
		/// <summary>
		/// Decodes a DSA private key, finds a provider supporting 29698, creates a container with a
		/// random name, imports the converted Microsoft blob and keeps P, Q, G and Y; the private
		/// value itself is not stored in a field.
		/// </summary>
		public void ImportDSAPrivateKey(byte[] Buffer, int StartIndex, int Size)
		{
			TElWin32CryptoKey x = this;
			byte[] P = default(byte[]);
			byte[] Q = default(byte[]);
			byte[] G = default(byte[]);
			byte[] Y = default(byte[]);
			byte[] X = default(byte[]);
			int tagLenP;
			int tagLenQ = 0;
			int tagLenG = 0;
			int tagLenY = 0;
			int tagLenX = 0;
			bool haveDSA;
			int I;
			TElWin32ProviderInfo Info;
			byte[] NewBlob = default(byte[]);
			int keyLen;
			uint Handle1 = 0;
			try
			{
				tagLenP = 0;
				// Sizing pass: the lengths returned here size the five arrays for the real decode.
				SBDSA.__Global.DecodePrivateKey(CloneBuffer(Buffer, StartIndex, Size), P, ref tagLenP, ref Q, ref tagLenQ, ref G, ref tagLenG, ref Y, ref tagLenY, ref X, ref tagLenX);
				SetLength(ref P, tagLenP);
				SetLength(ref Q, tagLenQ);
				SetLength(ref G, tagLenG);
				SetLength(ref Y, tagLenY);
				SetLength(ref X, tagLenX);
				
				if (!SBDSA.__Global.DecodePrivateKey(CloneBuffer(Buffer, StartIndex, Size), P, ref tagLenP, ref Q, ref tagLenQ, ref G, ref tagLenG, ref Y, ref tagLenY, ref X, ref tagLenX))
				{
					throw new EElWin32CryptoProviderError("Invalid key format");
				}
				
				SetLength(ref P, tagLenP);
				SetLength(ref Q, tagLenQ);
				SetLength(ref G, tagLenG);
				SetLength(ref Y, tagLenY);
				SetLength(ref X, tagLenX);
				
				haveDSA = false;
				Info = null;
				int lastIndex = ((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos.Count - 1;
                for (I = 0; I <= lastIndex; I++)
				{
					Info = (((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos[I]) as TElWin32ProviderInfo;
					if (((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FFIPSMode && !Info.FFIPSCompliant)
						continue;
					if (Info.IsAlgorithmSupported(29698, 0, 0, ((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FFIPSMode))
					{
						haveDSA = true;
						break;
					}
				}
				if (!haveDSA)
					throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", new Object[]{(short)29698}));
				x.CreatePrivateKeyContainer(Info.FProviderType, Info.FProviderName, "", false);


				keyLen = 0;
				SetLength(ref NewBlob, 0);
				// Format selector 2 is used for the DSA blob where the RSA importer passes 1.
				SBMSKeyBlob.__Global.WriteMSKeyBlob(CloneBuffer(Buffer, StartIndex, Size), ref NewBlob, ref keyLen, 2);
				SetLength(ref NewBlob, keyLen);
				if (!SBMSKeyBlob.__Global.WriteMSKeyBlob(CloneBuffer(Buffer, StartIndex, Size), ref NewBlob, ref keyLen, 2))
				{
					throw new EElWin32CryptoProviderError("Invalid key format");
				}
				SetLength(ref NewBlob, keyLen);

				GCHandle pinHandle;
				uint importResult;
				pinHandle = GCHandle.Alloc(NewBlob, GCHandleType.Pinned);
				try
				{
					importResult = CryptImportKey(FProv, UnsafeAddrOfPinnedArrayElement(pinHandle), (uint)(NewBlob != null ? ((Array)NewBlob).Length : 0), 0, 0, ref Handle1);
				}
				finally
				{
					pinHandle.Free();
				}
				if (importResult == 0)
				{
					I = Marshal.GetLastWin32Error();
					throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", new Object[]{I}));
				}
				FHandle = Handle1;
				FReleaseProv = true;
				
				FDSAP = P;
				FDSAQ = Q;
				FDSAG = G;
				FDSAY = Y;
			}
			finally
			{
				NewBlob = null;
				P = null;
				Q = null;
				G = null;
				Y = null;
				X = null;
			}
		}
		
		/// <summary>
		/// Imports an RSA public key in either encoding: if the input decodes in the raw form it is
		/// used as is, otherwise it is decoded in the other form and re-encoded as raw, and the raw
		/// form is then turned into a Microsoft public blob and imported.
		/// </summary>
		public void ImportRSAPublicKey(byte[] Buffer, int StartIndex, int Size)
		{
			TElWin32CryptoKey x = this;
			byte[] M = default(byte[]);
			byte[] E = default(byte[]);
			int tagLenM;
			int tagLenE;
			bool haveSSL;
			int I;
			int keyLen;
			TElWin32ProviderInfo Info;
			byte[] NewBlob = default(byte[]);
			uint Handle1 = 0;
			byte[] oidBuf = null;
			try
			{
				tagLenM = 0;
				tagLenE = 0;
				SBRSA.__Global.DecodePublicKey(CloneBuffer(Buffer, StartIndex, Size), ref M, ref tagLenM, ref E, ref tagLenE, ref oidBuf, true);
				SetLength(ref M, tagLenM);
				SetLength(ref E, tagLenE);
				byte[] temp = null;
				if (SBRSA.__Global.DecodePublicKey(CloneBuffer(Buffer, StartIndex, Size), ref M, ref tagLenM, ref E, ref tagLenE, ref oidBuf, true))
					temp = CloneBuffer(Buffer, StartIndex, Size);
				else
				{
					tagLenM = 0;
					tagLenE = 0;
					SBRSA.__Global.DecodePublicKey(CloneBuffer(Buffer, StartIndex, Size), ref M, ref tagLenM, ref E, ref tagLenE, ref oidBuf, false);
					SetLength(ref M, tagLenM);
					SetLength(ref E, tagLenE);
					
					if (!SBRSA.__Global.DecodePublicKey(CloneBuffer(Buffer, StartIndex, Size), ref M, ref tagLenM, ref E, ref tagLenE, ref oidBuf, false))
					{
						throw new EElWin32CryptoProviderError("Invalid key format");
					}
					
					SetLength(ref M, tagLenM);
					SetLength(ref E, tagLenE);
					keyLen = 0;
					// Sizing pass of the encoder: only keyLen is filled, with an empty buffer as
					// the third argument.
					SBRSA.__Global.EncodePublicKey(M, E, EmptyBuffer, ref temp, ref keyLen, true);
					SetLength(ref temp, keyLen);
					
					SBRSA.__Global.EncodePublicKey(M, E, EmptyBuffer, ref temp, ref keyLen, true);
					
					SetLength(ref temp, keyLen);
				}
				
				
				SetLength(ref M, tagLenM);
				SetLength(ref E, tagLenE);
				int bit_cnt = BufferBitCount(M, 0, M != null ? ((Array)M).Length : 0);
				
				haveSSL = false;
				Info = null;
				int lastIndex = ((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos.Count - 1;
                for (I = 0; I <= lastIndex; I++)
				{
					Info = (((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos[I]) as TElWin32ProviderInfo;
					if (((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FFIPSMode && !Info.FFIPSCompliant)
						continue;
					if (Info.IsAlgorithmSupported(29697, 0, 0, ((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FFIPSMode))
					{
						haveSSL = true;
						break;
					}
				}
				if (!haveSSL)
					throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", new Object[]{(short)29697}));
				
				Info = x.SubstituteRSAProviderIfNeeded(Info, bit_cnt);

				
				keyLen = 0;
				SetLength(ref NewBlob, 0);
				SBMSKeyBlob.__Global.WriteMSPublicKeyBlob(temp, 0, (temp != null ? ((Array)temp).Length : 0), ref NewBlob, 0, ref keyLen, 1);
				SetLength(ref NewBlob, keyLen);
				if (!SBMSKeyBlob.__Global.WriteMSPublicKeyBlob(temp, 0, (temp != null ? ((Array)temp).Length : 0), ref NewBlob, 0, ref keyLen, 1))
				{
					throw new EElWin32CryptoProviderError("Invalid key format");
				}
				SetLength(ref NewBlob, keyLen);
				// Same container rules as UpdateDSAPublicKey: user-supplied name, and in memory
				// when the public-key option is on.
				x.CreatePrivateKeyContainer(Info.FProviderType, Info.FProviderName, FUserContName, ((TElWin32CryptoProviderOptions)FCryptoProvider.Options).FStorePublicKeysInMemoryContainers);
				GCHandle pinHandle;
				uint importResult;
				pinHandle = GCHandle.Alloc(NewBlob, GCHandleType.Pinned);
				try
				{
					importResult = CryptImportKey(FProv, UnsafeAddrOfPinnedArrayElement(pinHandle), (uint)(NewBlob != null ? ((Array)NewBlob).Length : 0), 0, 0, ref Handle1);
				}
				finally
				{
					pinHandle.Free();
				}
				if (importResult == 0)
				{
					I = Marshal.GetLastWin32Error();
					throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", new Object[]{I}));
				}
				FHandle = Handle1;
				FReleaseProv = true;
				FRSAM = M;
				FRSAE = E;
			}
			finally
			{
				NewBlob = null;
				M = null;
				E = null;
			}
		}
		
		/// <summary>
		/// Makes a new key through the provider and shares all blob and parameter arrays by
		/// reference, duplicates the certificate context and key handle, and adds references to
		/// every context it shares.
		/// </summary>
		public override TElCustomCryptoKey Clone([DefaultParameterValue(null)] TElCPParameters Params)
		{
			TElWin32CryptoKey x = this;
			IntPtr CertContext;
			TElWin32CryptoKey result;
			uint Handle = 0;
			TElCustomCryptoKey o = x.CryptoProvider.CreateKey(FAlgorithm, 0, Params);
			result = o as TElWin32CryptoKey;
			result.FPrivateKeyBlob = FPrivateKeyBlob;
			result.FPublicKeyBlob = FPublicKeyBlob;
			result.FRawPublicKey = FRawPublicKey;
			result.FRSAM = FRSAM;
			result.FRSAE = FRSAE;
			result.FDSAP = FDSAP;
			result.FDSAQ = FDSAQ;
			result.FDSAG = FDSAG;
			result.FDSAY = FDSAY;
			if (FCertContext != IntPtr.Zero)
			{
				CertContext = CertDuplicateCertificateContext(FCertContext);
				// The duplicate is handed over through SetKeyProp, which stores the pointer in the
				// new key so its Reset frees it.
				o.SetKeyProp((byte[])SB_KEYPROP_WIN32_CERTCONTEXT, GetBufferFromPointer(CertContext));
			}
			if (FHandle != 0)
			{
				CryptDuplicateKey(FHandle, IntPtr.Zero, 0, ref Handle);
				result.FHandle = Handle;
			}
			if (FProv != 0)
			{
				result.FProv = FProv;
				result.FReleaseProv = FReleaseProv;
				// A context the original does not own is shared without a reference, and the clone
				// copies FReleaseProv false so it never releases it either.
				if (FReleaseProv)
					CryptContextAddRef(FProv, IntPtr.Zero, 0);
			}
			if (FCachedProv != 0)
			{
				result.FCachedProv = FCachedProv;
				CryptContextAddRef(FCachedProv, IntPtr.Zero, 0);
				result.FCachedKeySpec = FCachedKeySpec;
			}
			if (FCachedAESProv != 0)
			{
				result.FCachedAESProv = FCachedAESProv;
				CryptContextAddRef(FCachedAESProv, IntPtr.Zero, 0);
			}
			result.FValue = CloneArray(FValue);
			result.FIV = CloneArray(FIV);
			result.FProvType = FProvType;
			result.FProvName = FProvName;
			result.FContName = FContName;
			// Only the original deletes the container; the clone just forgets the name on Reset.
			result.FReleaseContainer = false;
			result.FImportedPrivateKey = FImportedPrivateKey;
			result.FGeneratedPrivateKey = FGeneratedPrivateKey;
			result.FDoPersistentiate = FDoPersistentiate;
			result.FKeyExchangePIN = FKeyExchangePIN;
			result.FSignaturePIN = FSignaturePIN;
			return o;
		}
		
		/// <summary>
		/// Public clones are full clones, so they carry the private blob and handles too.
		/// </summary>
		public override TElCustomCryptoKey ClonePublic([DefaultParameterValue(null)] TElCPParameters Params)
		{
			return Clone(Params);
		}
		
		public override void ClearPublic()
		{
			this.Reset();
		}
		
		/// <summary>
		/// Drops only the key handle and private blob; public values, contexts and the container
		/// stay.
		/// </summary>
		public override void ClearSecret()
		{
			if (FHandle != 0)
			{
				CryptDestroyKey(FHandle);
				FHandle = 0;
			}
			SetLength(ref FPrivateKeyBlob, 0);
		}

		
		/// <summary>
		/// Answers a property by comparing its identifier against each known key property in turn;
		/// unknown identifiers and unavailable values return Default.
		/// </summary>
		public override byte[] GetKeyProp(byte[] PropID, [DefaultParameterValue(null)] byte[] Default)
		{
			TElWin32CryptoKey x = this;
			TBufferTypeConst kfmtPKCS1 = (TBufferTypeConst)"pkcs#1";
			int bufLen;
			int tag1Len;
			int tag2Len;
			byte[] buf1 = default(byte[]);
			byte[] buf2 = default(byte[]);
			byte[] outBuf = default(byte[]);
			byte[] result;
			if (CompareContent(PropID, SB_KEYPROP_WIN32_CERTCONTEXT))
				result = GetBufferFromPointer(FCertContext);
			else if (CompareContent(PropID, SB_KEYPROP_WIN32_CONTAINERNAME))
			{
				// The name actually opened wins over the requested one; with neither set, Default
				// is returned.
				if ((FContName != null ? FContName.Length : 0) > 0)
					result = BytesOfString(FContName);
				else if ((FUserContName != null ? FUserContName.Length : 0) > 0)
					result = BytesOfString(FUserContName);
				else
					result = Default;
			}
			else if (CompareContent(PropID, SB_KEYPROP_WIN32_KEYEXCHANGEPIN))
				result = FKeyExchangePIN;
			else if (CompareContent(PropID, SB_KEYPROP_WIN32_SIGNATUREPIN))
				result = FSignaturePIN;
			else if (CompareContent(PropID, SB_KEYPROP_RSA_RAWKEY))
				result = GetBufferFromBool(FRawPublicKey);
			else if (CompareContent(PropID, SB_KEYPROP_RSA_M))
				result = FRSAM;
			else if (CompareContent(PropID, SB_KEYPROP_RSA_E))
				result = FRSAE;
			else if (CompareContent(PropID, SB_KEYPROP_RSA_D))
			{
				if (x.IsExportable)
				{
					bufLen = 0;
					tag1Len = 0;
					tag2Len = 0;
					// Sizing pass over the private blob; if any of the three requested lengths is
					// zero or less the blob is treated as undecodable and Default is returned.
					SBRSA.__Global.DecodePrivateKey(FPrivateKeyBlob, ref buf1, ref bufLen, ref buf2, ref tag1Len, ref outBuf, ref tag2Len);
					if (bufLen <= 0 || tag1Len <= 0 || tag2Len <= 0)
					{
						result = Default;
						return result;
					}
					SetLength(ref buf1, bufLen);
					SetLength(ref buf2, tag1Len);
					SetLength(ref outBuf, tag2Len);
					SBRSA.__Global.DecodePrivateKey(FPrivateKeyBlob, ref buf1, ref bufLen, ref buf2, ref tag1Len, ref outBuf, ref tag2Len);
					SetLength(ref outBuf, tag2Len);
					// The third buffer filled by the decoder is returned as this property.
					result = outBuf;
				}
				else
					result = Default;
			}
			else if (CompareContent(PropID, SB_KEYPROP_DSA_P))
				result = FDSAP;
			else if (CompareContent(PropID, SB_KEYPROP_DSA_Q))
				result = FDSAQ;
			else if (CompareContent(PropID, SB_KEYPROP_DSA_G))
				result = FDSAG;
			else if (CompareContent(PropID, SB_KEYPROP_DSA_Y))
				result = FDSAY;
			else if (CompareContent(PropID, SB_KEYPROP_DSA_QBITS))
				result = GetBufferFromInteger((FDSAQ != null ? ((Array)FDSAQ).Length : 0) << 3);
			else if (CompareContent(PropID, SB_KEYPROP_KEYFORMAT))
				result = (byte[])kfmtPKCS1;
			else if (CompareContent(PropID, SB_KEYPROP_HASH_ALGORITHM))
				result = (byte[])SBConstants.__Global.SB_OID_SHA1;
			else
				result = Default;
			return result;
		}
		
		/// <summary>
		/// Stores a property; PIN changes are pushed at once to every open context, and each DSA
		/// parameter is trimmed and triggers a rebuild attempt of the CSP public key.
		/// </summary>
		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			TElWin32CryptoKey x = this;
			if (CompareContent(PropID, SB_KEYPROP_WIN32_CERTCONTEXT))
				FCertContext = GetPointerFromBuffer(Value);
			else if (CompareContent(PropID, SB_KEYPROP_RSA_RAWKEY))
				FRawPublicKey = GetBoolFromBuffer(Value, false);
			else if (CompareContent(PropID, SB_KEYPROP_WIN32_CONTAINERNAME))
				FUserContName = StringOfBytes(Value);
			else if (CompareContent(PropID, SB_KEYPROP_WIN32_KEYEXCHANGEPIN))
			{
				// Unchanged PINs are skipped, so repeated sets cause no provider calls.
				if (!CompareContent(FKeyExchangePIN, Value))
				{
					FKeyExchangePIN = CloneBuffer(Value);
					if (FProv != 0)
						x.SetProvPIN(FProv, PP_KEYEXCHANGE_PIN, Value);
					if (FCachedProv != 0)
						x.SetProvPIN(FCachedProv, PP_KEYEXCHANGE_PIN, Value);
					if (FCachedAESProv != 0)
						x.SetProvPIN(FCachedAESProv, PP_KEYEXCHANGE_PIN, Value);
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_WIN32_SIGNATUREPIN))
			{
				if (!CompareContent(FSignaturePIN, Value))
				{
					FSignaturePIN = CloneBuffer(Value);
					if (FProv != 0)
						x.SetProvPIN(FProv, PP_SIGNATURE_PIN, Value);
					if (FCachedProv != 0)
						x.SetProvPIN(FCachedProv, PP_SIGNATURE_PIN, Value);
					if (FCachedAESProv != 0)
						x.SetProvPIN(FCachedAESProv, PP_SIGNATURE_PIN, Value);
				}
			}
			else if (CompareContent(PropID, SB_KEYPROP_DSA_P))
			{
				FDSAP = __Global.TrimParam(Value);
				x.UpdateDSAPublicKey();
			}
			else if (CompareContent(PropID, SB_KEYPROP_DSA_Q))
			{
				FDSAQ = __Global.TrimParam(Value);
				x.UpdateDSAPublicKey();
			}
			else if (CompareContent(PropID, SB_KEYPROP_DSA_G))
			{
				FDSAG = __Global.TrimParam(Value);
				x.UpdateDSAPublicKey();
			}
			else if (CompareContent(PropID, SB_KEYPROP_DSA_Y))
			{
				FDSAY = __Global.TrimParam(Value);
				x.UpdateDSAPublicKey();
			}
		}
		
		public override void PrepareForEncryption([DefaultParameterValue(false)] bool MultiUse)
		{
			throw new EElWin32CryptoProviderError("Unsupported feature");
		}
		
		public override void PrepareForSigning([DefaultParameterValue(false)] bool MultiUse)
		{
			throw new EElWin32CryptoProviderError("Unsupported feature");
		}
		
		public override void CancelPreparation()
		{
		}
		
		public override bool AsyncOperationFinished()
		{
			return false;
		}
		
		/// <summary>
		/// Different algorithms compare unequal; a secret that cannot be exported on either side
		/// throws, since private parts are compared too.
		/// </summary>
		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, [DefaultParameterValue(null)] TElCPParameters Params)
		{
			TElWin32CryptoKey x = this;
			byte[] b = default(byte[]);
			byte[] a = default(byte[]);
			bool result = false;
			if (x.Algorithm != Source.Algorithm)
				return result;
			result = true;
			if (Source.IsSecret && !Source.IsExportable || IsSecret && !IsExportable)
				throw new EElWin32CryptoProviderError("Failed to export secret key");
			if (x.Algorithm == 29697)
			{
				// RSA keys must agree on MGF algorithm and key format before modulus, exponent and
				// private exponent are compared byte for byte, with lengths checked first.
				result = result && CompareContent(GetKeyProp((byte[])SB_KEYPROP_MGF_ALGORITHM, null), Source.GetKeyProp((byte[])SB_KEYPROP_MGF_ALGORITHM, null)) && CompareContent(GetKeyProp((byte[])SB_KEYPROP_KEYFORMAT, null), Source.GetKeyProp((byte[])SB_KEYPROP_KEYFORMAT, null));
				a = Source.GetKeyProp((byte[])SB_KEYPROP_RSA_M, null);
				result = result && ((a != null ? ((Array)a).Length : 0) == (FRSAM != null ? ((Array)FRSAM).Length : 0)) && CompareMem(FRSAM, 0, a, 0, FRSAM != null ? ((Array)FRSAM).Length : 0);
				a = Source.GetKeyProp((byte[])SB_KEYPROP_RSA_E, null);
				result = result && ((a != null ? ((Array)a).Length : 0) == (FRSAE != null ? ((Array)FRSAE).Length : 0)) && CompareMem(FRSAE, 0, a, 0, FRSAE != null ? ((Array)FRSAE).Length : 0);

				a = Source.GetKeyProp((byte[])SB_KEYPROP_RSA_D, null);
				b = GetKeyProp((byte[])SB_KEYPROP_RSA_D, null);
				result = result && ((a != null ? ((Array)a).Length : 0) == (b != null ? ((Array)b).Length : 0)) && CompareMem(b, 0, a, 0, b != null ? ((Array)b).Length : 0);
			}
			else if (x.Algorithm == 29698)
			{
				a = Source.GetKeyProp((byte[])SB_KEYPROP_DSA_P, null);
				result = result && ((a != null ? ((Array)a).Length : 0) == (FDSAP != null ? ((Array)FDSAP).Length : 0)) && CompareMem(FDSAP, 0, a, 0, FDSAP != null ? ((Array)FDSAP).Length : 0);
				
				a = Source.GetKeyProp((byte[])SB_KEYPROP_DSA_Q, null);
				result = result && ((a != null ? ((Array)a).Length : 0) == (FDSAQ != null ? ((Array)FDSAQ).Length : 0)) && CompareMem(FDSAQ, 0, a, 0, FDSAQ != null ? ((Array)FDSAQ).Length : 0);
				
				a = Source.GetKeyProp((byte[])SB_KEYPROP_DSA_G, null);
				result = result && ((a != null ? ((Array)a).Length : 0) == (FDSAG != null ? ((Array)FDSAG).Length : 0)) && CompareMem(FDSAG, 0, a, 0, FDSAG != null ? ((Array)FDSAG).Length : 0);
				
				// DSA comparison covers P, Q, G, the private value X and Y, each with a length
				// check before the byte compare.
				a = Source.GetKeyProp((byte[])SB_KEYPROP_DSA_X, null);
				b = GetKeyProp((byte[])SB_KEYPROP_DSA_X, null);
				result = result && ((a != null ? ((Array)a).Length : 0) == (b != null ? ((Array)b).Length : 0)) && CompareMem(b, 0, a, 0, b != null ? ((Array)b).Length : 0);
				
				a = Source.GetKeyProp((byte[])SB_KEYPROP_DSA_Y, null);
				result = result && ((a != null ? ((Array)a).Length : 0) == (FDSAY != null ? ((Array)FDSAY).Length : 0)) && CompareMem(FDSAY, 0, a, 0, FDSAY != null ? ((Array)FDSAY).Length : 0);
			}
			else
				result = false;
			return result;
		}
		
		/// <summary>
		/// Only sets a flag; the container is kept on teardown instead of being deleted.
		/// </summary>
		public override void Persistentiate()
		{
			FDoPersistentiate = true;
		}
		public override TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return TElWin32CryptoKey.MetaClass.instance;
		}

		/// <summary>
		/// Maps the library's mode numbers to CryptoAPI chaining modes; unlisted values return 0.
		/// </summary>
		private uint mx(int SBBMode)
		{
			switch (SBBMode)
			{
				case 2: 
				case 0: 
					return CRYPT_MODE_CBC;
				case 3: 
					return CRYPT_MODE_CFB;
				case 5: 
					return CRYPT_MODE_ECB;
			}
			return 0;
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : SBCryptoProv.TElCustomCryptoKey.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance { get { return instance; } }
			internal static readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElWin32CryptoKey);
				}
			}

			public override Object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElWin32CryptoKey(CryptoProvider);
			}
		}

	}
}
