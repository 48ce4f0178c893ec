namespace Agilent.Instrumentation.Framework.Bluejay.Bar
{
    /// <summary>    
	/// Class Name:     FirmwareUpgradeState
	/// Date:           18 May 2011    
	/// History:        Initial relase
	/// </summary>
    public enum FirmwareUpgradeState
    {
        /// <summary>
        /// The values start at 0 in declaration order; new states must be appended to keep existing
        /// numbers.
        /// </summary>
        ProcessStart = 0,
        DownloadStart,
        DownloadContinue,
        DownloadLast,
        DownloadEnd,
        Reboot,
        ProcessEnd,
        Abort,
        SystemReset
    }
}
