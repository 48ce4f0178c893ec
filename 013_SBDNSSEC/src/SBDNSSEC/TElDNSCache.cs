/*
 * A resource-record set used as a cache. Add appends a separate copy of every record in another
 * set, and each copy is built by the inherited CreateResourceByType so it gets the class that
 * matches its resource type.
 */
using System;
using SBUtils;
using SBDNSSECTypes;
using SBDNSSECUtils;

namespace SBDNSSEC
{
	public class TElDNSCache : TElDNSResourceRecordSet
	{
		public void Add(TElDNSResourceRecordSet Records)
		{
			int I;
			TElDNSResourceRecord Rr;
			int stop0 = Records.Count - 1;
			I = 0;
			if (I <= stop0)
				do
				{
					// The record is copied, not stored by reference, so later changes to the
					// source set do not reach the cache. An empty source skips the loop because
					// stop0 is -1.
					Rr = CreateResourceByType(Records[I].ResourceType);
					Rr.Assign(Records[I]);
					FList.Add(Rr);
					I++;
				}
				while (I != stop0 + 1);
		}

		public new class MetaClass : TElDNSResourceRecordSet.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			internal static new readonly MetaClass instance = new MetaClass();
			public new static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			
			public override object @new()
			{
				return new TElDNSCache();
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElDNSCache);
				}
			}
		}
		public override TElDNSResourceRecordSet.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
	}
}
