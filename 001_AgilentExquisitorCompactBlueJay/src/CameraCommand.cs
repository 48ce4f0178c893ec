/*
 * Gives each camera operation its one-byte CAN data ID, numbered from 0x20 to 0x35 with 0x31 left
 * unassigned.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Data IDs of the barcode camera board, including its temperature/humidity sensor.
    /// </summary>
    public enum CameraCommand : byte
    {
        CAM_NEW_INIT = 0x20,
        CAM_SETUP = 0x21,
        CAM_EXECUTE = 0x22,
        CAM_ABORT = 0x23,
        CAM_GET_STATUS = 0x24,
        CAM_GET_RESPONSE_LENGTH = 0x25,
        CAM_GET_RESPONSE = 0x26,
        CAM_SCAN_EX = 0x27,
        CAM_GET_EX = 0x28,
        /// <summary>
        /// The three CAM_CMD_EX members take consecutive values, 0x29 to 0x2B.
        /// </summary>
        CAM_CMD_EX_FIRST = 0x29,
        CAM_CMD_EX = 0x2A,
        CAM_CMD_EX_LAST = 0x2B,
        CAM_RESPONSE_EX = 0x2C,
        CAM_FIRMWARE_DOWNLOAD = 0x2D,
        CAM_RETRIEVE_IMAGE = 0x2E,
        CAM_READ_IMAGE = 0x2F,
        CAM_DEBUG_DATA = 0x30,
        CAM_SDRAM_TEST = 0x32,
        /// <summary>
        /// The sensor IDs run on from CAM_SDRAM_TEST, 0x33 to 0x35.
        /// </summary>
        CAM_TH_SENSOR = 0x33,
        CAM_TH_SENSOR_GETSTATUS = 0x34,
        CAM_TH_SENSOR_PERFORM = 0x35
    }
}
