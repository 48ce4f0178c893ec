/*
 * Internal enums that name the kinds of packet field, whether a length counts only the data or the
 * whole packet, and what a checksum covers.
 */
namespace Agilent.Instrumentation.Framework.Comm.PacketField
{
	internal enum FieldType
	{
		InvalidFieldType = 0,
		StartStop = 1,
		MessageID = 2,
		CustomField = 3,
		FragmentCount = 4,
		TotalLength = 5,
		MessageData = 6,
		Checksum = 7,
	}
	
	internal enum LengthType
	{
		DataLength = 0,
		PacketLength = 1,
	}
	
	internal enum ChecksumType
	{
		DataOnly = 0,
		DataAndOverhead = 1,
	}
}
