
namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>    
	/// Class Name:     LabwareEvalType
	/// Date:           10 Nov 2011    
	/// History:        10 NOv 2011 - Initial relase
	/// </summary>
    public enum LabwareEvalType
    {
        /// <summary>
        /// The Description text differs from the member name. NONE has no Description.
        /// </summary>
        [Description("SerialNumber")]
        SERIAL_NUMBER = 0,
        [Description("PartNumber")]
        PART_NUMBER ,
        [Description("LotNumber")]
        LOT_NUMBER,
        [Description("IndexID")]
        INDEX_ID,
        [Description("BarCode")]
        BARCODE,
        NONE
    }
}
