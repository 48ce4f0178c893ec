/*
 * Kinds of PCR operation, with None first as the zero default. ProtocolPcrOperationTypeName holds
 * string constants spelled exactly like these enum member names, one for each member.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public enum PcrOperationType
    {
        None,
        PostCapturePcr,
        PreCapturePcr,
        StructuralVariant,
    }

    public static class ProtocolPcrOperationTypeName
    {
        public const string None = "None";
        public const string PostCapturePcr = "PostCapturePcr";
        public const string PreCapturePcr = "PreCapturePcr";
        public const string StructuralVariant = "StructuralVariant";
    }
}
