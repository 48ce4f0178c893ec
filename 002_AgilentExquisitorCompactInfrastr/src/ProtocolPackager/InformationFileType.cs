/*
 * Kinds of information file in the protocol packager, from run and sample info to tunable
 * properties.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    public enum InformationFileType
    {
        EnterRunInfo,
        VerifyLabware,
        EnterSampleInfo,
        ConfirmSetup,
        ConditionInvoke,
        TunableProperty,
    }
}
