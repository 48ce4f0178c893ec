/*
 * Wraps Windows CryptoAPI certificate stores as a TElCustomCertStorage: the system, registry,
 * LDAP, physical or in-memory stores named in SystemStores and PhysicalStores are opened together
 * as one indexed list of certificates. Open fills three parallel lists: duplicated native
 * certificate contexts, the flat index of the store each came from, and lazily built
 * TElX509Certificate objects that GetCertificates creates on first access. Any change to the store
 * lists, and changes of storage or access type while stores are set, reopen everything. Adding a
 * certificate can also copy its private key into a new CSP key container or bind it to an existing
 * container whose RSA public key matches.
 */
namespace SBWinCertStorage
{
	using System;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using SBUtils;
	using SBCustomCertStorage;
	using SBX509;
	using SBMSKeyBlob;
	using SBCryptoProv;
	using SBStringList;
	using SBWinCrypt;
	using SBRSA;
	using SBAlgorithmIdentifier;
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class TElWinCertStorage : TElCustomCertStorage
	{
		#region Types
		
		#region MetaClass
		/// <summary>
		/// Singleton descriptor that holds the type's static operations: store enumeration, factory
		/// methods and the mappings from enum values to CryptoAPI provider types, provider names
		/// and store access values.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass : TElCustomCertStorage.MetaClass
		{
			protected internal MetaClass()
			{
			}
			
			public static MetaClass Instance
			{
				get
				{
					return SBWinCertStorage.TElWinCertStorage.MetaClass.instance;
				}
				
			}
			
			internal readonly static MetaClass instance = new MetaClass();
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElWinCertStorage);
				}
				
			}
			
			/// <summary>
			/// Enumerates the physical stores under SystemStore into Stores, replacing what was
			/// there; the list is wrapped in a GCHandle so __Global.CBFPhysical receives it through
			/// the native callback's argument.
			/// </summary>
			public void GetAvailablePhysicalStores(String SystemStore, TElStringList Stores, [Optional, DefaultParameterValue(TSBStorageAccessType.atCurrentUser)] TSBStorageAccessType AccessType)
			{
				MetaClass _self = this;
				uint Rights;
				GCHandle StoresHandle;
				IntPtr StoreName;
				Stores.BeginUpdate();
				try
				{
					Stores.Clear();
					Rights = _self.SetupAccessRights(AccessType);
					// The handle must outlive the enumeration call and is freed in the finally
					// block even if the call throws.
					StoresHandle = GCHandle.Alloc(Stores);
					try
					{
						StoreName = SBUtils.__Global.StringToCoTaskMemUni(SystemStore);
						SBWinCrypt.__Global.CertEnumPhysicalStore(StoreName, Rights, (IntPtr) StoresHandle, new PFN_CERT_ENUM_PHYSICAL_STORE(__Global.CBFPhysical));
						Marshal.FreeCoTaskMem(StoreName);
					}
					finally
					{
						StoresHandle.Free();
					}
				}
				finally
				{
					Stores.EndUpdate();
				}
			}
			
			/// <summary>
			/// Fills Stores with the system store names for AccessType; BeginUpdate is called twice
			/// and matched by two EndUpdate calls in the nested finally blocks.
			/// </summary>
			public void GetAvailableStores(TElStringList Stores, [Optional, DefaultParameterValue(TSBStorageAccessType.atCurrentUser)] TSBStorageAccessType AccessType)
			{
				MetaClass _self = this;
				GCHandle StoresHandle;
				uint Rights;
				Stores.BeginUpdate();
				try
				{
					Stores.Clear();
					Rights = _self.SetupAccessRights(AccessType);
					StoresHandle = GCHandle.Alloc(Stores);
					Stores.BeginUpdate();
					try
					{
						// A zero return from the enumeration makes the list fall back to four
						// fixed store names instead of throwing.
						if (SBWinCrypt.__Global.CertEnumSystemStore(Rights, System.IntPtr.Zero, (IntPtr) StoresHandle, new PFN_CERT_ENUM_SYSTEM_STORE(__Global.CBF)) == 0)
						{
							Stores.Add("ROOT");
							Stores.Add("CA");
							Stores.Add("MY");
							Stores.Add("SPC");
						}
					}
					finally
					{
						StoresHandle.Free();
						Stores.EndUpdate();
					}
				}
				finally
				{
					Stores.EndUpdate();
				}
			}
			
			/// <summary>
			/// Factory methods that let code holding only the metaclass create a storage, with or
			/// without an owning component.
			/// </summary>
			public object @new()
			{
				return new TElWinCertStorage();
			}
			
			public object @new(Component Owner)
			{
				return new TElWinCertStorage(Owner);
			}
			
			/// <summary>
			/// Maps a provider choice to a CryptoAPI provider type number. Choices not in the
			/// switch (ptDefault, ptBaseCSP, ptEnhancedCSP, ptBaseSmartCard, ptStrongCSP) fall
			/// through to the algorithm: for example ptDefault with Alg 0 gives 1, and ptStrongCSP
			/// with Alg 24 gives 75.
			/// </summary>
			internal uint GetProviderType(TSBStorageProviderType Prov, int Alg)
			{
				switch ((System.Int32) Prov)
				{
					case (int) TSBStorageProviderType.ptBaseDSSDH: 
						return 13;
					case (int) TSBStorageProviderType.ptBaseDSS: 
						return 3;
					case (int) TSBStorageProviderType.ptRSASchannel: 
						return 12;
					case (int) TSBStorageProviderType.ptRSASignature: 
						return 2;
					case (int) TSBStorageProviderType.ptEnhancedDSSDH: 
						return 13;
					case (int) TSBStorageProviderType.ptEnhancedRSAAES: 
						return 24;
					case (int) TSBStorageProviderType.ptGR341094: 
						return 71;
					case (int) TSBStorageProviderType.ptGR34102001: 
						return 75;
					default: 
						break;
				}
				// Any algorithm value other than 0, 4, 23 or 24 ends up with type 13.
				if (Alg == 0)
				return 1;
				else if (Alg == 4)
				return 3;
				else if (Alg == 23)
				return 71;
				else if (Alg == 24)
				return 75;
				else
				return 13;
			}
			
			/// <summary>
			/// Returns the CSP name for a provider choice; ptDefault and unknown values give an
			/// empty string, which callers turn into null so CryptAcquireContext picks the default
			/// provider for the type.
			/// </summary>
			internal String GetProviderString(TSBStorageProviderType Prov)
			{
				switch ((System.Int32) Prov)
				{
					case (int) TSBStorageProviderType.ptDefault: 
						return "";
					case (int) TSBStorageProviderType.ptBaseDSSDH: 
						return "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider";
					case (int) TSBStorageProviderType.ptBaseDSS: 
						return "Microsoft Base DSS Cryptographic Provider";
					case (int) TSBStorageProviderType.ptBaseCSP: 
						return "Microsoft Base Cryptographic Provider v1.0";
					case (int) TSBStorageProviderType.ptRSASchannel: 
						return "Microsoft RSA SChannel Cryptographic Provider";
					case (int) TSBStorageProviderType.ptRSASignature: 
						return "Microsoft RSA Signature Cryptographic Provider";
					case (int) TSBStorageProviderType.ptEnhancedDSSDH: 
						return "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider";
					case (int) TSBStorageProviderType.ptEnhancedRSAAES: 
						return "Microsoft Enhanced RSA and AES Cryptographic Provider";
					case (int) TSBStorageProviderType.ptEnhancedCSP: 
						return "Microsoft Enhanced Cryptographic Provider v1.0";
					case (int) TSBStorageProviderType.ptBaseSmartCard: 
						return "Microsoft Base Smart Card Crypto Provider";
					case (int) TSBStorageProviderType.ptStrongCSP: 
						return "Microsoft Strong Cryptographic Provider";
					case (int) TSBStorageProviderType.ptGR341094: 
						return "Crypto-Pro GOST R 34.10-94 Cryptographic Service Provider";
					case (int) TSBStorageProviderType.ptGR34102001: 
						return "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider";
					default: 
						return "";
				}
			}
			
			/// <summary>
			/// Converts an access type into the location value passed as CertOpenStore flags;
			/// unknown values give 0. Every result is a multiple of 65536, so OR-ing in the
			/// ReadOnly bit 32768 never collides: atCurrentUser with ReadOnly gives 65536 | 32768 =
			/// 98304.
			/// </summary>
			internal uint SetupAccessRights(TSBStorageAccessType Access)
			{
				switch ((System.Int32) Access)
				{
					case (int) TSBStorageAccessType.atCurrentService: 
						return 262144;
					case (int) TSBStorageAccessType.atCurrentUser: 
						return 65536;
					case (int) TSBStorageAccessType.atCurrentUserGroupPolicy: 
						return 458752;
					case (int) TSBStorageAccessType.atLocalMachine: 
						return 131072;
					case (int) TSBStorageAccessType.atLocalMachineEnterprise: 
						return 589824;
					case (int) TSBStorageAccessType.atLocalMachineGroupPolicy: 
						return 524288;
					case (int) TSBStorageAccessType.atServices: 
						return 327680;
					case (int) TSBStorageAccessType.atUsers: 
						return 393216;
					default: 
						return 0;
				}
			}
		}
		#endregion
		
		#endregion
		
		#region Constants
		
		/// <summary>
		/// Root key names recognised in registry store paths; the order matters because
		/// OpenRegistryStore takes the first name found in the path.
		/// </summary>
		private static readonly String[] RegistryRootNames = new String[]{"HKEY_CLASSES_ROOT", "HKEY_CURRENT_CONFIG", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS"};
		/// <summary>
		/// Predefined root key handle values, paired by index with RegistryRootNames and passed to
		/// RegOpenKeyEx.
		/// </summary>
		private static readonly uint[] RegistryRootKeys = new uint[]{0x80000000, 0x80000005, 0x80000001, 0x80000002, 0x80000003};
		
		#endregion
		
		#region Fields
		
		/// <summary>
		/// Store names that are opened; with physical stores each one is combined with every
		/// PhysicalStores entry.
		/// </summary>
		private TElStringList FStores;
		
		private TElStringList FPhysicalStores;
		
		private TSBStorageType FStorageType;
		
		private TSBStorageAccessType FAccessType;
		
		private TSBStorageProviderType FProvider;
		
		private bool FReadOnly;
		
		private bool FAllowDuplicates;
		
		/// <summary>
		/// Cache of certificate objects kept parallel to FCtxList; a null slot means the object has
		/// not been built yet.
		/// </summary>
		private TSBDisposableObjectList FList;
		
		/// <summary>
		/// Duplicated native certificate contexts owned by this storage and released in ClearInfo
		/// or Remove; its count is the storage's Count.
		/// </summary>
		private System.Collections.ArrayList FCtxList;
		
		/// <summary>
		/// For each context, the index of its slot in FSystemStoresCtx, which GetCertificates turns
		/// back into a store name.
		/// </summary>
		private System.Collections.ArrayList FStoreIndexes;
		
		/// <summary>
		/// Open store handles, one per store or per store/physical pair; a slot stays zero when
		/// that store could not be opened.
		/// </summary>
		private IntPtr[] FSystemStoresCtx;
		
		/// <summary>
		/// When set, InternalAdd falls back to CertOpenSystemStore if the system store cannot be
		/// opened with the configured rights.
		/// </summary>
		private bool FTryCurrentUser;
		
		private TElCustomCryptoProvider FCryptoProvider;
		#endregion
		
		#region Methods
		
		private void SetPhysicalStores(TElStringList Value)
		{
			FPhysicalStores.Assign(Value);
		}
		
		private void SetStores(TElStringList Value)
		{
			FStores.Assign(Value);
		}
		
		/// <summary>
		/// Reopens the stores only when the type actually changes and at least one store name is
		/// set; with no names there is nothing to reload.
		/// </summary>
		private void SetStorageType(TSBStorageType Value)
		{
			if (FStorageType != Value)
			{
				FStorageType = Value;
				if (FStores.Count > 0)
				HandleStoresChange(null);
			}
		}
		
		/// <summary>
		/// Same rule as SetStorageType: a changed access type reloads the view only when store
		/// names are present.
		/// </summary>
		private void SetAccessType(TSBStorageAccessType Value)
		{
			if (FAccessType != Value)
			{
				FAccessType = Value;
				if (FStores.Count > 0)
				HandleStoresChange(null);
			}
		}
		
		/// <summary>
		/// Certificates built by GetCertificates use the assigned provider, or the Win32 provider
		/// when none is set.
		/// </summary>
		private TElCustomCryptoProvider GetSuitableCryptoProvider()
		{
			if (FCryptoProvider != null)
			return FCryptoProvider;
			else
			return SBCryptoProvWin32.__Global.Win32CryptoProvider();
		}
		
		/// <summary>
		/// Count comes from the native context list; Open pads FList to the same length, so both
		/// give the same number.
		/// </summary>
		protected override int GetCount()
		{
			return FCtxList.Count;
		}
		
		/// <summary>
		/// Rebuilds the whole view from the configured stores. It first releases every cached
		/// context and store handle, then opens the stores and collects duplicates of all their
		/// certificates, and throws only when not a single store could be opened.
		/// </summary>
		protected void Open()
		{
			TElWinCertStorage _self = this;
			IntPtr HStore;
			IntPtr Cont;
			IntPtr Cont2;
			IntPtr S;
			int I;
			int J;
			uint Rights;
			TElStringList SList;
			bool Failed;
			// ClearInfo takes and releases the write lock itself, so it runs before this method
			// takes the lock.
			_self.ClearInfo();
			if (FStores.Count == 0)
			return;
			Rights = TElWinCertStorage.MetaClass.instance.SetupAccessRights(FAccessType);
			// ReadOnly only affects the rights computed here, so changing it takes effect at the
			// next Open or Add.
			if (FReadOnly)
			Rights |= 32768;
			Failed = true;
			FSharedResource.WaitToWrite();
			try
			{
				Cont = IntPtr.Zero;
				// A memory storage starts with one empty store and nothing to enumerate;
				// certificates only reach it through InternalAdd.
				if (_self.FStorageType == TSBStorageType.stMemory)
				{
					HStore = SBWinCrypt.__Global.CertOpenStore("Memory", 0, 0, 0, IntPtr.Zero);
					if (HStore != IntPtr.Zero)
					{
						SBUtils.__Global.SetLength(ref FSystemStoresCtx, 1);
						FSystemStoresCtx[0] = HStore;
						Failed = false;
					}
				}
				else
				{
					// Registry and LDAP storages ignore PhysicalStores and open each name
					// directly, so FStoreIndexes holds the index into FStores.
					if (FPhysicalStores.Count == 0 || FStorageType == TSBStorageType.stRegistry || FStorageType == TSBStorageType.stLDAP)
					{
						SBUtils.__Global.SetLength(ref FSystemStoresCtx, FStores.Count);
						for (I = 0; I < FStores.Count; I++)
						{
							if (FStorageType == TSBStorageType.stSystem)
							{
								// The name is marshalled as a Unicode string because the store is
								// opened with a pointer parameter; it is freed in finally whether
								// or not the open throws.
								S = SBUtils.__Global.StringToCoTaskMemUni(FStores[I]);
								try
								{
									HStore = SBWinCrypt.__Global.CertOpenStore("System", 1, 0, Rights, S);
								}
								catch
								{
									HStore = IntPtr.Zero;
								}
								finally
								{
									Marshal.FreeCoTaskMem(S);
								}
							}
							else
							if (FStorageType == TSBStorageType.stRegistry)
							HStore = _self.OpenRegistryStore(FStores[I], Rights);
							else
							if (FStorageType == TSBStorageType.stLDAP)
							HStore = _self.OpenLDAPStore(FStores[I], Rights);
							else
							HStore = IntPtr.Zero;
							FSystemStoresCtx[I] = HStore;
							if (HStore != IntPtr.Zero)
							{
								Failed = false;
								Cont = SBWinCrypt.__Global.CertEnumCertificatesInStore(HStore, System.IntPtr.Zero);
								// The enumeration call takes back the previous context on each
								// step, so a duplicate is stored to keep each certificate alive
								// after the loop moves on.
								do
								{
									if (Cont == IntPtr.Zero)
									break;
									Cont2 = SBWinCrypt.__Global.CertDuplicateCertificateContext(Cont);
									FCtxList.Add((object) Cont2);
									FStoreIndexes.Add((object) I);
									Cont = SBWinCrypt.__Global.CertEnumCertificatesInStore(HStore, Cont);
								}
								while (true);
							}
						}
					}
					else
					{
						// One handle slot per store/physical pair. With stores MY and CA and
						// physical stores P1 and P2, the flat list is MY\P1 (0), MY\P2 (1), CA\P1
						// (2), CA\P2 (3), and these flat indices are what FStoreIndexes records.
						SBUtils.__Global.SetLength(ref FSystemStoresCtx, FStores.Count * FPhysicalStores.Count);
						SList = new TElStringList();
						for (I = 0; I < FStores.Count; I++)
						{
							for (J = 0; J < FPhysicalStores.Count; J++)
							{
								SList.Add(FStores[I] + "\\" + FPhysicalStores[J]);
							}
						}
						for (I = 0; I < SList.Count; I++)
						{
							S = SBUtils.__Global.StringToCoTaskMemUni(SList[I]);
							try
							{
								HStore = SBWinCrypt.__Global.CertOpenStore("Physical", 1, 0, Rights, S);
								FSystemStoresCtx[I] = HStore;
								if (HStore != IntPtr.Zero)
								{
									Failed = false;
									Cont = SBWinCrypt.__Global.CertEnumCertificatesInStore(HStore, System.IntPtr.Zero);
									do
									{
										if (Cont == IntPtr.Zero)
										break;
										Cont2 = SBWinCrypt.__Global.CertDuplicateCertificateContext(Cont);
										FCtxList.Add((object) Cont2);
										FStoreIndexes.Add((object) I);
										Cont = SBWinCrypt.__Global.CertEnumCertificatesInStore(HStore, Cont);
									}
									while (true);
								}
							}
							finally
							{
								Marshal.FreeCoTaskMem(S);
							}
						}
					}
				}
				// Releases the last enumeration context if a loop left one behind.
				if (Cont != IntPtr.Zero)
				SBWinCrypt.__Global.CertFreeCertificateContext(Cont);
				// Pads the object cache with null slots until it is as long as the context list,
				// keeping the parallel lists aligned for GetCertificates and ClearInfo.
				do
				{
					if (FList.Count >= FCtxList.Count)
					break;
					FList.Add(null);
				}
				while (true);
				FRebuildChains = true;
			}
			finally
			{
				FSharedResource.Done();
			}
			// The exception is raised after the lock is released in finally, so a failed open
			// leaves the lock free and the lists empty or partly filled.
			if (Failed)
			throw new EElCertStorageError("Failed to open storage");
		}
		
		/// <summary>
		/// Opens a certificate store kept under a registry key given as a full path such as
		/// "HKEY_CURRENT_USER\Software\Certs". It returns IntPtr.Zero when no root name matches,
		/// the key cannot be opened or the store open throws.
		/// </summary>
		protected IntPtr OpenRegistryStore(String Name, uint UserRights)
		{
			TElWinCertStorage _self = this;
			uint RootKey = default;
			int I;
			int J = -1;
			String SubKey = default;
			IntPtr Result = IntPtr.Zero;
			// The five root names are tried in array order and the first one found anywhere in
			// Name wins.
			for (I = 0; I <= 4; I++)
			{
				if (Name.IndexOf(RegistryRootNames[I]) >= 0)
				{
					J = I;
					// The subkey is everything after the root name and one separator, so
					// "HKEY_CURRENT_USER\Software\Certs" gives J = 2 and SubKey "Software\Certs".
					SubKey = Name.Substring(1 + RegistryRootNames[I].Length);
					break;
				}
			}
			if (J == -1)
			return Result;
			if (SBWinCrypt.__Global.RegOpenKeyEx(TElWinCertStorage.RegistryRootKeys[J], SubKey, 0, 131097, ref RootKey) != 0)
			return Result;
			try
			{
				Result = SBWinCrypt.__Global.CertOpenStore2(new IntPtr(4), 65537, 0, (UserRights | 16384), new IntPtr((int) RootKey));
			}
			catch
			{
				Result = IntPtr.Zero;
			}
			// The registry key is closed right after the store open, whether or not the store
			// opened.
			SBWinCrypt.__Global.RegCloseKey(RootKey);
			return Result;
		}
		
		/// <summary>
		/// Opens an LDAP store from a URL-style name with the given rights plus bit 16384; the
		/// marshalled name is freed even when CertOpenStore throws.
		/// </summary>
		protected IntPtr OpenLDAPStore(String Name, uint UserRights)
		{
			IntPtr Str = default;
			try
			{
				Str = SBUtils.__Global.StringToCoTaskMemUni(Name);
				return SBWinCrypt.__Global.CertOpenStore("Ldap", 65537, 0, UserRights | 16384, Str);
			}
			finally
			{
				Marshal.FreeCoTaskMem(Str);
			}
		}
		
		/// <summary>
		/// Releases every cached certificate context and store handle and empties all three
		/// parallel lists, so the view is empty until Open runs again.
		/// </summary>
		protected void ClearInfo()
		{
			int I;
			FSharedResource.WaitToWrite();
			// The loop runs over FList's length but frees entries of FCtxList, which depends on
			// both lists being kept the same length.
			for (I = 0; I < FList.Count; I++)
			{
				if (FCtxList[I] != null)
				SBWinCrypt.__Global.CertFreeCertificateContext((IntPtr) FCtxList[I]);
			}
			if (FSystemStoresCtx != null)
			{
				for (I = 0; I < FSystemStoresCtx.Length; I++)
				{
					SBWinCrypt.__Global.CertCloseStore(FSystemStoresCtx[I], 0);
				}
			}
			// Resetting to an empty array keeps later code that tests the Length of
			// FSystemStoresCtx valid.
			SBUtils.__Global.SetLength(ref FSystemStoresCtx, 0);
			FList.Clear();
			FCtxList.Clear();
			FStoreIndexes.Clear();
			FRebuildChains = true;
			FSharedResource.Done();
		}
		
		/// <summary>
		/// OnChange handler for both store lists and the reload used by the setters and
		/// InternalAdd; the sender is ignored.
		/// </summary>
		protected void HandleStoresChange(Object Sender)
		{
			TElWinCertStorage _self = this;
			_self.Open();
		}
		
		/// <summary>
		/// Exports the CSP key handle as a blob of type 7, converts it with ParseMSKeyBlob and
		/// loads the result into Cert. It returns false for a null certificate, a failed export or
		/// a nonzero parse result.
		/// </summary>
		protected bool LoadPrivateKey(TElX509Certificate Cert, int Key)
		{
			uint Len;
			IntPtr Addr;
			byte[] FStr = default;
			byte[] Buff;
			int BitCnt;
			int Rc;
			int KeyBits;
			bool Result = true;
			if (Cert == null)
			{
				Result = false;
				return Result;
			}
			Len = 0;
			// The first export call passes a null buffer only to learn the blob length in Len.
			SBWinCrypt.__Global.CryptExportKey((uint) Key, 0, 7, 0, System.IntPtr.Zero, ref Len);
			Addr = Marshal.AllocCoTaskMem((System.Int32) Len);
			try
			{
				if (SBWinCrypt.__Global.CryptExportKey((uint) Key, 0, 7, 0, Addr, ref Len) != 0)
				{
					KeyBits = 0;
					SBUtils.__Global.SetLength(ref FStr, (System.Int32) Len);
					Marshal.Copy(Addr, FStr, 0, (System.Int32) Len);
					Buff = null;
					// The first parse only reports the required size in KeyBits; the buffer is
					// then sized to it and the second parse fills it.
					SBMSKeyBlob.__Global.ParseMSKeyBlob(FStr, ref Buff, ref KeyBits, out BitCnt);
					SBUtils.__Global.SetLength(ref Buff, KeyBits);
					Rc = SBMSKeyBlob.__Global.ParseMSKeyBlob(FStr, ref Buff, ref KeyBits, out BitCnt);
					if (Rc == 0)
					Cert.LoadKeyFromBuffer(Buff);
					else
					Result = false;
				}
				else
				Result = false;
			}
			finally
			{
				Marshal.FreeCoTaskMem(Addr);
			}
			return Result;
		}
		
		/// <summary>
		/// Copies the certificate's private key into a new CSP key container named with a fresh
		/// GUID and records that container on the native context Context. The provider is picked
		/// from the key algorithm or from Provider, and Exportable and Protected become import
		/// flags. Every failing CryptoAPI step throws EElCertStorageError with the Win32 error
		/// code.
		/// </summary>
		protected void SetPrivateKeyForCertificate(IntPtr Context, TElX509Certificate Cert, [Optional, DefaultParameterValue(true)] bool Exportable, [Optional, DefaultParameterValue(true)] bool Protected)
		{
			TElWinCertStorage _self = this;
			uint HProv;
			uint Err;
			uint Mode;
			uint TheKey = default;
			uint HKey = default;
			Guid TmpGUID;
			GCHandle hProvInfo;
			uint KeyType;
			GCHandle h;
			uint K = default;
			GCHandle h2;
			SBWinCrypt._CRYPT_KEY_PROV_INFO ProvInfo;
			int Len;
			uint Len2;
			String SGUID;
			int KeyBL;
			byte[] Buff = default;
			byte[] Buff2 = default;
			uint SaveSignature;
			IntPtr ProvStr;
			String ProvName;
			uint ProvType;
			uint Flags;
			byte[] ContS = null;
			// SaveKeyToBuffer is called twice: first with an empty buffer to learn KeyBL, then
			// with a buffer of that size; a length of 0 means the certificate has no usable key.
			SBUtils.__Global.SetLength(ref ContS, 0);
			KeyBL = 0;
			SBUtils.__Global.SetLength(ref Buff, KeyBL);
			Cert.SaveKeyToBuffer(ref Buff, ref KeyBL);
			if (KeyBL == 0)
			throw new EElCertStorageError("Failed to retrieve certificate private key");
			SBUtils.__Global.SetLength(ref Buff, KeyBL);
			Cert.SaveKeyToBuffer(ref Buff, ref KeyBL);
			SBUtils.__Global.SetLength(ref Buff, KeyBL);
			HProv = 0;
			// The "B" format gives the GUID in braces, and that string becomes the new container's
			// name.
			TmpGUID = SBWinCrypt.__Global.CoCreateGuid();
			SGUID = TmpGUID.ToString("B");
			// Only RSA, DSA and GOST 34.10 public key identifiers can be converted into a key
			// blob; any other key throws before a container is created.
			if (!(Cert.PublicKeyAlgorithmIdentifier is TElRSAAlgorithmIdentifier) && !(Cert.PublicKeyAlgorithmIdentifier is TElDSAAlgorithmIdentifier) && !(Cert.PublicKeyAlgorithmIdentifier is TElGOST3410AlgorithmIdentifier))
			throw new EElCertStorageError("Failed to retrieve certificate private key");
			// Algorithm values 23 and 24 always use the Crypto-Pro providers, with types 0x47 = 71
			// and 0x4B = 75, the same values GetProviderType gives for them.
			if (Cert.PublicKeyAlgorithm == 23)
			{
				ProvName = "Crypto-Pro GOST R 34.10-94 Cryptographic Service Provider";
				ProvType = 0x47;
			}
			else
			if (Cert.PublicKeyAlgorithm == 24)
			{
				ProvName = "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider";
				ProvType = 0x4B;
			}
			else
			{
				ProvName = GetProviderString(FProvider);
				ProvType = GetProviderType(FProvider, Cert.PublicKeyAlgorithm);
			}
			// An empty name becomes null so the default provider for ProvType is used.
			if (ProvName == null || ProvName.Length == 0)
			ProvName = null;
			// Access types from atLocalMachine through atUsers add flag 0x20; this range test
			// depends on the declaration order of TSBStorageAccessType.
			if (_self.AccessType >= TSBStorageAccessType.atLocalMachine && _self.AccessType <= TSBStorageAccessType.atUsers)
			Flags = 0x20;
			else
			Flags = 0;
			if (SBWinCrypt.__Global.CryptAcquireContext(ref HProv, SGUID, ProvName, ProvType, (8) // CRYPT_NEWKEYSET
			| Flags) == 0)
			{
				Err = (uint) Marshal.GetLastWin32Error();
				throw new EElCertStorageError("Win32 error " + Err);
			}
			Len = 0;
			SBUtils.__Global.SetLength(ref ContS, 0);
			// WriteMSKeyBlobEx is first run only to get the blob size in Len; the second run fills
			// the sized buffer and its false result means the key could not be encoded.
			SBMSKeyBlob.__Global.WriteMSKeyBlobEx(Buff, ref ContS, ref Len, Cert.PublicKeyAlgorithmIdentifier);
			SBUtils.__Global.SetLength(ref ContS, Len);
			if (!SBMSKeyBlob.__Global.WriteMSKeyBlobEx(Buff, ref ContS, ref Len, Cert.PublicKeyAlgorithmIdentifier))
			throw new EElCertStorageError("Invalid private key");
			// Import flags: Exportable sets bit 1 and Protected sets bit 2, so both true gives
			// KeyType 3.
			KeyType = 0;
			if (Exportable)
			KeyType |= 1;
			if (Protected)
			KeyType |= 2;
			SBUtils.__Global.SetLength(ref ContS, Len);
			// For GOST keys a hash object is created and fed the bytes of a fixed string, a key is
			// derived from it and a parameter is set on that key; the hash and the derived key are
			// destroyed on both import success and import failure.
			if (Cert.PublicKeyAlgorithm == 23 || Cert.PublicKeyAlgorithm == 24)
			{
				SBWinCrypt.__Global.CryptCreateHash(HProv, 32798, 0, 0, ref K);
				Buff2 = SBUtils.__Global.BytesOfString("password");
				hProvInfo =  GCHandle.Alloc(Buff2, GCHandleType.Pinned);
				try
				{
					SBWinCrypt.__Global.CryptHashData(K, SBUtils.__Global.UnsafeAddrOfPinnedArrayElement(hProvInfo), (uint) ((Buff2 != null) ? Buff2.Length : 0), 0);
				}
				finally
				{
					hProvInfo.Free();
				}
				SBWinCrypt.__Global.CryptDeriveKey(HProv, 26142, K, 1, ref TheKey);
				SaveSignature = 26143;
				SBUtils.__Global.SetLength(ref Buff2, 4);
				// The value is written little-endian: 26143 = 0x661F gives the bytes 1F 66 00 00.
				Buff2[0] = (byte)((SaveSignature) & (0xFF));
				Buff2[1] = (byte)((SaveSignature >> 8) & (0xFF));
				Buff2[2] = (byte)((SaveSignature >> 16) & (0xFF));
				Buff2[3] = (byte)(SaveSignature >> 24);
				hProvInfo =  GCHandle.Alloc(Buff2, GCHandleType.Pinned);
				try
				{
					SBWinCrypt.__Global.CryptSetKeyParam(TheKey, 7, SBUtils.__Global.UnsafeAddrOfPinnedArrayElement(hProvInfo), 0);
				}
				finally
				{
					hProvInfo.Free();
				}
				h =  GCHandle.Alloc(ContS, GCHandleType.Pinned);
				Mode = SBWinCrypt.__Global.CryptImportKey(HProv, SBUtils.__Global.UnsafeAddrOfPinnedArrayElement(h), (uint) ((ContS != null) ? ContS.Length : 0), 0, KeyType, ref HKey);
				h.Free();
				if (Mode == 0)
				{
					Err = (uint) Marshal.GetLastWin32Error();
					SBWinCrypt.__Global.CryptDestroyHash(K);
					SBWinCrypt.__Global.CryptDestroyKey(TheKey);
					SBWinCrypt.__Global.CryptReleaseContext(HProv, 0);
					throw new EElCertStorageError("Win32 error " + Err);
				}
				SBWinCrypt.__Global.CryptDestroyHash(K);
				SBWinCrypt.__Global.CryptDestroyKey(TheKey);
			}
			else
			{
				h2 =  GCHandle.Alloc(ContS, GCHandleType.Pinned);
				Mode = SBWinCrypt.__Global.CryptImportKey(HProv, SBUtils.__Global.UnsafeAddrOfPinnedArrayElement(h2), (uint) ((ContS != null) ? ContS.Length : 0), 0, KeyType, ref HKey);
				h2.Free();
				if (Mode == 0)
				{
					Err = (uint) Marshal.GetLastWin32Error();
					SBWinCrypt.__Global.CryptReleaseContext(HProv, 0);
					throw new EElCertStorageError("Win32 error " + Err);
				}
			}
			// Builds the key provider info that ties the certificate to the new container; the
			// structure is pinned while CertSetCertificateContextProperty reads it.
			ProvInfo = new SBWinCrypt._CRYPT_KEY_PROV_INFO();
			ProvInfo.pwszContainerName = SBUtils.__Global.StringToCoTaskMemUni(SGUID);
			Len2 = 0;
			// The provider name is read back from the acquired context, with a size query first,
			// so the recorded name is the real one even when ProvName was null; SGUID is reused to
			// hold that name.
			SBWinCrypt.__Global.CryptGetProvParam(HProv, 4, System.IntPtr.Zero, ref Len2, 0);
			ProvStr = Marshal.AllocCoTaskMem((System.Int32) Len2);
			SBWinCrypt.__Global.CryptGetProvParam(HProv, 4, ProvStr, ref Len2, 0);
			SGUID = Marshal.PtrToStringUni(ProvStr);
			ProvInfo.pwszProvName = SBUtils.__Global.StringToCoTaskMemUni(SGUID);
			ProvInfo.dwProvType = ProvType;
			ProvInfo.dwFlags = Flags;
			ProvInfo.cProvParam = 0;
			ProvInfo.rgProvParam = System.IntPtr.Zero;
			// The key is always recorded with key spec 1, whatever kind of key was imported.
			ProvInfo.dwKeySpec = 1;
			hProvInfo =  GCHandle.Alloc(ProvInfo, GCHandleType.Pinned);
			if (SBWinCrypt.__Global.CertSetCertificateContextProperty(Context, 2, 0, hProvInfo.AddrOfPinnedObject()) == 0)
			{
				Err = (uint) Marshal.GetLastWin32Error();
				hProvInfo.Free();
				SBWinCrypt.__Global.CryptDestroyKey(HKey);
				SBWinCrypt.__Global.CryptReleaseContext(HProv, 0);
				throw new EElCertStorageError("Win32 error " + Err);
			}
			hProvInfo.Free();
			SBWinCrypt.__Global.CryptDestroyKey(HKey);
			SBWinCrypt.__Global.CryptReleaseContext(HProv, 0);
		}
		
		/// <summary>
		/// Records an existing key container on the native context without importing anything. When
		/// ProvName is empty, the container is opened once only to read the real provider name, and
		/// the context is released again.
		/// </summary>
		protected void SetPrivateKeyForCertificate(IntPtr Context, String ProvName, String ContName, uint ProvType, uint KeySpec)
		{
			TElWinCertStorage _self = this;
			SBWinCrypt._CRYPT_KEY_PROV_INFO ProvInfo;
			GCHandle hProvInfo;
			IntPtr S;
			uint Rights;
			int Err;
			uint HProv = default;
			uint Len;
			// Same access-type range rule as the other overload: machine-level access types add
			// flag 0x20, which is also stored in dwFlags.
			if (_self.AccessType >= TSBStorageAccessType.atLocalMachine && _self.AccessType <= TSBStorageAccessType.atUsers)
			Rights = 0x20;
			else
			Rights = 0;
			ProvInfo = new SBWinCrypt._CRYPT_KEY_PROV_INFO();
			ProvInfo.pwszContainerName = SBUtils.__Global.StringToCoTaskMemUni(ContName);
			if (ProvName == null || ProvName.Length == 0)
			{
				if (SBWinCrypt.__Global.CryptAcquireContext(ref HProv, ContName, null, ProvType, Rights) == 0)
				{
					Err = Marshal.GetLastWin32Error();
					throw new EElCertStorageError("Win32 error " + Err);
				}
				Len = 0;
				SBWinCrypt.__Global.CryptGetProvParam(HProv, 4, System.IntPtr.Zero, ref Len, 0);
				S = Marshal.AllocCoTaskMem((System.Int32) Len);
				SBWinCrypt.__Global.CryptGetProvParam(HProv, 4, S, ref Len, 0);
				ProvName = Marshal.PtrToStringUni(S);
				SBWinCrypt.__Global.CryptReleaseContext(HProv, 0);
			}
			// If the name is still empty, a null pointer is stored and the provider is identified
			// by type only.
			if (ProvName != null && ProvName.Length > 0)
			ProvInfo.pwszProvName = SBUtils.__Global.StringToCoTaskMemUni(ProvName);
			else
			ProvInfo.pwszProvName = IntPtr.Zero;
			ProvInfo.dwProvType = ProvType;
			ProvInfo.dwFlags = Rights;
			ProvInfo.cProvParam = 0;
			ProvInfo.rgProvParam = System.IntPtr.Zero;
			ProvInfo.dwKeySpec = KeySpec;
			hProvInfo =  GCHandle.Alloc(ProvInfo, GCHandleType.Pinned);
			if (SBWinCrypt.__Global.CertSetCertificateContextProperty(Context, 2, 0, hProvInfo.AddrOfPinnedObject()) == 0)
			{
				Err = Marshal.GetLastWin32Error();
				hProvInfo.Free();
				throw new EElCertStorageError("Win32 error " + Err);
			}
			hProvInfo.Free();
		}
		
		/// <summary>
		/// Searches CSP key containers for a key whose RSA modulus and exponent equal the
		/// certificate's. It either looks only at ProposedContainerName or at every container of
		/// the provider, and fills the ref parameters through KeyMatchesCertificate when a key
		/// matches.
		/// </summary>
		protected bool FindMatchingPrivateKey(TElX509Certificate Certificate, String ProposedContainerName, ref String ContainerName, ref String ProvName, ref uint ProvType, ref uint KeySpec)
		{
			TElWinCertStorage _self = this;
			uint ProviderType;
			String ProviderName;
			uint Flags;
			uint HProv = default;
			int Err;
			IntPtr Cont;
			uint Len;
			String Name = default;
			TElStringList Containers;
			uint Rights;
			uint HKey = default;
			int I;
			byte[] CertM = default;
			byte[] CertE = default;
			int MSize;
			int ESize = default;
			bool Result = false;
			// Only algorithm value 0 is accepted, because the comparison below works on RSA
			// parameters only.
			if (Certificate.PublicKeyAlgorithm != 0)
			throw new ESecureBlackboxError("Unsupported algorithm");
			MSize = 0;
			// GetRSAParams follows the same two-call size pattern: the first call reports MSize
			// and ESize, the second fills the sized arrays.
			Certificate.GetRSAParams(ref CertM, ref MSize, ref CertE, ref ESize);
			SBUtils.__Global.SetLength(ref CertM, MSize);
			SBUtils.__Global.SetLength(ref CertE, ESize);
			Certificate.GetRSAParams(ref CertM, ref MSize, ref CertE, ref ESize);
			SBUtils.__Global.SetLength(ref CertM, MSize);
			SBUtils.__Global.SetLength(ref CertE, ESize);
			// Leading zeros are trimmed on both sides so that padding does not spoil the
			// comparison: 00 C3 5A and C3 5A count as equal.
			CertM = SBUtils.__Global.TrimLeadingZeros(CertM);
			CertE = SBUtils.__Global.TrimLeadingZeros(CertE);
			ProviderName = GetProviderString(FProvider);
			ProviderType = GetProviderType(FProvider, Certificate.PublicKeyAlgorithm);
			if (ProviderName == null || ProviderName.Length == 0)
			ProviderName = null;
			if (_self.AccessType >= TSBStorageAccessType.atLocalMachine && _self.AccessType <= TSBStorageAccessType.atUsers)
			Flags = 32;
			else
			Flags = 0;
			Flags = (4026531840) // CRYPT_VERIFYCONTEXT
			| Flags;
			if (SBWinCrypt.__Global.CryptAcquireContext(ref HProv, "", ProviderName, ProviderType, Flags) == 0)
			{
				Err = Marshal.GetLastWin32Error();
				throw new EElCertStorageError("Win32 error " + Err);
			}
			Containers = new TElStringList();
			try
			{
				// With no proposed name, the verify-only context lists every container; flag 1
				// asks for the first name and flag 2 for each next one until the call returns 0.
				if (ProposedContainerName == null || ProposedContainerName.Length == 0)
				{
					try
					{
						Len = 0;
						SBWinCrypt.__Global.CryptGetProvParam(HProv, 2, IntPtr.Zero, ref Len, 1);
						Cont = Marshal.AllocCoTaskMem((System.Int32) Len);
						try
						{
							Rights = SBWinCrypt.__Global.CryptGetProvParam(HProv, 2, Cont, ref Len, 1);
							if (Rights != 0)
							Name = Marshal.PtrToStringUni(Cont);
						}
						finally
						{
							Marshal.FreeCoTaskMem(Cont);
						}
						do
						{
							if (Rights == 0)
							break;
							Containers.Add(Name);
							Len = 0;
							SBWinCrypt.__Global.CryptGetProvParam(HProv, 2, IntPtr.Zero, ref Len, 2);
							Cont = Marshal.AllocCoTaskMem((System.Int32) Len);
							try
							{
								Rights = SBWinCrypt.__Global.CryptGetProvParam(HProv, 2, Cont, ref Len, 2);
								if (Rights != 0)
								Name = Marshal.PtrToStringUni(Cont);
							}
							finally
							{
								Marshal.FreeCoTaskMem(Cont);
							}
						}
						while (true);
					}
					finally
					{
						// The listing context is released here, before the containers are opened
						// one by one below.
						SBWinCrypt.__Global.CryptReleaseContext(HProv, 0);
					}
				}
				else
				Containers.Add(ProposedContainerName);
				for (I = 0; I < Containers.Count; I++)
				{
					Name = Containers[I];
					if (Name == null || Name.Length == 0)
					Name = null;
					// Clearing the high four bits removes the CRYPT_VERIFYCONTEXT bits added
					// above, so the named container itself is opened.
					Flags &= 0x0FFFFFFF;
					if (SBWinCrypt.__Global.CryptAcquireContext(ref HProv, Name, ProviderName, ProviderType, Flags) != 0)
					{
						try
						{
							// Key spec 2 is tried before key spec 1; a match leaves the loop at
							// once, and the finally blocks still destroy the key and release the
							// context.
							if (SBWinCrypt.__Global.CryptGetUserKey(HProv, 2, ref HKey) != 0)
							{
								try
								{
									Result = _self.KeyMatchesCertificate(HKey, 2, CertM, CertE, ref ContainerName, Name, ref ProvName, ProviderName, ref ProvType, ProviderType, ref KeySpec);
									if (Result)
									break;
								}
								finally
								{
									SBWinCrypt.__Global.CryptDestroyKey(HKey);
								}
							}
							if (SBWinCrypt.__Global.CryptGetUserKey(HProv, 1, ref HKey) != 0)
							{
								try
								{
									Result = _self.KeyMatchesCertificate(HKey, 1, CertM, CertE, ref ContainerName, Name, ref ProvName, ProviderName, ref ProvType, ProviderType, ref KeySpec);
									if (Result)
									break;
								}
								finally
								{
									SBWinCrypt.__Global.CryptDestroyKey(HKey);
								}
							}
						}
						finally
						{
							SBWinCrypt.__Global.CryptReleaseContext(HProv, 0);
						}
					}
				}
			}
			finally
			{
				object Obj = Containers;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Containers = Obj as TElStringList;
			}
			return Result;
		}
		
		/// <summary>
		/// Exports the public part of Key as a blob of type 6, decodes its RSA modulus and exponent
		/// and compares them with the certificate's trimmed values; on a match it copies the
		/// container, provider and key spec into the ref outputs.
		/// </summary>
		private bool KeyMatchesCertificate(uint Key, uint KeySp, byte[] CertRSAM, byte[] CertRSAE, ref String ContainerName, String ContNameStr, ref String ProvName, String ProvStr, ref uint ProvType, uint ProvTp, ref uint KeySpec)
		{
			byte[] Blob = default;
			byte[] KeyBuff = default;
			uint Len;
			int KeySize;
			int BitCnt;
			byte[] AlgID = default;
			int MSize;
			int ESize = default;
			byte[] M = default;
			byte[] E = default;
			GCHandle hBlob;
			uint Res;
			bool Result = false;
			Len = 0;
			// Any key for which parameter 26 reports a nonzero length is treated as not matching
			// and skipped without export.
			SBWinCrypt.__Global.CryptGetKeyParam(Key, 26, IntPtr.Zero, ref Len, 0);
			if (Len > 0)
			return Result;
			Len = 0;
			SBWinCrypt.__Global.CryptExportKey(Key, 0, 6, 0, IntPtr.Zero, ref Len);
			SBUtils.__Global.SetLength(ref Blob, (System.Int32) Len);
			hBlob = GCHandle.Alloc(Blob, GCHandleType.Pinned);
			try
			{
				Res = SBWinCrypt.__Global.CryptExportKey(Key, 0, 6, 0, SBUtils.__Global.UnsafeAddrOfPinnedArrayElement(hBlob), ref Len);
			}
			finally
			{
				hBlob.Free();
			}
			if (Res != 0)
			{
				KeySize = 0;
				SBUtils.__Global.SetLength(ref Blob, (System.Int32) Len);
				// Both ParseMSKeyBlob and DecodePublicKey are run twice: once to learn the sizes
				// and once to fill the sized buffers.
				SBMSKeyBlob.__Global.ParseMSKeyBlob(Blob, ref KeyBuff, ref KeySize, out BitCnt);
				SBUtils.__Global.SetLength(ref KeyBuff, KeySize);
				if (SBMSKeyBlob.__Global.ParseMSKeyBlob(Blob, ref KeyBuff, ref KeySize, out BitCnt) == 0)
				{
					MSize = 0;
					SBUtils.__Global.SetLength(ref KeyBuff, KeySize);
					SBRSA.__Global.DecodePublicKey(KeyBuff, ref M, ref MSize, ref E, ref ESize, ref AlgID, true);
					SBUtils.__Global.SetLength(ref M, MSize);
					SBUtils.__Global.SetLength(ref E, ESize);
					if (SBRSA.__Global.DecodePublicKey(KeyBuff, ref M, ref MSize, ref E, ref ESize, ref AlgID, true))
					{
						SBUtils.__Global.SetLength(ref M, MSize);
						SBUtils.__Global.SetLength(ref E, ESize);
						M = SBUtils.__Global.TrimLeadingZeros(M);
						E = SBUtils.__Global.TrimLeadingZeros(E);
						// Both byte arrays must be equal after trimming; a modulus match with a
						// different exponent is no match.
						Result = SBUtils.__Global.CompareMem(M, CertRSAM) && SBUtils.__Global.CompareMem(E, CertRSAE);
						if (Result)
						{
							ContainerName = ContNameStr;
							ProvName = ProvStr;
							ProvType = ProvTp;
							KeySpec = KeySp;
						}
					}
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Adds the encoded certificate to the named store, opened separately from the cached
		/// handles. It optionally copies or binds a private key, then reopens the whole view; a
		/// memory storage instead keeps the certificate in its cached store and lists. A
		/// failure from CertAddEncodedCertificateToStore throws, and error -2146885627 is reported
		/// as EElDuplicateCertError.
		/// </summary>
		protected void InternalAdd(TElX509Certificate Certificate, String StoreName, bool CopyPrivateKey, bool Exportable, bool Protected, bool BindToExistingPrivateKey, String PrivateKeyContainerName)
		{
			TElWinCertStorage _self = this;
			IntPtr HStore;
			IntPtr Context = IntPtr.Zero;
			IntPtr Buf;
			uint Res;
			byte[] KeyBuff;
			int Err;
			int KeySize;
			uint Rights;
			IntPtr Str;
			String ContName = default;
			String ProvName = default;
			uint ProvType = default;
			uint KeySpec = default;
			uint AddDisposition;
			bool InMemory = false;
			SBUtils.__Global.CheckLicenseKey();
			// The matching key is looked up before any store is opened, so a failed search throws
			// with no side effects.
			if (BindToExistingPrivateKey && !_self.FindMatchingPrivateKey(Certificate, PrivateKeyContainerName, ref ContName, ref ProvName, ref ProvType, ref KeySpec))
			throw new ESecureBlackboxError("Matching private key not found");
			FRebuildChains = true;
			Rights = TElWinCertStorage.MetaClass.instance.SetupAccessRights(FAccessType);
			if (FReadOnly)
			Rights |= 32768;
			if (_self.StorageType == TSBStorageType.stSystem)
			{
				Str = SBUtils.__Global.StringToCoTaskMemUni(StoreName);
				try
				{
					HStore = SBWinCrypt.__Global.CertOpenStore("System", 65537, 0, Rights, Str);
				}
				finally
				{
					Marshal.FreeCoTaskMem(Str);
				}
				// The fallback opens the store by name alone, without the configured access type
				// or rights.
				if (HStore == IntPtr.Zero && FTryCurrentUser)
				HStore = SBWinCrypt.__Global.CertOpenSystemStore(0, StoreName);
			}
			else
			if (FStorageType == TSBStorageType.stRegistry)
			HStore = _self.OpenRegistryStore(StoreName, Rights);
			else
			if (FStorageType == TSBStorageType.stLDAP)
			HStore = _self.OpenLDAPStore(StoreName, Rights);
			else
			if (_self.StorageType == TSBStorageType.stMemory)
			{
				// The memory store lives in the cached handles; it is opened here when Open has not.
				if (FSystemStoresCtx == null || FSystemStoresCtx.Length == 0 || FSystemStoresCtx[0] == IntPtr.Zero)
				{
					SBUtils.__Global.SetLength(ref FSystemStoresCtx, 1);
					FSystemStoresCtx[0] = SBWinCrypt.__Global.CertOpenStore("Memory", 0, 0, 0, IntPtr.Zero);
				}
				InMemory = true;
				HStore = FSystemStoresCtx[0];
			}
			else
			HStore = IntPtr.Zero;
			// AllowDuplicates selects add disposition 4, otherwise 1.
			if (FAllowDuplicates)
			AddDisposition = 4;
			else
			AddDisposition = 1;
			if (HStore != IntPtr.Zero)
			{
				// The DER bytes are copied into unmanaged memory for the native call, and the
				// memory is freed even if the add throws.
				Buf = Marshal.AllocCoTaskMem(Certificate.CertificateSize);
				try
				{
					Marshal.Copy(Certificate.CertificateBinary, 0, Buf, Certificate.CertificateSize);
					Res = SBWinCrypt.__Global.CertAddEncodedCertificateToStore(HStore, 1, Buf, (uint) Certificate.CertificateSize, AddDisposition, ref Context);
				}
				finally
				{
					Marshal.FreeCoTaskMem(Buf);
				}
				if (Res != 0)
				{
					try
					{
						// With CopyPrivateKey set, a certificate that has no private key is still
						// added, just without a key.
						if (CopyPrivateKey)
						{
							if (Certificate.PrivateKeyExists)
							{
								KeySize = 0;
								KeyBuff = SBUtils.__Global.EmptyBuffer;
								Certificate.SaveKeyToBuffer(ref KeyBuff, ref KeySize);
								if (KeySize == 0)
								throw new EElCertStorageError("Failed to retrieve certificate private key");
								_self.SetPrivateKeyForCertificate(Context, Certificate, Exportable, Protected);
							}
						}
						else
						if (BindToExistingPrivateKey)
						_self.SetPrivateKeyForCertificate(Context, ProvName, ContName, ProvType, KeySpec);
						Certificate.StorageName = StoreName;
						// A memory store is not reopened, so the new certificate is appended to
						// all three parallel lists under the write lock, with store index 0 and a
						// null cache slot.
						if (InMemory)
						{
							FSharedResource.WaitToWrite();
							FCtxList.Add((object) SBWinCrypt.__Global.CertDuplicateCertificateContext(Context));
							FStoreIndexes.Add((object) 0);
							FList.Add(null);
							FSharedResource.Done();
						}
					}
					finally
					{
						// The context returned by the add is always released; the memory store
						// handle stays open because it belongs to FSystemStoresCtx.
						SBWinCrypt.__Global.CertFreeCertificateContext(Context);
						if (!InMemory)
						SBWinCrypt.__Global.CertCloseStore(HStore, 0);
					}
				}
				else
				{
					Err = Marshal.GetLastWin32Error();
					if (!InMemory)
					SBWinCrypt.__Global.CertCloseStore(HStore, 0);
					if (Err == -2146885627)
					throw new EElDuplicateCertError("Certificate already exists", -2146885627, 0);
					throw new EElCertStorageError("Failed to add certificate to Windows storage due to error ", Err, 0);
				}
			}
			else
			throw new ESecureBlackboxError("Failed to open storage");
			// For every other storage type the whole view is reloaded, so indices of existing
			// certificates may change after an add.
			if (!InMemory)
			_self.HandleStoresChange(FStores);
		}
		
		/// <summary>
		/// Returns the certificate at Index, building and caching it on first access; an index out
		/// of range returns null rather than throwing.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override TElX509Certificate GetCertificates(int Index)
		{
			TElWinCertStorage _self = this;
			IntPtr HContext;
			SBWinCrypt.CERT_CONTEXT cc;
			byte[] Buff = default;
			int Cnt;
			int I;
			int J;
			int Ind;
			TElX509Certificate Cert;
			SBUtils.__Global.CheckLicenseKey();
			FSharedResource.WaitToRead();
			if (Index >= FList.Count || Index < 0)
			{
				Cert = null;
				FSharedResource.Done();
				return Cert;
			}
			if (Index < FList.Count)
			{
				// A cached object is returned as it is, so repeated calls give the same instance.
				Cert = FList[Index] as TElX509Certificate;
				if (Cert != null)
				{
					FSharedResource.Done();
					return Cert;
				}
			}
			try
			{
				Cert = new TElX509Certificate((TSBComponentBase) null);
				Cert.CryptoProvider = _self.GetSuitableCryptoProvider();
				Cert.CertStorage = this;
				Ind = (System.Int32) FStoreIndexes[Index];
				Cnt = 0;
				Cert.StorageName = "";
				// Without physical stores the store index is the FStores index; otherwise the flat
				// index is turned back into a "store\physical" pair, for example index 2 with two
				// physical stores gives FStores[1] + "\" + FPhysicalStores[0].
				if (FPhysicalStores.Count == 0 && Ind < FStores.Count && Ind >= 0)
				Cert.StorageName = FStores[Ind];
				else
				{
					// The inner break leaves Cnt equal to Ind, so the outer test stops as well;
					// when nothing matches, StorageName stays empty.
					for (I = 0; I < FStores.Count; I++)
					{
						for (J = 0; J < FPhysicalStores.Count; J++)
						{
							if (Cnt == Ind)
							{
								Cert.StorageName = FStores[I] + "\\" + FPhysicalStores[J];
								break;
							}
							Cnt++;
						}
						if (Cnt == Ind)
						break;
					}
				}
				HContext = (IntPtr) FCtxList[Index];
				cc = new SBWinCrypt.CERT_CONTEXT();
				Marshal.PtrToStructure(HContext, (object) cc);
				SBUtils.__Global.SetLength(ref Buff, (System.Int32) cc.cbCertEncoded);
				Marshal.Copy(cc.pbCertEncoded, Buff, 0, (System.Int32) cc.cbCertEncoded);
				// Parse errors are swallowed, so a certificate that fails to load is still cached
				// and returned.
				try
				{
					Cert.LoadFromBuffer(Buff);
				}
				catch
				{
				}
				// The certificate gets its own duplicate of the native context, separate from the
				// one in FCtxList.
				Cert.CertHandle = SBWinCrypt.__Global.CertDuplicateCertificateContext(HContext);
				FList[Index] = Cert;
				Cert.BelongsTo = EBelongsTo.btCertStorage;
			}
			finally
			{
				FSharedResource.Done();
			}
			return Cert;
		}
		
		/// <summary>
		/// Native contexts and store handles are released in every case, but the managed lists are
		/// freed only when Disposing is true; base.Dispose runs even if that cleanup throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			TElWinCertStorage _self = this;
			if (!FDisposed)
			{
				try
				{
					_self.ClearInfo();
					if (Disposing)
					{
						object Obj = FList;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FList = Obj as TSBDisposableObjectList;
						Obj = FCtxList;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FCtxList = Obj as System.Collections.ArrayList;
						Obj = FStores;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FStores = Obj as TElStringList;
						Obj = FPhysicalStores;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FPhysicalStores = Obj as TElStringList;
						Obj = FStoreIndexes;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FStoreIndexes = Obj as System.Collections.ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		/// <summary>
		/// Both store lists are wired to HandleStoresChange, so every change to them reopens the
		/// whole view. The defaults are system stores for the current user, with duplicates allowed
		/// and the current-user fallback on.
		/// </summary>
		public TElWinCertStorage(Component Owner) : base(Owner)
		{
			FStores = new TElStringList();
			FPhysicalStores = new TElStringList();
			FStores.OnChange += new TNotifyEvent(HandleStoresChange);
			FPhysicalStores.OnChange += new TNotifyEvent(HandleStoresChange);
			FList = new TSBDisposableObjectList();
			FCtxList = new System.Collections.ArrayList();
			FStoreIndexes = new System.Collections.ArrayList();
			FStorageType = TSBStorageType.stSystem;
			FAccessType = TSBStorageAccessType.atCurrentUser;
			FProvider = TSBStorageProviderType.ptDefault;
			FReadOnly = false;
			FTryCurrentUser = true;
			FAllowDuplicates = true;
		}
		
		/// <summary>
		/// Adds to the first configured store, or to "ROOT" when none is set, with an exportable
		/// and protected key copy if CopyPrivateKey is true.
		/// </summary>
		public override void Add(TElX509Certificate Certificate, [Optional, DefaultParameterValue(true)] bool CopyPrivateKey)
		{
			TElWinCertStorage _self = this;
			if (FStores.Count == 0)
			_self.Add(Certificate, "ROOT", CopyPrivateKey, true, true);
			else
			_self.Add(Certificate, FStores[0], CopyPrivateKey, true, true);
		}
		
		public void Add(TElX509Certificate Certificate, String StoreName, [Optional, DefaultParameterValue(false)] bool CopyPrivateKey, [Optional, DefaultParameterValue(true)] bool Exportable, [Optional, DefaultParameterValue(true)] bool Protected)
		{
			TElWinCertStorage _self = this;
			_self.InternalAdd(Certificate, StoreName, CopyPrivateKey, Exportable, Protected, false, "");
		}
		
		/// <summary>
		/// Binds the certificate to an existing matching key instead of copying one; an empty
		/// container name makes the search cover every container.
		/// </summary>
		public void Add(TElX509Certificate Certificate, bool BindToExistingPrivateKey, String StoreName, String PrivateKeyContainerName)
		{
			TElWinCertStorage _self = this;
			_self.InternalAdd(Certificate, StoreName, false, false, false, BindToExistingPrivateKey, PrivateKeyContainerName);
		}
		
		/// <summary>
		/// Deletes the certificate at Index from its native store and then from all three parallel
		/// lists, so later indices shift down by one.
		/// </summary>
		public override void Remove(int Index)
		{
			IntPtr Dupl;
			SBUtils.__Global.CheckLicenseKey();
			if (Index >= FList.Count || Index < 0)
			throw new EElCertStorageError("Index out of bounds");
			Dupl = (IntPtr) FCtxList[Index];
			// CertDeleteCertificateFromStore frees the context it is given, so a duplicate is
			// passed and the cached context is released separately after success.
			Dupl = SBWinCrypt.__Global.CertDuplicateCertificateContext(Dupl);
			if (SBWinCrypt.__Global.CertDeleteCertificateFromStore(Dupl) != 0)
			{
				SBWinCrypt.__Global.CertFreeCertificateContext((IntPtr) FCtxList[Index]);
				FCtxList.RemoveAt(Index);
				FList.RemoveAt(Index);
				FStoreIndexes.RemoveAt(Index);
			}
			else
			throw new EElCertStorageError("Unable to delete certificate");
		}
		
		/// <summary>
		/// Reloads the view from the current store settings, picking up changes made outside this
		/// object.
		/// </summary>
		public void Refresh()
		{
			TElWinCertStorage _self = this;
			_self.Open();
		}
		
		/// <summary>
		/// Builds and caches every certificate object up front by calling GetCertificates for each
		/// index.
		/// </summary>
		public void PreloadCertificates()
		{
			TElWinCertStorage _self = this;
			int I;
			for (I = 0; I < _self.Count; I++)
			{
				GetCertificates(I);
			}
		}
		
		/// <summary>
		/// Creates a system store by opening it with the configured rights plus bit 8192 and
		/// closing it at once; a zero handle throws with the Win32 error.
		/// </summary>
		public void CreateStore(String StoreName)
		{
			TElWinCertStorage _self = this;
			IntPtr HStore;
			uint Rights;
			Rights = TElWinCertStorage.MetaClass.instance.SetupAccessRights(FAccessType);
			if (FReadOnly)
			Rights |= 32768;
			IntPtr Str = SBUtils.__Global.StringToCoTaskMemUni(StoreName);
			try
			{
				HStore = SBWinCrypt.__Global.CertOpenStore("System", 65537, 0, (Rights | 8192), Str);
			}
			finally
			{
				Marshal.FreeCoTaskMem(Str);
			}
			if (HStore != IntPtr.Zero)
			SBWinCrypt.__Global.CertCloseStore(HStore, 0);
			else
			{
				int Err;
				Err = Marshal.GetLastWin32Error();
				throw new EElCertStorageError("Win32 error " + Err);
			}
		}
		
		/// <summary>
		/// Deletes a system store by calling CertOpenStore with bit 16 added to the rights; the
		/// result is judged by GetLastWin32Error, and a nonzero code throws.
		/// </summary>
		public void DeleteStore(String StoreName)
		{
			TElWinCertStorage _self = this;
			uint Rights;
			Rights = TElWinCertStorage.MetaClass.instance.SetupAccessRights(FAccessType);
			if (FReadOnly)
			Rights |= 32768;
			IntPtr Str = SBUtils.__Global.StringToCoTaskMemUni(StoreName);
			try
			{
				SBWinCrypt.__Global.CertOpenStore("System", 65537, 0, (Rights | 16), Str);
			}
			finally
			{
				Marshal.FreeCoTaskMem(Str);
			}
			{
				int Err;
				Err = Marshal.GetLastWin32Error();
				if (Err != 0)
				throw new EElCertStorageError("Win32 error " + Err);
			}
		}

		/// <summary>
		/// Lists containers of the provider chosen in Provider, appending to List.
		/// </summary>
		public void ListKeyContainers(TElStringList List)
		{
			TElWinCertStorage _self = this;
			_self.ListKeyContainers(List, FProvider);
		}
		
		/// <summary>
		/// Returns the container names as a plain array, collected through a temporary list that is
		/// freed afterwards.
		/// </summary>
		public string[] ListKeyContainers()
		{
			TElWinCertStorage _self = this;
			TElStringList SL = new TElStringList();
			int I;
			string[] Result = default;
			try
			{
				_self.ListKeyContainers(SL);
				SBUtils.__Global.SetLength(ref Result, SL.Count);
				for (I = 0; I < SL.Count; I++)
				{
					Result[I] = SL[I];
				}
			}
			finally
			{
				object Obj = SL;
				SBUtils.__Global.FreeAndNil(ref Obj);
				SL = Obj as TElStringList;
			}
			return Result;
		}
		
		/// <summary>
		/// Appends every key container name of the given provider to List without clearing it
		/// first; the verify-only context is always released in finally.
		/// </summary>
		public void ListKeyContainers(TElStringList List, TSBStorageProviderType ProvType)
		{
			TElWinCertStorage _self = this;
			String ProvName;
			uint ProviderType;
			uint Flag;
			uint HProv = default;
			int Err;
			uint Rights;
			uint Len;
			IntPtr Cont;
			String Name = default;
			ProvName = GetProviderString(ProvType);
			// ptDefault always uses provider type 1; other choices use GetProviderType with
			// algorithm 0.
			if (ProvType == TSBStorageProviderType.ptDefault)
			ProviderType = 1;
			else
			ProviderType = GetProviderType(ProvType, 0);
			if (ProvName == null || ProvName.Length == 0)
			ProvName = null;
			if (_self.AccessType >= TSBStorageAccessType.atLocalMachine && _self.AccessType <= TSBStorageAccessType.atUsers)
			Flag = 32;
			else
			Flag = 0;
			Flag = (4026531840) // CRYPT_VERIFYCONTEXT
			| Flag;
			if (SBWinCrypt.__Global.CryptAcquireContext(ref HProv, "", ProvName, ProviderType, Flag) == 0)
			{
				Err = Marshal.GetLastWin32Error();
				throw new EElCertStorageError("Win32 error " + Err);
			}
			try
			{
				Len = 0;
				SBWinCrypt.__Global.CryptGetProvParam(HProv, 2, IntPtr.Zero, ref Len, 1);
				Cont = Marshal.AllocCoTaskMem((System.Int32) Len);
				try
				{
					Rights = SBWinCrypt.__Global.CryptGetProvParam(HProv, 2, Cont, ref Len, 1);
					if (Rights != 0)
					Name = Marshal.PtrToStringUni(Cont);
				}
				finally
				{
					Marshal.FreeCoTaskMem(Cont);
				}
				// Each step queries the name size with a null buffer first; flag 1 fetched the
				// first name and flag 2 fetches each next one until the call returns 0.
				do
				{
					if (Rights == 0)
					break;
					List.Add(Name);
					Len = 0;
					SBWinCrypt.__Global.CryptGetProvParam(HProv, 2, IntPtr.Zero, ref Len, 2);
					Cont = Marshal.AllocCoTaskMem((System.Int32) Len);
					try
					{
						Rights = SBWinCrypt.__Global.CryptGetProvParam(HProv, 2, Cont, ref Len, 2);
						if (Rights != 0)
						Name = Marshal.PtrToStringUni(Cont);
					}
					finally
					{
						Marshal.FreeCoTaskMem(Cont);
					}
				}
				while (true);
			}
			finally
			{
				SBWinCrypt.__Global.CryptReleaseContext(HProv, 0);
			}
		}
		
		/// <summary>
		/// Deletes the named key container from the provider chosen in Provider; a null or empty
		/// name does nothing.
		/// </summary>
		public void DeleteKeyContainer(String ContainerName)
		{
			TElWinCertStorage _self = this;
			uint Flag;
			uint ProviderType;
			uint HProv = default;
			String ProvName;
			int Err;
			if (ContainerName != null && ContainerName.Length != 0)
			{
				if (_self.AccessType >= TSBStorageAccessType.atLocalMachine && _self.AccessType <= TSBStorageAccessType.atUsers)
				Flag = 32;
				else
				Flag = 0;
				ProvName = GetProviderString(FProvider);
				ProviderType = GetProviderType(FProvider, 0);
				// With ptDefault the name is empty and GetProviderType(ptDefault, 0) gives type 1.
				if (SBWinCrypt.__Global.CryptAcquireContext(ref HProv, ContainerName, ProvName, ProviderType, (16) // CRYPT_DELETEKEYSET
				| Flag) == 0)
				{
					Err = Marshal.GetLastWin32Error();
					throw new EElCertStorageError("Win32 error " + Err);
				}
			}
		}
		#endregion
		
		#region Properties

		public int Count
		{
			get
			{
				return GetCount();
			}
			
		}
		
		/// <summary>
		/// Indexed access to the certificates, named "Certificates" for other .NET languages; it
		/// gives null for an index out of range.
		/// </summary>
		[IndexerName("Certificates")]
		public TElX509Certificate this[int Index]
		{
			get
			{
				return GetCertificates(Index);
			}
			
		}
		
		/// <summary>
		/// Read only by InternalAdd when a system store fails to open.
		/// </summary>
		public bool TryCurrentUser
		{
			get
			{
				return FTryCurrentUser;
			}
			
			set
			{
				FTryCurrentUser = value;
			}
			
		}
		
		public TElStringList SystemStores
		{
			get
			{
				return FStores;
			}
			
			set
			{
				TElWinCertStorage _self = this;
				_self.SetStores(value);
			}
			
		}
		
		public TElStringList PhysicalStores
		{
			get
			{
				return FPhysicalStores;
			}
			
			set
			{
				TElWinCertStorage _self = this;
				_self.SetPhysicalStores(value);
			}
			
		}
		
		public TSBStorageType StorageType
		{
			get
			{
				return FStorageType;
			}
			
			set
			{
				TElWinCertStorage _self = this;
				_self.SetStorageType(value);
			}
			
		}
		
		public TSBStorageAccessType AccessType
		{
			get
			{
				return FAccessType;
			}
			
			set
			{
				TElWinCertStorage _self = this;
				_self.SetAccessType(value);
			}
			
		}
		
		/// <summary>
		/// Setting the provider does not reopen stores; it is read when keys are imported, matched,
		/// listed or deleted.
		/// </summary>
		public TSBStorageProviderType Provider
		{
			get
			{
				return FProvider;
			}
			
			set
			{
				FProvider = value;
			}
			
		}
		
		/// <summary>
		/// Takes effect at the next Open, Add or store creation or deletion; it does not reopen the
		/// stores by itself.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return FReadOnly;
			}
			
			set
			{
				FReadOnly = value;
			}
			
		}
		
		public TElCustomCryptoProvider CryptoProvider
		{
			get
			{
				return FCryptoProvider;
			}
			
			set
			{
				FCryptoProvider = value;
			}
			
		}
		
		public bool AllowDuplicates
		{
			get
			{
				return FAllowDuplicates;
			}
			
			set
			{
				FAllowDuplicates = value;
			}
			
		}
		#endregion
		
		/// <summary>
		/// Returns the shared metaclass singleton, giving callers access to its static operations
		/// and factories.
		/// </summary>
		override public TElCustomCertStorage.MetaClass GetMetaClass()
		{
			return SBWinCertStorage.TElWinCertStorage.MetaClass.instance;
		}
		
		/// <summary>
		/// Static wrappers that forward to the metaclass singleton, so callers need no instance.
		/// </summary>
		public static void GetAvailablePhysicalStores(String SystemStore, TElStringList Stores, TSBStorageAccessType AccessType)
		{
			SBWinCertStorage.TElWinCertStorage.MetaClass.instance.GetAvailablePhysicalStores(SystemStore, Stores, AccessType);
		}
		
		public static void GetAvailableStores(TElStringList Stores, TSBStorageAccessType AccessType)
		{
			SBWinCertStorage.TElWinCertStorage.MetaClass.instance.GetAvailableStores(Stores, AccessType);
		}
		
		private static uint GetProviderType(TSBStorageProviderType Prov, int Alg)
		{
			return SBWinCertStorage.TElWinCertStorage.MetaClass.instance.GetProviderType(Prov, Alg);
		}
		
		private static String GetProviderString(TSBStorageProviderType Prov)
		{
			return SBWinCertStorage.TElWinCertStorage.MetaClass.instance.GetProviderString(Prov);
		}
		
		private static uint SetupAccessRights(TSBStorageAccessType Access)
		{
			return SBWinCertStorage.TElWinCertStorage.MetaClass.instance.SetupAccessRights(Access);
		}
	}
}
