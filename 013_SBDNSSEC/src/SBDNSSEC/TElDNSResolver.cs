/*
 * Resolves a name for one resource type and, when security is on, reports a security status by
 * checking DNSSEC signatures up the chain of zones. Lookup builds a per-call key cache and DNS
 * client, copies the server list and hands one time budget to DoLookup. DoLookup queries servers
 * in turn, follows CNAME chains and, for name errors or empty answers, checks NSEC or NSEC3 denial
 * proofs. Verification calls DoLookup again for signer DNSKEY and DS records, so DoLookup,
 * VerifyRecords and VerifyKeys recurse until a key is trusted through the cache, the OnKeyNeeded
 * or OnKeyValidate handlers, or a DS match. Server queries and key callbacks subtract elapsed
 * ticks from the shared TimeLeft, and an exhausted budget surfaces as cDNSESTierExceeded.
 */
namespace SBDNSSEC {
// DNS resolver class

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  public class TElDNSResolver : SBUtils.TSBComponentBase {
    /// <summary>
    /// Result codes shared by the lookup and verification methods; cDNSESSuccess is zero, so it can
    /// be compared directly with the zero that RRset.Verify and DS.Validate return on success.
    /// </summary>
    private const int cDNSESSuccess = 0;
    private const int cDNSESNameError = 42752;
    private const int cDNSESResourceError = 42753;
    private const int cDNSESMetaInconsistency = 42754;
    private const int cDNSESTierExceeded = 42755;
    /// <summary>
    /// The two validity codes are the only signature-check failures that VerifyRecords does not
    /// turn into cDNSESBogus.
    /// </summary>
    private const int cDNSESValidityInvalid = 42771;
    private const int cDNSESValidityExpired = 42772;
    private const int cDNSESKeyNotProvided = 42774;
    private const int cDNSESUnchecked = 42778;
    /// <summary>
    /// Verification helpers return this code when the time budget runs out, and DoLookup maps it
    /// back to cDNSESTierExceeded, so the two codes alternate as the recursion unwinds.
    /// </summary>
    private const int cDNSESVerificationTierExceeded = 42779;
    private const int cDNSESUnsigned = 42780;
    private const int cDNSESNotVerifiableKeyUnavailable = 42781;
    private const int cDNSESBogus = 42782;
    private const int cDNSESInvocationError = 42832;
    /// <summary>
    /// Security statuses are distinct bits (1, 2, 4, 8) handed back through SecurityStatus;
    /// cStatusUnchecked is the starting value a lookup reports until a verification step sets
    /// another.
    /// </summary>
    private const byte cStatusUnchecked = 1;
    private const byte cStatusInsecure = 2;
    private const byte cStatusBogus = 4;
    private const byte cStatusSecure = 8;

    /// <summary>
    /// Set only around the SOA check in VerifyNonExistenceOfData for DS queries; while true,
    /// VerifyRecords does not fetch the DNSKEY of a zone that signs its own SOA.
    /// </summary>
    protected internal bool FBypass;
    /// <summary>
    /// FCache and FClient exist only while Lookup runs: Lookup creates both and frees them in its
    /// finally block, so helpers that use them need to run inside a Lookup call.
    /// </summary>
    protected internal TElDNSCache FCache;
    protected internal TElDNSClient FClient;
    protected internal ushort FPort;
    protected internal SBStringList.TElStringList FServers;
    /// <summary>
    /// Limits in GetTickCount units: FQueryTimeout caps one server query, and FTotalTimeout is the
    /// budget Lookup gives the whole resolution, including recursive key and DS lookups.
    /// </summary>
    protected internal ushort FQueryTimeout;
    protected internal ushort FTotalTimeout;
    /// <summary>
    /// Parent-zone servers found by DoDSWorkaround and the zone they serve; while the list is
    /// non-null, DoLookup sends DS queries, and queries for FTempOwner itself, to these servers.
    /// </summary>
    protected internal string FTempOwner;
    protected internal SBStringList.TElStringList FTempServers;
    protected internal bool FUseIPv6;
    protected internal bool FUseSecurity;
    protected internal TSBDNSResolverErrorEvent FOnError;
    protected internal SBDNSSECTypes.TSBDNSKeyNeededEvent FOnKeyNeeded;
    protected internal SBDNSSECTypes.TSBDNSKeyValidateEvent FOnKeyValidate;
    protected internal TSBDNSResolverPrepareEvent FOnPrepare;
    protected internal TSBDNSResolverRequestEvent FOnRequest;
    protected internal TSBDNSResolverResponseEvent FOnResponse;
    /// <summary>
    /// Copies the entries of Value into the existing list instead of keeping Value, so later
    /// changes to Value do not reach the resolver.
    /// </summary>
    protected internal void SetServers(SBStringList.TElStringList Value) => FServers.Assign(Value);

    /// <summary>
    /// Forwards a failure caught in QueryServer to OnError; with no handler the error is dropped,
    /// and only the result code reflects it.
    /// </summary>
    protected internal virtual void DoError(int ErrorCode, string ErrorMessage) {
      if ((object)FOnError != null) {
        FOnError(this, ErrorCode, ErrorMessage);
      }
    }

    /// <summary>
    /// Asks OnKeyNeeded for a key matching the signature's signer, key tag and algorithm. Key stays
    /// as passed (null from VerifyWithEvent) when no handler is set, and ReleaseKey tells the
    /// caller whether to free the key after use.
    /// </summary>
    protected internal virtual void DoKeyNeeded(SBDNSSECTypes.TElDNSSignatureRecord Signature, ref SBDNSSECTypes.TElDNSPublicKeyRecord Key, ref bool ReleaseKey) {
      if ((object)FOnKeyNeeded != null) {
        FOnKeyNeeded(this, Signature.Signer, Signature.KeyTag, Signature.Algorithm, ref Key, ref ReleaseKey);
      }
    }

    /// <summary>
    /// Lets OnKeyValidate decide whether a key taken from a response can be trusted. Valid starts
    /// false, so a handler that does not set it rejects the key. With no handler an exception with
    /// the invocation error code is thrown; nothing on its path catches it, so it propagates out of
    /// Lookup.
    /// </summary>
    protected internal virtual bool DoKeyValidate(SBDNSSECTypes.TElDNSPublicKeyRecord Key) {
      bool Valid = false;
      if ((object)FOnKeyValidate != null) {
        FOnKeyValidate(this, Key, ref Valid);
      } else {
        throw new SBDNSSECUtils.EElDNSSECError("DNS key validation handler is not assigned. Please handle the OnDNSKeyValidate event and implement proper key validation code there.", 42832, 0);
      }
      return Valid;
    }

    /// <summary>
    /// Raised before each server query. It receives the parsed server name, which is empty when the
    /// list entry had no 'name=' part, along with the address and the client's port.
    /// </summary>
    protected internal virtual void DoPrepare(string ServerName, string ServerAddress, ushort ServerPort, string Criteria, SBDNSSECTypes.TSBDNSResourceType InfoType) {
      if ((object)FOnPrepare != null) {
        FOnPrepare(this, ServerName, ServerAddress, ServerPort, Criteria, InfoType);
      }
    }

    protected internal virtual void DoRequest(TElDNSMessage Request) {
      if ((object)FOnRequest != null) {
        FOnRequest(this, Request);
      }
    }

    /// <summary>
    /// QueryServer calls this right after a reply arrives and before its flags and code are
    /// checked, so handlers also see truncated and rejected replies.
    /// </summary>
    protected internal virtual void DoResponse(TElDNSMessage Response) {
      if ((object)FOnResponse != null) {
        FOnResponse(this, Response);
      }
    }

    /// <summary>
    /// Attached to FClient.OnSending in Lookup, so OnRequest fires for each outgoing request.
    /// </summary>
    protected internal void ClientSendingHandler(object Sender, TElDNSMessage Request) => DoRequest(Request);

    /// <summary>
    /// Fetches DS records for Criteria from the parent zone's own name servers and is used when the
    /// normal DS lookup returned no data. It queries NS for the parent name (Criteria with its
    /// leftmost label dropped) and loads the listed servers into FTempServers with FTempOwner set
    /// to the parent. It then repeats the DS lookup, which DoLookup sends to FTempServers. Returns
    /// cDNSESNameError for a name with no labels, cDNSESTierExceeded when time runs out,
    /// cDNSESMetaInconsistency when the NS query fails or lists no servers, and otherwise the DS
    /// lookup's code.
    /// </summary>
    protected internal int DoDSWorkaround(SBStringList.TElStringList Servers, string Criteria, SBDNSSECTypes.TElDNSResourceRecordSet Response, out byte SecurityStatus, ref int TimeLeft) {
      TElDNSResolver tmp = this;
      int result;
      TElDNSMessage Msg = new TElDNSMessage();
      try {
        SecurityStatus = cStatusUnchecked;
        // check if DS is present at higher levels - this is a workaround for when a lookup at the parent zone is needed
        int lbl = SBDNSSECUtils.__Global.LabelCount(Criteria);
        // A name with no labels has no parent to ask, so it is reported as nonexistent.
        if (lbl == 0) {
          result = cDNSESNameError;
          return result;
        }
        // looking up NS at the parent zone
        string ParentZone = SBDNSSECUtils.__Global.ExtractLabels(Criteria, lbl - 1);
        // This query goes through QueryServers directly, so the NS answer is read as the server
        // returned it, with no CNAME following.
        result = tmp.QueryServers(Servers, ParentZone, SBDNSSECTypes.TSBDNSResourceType.dnsNameServer, ref Msg, ref TimeLeft);
        // An exhausted budget is passed up unchanged so that VerifyKeys can report it as a
        // verification timeout.
        if (result == cDNSESTierExceeded) return result;
        if (result == cDNSESSuccess) {
          // A list left by an enclosing DoDSWorkaround call is cleared and reused. Only a list
          // created here is freed afterwards, which returns the field to null.
          bool FreeTempServers = FTempServers == null;
          if (FTempServers == null) {
            FTempServers = new SBStringList.TElStringList();
          } else {
            FTempServers.Clear();
          }
          try {
            this.FTempOwner = ParentZone;
            // extracting the nameservers from the result and lookup its subordinate zone
            if (tmp.ExtractNameServers(Msg.Answers, Msg.Additionals, FTempServers)) {
              // Servers is passed here, but DoLookup picks FTempServers for this DS query because
              // the field is now non-null.
              result = tmp.DoLookup(Servers, Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsDelegationSigner, Response, out SecurityStatus, ref TimeLeft);
            } else {
              result = cDNSESMetaInconsistency;
            }
          } finally {
            if (FreeTempServers) {
              object __tmp1 = FTempServers;
              SBUtils.__Global.FreeAndNil(ref __tmp1);
              FTempServers = __tmp1 as SBStringList.TElStringList;
            }
          }
        } else {
          result = cDNSESMetaInconsistency;
        }
      } finally {
        object __tmp2 = Msg;
        SBUtils.__Global.FreeAndNil(ref __tmp2);
        Msg = __tmp2 as TElDNSMessage;
      }
      return result;
    }

    /// <summary>
    /// Queries for Criteria and InfoType and copies the matching answer records into Response. When
    /// security is on, it also sets SecurityStatus from the verification code. CNAME records in the
    /// answer are followed first, so records are matched against the chain's final name and their
    /// status is combined with the chain's status. Returns cDNSESSuccess with records,
    /// cDNSESResourceError for a no-data reply, cDNSESMetaInconsistency for a referral, or the
    /// query's failure code.
    /// </summary>
    protected internal int DoLookup(SBStringList.TElStringList Servers, string Criteria, SBDNSSECTypes.TSBDNSResourceType InfoType, SBDNSSECTypes.TElDNSResourceRecordSet Response, out byte SecurityStatus, ref int TimeLeft) {
      TElDNSResolver tmp = this;
      TElDNSMessage Msg;
      int i;
      int VResult;
      int result;
      int CCValue2 = cDNSESUnchecked;
      SecurityStatus = cStatusUnchecked;
      Msg = new TElDNSMessage();
      try {
        // The temporary parent-zone servers get every DS query; other types go to them only when
        // Criteria matches FTempOwner by SameText.
        if ((object)FTempServers != null && ((InfoType != SBDNSSECTypes.TSBDNSResourceType.dnsDelegationSigner ? SBUtils.__Global.SameText(FTempOwner, Criteria) : true))) {
          result = tmp.QueryServers(FTempServers, Criteria, InfoType, ref Msg, ref TimeLeft);
        } else {
          result = tmp.QueryServers(Servers, Criteria, InfoType, ref Msg, ref TimeLeft);
        }
        // A name error still ends the lookup below, but first its NSEC or NSEC3 proof is checked
        // so that SecurityStatus tells whether the nonexistence is authenticated.
        if (result == cDNSESNameError && FUseSecurity) {
          VResult = tmp.VerifyNonExistenceOfName(Servers, Msg, Criteria, InfoType, ref TimeLeft);
          if (VResult == cDNSESVerificationTierExceeded) {
            result = cDNSESTierExceeded;
          } else {
            SecurityStatus = __Global.VCodeToStatus(VResult);
          }
        }
        if (result != cDNSESSuccess) return result;
        if (Msg.Answers.Count > 0) {
          // if canonical names are present, follow them
          if (InfoType != SBDNSSECTypes.TSBDNSResourceType.dnsCanonicalName) {
            CCValue2 = tmp.FollowCanonicalNames(Servers, Msg.Answers, ref Criteria, ref TimeLeft);
          }
          // looking for the resource records of the given type
          i = Msg.Answers.Find(Criteria, InfoType, 0);
          if (i >= 0) {
            do {
              Response.AddCopy(Msg.Answers[i]);
              i = Msg.Answers.Find(Criteria, InfoType, i + 1);
            } while (i >= 0);
            if (FUseSecurity) {
              // The final name's RRset is verified as a whole. When at least one CNAME link was
              // checked, CCValue2 is no longer cDNSESUnchecked, and its status is merged in by
              // MuxStatus.
              VResult = tmp.Verify(Servers, Msg.Answers, Criteria, InfoType, ref TimeLeft);
              if (VResult == cDNSESVerificationTierExceeded) {
                result = cDNSESTierExceeded;
              } else {
                SecurityStatus = __Global.VCodeToStatus(VResult);
                if (CCValue2 != cDNSESUnchecked) {
                  SecurityStatus = __Global.MuxStatus(SecurityStatus, __Global.VCodeToStatus(CCValue2));
                }
              }
            }
            // result is still cDNSESSuccess here unless the budget ran out during verification, in
            // which case the copied records stay in Response.
            return result;
          }
        }
        // no answers for the given request but there is authority server present - we have got a referral
        if (Msg.Authorities.Count > 0) {
          // An NS record in the authority section is a referral to other servers. This method does
          // not follow it and reports cDNSESMetaInconsistency.
          i = Msg.Authorities.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNameServer, 0);
          if (i < 0) {
            // ...all right, a no data response is here
            result = cDNSESResourceError;
            if (FUseSecurity) {
              // The no-data proof relies on the SOA and NSEC or NSEC3 records in the authority
              // section of the same reply.
              VResult = tmp.VerifyNonExistenceOfData(Servers, Msg, Criteria, InfoType, ref TimeLeft);
              if (VResult == cDNSESVerificationTierExceeded) {
                result = cDNSESTierExceeded;
              } else {
                SecurityStatus = __Global.VCodeToStatus(VResult);
              }
            }
          } else {
            // ...nope
            result = cDNSESMetaInconsistency;
          }
        } else {
          // that is theoretically possible too - a no data response but of the shorter form
          result = cDNSESResourceError;
        }
      } finally {
        object __tmp3 = Msg;
        SBUtils.__Global.FreeAndNil(ref __tmp3);
        Msg = __tmp3 as TElDNSMessage;
      }
      return result;
    }

    /// <summary>
    /// For each NS record owned by Criteria, appends 'host=address' for the host's AAAA record when
    /// UseIPv6 is on, 'host=address' for its A record, or the bare host name when neither is found.
    /// Only the first address of each family per host is used. Returns true when at least one NS
    /// record was seen. FoundServers is not cleared first and is re-sorted by NameServersComparer
    /// after appending.
    /// </summary>
    protected internal bool ExtractNameServers(SBDNSSECTypes.TElDNSResourceRecordSet Results, SBDNSSECTypes.TElDNSResourceRecordSet Additionals, string Criteria, SBStringList.TElStringList FoundServers) {
      TElDNSResolver tmp = this;
      int i;
      int k;
      bool Num;
      string Name;
      bool result = false;
      if (Results == null) {
        return result;
      }
      // With no separate additional section, address records are looked for among the results
      // themselves.
      if (Additionals == null) {
        Additionals = Results;
      }
      i = Results.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsNameServer, 0);
      while (i >= 0) {
        Num = false;
        result = true;
        Name = (Results[i] as SBDNSSECTypes.TElDNSNameServerRecord).HostName;
        // making sure both IPv6 and IPv4 addresses are present if IPv6 is on
        if (tmp.FUseIPv6) {
          k = Additionals.Find(Name, SBDNSSECTypes.TSBDNSResourceType.dnsIPv6Address, 0);
          if (k >= 0) {
            FoundServers.Add((Name + "=") + (Additionals[k] as SBDNSSECTypes.TElDNSIPv6AddressRecord).Address);
            Num = true;
          }
        }
        k = Additionals.Find(Name, SBDNSSECTypes.TSBDNSResourceType.dnsIPv4Address, 0);
        if (k >= 0) {
          FoundServers.Add((Name + "=") + (Additionals[k] as SBDNSSECTypes.TElDNSIPv4AddressRecord).Address);
          Num = true;
        }
        // A bare host name later reaches QueryServer, which passes it to the client as the address
        // to contact.
        if (!Num) FoundServers.Add(Name);
        i = Results.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsNameServer, i + 1);
      }
      if (FoundServers.Count > 0) FoundServers.Sort(new NameServersComparer());
      return result;
    }

    /// <summary>
    /// Works like the overload above but takes NS records of any owner, the form DoDSWorkaround
    /// uses for a parent-zone NS answer.
    /// </summary>
    protected internal bool ExtractNameServers(SBDNSSECTypes.TElDNSResourceRecordSet Results, SBDNSSECTypes.TElDNSResourceRecordSet Additionals, SBStringList.TElStringList FoundServers) {
      TElDNSResolver tmp = this;
      int i;
      int k;
      bool Num;
      string Name;
      bool result = false;
      if (Results == null) {
        return result;
      }
      if (Additionals == null) {
        Additionals = Results;
      }
      i = Results.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNameServer, 0);
      while (i >= 0) {
        Num = false;
        result = true;
        Name = (Results[i] as SBDNSSECTypes.TElDNSNameServerRecord).HostName;
        // making sure both IPv6 and IPv4 addresses are present if IPv6 is on
        if (tmp.FUseIPv6) {
          k = Additionals.Find(Name, SBDNSSECTypes.TSBDNSResourceType.dnsIPv6Address, 0);
          if (k >= 0) {
            FoundServers.Add((Name + "=") + (Additionals[k] as SBDNSSECTypes.TElDNSIPv6AddressRecord).Address);
            Num = true;
          }
        }
        k = Additionals.Find(Name, SBDNSSECTypes.TSBDNSResourceType.dnsIPv4Address, 0);
        if (k >= 0) {
          FoundServers.Add((Name + "=") + (Additionals[k] as SBDNSSECTypes.TElDNSIPv4AddressRecord).Address);
          Num = true;
        }
        if (!Num) FoundServers.Add(Name);
        i = Results.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNameServer, i + 1);
      }
      if (FoundServers.Count > 0) FoundServers.Sort(new NameServersComparer());
      return result;
    }

    /// <summary>
    /// Walks the CNAME records in RRset starting at Criteria and leaves Criteria at the last
    /// target. It returns one code for the whole chain: cDNSESUnchecked when no CNAME matched,
    /// cDNSESUnsigned when security is off, and otherwise the merged verification codes. The first
    /// checked link sets the code. After that, Bogus always wins, Unsigned replaces anything but
    /// Bogus, and NotVerifiableKeyUnavailable replaces only Success. Example: links giving Success,
    /// NotVerifiableKeyUnavailable and Unsigned end as Unsigned.
    /// </summary>
    protected internal int FollowCanonicalNames(SBStringList.TElStringList Servers, SBDNSSECTypes.TElDNSResourceRecordSet RRset, ref string Criteria, ref int TimeLeft) {
      TElDNSResolver tmp = this;
      int i;
      int VResult;
      int result = cDNSESUnchecked;
      // The loop ends when no CNAME record for the current name exists in the response. A chain
      // of more steps than the response has records must loop back on itself, so it stops there.
      int Steps = 0;
      while (true) {
        i = RRset.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsCanonicalName, 0);
        if (i < 0) {
          break;
        }
        Steps++;
        // Example: a two-record set holding N to M and M to N reaches step three on N again, and 3
        // exceeds the count of 2, so the loop stops.
        if (Steps > RRset.Count) {
          break;
        }
        if (FUseSecurity) {
          VResult = tmp.Verify(Servers, RRset, Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsCanonicalName, ref TimeLeft);
          if (VResult == cDNSESVerificationTierExceeded) {
            // Criteria is returned at the link whose check ran out of time, since it is advanced
            // only after a successful check.
            result = cDNSESVerificationTierExceeded;
            return result;
          } else {
            if (result == cDNSESUnchecked) {
              result = VResult;
            } else {
              switch (VResult) {
                case cDNSESUnsigned:
                  if (result != cDNSESBogus) {
                    result = cDNSESUnsigned;
                  }
                  break;
                case cDNSESNotVerifiableKeyUnavailable:
                  if (result == cDNSESSuccess) {
                    result = cDNSESNotVerifiableKeyUnavailable;
                  }
                  break;
                case cDNSESBogus:
                  result = cDNSESBogus;
                  break;
              }
            }
          }
        } else {
          result = cDNSESUnsigned;
        }
        Criteria = (RRset[i] as SBDNSSECTypes.TElDNSCanonicalNameRecord).Domain;
      }
      return result;
    }

    /// <summary>
    /// Sends one query to Server, an entry of the form 'name=address' or a bare address, and maps
    /// the reply to a code. The result is cDNSESMetaInconsistency unless the reply is complete, is
    /// recursive or authoritative, and has code NoError or NameError; client exceptions give the
    /// same code. That code makes QueryServers move on to the next server. Elapsed ticks are
    /// subtracted from TimeLeft in the finally block, which also runs on the early returns.
    /// </summary>
    protected internal int QueryServer(string Server, string Criteria, SBDNSSECTypes.TSBDNSResourceType InfoType, ref TElDNSMessage Response, ref int TimeLeft) {
      uint StartTick = (uint)SBUtils.__Global.GetTickCount();
      int result;
      try {
        // An exhausted budget is reported before any network use.
        if (TimeLeft <= 0) {
          result = cDNSESTierExceeded;
          return result;
        }
        result = cDNSESMetaInconsistency;
        // extracting not an address but a server name, if specified
        string Name;
        string Addr;
        int p;
        // Splits at the first '='; example: 'host=addr' gives name 'host' and address 'addr',
        // while an entry without '=' is used whole as the address.
        p = SBUtils.__Global.StringIndexOf('=', Server, 0);
        if (p < 0) {
          Name = SBUtils.__Global.EmptyString;
          Addr = Server;
        } else {
          Name = Server.Substring(0, p);
          Addr = Server.Substring(p + 1);
        }
        // preparing to make the request
        FClient.Address = Addr;
        // The per-query timeout is cut to what remains of the budget. Example: QueryTimeout 5000
        // with TimeLeft 3200 gives 3200.
        FClient.Timeout = (ushort)SBUtils.__Global.Min((uint)FQueryTimeout, (uint)TimeLeft);
        DoPrepare(Name, Addr, FClient.Port, Criteria, InfoType);
        try {
          FClient.Lookup(Criteria, InfoType, ref Response);
          DoResponse(Response);
          // A truncated reply, or one that is neither recursive nor authoritative, is treated as
          // unusable and keeps cDNSESMetaInconsistency.
          if (Response.Truncated | ((!Response.RecursionAvailable & !Response.Authoritative))) return result;
          // checking result code
          if (Response.ResponseCode == SBDNSSECTypes.TSBDNSResponseCode.dnsNameError) {
            result = cDNSESNameError;
          } else {
            if (Response.ResponseCode == SBDNSSECTypes.TSBDNSResponseCode.dnsNoError) {
              result = cDNSESSuccess;
            }
          }
        } catch (SBUtils.ESecureBlackboxError E) {
          DoError(E.ErrorCode, E.Message);
          // Other library errors reach only OnError, but one carrying the invocation error code is
          // rethrown to the caller.
          if (E.ErrorCode == cDNSESInvocationError) throw;
        } catch (System.Exception E) {
          // Any other exception is reported with code 0, and the query's result stays
          // cDNSESMetaInconsistency.
          DoError(0, E.Message);
        }
      } finally {
        TimeLeft = TimeLeft - (int)SBUtils.__Global.TickDiff(StartTick, (uint)SBUtils.__Global.GetTickCount());
      }
      return result;
    }

    /// <summary>
    /// Tries each server at most once. It always queries the head of the list and, after
    /// cDNSESMetaInconsistency, rotates that head to the tail. The caller's list is reordered in
    /// place, so the server that answered stays first for the next query within the same Lookup.
    /// Example: [A, B, C] with A failing becomes [B, C, A], and B is asked next. An empty list
    /// returns cDNSESMetaInconsistency.
    /// </summary>
    protected internal int QueryServers(SBStringList.TElStringList Servers, string Criteria, SBDNSSECTypes.TSBDNSResourceType InfoType, ref TElDNSMessage Response, ref int TimeLeft) {
      TElDNSResolver tmp = this;
      int j;
      int result = cDNSESMetaInconsistency;
      // querying all the servers in the list
      for (j = 0; j < Servers.Count; j++) {
        result = tmp.QueryServer(Servers[0], Criteria, InfoType, ref Response, ref TimeLeft);
        // Success, a name error and an exhausted budget are all final; only an unusable reply
        // moves on to the next server.
        if (result != cDNSESMetaInconsistency) {
          break;
        }
        if (Servers.Count > 1) {
          Servers.Add(Servers[0]);
          Servers.RemoveAt(0);
        }
      }
      return result;
    }

    /// <summary>
    /// DNSKEY sets go to VerifyKeys, which can trust a key through the cache, OnKeyValidate, a DS
    /// record or the signer's keys; every other type is checked by VerifyRecords against keys it
    /// can obtain.
    /// </summary>
    protected internal int Verify(SBStringList.TElStringList Servers, SBDNSSECTypes.TElDNSResourceRecordSet RRset, string Criteria, SBDNSSECTypes.TSBDNSResourceType InfoType, ref int TimeLeft) {
      TElDNSResolver tmp = this;
      // resource records of type DNSKEY require special handling
      if (InfoType == SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey) {
        return tmp.VerifyKeys(Servers, RRset, Criteria, ref TimeLeft);
      } else {
        return tmp.VerifyRecords(Servers, RRset, Criteria, InfoType, ref TimeLeft);
      }
    }

    /// <summary>
    /// Decides whether the DNSKEY set for Criteria can be trusted and tries four sources in turn.
    /// First, keys already in FCache that verify one of its RRSIGs. Second, a key from the set that
    /// OnKeyValidate accepts and that verifies an RRSIG. Third, a DS record for Criteria matching a
    /// key that verifies a self-signed RRSIG. Fourth, the signer's DNSKEY set, for RRSIGs made by a
    /// higher zone. The first success caches the set's keys and returns cDNSESSuccess. Otherwise
    /// the DS stage's code carries into the last stage, which may replace it.
    /// </summary>
    protected internal int VerifyKeys(SBStringList.TElStringList Servers, SBDNSSECTypes.TElDNSResourceRecordSet RRset, string Criteria, ref int TimeLeft) {
      TElDNSResolver tmp = this;
      int i = RRset.FindSignature(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, 0);
      int j;
      int k;
      int result;
      SBDNSSECTypes.TElDNSPublicKeyRecord Key;
      SBDNSSECTypes.TElDNSSignatureRecord Signature;
      SBDNSSECTypes.TElDNSDelegationSignerRecord DS;
      SBDNSSECTypes.TElDNSResourceRecordSet LookupRRset;
      byte SecurityStatus;
      // An unsigned DNSKEY set cannot be checked by any of the stages.
      if (i < 0) {
        result = cDNSESUnsigned;
        return result;
      }
      // we are going to use public keys from the cache; if none of the keys can be found in the cache, fresh keys from the response are tried
      while (i >= 0) {
        Signature = RRset[i] as SBDNSSECTypes.TElDNSSignatureRecord;
        j = FCache.FindKey(Signature.Signer, Signature.KeyTag, Signature.Algorithm, 0);
        while (j >= 0) {
          if (RRset.Verify(Signature, FCache[j] as SBDNSSECTypes.TElDNSPublicKeyRecord) == 0) {
            tmp.CacheKeys(RRset, Criteria);
            result = cDNSESSuccess;
            return result;
          }
          j = FCache.FindKey(Signature.Signer, Signature.KeyTag, Signature.Algorithm, j + 1);
        }
        i = RRset.FindSignature(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, i + 1);
      }
      // no cached keys can be used; now we are trying to verify the key using keys from the response
      i = RRset.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, 0);
      while (i >= 0) {
        Key = RRset[i] as SBDNSSECTypes.TElDNSPublicKeyRecord;
        j = RRset.FindSignature(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, Key, 0);
        // OnKeyValidate is consulted only for keys that have signed the set, so a missing handler
        // throws here only once such a key is reached.
        if (j >= 0 && DoKeyValidate(Key)) {
          while (j >= 0) {
            if (RRset.Verify(RRset[j] as SBDNSSECTypes.TElDNSSignatureRecord, Key) == 0) {
              // all right, this key verifies the RRset; now the entire RRset is added to the cache
              // and the key verification is complete
              i = RRset.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, 0);
              while (i >= 0) {
                FCache.AddCopy(RRset[i]);
                i = RRset.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, i + 1);
              }
              result = cDNSESSuccess;
              return result;
            }
            j = RRset.FindSignature(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, Key, j + 1);
          }
        }
        i = RRset.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, i + 1);
      }
      // checking DS records (no cached keys are able to verify the RRsig)
      LookupRRset = new SBDNSSECTypes.TElDNSResourceRecordSet();
      try {
        // checking self-signed keys
        i = RRset.FindSelfSignedSignature(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, 0);
        if (i < 0) {
          result = cDNSESUnsigned;
        } else {
          // This recursive lookup verifies the DS answer itself, and its status decides how far
          // this set can be trusted.
          k = tmp.DoLookup(Servers, Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsDelegationSigner, LookupRRset, out SecurityStatus, ref TimeLeft);
          // catching exceptional situations when things may go wrong with DS checking and providing a correct error code
          if (k == cDNSESTierExceeded) {
            result = cDNSESVerificationTierExceeded;
            return result;
          }
          // workaround for instances when parent servers stubbornly don't give out important info on the children zones
          if (k == cDNSESResourceError) {
            k = tmp.DoDSWorkaround(Servers, Criteria, LookupRRset, out SecurityStatus, ref TimeLeft);
          }
          if (k == cDNSESTierExceeded) {
            result = cDNSESVerificationTierExceeded;
            return result;
          }
          // The DS outcome is mapped as follows. A nonexistent name or a bogus DS status makes the
          // keys bogus. An unusable reply or an insecure DS leaves them unverifiable, and so does
          // a no-data reply with a secure status. An unchecked status leaves them unsigned. Only
          // in the remaining cases are the DS records compared with the keys.
          if ((k == cDNSESNameError) || (SecurityStatus == cStatusBogus)) {
            result = cDNSESBogus;
          } else if ((k == cDNSESMetaInconsistency) || (SecurityStatus == cStatusInsecure)) {
            result = cDNSESNotVerifiableKeyUnavailable;
          } else if ((k == cDNSESResourceError) && (SecurityStatus == cStatusSecure)) {
            result = cDNSESNotVerifiableKeyUnavailable;
          } else if (SecurityStatus == cStatusUnchecked) {
            result = cDNSESUnsigned;
          } else {
            // disassembling a set of delegation signers
            i = LookupRRset.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsDelegationSigner, 0);
            while (i >= 0) {
              DS = LookupRRset[i] as SBDNSSECTypes.TElDNSDelegationSignerRecord;
              // making sure the signatures from RRset and the given set of DS are able to be verified by some given key
              j = RRset.FindKey(DS.Name, DS.KeyTag, DS.Algorithm, 0);
              while (j >= 0) {
                Key = RRset[j] as SBDNSSECTypes.TElDNSPublicKeyRecord;
                // checking that the given key and the given DS correspond to each other
                if (DS.Validate(Key) == 0) {
                  k = RRset.FindSignature(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, Key, 0);
                  while (k >= 0) {
                    Signature = RRset[k] as SBDNSSECTypes.TElDNSSignatureRecord;
                    // checking if the RRsig can be verified by the key in question
                    if (RRset.Verify(Signature, Key) == 0) {
                      tmp.CacheKeys(RRset, Criteria);
                      result = cDNSESSuccess;
                      return result;
                    }
                    k = RRset.FindSignature(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, Key, k + 1);
                  }
                }
                j = RRset.FindKey(DS.Name, DS.KeyTag, DS.Algorithm, j + 1);
              }
              i = LookupRRset.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsDelegationSigner, i + 1);
            }
            // if no signature verified, the entire RRset for the given zone is not trustworthy
            result = cDNSESBogus;
          }
        }
      } finally {
        object __tmp4 = LookupRRset;
        SBUtils.__Global.FreeAndNil(ref __tmp4);
        LookupRRset = __tmp4 as SBDNSSECTypes.TElDNSResourceRecordSet;
      }
      // checking if some keys can be verified with other pre-known and validated keys
      LookupRRset = new SBDNSSECTypes.TElDNSResourceRecordSet();
      try {
        // there may be multiple signatures here
        i = RRset.FindSignatureByUpperLevel(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, 0);
        while (i >= 0) {
          Signature = RRset[i] as SBDNSSECTypes.TElDNSSignatureRecord;
          j = LookupRRset.Find(Signature.Signer, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, 0);
          // loading new keys if necessary - looking up the keys, that can be used for signature verification
          if ((LookupRRset.Count == 0) || (j < 0)) {
            LookupRRset.Clear();
            // This lookup recurses into VerifyKeys for the signer's zone.
            k = tmp.DoLookup(Servers, Signature.Signer, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, LookupRRset, out SecurityStatus, ref TimeLeft);
            // catching exceptional situations when things may go wrong with key checking and providing a correct error code
            if (k == cDNSESTierExceeded) {
              result = cDNSESVerificationTierExceeded;
              return result;
            }
            // Codes are merged with the DS stage's code: Bogus is never replaced,
            // NotVerifiableKeyUnavailable replaces anything but Bogus, and an unchecked key status
            // lowers only a success to Unsigned.
            if ((k == cDNSESNameError) || (SecurityStatus == cStatusBogus)) {
              result = cDNSESBogus;
            } else {
              if ((k == cDNSESMetaInconsistency) || (SecurityStatus == cStatusInsecure)) {
                if (result != cDNSESBogus) {
                  result = cDNSESNotVerifiableKeyUnavailable;
                }
              } else {
                if ((k == cDNSESResourceError) && (SecurityStatus == cStatusSecure)) {
                  if (result != cDNSESBogus) {
                    result = cDNSESNotVerifiableKeyUnavailable;
                  }
                } else {
                  if ((SecurityStatus == cStatusUnchecked) && (result == cDNSESSuccess)) {
                    result = cDNSESUnsigned;
                  }
                }
              }
            }
          }
          // known keys checking
          j = LookupRRset.FindKey(Signature.Signer, Signature.KeyTag, Signature.Algorithm, 0);
          while (j >= 0) {
            Key = LookupRRset[j] as SBDNSSECTypes.TElDNSPublicKeyRecord;
            if (RRset.Verify(Signature, Key) == 0) {
              // all right, this key verifies the RRset; now the entire RRset is added to the cache
              // and the key verification is complete
              tmp.CacheKeys(RRset, Criteria);
              result = cDNSESSuccess;
              return result;
            }
            j = LookupRRset.FindKey(Signature.Signer, Signature.KeyTag, Signature.Algorithm, j + 1);
          }
          i = RRset.FindSignatureByUpperLevel(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, i + 1);
        }
        // well, something's weird, none of signatures for the given key are of the top DNS levels, can't do anything but bail out
      } finally {
        object __tmp5 = LookupRRset;
        SBUtils.__Global.FreeAndNil(ref __tmp5);
        LookupRRset = __tmp5 as SBDNSSECTypes.TElDNSResourceRecordSet;
      }
      return result;
    }

    /// <summary>
    /// Checks a no-data reply. The zone's SOA in the authority section must verify first. Then an
    /// NSEC proof is tried and, when the reply has no NSEC records, an NSEC3 proof. With neither
    /// kind present the code is cDNSESUnsigned.
    /// </summary>
    protected internal int VerifyNonExistenceOfData(SBStringList.TElStringList Servers, TElDNSMessage Msg, string Criteria, SBDNSSECTypes.TSBDNSResourceType InfoType, ref int TimeLeft) {
      TElDNSResolver tmp = this;
      int j = Msg.Authorities.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsStartOfAuthority, 0);
      string ZoneName;
      int k;
      // Start of Authority is required for the no data response check
      if (j < 0) {
        return cDNSESBogus;
      }
      ZoneName = (Msg.Authorities[j] as SBDNSSECTypes.TElDNSStartOfAuthorityRecord).Name;
      // verifying the SOA resource record
      if (InfoType == SBDNSSECTypes.TSBDNSResourceType.dnsDelegationSigner) FBypass = true;
      k = tmp.VerifyRecords(Servers, Msg.Authorities, ZoneName, SBDNSSECTypes.TSBDNSResourceType.dnsStartOfAuthority, ref TimeLeft);
      FBypass = false;
      if (k != cDNSESSuccess) {
        return k;
      }
      // if NSEC resource records are not present, try looking for NSEC3 
      if (!tmp.VerifyNonExistenceOfDataUsingNSEC(Servers, Msg, Criteria, ZoneName, InfoType, ref TimeLeft, ref k)) if (!tmp.VerifyNonExistenceOfDataUsingNSEC3(Servers, Msg, Criteria, ZoneName, InfoType, ref TimeLeft, ref k)) k = cDNSESUnsigned;
      return k;
    }

    /// <summary>
    /// Returns whether the authority section holds any NSEC record, and writes to VResult whether
    /// the records prove that Criteria has no InfoType data. An NSEC owned by Criteria must verify
    /// and must not list the type in its bitmap. If its RRSIG label count equals the owner's label
    /// count, the name is not a wildcard expansion and the proof is complete. Otherwise the proof
    /// needs a verified NSEC covering Criteria and a verified wildcard NSEC whose bitmap lacks the
    /// type.
    /// </summary>
    protected internal bool VerifyNonExistenceOfDataUsingNSEC(SBStringList.TElStringList Servers, TElDNSMessage Msg, string Criteria, string ZoneName, SBDNSSECTypes.TSBDNSResourceType InfoType, ref int TimeLeft, ref int VResult) {
      TElDNSResolver tmp = this;
      int i;
      int s;
      bool ExactMatch;
      bool WildCardSigned;
      bool FoundNSEC = false;
      i = Msg.Authorities.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, 0);
      // NSEC resource records are not present
      if (i < 0) return FoundNSEC;
      FoundNSEC = true;
      // checking if a no data response for a wildcard name is needed
      i = Msg.Authorities.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, 0);
      if (i >= 0) {
        // verifying the record
        VResult = tmp.VerifyRecords(Servers, Msg.Authorities, Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, ref TimeLeft);
        if (VResult != cDNSESSuccess) return FoundNSEC;
        // checking the resource types mentioned in the record
        if ((Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecureRecord).get_ResourceByType(InfoType)) {
          VResult = cDNSESBogus;
          return FoundNSEC;
        }
        s = Msg.Authorities.FindSignature(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, 0);
        // checking if a wildcard an a synthesized name are considered equal
        if (SBDNSSECUtils.__Global.LabelCount((Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecureRecord).Name) == (Msg.Authorities[s] as SBDNSSECTypes.TElDNSSignatureRecord).Labels) return FoundNSEC;
      }
      // it's possible NSEC resource records are present only but a response asked for doesn't exist indeed
      ExactMatch = false;
      WildCardSigned = false;
      i = Msg.Authorities.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, 0);
      while (i >= 0) {
        // A record covers Criteria when its owner sorts before Criteria and either Criteria sorts
        // before the next name or the next name is the zone apex, which marks the chain's last
        // record. Only the first covering record is checked.
        if ((!ExactMatch & SBDNSSECUtils.__Global.CompareDomainNames(Msg.Authorities[i].Name, Criteria) < 0)) if (!SBUtils.__Global.SameText((Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecureRecord).NextDomainName, ZoneName) ? SBDNSSECUtils.__Global.CompareDomainNames(Criteria, (Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecureRecord).NextDomainName) < 0 : true) {
          // verifying the record
          VResult = tmp.VerifyRecords(Servers, Msg.Authorities, Msg.Authorities[i].Name, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, ref TimeLeft);
          if (VResult != cDNSESSuccess) return FoundNSEC;
          ExactMatch = true;
        }
        if (!WildCardSigned) {
          // checking if proper wildcard circles in the hierarchy are present
          {
            var withBlock = Msg.Authorities[i];
            // Only an owner whose first character is '*' counts as the wildcard record, and only
            // the first such record is checked.
            if (((withBlock.Name?.Length ?? 0) > 0) && (withBlock.Name[0] == '*')) {
              // verifying the record
              VResult = tmp.VerifyRecords(Servers, Msg.Authorities, Msg.Authorities[i].Name, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, ref TimeLeft);
              if (VResult != cDNSESSuccess) return FoundNSEC;
              WildCardSigned = true;
              // checking the resource types mentioned in the record
              if ((Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecureRecord).get_ResourceByType(InfoType)) {
                VResult = cDNSESBogus;
                return FoundNSEC;
              }
            }
          }
        }
        i = Msg.Authorities.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, i + 1);
      }
      // Falling out of the loop gives Success only when both covering and wildcard NSEC records
      // were verified; otherwise it gives Bogus.
      VResult = (ExactMatch & WildCardSigned) ? cDNSESSuccess : cDNSESBogus;
      return FoundNSEC;
    }

    /// <summary>
    /// Returns whether an NSEC3 record with the SHA-1 algorithm exists, and writes to VResult
    /// whether the NSEC3 records prove that Criteria has no InfoType data. The salt and iterations
    /// of the first such record hash names under ZoneName. A record matching the hash of Criteria
    /// must verify and list neither the type nor CNAME. Without such a record, the two records from
    /// FindClosestEncloser must verify. For DS the second record needs the opt-out flag; for other
    /// types the wildcard below the encloser needs a verified record listing neither the type nor
    /// CNAME.
    /// </summary>
    protected internal bool VerifyNonExistenceOfDataUsingNSEC3(SBStringList.TElStringList Servers, TElDNSMessage Msg, string Criteria, string ZoneName, SBDNSSECTypes.TSBDNSResourceType InfoType, ref int TimeLeft, ref int VResult) {
      TElDNSResolver tmp = this;
      int i;
      int j;
      TElNSEC3Hash NSEC3Params;
      string NewCriteria;
      bool FoundNSEC = false;
      // checking if the NSEC3 resource record with the appropriate supported algorithm is present
      i = Msg.Authorities.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, 0);
      // Records with other hash algorithms are skipped; if none uses SHA-1, the proof cannot be
      // checked here.
      while (i >= 0) {
        if ((Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record).Algorithm == SBDNSSECUtils.__Global.cDNSNSEC3DigestAlgorithmSHA1)
          break;
        i = Msg.Authorities.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, i + 1);
      }
      if (i < 0) return FoundNSEC;
      FoundNSEC = true;
      // extracting the hashing parameters
      NSEC3Params = new TElNSEC3Hash(ZoneName, ZoneName, (Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record).Salt, (Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record).Iterations);
      try {
        // exact match
        i = Msg.Authorities.Find(__Global.NSEC3HashToDomainName(__Global.HashNSEC3ToBuffer(Criteria, NSEC3Params.Salt, NSEC3Params.Iterations), ZoneName, true), SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, 0);
        if (i >= 0) {
          // verifying the record
          VResult = tmp.VerifyRecords(Servers, Msg.Authorities, Msg.Authorities[i].Name, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, ref TimeLeft);
          if (VResult != cDNSESSuccess) return FoundNSEC;
          // checking the proper type bitmap representations
          if (((Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record).get_ResourceByType(InfoType) | (((Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record).get_ResourceByType(SBDNSSECTypes.TSBDNSResourceType.dnsCanonicalName))))) {
            VResult = cDNSESBogus;
          }
        } else {
          // closest encloser match
          if (!__Global.FindClosestEncloser(Msg.Authorities, NSEC3Params, Criteria, out NewCriteria, out i, out j)) {
            VResult = cDNSESBogus;
            return FoundNSEC;
          }
          // verifying the record
          VResult = tmp.VerifyRecords(Servers, Msg.Authorities, (Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record).Name, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, ref TimeLeft);
          if (VResult != cDNSESSuccess) return FoundNSEC;
          // verifying the record
          VResult = tmp.VerifyRecords(Servers, Msg.Authorities, (Msg.Authorities[j] as SBDNSSECTypes.TElDNSNextSecure3Record).Name, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, ref TimeLeft);
          if (VResult != cDNSESSuccess) return FoundNSEC;
          // a DS response requires the covering record to have the opt-out flag set
          if (InfoType == SBDNSSECTypes.TSBDNSResourceType.dnsDelegationSigner) {
            if (!(Msg.Authorities[j] as SBDNSSECTypes.TElDNSNextSecure3Record).OptOut) {
              VResult = cDNSESBogus;
              return FoundNSEC;
            }
            // other types require a wildcard to be checked as well
          } else {
            // extracting a wildcard
            if (string.IsNullOrEmpty(NewCriteria)) {
              Criteria = "*";
            } else {
              Criteria = "*." + NewCriteria;
            }
            Criteria = __Global.NSEC3HashToDomainName(__Global.HashNSEC3ToBuffer(Criteria, NSEC3Params.Salt, NSEC3Params.Iterations), ZoneName, true);
            // checking if a wildcard matches
            j = Msg.Authorities.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, 0);
            // The first matching record with the SHA-1 algorithm is used.
            while (j >= 0) {
              if ((Msg.Authorities[j] as SBDNSSECTypes.TElDNSNextSecure3Record).Algorithm == SBDNSSECUtils.__Global.cDNSNSEC3DigestAlgorithmSHA1)
                break;
              j = Msg.Authorities.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, j + 1);
            }
            if (j < 0) {
              VResult = cDNSESBogus;
              return FoundNSEC;
            }
            // verifying the record
            VResult = tmp.VerifyRecords(Servers, Msg.Authorities, Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, ref TimeLeft);
            if (VResult != cDNSESSuccess) return FoundNSEC;
            if (((Msg.Authorities[j] as SBDNSSECTypes.TElDNSNextSecure3Record).get_ResourceByType(InfoType) | (((Msg.Authorities[j] as SBDNSSECTypes.TElDNSNextSecure3Record).get_ResourceByType(SBDNSSECTypes.TSBDNSResourceType.dnsCanonicalName))))) {
              VResult = cDNSESBogus;
            }
          }
        }
      } finally {
        object __tmp6 = NSEC3Params;
        SBUtils.__Global.FreeAndNil(ref __tmp6);
        NSEC3Params = __tmp6 as TElNSEC3Hash;
      }
      return FoundNSEC;
    }

    /// <summary>
    /// Checks that a name-error reply proves Criteria does not exist, starting with a verified SOA.
    /// With NSEC records, a verified record must cover Criteria and a verified record must cover
    /// the wildcard at its parent. With NSEC3 records, the closest encloser must not be a DNAME or
    /// a delegation point. Its two records and a record covering the wildcard below it must verify.
    /// With no NSEC and no SHA-1 NSEC3 records the code is cDNSESUnsigned; any missing piece gives
    /// cDNSESBogus.
    /// </summary>
    protected internal int VerifyNonExistenceOfName(SBStringList.TElStringList Servers, TElDNSMessage Msg, string Criteria, SBDNSSECTypes.TSBDNSResourceType InfoType, ref int TimeLeft) {
      TElDNSResolver tmp = this;
      int i = Msg.Authorities.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsStartOfAuthority, 0);
      int j;
      int result;
      string ZoneName;
      string NewCriteria;
      TElNSEC3Hash NSEC3Params;
      // Start of Authority is required for the no short name response check
      if (i < 0) {
        result = cDNSESBogus;
        return result;
      }
      ZoneName = (Msg.Authorities[i] as SBDNSSECTypes.TElDNSStartOfAuthorityRecord).Name;
      // verifying the SOA resource record
      result = tmp.VerifyRecords(Servers, Msg.Authorities, ZoneName, SBDNSSECTypes.TSBDNSResourceType.dnsStartOfAuthority, ref TimeLeft);
      if (result != cDNSESSuccess) return result;
      // disassembling the NSEC resource record set
      i = Msg.Authorities.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, 0);
      if (i >= 0) {
        i = tmp.FindCoveringNextSecure(Msg.Authorities, Criteria, ZoneName);
        if (i < 0) {
          result = cDNSESBogus;
          return result;
        }
        result = tmp.VerifyRecords(Servers, Msg.Authorities, Msg.Authorities[i].Name, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, ref TimeLeft);
        if (result != cDNSESSuccess) return result;
        j = SBDNSSECUtils.__Global.LabelCount(Criteria);
        // A single-label name's wildcard is '*'; otherwise '*.' is put before the name with its
        // leftmost label removed, the same parent form DoDSWorkaround uses.
        if (j == 1) {
          j = tmp.FindCoveringNextSecure(Msg.Authorities, "*", ZoneName);
        } else {
          j = tmp.FindCoveringNextSecure(Msg.Authorities, "*." + SBDNSSECUtils.__Global.ExtractLabels(Criteria, j - 1), ZoneName);
        }
        if (j < 0) {
          result = cDNSESBogus;
          return result;
        }
        // The wildcard record is verified only when it differs from the record already verified
        // above; when it is the same record, result keeps that success.
        if (j != i) result = tmp.VerifyRecords(Servers, Msg.Authorities, Msg.Authorities[j].Name, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, ref TimeLeft);
        return result;
      }
      // disassembling the NSEC3 resource record set
      i = Msg.Authorities.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, 0);
      while (i >= 0) {
        if ((Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record).Algorithm == SBDNSSECUtils.__Global.cDNSNSEC3DigestAlgorithmSHA1)
          break;
        i = Msg.Authorities.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, i + 1);
      }
      if (i >= 0) {
        NSEC3Params = new TElNSEC3Hash(ZoneName, ZoneName, (Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record).Salt, (Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record).Iterations);
        try {
          // closest encloser
          if (__Global.FindClosestEncloser(Msg.Authorities, NSEC3Params, Criteria, out NewCriteria, out i, out j)) {
            // a name redirection at the closest encloser makes the proof unusable
            if ((Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record)[SBDNSSECTypes.TSBDNSResourceType.dnsDelegationName]) {
              result = cDNSESBogus;
              return result;
            }
            // there are NS records but no SOA ones, that means that the closest encloser in question is a delegation point,
            // which cannot prove the non-existence of the name
            if (((Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record).get_ResourceByType(SBDNSSECTypes.TSBDNSResourceType.dnsNameServer)) & (!((Msg.Authorities[i] as SBDNSSECTypes.TElDNSNextSecure3Record).get_ResourceByType(SBDNSSECTypes.TSBDNSResourceType.dnsStartOfAuthority)))) {
              result = cDNSESBogus;
              return result;
            }
            // verifying the record
            result = tmp.VerifyRecords(Servers, Msg.Authorities, Msg.Authorities[i].Name, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, ref TimeLeft);
            if (result != cDNSESSuccess) return result;
            // verifying the NSEC3 record
            result = tmp.VerifyRecords(Servers, Msg.Authorities, Msg.Authorities[j].Name, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, ref TimeLeft);
            if (result != cDNSESSuccess) return result;
            // extracting a wildcard
            if (string.IsNullOrEmpty(NewCriteria)) {
              Criteria = "*";
            } else {
              Criteria = "*." + NewCriteria;
            }
            // verifying a wildcard using a covering NSEC3 record
            j = __Global.FindCoveringNSEC3(Msg.Authorities, Criteria, NSEC3Params);
            if (j < 0) {
              result = cDNSESBogus;
              return result;
            }
            // verifying the covering NSEC3 record
            result = tmp.VerifyRecords(Servers, Msg.Authorities, Msg.Authorities[j].Name, SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure3, ref TimeLeft);
            return result;
          }
          // Reached when no closest encloser was found, so the reply proves nothing.
          result = cDNSESBogus;
        } finally {
          object __tmp7 = NSEC3Params;
          SBUtils.__Global.FreeAndNil(ref __tmp7);
          NSEC3Params = __tmp7 as TElNSEC3Hash;
        }
      } else {
        return cDNSESUnsigned;
      }
      return result;
    }

    /// <summary>
    /// Checks the RRSIGs over the InfoType records of Criteria one at a time until one verifies
    /// with a trusted key; with no RRSIG the result is cDNSESUnsigned. For each signature that
    /// passes its own validity check, it tries cached keys, then keys from OnKeyNeeded through
    /// VerifyWithEvent, then the signer's DNSKEY set fetched by DoLookup, which verifies those keys
    /// recursively. A fetched key counts only when its set came back secure; otherwise the returned
    /// code comes from the failures met along the way.
    /// </summary>
    protected internal int VerifyRecords(SBStringList.TElStringList Servers, SBDNSSECTypes.TElDNSResourceRecordSet RRset, string Criteria, SBDNSSECTypes.TSBDNSResourceType InfoType, ref int TimeLeft) {
      byte SecurityStatus = default(byte);
      TElDNSResolver tmp = this;
      int j;
      int k;
      int VResult;
      int result;
      SBDNSSECTypes.TElDNSSignatureRecord Signature;
      SBDNSSECTypes.TElDNSPublicKeyRecord Key;
      SBDNSSECTypes.TElDNSResourceRecordSet LookupRRset = null;
      try {
        // verifying RRsig records using the cached keys first
        result = cDNSESUnsigned;
        j = RRset.FindSignature(Criteria, InfoType, 0);
        if (j < 0) return result;
        do {
          Signature = RRset[j] as SBDNSSECTypes.TElDNSSignatureRecord;
          // A signature that fails its own check is not tried against any key.
          VResult = Signature.Validate();
          if (VResult == 0) {
            k = FCache.FindKey(Signature.Signer, Signature.KeyTag, Signature.Algorithm, 0);
            // successfully verified using a cached valid key
            while (k >= 0) {
              Key = FCache[k] as SBDNSSECTypes.TElDNSPublicKeyRecord;
              if (RRset.Verify(Signature, Key) == 0) {
                result = cDNSESSuccess;
                return result;
              }
              k = FCache.FindKey(Signature.Signer, Signature.KeyTag, Signature.Algorithm, k + 1);
            }
            // none found in the cache, trying to find something using an event
            VResult = tmp.VerifyWithEvent(RRset, Signature, ref TimeLeft);
            if (VResult == cDNSESSuccess | (VResult == cDNSESVerificationTierExceeded)) {
              result = VResult;
              return result;
            }
            // loading new keys if necessary - looking up the keys, that can be used for signature verification
            if (LookupRRset == null) {
              // workaround for parent authorities
              if (((InfoType == SBDNSSECTypes.TSBDNSResourceType.dnsStartOfAuthority) & (FBypass)) & (SBUtils.__Global.SameText(Criteria, Signature.Signer))) {
                result = cDNSESNotVerifiableKeyUnavailable;
                j = RRset.FindSignature(Criteria, InfoType, j + 1);
                // In a do-while loop, continue jumps to the loop condition, so j is advanced first
                // to move on to the next signature.
                continue;
              } else {
                LookupRRset = new SBDNSSECTypes.TElDNSResourceRecordSet();
                VResult = tmp.DoLookup(Servers, Signature.Signer, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, LookupRRset, out SecurityStatus, ref TimeLeft);
                if (VResult == cDNSESTierExceeded) {
                  result = cDNSESVerificationTierExceeded;
                  return result;
                }
                // An unusable reply while fetching keys means they are unavailable rather than
                // wrong; any other failure, or a bogus key status, makes the records bogus.
                if (VResult == cDNSESMetaInconsistency) {
                  result = cDNSESNotVerifiableKeyUnavailable;
                  return result;
                }
                if (VResult != cDNSESSuccess) {
                  result = cDNSESBogus;
                  return result;
                }
                if (SecurityStatus == cStatusBogus) {
                  result = cDNSESBogus;
                  return result;
                }
              }
            }
            k = LookupRRset.FindKey(Signature.Signer, Signature.KeyTag, Signature.Algorithm, 0);
            while (k >= 0) {
              Key = LookupRRset[k] as SBDNSSECTypes.TElDNSPublicKeyRecord;
              VResult = RRset.Verify(Signature, Key);
              if (VResult == cDNSESSuccess) {
                // A key proves the records only when its own set was verified as secure; otherwise
                // the search goes on.
                if (SecurityStatus == cStatusSecure) {
                  result = cDNSESSuccess;
                  return result;
                }
                if ((SecurityStatus == cStatusInsecure) & (result == cDNSESNotVerifiableKeyUnavailable)) {
                  result = cDNSESNotVerifiableKeyUnavailable;
                }
              } else {
                result = cDNSESBogus;
              }
              k = LookupRRset.FindKey(Signature.Signer, Signature.KeyTag, Signature.Algorithm, k + 1);
            }
          } else {
            // An invalid or expired signature leaves the code unchanged; other validation failures
            // mark still-unsigned records as bogus.
            if (((result == cDNSESUnsigned) & (!(VResult == cDNSESValidityInvalid))) & (!(VResult == cDNSESValidityExpired))) {
              result = cDNSESBogus;
            }
          }
          j = RRset.FindSignature(Criteria, InfoType, j + 1);
        } while (j >= 0);
      } finally {
        object __tmp8 = LookupRRset;
        SBUtils.__Global.FreeAndNil(ref __tmp8);
        LookupRRset = __tmp8 as SBDNSSECTypes.TElDNSResourceRecordSet;
      }
      return result;
    }

    /// <summary>
    /// Keeps asking OnKeyNeeded for keys for this signature until one of three things happens. A
    /// key verifies RRset (cDNSESSuccess). The handler gives no key or throws
    /// (cDNSESKeyNotProvided). Or the budget runs out (cDNSESVerificationTierExceeded). Each
    /// round's elapsed ticks are subtracted from TimeLeft, so a handler that keeps returning
    /// unsuitable keys is stopped by the time limit.
    /// </summary>
    protected internal int VerifyWithEvent(SBDNSSECTypes.TElDNSResourceRecordSet RRset, SBDNSSECTypes.TElDNSSignatureRecord Signature, ref int TimeLeft) {
      uint StartTick;
      SBDNSSECTypes.TElDNSPublicKeyRecord Key;
      bool ToBeReleased;
      int VResult;
      int result;
      // still, there is a chance a key required to verify the RRset can be obtained
      result = cDNSESKeyNotProvided;
      while (true) {
        StartTick = (uint)SBUtils.__Global.GetTickCount();
        try {
          Key = null;
          ToBeReleased = false;
          // trying the person in charge
          try {
            DoKeyNeeded(Signature, ref Key, ref ToBeReleased);
          } catch {
            // A throwing handler ends the search; break inside try still runs the finally block
            // that charges the elapsed time.
            break;
          }
          if (Key == null) {
            // giving up, no key for you
            break;
          }
          // testing if the key suits
          VResult = RRset.Verify(Signature, Key);
          // if key has been provided by a user in-place, it needs to
          // be freed
          if (ToBeReleased) {
            object __tmp9 = Key;
            SBUtils.__Global.FreeAndNil(ref __tmp9);
            Key = __tmp9 as SBDNSSECTypes.TElDNSPublicKeyRecord;
          }
          if (VResult == cDNSESSuccess) {
            result = cDNSESSuccess;
            break;
          }
        } finally {
          TimeLeft = TimeLeft - (int)SBUtils.__Global.TickDiff(StartTick, (uint)SBUtils.__Global.GetTickCount());
        }
        if (TimeLeft <= 0) {
          result = cDNSESVerificationTierExceeded;
          return result;
        }
      }
      return result;
    }

    /// <summary>
    /// Defaults: DNS port 53, 5000 ticks per query and 30000 for a whole lookup, security on and
    /// IPv6 off. FTempServers stays null until DoDSWorkaround needs it.
    /// </summary>
    public TElDNSResolver() {
      FBypass = false;
      FPort = 53;
      FServers = new SBStringList.TElStringList();
      FQueryTimeout = 5000;
      FTotalTimeout = 30000;
      FTempServers = null;
      FUseSecurity = true;
      FUseIPv6 = false;
    }

    /// <summary>
    /// Copies configuration only: event handlers, cache and client are not copied, and the server
    /// list is copied entry by entry.
    /// </summary>
    public virtual void Assign(TElDNSResolver Source) {
      FPort = Source.FPort;
      FServers.Assign(Source.FServers);
      FQueryTimeout = Source.FQueryTimeout;
      FTotalTimeout = Source.FTotalTimeout;
      FUseIPv6 = Source.UseIPv6;
      FUseSecurity = Source.FUseSecurity;
    }

    /// <summary>
    /// Resolves Criteria for InfoType into FoundInfo and returns a result code, setting
    /// SecurityStatus from verification when UseSecurity is on. A fresh key cache and client are
    /// built for each call and freed at the end, so no keys carry over between lookups. Servers
    /// come from the Servers property or, when it is empty, from GetSystemNameServers. They are
    /// copied so that the reordering done by QueryServers leaves the property untouched. With no
    /// server at all, cDNSESMetaInconsistency is returned.
    /// </summary>
    public int Lookup(string Criteria, SBDNSSECTypes.TSBDNSResourceType InfoType, SBDNSSECTypes.TElDNSResourceRecordSet FoundInfo, out byte SecurityStatus) {
      TElDNSResolver tmp = this;
      SecurityStatus = cStatusUnchecked;
      FCache = new TElDNSCache();
      FClient = new TElDNSClient();
      SBStringList.TElStringList Servers;
      int TimeLeft;
      object __tmp10;
      try {
        // component settings
        FClient.Port = tmp.FPort;
        FClient.UseIPv6 = tmp.FUseIPv6;
        FClient.UseRecursion = true;
        FClient.UseSecurity = tmp.FUseSecurity;
        FClient.OnSending += this.ClientSendingHandler;
        Servers = new SBStringList.TElStringList();
        try {
          if (tmp.FServers.Count == 0) {
            __Global.GetSystemNameServers(Servers, tmp.FUseIPv6);
          } else {
            Servers.Assign(tmp.FServers);
          }
          // One shared budget covers the whole call, including every recursive key and DS lookup.
          TimeLeft = tmp.FTotalTimeout;
          if (Servers.Count == 0) return cDNSESMetaInconsistency;
          return tmp.DoLookup(Servers, Criteria, InfoType, FoundInfo, out SecurityStatus, ref TimeLeft);
        } finally {
          __tmp10 = Servers;
          SBUtils.__Global.FreeAndNil(ref __tmp10);
          Servers = __tmp10 as SBStringList.TElStringList;
        }
      } finally {
        // This cleanup also runs when the lookup throws, for example when OnKeyValidate is
        // unassigned.
        FClient.Deactivate();
        __tmp10 = FClient;
        SBUtils.__Global.FreeAndNil(ref __tmp10);
        FClient = __tmp10 as TElDNSClient;
        FCache.Clear();
        __tmp10 = FCache;
        SBUtils.__Global.FreeAndNil(ref __tmp10);
        FCache = __tmp10 as TElDNSCache;
      }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : System.MarshalByRefObject {
      protected internal MetaClass() {
      }

      public static TElDNSResolver.MetaClass Instance { get => instance; }
      internal static readonly TElDNSResolver.MetaClass instance = new TElDNSResolver.MetaClass();
      public virtual System.Type ActualType { get => typeof(TElDNSResolver); }
      public virtual System.Object @new() => new TElDNSResolver();
    }

    public virtual MetaClass GetMetaClass() => MetaClass.instance;

    /// <summary>
    /// The event accessors combine delegates, so several handlers can be attached. For
    /// OnKeyValidate each handler receives the same ref flag, and the last write decides.
    /// </summary>
    public virtual event TSBDNSResolverErrorEvent OnError { add { FOnError = System.Delegate.Combine(FOnError, value) as TSBDNSResolverErrorEvent; } remove { FOnError = System.Delegate.Remove(FOnError, value) as TSBDNSResolverErrorEvent; } }



    public virtual event SBDNSSECTypes.TSBDNSKeyNeededEvent OnKeyNeeded { add { FOnKeyNeeded = System.Delegate.Combine(FOnKeyNeeded, value) as SBDNSSECTypes.TSBDNSKeyNeededEvent; } remove { FOnKeyNeeded = System.Delegate.Remove(FOnKeyNeeded, value) as SBDNSSECTypes.TSBDNSKeyNeededEvent; } }



    public virtual event SBDNSSECTypes.TSBDNSKeyValidateEvent OnKeyValidate { add { FOnKeyValidate = System.Delegate.Combine(FOnKeyValidate, value) as SBDNSSECTypes.TSBDNSKeyValidateEvent; } remove { FOnKeyValidate = System.Delegate.Remove(FOnKeyValidate, value) as SBDNSSECTypes.TSBDNSKeyValidateEvent; } }



    public virtual event TSBDNSResolverPrepareEvent OnPrepare { add { FOnPrepare = System.Delegate.Combine(FOnPrepare, value) as TSBDNSResolverPrepareEvent; } remove { FOnPrepare = System.Delegate.Remove(FOnPrepare, value) as TSBDNSResolverPrepareEvent; } }



    public virtual event TSBDNSResolverRequestEvent OnRequest { add { FOnRequest = System.Delegate.Combine(FOnRequest, value) as TSBDNSResolverRequestEvent; } remove { FOnRequest = System.Delegate.Remove(FOnRequest, value) as TSBDNSResolverRequestEvent; } }



    public virtual event TSBDNSResolverResponseEvent OnResponse { add { FOnResponse = System.Delegate.Combine(FOnResponse, value) as TSBDNSResolverResponseEvent; } remove { FOnResponse = System.Delegate.Remove(FOnResponse, value) as TSBDNSResolverResponseEvent; } }

    public ushort Port { get => FPort; set => FPort = value; }

    /// <summary>
    /// The setter copies entries into the existing list, while the getter returns that live list,
    /// so edits made through it take effect.
    /// </summary>
    public SBStringList.TElStringList Servers { get => FServers; set { SetServers(value); } }

    public ushort QueryTimeout { get => FQueryTimeout; set => FQueryTimeout = value; }

    public ushort TotalTimeout { get => FTotalTimeout; set => FTotalTimeout = value; }

    public bool UseIPv6 { get => FUseIPv6; set => FUseIPv6 = value; }

    public bool UseSecurity { get => FUseSecurity; set => FUseSecurity = value; }
    /// <summary>
    /// Adds copies of every DNSKEY record owned by Criteria in RRset to FCache, so later signatures
    /// by that zone verify without another lookup.
    /// </summary>
    private void CacheKeys(SBDNSSECTypes.TElDNSResourceRecordSet RRset, string Criteria) {
      int j = RRset.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, 0);
      while (j >= 0) {
        FCache.AddCopy(RRset[j]);
        j = RRset.Find(Criteria, SBDNSSECTypes.TSBDNSResourceType.dnsPublicKey, j + 1);
      }
    }

    /// <summary>
    /// Returns the index of the first NSEC record whose owner sorts before Name and whose next name
    /// sorts after Name or is the zone apex, or a negative index when no record covers Name.
    /// Example: with records a to c and c to the apex, Name b is covered by the first and Name d by
    /// the second.
    /// </summary>
    private int FindCoveringNextSecure(SBDNSSECTypes.TElDNSResourceRecordSet RRset, string Name, string ZoneName) {
      int i;
      SBDNSSECTypes.TElDNSNextSecureRecord NSecure;
      i = RRset.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, 0);
      while (i >= 0) {
        NSecure = RRset[i] as SBDNSSECTypes.TElDNSNextSecureRecord;
        if ((SBDNSSECUtils.__Global.CompareDomainNames(NSecure.Name, Name) < 0) & (((SBUtils.__Global.SameText(NSecure.NextDomainName, ZoneName)) | ((SBDNSSECUtils.__Global.CompareDomainNames(Name, NSecure.NextDomainName) < 0))))) {
          return i;
        }
        i = RRset.FindAny(SBDNSSECTypes.TSBDNSResourceType.dnsNextSecure, i + 1);
      }
      return i;
    }
  }
}
