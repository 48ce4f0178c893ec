namespace Agilent.Instrumentation.Framework.Bluejay.DataEngine
{
    /// <summary>    
    /// Class Name:     SoftwareUpdateStatusEnum
    /// Date:           20 July 2011  	
    /// History:        Initial release    
    /// </summary>
    public enum SoftwareUpdateStatusEnum
    {
        /// <summary>
        /// Only Success is 0. The other values follow in declaration order, so new codes must be
        /// appended at the end to keep existing numbers.
        /// </summary>
        Success = 0,
		InvalidHandle,
		DiffSizeOrCorrupted,
		MallocFailed,
		ReadFailed,
		FPGABusy,
		FPGADiffSize,
        TransferInProgress,
        Reboot,
		UpgradeFail,
		/// The device did not reboot
        RebootFail
    }
}
