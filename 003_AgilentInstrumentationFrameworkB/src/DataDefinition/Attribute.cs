namespace Agilent.Instrumentation.Framework.Bluejay.DataDefinition
{
    /// <summary>
    /// General module attributes read by the self tests.
    /// </summary>
    public static class Attribute
    {
        public static readonly DataMapItem FIRMWARE_VERSION = new DataMapItem("Firmware Version", 0xE0);
        public static readonly DataMapItem MAXIMUM_CARRIER_PLATE_LOCATION = new DataMapItem("Maximum Carrier Plate Location", 0xE1);
    }
}
