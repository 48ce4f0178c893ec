namespace Agilent.Instrumentation.Framework.Bluejay.Bar
{
    /// <summary>
    /// Class Name:   InstrumentStatus
    /// Date:          18 Oct 2010
    /// Description:   Provides the state of the Instrument Status
    /// History:      18 Oct 2010 - Initial release
    /// </summary>
    public enum InstrumentStatus
    {
        /// <summary>
        /// None is 0, so an unset status reads as None.
        /// </summary>
        None = 0,
        Ready,
        Running,
        Error,
        ReadyForCollectSample,
        RunSetup,
        AutoTeach
    }
}
