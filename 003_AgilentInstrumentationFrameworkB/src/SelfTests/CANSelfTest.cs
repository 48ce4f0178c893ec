/*
 * Reads one module's firmware version and labels it with a readable module name. ModuleVersion
 * maps the device ID to the gantry, pipette, thermal cycler, HSM, chiller, barcode or power-misc
 * controller. That controller's GetFirmwareVersion fills the ref string through its out parameter.
 * The raw version is then rewritten as the module name, the firmware-version attribute name and
 * the version.
 */
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.DataDefinition;
using Attribute = Agilent.Instrumentation.Framework.Bluejay.DataDefinition.Attribute;

namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
  public class CANSelfTest : SelfTestModuleBase
  {
    public bool ModuleVersion(byte deviceID, ref string moduleVersion)
    {
      // Starts empty so that an ID with no case below still reaches the format call with a blank
      // name.
      var name = string.Empty;
      // An ID that matches no case, such as POWER_SQUID, skips every controller call.
      // moduleVersion keeps whatever the caller passed in, and the name part stays blank.
      switch (deviceID)
      {
        case BlueJayModuleID.GANTRY_X:
          name = "GANTRY_X";
          CoreIntergration.Instance.ModuleController.GantryXYZ.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        case BlueJayModuleID.GANTRY_Y:
          name = "GANTRY_Y";
          CoreIntergration.Instance.ModuleController.GantryXYZ.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        case BlueJayModuleID.GANTRY_Z:
          name = "GANTRY_Z";
          CoreIntergration.Instance.ModuleController.GantryXYZ.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        case BlueJayModuleID.PIPETTE:
          name = "PIPETTE";
          CoreIntergration.Instance.ModuleController.Pipette.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        case BlueJayModuleID.PCR:
          name = "PCR";
          CoreIntergration.Instance.ModuleController.ThermalCycler.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        // Both hot-top axes go through the ThermalCycler controller and pass on their own device
        // ID.
        case BlueJayModuleID.PCR_HOTTOP_X:
          name = "PCR_HOTTOP_X";
          CoreIntergration.Instance.ModuleController.ThermalCycler.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        case BlueJayModuleID.PCR_HOTTOP_Z:
          name = "PCR_HOTTOP_Z";
          CoreIntergration.Instance.ModuleController.ThermalCycler.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        // HEATER, SHAKER, MAGNET_X and MAGNET_Z all go through the HSM controller.
        case BlueJayModuleID.HEATER:
          name = "HEATER";
          CoreIntergration.Instance.ModuleController.HSM.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        case BlueJayModuleID.SHAKER:
          name = "SHAKER";
          CoreIntergration.Instance.ModuleController.HSM.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        case BlueJayModuleID.MAGNET_X:
          name = "MAGNET_X";
          CoreIntergration.Instance.ModuleController.HSM.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        case BlueJayModuleID.MAGNET_Z:
          name = "MAGNET_Z";
          CoreIntergration.Instance.ModuleController.HSM.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        case BlueJayModuleID.CHILLER:
          name = "CHILLER";
          CoreIntergration.Instance.ModuleController.Chiller.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        case BlueJayModuleID.BARCODE_SCANNER:
          name = "BARCODE_SCANNER";
          CoreIntergration.Instance.ModuleController.Barcode.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
        case BlueJayModuleID.POWER_MISC:
          name = "POWER_MISC";
          CoreIntergration.Instance.ModuleController.PowerMiscModule.GetFirmwareVersion(deviceID, out moduleVersion);
          break;
      }
      // Example: GANTRY_X reporting "1.2" becomes "GANTRY_X", a space, the FIRMWARE_VERSION
      // attribute's Name, then ": 1.2".
      moduleVersion = string.Format("{0} {1}: {2}", name, Attribute.FIRMWARE_VERSION.Name, moduleVersion);
      // Every path, matched or not, returns true, so the return value says nothing about whether a
      // version was read.
      return true;
    }
  }
}
