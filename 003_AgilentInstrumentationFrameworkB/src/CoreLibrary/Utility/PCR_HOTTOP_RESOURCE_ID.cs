namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.Utility
{
    /// <summary>
    /// Device IDs of the PCR hot-top stepper boards.
    /// </summary>
    public enum PCR_HOTTOP_RESOURCE_ID : byte
    {
        PCR_HOTTOP_X_RESOURCEID = MessageSource.PcrXRemote,
        PCR_HOTTOP_Z_RESOURCEID = MessageSource.PcrZRemote
    }
}
