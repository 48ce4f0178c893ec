/*
 * Modes a run can operate in, with None as the enum's default value.
 */
namespace Agilent.Exquisitor.Compact.ProtocolServices
{
	public enum ProtocolMode
	{
		None,
		Protocol,
		Diagnostic,
		RunTimeScript,
		TouchScreen
	}
}
