using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using System.Threading;

namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
  public class ChillerSelfTest : SelfTestModuleBase
  {
    private const double CHILLER_TEMPERATURE_DEGC = 4;
    private const int CHILLER_DURATION_SEC = 50;
    private const int CHILLER_WAITTIME_MSEC = 1000;

    private bool m_isSelfTestPass = false;

    /// <summary>
    /// Passes when the mean of the three chiller thermistor readings lies within the given spec
    /// range.
    /// </summary>
    public bool Thermistor(float lowSpec, float highSpec)
    {
      var avgTemp = (float)0.0;
      var module = CoreIntergration.Instance.ModuleController;
      var peltierInfo = module.Chiller.GetChillerPeltierInfo();
      // Example: readings 4, 5 and 6 give an average of 5.0.
      avgTemp = ((float)peltierInfo.Thermistor1 + (float)peltierInfo.Thermistor2 + (float)peltierInfo.Thermistor3) / 3.0f;
      m_isSelfTestPass = IsWithinRange(avgTemp, lowSpec, highSpec);
      var msg = string.Format("result = {0}, avgTemp = {1}, lowSpec = {2}, highSpec = {3}", m_isSelfTestPass, avgTemp, lowSpec, highSpec);
      LoggerManager.Instance.AddDebugLog("ChillerSelfTest", "Thermistor", msg);
      
      return m_isSelfTestPass;
    }

    /// <summary>
    /// Judges the fan by the heat-sink temperature of the HOTTOP board rather than by any fan
    /// reading.
    /// </summary>
    public bool FanMotor(float lowSpec, float highSpec)
    {
      var temperature = 0.0;
      var module = CoreIntergration.Instance.ModuleController;
      temperature = module.Chiller.GetChillerHeatSinkInfo(ChillerBoardType.ChillerBoard1);
      m_isSelfTestPass = IsWithinRange((float)temperature, lowSpec, highSpec);
      var msg = string.Format("result = {0}, temperature = {1}, lowSpec = {2}, highSpec = {3}", m_isSelfTestPass, temperature, lowSpec, highSpec);
      LoggerManager.Instance.AddDebugLog("ChillerSelfTest", "FanMotor", msg);

      return m_isSelfTestPass;
    }

    /// <summary>
    /// Runs a one-step profile on the HOTTOP board that ramps to 4 °C and holds for 50 s, then
    /// waits for the ramp to reach COMPLETING. The spec arguments are not used, and the method
    /// returns true once that state is seen, or false if the ramp is back to Idle first.
    /// </summary>
    public bool Ramping(int lowSpec, int highSpec)
    {
      var module = CoreIntergration.Instance.ModuleController;
      // The status, config, cycle count and plateau must all be written before the start
      // instruction, which then runs with these settings.
      module.Chiller.SetChillerStatus(ChillerBoardType.ChillerBoard1, ThermalCyclerStatus.READY);
      module.Chiller.WriteChillerGeneralConfig(ChillerBoardType.ChillerBoard1, (byte)1);
      module.Chiller.WriteChillerPlateauCycleNumber(ChillerBoardType.ChillerBoard1, 0, (byte)1, 1);
      module.Chiller.WriteChillerProfileTemperaturePlateauDuration(ChillerBoardType.ChillerBoard1, 0, 0, CHILLER_TEMPERATURE_DEGC, CHILLER_DURATION_SEC);
      module.Chiller.InstructionStartChiller(ChillerBoardType.ChillerBoard1, true);

      var result = module.Chiller.GetChillerCurrentlyRunningInfo(ChillerBoardType.ChillerBoard1);
      // Polls once a second with no timeout until the chiller reports COMPLETING, or its ramp
      // is back to Idle because the profile stopped without that report.
      while (result.RampStatus != RampStatus.COMPLETING && result.RampStatus != RampStatus.Idle)
      {
        result = module.Chiller.GetChillerCurrentlyRunningInfo(ChillerBoardType.ChillerBoard1);
        var peltierInfo = module.Chiller.GetChillerPeltierInfo();
        Thread.Sleep(CHILLER_WAITTIME_MSEC);
      }
      return result.RampStatus == RampStatus.COMPLETING;
    }
  }
}
