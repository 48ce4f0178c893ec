/*
 * Runs self tests on a thermal cycler module through the shared CoreIntergration controller. The
 * lid axis moves and the homing moves are timed against millisecond limits and then checked
 * against step-count tolerances. Thermistor readings are checked against ranges, and the block and
 * hot top ramp tests poll the module once a second. Motor targets and tolerances come from tuning
 * values whose location and type depend on the module firmware, found by Cmp_FW_Ver, with fixed
 * step values when the firmware is below every threshold. Most public tests store their outcome in
 * the shared m_isSelfTestPass field and return it, and ramp tests home Z then X only when flagged
 * as the last test of the module.
 */
using System;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.Utility;
using System.Threading;

namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
    /// <summary>
    /// This class is used to perform all PCR module self tests.
    /// </summary>
    public class PCRSelfTest : SelfTestModuleBase
    {
        /// <summary>
        /// Tuning location read from the Peltier source in ThermistorZoneB; its four bytes are
        /// taken as a float offset and added to the hot top reading before its range check.
        /// </summary>
        private const byte HOTOPOFFSET_LOC = 189;
        /// <summary>
        /// Index of the last plateau: RampingTest writes plateau indices 0, 1 and 2, and waits for
        /// index 2 to be in its PID state.
        /// </summary>
        private const int MAX_PLATEAU = 2;
        /// <summary>
        /// Hot top setting passed to WriteGeneralConfig by the thermistor and block ramp tests, the
        /// target used by RampingHottop, and the value QuickRampingHottop falls back to when its
        /// computed target is above 105.
        /// </summary>
        private const int MAX_HOTTOP_TEMPERATURE = 90;
        /// <summary>
        /// CheckHotTopTemp passes as soon as a hot top reading is at or below this value.
        /// </summary>
        private const int HOTTOP_TEMP_COOL_LIMIT = 80;
        /// <summary>
        /// Loop bound, in one-second polls, for CheckHotTopTemp; the smaller limit below returns
        /// first.
        /// </summary>
        private const int HOTTOP_COOL_DOWN_TIMEOUT = 1200;
        /// <summary>
        /// Poll count at which CheckHotTopTemp stops waiting, logs that cooling took too long and
        /// returns false.
        /// </summary>
        private const int HOTTOP_COOL_DOWN_TIMEOUT_LIMIT = 750;
        /// <summary>
        /// The single poll count at which IsRampingSlow checks progress; a hot top timeout shorter
        /// than this means the check never runs.
        /// </summary>
        private const int RAMPING_SLOW_TIMEOUT_LIMIT = 60;     
        /// <summary>
        /// Degrees the hot top must have moved past its start reading, strictly, by poll 60 for
        /// IsRampingSlow to return false.
        /// </summary>
        private const int RAMPING_SLOW_TEMP_LIMIT = 10;

        /// <summary>
        /// First plateau of the fixed block ramp tests, and the point QuickRampingTest uses to
        /// choose the ramp direction.
        /// </summary>
        private const int BASELINE_TEMPERATURE = 25;
        /// <summary>
        /// Step QuickRampingTest adds to or subtracts from the current block temperature to get its
        /// second plateau.
        /// </summary>
        private const int TEMP_TO_TEST_OFFSET = 10;

        /// <summary>
        /// Firmware thresholds for Cmp_FW_Ver, which compares them entry by entry with the six
        /// regrouped firmware bytes, so each array must hold six entries. This one selects the
        /// first branch of Get_motor_range.
        /// </summary>
        private byte[] TARGET_FW_FOR_HWREV05 = new byte[6] { 1, 0, 16, 5, 10, 12 };
        /// <summary>
        /// Selects the float steps-per-mm tuning in Get_Step_per_mm and the second branch of
        /// Get_motor_range, which then overrides the computed target with fixed step counts.
        /// </summary>
        private byte[] TARGET_FLT_FW_OVERWRITEENDPOS = new byte[6] { 1, 0, 16, 4, 13, 11 };
        /// <summary>
        /// Selects the integer tuning locations in Get_Step_per_mm and Get_motor_range when the
        /// firmware is below the thresholds checked before it.
        /// </summary>
        private byte[] TARGET_INT_FW = new byte[6] { 1, 0, 16, 3, 4, 12 };

        /// <summary>
        /// Result shared by most public tests; each overwrites it, so a value only means the last
        /// test that set it.
        /// </summary>
        private bool m_isSelfTestPass = false;

        /// <summary>
        /// Send command to PCR module to lock hotTop Lid (X and Z axis in GOTO position) .
        /// </summary>
        /// <param name="lowSpec"></param>
        /// <param name="highSpec"></param>
        /// <param name="nTmsGotoSpecHighX">maximum time expected for X-goto travel, duration = 0~nTmsGotoSpecHigh</param>
        /// <param name="nTmsGotoSpecHighZ">maximum time expected for Z-goto travel, duration = 0~nTmsGotoSpecHigh</param>
        /// <returns></returns>
        public bool HotTopLidCompression(int lowSpec, int highSpec, int nTmsGotoSpecHighX, int nTmsGotoSpecHighZ)
        {
            //TEST HOTTOP GOTO X and Z
            m_isSelfTestPass = HotTopGotoX(nTmsGotoSpecHighX);
            // The Z move runs only when the X move passed; a failed X leaves the result false and
            // Z unmoved.
            if (m_isSelfTestPass)
            {
                m_isSelfTestPass = HotTopGotoZ(nTmsGotoSpecHighZ);
            }
            // Homing after test
            CoreIntergration.Instance.ModuleController.ThermalCycler.OperationHoming(SteppperMotorDimension.Z);
            CoreIntergration.Instance.ModuleController.ThermalCycler.OperationHoming(SteppperMotorDimension.X);
            return m_isSelfTestPass;
        }

        /// <summary>
        /// Passes when all four block thermistor readings are within the range; &amp;&amp; stops at
        /// the first failing reading, but the log below still shows all four values.
        /// </summary>
        public bool ThermistorZoneA(int lowSpec, int highSpec)
        {
            PCRPeltierThermistorReading peltierInfo
                = CoreIntergration.Instance.ModuleController.ThermalCycler.GetPeltierInfo();

            // The int cast drops any fractional part before the range check, so a reading of 24.9
            // is tested as 24.
            m_isSelfTestPass = IsWithinRange((int)peltierInfo.Thermistor1, lowSpec, highSpec) &&
                                IsWithinRange((int)peltierInfo.Thermistor2, lowSpec, highSpec) &&
                                IsWithinRange((int)peltierInfo.Thermistor3, lowSpec, highSpec) &&
                                IsWithinRange((int)peltierInfo.Thermistor4, lowSpec, highSpec);

            // The log is written for both outcomes, so every run leaves the four raw readings in
            // the debug log.
            string logMessage = string.Format("result = {0}, thermistor 1 = {1}, thermistor 2 = {2}, thermistor 3 = {3}, thermistor 4 = {4}",
                m_isSelfTestPass, peltierInfo.Thermistor1, peltierInfo.Thermistor2, peltierInfo.Thermistor3, peltierInfo.Thermistor4);
            LoggerManager.Instance.AddDebugLog("PCRSelfTest", "ThermistorZoneA", logMessage);
            
            return m_isSelfTestPass;
        }

        /// <summary>
        /// Checks in two stages. With Zone A configured only the heat sink thermistor is checked;
        /// if that passes, Zone B is configured, the module is read again and thermistors 5 and 6,
        /// the offset hot top reading and the heat sink are all checked. Each stage writes its own
        /// debug log line.
        /// </summary>
        public bool ThermistorZoneB(int lowSpec, int highSpec, int hottopThermLoLimit, int hottopThermUpLimit, int heatsinkThermLoLimit, int heatsinkThermUpLimit)
        {
            // The config write comes before the read, so the heat sink value checked first is
            // taken with Zone A selected.
            CoreIntergration.Instance.ModuleController.ThermalCycler.
            WriteGeneralConfig(ThermalZone.ZoneA, 1, HotTopPreheat.Disable, MAX_HOTTOP_TEMPERATURE);

            PCRPeltierHotTopHeatSinkThermistorReading peltierHotTopInfo = CoreIntergration.Instance.ModuleController.ThermalCycler.GetPeltierHotTopHeatSinkInfo();
            
            m_isSelfTestPass = IsWithinRange((int)peltierHotTopInfo.HeatSinkThermistor, heatsinkThermLoLimit, heatsinkThermUpLimit);

            string logMessage1 = string.Format("result = {0}, HeatSinkThermistor zone A = {1}, heatsinkThermLoLimit = {2}, heatsinkThermUpLimit = {3}",
                m_isSelfTestPass, peltierHotTopInfo.HeatSinkThermistor, heatsinkThermLoLimit, heatsinkThermUpLimit);
            LoggerManager.Instance.AddDebugLog("PCRSelfTest", "ThermistorZoneB", logMessage1);

            //Read & Convert to float
            byte[] HotTopTuningOffset = CoreIntergration.Instance.ModuleController.ThermalCycler.ReadTuning(MessageSource.PeltierRemote, HOTOPOFFSET_LOC);
            // The offset is read whether or not the first check passed; the cast must be float
            // because ReadTuningConversion boxes a float for the Floating type.
            float tempOfffset = (float)ReadTuningConversion(HotTopTuningOffset, ConvertionType.Floating);

            if (m_isSelfTestPass)
            {
                CoreIntergration.Instance.ModuleController.ThermalCycler
                .WriteGeneralConfig(ThermalZone.ZoneB, 1, HotTopPreheat.Disable, MAX_HOTTOP_TEMPERATURE);
                peltierHotTopInfo = CoreIntergration.Instance.ModuleController.ThermalCycler.GetPeltierHotTopHeatSinkInfo();
                // Only the hot top reading is truncated before the float offset is added, so 84.7
                // with an offset of 1.5 is tested as 85.5.
                m_isSelfTestPass = IsWithinRange((int)peltierHotTopInfo.Thermistor5, lowSpec, highSpec) &&
                                    IsWithinRange((int)peltierHotTopInfo.Thermistor6, lowSpec, highSpec) && 
                                    IsWithinRange((int)peltierHotTopInfo.HotTopThermistor + tempOfffset, hottopThermLoLimit, hottopThermUpLimit) &&
                                    IsWithinRange((int)peltierHotTopInfo.HeatSinkThermistor, heatsinkThermLoLimit, heatsinkThermUpLimit);
            }

            // If the first stage failed, the values logged here come from the Zone A reading, and
            // the hot top value is logged without truncation.
            string logMessage2 = string.Format("result = {0}, thermistor 1 = {1}, thermistor 2 = {2}, HotTopThermistor+offset = {3}, hottopThermLoLimit = {4}, hottopThermUpLimit= {5}, HeatSinkThermistor zone B = {6}, heatsinkThermLoLimit = {7}, heatsinkThermUpLimit = {8}",
                m_isSelfTestPass, peltierHotTopInfo.Thermistor5, peltierHotTopInfo.Thermistor6, peltierHotTopInfo.HotTopThermistor+tempOfffset, hottopThermLoLimit, hottopThermUpLimit, peltierHotTopInfo.HeatSinkThermistor, heatsinkThermLoLimit, heatsinkThermUpLimit);
            LoggerManager.Instance.AddDebugLog("PCRSelfTest", "ThermistorZoneB", logMessage2);
            
            return m_isSelfTestPass;
        }

        /// <summary>
        /// Averages a zone's block thermistors: four for Zone A and two for Zone B, with floating
        /// division so fractions are kept. Any other zone gives 0, which QuickRampingTest treats as
        /// below the baseline.
        /// </summary>
        private double GetCurrentTemperature(ThermalZone zone)
        {
            if (zone == ThermalZone.ZoneA)
            {
                PCRPeltierThermistorReading peltierInfo = CoreIntergration.Instance.ModuleController.ThermalCycler.GetPeltierInfo();
                return (peltierInfo.Thermistor1 + peltierInfo.Thermistor2 + peltierInfo.Thermistor3 + peltierInfo.Thermistor4) / 4.0;
            }
            else if (zone == ThermalZone.ZoneB)
            {
                PCRPeltierHotTopHeatSinkThermistorReading peltierHotTopInfo = CoreIntergration.Instance.ModuleController.ThermalCycler.GetPeltierHotTopHeatSinkInfo();
                return (peltierHotTopInfo.Thermistor5 + peltierHotTopInfo.Thermistor6) / 2.0;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns false only when the axis motor is Ready and its actual step count is not zero;
        /// any other motor state, or a Ready motor at step 0, counts as at home. Any resource ID
        /// other than the X one is treated as Z.
        /// </summary>
        private bool IsPCRStepperAtHomePosition(byte pcrHotTopResource)
        {
            // Select Resource
            SteppperMotorDimension steppperMotorDimension = (pcrHotTopResource == (byte)PCR_HOTTOP_RESOURCE_ID.PCR_HOTTOP_X_RESOURCEID) ? 
                                                            SteppperMotorDimension.X : SteppperMotorDimension.Z;
            // The step count is read only for a Ready motor, because && short-circuits; its first
            // four bytes are read as a signed int.
            StepperMotorState motorState = CoreIntergration.Instance.ModuleController.ThermalCycler.GetMotorStatus(steppperMotorDimension);

            // If idle, is it at home pos
            if ((motorState == StepperMotorState.Ready) && (BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.ThermalCycler.ReadTuning(pcrHotTopResource, (byte)PCR_MOTOR_TUNING.PCR_ACTUAL_STEP_COUNT_LO), 0) != 0))
                return false;

            return true;
        }

        /// <summary>
        /// True when either axis reports home, so the ramp tests close the lid unless both axes are
        /// Ready away from step 0.
        /// </summary>
        private bool IsNeedToClosePCRLid()
        {
            if (IsPCRStepperAtHomePosition((byte)PCR_HOTTOP_RESOURCE_ID.PCR_HOTTOP_X_RESOURCEID) ||
                IsPCRStepperAtHomePosition((byte)PCR_HOTTOP_RESOURCE_ID.PCR_HOTTOP_Z_RESOURCEID))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Fixed Zone A profile with plateaus at 25, 35 and 4 degrees; RampingZoneB uses the same
        /// values for Zone B.
        /// </summary>
        public bool RampingZoneA(int lowSpec, int highSpec, bool isLastTestOfModule)
        {
            // Ramping test (25 - 35 - 4)
            return RampingTest(lowSpec, highSpec, ThermalZone.ZoneA, BASELINE_TEMPERATURE, (BASELINE_TEMPERATURE + 10), 4, isLastTestOfModule);
        }

        /// <summary>
        /// Builds a short profile from the present block temperature instead of the fixed 25, 35
        /// and 4: start at the current reading, move ten degrees, then return to the current
        /// reading.
        /// </summary>
        public bool QuickRampingTest(int lowSpec, int highSpec, ThermalZone zone, bool isLastTestOfModule)
        {
            double temperatureToTest;
            double currentTemperature = GetCurrentTemperature(zone);

            // At or above 25 the test ramps down, else up: 30.2 gives 20.2, 18.0 gives 28.0, and
            // the 0 of an unknown zone gives 10.
            if (currentTemperature >= BASELINE_TEMPERATURE)
                temperatureToTest = currentTemperature - TEMP_TO_TEST_OFFSET;
            else
                temperatureToTest = currentTemperature + TEMP_TO_TEST_OFFSET;

            string logMessage = string.Format("Zone: {0}, current temperature: {1:F2}, temperatureToTest: {2:F2}", zone.ToString(), currentTemperature, temperatureToTest);
            LoggerManager.Instance.AddDebugLog("PCRSelfTest", "QuickRampingTest", logMessage);

            // The current temperature is both the first and third plateau, so only the second
            // plateau is a ten degree step.
            return RampingTest(lowSpec, highSpec, zone, currentTemperature, temperatureToTest, currentTemperature, isLastTestOfModule);
        }

        public bool RampingZoneB(int lowSpec, int highSpec, bool isLastTestOfModule)
        {
            // Ramping test (25 - 35 - 4)
            return RampingTest(lowSpec, highSpec, ThermalZone.ZoneB, BASELINE_TEMPERATURE, (BASELINE_TEMPERATURE + 10), 4, isLastTestOfModule);
        }

        /// <summary>
        /// Runs a three-plateau profile in the given zone and polls once a second until the last
        /// plateau is under PID control or the ramp is Idle. The module is stopped and reset so the
        /// new config, plateau count and plateaus replace any earlier run, the lid is closed if
        /// needed, and only then is the profile started.
        /// </summary>
        private bool RampingTest(int lowSpec, int highSpec, ThermalZone thermalZone, double plateau1Temp, double plateau2Temp, double plateau3Temp, bool isLastTestOfModule)
        {   
            string logMessage = string.Format("Zone: {0}, plateau 1 Temp: {1:F2}, plateau 2 temp: {2:F2}, plateau 3 temp: {3:F2}",
                thermalZone.ToString(), plateau1Temp, plateau2Temp, plateau3Temp);
            LoggerManager.Instance.AddDebugLog("PCRSelfTest", "RampingTest", logMessage);

            //Stop and reset PCR
            StopAndResetPCR();

            // Set device to general config mode 
            // Param 0 = zone being used
            // Param 1 = Enable pid monitoring mode
            CoreIntergration.Instance.ModuleController.ThermalCycler
                   .WriteGeneralConfig(thermalZone, 1, HotTopPreheat.Disable, MAX_HOTTOP_TEMPERATURE);

            //Set plateau
            // Set to 3x plateaus
            CoreIntergration.Instance.ModuleController.ThermalCycler
                   .WritePlateauCycleNumber(0, 3, 1);

            //Ramp up from 25 to 35
            CoreIntergration.Instance.ModuleController.ThermalCycler
                   .WriteProfileTemperaturePlateauDuration(0, 0, plateau1Temp, 1);

            //Hold 35 for 30s (temp offset time = 1s)
            CoreIntergration.Instance.ModuleController.ThermalCycler
                   .WriteProfileTemperaturePlateauDuration(0, 1, plateau2Temp, 30);

            //Cool down from 35 to 4
            CoreIntergration.Instance.ModuleController.ThermalCycler
                   .WriteProfileTemperaturePlateauDuration(0, 2, plateau3Temp, 3);

            // The lid is closed after the profile is written and before InstructionStart, so it is
            // in place before heating starts.
            if (IsNeedToClosePCRLid())
            {
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "RampingTest", "Close PCR lid");
                CoreIntergration.Instance.ModuleController.ThermalCycler.CloseLid();
            }   
            
            CoreIntergration.Instance.ModuleController.ThermalCycler.InstructionStart(true);

            // The first status is read before any sleep, so a ramp already Idle right after the
            // start skips the loop and returns false.
            PCRCurrentlyRunningInfo thermalStatus = CoreIntergration.Instance.ModuleController.ThermalCycler.GetCurrentlyRunningInfo();
            // Waits with no timeout until the profile sits in the plateau state of plateau index
            // 2, the third and last of the three written below, or its ramp is back to Idle
            // because the profile stopped or ended without that state being seen.
            while (!(thermalStatus.PlateauNumber == MAX_PLATEAU && thermalStatus.RampStatus == RampStatus.PIDRegion) && thermalStatus.RampStatus != RampStatus.Idle)
            {
                thermalStatus = CoreIntergration.Instance.ModuleController.ThermalCycler.GetCurrentlyRunningInfo();
                // The status used by the return is the last one read, so a poll that lands in the
                // last plateau's PID state ends the loop and returns true.
                Thread.Sleep(1000);
            }

            // Stop pcr temperage
            CoreIntergration.Instance.ModuleController.ThermalCycler.StopTemperature();

            // Tests that are not last leave both axes where they are; the profile temperature has
            // already been stopped either way.
            if (isLastTestOfModule)
            {
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "RampingTest", "Last PCR test, home Z & X");
                CoreIntergration.Instance.ModuleController.ThermalCycler.OperationHoming(SteppperMotorDimension.Z);
                CoreIntergration.Instance.ModuleController.ThermalCycler.OperationHoming(SteppperMotorDimension.X);
            }
            else
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "RampingTest", "Not the last PCR test, skip homing Z & X");
            // lowSpec and highSpec are not checked here, so the result only shows that the
            // profile reached its last plateau.
            return thermalStatus.RampStatus == RampStatus.PIDRegion;
        }

        /// <summary>
        /// With enableCheckHotTopTemp set to 1 the hot top must first cool to 80 or below in
        /// CheckHotTopTemp; with 0 that wait is skipped. The ramp then heats toward 90 and passes
        /// on a reading of 90 or more.
        /// </summary>
        public bool RampingHottop(int lowSpec, int highSpec, int enableCheckHotTopTemp, int hottopTimeOutSec, bool isLastTestOfModule)
        {
            if (enableCheckHotTopTemp == 1)
            {
                m_isSelfTestPass = CheckHotTopTemp();
            }
            else if(enableCheckHotTopTemp == 0)
            {
                m_isSelfTestPass = true;
            }           

            // Any enableCheckHotTopTemp value other than 0 or 1 leaves m_isSelfTestPass from the
            // previous test, and that value decides whether the ramp runs.
            if (m_isSelfTestPass)
            {
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "RampingHottop", "hot top temp to test: 90");
                m_isSelfTestPass = RampingHottopTest(lowSpec, highSpec, enableCheckHotTopTemp, hottopTimeOutSec, MAX_HOTTOP_TEMPERATURE, true, isLastTestOfModule);
            }
            return m_isSelfTestPass;
        }

        /// <summary>
        /// Picks a ten degree target from the present hot top reading instead of the fixed 90: heat
        /// when below 40, cool otherwise, then clamp the target.
        /// </summary>
        public bool QuickRampingHottop(int lowSpec, int highSpec, int enableCheckHotTopTemp, int hottopTimeOutSec, bool isLastTestOfModule)
        {
            int hotTopTempToTest = 0;
            bool isRampUp = false;
            const int HOTTOP_TEMPERATURE_OFFSET = 10;
            const int HOTTOP_TEMP_LIMIT = 40;

            if (enableCheckHotTopTemp == 1)
            {
                m_isSelfTestPass = CheckHotTopTemp();
            }
            else if(enableCheckHotTopTemp == 0)
            {
                m_isSelfTestPass = true;
            }            

            if (m_isSelfTestPass)
            {
                PCRPeltierHotTopHeatSinkThermistorReading peltierHotTopInfo = CoreIntergration.Instance.ModuleController.ThermalCycler.GetPeltierHotTopHeatSinkInfo();
                // The reading is truncated to whole degrees before the target is computed.
                int hotTopTemp = (int)peltierHotTopInfo.HotTopThermistor;

                // Example: a reading of 35 ramps up to 45, 60 ramps down to 50, and exactly 40
                // counts as cooling, to 30.
                if (hotTopTemp < HOTTOP_TEMP_LIMIT)
                {
                    isRampUp = true;
                    hotTopTempToTest = hotTopTemp + HOTTOP_TEMPERATURE_OFFSET;
                }
                else
                {
                    isRampUp = false;
                    hotTopTempToTest = hotTopTemp - HOTTOP_TEMPERATURE_OFFSET;
                }

                // Only a ramp up from below 20 can fall under 30, so 15 gives 25, raised to 30.
                // Only a reading of 116 or more exceeds 105, and it becomes 90, still as a ramp
                // down. Targets from 91 to 105 are kept.
                if (hotTopTempToTest < 30)
                    hotTopTempToTest = 30;
                else if (hotTopTempToTest > 105)
                    hotTopTempToTest = MAX_HOTTOP_TEMPERATURE;

                LoggerManager.Instance.AddDebugLog("PCRSelfTest",
                    "QuickRampingHottop", string.Format("current hot top temp: {0}, hot top temp to test: {1}", hotTopTemp, hotTopTempToTest));

                m_isSelfTestPass = RampingHottopTest(lowSpec, highSpec, enableCheckHotTopTemp, hottopTimeOutSec, hotTopTempToTest, isRampUp, isLastTestOfModule);
            }
            return m_isSelfTestPass;
        }

        /// <summary>
        /// Sets the hot top to the given target, starts it, and polls once a second until the
        /// reading reaches the target in the ramp direction, the poll-60 slowness check fails, or
        /// the timeout count is reached. The hot top is stopped on every exit that does not throw,
        /// and both axes are homed only for the last test.
        /// </summary>
        private bool RampingHottopTest(int lowSpec, int highSpec, int enableCheckHotTopTemp, int hottopTimeOutSec, int hotTopTempToTest, bool isRampingUp, bool isLastTestOfModule)
        {
            int hottopTemperatureFromModule;
            int hottopTemperature = 0;
            int hottopIdleTimer = 0;
            
            if (IsNeedToClosePCRLid())
            {
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "RampingHottopTest", "Close PCR lid");
                CoreIntergration.Instance.ModuleController.ThermalCycler.CloseLid();
            }   

            // Stop and reset PCR
            StopAndResetPCR();

            // Enable hot top to test (Zone A, HotTop monitoring = 1)
            CoreIntergration.Instance.ModuleController.ThermalCycler.
                           WriteGeneralConfig(ThermalZone.ZoneA, 1, HotTopPreheat.Disable, hotTopTempToTest);

            // The baseline for the slowness check is read after the config write but before the
            // hot top starts, so it holds the temperature before heating or cooling.
            PCRPeltierHotTopHeatSinkThermistorReading peltierHotTopInfo = CoreIntergration.Instance.ModuleController.ThermalCycler.GetPeltierHotTopHeatSinkInfo();
            hottopTemperatureFromModule = (int)peltierHotTopInfo.HotTopThermistor;

            //Start hottop to adhere to temperature setting configured
            CoreIntergration.Instance.ModuleController.ThermalCycler.StartStopHotTop(HotTopState.Start);

            // A timeout of 0 runs one poll and, if the target is not reached, exits with
            // m_isSelfTestPass as the caller left it, which is true; a negative timeout skips the
            // loop with the same result. With a timeout under 60 the slowness check never fires.
            while (hottopIdleTimer <= hottopTimeOutSec)
            {
                //Get hot top temperature
                peltierHotTopInfo = CoreIntergration.Instance.ModuleController.ThermalCycler.GetPeltierHotTopHeatSinkInfo();
                hottopTemperature = (int)peltierHotTopInfo.HotTopThermistor;

                // The check is >= when ramping up and <= when ramping down, so the target must be
                // reached in the ramp direction.
                if (isRampingUp ? hottopTemperature >= hotTopTempToTest : hottopTemperature <= hotTopTempToTest)
                {
                    // A reached target ends the loop before the sleep, so a hot top already past
                    // the target passes on the first read.
                    m_isSelfTestPass = true;
                    break;
                }

                System.Threading.Thread.Sleep(1000);
                hottopIdleTimer = hottopIdleTimer + 1;

                // The reading compared here was taken before the sleep. At poll 60 a ramp up must
                // be above start plus 10, so a start of 40 needs 51 or more.
                if (IsRampingSlow(hottopTemperature, hottopTemperatureFromModule, isRampingUp, hottopIdleTimer))
                {
                    LoggerManager.Instance.AddDebugLog("PCRSelfTest", "RampingHottop", string.Format("Hot Top Ramping Observed to be slow after {0}s, please check. Hottop Temperature = {1}",
                        RAMPING_SLOW_TIMEOUT_LIMIT, hottopTemperature));
                    m_isSelfTestPass = false;
                    break;
                }

                // For a positive timeout this ends the loop at exactly that many polls, before the
                // loop bound is checked again.
                if (hottopIdleTimer == hottopTimeOutSec)
                {
                    m_isSelfTestPass = false;
                    break;
                } 
            }

            // Stop hot top
            CoreIntergration.Instance.ModuleController.ThermalCycler.StartStopHotTop(HotTopState.Stop);

            if (isLastTestOfModule)
            {
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "RampingHottop", "Last PCR test, home Z & X");
                CoreIntergration.Instance.ModuleController.ThermalCycler.OperationHoming(SteppperMotorDimension.Z);
                CoreIntergration.Instance.ModuleController.ThermalCycler.OperationHoming(SteppperMotorDimension.X);
            }
            else
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "RampingHottop", "Not the last PCR test, skip homing Z & X");
            return m_isSelfTestPass;
        }

        /// <summary>
        /// Send command to PCR module for Z and X homing.
        /// </summary>
        /// <param name="lowSpec"></param>
        /// <param name="highSpec"></param>
        /// <param name="nTmsHomeSpecXHigh">maximum time expected for X-home travel, duration = 0~nTmsHomeSpecHigh</param>
        /// <param name="nTmsHomeSpecZHigh">maximum time expected for Z-home travel, duration = 0~nTmsHomeSpecHigh</param>
        /// <returns></returns>
        public bool Homing(int lowSpec, int highSpec, int nTmsHomeSpecXHigh, int nTmsHomeSpecZHigh)
        { 
            //TEST HOMING Z THEN X
            m_isSelfTestPass = TestHomingZ(nTmsHomeSpecZHigh);
            // X is homed and checked only when Z passed; a Z failure returns false with X
            // untouched.
            if (m_isSelfTestPass)
            {
                m_isSelfTestPass = TestHomingX(nTmsHomeSpecXHigh);
            }
            return m_isSelfTestPass;
        }

        /// <summary>
        /// Times the X homing call in milliseconds and, if it finished under the limit, reads the
        /// actual step count and requires it to be strictly within a tolerance of step 0. An
        /// exception from the homing call holds the X motor, is logged and is thrown again, so the
        /// caller gets no boolean.
        /// </summary>
        private bool TestHomingX(int nTmsHomeSpecHigh)
        {
            bool bPass = false;

            //Get start date and time for start of home motor
            DateTime startHome = System.DateTime.Now;
            DateTime endHome;// end of calculation
            TimeSpan TimeToHome;
            int nReading = 0;
            int nDiff = 0;
            String testMessage = string.Empty;

            // The start time is taken before the try, so the measured time covers the whole
            // OperationHoming call.
            try //start home motor
            {
                CoreIntergration.Instance.ModuleController.ThermalCycler.
                               OperationHoming(SteppperMotorDimension.X);
            }
            catch (Exception ex)
            {
                // LogError records the exception before the motor stop, so the record exists even
                // if MotorStop itself throws.
                CoreIntergration.Instance.LogError(ex, "PCRSelfText.TestHomingX");
                //time-out error maybe. While waiting for this current self test command to complete,
                //current self test will terminate with persuasive error message
                //get a hold the motor so that it doesn't keep running
                CoreIntergration.Instance.ModuleController.ThermalCycler.
                               MotorStop(SteppperMotorDimension.X, StopType.Hold);
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "TestHomingX", ex.Message);
                throw ex;
            }

            try //head to X home start
            {
                endHome = System.DateTime.Now;
                TimeToHome = endHome - startHome;

                nReading = (int)TimeToHome.TotalMilliseconds;

                // The limit is strict: a call that takes exactly nTmsHomeSpecHigh milliseconds
                // fails.
                bPass = nReading < nTmsHomeSpecHigh;

                nDiff = nTmsHomeSpecHigh - nReading;
                if (bPass)
                {
                    bool bPosition = false;
                    //Additional check on position after homing done. Piezo PCR module shall stay here and do not move further 

                    byte[] value = CoreIntergration.Instance.ModuleController.ThermalCycler.
                                ReadTuning(MessageSource.PcrXRemote, (byte)PCR_MOTOR_TUNING.PCR_ACTUAL_STEP_COUNT_LO);

                    // The integer conversion gives a signed step count, so positions just below
                    // home read as negative numbers.
                    int nhomeX = (int)ReadTuningConversion(value, ConvertionType.Integer);
                    // calculate the tolerance +0.5mm
                    int stepTolerance = Calculate_Tolerance(MessageSource.PcrXRemote, 5);
                    // The tolerance is 5 times the steps per mm; with the fixed X value of
                    // 62.992123 that is 314 steps, so counts from -313 to 313 pass.
                    int UpperLimit = 0 + stepTolerance;
                    int LowerLimit = 0 - stepTolerance;

                    bPosition = CheckMotorPosition_w_Tolerance(nhomeX, 0, UpperLimit, LowerLimit);

                    if (bPosition == true) //motor is already at home and head to X Home process must pass
                    {
                        bPass = true;
                        testMessage = string.Format("bPosition = {0}, nhomeX = {1}", bPosition, nhomeX);
                        LoggerManager.Instance.AddDebugLog("PCRSelfTest", "TestHomingX", testMessage);
                    }
                    else if (bPosition == false)
                    {
                        bPass = false;
                        testMessage = string.Format("bPosition = {0}, nhomeX = {1}", bPosition, nhomeX);
                        LoggerManager.Instance.AddDebugLog("PCRSelfTest", "TestHomingX", testMessage);
                    }
                }
                else
                {
                    bPass = false;
                    testMessage = string.Format("bPass = {0}, nReading = {1}, nTmsHomeSpecHigh = {2}",
                                                        bPass, nReading, nTmsHomeSpecHigh);
                    LoggerManager.Instance.AddDebugLog("PCRSelfTest", "TestHomingX", testMessage);
                }

            }
            catch (Exception ex)
            {
                // Errors from the tuning read or conversion, such as a value shorter than four
                // bytes, are logged and thrown again without stopping the motor.
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "TestHomingX", ex.Message);
                throw ex;
            }

            return bPass;
        }

        /// <summary>
        /// Runs the same timing and position check as TestHomingX, for the Z axis and its own
        /// tuning source.
        /// </summary>
        private bool TestHomingZ(int nTmsHomeSpecHigh)
        {
            bool bPass = false;

            //Get start date and time for start of home motor
            DateTime startHome = System.DateTime.Now;
            DateTime endHome;// end of calculation
            TimeSpan TimeToHome;
            int nReading = 0;
            int nDiff = 0;
            String testMessage = string.Empty;

            try //start home motor
            {
                CoreIntergration.Instance.ModuleController.ThermalCycler.
                               OperationHoming(SteppperMotorDimension.Z);

            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "PCRSelfText.TestHomingZ");
                //time-out error maybe. While waiting for this current self test command to complete,
                //current self test will terminate with persuasive error message
                //get a hold the motor so that it doesn't keep running
                CoreIntergration.Instance.ModuleController.ThermalCycler.
                               MotorStop(SteppperMotorDimension.Z, StopType.Hold);
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "TestHomingZ", ex.Message);
                throw ex;
            }

            try //Z home start
            {
                endHome = System.DateTime.Now;

                TimeToHome = endHome - startHome;
                nReading = (int)TimeToHome.TotalMilliseconds;

                bPass = nReading < nTmsHomeSpecHigh;

                nDiff = nTmsHomeSpecHigh - nReading;
                if (bPass)
                {
                    // check motor position after Z homing is done.
                    bool bPosition = false;

                    byte[] value = CoreIntergration.Instance.ModuleController.ThermalCycler.
                                ReadTuning(MessageSource.PcrZRemote, (byte)PCR_MOTOR_TUNING.PCR_ACTUAL_STEP_COUNT_LO);

                    int nhomeZ = (int)ReadTuningConversion(value, ConvertionType.Integer);

                    // calculate the tolerance +0.5mm
                    int stepTolerance = Calculate_Tolerance(MessageSource.PcrZRemote, 5);
                    // With the fixed Z value of 2666.6667 steps per mm, 5 gives 13333 steps, so
                    // counts from -13332 to 13332 pass.
                    int UpperLimit = 0 + stepTolerance;
                    int LowerLimit = 0 - stepTolerance;

                    bPosition = CheckMotorPosition_w_Tolerance(nhomeZ, 0, UpperLimit, LowerLimit);

                    if (bPosition == true) //motor is already at home in Z axis and head to Z Home process must pass 
                    {
                        bPass = true;
                        testMessage = string.Format("bPosition = {0}, nhomeZ = {1}", bPosition, nhomeZ);
                        LoggerManager.Instance.AddDebugLog("PCRSelfTest", "TestHomingZ", testMessage);
                    }
                    else if (bPosition == false)
                    {
                        bPass = false;
                        testMessage = string.Format("bPosition = {0}, nhomeZ = {1}", bPosition, nhomeZ);
                        LoggerManager.Instance.AddDebugLog("PCRSelfTest", "TestHomingZ", testMessage);
                    }
                }
                else
                {
                    bPass = false;
                    testMessage = string.Format("bPass = {0}, nReading = {1}, nTmsHomeSpecHigh = {2}", bPass, nReading, nTmsHomeSpecHigh);
                    LoggerManager.Instance.AddDebugLog("PCRSelfTest", "TestHomingZ", testMessage);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "TestHomingZ", ex.Message);
                throw ex;
            }
            return bPass;
        }
        
        
        /// <summary>
        /// Moves the X axis to the target from Get_motor_range while timing the Goto call. It
        /// passes when the call finishes under the limit and the actual step count lies strictly
        /// within 3 times the steps per mm of that target. An exception from Goto holds the motor
        /// and is thrown again.
        /// </summary>
        private bool HotTopGotoX(int nTmsGotoSpecHigh)
        {
            bool bPass = false;
            bool bCheckPosition = false;

            DateTime start;
            DateTime end;
            TimeSpan TimeToGoto;
            int nReading = 0;
            int nDiff = 0;
            int targetPos = 0;
            String testMessage = string.Empty;
            
            // get hardware version to set compensation offset, ignores piezo module
            byte[] hwValue = CoreIntergration.Instance.ModuleController.ThermalCycler
                            .GetHardwareVersion(MessageSource.PeltierRemote);
            int nhwVer = (int)ReadTuningConversion(hwValue, ConvertionType.Integer);

            //Get target position of linear actuator
            targetPos = Get_motor_range(MessageSource.PcrXRemote);
            //Calculate 0.3mm as tolerence. 0.3mm = 0.3/1000; 1m = 1000mm
            int stepTolerance = Calculate_Tolerance(MessageSource.PcrXRemote, 3);
            // Fixed-value example: a target of 9728 and a tolerance of 3 × 62.992123 = 188 steps
            // give limits of 9540 and 9916, so counts from 9541 to 9915 pass.
            int UpperLimit = targetPos + stepTolerance;
            int LowerLimit = targetPos - stepTolerance;

            // Timing starts after the firmware and tuning reads, so only the Goto call is
            // measured.
            start = System.DateTime.Now;
            try //goto X
            {
                CoreIntergration.Instance.ModuleController.ThermalCycler.
                               Goto(SteppperMotorDimension.X, targetPos);
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "PCRSelfText.HotTopGotoX");
                //time-out error maybe. While waiting for this current self test command to complete,
                //current self test will terminate with persuasive error message
                //get a hold the motor so that it doesn't keep running
                CoreIntergration.Instance.ModuleController.ThermalCycler.
                               MotorStop(SteppperMotorDimension.X, StopType.Hold);
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "HotTopGotoX", ex.Message);
                throw ex;
            }

            try //head to goto X start
            {
                end = System.DateTime.Now;

                TimeToGoto = end - start;

                nReading = (int)TimeToGoto.TotalMilliseconds;
                bPass = nReading < nTmsGotoSpecHigh;

                nDiff = nTmsGotoSpecHigh - nReading;
                if (bPass)
                {
                    bool bPosition = false;
                    //Additional check on PiezoAMF module position after homing and going back to the size contraint done. 
                    //PiezoAMF module shall stay within it's predetermined linear range

                    byte[] value = CoreIntergration.Instance.ModuleController.ThermalCycler.
                                ReadTuning(MessageSource.PcrXRemote, (byte)PCR_MOTOR_TUNING.PCR_ACTUAL_STEP_COUNT_LO);

                    int ngotoX = (int)ReadTuningConversion(value, ConvertionType.Integer);

                    // The actual count is compared against the target's limits, not against 0 as
                    // in the homing tests.
                    bPosition = CheckMotorPosition_w_Tolerance(ngotoX, targetPos, UpperLimit, LowerLimit);

                    if (bPosition == true) //motor is already at home and goto X process must pass
                    {
                        bPass = true;
                        testMessage = string.Format("bPosition = {0}, ngotoX = {1}", bPosition, ngotoX);
                        LoggerManager.Instance.AddDebugLog("PCRSelfTest", "HotTopGotoX", testMessage);
                    }
                    else if (bPosition == false)
                    {
                        bPass = false;
                        testMessage = string.Format("bPosition = {0}, ngotoX = {1}", bPosition, ngotoX);
                        LoggerManager.Instance.AddDebugLog("PCRSelfTest", "HotTopGotoX", testMessage);
                    }
                }
                else
                {
                    bPass = false;
                    testMessage = string.Format("bPass = {0}, nGotoReading = {1}, nTmsGotoSpecHigh = {2}",
                                                        bPass, nReading, nTmsGotoSpecHigh);
                    LoggerManager.Instance.AddDebugLog("PCRSelfTest", "HotTopGotoX", testMessage);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "HotTopGotoX", ex.Message);
                throw ex;
            }
            return bPass;
        }

        /// <summary>
        /// Works like HotTopGotoX for the Z axis; the starting value of targetPos is replaced by
        /// Get_motor_range before it is used.
        /// </summary>
        private bool HotTopGotoZ(int nTmsGotoSpecHigh)
        {
            bool bPass = false;
            bool bCheckPosition = false;

            DateTime start;
            DateTime end;
            TimeSpan TimeToGoto;
            int nReading = 0;
            int nDiff = 0;
            int targetPos = 49334; //PiezoAMF module target position
            String testMessage = string.Empty;
            
            // get hardware version to set compensation offset, ignores piezo module
            byte[] hwValue = CoreIntergration.Instance.ModuleController.ThermalCycler
                            .GetHardwareVersion(MessageSource.PeltierRemote);
            int nhwVer = (int)ReadTuningConversion(hwValue, ConvertionType.Integer);

            //Get target position of linear actuator
            targetPos = Get_motor_range(MessageSource.PcrZRemote);
            //Calculate 0.3mm as tolerence. 0.3mm = 0.3/1000; 1m = 1000mm
            int stepTolerance = Calculate_Tolerance(MessageSource.PcrZRemote, 3);
            // Fixed-value example: a target of 49334 and a tolerance of 3 × 2666.6667 = 8000 steps
            // give passing counts from 41335 to 57333.
            int UpperLimit = targetPos + stepTolerance;
            int LowerLimit = targetPos - stepTolerance;

            // The clock starts just before the Goto call, so the firmware reads above are not
            // counted.
            start = System.DateTime.Now;
            try //goto Z
            {
                CoreIntergration.Instance.ModuleController.ThermalCycler.
                               Goto(SteppperMotorDimension.Z, targetPos);
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "PCRSelfText.HotTopGotoZ");
                //time-out error maybe. While waiting for this current self test command to complete,
                //current self test will terminate with persuasive error message
                //get a hold the motor so that it doesn't keep running
                CoreIntergration.Instance.ModuleController.ThermalCycler.
                               MotorStop(SteppperMotorDimension.Z, StopType.Hold);
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "HotTopGotoZ", ex.Message);
                throw ex;
            }

            try //head to goto Z start
            {
                end = System.DateTime.Now;

                TimeToGoto = end - start;
                nReading = (int)TimeToGoto.TotalMilliseconds;

                bPass = nReading < nTmsGotoSpecHigh;

                nDiff = nTmsGotoSpecHigh - nReading;
                if (bPass)
                {
                    bool bPosition = false;

                    byte[] value = CoreIntergration.Instance.ModuleController.ThermalCycler.
                                ReadTuning(MessageSource.PcrZRemote, (byte)PCR_MOTOR_TUNING.PCR_ACTUAL_STEP_COUNT_LO);

                    int ngotoZ = (int)ReadTuningConversion(value, ConvertionType.Integer);

                    bPosition = CheckMotorPosition_w_Tolerance(ngotoZ, targetPos, UpperLimit, LowerLimit);

                    if (bPosition == true) //motor is already at home and goto Z process must pass
                    {
                        bPass = true;
                        testMessage = string.Format("bPosition = {0}, ngotoZ = {1}", bPosition, ngotoZ);
                        LoggerManager.Instance.AddDebugLog("PCRSelfTest", "HotTopGotoZ", testMessage);
                    }
                    else if (bPosition == false)
                    {
                        bPass = false;
                        testMessage = string.Format("bPosition = {0}, ngotoZ = {1}", bPosition, ngotoZ);
                        LoggerManager.Instance.AddDebugLog("PCRSelfTest", "HotTopGotoZ", testMessage);
                    }
                }
                else
                {
                    bPass = false;
                    testMessage = string.Format("bPass = {0}, nGotoReading = {1}, nTmsGotoSpecHigh = {2}",
                                                        bPass, nReading, nTmsGotoSpecHigh);
                    LoggerManager.Instance.AddDebugLog("PCRSelfTest", "HotTopGotoZ", testMessage);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Instance.AddDebugLog("PCRSelfTest", "HotTopGotoZ", ex.Message);
                throw ex;
            }
            return bPass;
        }

        /// <summary>
        /// Converts value based on index
        /// </summary>
        /// <param name="convertionType"> Unsigned, Integer, Floating </param>
        /// <returns></returns>
        private object ReadTuningConversion(byte[] value, ConvertionType convertionType)
        {
            // Reads the first four bytes in the machine's byte order, and a value shorter than
            // four bytes makes BitConverter throw. Callers must cast the boxed result to its exact
            // type, float for Floating and int for Integer, because unboxing to another type
            // throws. A type not listed returns null.
            object convertedValue = null;
            switch (convertionType)
            {
                case ConvertionType.Unsigned:
                    convertedValue = BitConverter.ToUInt32(value, 0);
                    break;
                case ConvertionType.Integer:
                    convertedValue = BitConverter.ToInt32(value, 0);
                    break;
                case ConvertionType.Floating:
                    convertedValue = BitConverter.ToSingle(value, 0);
                    break;
            }

            return convertedValue;
        }

        /// <summary>
        /// To convert tolerance in form of mm to steps
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="tolerance_mm">tolerance in mm</param>
        /// <returns></returns>
        private int Calculate_Tolerance(byte DeviceID, float tolerance_mm)
        {
            // The product is truncated toward zero, so 3 at 62.992123 steps per mm is 188.98 and
            // gives 188. A steps-per-mm of 0 gives 0, and then no position passes
            // CheckMotorPosition_w_Tolerance, because its limits are exclusive.
            float Resolution_per_mm = Get_Step_per_mm(DeviceID);
            int tolerance = (int)(tolerance_mm * Resolution_per_mm);

            return tolerance;
        }

        /// <summary>
        /// to get step per mm
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        private float Get_Step_per_mm(byte DeviceID)
        {
            float Resolution_per_mm = 0f;
            byte[] value;

            // The firmware decides the source and the first match wins: at or above
            // TARGET_FLT_FW_OVERWRITEENDPOS a float from location 0xF5, else at or above
            // TARGET_INT_FW an integer from 0xF0, else fixed values for X and Z and 0 for any
            // other device. Each Cmp_FW_Ver call reads the firmware version again.
            if (Cmp_FW_Ver(TARGET_FLT_FW_OVERWRITEENDPOS))
            {
                value = CoreIntergration.Instance.ModuleController.ThermalCycler.ReadTuning(DeviceID, 0xF5);
                Resolution_per_mm = (float)ReadTuningConversion(value, ConvertionType.Floating);
            }
            else if (Cmp_FW_Ver(TARGET_INT_FW))
            {
                value = CoreIntergration.Instance.ModuleController.ThermalCycler.ReadTuning(DeviceID, 0xF0);
                // The integer tuning is widened to float so that both branches return the same
                // type.
                int Resolution_step_per_mm = (int)ReadTuningConversion(value, ConvertionType.Integer);
                Resolution_per_mm = Resolution_step_per_mm;
            }
            else if (DeviceID == MessageSource.PcrXRemote)
            {
                // This fixed value is used only when the firmware is below both thresholds checked
                // above.
                Resolution_per_mm = 62.992123f; //16000 step equals to 254.0mm in LIC08
            }
            else if (DeviceID == MessageSource.PcrZRemote)
            {
                Resolution_per_mm = 2666.6667f; //40 steps equals 15mm in LIC05
            }
            else
            {
                Resolution_per_mm = 0;  // no tuning spec for device 
            }
            return Resolution_per_mm;
        }

        /// <summary>
        /// Returns true when the module firmware is at or above Target_FW: six bytes are compared
        /// in order, the first difference decides, and equal versions return true. Bytes 2 and 3,
        /// then 4 and 5, are each joined by CANUtility.MakeDword and split into hundreds and
        /// remainder, so a joined value of 1712 becomes 17 and 12.
        /// </summary>
        private bool Cmp_FW_Ver(byte[] Target_FW)
        {
            string major_FW;
            bool bVer = false;
            byte[] FW_ver;

            FW_ver = CoreIntergration.Instance.ModuleController.ThermalCycler.GetFirmwareVersion(MessageSource.PeltierRemote);
            major_FW = string.Format("{0}.{1}.{2}.{3}", FW_ver[0].ToString("D"), FW_ver[1].ToString("D"), CANUtility.MakeDword(FW_ver[2], FW_ver[3]).ToString("D4"), CANUtility.MakeDword(FW_ver[4], FW_ver[5]).ToString("D4"));

            int make_dword = CANUtility.MakeDword(FW_ver[2], FW_ver[3]);
            // The byte cast keeps only the low eight bits, so a joined value of 25600 or more no
            // longer compares by its true hundreds.
            FW_ver[2] = (byte)(make_dword / 100);
            FW_ver[3] = (byte)(make_dword % 100);

            make_dword = CANUtility.MakeDword(FW_ver[4], FW_ver[5]);
            FW_ver[4] = (byte)(make_dword / 100);
            FW_ver[5] = (byte)(make_dword % 100);

            bVer = true;
            for (int idx = 0; idx < 6; idx++)
            {
                if (FW_ver[idx] < Target_FW[idx])
                {
                    bVer = false;
                    break;
                }
                else if (FW_ver[idx] > Target_FW[idx])
                {
                    bVer = true;
                    break;
                }
            }

            return bVer;
        }

        /// <summary>
        /// The result depends only on Actual against the two limits, both exclusive, so an Actual
        /// equal to either limit fails.
        /// </summary>
        private bool CheckMotorPosition_w_Tolerance(int Actual, int Target, int UpperLimit, int LowerLimit)
        {
            bool bCheck = false;
            int diff;

            if (Actual < Target)
            {
                diff = Target - Actual;//diff>0;
            }
            else
            {
                diff = Actual - Target;
            }

            if (Actual < UpperLimit && Actual > LowerLimit)
            {
                bCheck = true;
            }
            else
            {
                bCheck = false;
            }
            return bCheck;
        }

        /// <summary>
        /// Returns the goto target in steps for an axis, chosen by firmware with the first match
        /// winning. The TARGET_FW_FOR_HWREV05 and TARGET_FLT_FW_OVERWRITEENDPOS branches scale a
        /// float from location 0xF4 by the steps per mm, and the second of them then replaces that
        /// value with fixed counts. TARGET_INT_FW scales an integer from 0xD1, and older firmware
        /// uses fixed counts for Z and X and 0 for any other device.
        /// </summary>
        private int Get_motor_range(byte DeviceID)
        {
            int ActualWithinPiezoAMFPipette = 0;
            // The steps per mm is read once at the start for all branches, including those that
            // end with fixed counts.
            float Resolution_step_per_mm = Get_Step_per_mm(DeviceID);
            byte[] value;

            if (Cmp_FW_Ver(TARGET_FW_FOR_HWREV05))
            {
                value = CoreIntergration.Instance.ModuleController.ThermalCycler.ReadTuning(DeviceID, 0xF4);
                float MotorRangePipette_Z = (float)ReadTuningConversion(value, ConvertionType.Floating);
                // Example: a stored 15.5 times 62.992123 steps per mm is 976.38, which the int
                // cast truncates to 976 steps.
                float mm_motorPosition = MotorRangePipette_Z * Resolution_step_per_mm;
                //only used to convert in mm unit, limit start
                ActualWithinPiezoAMFPipette = (int)mm_motorPosition;
            }
            else if (Cmp_FW_Ver(TARGET_FLT_FW_OVERWRITEENDPOS))
            {
                value = CoreIntergration.Instance.ModuleController.ThermalCycler.ReadTuning(DeviceID, 0xF4);
                float MotorRangePipette_Z = (float)ReadTuningConversion(value, ConvertionType.Floating);
                float mm_motorPosition = MotorRangePipette_Z * Resolution_step_per_mm;
                //only used to convert in mm unit, limit start
                ActualWithinPiezoAMFPipette = (int)mm_motorPosition;

                //over write same as x0.95 overwrite
                byte[] hwValue = CoreIntergration.Instance.ModuleController.ThermalCycler
                                .GetHardwareVersion(MessageSource.PeltierRemote);
                // The fixed override depends on this hardware value: X gets 9728 below 4 and 9259
                // otherwise, while Z gets 34666 at 4 or above and keeps the scaled value below 4.
                int nhwVer = (int)ReadTuningConversion(hwValue, ConvertionType.Integer);
                if (MessageSource.PcrXRemote == DeviceID)
                {
                    if (nhwVer < 4)
                    {
                        ActualWithinPiezoAMFPipette = 9728;
                    }
                    else
                    {
                        ActualWithinPiezoAMFPipette = 9259;
                    }
                }
                else if (MessageSource.PcrZRemote == DeviceID)
                {
                    if (nhwVer >= 4)
                    {
                        ActualWithinPiezoAMFPipette = 34666;
                    }
                }
                else
                {
                    ActualWithinPiezoAMFPipette = 0;
                }
            }
            else if (Cmp_FW_Ver(TARGET_INT_FW))
            {
                value = CoreIntergration.Instance.ModuleController.ThermalCycler.ReadTuning(DeviceID, 0xD1);
                int piezoAMF_targetStep = (int)ReadTuningConversion(value, ConvertionType.Integer);
                // The integer tuning is multiplied as a float, so the product is truncated only
                // when it is cast to int below.
                float mm_motorPosition = piezoAMF_targetStep * Resolution_step_per_mm; //A * B
                //only used to convert in mm unit, limit start
                ActualWithinPiezoAMFPipette = (int)mm_motorPosition;
            }
            else if (DeviceID == MessageSource.PcrZRemote)
            {
                ActualWithinPiezoAMFPipette = 49334;
            }
            else if (DeviceID == MessageSource.PcrXRemote)
            {
                ActualWithinPiezoAMFPipette = 9728;//4.3750000 mm * 2222.8413step/mm
            }
            else
            {
                ActualWithinPiezoAMFPipette = 0;  // no tuning spec for device 
            }
            return ActualWithinPiezoAMFPipette;
        }

        /// <summary>
        /// Stops and resets the module, then polls the hot top once a second until it reads 80 or
        /// below, which returns true. It returns false when the reading at poll 60 is not below the
        /// start minus 10, or when poll 750 is reached; the 750 limit ends the wait before the 1200
        /// loop bound.
        /// </summary>
        private bool CheckHotTopTemp()
        {
            int hottopIdleTimer = 0;
            int hottopTemperature = 0;
            int hottopTemperatureFromModule = 0;

            LoggerManager.Instance.AddDebugLog("PCRSelfTest", "CheckHotTopTem", "start check hot top temp");
            // Stop pcr temperage
            StopAndResetPCR();

            // Get initial Hot top temperature
            PCRPeltierHotTopHeatSinkThermistorReading peltierHotTopInfo = CoreIntergration.Instance.ModuleController.ThermalCycler.GetPeltierHotTopHeatSinkInfo();
            // The start reading is the baseline IsRampingSlow compares against, taken after the
            // stop so no heating runs from here on.
            hottopTemperatureFromModule = (int)peltierHotTopInfo.HotTopThermistor;
            LoggerManager.Instance.AddDebugLog("PCRSelfTest", "CheckHotTopTemp", string.Format("hot top tempearture before test = {0}", peltierHotTopInfo.HotTopThermistor));

            while(hottopIdleTimer <= HOTTOP_COOL_DOWN_TIMEOUT)
            {
                //Get hot top temperature
                peltierHotTopInfo = CoreIntergration.Instance.ModuleController.ThermalCycler.GetPeltierHotTopHeatSinkInfo();
                hottopTemperature = (int)peltierHotTopInfo.HotTopThermistor;

                // A hot top already at 80 or below passes on the first read without waiting.
                if (hottopTemperature <= HOTTOP_TEMP_COOL_LIMIT)
                {
                    return true;
                }

                System.Threading.Thread.Sleep(1000);
                hottopIdleTimer = hottopIdleTimer + 1;

                // Example: starting at 95, a reading of 84 at poll 60 lets the wait go on, while
                // 85 or higher fails as slow.
                if(IsRampingSlow(hottopTemperature, hottopTemperatureFromModule, false, hottopIdleTimer))
                {
                    LoggerManager.Instance.AddDebugLog("PCRSelfTest", "CheckHotTopTemp", 
                        string.Format("Hot Top Ramping Observed to be slow after {0}s. Hottop Temperature = {1}", 
                        RAMPING_SLOW_TIMEOUT_LIMIT, hottopTemperature));
                    return false;
                }

                // Equality is enough here because the count rises by exactly one each poll.
                if (hottopIdleTimer == HOTTOP_COOL_DOWN_TIMEOUT_LIMIT)
                {
                    LoggerManager.Instance.AddDebugLog("PCRSelfTest", "CheckHotTopTemp", 
                        string.Format("Hot Top take more than {0}s to cool down. Check hottop Thermistor, Current Hot Top temperature = {1}.", 
                        HOTTOP_COOL_DOWN_TIMEOUT_LIMIT, peltierHotTopInfo.HotTopThermistor));
                    return false;
                }     
            }

            if (hottopIdleTimer <= HOTTOP_COOL_DOWN_TIMEOUT)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks only at exactly poll RAMPING_SLOW_TIMEOUT_LIMIT and returns false at every other
        /// count. The move must strictly exceed 10 degrees, so up from 40 needs above 50 and down
        /// from 95 needs below 85.
        /// </summary>
        private bool IsRampingSlow(int currentTemp, int startTemp, bool isRampUp, int currentTimer)
        {
            if (isRampUp)
                return ((currentTimer == RAMPING_SLOW_TIMEOUT_LIMIT) && !(currentTemp > startTemp + RAMPING_SLOW_TEMP_LIMIT));
            else
                return ((currentTimer == RAMPING_SLOW_TIMEOUT_LIMIT) && !(currentTemp < startTemp - RAMPING_SLOW_TEMP_LIMIT));
        }

        /// <summary>
        /// Stops the hot top, sets the cycler to Stop, then sends ResetConfig. The ramp tests and
        /// CheckHotTopTemp call this before they write new settings or poll the module.
        /// </summary>
        private void StopAndResetPCR()
        {
            // Stop pcr hot top
            CoreIntergration.Instance.ModuleController.ThermalCycler.StartStopHotTop(HotTopState.Stop);

            // Set PCR status to idle state
            CoreIntergration.Instance.ModuleController.ThermalCycler.SetPCRStatus(ThermalCyclerStatus.Stop);

            // Reset PCR program
            CoreIntergration.Instance.ModuleController.ThermalCycler.SetPCRStatus(ThermalCyclerStatus.ResetConfig);
        }   
    }
}
