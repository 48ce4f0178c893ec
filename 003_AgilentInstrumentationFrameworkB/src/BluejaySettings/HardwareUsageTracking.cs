/*
 * Shows and resets hardware usage counters on a settings page with three panels: a UV elapsed-time
 * value, per-motor counts, and preventative-maintenance dates. When the form receives data from
 * the previous form, a background thread reads the UV value and, for users with the
 * EditMotorAndPMList permission, each tracked motor count and PM date. Each label update is sent
 * to the UI thread through m_border.Invoke. The radio buttons pick the visible panel, and the
 * checkboxes in that panel decide whether Reset is enabled. Reset writes zero (UV, motors) or the
 * current date (PM) to the hardware unless hardware bypass is set, records the reset in the event
 * log, and lists failed items in a warning box. m_motorDictionary and m_pmDictionary cache the
 * values read, so a reset can compare old and new values for the audit text.
 */
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton;
using System.Collections.Generic;
using System;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using System.Threading;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Logger;
using System.Linq;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UICheckBox;
using System.Text;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    /// <summary>
    /// Form logic driven by the event broker: the EventSubscription handlers at the end receive
    /// button and checkbox events by control name, and the private members fetch and reset values.
    /// Control fields are filled by name lookup in InitializeControl, which OnLoad calls, so they
    /// are null before that.
    /// </summary>
    class HardwareUsageTracking : AppBase
    {
        /// <summary>
        /// UV panel controls: the checkbox selects UV for reset, and the value label shows the text
        /// produced by GetUVString.
        /// </summary>
        private UICheckBox m_uvCheckBox = null;
        private UILayer m_uvValue = null;
        /// <summary>
        /// Motor checkboxes. Reset_Click turns each checked one into an entry of the motor reset
        /// list, keyed by device ID and labelled with the checkbox text used in audit and failure
        /// messages.
        /// </summary>
        private UICheckBox m_gantryXCheckBox = null;
        private UICheckBox m_gantryYCheckBox = null;
        private UICheckBox m_gantryZCheckBox = null;
        private UICheckBox m_pipetteCheckBox = null;
        private UICheckBox m_pCRXCheckBox = null;
        private UICheckBox m_pCRZCheckBox = null;
        private UICheckBox m_shakerCheckBox = null;
        private UICheckBox m_magnetXCheckBox = null;
        private UICheckBox m_magnetZCheckBox = null;

        /// <summary>
        /// Motor value labels. UpdateMotorMainTextValue writes the formatted count into MainText
        /// and the cached count, as text, into Tag.
        /// </summary>
        private UILayer m_gantryXValue = null;
        private UILayer m_gantryYValue = null;
        private UILayer m_gantryZValue = null;
        private UILayer m_pipetteValue = null;
        private UILayer m_pCRXValue = null;
        private UILayer m_pCRZValue = null;
        private UILayer m_shakerValue = null;
        private UILayer m_magnetXValue = null;
        private UILayer m_magnetZValue = null;
        /// <summary>
        /// PM checkboxes. Reset_Click and SetResetButtonStatus read six of them: waste bin holder,
        /// pipette barrel, rubber seal, barcode scanner cover, deck barcode and LED cover.
        /// </summary>
        private UICheckBox m_wasteBinHolderCheckBox = null;
        private UICheckBox m_pipetteBarrelCheckBox = null;
        private UICheckBox m_rubberSealCheckBox = null;
        private UICheckBox m_barcodeScannerCoverCheckBox = null;
        private UICheckBox m_deckBarcodeCheckBox = null;
        private UICheckBox m_pcrAlphaCheckBox = null;
        private UICheckBox m_chillerAlphaCheckBox = null;
        private UICheckBox m_heaterAlphaCheckBox = null;
        private UICheckBox m_ledCoverCheckBox = null;

        /// <summary>
        /// PM date labels. UpdatePMListValue writes the cached date text into the six that it maps.
        /// </summary>
        private UILayer m_wasteBinHolderValue = null;
        private UILayer m_pipetteBarrelValue = null;
        private UILayer m_rubberSealValue = null;
        private UILayer m_barcodeScannerCoverValue = null;
        private UILayer m_deckBarcodeValue = null;
        private UILayer m_pcrAlphaValue = null;
        private UILayer m_chillerAlphaValue = null;
        private UILayer m_heaterAlphaValue = null;
        private UILayer m_ledCoverValue = null;

        /// <summary>
        /// Panel selectors. They are made visible only for users holding EditMotorAndPMList, and
        /// UsageTracking_SelectionChanged makes each panel's visibility follow its button.
        /// </summary>
        private UIRectangleRadioButton m_uVRadioButton = null;
        private UIRectangleRadioButton m_motorRadioButton = null;
        private UIRectangleRadioButton m_pmRadioButtion = null;

        /// <summary>
        /// Panel layers and the outer border. m_border also serves as the Invoke target that moves
        /// label updates from worker threads onto the UI thread.
        /// </summary>
        private UILayer m_uv = null;
        private UILayer m_motor = null;
        private UILayer m_pm = null;
        private UILayer m_border = null;

        /// <summary>
        /// SetResetButtonStatus enables this button only while at least one checkbox in the visible
        /// panel is checked.
        /// </summary>
        private UIButton m_resetButton = null;

        /// <summary>
        /// Cache of motor counts keyed by device ID. InitializeMotorDictionary fills it with
        /// DEFAULT_MOTOR_VALUE, and each successful read or reset overwrites an entry. Its keys
        /// decide which device IDs the update and reset helpers act on.
        /// </summary>
        private Dictionary<byte, UInt32> m_motorDictionary = new Dictionary<byte, uint>();
        /// <summary>
        /// Cache of PM date text keyed by EEPROM ID; an empty string means no date was read.
        /// </summary>
        private Dictionary<int, string> m_pmDictionary = new Dictionary<int, string>();

        /// <summary>
        /// Value written to the hardware on a motor reset and passed to GetUVString after a UV
        /// reset. The string form is what motor labels show after a reset.
        /// </summary>
        private const UInt32 DEFAULT_MOTOR_VALUE = 0;
        private const string DEFAULT_MOTOR_VALUE_IN_STRING = "0";

        #region Overide UI Events
        /// <summary>
        /// The reads run on a new thread so the EEPROM and tuning reads do not block the UI.
        /// GetValueFromEEPROM closes the progress dialog in its finally block when it finishes.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            base.OnDataFromPreviousForm(objParams);

            // The radio buttons are null without this permission, because InitializeControl
            // returns before looking them up, so they are touched only inside this check.
            if (UserManagement.Instance.GetPermission(UserPermission.EditMotorAndPMList))
            {
                m_motorRadioButton.UIVisible = true;
                m_pmRadioButtion.UIVisible = true;
                m_uVRadioButton.UIVisible = true;
            }

            Thread thread = new Thread(new ThreadStart(GetValueFromEEPROM));
            thread.Start();
        }

        /// <summary>
        /// Fills the control fields before the base load logic runs.
        /// </summary>
        public override void OnLoad()
        {
            InitializeControl();

            base.OnLoad();
        }

        /// <summary>
        /// Clears and releases both caches before the base disposal runs.
        /// </summary>
        public override void OnDispose()
        {
            if (m_motorDictionary != null)
            {
                m_motorDictionary.Clear();
                m_motorDictionary = null;
            }

            if (m_pmDictionary != null)
            {
                m_pmDictionary.Clear();
                m_pmDictionary = null;
            }

            base.OnDispose();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Looks up controls by name in colControls and casts each one to its UI type. The border,
        /// reset button and UV controls are loaded for every user. The motor, PM and radio button
        /// fields stay null for users without EditMotorAndPMList.
        /// </summary>
        private void InitializeControl()
        {
            // In order to get control dynamically, the name of control must be fixed.
            // Therefore, we cant change the name of control.
            m_border = (UILayer)colControls["Border"];
            m_resetButton = (UIButton)colControls["ResetButton"];

            // UV Layer
            m_uvCheckBox = (UICheckBox)colControls["UVCheckBox"];
            m_uvValue = (UILayer)colControls["UVValue"];
            m_uv = (UILayer)colControls["UVLayer"];
            // If user dont have access to motor and pm, dont initialize the control
            if (!UserManagement.Instance.GetPermission(UserPermission.EditMotorAndPMList))
                return;

            // Motor UI control
            m_motor = (UILayer)colControls["MotorLayer"];
            m_gantryXCheckBox = (UICheckBox)colControls["GantryXCheckBox"];
            m_gantryYCheckBox = (UICheckBox)colControls["GantryYCheckBox"];
            m_gantryZCheckBox = (UICheckBox)colControls["GantryZCheckBox"];
            m_pipetteCheckBox = (UICheckBox)colControls["PipetteCheckBox"];
            m_pCRXCheckBox = (UICheckBox)colControls["PCRXCheckBox"];
            m_pCRZCheckBox = (UICheckBox)colControls["PCRZCheckBox"];
            m_shakerCheckBox = (UICheckBox)colControls["ShakerCheckBox"];
            m_magnetXCheckBox = (UICheckBox)colControls["MagnetXCheckBox"];
            m_magnetZCheckBox = (UICheckBox)colControls["MagnetZCheckBox"];

            m_gantryXValue = (UILayer)colControls["GantryXValue"];
            m_gantryYValue = (UILayer)colControls["GantryYValue"];
            m_gantryZValue = (UILayer)colControls["GantryZValue"];
            m_pipetteValue = (UILayer)colControls["PipetteValue"];
            m_pCRXValue = (UILayer)colControls["PCRXValue"];
            m_pCRZValue = (UILayer)colControls["PCRZValue"];
            m_shakerValue = (UILayer)colControls["ShakerValue"];
            m_magnetXValue = (UILayer)colControls["MagnetXValue"];
            m_magnetZValue = (UILayer)colControls["MagnetZValue"];

            // PM UI control
            m_pm = (UILayer)colControls["PMLayer"];
            m_wasteBinHolderCheckBox = (UICheckBox)colControls["WasteBinHolderCheckBox"];
            m_pipetteBarrelCheckBox = (UICheckBox)colControls["PipetteBarrelCheckBox"];
            m_rubberSealCheckBox = (UICheckBox)colControls["RubberSealCheckBox"];
            m_barcodeScannerCoverCheckBox = (UICheckBox)colControls["BarcodeScannerCheckBox"];
            m_deckBarcodeCheckBox = (UICheckBox)colControls["DeckBarcodeImageCheckBox"];
            m_pcrAlphaCheckBox = (UICheckBox)colControls["PCRAlphaCheckBox"];
            m_chillerAlphaCheckBox = (UICheckBox)colControls["ChillerAlphaCheckBox"];
            m_heaterAlphaCheckBox = (UICheckBox)colControls["HeaterAlphaCheckBox"];
            m_ledCoverCheckBox = (UICheckBox)colControls["LEDCoverCheckBox"];

            m_wasteBinHolderValue = (UILayer)colControls["WasteBinHolderValue"];
            m_pipetteBarrelValue = (UILayer)colControls["PipetteBarreValue"];
            m_rubberSealValue = (UILayer)colControls["RubberSealValue"];
            m_barcodeScannerCoverValue = (UILayer)colControls["BarcodeScannerValue"];
            m_deckBarcodeValue = (UILayer)colControls["DeckBarcodeImageValue"];
            m_pcrAlphaValue = (UILayer)colControls["PCRAlphaValue"];
            m_chillerAlphaValue = (UILayer)colControls["ChillerAlphaValue"];
            m_heaterAlphaValue = (UILayer)colControls["HeaterAlphaValue"];
            m_ledCoverValue = (UILayer)colControls["LEDCoverrValue"];

            // UI Rectange Radio button
            m_uVRadioButton = (UIRectangleRadioButton)colControls["UVRadioButton"];
            m_motorRadioButton = (UIRectangleRadioButton)colControls["MotorRadioButton"];
            m_pmRadioButtion = (UIRectangleRadioButton)colControls["PMRadioButton"];
        }

        /// <summary>
        /// Runs on the worker thread started by OnDataFromPreviousForm. ComponentLock is held
        /// during the reads and released in finally, together with closing the progress dialog, so
        /// a failure in any step still unlocks the form. The motor and PM reads repeat the
        /// permission check because their controls exist only for permitted users.
        /// </summary>
        private void GetValueFromEEPROM()
        {
            try
            {
                ComponentLock = true;
                UpdateValueForUV();
                if (UserManagement.Instance.GetPermission(UserPermission.EditMotorAndPMList))
                {
                    UpdateValueForMotor();
                    UpdateValueForPMList();
                }
            }
            catch (Exception ex)
            {
                // Only exceptions that escape the step helpers land here. UpdateValueForPMList has
                // no catch of its own, so its errors end up here and stop the remaining PM items.
                CoreIntergration.Instance.LogError(ex, "HardwareUsageTracking.GetValueFromEEPROM");
            }
            finally
            {
                ComponentLock = false;
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        
        #region UV Function
        /// <summary>
        /// Reads the UV elapsed time as four bytes and shows GetUVString of the result. In hardware
        /// bypass the read is skipped and the label shows GetUVString(0). A rejected tuning
        /// response or any exception leaves the label empty instead.
        /// </summary>
        private void UpdateValueForUV()
        {
            try
            {
                // Stays 0 when hardware is bypassed, which is what the label then shows.
                UInt32 uv = 0;

                if (!AppSetting.IsByPassHardware)
                {
                    // UV value will store in 242
                    var data = CoreIntergration.Instance.ModuleController.PowerMiscModule.ReadTuning(Resources.POWER_MISC, PowerMiscTuning.UV_ELAPSED_TIME);

                    // When ValidateTuningValue rejects the response, the empty label marks the
                    // value as unavailable instead of showing 0.
                    if (!CoreIntergration.Instance.ValidateTuningValue(data))
                    {
                        //return default value
                        m_border.Invoke(new Action(() =>
                        {
                            m_uvValue.MainText = string.Empty;
                        }));

                        return;
                    }
                    // BitConverter reads the first four bytes of data in the machine's byte order.
                    uv = BitConverter.ToUInt32(data, 0);
                }
                // Label writes go through m_border.Invoke because this method runs on the worker
                // thread.
                m_border.Invoke(new Action(() =>
                {
                    m_uvValue.MainText = CoreIntergration.Instance.GetUVString(uv);
                }));
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "HardwareUsageTracking.UpdateValueForUV");
                m_border.Invoke(new Action(() =>
                {
                    m_uvValue.MainText = string.Empty;
                }));
            }
        }
        #endregion

        #region Motor Function
        /// <summary>
        /// Update value of all motor on page load
        /// </summary>
        private void UpdateValueForMotor()
        {
            try
            {
                // The motor list is loaded into the cache first. Dictionary.Add throws on a
                // repeated device ID, and the catch below then logs the error and skips all reads.
                InitializeMotorDictionary();
                // Keys are copied to a list so the loop does not enumerate the dictionary while
                // GetMotorValue writes into it.
                var motorList = m_motorDictionary.Keys.ToList();
                foreach (var item in motorList)
                {
                    GetMotorValue(item);
                }
            }
            catch(Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "HardwareUsageTracking.UpdateValueForMotor");
            }
        }

        /// <summary>
        /// Update the displayed value of a motor
        /// </summary>
        /// <param name="device">Device ID of motor</param>
        /// <param name="value">Value to display</param>
        private void UpdateMotorMainTextValue(byte device, string value)
        {
            // Ignores device IDs that are not in the tracked motor list, so the label switch runs
            // only for cached motors.
            if (!m_motorDictionary.ContainsKey(device))
                return;

            // Tag gets the cached count as text. Callers update the cache before calling, so after
            // a read Tag holds the raw count (for example 12345 while MainText shows 1.23x10⁴),
            // and after a reset it holds "0".
            var oldValueInString = m_motorDictionary[device].ToString();
            // An empty display value clears Tag too, so a failed read leaves no stale raw count
            // behind.
            if (string.IsNullOrEmpty(value))
                oldValueInString = string.Empty;

            // A cached device ID that has no case here changes no label.
            switch (device)
            {
                case (byte)DeviceID.GANTRYX:
                    m_gantryXValue.MainText = value;
                    m_gantryXValue.Tag = oldValueInString;
                    break;
                case (byte)DeviceID.GANTRYY:
                    m_gantryYValue.MainText = value;
                    m_gantryYValue.Tag = oldValueInString;
                    break;
                case (byte)DeviceID.GANTRYZ:
                    m_gantryZValue.MainText = value;
                    m_gantryZValue.Tag = oldValueInString;
                    break;
                case (byte)DeviceID.PIPETTE:
                    m_pipetteValue.MainText = value;
                    m_pipetteValue.Tag = oldValueInString;
                    break;
                case (byte)DeviceID.PCRX:
                    m_pCRXValue.MainText = value;
                    m_pCRXValue.Tag = oldValueInString;
                    break;
                case (byte)DeviceID.PCRZ:
                    m_pCRZValue.MainText = value;
                    m_pCRZValue.Tag = oldValueInString;
                    break;
                case (byte)DeviceID.SHAKERSIDE:
                    m_shakerValue.MainText = value;
                    m_shakerValue.Tag = oldValueInString;
                    break;
                case (byte)DeviceID.MAGNETX:
                    m_magnetXValue.MainText = value;
                    m_magnetXValue.Tag = oldValueInString;
                    break;
                case (byte)DeviceID.MAGNETSIDE:
                    m_magnetZValue.MainText = value;
                    m_magnetZValue.Tag = oldValueInString;
                    break;
            }
        }

        /// <summary>
        /// Clears the checkbox of a cached motor after a successful hardware reset; ResetMotorValue
        /// calls it inside its Invoke.
        /// </summary>
        private void UncheckMotorCheckBox(byte device)
        {
            if (!m_motorDictionary.ContainsKey(device))
                return;

            switch (device)
            {
                case (byte)DeviceID.GANTRYX:
                    m_gantryXCheckBox.UIChecked = false;
                    break;
                case (byte)DeviceID.GANTRYY:
                    m_gantryYCheckBox.UIChecked = false;
                    break;
                case (byte)DeviceID.GANTRYZ:
                    m_gantryZCheckBox.UIChecked = false;
                    break;
                case (byte)DeviceID.PIPETTE:
                    m_pipetteCheckBox.UIChecked = false;
                    break;
                case (byte)DeviceID.PCRX:
                    m_pCRXCheckBox.UIChecked = false;
                    break;
                case (byte)DeviceID.PCRZ:
                    m_pCRZCheckBox.UIChecked = false;
                    break;
                case (byte)DeviceID.SHAKERSIDE:
                    m_shakerCheckBox.UIChecked = false;
                    break;
                case (byte)DeviceID.MAGNETX:
                    m_magnetXCheckBox.UIChecked = false;
                    break;
                case (byte)DeviceID.MAGNETSIDE:
                    m_magnetZCheckBox.UIChecked = false;
                    break;
            }
        }

        /// <summary>
        /// Seeds the cache with DEFAULT_MOTOR_VALUE for each ID from GetMotorTrackingList. A motor
        /// whose read fails keeps 0 in the cache while its label is blank.
        /// </summary>
        private void InitializeMotorDictionary()
        {
            var motorList = CoreIntergration.Instance.GetMotorTrackingList();
            foreach (var motor in motorList)
            {
                m_motorDictionary.Add(motor, DEFAULT_MOTOR_VALUE);
            }
        }

        /// <summary>
        /// Reads one motor count, stores it in the cache and shows it: counts up to 1000 as plain
        /// integers, larger ones through GetValueInBase10. Under hardware bypass it returns at
        /// once, leaving the label and the cached 0 as they were.
        /// </summary>
        private void GetMotorValue(byte deviceID)
        {
            if (AppSetting.IsByPassHardware)
                return;

            try
            {
                var data = CoreIntergration.Instance.GetMotorValue(deviceID, "Load HUT Page");
                // A null or rejected response blanks the label and leaves the cached default in
                // place.
                if (data == null || !CoreIntergration.Instance.ValidateTuningValue(data))
                {
                    m_border.Invoke(new Action(() =>
                    {
                        UpdateMotorMainTextValue(deviceID, string.Empty);
                    }));
                    return;
                }

                var value = BitConverter.ToUInt32(data, 0);

                // The cache is updated before the Invoke so that UpdateMotorMainTextValue copies
                // this value into Tag.
                m_motorDictionary[deviceID] = value;
                // Worked cases: 1000 shows "1000", 1001 shows "1.00x10³", and 4294967295, the
                // UInt32 maximum, shows "4.29x10⁹".
                var valueInString = string.Empty;
                // if value is lesser than 1000, it is an interger
                // else is have to change it to flaot
                if (value <= 1000)
                    valueInString = value.ToString();
                else
                    valueInString = GetValueInBase10(value);

                // Invoke is synchronous, so this label is set before the loop in
                // UpdateValueForMotor reads the next motor.
                m_border.Invoke(new Action(() =>
                {
                    UpdateMotorMainTextValue(deviceID, valueInString);
                }));
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "HardwareUsageTracking.GetMotorValue");
                m_border.Invoke(new Action(() =>
                {
                    UpdateMotorMainTextValue(deviceID, string.Empty);
                }));
            }
        }

        /// <summary>
        /// Reset value of motor to 0
        /// </summary>
        /// <param name="deviceID">Device ID of motor</param>
        /// <returns>returns True if Reset motor success</returns>
        private bool ResetMotorValue(byte deviceID)
        {
            try
            {
                // Only cached motors can be reset; for any other ID the method returns false, and
                // the caller lists that motor as a failure.
                if (!m_motorDictionary.ContainsKey(deviceID))
                    return false;

                // Bypass mode updates only the cache and the label. It returns before
                // UncheckMotorCheckBox, so the checkbox stays checked on this path.
                if (AppSetting.IsByPassHardware)
                {
                    m_motorDictionary[deviceID] = 0;
                    m_border.Invoke(new Action(() =>
                    {
                        UpdateMotorMainTextValue(deviceID, DEFAULT_MOTOR_VALUE_IN_STRING);
                    }));
                    return true;
                }

                // Each device ID is written through the module that owns it, using the same tuning
                // index and the value 0. The cache is set to 0 only after SetTuning returns, so a
                // throwing write leaves the old count cached and the catch returns false.
                switch (deviceID)
                {
                    case (byte)DeviceID.GANTRYX:
                    case (byte)DeviceID.GANTRYY:
                    case (byte)DeviceID.GANTRYZ:
                        // Reset value for gantry XY and Z
                        CoreIntergration.Instance.ModuleController.GantryXYZ.SetTuning(deviceID, 237, DEFAULT_MOTOR_VALUE);
                        m_motorDictionary[deviceID] = 0;
                        break;
                    case (byte)DeviceID.PCRX:
                    case (byte)DeviceID.PCRZ:
                        // Reset value for PCR X and Z
                        CoreIntergration.Instance.ModuleController.ThermalCycler.SetTuning(deviceID, 237, DEFAULT_MOTOR_VALUE);
                        m_motorDictionary[deviceID] = 0;
                        break;
                    case (byte)DeviceID.MAGNETX:
                    case (byte)DeviceID.MAGNETSIDE:
                    case (byte)DeviceID.SHAKERSIDE:
                        // Reset value for magnet X,Z, and shaker side
                        CoreIntergration.Instance.ModuleController.HSM.SetTuning(deviceID, 237, DEFAULT_MOTOR_VALUE);
                        m_motorDictionary[deviceID] = 0;
                        break;
                    case (byte)DeviceID.PIPETTE:
                        // Reset value for pipette
                        CoreIntergration.Instance.ModuleController.Pipette.SetTuning(deviceID, 237, DEFAULT_MOTOR_VALUE);
                        m_motorDictionary[deviceID] = 0;
                        break;
                }

                // After the write, the display and the checkbox are updated on the UI thread.
                m_border.Invoke(new Action(() =>
                {
                    UpdateMotorMainTextValue(deviceID, DEFAULT_MOTOR_VALUE_IN_STRING);
                    UncheckMotorCheckBox(deviceID);
                }));
                return true;
            }
            catch(Exception ex)
            {
                // The device ID is added to the log context. Returning false makes the caller list
                // this motor in the failure message.
                CoreIntergration.Instance.LogError(ex, string.Format("HardwareUsageTracking.ResetMotorValue:{0}", deviceID));
                return false;
            }
        }

        /// <summary>
        /// Reset status for all checked motor
        /// </summary>
        /// <param name="resetList">List of all motor to be reset</param>
        private void ResetValueForMotorList(Dictionary<byte, string> resetList)
        {
            try
            {
                // Runs on the thread started by Reset_Click. For each checked motor it remembers
                // the cached count, resets it, and adds an audit line only when the count changed.
                // A motor at 250 gives "<checkbox text>: Old Value:250, New Value:0", while a
                // motor already at 0 adds nothing.
                var auditLogBuilder = new StringBuilder();
                var failToResetList = new List<string>();
                var oldValueInString = string.Empty;

                //Reset de Heck data.
                foreach (var item in resetList.Keys.ToList())
                {
                    // The old value is taken before the reset because ResetMotorValue overwrites
                    // the cache.
                    oldValueInString = m_motorDictionary.ContainsKey(item) ? m_motorDictionary[item].ToString() : string.Empty;
                    if (ResetMotorValue(item))
                    {
                        // A true result from ResetMotorValue means the ID is in the cache, so this
                        // indexer finds it.
                        if(oldValueInString != m_motorDictionary[item].ToString())
                            auditLogBuilder.AppendLine(string.Format("{0}: Old Value:{1}, New Value:{2}",resetList[(item)], oldValueInString, m_motorDictionary[item].ToString()));
                    }
                    else
                    {
                        failToResetList.Add(resetList[(item)]);
                    }
                }

                // One event is logged for the whole batch; the leading newline puts the first
                // entry on its own line.
                if (auditLogBuilder.Length > 0)
                {
                    auditLogBuilder.Insert(0, "\n");
                    EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "7001", "Reset Motor", auditLogBuilder.ToString());
                }

                // Called even when nothing failed; for an empty list it shows no message box.
                ShowFailToResetMessage(failToResetList, "Motor");
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "HardwareUsageTracking.ResetValueForMotorList");
            }
            finally
            {
                // Closes the progress dialog that Reset_Click opened, also after an exception.
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        /// <summary>
        /// This function will change an interger into float with 10 power.
        /// </summary>
        /// <param name="inputValue">Input value need to be convert</param>
        /// <returns>return string caintaining the float value with 10 power</returns>
        private string GetValueInBase10(double inputValue)
        {
            // Formats a count as a two-decimal mantissa times a superscript power of ten. Trace
            // for 2500000: power 6, the format becomes "{0:F2}x10{1}", the loop builds "⁶",
            // 2500000 / 10⁶ = 2.5, and the result is "2.50x10⁶".
            StringBuilder powerDigitStringBuilder = new StringBuilder();
            //Get the log based 10 to find how many digit left in a number
            // eg 12345 log(10) = 4.091594, we will get 4 for power
            int power = (int)Math.Log10(inputValue);
            // powerValue keeps the unclamped exponent for the division below, while the loop
            // consumes power digit by digit.
            int powerValue = power;

            // means that the value is below 10, no need to 10 power
            if (power < 0)
                power = 0;

            //If the number is > 10, we need to assign the power for value
            string floatStringSerialize;
            // The doubled braces are escapes, so string.Format here returns the literal format
            // "{0:F2}" or "{0:F2}x10{1}". The final string.Format fills that format, and F2 rounds
            // the mantissa to two decimals.
            if (power == 0)
                floatStringSerialize = string.Format("{{0:F2}}");
            else
                floatStringSerialize = string.Format("{{0:F2}}x10{{1}}");

            //power is base on 10, just divided by 10 to get the last digit
            while (power != 0)
            {
                //Add into the string sequence as
                powerDigitStringBuilder.Insert(0, SuperScriptFormatBaseOnDigit(power % 10));
                // Digits are taken from the low end and inserted at the front, so an exponent of
                // 12 would become "¹²". From GetMotorValue's UInt32 input the exponent is at most
                // 9, which gives one digit.
                power /= 10;
            }

            // Divides by 10 to the unclamped exponent, for example 2500000 / 10⁶ = 2.5, which is
            // shown as "2.50".
            var powerValueBasedTen = inputValue / Math.Pow(10, powerValue);
            return string.Format(floatStringSerialize, powerValueBasedTen, powerDigitStringBuilder);
        }

        /// <summary>
        /// Maps one decimal digit to its Unicode superscript character; any value outside 0–9 gives
        /// an empty string. power % 10 of a positive power is always in range.
        /// </summary>
        private string SuperScriptFormatBaseOnDigit(int digit)
        {
            switch (digit)
            {
                case 0:
                    return "⁰";
                case 1:
                    return "¹";
                case 2:
                    return "²";
                case 3:
                    return "³";
                case 4:
                    return "⁴";
                case 5:
                    return "⁵";
                case 6:
                    return "⁶";
                case 7:
                    return "⁷";
                case 8:
                    return "⁸";
                case 9:
                    return "⁹";
            }
            return string.Empty;
        }
        #endregion

        #region PM Function
        /// <summary>
        /// Seeds the PM cache with empty text for each EEPROM ID from GetPMList; as with the motor
        /// cache, a repeated ID makes Add throw.
        /// </summary>
        private void InitializePMList()
        {
            var pmlist = CoreIntergration.Instance.GetPMList();
            foreach (var service in pmlist)
            {
                m_pmDictionary.Add(service, string.Empty);
            }
        }

        /// <summary>
        /// Reads each PM date and pushes it to its label one item at a time. The key list is copied
        /// because the loop assigns into the dictionary.
        /// </summary>
        private void UpdateValueForPMList()
        {
            InitializePMList();

            var itemList = m_pmDictionary.Keys.ToList();
            foreach (var item in itemList)
            {
                m_pmDictionary[item] = GetPMList(item);
                m_border.Invoke(new Action(() =>
                {
                    // The lambda captures item, and Invoke waits for it to run, so the label
                    // update uses this iteration's item.
                    UpdatePMListValue(item);
                }));
            }
        }

        /// <summary>
        /// Retreive PM list data from master pipette
        /// </summary>
        /// <param name="eeprom">EEPROM ID</param>
        /// <returns>Returns the last updated date from eeprom, if failure return empty string</returns>
        private string GetPMList(int eeprom)
        {
            // In hardware bypass every PM item shows today's date. The "dd MMM yyyy" format gives
            // a two-digit day, an abbreviated month name and a four-digit year in the current
            // culture, the same as for real values.
            if (AppSetting.IsByPassHardware)
                return DateTime.Now.ToString("dd MMM yyyy");

            float value = 0;
            try
            {
                // The stored value is read from EEPROM as a float. An exception is logged and
                // leaves value at 0, which yields an empty string.
                value = CoreIntergration.Instance.ModuleController.GantryXYZ.ReadEepromFloat(eeprom, true);
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "HardwareUsageTracking.GetPMListValue");
            }

            if (value > 0)
            {
                // A positive value is taken as DateTime ticks. Because the DateTime kind is
                // Unspecified, ToLocalTime treats it as UTC before converting. A value of 0 or
                // below means no date was recorded.
                DateTime theTime = new DateTime(Convert.ToInt64(value));
                return theTime.ToLocalTime().ToString("dd MMM yyyy");
            }

            return string.Empty;
        }

        /// <summary>
        /// Set PM list
        /// </summary>
        /// <param name="index">Item to be changed</param>
        /// <returns>returns True when success change PM update</returns>
        private bool SetPMListValue(int index)
        {
            // Writes the COC date for the item through the gantry module and, on success, caches
            // today's date text; in bypass only the cache changes. UpdatePMListValue then shows
            // this cached text, not a value read back from EEPROM.
            try
            {
                if (!AppSetting.IsByPassHardware)
                    CoreIntergration.Instance.ModuleController.GantryXYZ.SetCOCDate(index);

                m_pmDictionary[index] = DateTime.Now.ToString("dd MMM yyyy");

                return true;
            }
            catch(Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "HardwareUsageTracking.SetPMListValue");
                return false;
            }
        }

        /// <summary>
        /// Update all checked item with current system date
        /// </summary>
        /// <param name="resetList">Dictionary containing all items to perform update</param>
        private void ResetPMList(Dictionary<int, string> resetList)
        {
            try
            {
                // Worker for PM resets started by Reset_Click, following the same steps as
                // ResetValueForMotorList. IDs not in the cache are skipped without being reported
                // as failures.
                var auditLogBuilder = new StringBuilder();
                var failToResetList = new List<string>();
                var currentListItem = string.Empty;
                //Reset de Heck data.
                foreach (var item in resetList.Keys.ToList())
                {
                    if (!m_pmDictionary.ContainsKey(item))
                        continue;

                    // The old text is kept for the audit comparison before SetPMListValue replaces
                    // it.
                    currentListItem = m_pmDictionary[item];

                    if (SetPMListValue(item))
                    {
                        m_border.Invoke(new Action(() =>
                        {
                            UpdatePMListValue(item);
                            UncheckPMListCheckBox(item);
                        }));

                        // An item reset twice on the same day keeps the same date text, so the
                        // second reset adds no audit line.
                        if (currentListItem != m_pmDictionary[item])
                            auditLogBuilder.AppendLine(string.Format("{0}: Old Value:{1}, New Value:{2}", resetList[item], currentListItem, m_pmDictionary[item]));
                    }
                    else
                    {
                        failToResetList.Add(resetList[item]);
                    }
                }

                if (auditLogBuilder.Length > 0)
                {
                    auditLogBuilder.Insert(0, "\n");
                    EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "7002", "Reset Preventative Maintenance", auditLogBuilder.ToString());
                }

                ShowFailToResetMessage(failToResetList, "Preventative Maintenance");
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "HardwareUsageTracking.ResetPMList");
            }
            finally
            {
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        /// <summary>
        /// Copies cached PM text to the matching label. Six EEPROM IDs have a label case; any other
        /// cached ID changes nothing.
        /// </summary>
        private void UpdatePMListValue(int item)
        {
            if (!m_pmDictionary.ContainsKey(item))
                return;

            switch (item)
            {
                case (int)BlueJayEEPROM.WASTEBIN_LIFE:
                    m_wasteBinHolderValue.MainText = m_pmDictionary[item];
                    break;
                case (int)BlueJayEEPROM.PIPETTE_LIFE:
                    m_pipetteBarrelValue.MainText = m_pmDictionary[item];
                    break;
                case (int)BlueJayEEPROM.RUBBERSEAL_LIFE:
                    m_rubberSealValue.MainText = m_pmDictionary[item];
                    break;
                case (int)BlueJayEEPROM.BARCODESCANNER_LIFE:
                    m_barcodeScannerCoverValue.MainText = m_pmDictionary[item];
                    break;
                case (int)BlueJayEEPROM.DECKBARCODEIMAGE_LIFE:
                    m_deckBarcodeValue.MainText = m_pmDictionary[item];
                    break;
                case (int)BlueJayEEPROM.LED_COVER_LIFE:
                    m_ledCoverValue.MainText = m_pmDictionary[item];
                    break;
            }
        }

        /// <summary>
        /// Clears the PM checkbox for the six mapped IDs. Unlike UpdatePMListValue it does not
        /// check the cache, and ResetPMList calls it only after a successful set.
        /// </summary>
        private void UncheckPMListCheckBox(int item)
        {
            switch (item)
            {
                case (int)BlueJayEEPROM.WASTEBIN_LIFE:
                    m_wasteBinHolderCheckBox.UIChecked = false;
                    break;
                case (int)BlueJayEEPROM.PIPETTE_LIFE:
                    m_pipetteBarrelCheckBox.UIChecked = false;
                    break;
                case (int)BlueJayEEPROM.RUBBERSEAL_LIFE:
                    m_rubberSealCheckBox.UIChecked = false;
                    break;
                case (int)BlueJayEEPROM.BARCODESCANNER_LIFE:
                    m_barcodeScannerCoverCheckBox.UIChecked = false;
                    break;
                case (int)BlueJayEEPROM.DECKBARCODEIMAGE_LIFE:
                    m_deckBarcodeCheckBox.UIChecked = false;
                    break;
                case (int)BlueJayEEPROM.LED_COVER_LIFE:
                    m_ledCoverCheckBox.UIChecked = false;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Generic function to update message on reset fuction fail
        /// </summary>
        /// <param name="failToResetList">List of failure item</param>
        /// <param name="title">Title for message box</param>
        private void ShowFailToResetMessage(List<string> failToResetList, string title)
        {
            // Builds a comma-separated list. For example, ["A", "B", "C"] gives "Failed to reset
            // the value for A, B, C", and the last item gets no trailing comma.
            if(failToResetList.Count > 0)
            {
                StringBuilder failToResetStringBuilder = new StringBuilder();
                failToResetStringBuilder.Append("Failed to reset the value for ");
                for (int i = 0; i < failToResetList.Count; i++)
                {
                    if (i == failToResetList.Count-1)
                        failToResetStringBuilder.AppendFormat("{0}", failToResetList[i]);
                    else
                        failToResetStringBuilder.AppendFormat("{0}, ", failToResetList[i]);
                }
                // Shown through Invoke because the callers run on worker threads.
                m_border.Invoke(new Action(() =>
                {
                    ShowMessageBox(failToResetStringBuilder.ToString(), title, MessageBoxIcon.Warning, ButtonType.Ok, true, true);
                }));
                // ComponentLock is cleared after the box, as ConfirmResetAction and the UV failure
                // path in Reset_Click also do after ShowMessageBox.
                ComponentLock = false;
            }
        }

        /// <summary>
        /// Writes 0 to the UV elapsed-time tuning. It returns true without writing under hardware
        /// bypass, and false when the write throws.
        /// </summary>
        private bool ResetUV()
        {
            if (AppSetting.IsByPassHardware)
                return true;

            bool status = false;
            try
            {
                CoreIntergration.Instance.ModuleController.PowerMiscModule.SetTuning(Resources.POWER_MISC, PowerMiscTuning.UV_ELAPSED_TIME, 0x00000000);
                status = true;
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "HardwareUsageTraking.ResetUV");
            }

            return status;
        }

        /// <summary>
        /// Show the confirm message when user tries to make the change.
        /// </summary>
        /// <returns>true if user allow the change.</returns>
        private bool ConfirmResetAction()
        {
            // The reset goes ahead only on Yes; any other dialog result returns false.
            var dr = ShowMessageBox("Are you sure you want to reset the value?", "Hardware Usage Tracking", MessageBoxIcon.Warning, ButtonType.YesNo, true, true);
            ComponentLock = false;
            return (dr == DialogResult.Yes);
        }

        /// <summary>
        /// Decides the Reset button state from the visible panel, testing UV first, then motor. The
        /// PM branch is the fallback when neither the UV nor the motor layer is visible.
        /// </summary>
        private void SetResetButtonStatus()
        {
            bool enableStatus = false;
            if (m_uv.UIVisible)
            {
                enableStatus = m_uvCheckBox.UIChecked;
            }
            else if(m_motor.UIVisible)
            {
                if (m_gantryXCheckBox.UIChecked ||
                    m_gantryYCheckBox.UIChecked ||
                    m_gantryZCheckBox.UIChecked ||
                    m_pipetteCheckBox.UIChecked ||
                    m_pCRXCheckBox.UIChecked ||
                    m_pCRZCheckBox.UIChecked ||
                    m_shakerCheckBox.UIChecked ||
                    m_magnetXCheckBox.UIChecked ||
                    m_magnetZCheckBox.UIChecked)
                {
                    enableStatus = true;
                }
            }
            else
            {
                if(m_wasteBinHolderCheckBox.UIChecked ||
                    m_pipetteBarrelCheckBox.UIChecked ||
                    m_rubberSealCheckBox.UIChecked ||
                    m_barcodeScannerCoverCheckBox.UIChecked ||
                    m_deckBarcodeCheckBox.UIChecked ||
                    m_ledCoverCheckBox.UIChecked)
                {
                    enableStatus = true;
                }
            }

            m_resetButton.UIEnabled = enableStatus;
        }
        #endregion

        #region UI Events
        /// <summary>
        /// Call when UV or Motor or PM is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("HardwareUsageTracking.UVRadioButton.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.PMRadioButton.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.MotorRadioButton.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void UsageTracking_SelectionChanged(object sender, EventArgs e)
        {
            // All three layers are set from their buttons on every change. The Reset state is then
            // recomputed from the checkboxes of the newly visible panel.
            m_uv.UIVisible = m_uVRadioButton.UIChecked;
            m_motor.UIVisible = m_motorRadioButton.UIChecked;
            m_pm.UIVisible = m_pmRadioButtion.UIChecked;

            SetResetButtonStatus();
        }

        /// <summary>
        /// Call when Reset button is click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("HardwareUsageTracking.ResetButton.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void Reset_Click(object sender, EventArgs e)
        {
            // Acts only on the visible panel, and the UV reset runs on the UI thread. Motor and PM
            // resets build a list of checked items, keyed by device or EEPROM ID with the checkbox
            // text as the label. After confirmation they run on a worker thread while a progress
            // dialog is shown.
            if (m_uv.UIVisible)
            {
                if (m_uvCheckBox.UIChecked)
                {
                    if (ConfirmResetAction())
                    {
                        // The audit entry records the old label text, not a raw count.
                        var oldValue = m_uvValue.MainText;
                        if (ResetUV())
                        {
                            // The label is refreshed from the constant instead of being read again
                            // from hardware.
                            m_uvValue.MainText = CoreIntergration.Instance.GetUVString(DEFAULT_MOTOR_VALUE);
                            m_uvCheckBox.UIChecked = false;
                            EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "7000", "Reset UV", string.Format("Old Value: {0}, New Value: 0", oldValue));
                        }
                        else
                        {
                            ShowMessageBox("Fail to reset value for UV tube", "UV Tube", MessageBoxIcon.Warning, ButtonType.Ok, true, true);
                            ComponentLock = false;
                        }
                    }

                }
            }
            else if (m_motor.UIVisible)
            {
                var resetList = new Dictionary<byte, string>();
                if (m_gantryXCheckBox.UIChecked)
                    resetList.Add((byte)DeviceID.GANTRYX, m_gantryXCheckBox.MainText);
                if (m_gantryYCheckBox.UIChecked)
                    resetList.Add((byte)DeviceID.GANTRYY, m_gantryYCheckBox.MainText);
                if (m_gantryZCheckBox.UIChecked)
                    resetList.Add((byte)DeviceID.GANTRYZ, m_gantryZCheckBox.MainText);
                if (m_pipetteCheckBox.UIChecked)
                    resetList.Add((byte)DeviceID.PIPETTE, m_pipetteCheckBox.MainText);
                if (m_pCRXCheckBox.UIChecked)
                    resetList.Add((byte)DeviceID.PCRX, m_pCRXCheckBox.MainText);
                if (m_pCRZCheckBox.UIChecked)
                    resetList.Add((byte)DeviceID.PCRZ, m_pCRZCheckBox.MainText);
                if (m_shakerCheckBox.UIChecked)
                    resetList.Add((byte)DeviceID.SHAKERSIDE, m_shakerCheckBox.MainText);
                if (m_magnetXCheckBox.UIChecked)
                    resetList.Add((byte)DeviceID.MAGNETX, m_magnetXCheckBox.MainText);
                if (m_magnetZCheckBox.UIChecked)
                    resetList.Add((byte)DeviceID.MAGNETSIDE, m_magnetZCheckBox.MainText);

                // With no motor checked nothing happens, not even the confirm box.
                if (resetList.Count > 0)
                {
                    if (ConfirmResetAction())
                    {
                        // The worker receives resetList through the closure. The progress dialog
                        // is opened after Start, and the worker's finally block closes it.
                        ThreadStart thread = new ThreadStart(() => ResetValueForMotorList(resetList));
                        var t = new Thread(thread);
                        t.Start();

                        StaticControl.Instance.ShowProgressDialog();
                    }
                }
            }
            else if (m_pm.UIVisible)
            {
                var resetList = new Dictionary<int, string>();

                if (m_wasteBinHolderCheckBox.UIChecked)
                    resetList.Add((int)BlueJayEEPROM.WASTEBIN_LIFE, m_wasteBinHolderCheckBox.MainText);
                if (m_pipetteBarrelCheckBox.UIChecked)
                    resetList.Add((int)BlueJayEEPROM.PIPETTE_LIFE, m_pipetteBarrelCheckBox.MainText);
                if (m_rubberSealCheckBox.UIChecked)
                    resetList.Add((int)BlueJayEEPROM.RUBBERSEAL_LIFE, m_rubberSealCheckBox.MainText);
                if (m_barcodeScannerCoverCheckBox.UIChecked)
                    resetList.Add((int)BlueJayEEPROM.BARCODESCANNER_LIFE, m_barcodeScannerCoverCheckBox.MainText);
                if (m_deckBarcodeCheckBox.UIChecked)
                    resetList.Add((int)BlueJayEEPROM.DECKBARCODEIMAGE_LIFE, m_deckBarcodeCheckBox.MainText);
                if (m_ledCoverCheckBox.UIChecked)
                    resetList.Add((int)BlueJayEEPROM.LED_COVER_LIFE, m_ledCoverCheckBox.MainText);

                if (resetList.Count > 0)
                {
                    if (ConfirmResetAction())
                    {
                        ThreadStart thread = new ThreadStart(() => ResetPMList(resetList));
                        var t = new Thread(thread);
                        t.Start();

                        StaticControl.Instance.ShowProgressDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Call when Close button is click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("HardwareUsageTracking.CloseButton.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void Close_Click(object sender, EventArgs e)
        {
            // Navigates back to the form named Settings.
            LoadForm("Settings");
        }

        /// <summary>
        /// Call when any of check box is check
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("HardwareUsageTracking.PCRZCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.GantryZCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.GantryXCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.PipetteBarrelCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.PCRXCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.ShakerCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.MagnetXCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.MagnetZCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.GantryYCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.BarcodeScannerCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.WasteBinHolderCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.DeckBarcodeImageCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.PipetteCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.RubberSealCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.UVCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscription("HardwareUsageTracking.LEDCoverCheckBox.StateChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void CheckBox_CheckChange(object sender, EventArgs e)
        {
            // One handler serves every checkbox subscription above, since only the Reset button
            // state depends on the checkboxes.
            SetResetButtonStatus();
        }

        #endregion
    }
}
