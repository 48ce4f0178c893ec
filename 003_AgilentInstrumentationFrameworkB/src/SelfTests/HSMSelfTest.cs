using System;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.Util;
using System.Threading;
using Agilent.Exquisitor.Compact.BlueJay.Modules;

namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
    /// <summary>
    /// Defines the HSM self test class
    /// </summary>
    class HSMSelfTest : SelfTestModuleBase
    {
        private bool m_isSelfTestPass = false;

        public HSMSelfTest()
        {
        }

        #region Constants

        // Related to heater
        private const double HEATER_TEMPERATURE_DEGC = 65;
        private const int HEATER_DURATION_SEC = 180;
        private const int HEATER_WAITTIME_MSEC = 1000;

        // Related to Shaker
        private const int SHAKER_ENCODER_STEP = 2000;
        private const int SHAKER_POSITION = 5000;
        private const int SHAKER_SPEED = 1400;
        private const int SHAKER_RUNTIME_MSEC = 60000;
        private const int SHAKER_REV_STEP = 5000;
        private const int SHAKER_REV_RPM = 1400;

        // Related to Magnet
        private const byte MAGNET_MAX_POSITION = (byte)239;

        // TuningData TABLE ADDRESS FORMAT
        private const int TUNING_DATA_SIZE = 4;
        #endregion

        #region Methods - Heater

        /// <summary>
        /// Performs a self test on the heater thermistor.
        /// </summary>
        /// <param name="lowSpec">The low spec.</param>
        /// <param name="highSpec">The high spec.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool HeaterThermistor(float lowSpec, float highSpec)
        {
            HeaterThermistorInfo info = null;
            double thermistor1Temperature = 0;
            double thermistor2Temperature = 0;

            // Retrieve and verify heater thermistor info
            info = CoreIntergration.Instance.ModuleController.HSM.HeaterGetPeltierInfo();
            thermistor1Temperature = info.Thermistor1Temperature;
            thermistor2Temperature = info.Thermistor2Temperature;
            // Both thermistors must fall within lowSpec to highSpec for a pass. One reading out of
            // range fails the test.
            if (IsWithinRange((float)thermistor1Temperature, lowSpec, highSpec) &&
                IsWithinRange((float)thermistor2Temperature, lowSpec, highSpec))
                m_isSelfTestPass = true;
            else m_isSelfTestPass = false;

            return m_isSelfTestPass;
        }

        /// <summary>
        /// Performs a self test on the heater.
        /// </summary>
        /// <param name="lowSpec">The low spec.</param>
        /// <param name="highSpec">The high spec.</param>
        /// <param name="therm1TargetSpec">The therm1 target spec.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool HeaterRamping(int lowSpec, int highSpec, int therm1TargetSpec)
        {
            // Stored pre-offset temperature
            float tempOffset = 0;

            // Target temperature includes the offset
            double targetTemperature = 0;
            double tempThermistor1 = 0;
            double tempThermistor2 = 0;
            double tempDiff = 0;
            string msg = string.Empty;

            try
            {
                // The heater is switched on and configured, and the plateau profile is written,
                // before the run is started. Starting first would run without the 65 °C, 180 s
                // plateau.
                CoreIntergration.Instance.ModuleController.HSM.HeaterSetHeaterStatus(ThermalCyclerStatus.ResetConfig);
                CoreIntergration.Instance.ModuleController.HSM.HeaterWriteGeneralConfig((byte)HeaterState.ON);
                CoreIntergration.Instance.ModuleController.HSM.HeaterWritePlateauCycleNumber(0, 1, 1);

                // Heater should ramp up to 65C
                CoreIntergration.Instance.ModuleController.HSM.HeaterWriteProfileTemperaturePlateauDuration(0, 0, HEATER_TEMPERATURE_DEGC, HEATER_DURATION_SEC);

                // This is a workaround to get pre-offset temperature
                // Ideally this value should be obtained via a property.
                byte[] getBytes = CoreIntergration.Instance.ModuleController.HSM.ReadTuning(BlueJayModuleID.HEATER, 175);
                // The first four bytes of the tuning read are taken as a float offset.
                // BitConverter throws if fewer than four bytes come back.
                tempOffset = BitConverter.ToSingle(getBytes, 0);

                // This returns without waiting for completion. Progress is tracked by the polling
                // loop below.
                CoreIntergration.Instance.ModuleController.HSM.HeaterInstructionStartNoCompletion();

                PCRCurrentlyRunningInfo pcrInfo = CoreIntergration.Instance.ModuleController.HSM.HeaterGetCurrentlyRunningInfo();
                // This polls until the ramp reports reached, or is back to Idle because the heater
                // stopped before its plateau, and has no timeout. The first status is read before
                // any sleep, so an already reached ramp skips the loop.
                while (pcrInfo.RampStatus != RampStatus.PIDRegion && pcrInfo.RampStatus != RampStatus.Idle)
                {
                    pcrInfo = CoreIntergration.Instance.ModuleController.HSM.HeaterGetCurrentlyRunningInfo();
                    Thread.Sleep(HEATER_WAITTIME_MSEC);
                }

                HeaterThermistorInfo authorInfo = CoreIntergration.Instance.ModuleController.HSM.HeaterGetPeltierInfo();

                // Convert pre-offset temperature back to post-offset temperature
                targetTemperature = HEATER_TEMPERATURE_DEGC + tempOffset;

                tempThermistor1 = authorInfo.Thermistor1Temperature;

                tempDiff = Math.Abs(tempThermistor1 - targetTemperature);

                // This is a strict comparison, so a diff exactly equal to therm1TargetSpec does
                // not pass. A heater that stopped before its plateau does not pass either.
                if (pcrInfo.RampStatus == RampStatus.PIDRegion && tempDiff < therm1TargetSpec)
                    m_isSelfTestPass = true;
                else
                    m_isSelfTestPass = false;

                msg = string.Format("result = {0}, tempDiff = {1}, therm1TargetSpec = {2}", m_isSelfTestPass, tempDiff, therm1TargetSpec);
                LoggerManager.Instance.AddDebugLog("HSMSelfTest", "HeaterRamping", msg);

                // The spread between the two thermistors is checked only after thermistor 1 is
                // near the target. A spread above highSpec fails, and a spread equal to it still
                // passes.
                if (m_isSelfTestPass)
                {
                    tempThermistor2 = authorInfo.Thermistor2Temperature;

                    tempDiff = Math.Abs(tempThermistor1 - tempThermistor2);
                    if (tempDiff > highSpec)
                        m_isSelfTestPass = false;

                    msg = string.Format("result = {0}, tempDiff = {1}, tempThermistor1 = {2}, tempThermistor2 = {3}", m_isSelfTestPass, tempDiff, tempThermistor1, tempThermistor2);
                    LoggerManager.Instance.AddDebugLog("HSMSelfTest", "HeaterRamping", msg);
                }

                return m_isSelfTestPass;
            }
            catch (Exception ex)
            {
                // Errors are logged under this method's name and then passed on to the caller, so
                // the heater is not switched off here.
                CoreIntergration.Instance.LogError(ex, "HeaterRamping()");
                throw ex;
            }
        }

        /// <summary>
        /// Performs a self test on the shaker commutation.
        /// </summary>
        /// <param name="lowSpec">The low spec.</param>
        /// <param name="highSpec">The high spec.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool ShakerCommutate(int lowSpec, int highSpec)
        {
            CoreIntergration.Instance.ModuleController.HSM.ShakerCommutation();
            // This always reports success once the command returns, and lowSpec and highSpec do
            // not affect the result.
            return true;
        }

        /// <summary>
        /// Performs a self test on the shaker homing.
        /// </summary>
        /// <param name="lowSpec">The low spec.</param>
        /// <param name="highSpec">The high spec.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool ShakerHoming(int lowSpec, int highSpec)
        {
            CoreIntergration.Instance.ModuleController.HSM.ShakerHoming();
            // After homing, the shaker is moved to the calibrated home position rather than left
            // where homing ended.
            CoreIntergration.Instance.ModuleController.HSM.ShakerGoto(CoreIntergration.Instance.ModuleController.HSM.Calibration.HSMCalibration.HomeShaker);
            LoggerManager.Instance.AddDebugLog("HSMSelfTest", "ShakerHoming", "Completed");
            return true;
        }

        /// <summary>
        /// Performs a self test use the shaker movement verification service.
        /// </summary>
        /// <param name="lowSpec">The low spec.</param>
        /// <param name="highSpec">The high spec.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool ShakerMotion1(int lowSpec, int highSpec)
        {
            // This always reports success once the move command returns, and the reached position
            // is not read back.
            CoreIntergration.Instance.ModuleController.HSM.ShakerGoto(SHAKER_POSITION);

            return true;
        }

        /// <summary>
        /// Performs a self test on the thermal cycler shaker.
        /// </summary>
        /// <param name="lowSpec">The low spec.</param>
        /// <param name="lowSpeedPercentTolerance">The low speed percent tolerance.</param>
        /// <param name="highSpeedPercentTolerance">The high speed percent tolerance.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool ShakerMotion2(float lowSpec, float highSpec, int lowSpeedPercentTolerance, int highSpeedPercentTolerance)
        {
            bool pass = true;

            // The speeds run in this order, and the first failing speed stops the rest. The two
            // high speeds use the high tolerance and 50 rpm uses the low tolerance.
            int[] speedValues = { 1800, 1400, 50 };

            foreach (int speed in speedValues)
            {
                switch (speed)
                {
                    case 1400:
                    case 1800:
                        {
                            if (!RunShaker(speed, lowSpec, highSpec, highSpeedPercentTolerance))
                                pass = false;
                            break;
                        }
                    case 50:
                        {
                            if (!RunShaker(speed, lowSpec, highSpec, lowSpeedPercentTolerance))
                                pass = false;
                            break;
                        }
                }

                if (pass == false)
                    break;
            }

            // Shaker homing to park position
            CoreIntergration.Instance.ModuleController.HSM.ShakerHoming();
            CoreIntergration.Instance.ModuleController.HSM.ShakerGoto(CoreIntergration.Instance.ModuleController.HSM.Calibration.HSMCalibration.HomeShaker);

            LoggerManager.Instance.AddDebugLog("HSMSelfTest", "ShakerMotion2 - Homing", "Completed");

            return pass;
        }
        #endregion

        #region Methods - Magnet

        /// <summary>
        /// Performs a self test on the magnets' tune by homing and moving the magnets to the desired location.
        /// </summary>
        /// <param name="lowSpec">The low spec.</param>
        /// <param name="highSpec">The high spec.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool MagnetHoming(int lowSpec, int highSpec)
        {
            int nValue = 0;
            int nValue2 = 0;

            // 15bits instead of 18bits adjust magnet position to 2
            int magnetPositionX = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.HSM.ReadTuning(BlueJayModuleID.MAGNET_X, 239), 0) * 2;
            int magnetPositionZ = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.HSM.ReadTuning(BlueJayModuleID.MAGNET_Z, 239), 0);

            // Z is homed before X, and each later step runs only if the previous check passed. The
            // first failure skips the remaining moves.
            CoreIntergration.Instance.ModuleController.HSM.MagnetOperationHoming(SteppperMotorDimension.Z);
            nValue = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.HSM.ReadTuning(BlueJayModuleID.MAGNET_Z, 78), 0);
            m_isSelfTestPass = CheckMotorPosition(nValue, 0, "HomePositionZ");

            // Home X axis
            if (m_isSelfTestPass)
            {
                CoreIntergration.Instance.ModuleController.HSM.MagnetOperationHoming(SteppperMotorDimension.X);
                nValue2 = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.HSM.ReadTuning(BlueJayModuleID.MAGNET_X, 78), 0);
                m_isSelfTestPass = CheckMotorPosition(nValue2, 0, "HomePositionX");
            }

            if (m_isSelfTestPass)
            {
                CoreIntergration.Instance.ModuleController.HSM.MagnetGoto(SteppperMotorDimension.X, magnetPositionX);
                nValue2 = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.HSM.ReadTuning(BlueJayModuleID.MAGNET_X, 78), 0);
                m_isSelfTestPass = CheckMotorPosition(nValue2, magnetPositionX, "GotoPositionX");
            }

            if (m_isSelfTestPass)
            {
                CoreIntergration.Instance.ModuleController.HSM.MagnetGoto(SteppperMotorDimension.Z, magnetPositionZ);
                nValue = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.HSM.ReadTuning(BlueJayModuleID.MAGNET_Z, 78), 0);
                m_isSelfTestPass = CheckMotorPosition(nValue, magnetPositionZ, "GotoPositionZ");
            }

            //Go to Home position
            CoreIntergration.Instance.ModuleController.HSM.MagnetGoto(SteppperMotorDimension.Z, 0);
            CoreIntergration.Instance.ModuleController.HSM.MagnetGoto(SteppperMotorDimension.X, 0);
            return m_isSelfTestPass;
        }

        private bool CheckMotorPosition(int output, int user_input, string testname)
        {
            bool result = false;
            int nDelta = output - user_input;

            // Positions pass within ±5 counts inclusive. For example, output 203 against 200 gives
            // a delta of 3 and passes, while 206 gives 6 and fails.
            if (-5 <= nDelta && nDelta <= 5)
                result = true;
            else
                result = false;

            string msg = string.Format("output = {0}, user_input = {1}, testname = {2}, nDelta = {3}", output, user_input, testname, nDelta);
            LoggerManager.Instance.AddDebugLog("HSMSelfTest", "CheckMotorPosition, DeltaRange: -5 to 5", msg);

            return result;
        }
        #endregion

        #region Methods - Shaker
        private bool RunShaker(int targetSpeed, float lowSpec, float highSpec, int percentTolerance)
        {
            // The preallocated array is replaced by each ReadTuning result, so its size is not
            // what bounds the conversion. BitConverter needs at least four bytes from each read.
            byte[] byteVal = new byte[TUNING_DATA_SIZE];// Tuning data is in 4 bytes

            byteVal = CoreIntergration.Instance.ModuleController.HSM.ReadTuning(BlueJayModuleID.SHAKER, 217);
            uint shakerConverstionsIntercept = BitConverter.ToUInt32(byteVal, 0);

            byteVal = CoreIntergration.Instance.ModuleController.HSM.ReadTuning(BlueJayModuleID.SHAKER, 49);
            int shakerConverstionsSlope = BitConverter.ToInt32(byteVal, 0);

            // HSG use same speed definition between shaker(device) and encloser(host)
            CoreIntergration.Instance.ModuleController.HSM.ShakerRun(targetSpeed, ClockDirection.Clockwise);
            // Each speed blocks for a full minute, so a complete pass keeps the shaker and the
            // calling thread busy for about three minutes plus homing.
            Thread.Sleep(SHAKER_RUNTIME_MSEC);
            // The shaker is stopped as resumable before the encoder value is read back, so the
            // reading reflects the run that just finished.
            CoreIntergration.Instance.ModuleController.HSM.ShakerStop(StopType.CAN_BE_RESUME);

            byteVal = CoreIntergration.Instance.ModuleController.HSM.ReadTuning(BlueJayModuleID.SHAKER, 49);

            int shakerEncoderStep = BitConverter.ToInt32(byteVal, 0);
            // Encoder reading is turned into speed as (step - slope) / intercept, with the names
            // used as they stand. For example, step 30000, slope 2000 and intercept 20 give (30000
            // - 2000) / 20 = 1400 rpm. The intercept is unsigned, so a zero reading divides by
            // zero in float and yields infinity or NaN, which then fails the range check.
            float actualSpeed = (shakerEncoderStep - shakerConverstionsSlope) / (float)shakerConverstionsIntercept;

            // The passed lowSpec and highSpec are overwritten here, so the window comes only from
            // targetSpeed and percentTolerance. For example, 1400 rpm at 5 % gives 1330 to 1470,
            // and 50 rpm at 20 % gives 40 to 60.
            lowSpec = (1 - percentTolerance / 100f) * targetSpeed;
            highSpec = (1 + percentTolerance / 100f) * targetSpeed;

            string message = string.Format("targetSpeed = {0}; actualSpeed = {1}; lowSpec = {2}; highSpec = {3}",
                targetSpeed, actualSpeed, lowSpec, highSpec);
            LoggerManager.Instance.AddDebugLog("HSMSelfTest", "ShakerMotion2", message);

            return IsWithinRange(actualSpeed, lowSpec, highSpec);
        }
        #endregion
    }
}
