/*
 * Sections a protocol can be split into, with Undefined as the zero default.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public enum ProtocolArea
    {
        Undefined,
        MainProgram,
        ErrorInterruprHandler,
        Completion,
    }
}
