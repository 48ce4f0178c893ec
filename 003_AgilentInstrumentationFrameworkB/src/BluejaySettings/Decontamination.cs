/*
 * Runs a UV decontamination screen: the user picks a quick or extended cycle, and a one-second
 * countdown runs for that many seconds while the UV lamp is on. OnLoad binds the named controls,
 * and OnDataFromPreviousForm seeds default durations, builds the timer and subscribes to broker
 * events. The Start click runs the hardware checks on a worker thread. An abort, the countdown
 * reaching zero, a POWER_MISC module exception or a failed start all end in StopUVOperation on its
 * own thread via StopOperationThread. Worker threads change the UI only through Invoke on a
 * control, and an extended cycle that finishes by itself powers the instrument off instead of
 * returning to idle.
 */
using System;
using System.Threading;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Forms;
using System.Windows.Forms;
using System.Diagnostics;
using Agilent.Instrumentation.Framework.Core.Logger;

using Agilent.Common.Compact.IO;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Exquisitor.Compact.BlueJay; 

using Agilent.Instrumentation.Framework.Bluejay.Bar;
using InstrumentStatus = Agilent.Instrumentation.Framework.Bluejay.Bar.InstrumentStatus;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Timer = System.Windows.Forms.Timer;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    internal class Decontamination: AppBase 
    {
        /// <summary>
        /// Durations are in seconds because SetTime builds them into TimeSpan(0, 0, seconds): 1800
        /// shows as 00:30:00 and 7200 as 02:00:00.
        /// </summary>
        const int DEFAULT_QUICK_CYCLE = 1800;
        const int DEFAULT_EXTENDED_CYCLE = 7200;  
        /// <summary>
        /// Data set and address passed to ReadTuning in CheckUVUsage; the first four bytes read are
        /// taken as a UInt32 usage count.
        /// </summary>
        const byte EEPROM_DATA_SET = 8;
        const byte EEPROM_ADD_UV_USAGE = 242;
        UIRectangleRadioButton m_quickCycleRadioButton;
        UIRectangleRadioButton m_extendedCycleRadioButton;
        UILayer m_timeLabel;
        UILayer m_displayTime;
        UIButton m_startButton;
        UIButton m_abortButton;
        UIButton m_closeButton;
        UILayer m_shutdownMessage;
        UILayer m_uvInUseMessage;
        Timer m_tmrTimeRemaining;
        /// <summary>
        /// Seconds left in the cycle; SetTime reloads it from the selected cycle and each timer
        /// tick takes one off.
        /// </summary>
        int m_timeRemaining;
        UITextBox m_errorTextBox;
        UIButton m_triggerButton;
        UILayer m_errorPanel;

        /// <summary>
        /// True only between a successful start and the beginning of StopUVOperation, so module
        /// exceptions outside a run are ignored.
        /// </summary>
        bool m_isRunning;
        /// <summary>
        /// Set when a POWER_MISC exception stops the run, so the return-to-idle path shows the
        /// abort message; only OnDataFromPreviousForm resets it.
        /// </summary>
        bool m_errorOccurred;

        #region Custom Methods
        /// <summary>
        /// Controls are looked up by their layout names; the as casts leave a field null if the
        /// control has another type, which would fail later when it is used.
        /// </summary>
        public override void OnLoad()
        {
            m_quickCycleRadioButton = colControls["radioButtonQuick"] as UIRectangleRadioButton;
            m_extendedCycleRadioButton = colControls["radioButtonExtended"] as UIRectangleRadioButton;
            m_timeLabel = colControls["DurationLabel"] as UILayer;
            m_displayTime = colControls["TimeLabel"] as UILayer;
            m_startButton = colControls["StartButton"] as UIButton;
            m_abortButton = colControls["AbortButton"] as UIButton;
            m_closeButton = colControls["CloseButton"] as UIButton;
            m_shutdownMessage = colControls["ShutdownMessageLabel"] as UILayer;
            m_errorPanel = colControls["ErrorPanel"] as UILayer;
            m_errorTextBox = colControls["ErrorTextBox"] as UITextBox;
            m_triggerButton = colControls["TriggerButton"] as UIButton;
            m_uvInUseMessage = colControls["UVInUseMessageLabel"] as UILayer;
            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                // The error-simulation panel is shown only while simulation mode is on;
                // ErrorSimulation_ModeChanged keeps it in step later.
                m_errorPanel.UIVisible = AppSetting.ErrorSimulationMode;

                //check if settings are initialized to 0, if so reset as default
                if (CoreIntergration.Instance.ControlSettings.DecontaminationQuickCycle == 0 && CoreIntergration.Instance.ControlSettings.DecontaminationExtendedCycle == 0)
                {
                    // Defaults are written only when both durations are zero, so a single zero
                    // setting is kept as it is.
                    CoreIntergration.Instance.ControlSettings.DecontaminationQuickCycle = DEFAULT_QUICK_CYCLE;
                    CoreIntergration.Instance.ControlSettings.DecontaminationExtendedCycle = DEFAULT_EXTENDED_CYCLE;
                    CoreIntergration.Instance.ControlSettings.SaveControlSettings();
                }

                // SetTime does not use the timer, so it can run before the timer is created.
                SetTime();
                // A new timer is built on each entry to the screen, and Dispose tears it down. The
                // 1000 ms interval makes one tick equal one second of m_timeRemaining.
                m_tmrTimeRemaining = new Timer();
                m_tmrTimeRemaining.Tick += new EventHandler(tmrTimeRemaining_Tick);
                m_tmrTimeRemaining.Interval = 1000;

                // These subscriptions are undone by RemoveEventSubscription in Dispose, which runs
                // from both the Close button and OnDispose.
                AddEventSubscription();
                m_errorOccurred = false;
                StaticControl.Instance.CloseProgressDialog();

                base.OnDataFromPreviousForm(objParams);
            }
            catch (Exception ex)
            {
                 HandleException.Process("Error Decontamination.cs - OnDataFromPreviousForm: " + ex);
            }
            
        }

        public override void OnDispose()
        {
            Dispose();
            base.OnDispose();
        }
        
        //Set time to match radio button states and update time left
        private void SetTime()
        {
            try
            {
                // The quick cycle is used when its radio button is checked and the extended cycle
                // otherwise, so this relies on one of the two always being checked.
                m_timeRemaining = m_quickCycleRadioButton.UIChecked ? CoreIntergration.Instance.ControlSettings.DecontaminationQuickCycle : CoreIntergration.Instance.ControlSettings.DecontaminationExtendedCycle;
                TimeSpan timeSpan = new TimeSpan(0,0,m_timeRemaining);
               // TotalHours is cast rather than using Hours so that durations of 24 hours or more
               // do not wrap: 5400 seconds shows as 01:30:00.
               m_displayTime.MainText = String.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
               // The shutdown warning appears only for the extended cycle, because only that cycle
               // powers the instrument off when it completes.
               m_shutdownMessage.UIVisible = m_extendedCycleRadioButton.UIChecked;
                
            }
            catch (Exception ex)
            {
                HandleException.Process("Decontamination.SetTime: " + ex);
            }
        }

        /// <summary>
        /// Called from the worker thread, so the dialog runs on the UI thread through Invoke and
        /// its answer is passed back through the captured variable. The method returns true only
        /// for OK.
        /// </summary>
        private bool PromptAlertMessage()
        {
            DialogResult result = DialogResult.No;
            m_timeLabel.Invoke((Action)(() =>
            {
                result = ShowMessageBox(String.Format("The UV tube has exceeded its recommended lifespan of {0} hours.\nDo you want to continue the decontamination?", CoreIntergration.Instance.ControlSettings.UVTubeLifeSpan.ToString()),
                    "UV Tube", MessageBoxIcon.Warning, ButtonType.CancelAndOK, true);
            }));
            ComponentLock = false;

            if (result == DialogResult.OK)
                return true;

            return false;
        }

        /// <summary>
        /// Returns false only when stored UV usage exceeds GetUVLifeSpan() and the user declines to
        /// continue. An invalid EEPROM value shows a notice and returns true, and an exception is
        /// logged and also returns true.
        /// </summary>
        private bool CheckUVUsage()
        {
            bool result = true;
            try
            {
                byte[] uvUsage = CoreIntergration.Instance.ModuleController.PowerMiscModule.ReadTuning(EEPROM_DATA_SET, EEPROM_ADD_UV_USAGE);

                // The bytes must pass ValidateTuningValue before they are converted, so unset
                // EEPROM data is never compared with the lifespan.
                if (!CoreIntergration.Instance.ValidateTuningValue(uvUsage))
                {
                    m_timeLabel.Invoke((Action)(() =>
                    {
                        ShowMessageBox("The EEPROM value for UV usage is not preset.",
                            "UV Tube", MessageBoxIcon.Exclamation, ButtonType.Accepted, true);
                    }));
                    ComponentLock = false;
                    return result;
                }

                //Alert user when the UV tube has hit the limit
                if (BitConverter.ToUInt32(uvUsage, 0) > CoreIntergration.Instance.ControlSettings.GetUVLifeSpan())
                    result = PromptAlertMessage();
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "StartDecontamination: Check UV tube lifespan");
            }
            return result;
        }

        /// <summary>
        /// Runs on the worker thread started by StartButton_OnClick. Each hardware step runs only
        /// if every step before it succeeded: UV usage, door lock, hardware initialisation, lid
        /// check, gantry move and UV on. With IsByPassHardware all of these are skipped and the
        /// countdown starts at once.
        /// </summary>
        private void StartDecontamination()
        {
            bool result = true;
            try
            {
                result = true;

                // Marks the run before any hardware is touched. StopUVOperation and both catch
                // blocks delete the marker again.
                CoreIntergration.Instance.CreateUnplannedRebootFile("Decontamination");

                if (!AppSetting.IsByPassHardware)
                {
                    result = CheckUVUsage();

                    if (result && !StaticControl.Instance.LockDoor())
                        result = false;

                    //Perform hardware initialization
                    if (result && !StaticControl.Instance.HardwareInitialization(true))
                    {
                        result = false;
                    }

                    if (result)
                    {
                        // The progress dialog is closed on the failure branch here, or by the
                        // plain ShowProgressDialog/CloseProgressDialog pair around the gantry
                        // move.
                        StaticControl.Instance.ShowProgressDialog("Checking thermal cycler lid position...");

                        if (!CoreIntergration.Instance.CheckandHomePCR())
                        {
                            result = false;
                            StaticControl.Instance.CloseProgressDialog();

                            m_timeLabel.Invoke((Action)(() =>
                            {
                                ShowMessageBox("Failed to verify thermal cycler lid position. Aborting decontamination process.",
                                    MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Accepted);
                            }));
                            ComponentLock = false;
                        }
                    }

                    if (result)
                    {
                        StaticControl.Instance.ShowProgressDialog();
                        result = CoreIntergration.Instance.MoveGantryToTipWastePosition();
                        StaticControl.Instance.CloseProgressDialog();
                        if (!result)
                        {
                            m_timeLabel.Invoke((Action)(() =>
                            {
                                ShowMessageBox("Failed to move the gantry to specified location. Aborting decontamination process.",
                                    MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Accepted);
                            }));
                        }
                    }

                    if (result && !CoreIntergration.Instance.TurnOnUV())
                    {
                        result = false;
                        m_timeLabel.Invoke((Action)(() =>
                        {
                            ShowMessageBox("Failed to turn on UV. Aborting decontamination process.",
                                MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Accepted);
                        }));
                    }
                }
                
                // Set before the timer starts so that a module exception that arrives during the
                // countdown is acted on.
                m_isRunning = result;

                //Start timer
                if (result)
                {
                    // The timer is enabled through Invoke so it starts on the UI thread, where its
                    // Tick events will run.
                    m_timeLabel.Invoke((Action)(() =>
                    {
                        m_abortButton.UIVisible = true;
                        m_tmrTimeRemaining.Enabled = true;
                        m_uvInUseMessage.UIVisible = true;
                    }));

                    EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "3201", "Perform decontamination",
                               m_extendedCycleRadioButton.UIChecked ? "Extended cycle" : "Quick cycle");

                    CoreIntergration.Instance.OffLED();
                }
                else
                {
                    // A failed start is undone just like an abort, without auto shutdown: the UV
                    // is turned off, the door is unlocked and the controls are re-enabled.
                    StopOperationThread(false);
                }
            }
            catch(Exception ex)
            {
                CoreIntergration.Instance.DeleteUnplannedRebootFile();
                HandleException.Process(String.Format("Decontamination.cs - StartDecontamination() : {0}", ex));
            }
        }

        
        /// <summary>
        /// Runs on its own worker thread. It clears m_isRunning and stops the timer first, so no
        /// further ticks or module exceptions start a second stop. The finally block shows the
        /// Close button and re-enables the status bar even if an earlier step throws.
        /// </summary>
        private void StopUVOperation(bool autoShutdown)
        {
            try
            {
                m_isRunning = false;
                m_abortButton.Invoke((Action)(() =>
                {
                    m_tmrTimeRemaining.Enabled = false;
                    m_abortButton.UIVisible = false;
                    m_uvInUseMessage.UIVisible = false;
                }));

                //Turn off UV
                if (!AppSetting.IsByPassHardware)
                {
                    string message = String.Empty;
                    // TurnOffUV reports through its out string; an empty string means there is
                    // nothing to show, and any other text is shown under an EEPROM caption.
                    CoreIntergration.Instance.TurnOffUV(out message);

                    if (!string.IsNullOrEmpty(message))
                    {
                        m_abortButton.Invoke((Action)(() =>
                        {
                            ShowMessageBox(message, "EEPROM", MessageBoxIcon.Warning, ButtonType.Accepted, true, true);
                        }));
                        ComponentLock = false;
                    }

                    StaticControl.Instance.UpdateStatusLightColor();
                    // The door is unlocked only after the UV has been told to turn off.
                    StaticControl.Instance.UnLockDoor();
                }
                CoreIntergration.Instance.DeleteUnplannedRebootFile();

                m_abortButton.Invoke((Action)(() =>
                {
                    // An auto shutdown happens only when an extended cycle counted down to zero;
                    // every other stop returns the screen to its idle state.
                    if (!autoShutdown)
                    {
                        m_timeLabel.MainText = "Duration";
                        m_startButton.UIVisible = true;
                        // Start is enabled again only while the instrument status is Ready.
                        m_startButton.UIEnabled = StaticControl.Instance.InstrumentStatus == InstrumentStatus.Ready;
                        m_quickCycleRadioButton.UIEnabled = true;
                        m_extendedCycleRadioButton.UIEnabled = true;
                        // Reloads the full duration of the selected cycle into the display after
                        // the countdown changed it.
                        SetTime();

                        if (m_errorOccurred)
                            ShowMessageBox("Aborted decontamination process. Check the error in Error Dialog for details.",
                                MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Accepted);
                    }
                    else
                    {
                        m_shutdownMessage.UIVisible = false;
                        m_displayTime.UIVisible = false;
                        // The countdown display is hidden and the label reused for status, because
                        // the instrument is about to lose power.
                        m_timeLabel.MainText = "Shutting down instrument...";

                        try
                        {
                            //Power off instrument
                            EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "3201", "Peform auto shutdown", string.Empty);
                            // Driving this power-control output pin high is the step that powers
                            // the instrument off.
                            CoreIntergration.Instance.ModuleController.PowerMiscModule.IoOutput(IoOutputPin.PIN_GP_CONTROLLED_POWER_1, true);
                        }
                        catch (Exception ex)
                        {
                            CoreIntergration.Instance.LogError(ex, "Decontamination.cs - StopUVOperation() : IoOutput ");
                            // If setting the pin throws, the screen shows the failure, and the
                            // finally block still brings back the Close button.
                            m_timeLabel.MainText = "Failed to shutdown instrument.";
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.DeleteUnplannedRebootFile();
                HandleException.Process("Decontamination.cs - StopUVOperation() : " + ex);
            }
            finally
            {
                m_abortButton.Invoke((Action)(() =>
                {
                    m_closeButton.UIVisible = true;
                    StaticControl.Instance.EnableStatusBar();
                }));
            }
        }

        /// <summary>
        /// Each call starts a new thread, so the UI thread or timer tick that calls it is not
        /// blocked while the hardware is shut down.
        /// </summary>
        private void StopOperationThread(bool autoShutdown)
        {
            ThreadStart starter = () => StopUVOperation(autoShutdown);
            var thread = new Thread(starter);
            thread.Start();
        }


        private void AddEventSubscription()
        {
            // Each topic and handler here must match what RemoveEventSubscription passes, or the
            // screen keeps getting callbacks after it closes.
            CEventBroker.getInstance().AddSubscription<CANDataReceivedEventArgs>("ModuleExceptionReceived", this, OnExceptionReceived, new UserInterface());
            CEventBroker.getInstance().AddSubscription("ErrorSimulationModeChanged", this, new EventHandler(ErrorSimulation_ModeChanged), new UserInterface());
        }

        private void RemoveEventSubscription()
        {
            CEventBroker.getInstance().RemoveSubscription<CANDataReceivedEventArgs>("ModuleExceptionReceived", this, OnExceptionReceived);
            CEventBroker.getInstance().RemoveSubscription("ErrorSimulationModeChanged", this, new EventHandler(ErrorSimulation_ModeChanged));
        }

        /// <summary>
        /// The null check lets a second call skip the timer teardown. Broker subscriptions are
        /// removed again on every call.
        /// </summary>
        private void Dispose()
        {
            if (m_tmrTimeRemaining != null)
            {
                // Removing a newly built delegate works because delegate equality compares the
                // target and the method.
                m_tmrTimeRemaining.Tick -= new EventHandler(tmrTimeRemaining_Tick);
                m_tmrTimeRemaining.Dispose();
                m_tmrTimeRemaining = null;
            }

            RemoveEventSubscription();
        }
        #endregion Custom Methods

        #region Events

        [EventSubscription("Decontamination.CloseButton.Click", typeof(UserInterface))]
        public void CloseButton_OnClick(object sender, EventArgs e)
        {
            // Tears down the timer and subscriptions before moving to Main, so no tick or broker
            // event reaches this screen afterwards.
            Dispose();
            LoadForm("Main");
        }

        [EventSubscription("Decontamination.StartButton.Click", typeof(UserInterface))]
        public void StartButton_OnClick(object sender, EventArgs e)
        {
            // The screen is locked before the worker thread starts; StopUVOperation re-enables
            // these controls on the return-to-idle path.
            m_startButton.UIVisible = false;
            m_timeLabel.MainText = "Time Remaining";
            m_closeButton.UIVisible = false;
            m_quickCycleRadioButton.UIEnabled = false;
            m_extendedCycleRadioButton.UIEnabled = false;

            StaticControl.Instance.DisableStatusBar();

            // Hardware calls and modal dialogs would block the UI thread, so the start sequence
            // runs on a separate thread.
            Thread thread = new Thread(new ThreadStart(StartDecontamination));
            thread.Start();
        }

        [EventSubscription("Decontamination.AbortButton.Click", typeof(UserInterface))]
        public void AbortButton_OnClick(object sender, EventArgs e)
        {
            // The stop runs in the background while the abort is logged at once, using the cycle
            // type as the event detail.
            StopOperationThread(false);
                EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "3202", "Decontamination is aborted", 
                    m_extendedCycleRadioButton.UIChecked ? "Extended cycle" : "Quick cycle");
        }
        
        /// <summary>
        /// Both radio buttons are routed to this handler, so any change of selection recomputes the
        /// duration and the shutdown warning.
        /// </summary>
        [EventSubscription("Decontamination.radioButtonQuick.StateChanged", typeof(UserInterface))]
        [EventSubscription("Decontamination.radioButtonExtended.StateChanged", typeof(UserInterface))]
        public void radioButtonQuick_StateChanged(object sender, EventArgs e)
        {
            SetTime();
        }

        [EventSubscription("ModuleExceptionReceived", typeof(Publisher))]
        private void OnExceptionReceived(object sender, CANDataReceivedEventArgs e)
        {
            // Only exceptions from the POWER_MISC module during a run stop decontamination; all
            // others are ignored here.
            if (!m_isRunning)
                return;

            String strModuleName = ModuleName.ModuleDictionary[e.Data.SourceAddress];
            if (strModuleName != "POWER_MISC")
                return;

            // The timer is stopped at once, before the stop thread runs, and m_errorOccurred makes
            // the return-to-idle path tell the user to check the Error Dialog.
            m_tmrTimeRemaining.Enabled = false;
            m_errorOccurred = true;

            StopOperationThread(false);

        }

        private void tmrTimeRemaining_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread once per second. Starting from 1800, the first tick shows
            // 00:29:59, and the tick that reaches 0 shows 00:00:00, logs completion and stops.
            m_timeRemaining--;
            TimeSpan timeSpan = new TimeSpan(0, 0, m_timeRemaining);
            m_displayTime.MainText = String.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);

            if (m_timeRemaining == 0)
            {
                m_tmrTimeRemaining.Enabled = false;

                EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "3203", "Decontamination is completed", 
                    m_extendedCycleRadioButton.UIChecked ? "Extended cycle" : "Quick cycle");

                // The extended cycle ends with auto shutdown (true); the quick cycle returns the
                // screen to idle.
                StopOperationThread(m_extendedCycleRadioButton.UIChecked);
            }
            
        }        

        
        [EventSubscription("ErrorSimulationModeChanged", typeof(Publisher))]
        private void ErrorSimulation_ModeChanged(object sender, EventArgs e)
        {
            m_errorPanel.UIVisible = AppSetting.ErrorSimulationMode;
        }

        [EventSubscription("Decontamination.TriggerButton.Click", typeof(UserInterface))]
        public void TriggerButton_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Empty text only prompts the user; non-empty text is handed to
                // PopulateAndTriggerError.
                if (!string.IsNullOrEmpty(m_errorTextBox.MainText))
                {
                    // The Trigger button stays disabled until the call returns, so the same error
                    // cannot be triggered twice at the same time.
                    m_triggerButton.UIEnabled = false;

                    string exceptionMessage = CoreIntergration.Instance.PopulateAndTriggerError(m_errorTextBox.MainText);

                    // An empty returned string means there is no message to show; ComponentLock is
                    // cleared only when the message box returns OK.
                    if (exceptionMessage.Length > 0)
                        if (ShowMessageBox(exceptionMessage, MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Accepted, true, true) == DialogResult.OK)
                            ComponentLock = false;

                    m_triggerButton.UIEnabled = true;
                }
                else
                {
                    if (ShowMessageBox(
                        "Please input error text!", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Accepted, true, true)
                        == DialogResult.OK)
                    {
                        ComponentLock = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("Decontamination.cs - TriggerButton_OnClick() : " + ex.Message);
            } 
        }
        #endregion Events
    }
}
