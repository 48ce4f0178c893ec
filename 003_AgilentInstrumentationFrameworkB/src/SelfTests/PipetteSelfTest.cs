/*
 * Runs pipette self-test steps against the instrument. Each measuring step moves the pipette
 * through the shared module controller, reads the motor position back from the tuning registers as
 * a 32-bit integer, and checks it against a low/high window with the base class's IsWithinRange.
 * It then logs the numbers and parks the pipette at position 0. TipsOff also raises the motor's
 * maximum speed for its move and restores it before returning.
 */
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using System;

namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
    public class PipetteSelfTest : SelfTestModuleBase
    {
        private const double CONTROL_VOLUME = 114.3554689;
        private const double OFFSET_VOLUME = 0.5;
        private const double ASPIRATE_VOLUME = 22871.59378;
        private const double DISPENSE_VOLUME = 0.5;
        private const int NORMAL_SPEED = 5718;
        private const int TIPSOFF_SPEED = 22872;
        private const int TIPSOFF_STEP = -4430;

        /// <summary>
        /// Holds the verdict of the latest Aspirate, Dispense or TipsOff call, each of which
        /// overwrites it and returns it; Homing leaves it untouched.
        /// </summary>
        private bool m_isSelfTestPass = false;

        /// <summary>
        /// Pipette Homing running Function
        /// </summary>
        public bool Homing(int lowSpec, int highSpec)
        {
            // Homes the pipette and drives it to position 0, then returns true whatever lowSpec
            // and highSpec are, because nothing is read back.
            CoreIntergration.Instance.ModuleController.Pipette.Homing();
            CoreIntergration.Instance.ModuleController.Pipette.Goto(0);

            return true;
        }

        /// <summary>
        /// Pipette Aspirate Function
        /// </summary>
        public bool Aspirate(int lowSpec, int highSpec)
        {
            // The cast truncates 22871.59378 to a target of 22871. The first four bytes from
            // ReadTuning are then taken as the reached position, in machine byte order.
            CoreIntergration.Instance.ModuleController.Pipette.Goto((int)ASPIRATE_VOLUME);
            byte[] buf = CoreIntergration.Instance.ModuleController.Pipette.ReadTuning(
                BlueJayModuleID.PIPETTE,
                PipetteTuning.MOTOR_POSITION);
            int result = BitConverter.ToInt32(buf, 0);
            m_isSelfTestPass = IsWithinRange(result, lowSpec, highSpec);

            string sz = String.Format("result = {0}, lowSpec = {1}, highSpec = {2}", result, lowSpec, highSpec);
            LoggerManager.Instance.AddDebugLog("PipetteSelfTest", "Aspirate", sz);

            CoreIntergration.Instance.ModuleController.Pipette.Goto(0);
            return m_isSelfTestPass;
        }

        /// <summary>
        /// Pipette Dispense Function
        /// </summary>
        public bool Dispense(int lowSpec, int highSpec)
        {
            // Unlike Aspirate, the position is read after a move to 0, so the window is checked
            // against where the motor stops there; the second Goto(0) leaves it in place.
            CoreIntergration.Instance.ModuleController.Pipette.Goto(0);

            byte[] buf
                = CoreIntergration.Instance.ModuleController.Pipette.ReadTuning(
                BlueJayModuleID.PIPETTE,
                PipetteTuning.MOTOR_POSITION);
            int result = BitConverter.ToInt32(buf, 0);
            m_isSelfTestPass = IsWithinRange(result, lowSpec, highSpec);
            string sz = String.Format("result = {0}, lowSpec = {1}, highSpec = {2}", result, lowSpec, highSpec);
            LoggerManager.Instance.AddDebugLog("PipetteSelfTest", "Dispense", sz);

            CoreIntergration.Instance.ModuleController.Pipette.Goto(0);
            return m_isSelfTestPass;
        }

        /// <summary>
        /// Pipette TipsOff Function
        /// </summary>
        public bool TipsOff(int lowSpec, int highSpec)
        {
            byte[] readBuf = CoreIntergration.Instance.ModuleController.Pipette.ReadTuning(
                BlueJayModuleID.PIPETTE,
                PipetteTuning.MIN_POSITION);
            int minPosValue = BitConverter.ToInt32(readBuf, 0);
            // The specs are turned from offsets into an absolute window around the minimum
            // position: with minPosValue -4000, lowSpec 100 and highSpec 50, the window becomes
            // -4100 to -3950.
            lowSpec = minPosValue - lowSpec; //will + negative, so will use minus here
            highSpec = minPosValue + highSpec;

            // The faster profile speed is set before the move, and NORMAL_SPEED is restored before
            // the range check, so the pipette is back at normal speed even when the position falls
            // outside the window.
            CoreIntergration.Instance.ModuleController.Pipette.SetTuning(
             BlueJayModuleID.PIPETTE,
             PipetteTuning.PROFILE_MAX_SPEED,
             TIPSOFF_SPEED);

            CoreIntergration.Instance.ModuleController.Pipette.Goto(minPosValue);

            byte[] buf = CoreIntergration.Instance.ModuleController.Pipette.ReadTuning(
                BlueJayModuleID.PIPETTE,
                PipetteTuning.MOTOR_POSITION);
            int result = BitConverter.ToInt32(buf, 0);

            CoreIntergration.Instance.ModuleController.Pipette.SetTuning(
             BlueJayModuleID.PIPETTE,
             PipetteTuning.PROFILE_MAX_SPEED,
             NORMAL_SPEED);

            m_isSelfTestPass = IsWithinRange(result, lowSpec, highSpec);
            string sz = String.Format("minPos = {0}, actual result = {1}, lowSpec = {2}, highSpec = {3}", minPosValue, result, lowSpec, highSpec);
            LoggerManager.Instance.AddDebugLog("PipetteSelfTest", "TipsOff", sz);

            CoreIntergration.Instance.ModuleController.Pipette.Goto(0);
            return m_isSelfTestPass;
        }
    }
}
