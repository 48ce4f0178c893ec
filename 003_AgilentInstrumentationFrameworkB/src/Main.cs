/*
 * Runs the instrument's home screen. On load it shows the login panel and starts a worker thread
 * that checks settings folders and files, loads the error library, initializes the core layer,
 * logs version information and warns about any operation cut short by an unplanned reboot. Button
 * handlers are bound through event-subscription attributes on the event broker; most open other
 * forms, while Run Protocol starts a hardware thread that locks the door, initializes hardware,
 * runs the health check and turns on the chiller before opening run setup. Worker threads reach
 * the UI by invoking through the RunProtocol control, and the m_isInitialized and
 * m_runningHardwareInitThread flags keep hardware initialization from being started twice. An
 * error simulation mode parses typed error codes and either reports them to module controllers or
 * stores them for the health check to replay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.DateAndTime;
using Agilent.Instrumentation.Framework.Core.UIControlBase;

using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.UI.UIButton;

using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

using Agilent.Instrumentation.Framework.Bluejay;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.RunSetup;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using static Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest;
using System.Threading;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.Infrastructure;
using System.Windows.Forms;
using File = System.IO.File;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    /// <summary>
    /// Home form built on AppBase, whose members colControls, ComponentLock, ShowContainer,
    /// SlideContainer, LoadForm, LoadDialog and ShowMessageBox it uses throughout to reach
    /// controls, lock the UI and switch forms.
    /// </summary>
    internal class Main : AppBase
    {
        #region Variable(s)
        /// <summary>
        /// Set by RunProtocol_OnClick before the hardware thread starts. InitHardwareThread reads
        /// it only when the health check returns Ignore, to add the "unable to run protocols"
        /// warning, and clears it there.
        /// </summary>
        private bool onRunProtocolClick = false;
        #endregion

        #region Constant(s)
        /// <summary>
        /// Key of the error-code text box in colControls; it holds full error codes for Start and
        /// module IDs for Stop.
        /// </summary>
        private const string ERROR_CODE_TEXTBOX = @"txtErrorCode";
        /// <summary>
        /// Key of the Start button; it and the other two simulation controls are shown only while
        /// AppSetting.ErrorSimulationMode is on.
        /// </summary>
        private const string ERROR_START_BUTTON = @"btnErrorStart";
        private const string ERROR_STOP_BUTTON = @"btnErrorStop";
        /// <summary>
        /// Appended after a blank line to fatal start-up messages shown by Initialize.
        /// </summary>
        private const string WAIT_10_S_REBOOT = "Power off the instrument for 10 seconds then turn the power back on. \nIf the problem persists, contact Technical Support.";
        #endregion

        #region Delegate Method(s)
        delegate void DisplayPanel(string panelName, bool isEnable);
        #endregion

        #region Event(s)
        /// <summary>
        /// Published to the broker as Login.DisableLoginButton at the start of Initialize and
        /// withdrawn in OnDispose. ErrorHandlingForInitiliaze raises it when a start-up failure
        /// should disable login.
        /// </summary>
        public event EventHandler DisableLoginButton;
        #endregion

        #region Private Variable(s)
        /// <summary>
        /// Re-read from colControls on every Start or Stop click before its text is used.
        /// </summary>
        UITextBox m_txtErrorCode = null;

        /// <summary>
        /// Becomes true after the first OnDataFromPreviousForm call made with a logged-in user, so
        /// the boot-up hardware initialization starts only once for this form instance.
        /// </summary>
        bool m_isInitialized = false;

        /// <summary>
        /// True while InitHardwareThread is running. A call that finds it set returns at once
        /// without touching hardware, the door or ComponentLock.
        /// </summary>
        bool m_runningHardwareInitThread = false;
        #endregion

        #region Constructor(s) & Finalizer
        /// <summary>
        /// Constructor
        /// </summary>
        public Main()
        {

        }
        #endregion

        #region Method(s)

        /// <summary>
        /// On recall from history
        /// </summary>
        /// <param name="args"></param>
        public override void OnRecall_FromHistory(params Object[] args)
        {
            // The history stack is emptied before the base handles the recall, so coming back to
            // the home page leaves nothing to go back to.
            ClearHistoryStack();
            base.OnRecall_FromHistory(args);
            
            
        }

        /// <summary>
        /// A page opened over the home page puts it on the history stack, which it emptied: the
        /// status bar's Back (greyed by the last Back) is offered again while the bar is enabled.
        /// </summary>
        public override void OnSavePage()
        {
            // Back copies Home's enabled state, so while the status bar is disabled Back stays
            // greyed as well.
            StaticControl.Instance.mBackButton.UIEnabled = StaticControl.Instance.mHomeButton.UIEnabled;
            base.OnSavePage();
        }

        /// <summary>
        /// On data from previous form
        /// </summary>
        /// <param name="objParams"></param>
        public override void OnDataFromPreviousForm(params Object[] objParams)
        {
            // Re-applies the simulation controls' visibility each time data arrives from another
            // form, so they match the current setting.
            if (AppSetting.ErrorSimulationMode)
                EnableErrorSimulationMode(true);
            else
                EnableErrorSimulationMode(false);

            // OnLoad only shows the login panel, so hardware initialization waits for the first
            // arrival here with a logged-in user. It runs on a background thread through
            // InitHardware and is skipped on later arrivals.
            if (m_isInitialized == false && UserManagement.Instance.IsLogin)
            {
                InitHardware();
                m_isInitialized = true;
            }

            // Cleared after hardware initialization has been started, so the home page offers no
            // Back to the form that sent the data.
            ClearHistoryStack();

            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// On Load to overwrite default load. This can be modify as per portal needed
        /// </summary>
        public override void OnLoad()
        {
            // Logged under the guest user with ID "0" because no one has logged in at power-up.
            EventLogger.Instance.AddEvent("Guest", "0", "Instrument power up", string.Empty);

            // Loads the last login name from its text file into UserManagement before the login
            // panel is used.
            UserManagement.Instance.LastLoginUsername = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.LastLoginUser);

            // While this form is open, mode changes show or hide the simulation controls;
            // OnDispose removes this subscription.
            CEventBroker.getInstance().AddSubscription(@"ErrorSimulationModeChanged", this, ErrorSimulation_ModeChanged, new UserInterface());

            ShowContainer(@"LoginPanel", true);

            base.OnLoad();

            // Initialize runs on its own thread so the form can finish loading while files are
            // checked and the core is initialized. That thread reaches UI controls only through
            // Invoke.
            Thread t = new Thread(new ThreadStart(Initialize));
            t.Start();
        }

        /// <summary>
        /// Undoes the subscription made in OnLoad and the publication made in Initialize, so the
        /// broker no longer refers to this form.
        /// </summary>
        public override void OnDispose()
        {
            CEventBroker.getInstance().RemoveSubscription(@"ErrorSimulationModeChanged", this, ErrorSimulation_ModeChanged);
            CEventBroker.getInstance().RemovePublication("Login.DisableLoginButton", this, ref DisableLoginButton);
            base.OnDispose();
        }


        #region Events

        /// <summary>
        /// Run Protocol button 'OnClick' event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscriptionAttribute(@"Main.RunProtocol.Click", typeof(UserInterface))]
        public void RunProtocol_OnClick(object sender, EventArgs e)
        {
            Thread thread;

            try
            {
                // Marks that the hardware thread below was started by Run Protocol, so an Ignore
                // result from the health check shows the run-protocol warning.
                onRunProtocolClick = true;

                SlideContainer("PopupPanel", false);
                // The UI is locked for the whole click. Each branch that does not start the thread
                // releases the lock itself; otherwise the thread's finally block releases it.
                ComponentLock = true;

                // An open run data tab blocks a new run.
                if (StaticControl.Instance.isRunDataTab)
                {
                    ShowMessageBox("A run data tab is currently open. Close the tab and try again.", MessageBoxCaption.Information, MessageBoxIcon.Hand, ButtonType.OK, true, true);
                    ComponentLock = false;
                }
                else if (StaticControl.Instance.ExperimentTabState == TabState.Inactive)
                {
                    // An experiment tab that exists but is inactive is reactivated, and setup
                    // resumes at the stored step instead of creating a new run.
                    StaticControl.Instance.ExperimentTabState = TabState.Active;

                    StaticControl.Instance.SetSetupProgressIndicatorVisibility(true, false);
                    StaticControl.Instance.LoadRunSetupForm(StaticControl.Instance.CurrentRunSetupStep);

                    ComponentLock = false;
                }
                else if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error)
                {
                    // Instrument error status blocks a run before any hardware work starts.
                    ShowMessageBox("Unable to run protocols due to instrument error.", MessageBoxCaption.Warning, MessageBoxIcon.Exclamation, ButtonType.OK, true, true);
                    ComponentLock = false;
                }
                else if (CoreIntergration.Instance.AutoTeachSettings.IsAutoTeachError)
                {
                    // A pending auto-teach error blocks a run until auto teaching is done from
                    // Settings.
                    ShowMessageBox("Teach points are shifted.\nPlease perform auto teaching from the Settings screen.", MessageBoxCaption.Warning, MessageBoxIcon.Exclamation, ButtonType.OK, true, true);
                    ComponentLock = false;
                }
                else
                {
                    // Full path: the chiller is turned on and a new run is created. It runs off
                    // the UI thread because initialization and the health check block until they
                    // finish.
                    thread = new Thread(() => InitHardwareThread(true, true, false));
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                // The lock is released here because no thread was started to release it.
                HandleException.Process(string.Format("Error Run Protocol : {0}", ex.Message));
                ComponentLock = false;
            }
        }


        /// <summary>
        /// Decontamination button 'OnClick' event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscriptionAttribute(@"Main.Decontamination.Click", typeof(UserInterface))]
        public void Decontamination_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Unlike Run Protocol, any tab state other than Invisible blocks decontamination,
                // whether the tab is active or inactive.
                if (StaticControl.Instance.ExperimentTabState != TabState.Invisible)
                {
                    ShowMessageBox("A run data tab is currently open. Close the tab and try again.", MessageBoxCaption.Information, MessageBoxIcon.Hand, ButtonType.OK, true, true);
                    ComponentLock = false;
                }
                else if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error)
                {
                    // Instrument error status blocks decontamination.
                    ShowMessageBox("Unable to run decontamination due to instrument error.", MessageBoxCaption.Warning, MessageBoxIcon.Exclamation, ButtonType.OK, true, true);
                    ComponentLock = false;
                }
                else
                {
                    // The popup is closed before the Decontamination form is loaded.
                    SlideContainer("PopupPanel", false);
                    LoadForm("Decontamination");
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("Error Decontamination : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Either returns to an inactive run data tab or opens the run data explorer when there is
        /// data on disk.
        /// </summary>
        [EventSubscriptionAttribute(@"Main.ViewPostRunData.Click", typeof(UserInterface))]
        public void ViewPostRunData_OnClick(object sender, EventArgs e)
        {
            try
            {
                // With an inactive tab, a run data tab is made active again and its categories
                // panel is shown. An inactive experiment tab that is not run data blocks the view
                // with a message.
                if (StaticControl.Instance.ExperimentTabState == TabState.Inactive)
                {
                    if (StaticControl.Instance.isRunDataTab)
                    {
                        StaticControl.Instance.ExperimentTabState = TabState.Active;
                        ShowContainer("RunDataCategoriesPanel", true);
                    }
                    else
                    {
                        ShowMessageBox("A run data tab is currently open. Close the tab and try again.", MessageBoxCaption.Information, MessageBoxIcon.Hand, ButtonType.OK, true, true);
                        ComponentLock = false;
                    }
                }
                else
                {
                    // With no inactive tab, the handler checks disk for run data before opening
                    // the explorer.
                    bool dataExist = false;
                    // Check whether Standard User data exists in RunData Directory
                    if (UserManagement.Instance.CurrentUser.AccessLevel == AccessLevel.Standard)
                    {
                        // A standard user counts only their own folder, whose path is the user
                        // name appended to RunDataFullPath; for example, a user "user1" needs
                        // RunDataFullPath + "user1".
                        dataExist = Directory.Exists(String.Format(@"{0}{1}", PathCollection.RunDataFullPath, UserManagement.Instance.CurrentUser.Username));
                    }
                    // Check any RunDataDirectory/User directory in Run Data
                    else
                    {
                        // Other access levels pass if any user subfolder exists. A missing RunData
                        // folder leaves dataExist false, which leads to the "No run data files."
                        // message.
                        DirectoryInfo di = new DirectoryInfo(PathCollection.RunDataFullPath);

                        if (di.Exists)
                        {
                            dataExist = di.GetDirectories().Length != 0;
                        }
                        di = null;
                    }

                    if (dataExist)
                    {
                        SlideContainer("PopupPanel", false);
                        LoadForm("RunDataExplorer");
                    }
                    else
                    {
                        ShowMessageBox("No run data files.", MessageBoxCaption.Information, MessageBoxIcon.Exclamation, ButtonType.OK, true, true);
                        ComponentLock = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("Error View Post Run Data : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Login button 'OnClick' event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscriptionAttribute(@"Main.Login.Click", typeof(UserInterface))]
        public void Login_OnClick(object sender, EventArgs e)
        {
            try
            {
                // The popup panel is slid away before the Login form loads, as in the other
                // navigation handlers.
                SlideContainer("PopupPanel", false);
                LoadForm("Login");
            }
            catch (Exception ex)
            {
                HandleException.Process("Main:Login_OnClick", ex);
            }
        }

        /// <summary>
        /// Setting button 'OnClick' event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscriptionAttribute(@"Main.Settings.Click", typeof(UserInterface))]
        public void Setting_OnClick(object sender, EventArgs e)
        {
            try
            {
                // The run setup progress indicator is hidden while Settings is open; Run Protocol
                // shows it again.
                StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);
                SlideContainer("PopupPanel", false);
                LoadForm("Settings");
            }
            catch (Exception ex)
            {
                HandleException.Process("Main:Setting_OnClick", ex);
            }
        }

        /// <summary>
        /// Error Start button 'OnClick' event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscriptionAttribute(@"Main.btnErrorStart.Click", typeof(UserInterface))]
        public void ErrorStart_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Both controls stay disabled while the codes are processed. StartTriggerError
                // catches its own exceptions, so they are enabled again even after a bad code.
                colControls[ERROR_CODE_TEXTBOX].UIEnabled = false;
                colControls[ERROR_START_BUTTON].UIEnabled = false;

                m_txtErrorCode = (UITextBox)colControls[ERROR_CODE_TEXTBOX];

                // Trimming stops leading or trailing spaces from producing empty codes in the
                // space split. Two spaces in a row inside the text still give an empty code, which
                // shows the format warning.
                StartTriggerError(m_txtErrorCode.Text.Trim());

                colControls[ERROR_CODE_TEXTBOX].UIEnabled = true;
                colControls[ERROR_START_BUTTON].UIEnabled = true;
            }
            catch (Exception ex)
            {
                HandleException.Process("Main:ErrorStart_OnClick", ex);
            }
        }

        /// <summary>
        /// Error Stop button 'OnClick' event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscriptionAttribute(@"Main.btnErrorStop.Click", typeof(UserInterface))]
        public void ErrorStop_OnClick(object sender, EventArgs e)
        {
            try
            {
                colControls[ERROR_CODE_TEXTBOX].UIEnabled = false;
                colControls[ERROR_STOP_BUTTON].UIEnabled = false;

                m_txtErrorCode = (UITextBox)colControls[ERROR_CODE_TEXTBOX];

                // Here the same text box holds module IDs, for example "04 26", not full error
                // codes.
                StopTriggerError(m_txtErrorCode.Text.Trim());

                colControls[ERROR_CODE_TEXTBOX].UIEnabled = true;
                colControls[ERROR_STOP_BUTTON].UIEnabled = true;
            }
            catch (Exception ex)
            {
                HandleException.Process("Main:ErrorStop_OnClick", ex);
            }
        }

        /// <summary>
        /// On Click Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscriptionAttribute(@"Main.CANUtility.Click", typeof(UserInterface))]
        public void CANUtility_OnClick(object sender, EventArgs e)
        {
            try
            {
                // The progress indicator is hidden before the CAN utility form loads, as for
                // Settings.
                StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);
                SlideContainer("PopupPanel", false);
                LoadForm("CanUtility");
            }
            catch (Exception ex)
            {
                HandleException.Process("Main:CANUtility_OnClick", ex);
            }
        }


        /// <summary>
        /// Called by the broker when the simulation mode setting changes; it shows or hides the
        /// three simulation controls to match.
        /// </summary>
        [EventSubscriptionAttribute(@"ErrorSimulationModeChanged", typeof(Publisher))]
        void ErrorSimulation_ModeChanged(object sender, EventArgs e)
        {
            if (AppSetting.ErrorSimulationMode)
                EnableErrorSimulationMode(true);
            else
                EnableErrorSimulationMode(false);
        }

        /// <summary>
        /// Called by the self-test with a module key. If StartTriggerError stored an IHC code under
        /// that key, the code is replayed as a live error report.
        /// </summary>
        [EventSubscriptionAttribute(@"SelfTest.SimulateIHCError", typeof(Publisher))]
        public void SimulateIHCError(object sender, EventArgs e)
        {
            try
            {
                string errCode = string.Empty;
                string moduleKey = string.Empty;

                // The cast throws for any other EventArgs type, and the catch below logs that.
                IHCErrorSimulationTriggerEvent tempArgs = (IHCErrorSimulationTriggerEvent)e;

                moduleKey = tempArgs.ModuleKey;

                DebugLogger.Instance.AddDebug("Main", "SimulateIHCError", string.Format("Trigger error simulation, event received - {0}.", moduleKey));

                // If no code is stored for the key, errCode stays empty and nothing is triggered.
                if (StaticControl.Instance.IhcErrorList.ContainsKey(moduleKey))
                    errCode = StaticControl.Instance.IhcErrorList[moduleKey];

                if (!string.IsNullOrEmpty(errCode))
                {
                    // The stored code ends in the IHC marker. Replacing it with "0" gives a
                    // numeric error ID, so StartTriggerError reports the code this time instead of
                    // storing it again; for example "04.01.IHC" becomes "04.01.0".
                    errCode = errCode.Replace("IHC", @"0");
                    DebugLogger.Instance.AddDebug("Main", "SimulateIHCError", string.Format("Trigger error simulation, error Code - {0}.", errCode));

                    StartTriggerError(errCode);
                }
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "Main.SimulateIHCError");
            }
        }
        #endregion

        #region Private Method(s)

        /// <summary>
        /// With hardware or the door bypassed, the door counts as locked. Otherwise the result of
        /// LockDoor(false) decides whether initialization goes on.
        /// </summary>
        private bool CheckInstrumentDoor()
        {
            if (AppSetting.IsByPassHardware || AppSetting.IsByPassDoor)
                return true;

            return StaticControl.Instance.LockDoor(false);
        }

        /// <summary>
        /// Disable panel based on container name
        /// </summary>
        /// <param name="containerName"></param>
        void EnableDisplayPanel(string containerName, bool show)
        {
            // A thin wrapper that passes the name and flag to ShowContainer.
            ShowContainer(containerName, show);
        }

        /// <summary>
        /// Show or hide the error simulation mode
        /// </summary>
        /// <param name="isEnable"></param>
        private void EnableErrorSimulationMode(bool isEnable)
        {
            // All three simulation controls are shown or hidden together.
            if (isEnable)
            {
                colControls[ERROR_CODE_TEXTBOX].UIVisible = true;
                colControls[ERROR_START_BUTTON].UIVisible = true;
                colControls[ERROR_STOP_BUTTON].UIVisible = true;
            }
            else
            {
                colControls[ERROR_CODE_TEXTBOX].UIVisible = false;
                colControls[ERROR_START_BUTTON].UIVisible = false;
                colControls[ERROR_STOP_BUTTON].UIVisible = false;
            }
        }
               

        /// <summary>
        /// Hardware bring-up shared by boot-up (no chiller, no new run) and Run Protocol (chiller
        /// and new run). The steps run in order: door lock, hardware initialization, cumulative
        /// motor-count tracking, health check, optional chiller, XY limit check, then optionally a
        /// new run created on the UI thread. Any failing step returns early, and the finally block
        /// unlocks the door, releases ComponentLock and clears the running flag.
        /// </summary>
        private void InitHardwareThread(bool isTurnOnChiller, bool isCreateNewRun, bool bootUpFirstInit)
        {
            // The button is only a UI-thread-owned control used for the Invoke call that creates
            // the new run.
            UIButton btnRunProtocol = (UIButton)colControls["RunProtocol"];

            // A second run while one is in progress returns here, before the flag, lock or door
            // are touched.
            if (m_runningHardwareInitThread)
                return;

            m_runningHardwareInitThread = true;
            ComponentLock = true;
            Application.DoEvents();

            try
            {
                if (!AppSetting.IsByPassHardware)
                {
                    // Before the first health check, when auto-verify on IHC is enabled and
                    // self-test is not bypassed in debug mode, the user is shown the
                    // remove-labware message.
                    if (!DebugMode.Instance.isBypassSelftest && CoreIntergration.Instance.AutoTeachSettings.RunAutoVerifyOnIHC
                        && StaticControl.Instance.IsFirstRunIHC)
                    {
                        StaticControl.Instance.ShowRemoveLabwareMessage();
                    }

                    // The reboot marker file is written before hardware is touched and deleted on
                    // every exit from this branch. A power loss partway through leaves it for
                    // CheckIfUnplannedRebootFileExists to report at the next start-up.
                    CoreIntergration.Instance.CreateUnplannedRebootFile("IHC");
                    StaticControl.Instance.ShowProgressDialog();

                    bool success = CheckInstrumentDoor();
                    if (!success)
                    {
                        CoreIntergration.Instance.DeleteUnplannedRebootFile();
                        return;
                    }

                    success = StaticControl.Instance.HardwareInitialization(true);
                    if (!success)
                    {
                        CoreIntergration.Instance.DeleteUnplannedRebootFile();
                        return;
                    }

                    // Motor rotation counting switches to cumulative mode for initialization.
                    // IsInstrumentHealthCheckPass sets incremental mode after the check.
                    success = StaticControl.Instance.SetMotorRotationCountTracking(MotorRotationCountOption.CumulativeMode, true);

                    if (!success)
                    {
                        CoreIntergration.Instance.DeleteUnplannedRebootFile();
                        return;
                    }

                    // OK goes on toward the chiller. Ignore and every other result end the
                    // sequence; Ignore also adds a warning when Run Protocol started the thread.
                    DialogResult resultIHC = IsInstrumentHealthCheckPass();

                    // The marker is deleted only after the health check, so a reboot while the
                    // check dialog is open is still reported.
                    CoreIntergration.Instance.DeleteUnplannedRebootFile();
                    
                    if (resultIHC == DialogResult.OK)
                    {
                        if (isTurnOnChiller)
                        {
                            ComponentLock = true;
                            DebugLogger.Instance.AddDebug("Main", "InitHardwareThread", "Turn on chiller");
                            success = CoreIntergration.Instance.TurnOnChiller();

                            if (!success)
                            {
                                InvokeShowMessageBox("Failed to turn on chiller.", MessageBoxCaption.Error);
                                // Returning here skips the XY check and the new run; the finally
                                // block still unlocks the door and the UI.
                                return;
                            }
                        }

                        
                    }
                    else if (resultIHC == DialogResult.Ignore)
                    {
                        if (onRunProtocolClick)
                        {
                            InvokeShowMessageBox("Unable to run protocols due to instrument error.", MessageBoxCaption.Warning);
                            onRunProtocolClick = false;
                        }
                        return;
                    }
                    else
                    {
                        return;
                    }
                }

                // This step also runs when hardware is bypassed, so the XY limit check applies in
                // every mode.
                StaticControl.Instance.ShowProgressDialog("Checking X and Y positioning...");

                //If auto verify found that some teach points are not within gantry range
                if (!CoreIntergration.Instance.CheckXYLimit())
                {
                    // Teach points outside gantry range block new runs until auto teaching is run
                    // from Settings.
                    InvokeShowMessageBox("Some positioning points are out of gantry range. Go to the Settings screen and initiate Auto Teaching.", MessageBoxCaption.Error);
                    return;
                }
               
                    
                

                StaticControl.Instance.CloseProgressDialog();

                if (isCreateNewRun)
                {
                    // The door is unlocked before run setup starts. The finally block unlocks it
                    // as well, which covers the early returns.
                    StaticControl.Instance.UnLockDoor();
                    // createNewProtocol loads forms, so it is sent to the UI thread.
                    // Control.Invoke waits for it to finish, so the finally block releases the
                    // lock only after setup has opened.
                    btnRunProtocol.Invoke(new Action(() =>
                        {
                            createNewProtocol();
                        }));
                }
            }
            catch (Exception ex)
            {
                // On an exception the marker file is deleted as well, so a software error is not
                // reported later as an unplanned reboot.
                CoreIntergration.Instance.DeleteUnplannedRebootFile();
                CoreIntergration.Instance.LogError(ex, "Main.InitHardwareThread");
            }
            finally
            {
                StaticControl.Instance.UnLockDoor();
                ComponentLock = false;
                m_runningHardwareInitThread = false;
            }
        }

        /// <summary>
        /// Shows a message box on the UI thread by invoking through the RunProtocol control, so
        /// worker threads can call it. Only the Error, Warning and Information captions produce a
        /// box; any other caption is written to the error log as a software error. Error boxes use
        /// the four-argument overload, while the other two pass two extra true flags.
        /// </summary>
        private void InvokeShowMessageBox(string message, string title)
        {
            UIButton btnRunProtocol = (UIButton)colControls["RunProtocol"];
            btnRunProtocol.Invoke(new Action(() =>
            {
                if (title == MessageBoxCaption.Error)
                    ShowMessageBox(message, MessageBoxCaption.Error, MessageBoxIcon.Hand, ButtonType.OK);
                else if (title == MessageBoxCaption.Warning)
                    ShowMessageBox(message, MessageBoxCaption.Warning, MessageBoxIcon.Exclamation, ButtonType.OK, true, true);
                else if (title == MessageBoxCaption.Information)
                    ShowMessageBox(message, MessageBoxCaption.Information, MessageBoxIcon.Asterisk, ButtonType.OK, true, true);
                else
                    ErrorLogger.Instance.AddError("1", "InvokeShowMessage", string.Format("Invalid title: {0}, message={1}", title, message), LogType.Software);
            }));
        }

        /// <summary>
        /// Returns OK at once when hardware or self-test is bypassed. Otherwise the
        /// InstrumentHealthCheck dialog is loaded on the UI thread with SelfTestState.Start.
        /// Because Control.Invoke blocks until the delegate returns, result holds the dialog's
        /// outcome by the time it is returned. Motor rotation tracking is then set to incremental
        /// mode whatever the outcome.
        /// </summary>
        public DialogResult IsInstrumentHealthCheckPass()
        {
            DialogResult result = DialogResult.None;

            if (AppSetting.IsByPassHardware || DebugMode.Instance.isBypassSelftest)
            {
                result = DialogResult.OK;
            }
            else
            {
                Action performIHC = () =>
                 {
                     LoggerManager.Instance.AddToDebugLogger("Start IHC");
                     result = LoadDialog("InstrumentHealthCheck", new object[] { SelfTestState.Start });
                     string debugMessage = string.Format("IHC status - {0}", result.ToString());
                     LoggerManager.Instance.AddToDebugLogger("Main", "IsInstrumentHealthCheckPass", debugMessage);
                 };

                colControls["RunProtocol"].Invoke(performIHC);
                StaticControl.Instance.SetMotorRotationCountTracking(MotorRotationCountOption.IncrementalMode, true);
            }

            return result;
        }

        private void createNewProtocol()
        {
            // The run data model is created first because the experiment tab is named from its
            // ExperimentName.
            CoreIntergration.Instance.CreateNewRunDataModel();
            StaticControl.Instance.ManageExperimentTab(CoreIntergration.Instance.RunDataModel.ExperimentName, true, TabState.Active, false);
            // The progress indicator form is loaded into its panel before the panel is shown, then
            // run setup opens at the EnterRunInfo step.
            LoadForm("SetupProgressIndicatorPanel", "SetupProgressIndicator");
            ShowContainer("SetupProgressIndicatorPanel", true);
            StaticControl.Instance.SetSetupProgressIndicatorVisibility(true);
            StaticControl.Instance.LoadRunSetupForm(RunSetupStep.EnterRunInfo);
            
                
        }

        /// <summary>
        /// Initialize Hardware on a background thread
        /// </summary>
        private void InitHardware()
        {
            // Boot-up path: no chiller, no new run, and bootUpFirstInit set. It runs on its own
            // thread so the form stays responsive.
            Thread thread = new Thread(() => InitHardwareThread(false, false, true));
            thread.Start();
        }

        /// <summary>
        /// Start error for trigger (calls method from CoreESE)
        /// </summary>
        /// <param name="errorCode">Error Code</param>
        private void StartTriggerError(string errorCode)
        {
            // Input holds one or more space-separated codes of the form module.bits.id. Module is
            // one hex byte; bits are one to four hex bytes joined by '-'; id is a decimal error ID
            // or the marker IHC. For example, "26.01-02.15" sends bytes 0x01 and 0x02 with ID 15
            // to the pipette controller (module 0x26 = 38). "26.01.IHC" instead stores the code
            // under "Pipette" for SimulateIHCError to replay.
            try
            {
                string[] strErrorCodes = errorCode.Split(new char[] { ' ' });
                string[] strErrorArray;
                byte moduleID;

                // These are declared outside the loop, so errorBytes and errorID carry over from
                // one code to the next until they are overwritten.
                List<string> strErrorList = new List<string>();
                List<byte> errorBytes = new List<byte>();
                ushort errorID = 0;


                foreach (string strErrorCode in strErrorCodes)
                {
                    // Anything other than exactly three dot-separated parts shows the format
                    // warning, and the loop moves on to the next code.
                    strErrorArray = strErrorCode.Split(new char[] { '.' });

                    if (strErrorArray.Length == 3)
                    {
                        // The module part is parsed as hex, so "0D" gives 13 (HSM). A non-hex or
                        // oversized value throws, which ends the whole call in the catch and skips
                        // any later codes.
                        moduleID = Convert.ToByte(strErrorArray[0], 16);

                        // A single value such as "01" takes the else branch; "01-02" splits into
                        // two entries.
                        if (strErrorArray[1].Contains("-"))
                        {
                            strErrorList = strErrorArray[1].Split(new char[] { '-' }).ToList();
                        }
                        else
                        {
                            strErrorList.Clear();
                            strErrorList.Add(strErrorArray[1]);
                        }

                        if (strErrorList != null && strErrorList.Count > 0)
                        {
                            // More than four bit values are rejected with a warning and errorBytes
                            // is left as it was, which is empty for the first code, so nothing is
                            // reported for it.
                            if (strErrorList.Count > 4)
                            {
                                ShowMessageBox("Maximum allowable error bits are 4!", MessageBoxCaption.Warning, MessageBoxIcon.Exclamation, ButtonType.OK);
                            }
                            else
                            {
                                errorBytes.Clear();

                                foreach (string errString in strErrorList)
                                {
                                    // Each bit value is one hex byte; a value such as "1FF" throws
                                    // an overflow exception.
                                    errorBytes.Add(Convert.ToByte(errString, 16));
                                }
                            }
                        }

                        // The IHC marker leaves errorID unchanged. Any other id must be a decimal
                        // number from 0 to 65535, or Convert throws.
                        if (strErrorArray[2] != "IHC")
                            errorID = Convert.ToUInt16(strErrorArray[2]);

                        // Nothing is reported or stored unless at least one bit byte was parsed.
                        if (errorBytes.Count > 0)
                        {
                            // Module IDs are grouped by controller, as in GetAllModulesInfo: 4, 5
                            // and 7 gantry; 38 pipette; 2, 34 and 66 thermal cycler; 13, 14, 15
                            // and 47 HSM; 10 chiller; 3 barcode; 8 power/misc. Any other ID is
                            // ignored.
                            switch (moduleID)
                            {
                                case 4:
                                case 5:
                                case 7:
                                    // An IHC code is stored under the key that SimulateIHCError
                                    // later receives from the self-test, instead of being reported
                                    // now.
                                    if (strErrorArray[2] == "IHC")
                                        StaticControl.Instance.IhcErrorList.Add("Gantry", strErrorCode);
                                    else
                                        CoreIntergration.Instance.ModuleController.GantryXYZ.ErrorCodeReport(moduleID, errorBytes.ToArray(), errorID);
                                    break;
                                case 38:
                                    if (strErrorArray[2] == "IHC")
                                        StaticControl.Instance.IhcErrorList.Add("Pipette", strErrorCode);
                                    else
                                        CoreIntergration.Instance.ModuleController.Pipette.ErrorCodeReport(moduleID, errorBytes.ToArray(), errorID);
                                    break;
                                case 2:
                                case 34:
                                case 66:
                                    // PCR and HSM keys include the decimal module ID, so module
                                    // 0x22 is stored as "PCR-34".
                                    if (strErrorArray[2] == "IHC")
                                        StaticControl.Instance.IhcErrorList.Add(String.Format(@"PCR-{0}", moduleID), strErrorCode);
                                    else
                                        CoreIntergration.Instance.ModuleController.ThermalCycler.ErrorCodeReport(moduleID, errorBytes.ToArray(), errorID);
                                    break;
                                case 13:
                                case 14:
                                case 15:
                                case 47:
                                    if (strErrorArray[2] == "IHC")
                                        StaticControl.Instance.IhcErrorList.Add(String.Format(@"HSM-{0}", moduleID), strErrorCode);
                                    else
                                        CoreIntergration.Instance.ModuleController.HSM.ErrorCodeReport(moduleID, errorBytes.ToArray(), errorID);
                                    break;
                                case 10:
                                    if (strErrorArray[2] == "IHC")
                                        StaticControl.Instance.IhcErrorList.Add("Chiller", strErrorCode);
                                    else
                                        CoreIntergration.Instance.ModuleController.Chiller.ErrorCodeReport(moduleID, errorBytes.ToArray(), errorID);
                                    break;
                                case 3:
                                    if (strErrorArray[2] == "IHC")
                                        StaticControl.Instance.IhcErrorList.Add("Barcode", strErrorCode);
                                    else
                                        CoreIntergration.Instance.ModuleController.Barcode.ErrorCodeReport(moduleID, errorBytes.ToArray(), errorID);
                                    break;
                                // Module 8 has no IHC branch, so its codes are reported even when
                                // the id is IHC.
                                case 8:
                                    CoreIntergration.Instance.ModuleController.PowerMiscModule.ErrorCodeReport(moduleID, errorBytes.ToArray(), errorID);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // The loop continues after this warning, so valid codes in the same input
                        // are still processed.
                        ShowMessageBox("Please check error format!", MessageBoxCaption.Warning, MessageBoxIcon.Exclamation, ButtonType.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "Main.StartTriggerError");
            }
        }

        /// <summary>
        /// Stop error for trigger
        /// </summary>
        /// <param name="moduleID">Module ID</param>
        private void StopTriggerError(string moduleID)
        {
            // Takes space-separated hex module IDs of one or two digits; for example, "04 26"
            // resets modules 4 and 38. IDs are reset in turn. The first invalid entry shows a
            // warning and stops the loop, and resets already made stay in place. All logged errors
            // and stored IHC codes are cleared only when every entry was valid. An empty input
            // splits into one empty entry and gets the warning.
            try
            {
                bool success = false;
                byte bytModuleID = 0;

                // Split string based on space
                string[] strModuleIDs = moduleID.Split(new char[] { ' ' });

                foreach (string strModuleID in strModuleIDs)
                {
                    if (strModuleID.Trim().Length > 0 && strModuleID.Trim().Length <= 2)
                    {
                        // Convert module ID to decimal
                        bytModuleID = Convert.ToByte(strModuleID, 16);

                        // Reset Module Error
                        CoreIntergration.Instance.ResetModuleError(bytModuleID);
                        success = true;
                    }
                    else
                    {
                        ShowMessageBox("Please check moduleID format!", MessageBoxCaption.Warning, MessageBoxIcon.Exclamation, ButtonType.OK);
                        success = false;
                        break;
                    }
                }

                // Clearing IhcErrorList removes stored codes, so the next health check replays
                // none.
                if (success)
                {
                    ErrorLogger.Instance.ClearAllErrors();
                    StaticControl.Instance.IhcErrorList.Clear();
                }
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "Main.StopTriggerError");
            }
        }


        private bool VerifySettingsFile()
        {
            // Rebuilds the storage layout at start-up. Each missing folder is created, and each
            // missing settings file is copied from the Settings folder under the application path,
            // or, for AutoTeachSettings and UserPreference, from their default paths. Existing
            // files are left untouched because each copy runs only when the target is absent. Any
            // failure, such as a missing source template, is reported and returns false, which
            // Initialize treats as fatal.
            try
            {
                string sourcePath = string.Empty;
                string newPath = string.Empty;
                string applicationStorageRootDir = PathCollection.CurrentAppPath;

                // verify Files folder
                if (!Directory.Exists(PathCollection.FilesPath))
                    Directory.CreateDirectory(PathCollection.FilesPath);

                // verify system_info.txt file
                if (!File.Exists(PathCollection.SystemInfoFileFullPath))
                {
                    // The template path is built with forward slashes after CurrentAppPath;
                    // Windows file APIs accept both separators.
                    newPath = string.Format(@"{0}/Settings/system_info.txt", applicationStorageRootDir);
                    File.Copy(newPath, PathCollection.SystemInfoFileFullPath);
                }

                // verify ControlSettings.xml file
                if (!File.Exists(PathCollection.ControlSettingsFileFullPath))
                {
                    newPath = string.Format(@"{0}/Settings/ControlSettings.xml", applicationStorageRootDir);
                    File.Copy(newPath, PathCollection.ControlSettingsFileFullPath);
                }

                // verify Protocol folder
                if (!Directory.Exists(PathCollection.ProtocolFilesPath))
                    Directory.CreateDirectory(PathCollection.ProtocolFilesPath);

                // verify SupportedProtocolsList.xml file
                if (!File.Exists(PathCollection.SupportedProtocolListFilePath))
                {
                    newPath = string.Format(@"{0}/Settings/SupportedProtocolsList.xml", applicationStorageRootDir);
                    File.Copy(newPath, PathCollection.SupportedProtocolListFilePath);
                }

                // verify Protocol/unzip folder
                if (!Directory.Exists(PathCollection.ProtocolUnzipPath))
                    Directory.CreateDirectory(PathCollection.ProtocolUnzipPath);

                // verify SoftwareUpdate folder
                if (!Directory.Exists(PathCollection.SoftwareUpdatePath))
                    Directory.CreateDirectory(PathCollection.SoftwareUpdatePath);

                // verify AppManifest.xml file
                if (!File.Exists(PathCollection.AppManifestFileFullPath))
                {
                    newPath = string.Format(@"{0}/Settings/AppManifest.xml", applicationStorageRootDir);
                    File.Copy(newPath, PathCollection.AppManifestFileFullPath);
                }

                // verify CanUtility.xml file
                if (!File.Exists(PathCollection.CanUtilityFileFullPath))
                {
                    newPath = string.Format(@"{0}/Settings/CanUtility.xml", applicationStorageRootDir);
                    File.Copy(newPath, PathCollection.CanUtilityFileFullPath);
                }

                // verify StorageSetting folder
                if (!Directory.Exists(PathCollection.StorageSettingFolderPath))
                    Directory.CreateDirectory(PathCollection.StorageSettingFolderPath);

                // verify Calibration.xml file
                if (!File.Exists(PathCollection.CalibrationFileFullPath))
                {
                    newPath = string.Format(@"{0}/Settings/Calibration.xml", applicationStorageRootDir);
                    File.Copy(newPath, PathCollection.CalibrationFileFullPath);
                }

                // verify LiquidClass.xml file
                if (!File.Exists(PathCollection.CanLiquidClassFileFullPath))
                {
                    newPath = string.Format(@"{0}/Settings/LiquidClass.xml", applicationStorageRootDir);
                    File.Copy(newPath, PathCollection.CanLiquidClassFileFullPath);
                }

                // verify Temp folder
                if (!Directory.Exists(PathCollection.TempPath))
                    Directory.CreateDirectory(PathCollection.TempPath);

                // verify CanUtility.xml file
                if (!File.Exists(PathCollection.CanUtilityFileFullPath))
                {
                    newPath = string.Format(@"{0}/Settings/CanUtility.xml", applicationStorageRootDir);
                    File.Copy(newPath, PathCollection.CanUtilityFileFullPath);
                }

                // verify Diagnostic folder
                if (!Directory.Exists(PathCollection.RuntimeInfoLogPath))
                    Directory.CreateDirectory(PathCollection.RuntimeInfoLogPath);

                // verify PCRRuntime folder
                if (!Directory.Exists(PathCollection.PCRRuntimeInfoLogPath))
                    Directory.CreateDirectory(PathCollection.PCRRuntimeInfoLogPath);

                // verify HSMRuntimeInfoLog folder
                if (!Directory.Exists(PathCollection.HSMRuntimeInfoLogPath))
                    Directory.CreateDirectory(PathCollection.HSMRuntimeInfoLogPath);

                // verify ChillerRuntimeInfoLog folder
                if (!Directory.Exists(PathCollection.ChillerRuntimeInfoLogPath))
                    Directory.CreateDirectory(PathCollection.ChillerRuntimeInfoLogPath);

                // verify Diagnostic folder
                if (!Directory.Exists(PathCollection.DiagnosticPath))
                    Directory.CreateDirectory(PathCollection.DiagnosticPath);

                // verify IHCResults folder
                if (!Directory.Exists(PathCollection.IHCResultsPath))
                    Directory.CreateDirectory(PathCollection.IHCResultsPath);

                // verify DiagResults folder
                if (!Directory.Exists(PathCollection.DiagResultsPath))
                    Directory.CreateDirectory(PathCollection.DiagResultsPath);

                // verify Diag_Info.txt file
                if (!File.Exists(PathCollection.DiagnosticInfoFileFullPath))
                {
                    newPath = string.Format(@"{0}/Settings/Diag_Info.txt", applicationStorageRootDir);
                    File.Copy(newPath, PathCollection.DiagnosticInfoFileFullPath);
                }

                // verify RunData folder
                if (!Directory.Exists(PathCollection.RunDataFullPath))
                    Directory.CreateDirectory(PathCollection.RunDataFullPath);

                // verify AutoTeachReport folder
                if (!Directory.Exists(PathCollection.AutoTeachReportPath))
                    Directory.CreateDirectory(PathCollection.AutoTeachReportPath);

                // verify AutoTeachSettings.xml file
                if (!File.Exists(PathCollection.AutoTeachSettingsXmlFullPath))
                {
                    // Unlike the others, this template comes from its own default path, not from
                    // the Settings folder.
                    File.Copy(PathCollection.DefaultAutoTeachSettingsXmlFullPath, PathCollection.AutoTeachSettingsXmlFullPath);
                }

                // verify AutoTeachInfo.xml file
                if (!File.Exists(PathCollection.AutoTeachInfoXmlFullPath))
                {
                    newPath = string.Format(@"{0}/Settings/AutoTeachInfo.xml", applicationStorageRootDir);
                    File.Copy(newPath, PathCollection.AutoTeachInfoXmlFullPath);
                }

                // verify UserPreference.xml file
                if (!File.Exists(PathCollection.UserPreferenceStoragePath))
                {
                    // The user preference file is copied from its application-side path to
                    // storage.
                    File.Copy(PathCollection.UserPreferenceAppPath, PathCollection.UserPreferenceStoragePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The first failing step stops all later ones, so some folders or files may not
                // exist when this returns false.
                HandleException.Process(@"Fail to verify setting files", ex);
                return false;
            }
        }
        
        
        #region GetAllModulesInfo

        /// <summary>
        /// Get All Modules Info
        /// </summary>
        private string GetAllModulesInfo()
        {
            // Builds one line per module in the form "Name| FW:x HW:n", querying each controller
            // for its firmware and hardware versions and its error report, and logs reported
            // errors through SetModuleErrorStatus. On any exception the lines built so far are
            // returned, so the event log can hold a partial list.
            string firmwareversion = string.Empty;
            StringBuilder allModulesInfo = new StringBuilder();
            try
            {
                byte[] hwVersion;
                ErrorCodeReportData moduleErrorData;
                // Display names mapped to the same module IDs that StartTriggerError switches on.
                Dictionary<string, byte> modulesIDsDictionary = new Dictionary<string, byte>();
                modulesIDsDictionary.Add("Gantry_X", 4);
                modulesIDsDictionary.Add("Gantry_Y", 5);
                modulesIDsDictionary.Add("Gantry_Z", 7);
                modulesIDsDictionary.Add("Pipette", 38);
                modulesIDsDictionary.Add("PCR", 2);
                modulesIDsDictionary.Add("PCR_HOTTOP_X", 34);
                modulesIDsDictionary.Add("PCR_HOTTOP_Z", 66);
                modulesIDsDictionary.Add("HEATER", 13);
                modulesIDsDictionary.Add("SHAKER", 14);
                modulesIDsDictionary.Add("MAGNET_X", 47);
                modulesIDsDictionary.Add("MAGNET_Z", 15);
                modulesIDsDictionary.Add("CHILLER", 10);
                modulesIDsDictionary.Add("BARCODE", 3);
                modulesIDsDictionary.Add("POWER_MISC", 8);

                // The leading blank line starts the list on its own line in the event log entry.
                allModulesInfo.AppendLine("");
                foreach (KeyValuePair<string, byte> module in modulesIDsDictionary)
                {
                    firmwareversion = CoreIntergration.Instance.GetFirmwareVersion(module.Value);

                    switch (module.Value)
                    {
                        case 4:
                        case 5:
                        case 7:
                            hwVersion = CoreIntergration.Instance.ModuleController.GantryXYZ.GetHardwareVersion(module.Value);
                            moduleErrorData = CoreIntergration.Instance.ModuleController.GantryXYZ.GetErrorCodeReportCode(module.Value);
                            break;
                        case 38:
                            hwVersion = CoreIntergration.Instance.ModuleController.Pipette.GetHardwareVersion(38);
                            moduleErrorData = CoreIntergration.Instance.ModuleController.Pipette.GetErrorCodeReportCode(module.Value);
                            break;
                        case 3:
                            hwVersion = CoreIntergration.Instance.ModuleController.Barcode.GetHardwareVersion(3);
                            moduleErrorData = CoreIntergration.Instance.ModuleController.Barcode.GetErrorCodeReportCode(module.Value);
                            break;
                        case 10:
                            hwVersion = CoreIntergration.Instance.ModuleController.Chiller.GetHardwareVersion(10);
                            moduleErrorData = CoreIntergration.Instance.ModuleController.Chiller.GetErrorCodeReportCode(module.Value);
                            break;
                        case 13:
                        case 14:
                        case 15:
                        case 47:
                            hwVersion = CoreIntergration.Instance.ModuleController.HSM.GetHardwareVersion(module.Value);
                            moduleErrorData = CoreIntergration.Instance.ModuleController.HSM.GetErrorCodeReportCode(module.Value);
                            break;
                        case 2:
                        case 34:
                        case 66:
                            hwVersion = CoreIntergration.Instance.ModuleController.ThermalCycler.GetHardwareVersion(module.Value);
                            moduleErrorData = CoreIntergration.Instance.ModuleController.ThermalCycler.GetErrorCodeReportCode(module.Value);
                            break;
                        case 8:
                            hwVersion = CoreIntergration.Instance.ModuleController.PowerMiscModule.GetHardwareVersion(8);
                            moduleErrorData = CoreIntergration.Instance.ModuleController.PowerMiscModule.GetErrorCodeReportCode(module.Value);
                            break;
                        // Every ID in the table has a case, so this is reached only if the table
                        // and the switch stop matching.
                        default:
                            throw new Exception(
                                "Module device ID not supported.");
                    }

                    // HW is the first four bytes of the hardware version read as an Int32 in the
                    // machine's byte order; bytes 01 00 00 00 give 1 on a little-endian machine.
                    // An array shorter than four bytes throws and ends the listing.
                    allModulesInfo.AppendLine(string.Format("{0}| FW:{1} HW:{2}", module.Key, firmwareversion, BitConverter.ToInt32(hwVersion, 0)));

                    // Errors each module reports are logged while its version is read.
                    this.SetModuleErrorStatus(moduleErrorData);
                    firmwareversion = string.Empty;
                    hwVersion = null;
                    moduleErrorData = null;
                }
                return allModulesInfo.ToString();
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "Main.GetAllModulesInfo");
                return allModulesInfo.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Called to set Module Error Status according to ErrorData returned
        /// </summary>
        /// <param name="errorData">ErrorData</param>
        private void SetModuleErrorStatus(ErrorCodeReportData errorData)
        {
            // Adds each error the module reported to the error log as a hardware error. A null
            // report, a null list or an empty list adds nothing.
            try
            {
                if (errorData != null && errorData.ErrorHandlingData != null && errorData.ErrorHandlingData.Count > 0)
                {
                    foreach (var errorHandlingData in errorData.ErrorHandlingData)
                    {
                        ErrorLogger.Instance.AddError(errorHandlingData.UniqueErrorCode, errorHandlingData.OriginModuleName, errorHandlingData.EndUserErrorText, LogType.Hardware);
                    }

                }
            }
            catch (Exception ex)
            {
                HandleException.Process(String.Format("{0}:{1}", "Main:SetModuleErrorStatus()", ex.Message));
            }
        }

        /// <summary>
        /// Warn about an operation interrupted by an unplanned reboot and delete the reboot file
        /// </summary>
        private void CheckIfUnplannedRebootFileExists()
        {
            // Reads only the first line of the reboot file and keeps the text after its first
            // colon as the operation name; with no colon, IndexOf returns -1 and the whole line is
            // kept. For example, "Operation: IHC" gives "IHC failed to complete due to unplanned
            // reboot." The finally block deletes the file in every case, so a given file is
            // reported at most once.
            try
            {
                if (File.Exists(PathCollection.UnplannedRebootFilePath))
                {
                    string operation = null;
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(PathCollection.UnplannedRebootFilePath))
                    {
                        operation = sr.ReadLine();
                    }
                    if (!string.IsNullOrEmpty(operation))
                    {
                        operation = operation.Substring(operation.IndexOf(@":") + 1);
                        operation = String.Format("{0} failed to complete due to unplanned reboot.", operation.Trim());

                        //ShowMessageBox would not work if it was called too early
                        //Code works if its called from main thread, so calling it
                        //from main thread to show the message box.
                        InvokeShowMessageBox(operation, MessageBoxCaption.Warning);

                        // The lock is released so the user can dismiss the warning and carry on.
                        ComponentLock = false;
                    }
                    else
                    {
                        // An empty first line is logged as a software error instead of being
                        // shown.
                        ErrorLogger.Instance.AddError("Main", "CheckIfUnplannedRebootFileExists",
                        "string.IsNullOrEmpty(currentOperation)", LogType.Software);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("Main - CheckIfUnplannedRebootFileExists - {0}", ex.Message));
            }
            finally
            {
                // Deleted even when reading fails, so a damaged file does not block later
                // start-ups.
                CoreIntergration.Instance.DeleteUnplannedRebootFile();
            }

        }

        private void GetInstrumentStatus()
        {
            // Runs on its own thread from Initialize and logs software, touchscreen, module and
            // device versions as guest events. Module queries are skipped when hardware is
            // bypassed.
            EventLogger.Instance.AddEvent("Guest", "0", "Touchscreen Firmware Version", GenesisSettings.Info.SoftwareVersion);
            EventLogger.Instance.AddEvent("Guest", "0", "Touchscreen Hardware Version",
                ExternalRTCManager.IsTSHardwareVersionValid ? ExternalRTCManager.TSHardwareVersion.ToString() : "Unknown");

            if (!AppSetting.IsByPassHardware)
                EventLogger.Instance.AddEvent("Guest", "0", "Modules Firmware and Hardware Version:", GetAllModulesInfo());

            EventLogger.Instance.AddEvent("Guest", "0", "Instrument Device Version", CoreIntergration.Instance.InstrumentDeviceVersion.ToString());

            // The time is captured before SystemDateTime.Reset runs and then written to the
            // external real-time clock, but only when the current year is past the threshold
            // checked here.
            DateTime currentDateTime = DateTime.Now;

            if (currentDateTime.Year > 2020)
            {
                SystemDateTime.Reset();
                CoreIntergration.Instance.SetExternalRTC(currentDateTime);
            }
        }

        private void Initialize()
        {
            // Start-up sequence on a worker thread. It publishes DisableLoginButton, checks files,
            // loads the error library and initializes the core; then it updates status, starts
            // GetInstrumentStatus, shows the CAN utility icon, warns about a reset clock and
            // reports any unplanned reboot. The first three checks are fatal: they disable login,
            // show an error and stop. The progress dialog is closed in finally on every path.
            Action toggleCANUtility = null;

            try
            {
                StaticControl.Instance.ShowProgressDialog();

                // Published before any check can fail, because ErrorHandlingForInitiliaze raises
                // this event.
                CEventBroker.getInstance().AddPublication("Login.DisableLoginButton", this, ref DisableLoginButton, HandlerRestriction.None);

                //verify setting file exist or not
                if (!VerifySettingsFile())
                {
                    ErrorHandlingForInitiliaze(string.Format("Instrument is unable to verify settings file.\n{0}", WAIT_10_S_REBOOT), true, MessageBoxCaption.Error);
                    return;
                }

                //verify ESE Error library file exist or not
                if (!CoreIntergration.Instance.InitErrorLibrary())
                {
                    ErrorHandlingForInitiliaze("Instrument is unable to locate the error library. \nSystem Reboot is required. \nIf the problem persists, contact Technical Support.", true, MessageBoxCaption.Error);
                    return;
                }

                //initialize core functionality
                string initializeStatus = string.Empty;

                // The core returns a status text. Failure with a text is fatal; failure with an
                // empty text continues. Success with a text shows it as a warning and reopens the
                // progress dialog, because ErrorHandlingForInitiliaze closed it.
                if (!CoreIntergration.Instance.Initialize(out initializeStatus))
                {
                    if (!String.IsNullOrEmpty(initializeStatus))
                    {
                        ErrorHandlingForInitiliaze(string.Format("{0}\n{1}", initializeStatus, WAIT_10_S_REBOOT), true, MessageBoxCaption.Error);
                        return;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(initializeStatus))
                    {
                        ErrorHandlingForInitiliaze(initializeStatus, false, MessageBoxCaption.Warning);
                        StaticControl.Instance.ShowProgressDialog();
                    }
                }
                // Init toolbar icon
                StaticControl.Instance.UpdateStatus();

                // Version logging runs on a separate thread so module queries don't hold up the
                // remaining steps.
                Thread updateStatusThread = new Thread(new ThreadStart(GetInstrumentStatus));
                updateStatusThread.Start();
                //Show CAN Utility Icon
                if (AppSetting.IsEnableCANUtility)
                {
                    // The icon is shown on the UI thread because this method runs on a worker
                    // thread.
                    toggleCANUtility = new Action(() =>
                    {
                        colControls["CANUtility"].UIVisible = true;
                    });

                    colControls["CANUtility"].Invoke(toggleCANUtility);
                }
                // A clock showing this exact reset date triggers a warning to contact support.
                if (DateTime.Now.Year == 2006 && DateTime.Now.Month == 1 && DateTime.Now.Day == 1)
                {
                    InvokeShowMessageBox("Incorrect date reset. Contact Technical Support if the problem persists.", MessageBoxCaption.Warning);
                    ComponentLock = false;
                }
                // This runs last, so its warning appears after any other start-up message.
                CheckIfUnplannedRebootFileExists();
            }
            catch (Exception ex)
            {
                // Any unexpected exception is treated as fatal, like the failed checks above.
                ErrorHandlingForInitiliaze(string.Format("Fail to initialize.\n{0}", WAIT_10_S_REBOOT), true, MessageBoxCaption.Error);

                HandleException.Process("Main.Initialize", ex);
            }
            finally
            {
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        private void ErrorHandlingForInitiliaze(string message, bool disableLoginButton, string caption)
        {
            // When asked, raises DisableLoginButton with null EventArgs so subscribers can disable
            // login. It then closes the progress dialog, shows the message on the UI thread and
            // releases the UI lock, in that order.
            if (disableLoginButton == true)
                DisableLoginButton(this, null);

            StaticControl.Instance.CloseProgressDialog();

            InvokeShowMessageBox(message, caption);
            ComponentLock = false;
        }


        #endregion

        #endregion
    }
}
