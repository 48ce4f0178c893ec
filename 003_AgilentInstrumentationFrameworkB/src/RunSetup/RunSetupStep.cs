namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    /// <summary>    
	/// Class Name:     RunSetupStep
	/// Date:           26 Oct 2010    
	/// History:        Initial relase
	/// </summary>
    public enum RunSetupStep
    {
        /// <summary>
        /// Values follow declaration order, so later members such as ConfirmSetup_2 were appended
        /// and must stay after existing ones.
        /// </summary>
        EnterRunInfo = 0,
        DeckSetup,
        VerifyLabware,
        EnterSampleInfo,
        ConfirmSetup,
        Undefined,
        ViewLabwareErrorList,
        EnterBaitInfo,
        VerifyLabware_Running,
        PrePCRCycleConfiguration,
        ConfirmSetup_2
    }




}
