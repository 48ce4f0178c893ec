using SBDNSSECConsts;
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

namespace SBDNSSECConsts
{
/// <summary>
/// Numeric constants shared by the DNS security code. The query results, verification outcomes and
/// errors each use their own range, so a code alone tells which group it belongs to.
/// </summary>
public class __Global
{
    /// <summary>
    /// Algorithm numbers as carried in the one-byte algorithm fields of DNS security records.
    /// </summary>
    public const int SB_DNS_ALGORITHM_RSAMD5 = 1;
    public const int SB_DNS_ALGORITHM_DH = 2;
    public const int SB_DNS_ALGORITHM_DSASHA1 = 3;
    public const int SB_DNS_ALGORITHM_ECC = 4;
    public const int SB_DNS_ALGORITHM_RSASHA1 = 5;
    public const int SB_DNS_ALGORITHM_DSA_NSEC3_SHA1 = 6;
    public const int SB_DNS_ALGORITHM_RSASHA1_NSEC3_SHA1 = 7;
    public const int SB_DNS_ALGORITHM_RSASHA256 = 8;
    public const int SB_DNS_ALGORITHM_RSASHA512 = 10;
    public const int SB_DNS_ALGORITHM_INDIRECT = 252;
    public const int SB_DNS_ALGORITHM_PRIVATEDNS = 253;
    public const int SB_DNS_ALGORITHM_PRIVATEOID = 254;
    /// <summary>
    /// Digest type numbers used to tag hashes of keys.
    /// </summary>
    public const int SB_DNS_DIGEST_SHA1 = 1;
    public const int SB_DNS_DIGEST_SHA256 = 2;
    /// <summary>
    /// Start of this unit's numbered codes. Query results begin here, and the success values stay
    /// 0, outside the ranges.
    /// </summary>
    public const int SB_DNS_CODE_BASE = 42752;
    /// <summary>
    ///  The query succeeded
    /// </summary>

    public const int SB_DNS_RESULT_SUCCESS = 0;
    /// <summary>
    /// FIRST and LAST mark the inclusive range of query result codes, 42752 to 42755, so a range
    /// test picks them out. New codes must move LAST as well.
    /// </summary>
    public const int SB_DNS_RESULT_FIRST = 42752;
    /// <summary>
    ///  The queried name was not found in the DNS
    /// </summary>

    public const int SB_DNS_RESULT_NAME_NOT_FOUND = 42752;
    /// <summary>
    ///  The queried resource type wasn't found for the existing name
    /// </summary>

    public const int SB_DNS_RESULT_INFO_NOT_FOUND = 42753;
    /// <summary>
    ///  The server failed to process the query
    /// </summary>

    public const int SB_DNS_RESULT_SERVER_FAILURE = 42754;
    /// <summary>
    ///  The nameserver timed out
    /// </summary>

    public const int SB_DNS_RESULT_TIMEOUT = 42755;
    public const int SB_DNS_RESULT_LAST = 42755;
    /// <summary>
    ///  The verification succeeded
    /// </summary>

    public const int SB_DNS_VERIFY_SUCCESS = 0;
    /// <summary>
    /// Verification outcomes take 42768 to 42782 inclusive, kept apart from the query result range.
    /// </summary>
    public const int SB_DNS_VERIFY_FIRST = 42768;
    public const int SB_DNS_VERIFY_NO_SIGNATURE = 42768;
    public const int SB_DNS_VERIFY_NO_SIGNED_RECORDS = 42769;
    public const int SB_DNS_VERIFY_INVALID_SIGNER = 42770;
    public const int SB_DNS_VERIFY_SIGNATURE_EXPIRED = 42771;
    public const int SB_DNS_VERIFY_SIGNATURE_NOT_YET_VALID = 42772;
    public const int SB_DNS_VERIFY_UNKNOWN_ALGORITHM = 42773;
    public const int SB_DNS_VERIFY_NO_KEY = 42774;
    public const int SB_DNS_VERIFY_INVALID_KEY = 42775;
    public const int SB_DNS_VERIFY_INVALID_SIGNATURE = 42776;
    /// <summary>
    ///  The signature verification operation failed
    /// </summary>

    public const int SB_DNS_VERIFY_FAILED = 42777;
    /// <summary>
    /// Marks a signature that was never evaluated, as distinct from one that was checked and
    /// failed.
    /// </summary>
    public const int SB_DNS_VERIFY_NOT_CHECKED = 42778;
    /// <summary>
    ///  The verification of a signature failed because the server timed out
    /// </summary>

    public const int SB_DNS_VERIFY_TIMEOUT = 42779;
    /// <summary>
    ///  Indicates that a security-aware validating resolver can prove that the target name does not exist, that the target name is within a delegation for which the parent zone publishes signed DS RRs. This indicates that the query completed without error, although the Message Header RCODE may be either NOERROR (0) or NXDOMAIN (3). The response's Authority Section MUST contain at least one signed NSEC or NSEC3 RR that encompasses or matches the target name.
    /// </summary>

    public const int SB_DNS_VERIFY_INSECURE = 42780;
    /// <summary>
    ///  Indicates that the security DNS resolver cannot decide on the validity of a particular response, cause no valid authentication chain can be established. Usually means the inability to locate the proper DNS records
    /// </summary>

    public const int SB_DNS_VERIFY_INDETERMINATE = 42781;
    /// <summary>
    ///  Indicates that the verification process has failed and the obtained response is not to be trusted
    /// </summary>

    public const int SB_DNS_VERIFY_BOGUS = 42782;
    public const int SB_DNS_VERIFY_LAST = 42782;
    /// <summary>
    /// General errors begin at 42800, above both the result and verification ranges.
    /// </summary>
    public const int SB_DNS_ERROR_BASE = 42800;
    /// <summary>
    ///  The buffer is not big enough to hold the data. Increase the buffer size and try again.
    /// </summary>

    public const int SB_DNS_OUT_OF_BUFFER = 42800;
    /// <summary>
    ///  The message being passed to one of the messaging routines is invalid.
    /// </summary>

    public const int SB_DNS_INVALID_MESSAGE_SIZE = 42801;
    /// <summary>
    ///  The resource type to make the query of must be valid and cannot be equal to TSBDNSResourceType.rtNone.
    /// </summary>

    public const int SB_DNS_INVALID_RESOURCE_TYPE = 42802;
    /// <summary>
    ///  The operation code specified in the message is invalid.
    /// </summary>

    public const int SB_DNS_INVALID_OPERATION_CODE = 42803;
    /// <summary>
    ///  The response code specified in the DNS message is not recognized.
    /// </summary>

    public const int SB_DNS_INVALID_RESPONSE_CODE = 42804;
    /// <summary>
    ///  The class of a question for a DNS message is not supported.
    /// </summary>

    public const int SB_DNS_UNKNOWN_QUESTION_CLASS = 42805;
    /// <summary>
    ///  The data size for a IPv4 address is invalid. IPv4 address must consist of 4 bytes.
    /// </summary>

    public const int SB_DNS_INVALID_IPv4_DATA_SIZE = 42806;
    /// <summary>
    ///  The data size for a IPv6 address is either invalid or not supported yet.
    /// </summary>

    public const int SB_DNS_INVALID_IPv6_DATA_SIZE = 42807;
    /// <summary>
    ///  The input data contains an index that is out of the accepted range.
    /// </summary>

    public const int SB_DNS_INVALID_INDEX = 42808;
    /// <summary>
    ///  The data for a WKS record is invalid.
    /// </summary>

    public const int SB_DNS_INVALID_WKS_DATA_SIZE = 42809;
    /// <summary>
    ///  The data for a public key (DNSKEY) record is invalid.
    /// </summary>

    public const int SB_DNS_INVALID_PUBLIC_KEY_DATA_SIZE = 42810;
    /// <summary>
    ///  The data for a signature (RRSIG) record is invalid.
    /// </summary>

    public const int SB_DNS_INVALID_SIGNATURE_DATA_SIZE = 42811;
    /// <summary>
    ///  The data for a delegation signer (DS) record is invalid.
    /// </summary>

    public const int SB_DNS_INVALID_DELEGATION_SIGNER_DATA_SIZE = 42812;
    /// <summary>
    ///  The service location string is invalid.
    /// </summary>

    public const int SB_DNS_INVALID_SERVICE_LOCATION_FORMAT = 42813;
    /// <summary>
    ///  The signature not found for the message using the specified key tag
    /// </summary>

    public const int SB_DNS_SIGNATURE_NOT_FOUND = 42814;
    /// <summary>
    ///  No resource data is provided in the record to be saved. Set this data before attempting to save the record.
    /// </summary>

    public const int SB_DNS_NO_RESOURCE_DATA = 42815;
    /// <summary>
    ///  The value supplied is not a valid IPv4 address.
    /// </summary>

    public const int SB_DNS_INVALID_IPv4_ADDRESS = 42816;
    /// <summary>
    ///  The value supplied is not a valid IPv6 address.
    /// </summary>

    public const int SB_DNS_INVALID_IPv6_ADDRESS = 42817;
    /// <summary>
    ///  No resolver event handler assigned to process the current response message.
    /// </summary>

    public const int SB_DNS_ERROR_UNASSIGNED_HANDLER = 42832;
    /// <summary>
    ///  No response received from the nameserver in the set time-out period.
    /// </summary>

    public const int SB_DNS_ERROR_TIMEOUT = 42833;
    /// <summary>
    ///  The message contents is incorrect for some security reasons.
    /// </summary>

    public const int SB_DNS_ERROR_SECURITY_FAILURE = 42834;
}

/// <summary>
/// Exposes the constants through a second class name; it adds no members of its own.
/// </summary>
public class Unit : __Global
{
    public Unit()
    {
    }
}
}
