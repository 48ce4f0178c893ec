namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    /// <summary>    
	/// Class Name:     RunSetupStepState
	/// Date:           26 Oct 2010    
	/// History:        Initial relase
	/// </summary>
    public enum RunSetupStepState
    {
        /// <summary>
        /// CurrentStep is 0 and is the default.
        /// </summary>
        CurrentStep = 0,
        ClickableStep,
        CompletedStep,
        DisabledStep
    }
}
