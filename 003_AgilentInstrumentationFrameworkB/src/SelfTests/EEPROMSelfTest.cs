/*
 * Checks that selected modules' EEPROM locations can be written and read back, and restores the
 * old contents afterwards. ReadWrite walks seven modules in a fixed order and stops at the first
 * failure. IsValidateEEPROMReadWrite checks six locations on one module, again stopping at the
 * first failure. IsValidateModuleEEPROM does the per-location work: save the current value, write
 * random bytes, read them back, restore, compare. It makes up to three tries, one second apart.
 * The pass flag is an instance field, so once it is true, later ReadWrite calls on the same object
 * return true without touching hardware.
 */
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using System;
using System.Linq;
using System.Threading;

namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
  public class EEPROMSelfTest : SelfTestModuleBase
  {
    /// <summary>
    /// Tuning command codes for the six locations, passed as moduleCommand to ReadTuning and
    /// SetTuning.
    /// </summary>
    private const byte EEPROM_REVISION = 0xE7;
    private const byte EEPROM_NODE_ID = 0xE8;
    private const byte EEPROM_SERIAL_NUMBER = 0xE9;
    private const byte EEPROM_ACCUMULATED_ERROR_MASK = 0xEA;
    private const byte EEPROM_ERROR_COUNT = 0xEB;
    private const byte EEPROM_CALIBRATION_DONE_FLAG = 0xEC;
    /// <summary>
    /// Each location is written and compared as four bytes.
    /// </summary>
    private const int EEPROM_DATA_SIZE = 4;
    /// <summary>
    /// Total tries per location, not extra retries: the post-decrement loop runs with 3, 2 and 1,
    /// so three passes.
    /// </summary>
    private const int EEPROM_TEST_COUNT = 3;
    private const int EEPROM_RETRY_DELAY = 1000;

    /// <summary>
    /// Shared by every call on this instance and never reset to false.
    /// </summary>
    private bool m_isSelfTestPass = false;

    public bool ReadWrite(int lowSpec, int highSpec)
    {
      // The loop acts as a breakable block. A failure breaks out with the flag still false, and
      // success sets it true, which ends the loop. So it runs at most once. PIPETTE, PCR and
      // HEATER have cases in IsValidateModuleEEPROM but are not checked here.
      while (!m_isSelfTestPass)
      {
        // GANTRY X
        if (IsValidateEEPROMReadWrite(BlueJayModuleID.GANTRY_X) == false)
        { break; }
        // GANTRY Y
        if (IsValidateEEPROMReadWrite(BlueJayModuleID.GANTRY_Y) == false)
        { break; }
        // GANTRY Z
        if (IsValidateEEPROMReadWrite(BlueJayModuleID.GANTRY_Z) == false)
        { break; }
        // SHAKER
        if (IsValidateEEPROMReadWrite(BlueJayModuleID.SHAKER) == false)
        { break; }
        // MAGNET_X
        if (IsValidateEEPROMReadWrite(BlueJayModuleID.MAGNET_X) == false)
        { break; }
        // MAGNET_Z
        if (IsValidateEEPROMReadWrite(BlueJayModuleID.MAGNET_Z) == false)
        { break; }
        // CHILLER
        if (IsValidateEEPROMReadWrite(BlueJayModuleID.CHILLER) == false)
        { break; }
        m_isSelfTestPass = true;
      }
      return m_isSelfTestPass;
    }

    private bool IsValidateEEPROMReadWrite(byte deviceID)
    {
      var result = false;
      // do/while(false) runs the body once, so break can leave at the first failing location with
      // result still false.
      do
      {
        // CHECK EEPROM_REVISION Location
        if (IsValidateModuleEEPROM(deviceID, EEPROM_REVISION) == false)
        { break; }
        // CHECK EEPROM_NODE_ID Location
        if (IsValidateModuleEEPROM(deviceID, EEPROM_NODE_ID) == false)
        { break; }
        // CHECK EEPROM_SERIAL_NUMBER Location
        if (IsValidateModuleEEPROM(deviceID, EEPROM_SERIAL_NUMBER) == false)
        { break; }
        // CHECK EEPROM_ACCUMULATED_ERROR_MASK Location
        if (IsValidateModuleEEPROM(deviceID, EEPROM_ACCUMULATED_ERROR_MASK) == false)
        { break; }
        // CHECK EEPROM_ERROR_COUNT Location
        if (IsValidateModuleEEPROM(deviceID, EEPROM_ERROR_COUNT) == false)
        { break; }
        // CHECK EEPROM_CALIBRATION_DONE_FLAG Location
        if (IsValidateModuleEEPROM(deviceID, EEPROM_CALIBRATION_DONE_FLAG) == false)
        { break; }
        result = true;
      } while (false);
      return result;
    }

    private bool IsValidateModuleEEPROM(byte deviceID, byte moduleCommand)
    {
      // A new Random is made on each call; the test pattern is drawn once and reused for all three
      // tries.
      var random = new Random();
      byte[] originalValue = new byte[EEPROM_DATA_SIZE];
      byte[] readValue = new byte[EEPROM_DATA_SIZE];
      byte[] sendValue = new byte[EEPROM_DATA_SIZE];

      var retryCount = EEPROM_TEST_COUNT;
      var result = false;
      random.NextBytes(sendValue);
      // Example: retryCount 3 passes the test at 3, 2 and 1, then stops at 0, giving three tries.
      while (retryCount-- > 0)
      {
        switch (deviceID)
        {
          case BlueJayModuleID.GANTRY_X:
          case BlueJayModuleID.GANTRY_Y:
          case BlueJayModuleID.GANTRY_Z:
            // The original value is restored right after the read-back and before the comparison.
            // The location therefore gets its old contents back whether the try passes or fails.
            originalValue = GetTuningDataByte(CoreIntergration.Instance.ModuleController.GantryXYZ.ReadTuning(deviceID, moduleCommand));
            CoreIntergration.Instance.ModuleController.GantryXYZ.SetTuning(deviceID, moduleCommand, sendValue);
            readValue = GetTuningDataByte(CoreIntergration.Instance.ModuleController.GantryXYZ.ReadTuning(deviceID, moduleCommand));
            CoreIntergration.Instance.ModuleController.GantryXYZ.SetTuning(deviceID, moduleCommand, originalValue);
            break;

          case BlueJayModuleID.PIPETTE:
            originalValue = GetTuningDataByte(CoreIntergration.Instance.ModuleController.Pipette.ReadTuning(deviceID, moduleCommand));
            CoreIntergration.Instance.ModuleController.Pipette.SetTuning(deviceID, moduleCommand, sendValue);
            readValue = GetTuningDataByte(CoreIntergration.Instance.ModuleController.Pipette.ReadTuning(deviceID, moduleCommand));
            CoreIntergration.Instance.ModuleController.Pipette.SetTuning(deviceID, moduleCommand, originalValue);
            break;

          case BlueJayModuleID.PCR:
            originalValue = GetTuningDataByte(CoreIntergration.Instance.ModuleController.ThermalCycler.ReadTuning(deviceID, moduleCommand));
            CoreIntergration.Instance.ModuleController.ThermalCycler.SetTuning(deviceID, moduleCommand, sendValue);
            readValue = GetTuningDataByte(CoreIntergration.Instance.ModuleController.ThermalCycler.ReadTuning(deviceID, moduleCommand));
            CoreIntergration.Instance.ModuleController.ThermalCycler.SetTuning(deviceID, moduleCommand, originalValue);
            break;

          case BlueJayModuleID.HEATER:
          case BlueJayModuleID.SHAKER:
          case BlueJayModuleID.MAGNET_X:
          case BlueJayModuleID.MAGNET_Z:
            originalValue = GetTuningDataByte(CoreIntergration.Instance.ModuleController.HSM.ReadTuning(deviceID, moduleCommand));
            CoreIntergration.Instance.ModuleController.HSM.SetTuning(deviceID, moduleCommand, sendValue);
            readValue = GetTuningDataByte(CoreIntergration.Instance.ModuleController.HSM.ReadTuning(deviceID, moduleCommand));
            CoreIntergration.Instance.ModuleController.HSM.SetTuning(deviceID, moduleCommand, originalValue);
            break;
          
          case BlueJayModuleID.CHILLER:
            originalValue = GetTuningDataByte(CoreIntergration.Instance.ModuleController.Chiller.ReadTuning(deviceID, moduleCommand));
            CoreIntergration.Instance.ModuleController.Chiller.SetTuning(deviceID, moduleCommand, sendValue);
            readValue = GetTuningDataByte(CoreIntergration.Instance.ModuleController.Chiller.ReadTuning(deviceID, moduleCommand));
            CoreIntergration.Instance.ModuleController.Chiller.SetTuning(deviceID, moduleCommand, originalValue);
            break;

          // For the barcode and power modules, and for any ID with no case, nothing is read. The
          // comparison then runs against readValue's initial contents.
          case BlueJayModuleID.BARCODE_SCANNER:
            break;

          case BlueJayModuleID.POWER_SQUID:
            break;

          case BlueJayModuleID.POWER_MISC:
            break;
        }
        // SequenceEqual is true only when all four bytes match in the same order. A match ends the
        // tries at once.
        result = readValue.SequenceEqual(sendValue);
        if (result == true)
        { break; }
        // The sleep also follows the last failed try, so a location that never matches costs about
        // three seconds.
        Thread.Sleep(EEPROM_RETRY_DELAY);
      }

      return result;
    }
  }
}
