/*
 * Holds the EDNS options of a DNS message: an enabled switch, the 16-bit flags word, the payload
 * size, the extended response code and the version. DNSSECOK reads and writes only the top bit of
 * FFlags through GetDNSSECOK and SetDNSSECOK, while Flags exposes the whole word, so both views
 * share one field. Assign fills every field either from another instance or from a parsed
 * TElDNSExtensionsRecord.
 */
using System;
using SBUtils;
using SBDNSSECUtils;
using SBDNSSECTypes;


namespace SBDNSSEC
{
	public class TElDNSMessageExtensions
	{
		protected internal bool FEnabled;
    
		protected internal ushort FFlags;
    
		protected internal ushort FPayloadSize;

		protected internal ushort FResponseCode;
    
		protected internal byte FVersion;

		protected internal bool GetDNSSECOK() 
		{
			// The DO flag is bit 15: Flags 0x8001 reads as true and 0x0001 reads as false.
			return (FFlags & 0x8000) != 0;
		}

		protected internal void SetDNSSECOK(bool Value)
		{
			// Only bit 15 changes. Clearing with 0x7FFF turns 0x8001 into 0x0001 and keeps the
			// other flag bits.
			if (Value)
				FFlags |= 0x8000;
			else
				FFlags &= 0x7FFF;
		}

		public TElDNSMessageExtensions()
			: base()
		{
			FEnabled = false;
			FFlags = 0;
			FPayloadSize = 0;
			FResponseCode = 0;
			FVersion = 0;
		}

		/// <summary>
		/// Any other source type, including null, leaves every field unchanged.
		/// </summary>
		public virtual void Assign(object Source)
		{
			if (Source is TElDNSMessageExtensions)
			{
				FEnabled = (Source as TElDNSMessageExtensions).FEnabled;
				FFlags = (Source as TElDNSMessageExtensions).FFlags;
				FPayloadSize = (Source as TElDNSMessageExtensions).FPayloadSize;
				FResponseCode = (Source as TElDNSMessageExtensions).FResponseCode;
				FVersion = (Source as TElDNSMessageExtensions).FVersion;
			}
			else if (Source is TElDNSExtensionsRecord)
			{
				// Taking values from an extensions record marks the extensions as present,
				// whatever Enabled held before.
				FEnabled = true;
				FFlags = (Source as TElDNSExtensionsRecord).Flags;
				FPayloadSize = (Source as TElDNSExtensionsRecord).PayloadSize;
				FResponseCode = (Source as TElDNSExtensionsRecord).ResponseCode;
				FVersion = (Source as TElDNSExtensionsRecord).Version;
			}
		}

		public virtual void Clear()
		{
			FEnabled = false;
			FFlags = 0;
			FPayloadSize = 0;
			FResponseCode = 0;
			FVersion = 0;
		}

		public bool Enabled 
		{
			get 
			{
				return FEnabled;
			}
			set 
			{
				FEnabled = value;
			}
		}

		public bool DNSSECOK 
		{
			get 
			{
				return GetDNSSECOK();
			}
			set 
			{
				SetDNSSECOK(value);
			}
		}

		public ushort Flags 
		{
			get 
			{
				return FFlags;
			}
			set 
			{
				FFlags = value;
			}
		}

		public ushort PayloadSize 
		{
			get 
			{
				return FPayloadSize;
			}
			set 
			{
				FPayloadSize = value;
			}
		}

		public ushort ResponseCode 
		{
			get 
			{
				return FResponseCode;
			}
			set 
			{
				FResponseCode = value;
			}
		}

		public byte Version 
		{
			get 
			{
				return FVersion;
			}
			set 
			{
				FVersion = value;
			}
		}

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
				return new TElDNSMessageExtensions();
			}
			
			public virtual System.Type ActualType
			{
				get
				{
					return typeof(TElDNSMessageExtensions);
				}
			}
		}
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
	}
}
