/*
 * Holds socket binding settings, DNS resolver settings, and a string list whose items each carry
 * an attached object. When enabled, TElDNSSettings.ResolveHostName first accepts a literal IP
 * address, then builds a resolver from its own settings. It looks up IPv6 and then IPv4 records,
 * raises OnResolve after each lookup, and returns the first accepted address. TElStringList keeps
 * fObjects at the same length and order as its strings through its own insert, remove, swap,
 * reverse and sort members. Its change notifications are held back while BeginUpdate calls are
 * open and fire once at the matching EndUpdate.
 */
using System;
using System.Collections;
using System.Text;

namespace SBSocket
{
	
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElCustomSocketBinding
	{
		/// <summary>
		/// A null Source is ignored and leaves both fields unchanged.
		/// </summary>
		public virtual void  Assign(TElCustomSocketBinding Source)
		{
			if (Source != null)
			{
				FLocalIntfAddress = Source.FLocalIntfAddress;
				FPort = Source.FPort;
			}
		}
		
		public string LocalIntfAddress
		{
			get
			{
				return FLocalIntfAddress;
			}
			set
			{
				FLocalIntfAddress = value;
			}
		}
		
		
		public  int Port
		{
			get
			{
				return FPort;
			}
			set
			{
				FPort = value;
			}
		}

		protected int FPort;

		protected string FLocalIntfAddress;
	}
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElClientSocketBinding : TElCustomSocketBinding
	{
		/// <summary>
		/// The port range is copied only when Source is also a client binding; any other source
		/// leaves PortRangeFrom and PortRangeTo as they were.
		/// </summary>
		public override void Assign(TElCustomSocketBinding Source)
		{
			base.Assign(Source);
			if (Source is TElClientSocketBinding)
			{
				FPortRangeFrom = (Source as TElClientSocketBinding).FPortRangeFrom;
				FPortRangeTo = (Source as TElClientSocketBinding).FPortRangeTo;
			}
		}
		
		public int PortRangeFrom
		{
			get
			{
				return FPortRangeFrom;
			}
			set
			{
				FPortRangeFrom = value;
			}
		}

		public int PortRangeTo
		{
			get
			{
				return FPortRangeTo;
			}
			set
			{
				FPortRangeTo = value;
			}
		}

		protected int FPortRangeFrom;

		protected int FPortRangeTo;
	}
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElDNSSettings
	{
		/// <summary>
		/// Forwards to the overridable DoKeyNeeded with the sender dropped, so handlers see this
		/// settings object as the sender.
		/// </summary>
		internal void HandleKeyNeeded(object Sender, string Owner, ushort KeyTag, byte Algorithm, ref SBDNSSECTypes.TElDNSPublicKeyRecord Key, ref bool ReleaseKey)
		{
			DoKeyNeeded(Owner,KeyTag,Algorithm,ref Key,ref ReleaseKey);
		}

		internal void HandleKeyValidate(object Sender, SBDNSSECTypes.TElDNSPublicKeyRecord Key, ref bool Valid)
		{
			DoKeyValidate(Key,ref Valid);
		}
		
		protected virtual void  DoKeyNeeded(string Owner, ushort KeyTag, byte Algorithm, ref SBDNSSECTypes.TElDNSPublicKeyRecord Key, ref bool ReleaseKey)
		{
			if (FOnKeyNeeded != null)
				FOnKeyNeeded(this,Owner,KeyTag,Algorithm,ref Key,ref ReleaseKey);
		}
		
		protected virtual void  DoKeyValidate(SBDNSSECTypes.TElDNSPublicKeyRecord Key, ref bool Valid)
		{
			if (FOnKeyValidate != null)
				FOnKeyValidate(this,Key,ref Valid);
		}
		
		protected virtual void  DoResolve(string HostName, SBDNSSECTypes.TElDNSResourceRecordSet Response, int ResolveResult, byte SecurityStatus)
		{
			if (FOnResolve != null)
				FOnResolve(this,HostName,Response,ResolveResult,SecurityStatus);
		}

		/// <summary>
		/// 0x0035 is 53, the standard DNS port; 0x0BB8 is 3000 and 0x3A98 is 15000. Resolution
		/// through the DNS path stays off until Enabled is set.
		/// </summary>
		public TElDNSSettings()
		{
			FAllowStatuses = 0x0B;
			FEnabled = false;
			FPort = 0x0035;
			FServers = new SBStringList.TElStringList();
			FQueryTimeout = 0x0BB8;
			FTotalTimeout = 0x3A98;
			FUseIPv6 = false;
			FUseSecurity = true;
		}
		
		/// <summary>
		/// Source must not be null. Servers are copied by content into the existing list, and event
		/// handlers are not copied.
		/// </summary>
		public virtual void  Assign(TElDNSSettings Source)
		{
			FAllowStatuses = Source.FAllowStatuses;
			FEnabled = Source.FEnabled;
			FPort = Source.FPort;
			FServers.Assign(Source.FServers);
			FQueryTimeout = Source.FQueryTimeout;
			FTotalTimeout = Source.FTotalTimeout;
			FUseIPv6 = Source.FUseIPv6;
			FUseSecurity = Source.FUseSecurity;
		}

		/// <summary>
		/// The UseIPv6 argument, not the FUseIPv6 field, decides whether an IPv6 lookup is tried.
		/// When Enabled is false, resolution is handed to the global ResolveHostName.
		/// </summary>
		public System.Net.IPAddress ResolveHostName(string HostName, bool UseIPv6)
		{
			System.Net.IPAddress Result = default(System.Net.IPAddress);
			int ResolveResult = 0;
			SBDNSSEC.TElDNSResolver Resolver = null;
			SBDNSSECTypes.TElDNSResourceRecordSet Response = null;
			byte SecurityStatus = 0;
			if (FEnabled)
			{
				try
				{
					// A literal address skips DNS. An IPv6 literal while UseIPv6 is false is
					// discarded and the name goes on to lookup. A parse failure is swallowed and
					// also leads to lookup.
					Result = System.Net.IPAddress.Parse(HostName);
					if (((Result.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) && (!UseIPv6)))
						Result = null;
					else
						return Result;
				}
				catch 
				{
					Result = null;
				}
				Result = null;
				try
				{
					Resolver = __Global.CreateResolver(this);
					// One record set is reused for both the IPv6 and IPv4 lookups, and it is freed
					// in the inner finally before the resolver is freed in the outer one.
					Response = new SBDNSSECTypes.TElDNSResourceRecordSet();
					try
					{
						if (UseIPv6)
						{
							ResolveResult = Resolver.Lookup(HostName,SBDNSSECTypes.TSBDNSResourceType.dnsIPv6Address,Response,out SecurityStatus);
							// OnResolve is raised after every lookup, whether or not the result is
							// later accepted.
							DoResolve(HostName,Response,ResolveResult,SecurityStatus);
							if (__Global.CheckLookupResult(FUseSecurity,FAllowStatuses,ResolveResult,SecurityStatus))
							{
								try
								{
									// Only the first record is used. If it is not an IPv6 address
									// record, or its text does not parse, the exception is caught
									// and the method falls through to the IPv4 lookup.
									Result = System.Net.IPAddress.Parse((Response[0] as SBDNSSECTypes.TElDNSIPv6AddressRecord).Address);
									// Returning here still runs both finally blocks, so the record
									// set and resolver are released.
									return Result;
								}
								catch 
								{
									Result = null;
								}
							}
						}
						ResolveResult = Resolver.Lookup(HostName,SBDNSSECTypes.TSBDNSResourceType.dnsIPv4Address,Response,out SecurityStatus);
						DoResolve(HostName,Response,ResolveResult,SecurityStatus);
						if (__Global.CheckLookupResult(FUseSecurity,FAllowStatuses,ResolveResult,SecurityStatus))
						{
							try
							{
								// A failure here leaves Result null, which becomes the return
								// value.
								Result = System.Net.IPAddress.Parse((Response[0] as SBDNSSECTypes.TElDNSIPv4AddressRecord).Address);
							}
							catch 
							{
								Result = null;
							}
						}
					}
					finally
					{
						// FreeAndNil takes an object by ref, so the typed variable is passed
						// through a temporary and cast back.
						object tempRefParam = Response;
						SBUtils.__Global.FreeAndNil(ref tempRefParam);
						Response = tempRefParam as SBDNSSECTypes.TElDNSResourceRecordSet;
					}
				}
				finally
				{
					object tempRefParam2 = Resolver;
					SBUtils.__Global.FreeAndNil(ref tempRefParam2);
					Resolver = tempRefParam2 as SBDNSSEC.TElDNSResolver;
				}
				
			}
			else
				Result = __Global.ResolveHostName(HostName,UseIPv6);
			return Result;
		}
		
		protected internal event SBDNSSECTypes.TSBDNSKeyNeededEvent OnKeyNeeded
		{
			add
			{
				FOnKeyNeeded = System.Delegate.Combine(FOnKeyNeeded, value) as SBDNSSECTypes.TSBDNSKeyNeededEvent;
			}
			remove
			{
				FOnKeyNeeded = System.Delegate.Remove(FOnKeyNeeded, value) as SBDNSSECTypes.TSBDNSKeyNeededEvent;
			}
		}
		
		protected internal event SBDNSSECTypes.TSBDNSKeyValidateEvent OnKeyValidate
		{
			add
			{
				FOnKeyValidate = System.Delegate.Combine(FOnKeyValidate, value) as SBDNSSECTypes.TSBDNSKeyValidateEvent;
			}
			remove
			{
				FOnKeyValidate = System.Delegate.Remove(FOnKeyValidate, value) as SBDNSSECTypes.TSBDNSKeyValidateEvent;
			}
		}
		
		protected internal event TSBDNSResolveEvent OnResolve
		{
			add
			{
				FOnResolve = System.Delegate.Combine(FOnResolve, value) as TSBDNSResolveEvent;
			}
			remove
			{
				FOnResolve = System.Delegate.Remove(FOnResolve, value) as TSBDNSResolveEvent;
			}
		}
		
		public byte AllowStatuses
		{
			get
			{
				return FAllowStatuses;
			}
			set
			{
				FAllowStatuses = value;
			}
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

		public  ushort Port
		{
			get
			{
				return FPort;
			}
			set
			{
				FPort = value;
			}
		}
		
		/// <summary>
		/// Copies the items of Value into the existing list rather than replacing the reference, so
		/// the list returned by Servers stays the same instance.
		/// </summary>
		internal void SetServers(SBStringList.TElStringList Value)
		{
			this.FServers.Assign(Value);
		}
		
		public SBStringList.TElStringList Servers
		{
			get
			{
				return FServers;
			}
			set
			{
				SetServers(value);
			}
		}
		
		public  ushort QueryTimeout
		{
			get
			{
				return FQueryTimeout;
			}
			set
			{
				FQueryTimeout = value;
			}
		}

		public  ushort TotalTimeout
		{
			get
			{
				return FTotalTimeout;
			}
			set
			{
				FTotalTimeout = value;
			}
		}

		public  bool UseIPv6
		{
			get
			{
				return FUseIPv6;
			}
			set
			{
				FUseIPv6 = value;
			}
		}

		public  bool UseSecurity
		{
			get
			{
				return FUseSecurity;
			}
			set
			{
				FUseSecurity = value;
			}
		}

		internal byte FAllowStatuses;
		internal bool FEnabled;
		internal  ushort FPort;
		internal SBStringList.TElStringList FServers;
		internal  ushort FQueryTimeout;
		internal  ushort FTotalTimeout;
		internal  bool FUseIPv6;
		internal  bool FUseSecurity;
		internal SBDNSSECTypes.TSBDNSKeyNeededEvent FOnKeyNeeded;
		internal SBDNSSECTypes.TSBDNSKeyValidateEvent FOnKeyValidate;
		internal TSBDNSResolveEvent FOnResolve;
	}
}

namespace SBStringList
{
	
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElStringList : ArrayList
	{
		/// <summary>
		/// With no comparer, items are compared as strings, case-insensitively unless
		/// fCaseSensitive is set; items that are not strings compare as null.
		/// </summary>
		protected int DoCompare(object obj1, object obj2, IComparer comparer)
		{
			if (comparer != null)
				return comparer.Compare(obj1, obj2);
			else
				return string.Compare(obj1 as string,obj2 as string,!fCaseSensitive);
		}
		
		/// <summary>
		/// Partitions around the middle item's value, captured before any swap. It recurses on the
		/// left part and loops on the right part. Every swap is applied to fObjects too, so each
		/// object stays with its string. It raises no change notification; Sort does that.
		/// </summary>
		protected void  QuickSort(int L, int R, IComparer comparer)
		{
	TElStringList self = this;
	int i = 0;
		do 
		{
			i = L;
			int j = R;
			// For example, L=0 and R=4 give pivot index 2.
			int p = (L + R) >> 1;
			object t = base[p];
			while (true)
			{
				while (self.DoCompare(base[i], t, comparer) < 0)
					i++;
				while (self.DoCompare(base[j], t, comparer) > 0)
					j--;
				if (i <= j)
				{
					if (i != j)
					{
						object temp = base[i];
						base[i] = base[j];
						base[j] = temp;
						object temp2 = fObjects[i];
						fObjects[i] = fObjects[j];
						fObjects[j] = temp2;
					}
					i++;
					j--;
				}
				if (i > j)
				{
					break;
				}
			}
			// After partitioning, L..j holds items not greater than the pivot and i..R holds items
			// not less than it.
			if (L < j)
				self.QuickSort(L, j, comparer);
			L = i;
		}
		while (i < R);
}
		
		/// <summary>
		/// While an update is open, the event is only recorded in fChanged and is raised later by
		/// EndUpdate.
		/// </summary>
		protected virtual void  TriggerChange()
		{
			if (FUpdating > 0)
				fChanged = true;
			else
			{
				if (fOnChange != null)
					fOnChange(this);
			}
		}
		
		/// <summary>
		/// Every item, the last included, is followed by CRLF, so ["a","b"] gives "a\r\nb\r\n" and
		/// an empty list gives "".
		/// </summary>
		protected string GetText()
		{
			StringBuilder tmp = new StringBuilder();
			int i = 0;
			if (Count > 0)
			{
				for (i = 0; i <= Count - 1; i++)
				{
					tmp.Append(this[i]);
					tmp.Append("\r\n");
				}
			}
			return tmp.ToString();
		}
		
		/// <summary>
		/// Indices are 1-based. A CR, an LF, or a CRLF pair ends a line, and a trailing line break
		/// adds no empty item. Tracing "a\r\nb": "a" is cut at the CR, st and i1 then skip the LF,
		/// and the leftover "b" is added after the loop. The result is ["a","b"].
		/// </summary>
		protected void  SetText(string Value)
		{
	TElStringList self = this;
	// Clear, each Add and the final TriggerChange happen inside one update, so listeners get a
	// single notification.
	self.BeginUpdate();
    try
    {
			int i1 = 0, i2 = 0, len = 0, st = 0;
			Clear();
			st = 1;
			i1 = 1;
			if (Value != null)
				len = Value.Length;
			else
				len = 0;
			if (len > 0)
			{
				while (true)
				{
					if (i1 > len)
					{
						break;
					}
					if (Value[i1 - 1] != '\r' && Value[i1 - 1] != '\n')
						i1++;
					else
					{
						i2 = i1;
						string s = Value.Substring(st - 1, i2 - st);
						self.Add(s);
						i2++;
						st = i2;
						i1++;
						// Moves past the LF of a CRLF pair so that the pair does not produce an
						// empty item.
						if (i1 > 1 && i1 <= len && Value[i1 - 2] == '\r' && Value[i1 - 1] == '\n')
						{
							st++;
							i1++;
						}
					}
				}
				if (i1 > st)
				{
					string s = Value.Substring(st - 1, i1 - st);
					self.Add(s);
				}
			}
			TriggerChange();
    }
    finally
    {
        self.EndUpdate();
    }
}
		
		protected bool GetCaseSensitive()
		{
			return fCaseSensitive;
		}
		
		protected void  SetCaseSensitive(bool Value)
		{
			fCaseSensitive = Value;
		}
		
		protected string GetString(int index)
		{
			return base[index] as string;
		}
		
		protected void  SetString(int index, string Value)
		{
			base[index] = Value;
			TriggerChange();
		}
		
		protected bool GetSorted()
		{
			return fSorted;
		}
		
		/// <summary>
		/// Switching Sorted on sorts existing items with the default comparison; switching it off
		/// keeps the current order.
		/// </summary>
		protected void  SetSorted(bool bSorted)
		{
	TElStringList self = this;
	if (fSorted != bSorted)
		{
			if (bSorted && Count > 0)
				self.Sort();
			fSorted = bSorted;
			}
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public object GetObject(int index)
		{
			return fObjects[index];
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public void  SetObject(int index, object Value)
		{
			fObjects[index] = Value;
		}
		
		public TElStringList()
		{
			fObjects = new ArrayList();
		}
		
		/// <summary>
		/// Copying goes through Text, so attached objects become null and any string containing CR
		/// or LF is split. A null Source clears the list.
		/// </summary>
		public void  Assign(TElStringList Source)
		{
	TElStringList self = this;
	if (Source != null)
			self.Text = Source.Text;
		else
			self.Text = "";
}
		
		public void  BeginUpdate()
		{
			FUpdating++;
		}
		
		/// <summary>
		/// Calls must pair with BeginUpdate. The flag is cleared before TriggerChange so that the
		/// call, now outside any update, raises OnChange.
		/// </summary>
		public void  EndUpdate()
		{
	TElStringList self = this;
	FUpdating--;
		if (FUpdating == 0 && fChanged)
			{
			fChanged = false;
				TriggerChange();
		}
}
		
		public int Add(string value)
		{
	TElStringList self = this;
	return self.AddObject(value, null);
}
		
		/// <summary>
		/// The bytes are turned into a string by StringOfBytes and added like any other string.
		/// </summary>
		public int Add(byte[] Value)
		{
	TElStringList self = this;
	return self.Add(SBUtils.__Global.StringOfBytes(Value));
}
		
		/// <summary>
		/// Stores the pair as one "name=value" item, which IndexOfName, Name and Value split at the
		/// first '='.
		/// </summary>
		public int Add(string name, string value)
		{
	TElStringList self = this;
	return self.AddObject(name + "=" + value, null);
}
		
		/// <summary>
		/// On a sorted list, Find gives the insertion point that keeps the order; otherwise the
		/// item is appended. The string and its object are inserted at the same index, and that
		/// index is returned.
		/// </summary>
		public int AddObject(string Value, object obj)
		{
	TElStringList self = this;
	self.BeginUpdate();
    try
    {
			int result = 0;
			if (self.Sorted)
				Find(Value, ref result);
			else
				result = Count;
			base.Insert(result, Value);
			fObjects.Insert(result, obj);
			TriggerChange();
			return result;
    }
    finally
    {
        self.EndUpdate();
    }
}
		
		public override void  Clear()
		{
			base.Clear();
			fObjects.Clear();
			TriggerChange();
		}
		
		/// <summary>
		/// Copies the strings and the case and sort flags, then gives the copy its own ArrayList
		/// holding the same object references. Change handlers are not copied.
		/// </summary>
		public override object Clone()
		{
			TElStringList Result = new TElStringList();
			Result.fCaseSensitive = fCaseSensitive;
			Result.fSorted = fSorted;
			Result.AddRange(this);
			Result.fObjects = fObjects.Clone() as ArrayList;
			return Result;
		}
		
		public virtual bool ContainsObject(object item)
		{
			return fObjects.Contains(item);
		}
		
		public virtual void  Exchange(int index1, int index2)
		{
			object t = base[index1];
			object te = null;
			base[index1] = base[index2];
			base[index2] = t;
			te = fObjects[index1];
			fObjects[index1] = fObjects[index2];
			fObjects[index2] = te;
			TriggerChange();
		}
		
		/// <summary>
		/// On a sorted list this is a binary search that keeps moving left after a match, so it
		/// finds the lowest matching index. For ["a","b","b","c"] and "b", I=1 matches and H
		/// becomes 0, so Index ends at 1. On a miss, Index ends at the insertion point. On an
		/// unsorted list it is a linear IndexOf, with Index -1 on a miss.
		/// </summary>
		public virtual bool Find(string S, ref int Index)
		{
	TElStringList self = this;
	bool L;
	int H, I, C;
    if (self.Sorted)
    {
        L = false;
        Index = 0;
        H = Count - 1;
        while (Index <= H)
        {
            // + binds before >>, so this is the midpoint (Index + H) / 2.
            I = Index + H >> 1;
						C = string.Compare(self[I],S,!fCaseSensitive);
            if (C < 0)
                Index = I + 1;
            else
            {
                H = I - 1;
                if (C == 0)
                {
                    L = true;
                    Index = I;
                }
            }
        }
        return L;
    }
    else
    {
        Index = self.IndexOf(S);
        return Index >= 0;
    }
}
		
		/// <summary>
		/// Count is cut back so the range ends at the last object. Index 3 and Count 5 on 6 objects
		/// give 3 items.
		/// </summary>
		public virtual ArrayList GetObjectsRange(int index, int Count)
		{
			if (index + Count > fObjects.Count)
				Count = fObjects.Count - index;
			int i = 0;
			ArrayList result = new ArrayList(Count);
			if (Count > 0)
			{
				for (i = 0; i <= Count - 1; i++)
					result.Add(fObjects[i + index]);
			}
			return result;
		}
		
		/// <summary>
		/// On a sorted list this uses the binary Find and returns -1 on a miss; otherwise it scans
		/// from the start.
		/// </summary>
		public int IndexOf(string Value)
		{
	TElStringList self = this;
	int result = 0;
    if (self.Sorted)
    {
        if (!(Find(Value, ref result)))
            result = -1;
    }
    else
        result = self.IndexOf(Value, 0, Count);
    return result;
}
		
		public int IndexOf(string Value, int StartIndex)
		{
	TElStringList self = this;
	return self.IndexOf(Value, StartIndex, Count - StartIndex);
}
		
		public int IndexOf(string Value, int StartIndex, int Count)
		{
	TElStringList self = this;
	string lwr = null;
		int i = 0, result = 0;
		// Case-insensitive matching compares lowercased copies of each item and of Value.
		if (fCaseSensitive)
		{
		for (i = StartIndex; i <= StartIndex + Count - 1; i++)
		{
				if (self[i].Equals(Value))
			{
					result = i;
					return result;
			}
		}
			result = -1;
		}
		else
		{
			lwr = Value.ToLower();
			for (i = StartIndex; i <= StartIndex + Count - 1; i++)
			{
				if (self[i].ToLower().Equals(lwr))
			{
					result = i;
					return result;
				}
			}
			result = -1;
		}
		return result;
}
		
		public int IndexOfObject(object obj)
		{
			return fObjects.IndexOf(obj);
		}
		
		public int IndexOfObject(object obj, int StartIndex)
		{
			return fObjects.IndexOf(obj, StartIndex, fObjects.Count - StartIndex);
		}
		
		public int IndexOfObject(object obj, int StartIndex, int Count)
		{
			return fObjects.IndexOf(obj, StartIndex, Count);
		}
		
		/// <summary>
		/// Items without '=' are skipped. The text before the first '=' is compared, honouring
		/// CaseSensitive, so "Host=a" matches "host" unless the list is case-sensitive.
		/// </summary>
		public int IndexOfName(string name)
		{
	TElStringList self = this;
	string lwr = name.ToLower();
		string nvp = null;
		int i = 0;
		int j = 0;
		int result = 0;
		for (i = 0; i <= Count - 1; i++)
		{
			nvp = self[i];
			j = nvp.IndexOf('=', 0, nvp.Length);
			if (j != -1)
			{
				if (self.CaseSensitive)
				{
					if (nvp.Substring(0, j).Equals(name))
					{
						result = i;
						return result;
					}
				}
				else
				{
					if (nvp.Substring(0, j).ToLower().Equals(lwr))
					{
						result = i;
						return result;
					}
				}
			}
		}
		return -1;
}
		
		public string Name(int Index)
		{
	TElStringList self = this;
	string nvp = self[Index];
		int j = nvp.IndexOf('=', 0, nvp.Length);
		if (j == -1)
		{
			return "";
		}
		else
		{
			return nvp.Substring(0, j);
		}
}
		
		public string Value(int Index)
		{
	TElStringList self = this;
	string nvp = self[Index];
		int j = nvp.IndexOf('=', 0, nvp.Length);
		if (j == -1)
		{
			return "";
		}
		else
		{
			// Everything after the first '=' is returned, so "a=b=c" gives "b=c".
			return nvp.Substring(j + 1, nvp.Length - j - 1);
		}
}
		
		public string Value(string Name)
		{
	TElStringList self = this;
	string nvp;
		int i = self.IndexOfName(Name);
		int j = 0;
		if (i == -1)
		{
			return "";
		}
		else
		{
			nvp = self[i];
			j = nvp.IndexOf('=', 0, nvp.Length);
			if (j == -1)
			{
				return "";
			}
			else
			{
				return nvp.Substring(j + 1, nvp.Length - j - 1);
			}
		}
}
		
		/// <summary>
		/// Inserting at an arbitrary index could break the order, so sorted lists refuse it. Each
		/// inserted string gets a null object at the matching position.
		/// </summary>
		public void  InsertRange(int Index, System.Collections.ICollection C)
		{
			TElStringList self = this;
			int i = 0;
			if (self.Sorted)
				throw new EElStringListError("Insertion not allowed on sorted list. Use Add instead.");
			base.InsertRange(Index, C);
			if (C.Count > 0)
			{
				for (i = 0; i <= C.Count - 1; i++)
					fObjects.Insert(Index + i, null);
			}
			TriggerChange();
		}
		
		public int LastIndexOf(string Value)
		{
	TElStringList self = this;
	return self.LastIndexOf(Value, 0, Count);
}
		
		public int LastIndexOf(string Value, int StartIndex)
		{
	TElStringList self = this;
	return self.LastIndexOf(Value, StartIndex, Count - StartIndex);
}
		
		/// <summary>
		/// Scans backwards from StartIndex + Count - 1 down to StartIndex and returns the first
		/// match met, which is the highest matching index in the range.
		/// </summary>
		public int LastIndexOf(string Value, int StartIndex, int Count)
		{
			TElStringList self = this;
			string lwr = null;
		int i = 0;
		int result = 0;
		if (fCaseSensitive)
		{
			for (i = StartIndex + Count - 1; i >= StartIndex; i--)
			{
				if (self[i].Equals(Value))
			{
					result = i;
					return result;
			}
		}
			result = -1;
		}
		else
		{
			lwr = Value.ToLower();
			for (i = StartIndex + Count - 1; i >= StartIndex; i--)
			{
				if (self[i].ToLower().Equals(lwr))
			{
					result = i;
					return result;
				}
			}
			result = -1;
		}
		return result;
}
		
		/// <summary>
		/// obj.Equals is called on the argument, so obj must not be null.
		/// </summary>
		public int LastIndexOfObject(object obj)
		{
			int result = -1;
			int i = 0;
			for (i = fObjects.Count - 1; i >= 0; i--)
			{
				if (obj.Equals(fObjects[i]))
				{
					result = i;
					break;
				}
			}
			return result;
		}
		
		public int LastIndexOfObject(object obj, int StartIndex)
		{
			int i = 0;
			int result = -1;
			for (i = fObjects.Count - 1; i >= StartIndex; i--)
			{
				if (obj.Equals(fObjects[i]))
				{
					result = i;
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Count is cut back so the scan does not run past the last object.
		/// </summary>
		public int LastIndexOfObject(object obj, int StartIndex, int Count)
		{
			int i = 0;
			int result = -1;
			if (StartIndex + Count > fObjects.Count)
				Count = fObjects.Count - StartIndex;
			for (i = StartIndex + Count - 1; i >= StartIndex; i--)
			{
				if (obj.Equals(fObjects[i]))
				{
					result = i;
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Reads from the current position to the end of the stream, decodes the bytes with
		/// Encoding, and replaces the contents through Text. Line breaks are therefore split as in
		/// SetText.
		/// </summary>
		public void  LoadFromStream(System.IO.Stream Stream, System.Text.Encoding Encoding)
		{
			byte[] buf = default(byte[]);
			SBUtils.__Global.SetLength(ref buf, (int) (Stream.Length - Stream.Position));
			Stream.Read(buf, 0, (int) (Stream.Length - Stream.Position));
			Text = Encoding.GetString(buf, 0, buf != null ? buf.Length : 0);
		}
		
		/// <summary>
		/// The written text ends every item with CRLF, as in GetText.
		/// </summary>
		public void  SaveToStream(System.IO.Stream Stream, System.Text.Encoding Encoding)
		{
	TElStringList self = this;
	byte[] buf = Encoding.GetBytes(self.Text);
		Stream.Write(buf, 0, buf != null ? buf.Length : 0);
}
		
		/// <summary>
		/// Removes the first match; when there is none, IndexOf gives -1, which RemoveAt ignores.
		/// </summary>
		public virtual void  Remove(string s)
		{
	TElStringList self = this;
	int i = self.IndexOf(s);
		self.RemoveAt(i);
}
		
		/// <summary>
		/// An index of -1 is treated as a no-op; any other out-of-range index throws from
		/// ArrayList.
		/// </summary>
		public void  RemoveAt(int Index)
		{
			if (Index != -1)
			{
				base.RemoveAt(Index);
				fObjects.RemoveAt(Index);
				TriggerChange();
			}
		}
		
		public override void  RemoveRange(int Index, int Count)
		{
			base.RemoveRange(Index, Count);
			fObjects.RemoveRange(Index, Count);
			TriggerChange();
		}
		
		public void  Reverse()
		{
			base.Reverse();
			fObjects.Reverse();
			TriggerChange();
		}
		
		public void  Reverse(int Index, int Count)
		{
			base.Reverse(Index, Count);
			fObjects.Reverse(Index, Count);
			TriggerChange();
		}
		
		public void  Sort()
		{
	TElStringList self = this;
	self.Sort(0, Count, null);
}
		
		public void  Sort(IComparer Comparer)
		{
	TElStringList self = this;
	self.Sort(0, Count, Comparer);
}
		
		/// <summary>
		/// The end is cut back to the last item, so on 10 items Index 5 with Count 10 sorts 5..9. A
		/// Count of zero sorts nothing and raises no notification. Sorting does not set the Sorted
		/// flag.
		/// </summary>
		public void  Sort(int Index, int Count, IComparer Comparer)
		{
	TElStringList self = this;
	if (Count > 0)
		{
	        if (Index + Count < this.Count)
				self.QuickSort(Index, Index + Count - 1, Comparer);
	        else
				self.QuickSort(Index, this.Count - 1, Comparer);
			TriggerChange();
		}
}
		
		/// <summary>
		/// The new string gets a null object, and the given index is returned.
		/// </summary>
		public int Insert(int Index, string value)
		{
	TElStringList self = this;
	if (self.Sorted)
			throw new EElStringListError("Insertion not allowed on sorted list. Use Add instead.");
		base.Insert(Index, value);
		fObjects.Insert(Index, null);
		int result = Index;
		TriggerChange();
		return result;
}
		
		public int InsertObject(int Index, string value, object obj)
		{
	TElStringList self = this;
	if (self.Sorted)
			throw new EElStringListError("Insertion not allowed on sorted list. Use Add instead.");
		base.Insert(Index, value);
		fObjects.Insert(Index, obj);
		int result = Index;
		TriggerChange();
		return result;
}
		
		public event SBUtils.TNotifyEvent OnChange
		{
			add
			{
				fOnChange = System.Delegate.Combine(fOnChange, value) as SBUtils.TNotifyEvent;
			}
			remove
			{
				fOnChange = System.Delegate.Remove(fOnChange, value) as SBUtils.TNotifyEvent;
			}
		}
		
		/// <summary>
		/// Reading joins the items with CRLF; writing replaces every item, as GetText and SetText
		/// describe.
		/// </summary>
		public  string Text
		{
			get
			{
				return GetText();
			}
			set
			{
				SetText(value);
			}
		}
		
		public  bool CaseSensitive
		{
			get
			{
				return GetCaseSensitive();
			}
			set
			{
				SetCaseSensitive(value);
			}
		}
		
		/// <summary>
		/// Exposes the indexer under the name "Strings" to other .NET languages.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Strings")]
		public string this[int index]
		{
			get
			{
				return GetString(index);
			}
			set
			{
				SetString(index, value);
			}
		}
		
		public object get_Objects(int index)
		{
			return GetObject(index);
		}
		
		public void  set_Objects(int index, object value)
		{
			SetObject(index, value);
		}
		
		public  bool Sorted
		{
			get
			{
				return GetSorted();
			}
			set
			{
				SetSorted(value);
			}
		}

		/// <summary>
		/// Holds one entry for each string, at the same index.
		/// </summary>
		protected ArrayList fObjects;
		protected bool fCaseSensitive;
		protected bool fUnicode;
		protected SBUtils.TNotifyEvent fOnChange;
		protected bool fChanged;
		/// <summary>
		/// Depth of open BeginUpdate calls; change events are held back while it is above zero.
		/// </summary>
		protected  int FUpdating;
		protected  char FDelimiter;
		protected  char FQuoteChar;
		protected bool fSorted;
	}

	/// <summary>
	/// Thrown by Insert, InsertObject and InsertRange when the list is sorted.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	internal class EElStringListError : SBUtils.ESecureBlackboxError
	{
		public EElStringListError(string Message) : 
				base(Message)
		{
		}
		
		public EElStringListError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : 
				base(Message, Code, Fake)
		{
		}
		
		public EElStringListError(string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : 
				base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}
