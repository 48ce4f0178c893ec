/*
 * Runs the dashboard bar of the instrument UI. On load it stores key controls in the StaticControl
 * singleton, starts CAN reception and the remote engine, and registers its events with
 * CEventBroker under string topic names. Broker subscriptions send UI clicks (experiment tab,
 * close tab, error trigger button) and logged errors to handlers that change tab state, load forms
 * and raise InstrumentStatusChanged. AppRemoteEvent dispatches remote commands: it reads a split
 * command array, picks a category at index 3 and a subcommand at index 4, calls into
 * CoreIntergration, AppSetting and helpers, and sends the resulting reply string through
 * RemoteAccessLoader.remote. The error-simulation controls are fetched in OnLoad, so OnLoad must
 * run before the trigger button, the error-simulation setting or OnDataFromPreviousForm use them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.DateAndTime;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Remote;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.UI;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.CoreForm;

using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILabel;
using Agilent.Instrumentation.Framework.UI.UIProgressBar;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.RemoteInterface;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Comm.Connection;

using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Bluejay.RunSetup;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.UI.UIMainLayer;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using Agilent.Instrumentation.Framework.Comm;
using Process = System.Diagnostics.Process;

namespace Agilent.Instrumentation.Framework.Bluejay.Bar
{
    /// <summary>
    /// Dashboard application bar built on AppBase. colControls, Form, LoadForm, ShowContainer,
    /// ShowMessageBox and ComponentLock come from the base class. Its handlers are bound by the
    /// event broker through EventSubscriptionAttribute topics rather than by direct wiring.
    /// </summary>
    internal class DashboardBar : AppBase
    {
        #region Global Variable

        /// <summary>
        /// Holds the show flag from the most recent container slide or scroll notification; the
        /// three container hooks below overwrite it.
        /// </summary>
        private bool m_ContainerShow = false;

        /// <summary>
        /// Passed as the StateFlags argument of SetSystemPowerState by the INSTRUMENT:SOFTREBOOT
        /// remote command.
        /// </summary>
        private const int POWER_STATE_RESET = 0x800000;
        /// <summary>
        /// The FTP and FILEMANAGEMENT:CHANGEXMLVALUE remote commands compare this and FTP_PASSWORD
        /// against command fields 5 and 6 before they do anything.
        /// </summary>
        private const string FTP_USERNAME = "FTP_USERNAME_PLACEHOLDER";
        private const string FTP_PASSWORD = "FTP_PASSWORD_PLACEHOLDER";
        
        /// <summary>
        /// Signature used to push a text, colour or gradient change to a named control; the string
        /// type selects which property UpdateComponent changes.
        /// </summary>
        public  delegate     void            delLoadUpdate(string strComponentName, string type, string Value);
        /// <summary>
        /// Bound to UpdateComponent in OnLoad; until then it is null.
        /// </summary>
        public  delLoadUpdate     myUpdate;
        #endregion        
        
        /// <summary>
        /// Platform invoke into coredll.dll; SetLastError lets the caller read the Win32 error code
        /// after a failed call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        /// <summary>
        /// Published to the broker as "Instrument.InstrumentStatusChanged" in OnLoad; this class
        /// raises it with Ready or Error values.
        /// </summary>
        public event EventHandler InstrumentStatusChanged;
        /// <summary>
        /// Published as "Instrument.InstrumentDoorStatusChanged"; only the INSTRUMENT:SIMULATEDOOR
        /// remote command raises it here.
        /// </summary>
        public EventHandler InstrumentDoorStatusChanged;

        /// <summary>
        /// Raised when remote SETTING:ERRORSIMULATIONMODE switches the mode, carrying the new
        /// true/false value.
        /// </summary>
        public event EventHandler ErrorSimulationModeChanged;
        /// <summary>
        /// Raised by the PROTOCOLS:DOUBLECLICKS remote command, which checks for null first.
        /// </summary>
        public event EventHandler ProtocolsUpdateDoubleClick;
        /// <summary>
        /// Carries on/off and a firmware path to the Firmware Update page; SwitchFirmwareUpdateMode
        /// reports "Failed." when nothing is attached.
        /// </summary>
        public event EventHandler FirmwareUpdateRemoteControlHandler;

        #region Form Events
        /// <summary>
        /// The control keys used here must exist in colControls, or the indexer or the casts fail
        /// before base.OnLoad runs. The StaticControl fields set here are what other screens use to
        /// reach the status layer, experiment tab and close button.
        /// </summary>
        public override void OnLoad()
        {
            StaticControl.Instance.mInstrumentStatus = (UILayer)colControls["instrumentStatus"];
            StaticControl.Instance.mExperimentTab = (UILayer)colControls["ExperimentTab"];
            StaticControl.Instance.DashboardBar = (UIMainLayer)Form;
            StaticControl.Instance.mBtnCloseTab = (UIButton)colControls["CloseTabButton"];
            // Makes myUpdate usable by callers that only hold the delegate.
            myUpdate = new DashboardBar.delLoadUpdate(UpdateComponent);

            //Initialize CAN
            ConnectionBase connection = ConnectionLoader.Connection["CANBus"];
            // Starts receiving on the connection registered as "CANBus" in ConnectionLoader; the
            // argument is passed as given.
            connection.Protocol.Receiver.StartReceive(258);      

            //Check the Hard Disk exsited
            if (Directory.Exists(FTP.HD_DIR) == false)
                HandleException.Process("Init: Failed to access \\Hard Disk\\");
            // The remote engine delivers ApplicationEvent.RemoteControl commands to
            // AppRemoteEvent, and that method replies through RemoteAccessLoader.remote.
            RemoteAccessLoader remoteLoader = RemoteAccessLoader.getInstance();
            remoteLoader.StartRemoteEngine();

             #region Add Broker Publications
            // Each publication is added only while its delegate is still null, so a second OnLoad
            // does not register the same topic again if handlers are already attached.
            if (InstrumentStatusChanged == null)
                CEventBroker.getInstance().AddPublication("Instrument.InstrumentStatusChanged", this, ref InstrumentStatusChanged, HandlerRestriction.Any);

            if (ErrorSimulationModeChanged == null)
                CEventBroker.getInstance().AddPublication("ErrorSimulationModeChanged", this, ref ErrorSimulationModeChanged, HandlerRestriction.Any);

            if (ProtocolsUpdateDoubleClick == null)
                CEventBroker.getInstance().AddPublication("DashboardBar.DoubleClickScrollTableMethod", this, ref ProtocolsUpdateDoubleClick, HandlerRestriction.Any);

            if (FirmwareUpdateRemoteControlHandler == null)
                CEventBroker.getInstance().AddPublication("FirmwareUpdate.RemoteControl", this, ref FirmwareUpdateRemoteControlHandler, HandlerRestriction.Any);

            if (InstrumentDoorStatusChanged == null)
                CEventBroker.getInstance().AddPublication("Instrument.InstrumentDoorStatusChanged", this, ref InstrumentDoorStatusChanged, HandlerRestriction.Any);

            #endregion
            // The error-simulation panel, its text box and trigger button are cached here;
            // TriggerButton_OnClick, OnDataFromPreviousForm and the ERRORSIMULATIONMODE remote
            // setting dereference these fields.
            m_errorTextBox = (UITextBox)colControls["ErrorTextBox"];
            m_triggerButton = (UIButton)colControls["TriggerButton"];
            m_errorPanel = (UILayer)colControls["ErrorPanel"];
            base.OnLoad();
        }

        /// <summary>
        /// Any open popup panel is hidden before the container starts sliding, so it does not stay
        /// over content that is moving.
        /// </summary>
        public override void OnContainerBeginSlide(bool show)
        {
            if (StaticControl.Instance.Popped)
                StaticControl.Instance.HidePopupPanel();
            m_ContainerShow = show;
            base.OnContainerBeginSlide(show);
        }

        /// <summary>
        /// Same popup handling as the slide hook, applied when a container scroll begins.
        /// </summary>
        public override void OnContainerBeginScroll(bool show)
        {
            if (StaticControl.Instance.Popped)
                StaticControl.Instance.HidePopupPanel();
            m_ContainerShow = show;
            base.OnContainerBeginScroll(show);
        }

        /// <summary>
        /// Records the final show state when a scroll ends; the popup is left alone here because it
        /// was already hidden when the scroll began.
        /// </summary>
        public override void OnContainerEndScroll(bool show)
        {
            m_ContainerShow = show;
            base.OnContainerEndScroll(show);
        }

        /// <summary>
        /// Receive Data from Previous Form
        /// </summary>
        /// <param name="objParams"></param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // Closes the progress dialog that a navigation step may have left open before the
            // status is reset to Ready.
            StaticControl.Instance.CloseProgressDialog();
            // Raised without a null check, so a delegate must already be attached; OnLoad
            // registers this event with the broker.
            InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.Ready));
            // The error-simulation panel follows the persisted ErrorSimulationMode setting each
            // time data arrives from the previous form.
            m_errorPanel.UIVisible = AppSetting.ErrorSimulationMode;
            base.OnDataFromPreviousForm(objParams);
        }

        #endregion
        #region Event-Related Methods

        /// <summary>
        /// Triggered by the error logger whenever an error is logged. The instrument status becomes
        /// Error while ErrorCount is above zero and returns to Ready once the count is back at
        /// zero.
        /// </summary>
        [EventSubscriptionAttribute("ErrorLogger.Error.Occured", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void ErrorOccured_Event(object sender, EventArgs e)
        {
            if (ErrorLogger.Instance.ErrorCount == 0)
            {
                InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.Ready));
            }
            else
            {
                InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.Error));
            }
        }

        /// <summary>
        /// Bound to two topics, so opening the experiment tab from code and clicking it behave the
        /// same way. Nothing happens unless the tab is Inactive, which stops repeated clicks from
        /// reloading the setup form.
        /// </summary>
        [EventSubscriptionAttribute("OpenExperimentTab", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        [EventSubscriptionAttribute("DashboardBar.ExperimentTab.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void ExperimentTab_Click(object sender, EventArgs e)
        {
            // Only the Inactive state is handled; Active, Invisible or any other state makes the
            // click a no-op.
            if (StaticControl.Instance.ExperimentTabState == TabState.Inactive)
            {
                StaticControl.Instance.ExperimentTabState = TabState.Active;

                // If currently visible page is Run Data Explorer page, just show the experiment tab and go back to Run Data Explorer
                if (StaticControl.Instance.isRunDataTab)
                {
                    ShowContainer("RunDataCategoriesPanel", true);
                }
                else
                {
                    // Outside run data, the setup progress indicator is shown and the form for the
                    // remembered CurrentRunSetupStep is loaded, so the user resumes at the same
                    // setup step.
                    StaticControl.Instance.SetSetupProgressIndicatorVisibility(true, false);
                    StaticControl.Instance.LoadRunSetupForm(StaticControl.Instance.CurrentRunSetupStep);
                }
            }
        }

        /// <summary>
        /// Closes the run or experiment tab after a series of guards. On the run data tab the tab
        /// is dropped and the user returns to the explorer. A running run, a running labware
        /// verification and a pending sample collection each block the close with a warning. An
        /// unsaved run in setup asks for confirmation before anything is discarded. Any exception
        /// is logged and the progress dialog is closed.
        /// </summary>
        [EventSubscriptionAttribute("DashboardBar.CloseTabButton.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void CloseTabButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The progress dialog opens before any check; the run data branch and the catch
                // block close it again.
                StaticControl.Instance.ShowProgressDialog();

                // if currently the apps bar is showing run data, just close the tab and display the Main Page
                if (StaticControl.Instance.isRunDataTab)
                {
                    // Go back to Run Data Tab and then load Main Page if on Experiment tab from Run Data Explorer page
                    if (StaticControl.Instance.ExperimentTabState == TabState.Active)
                    {
                        // From an experiment tab opened over run data, the run data categories
                        // container is hidden and the main panel goes back to the RunDataExplorer
                        // form before the tab is removed.
                        ShowContainer("RunDataCategoriesPanel", false);
                        LoadForm("MainPanel", "RunDataExplorer");
                    }
                    // Close the Experiment Bar Tab and return to main page
                    StaticControl.Instance.ManageExperimentTab(string.Empty, false, TabState.Invisible, false);
                    StaticControl.Instance.CloseProgressDialog();
                    return;
                }

                // The Run tab does not close until a run is complete.
                if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Running)
                {
                    ShowMessageBox("The Run tab must remain open until the run is complete.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Ok_Only, true, true);
                    // ComponentLock is cleared on each early exit after a warning box; the same
                    // pattern follows every warning in this class.
                    ComponentLock = false;
                    return;
                }
                // The Run tab does not close until a Labware Verification is complete.
                if (StaticControl.Instance.CurrentRunSetupStep == RunSetupStep.VerifyLabware_Running)
                {
                    ShowMessageBox("The Run tab must remain open until labware verification is complete.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Ok_Only, true, true);
                    ComponentLock = false;
                    return;
                }
                // The Run tab does not close while collect sample met after run is complete.
                if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.ReadyForCollectSample)
                {
                    ShowMessageBox("The Run tab must remain open until libraries are collected.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Ok_Only, true, true);
                    ComponentLock = false;
                    return;
                }

                // The instrument is setting up a run.
                if (CoreIntergration.Instance.RunDataModel != null &&
            CoreIntergration.Instance.RunDataModel.IsDataSaved == false &&
            (StaticControl.Instance.ExperimentTabState == TabState.Inactive ||
             StaticControl.Instance.ExperimentTabState == TabState.Active))
                {
                    DialogResult answer = ShowMessageBox("You started setting up a run. Would you like to discard it?",
                        MessageBoxCaption.Question, MessageBoxIcon.Warning, ButtonType.Yes_No, true, true);

                    ComponentLock = false;

                    // Answering No keeps everything as it is and returns without touching the tab.
                    if (answer == DialogResult.No)
                        return;

                    // Discard changes
                    StaticControl.Instance.ShowProgressDialog();

                    // With the tab Inactive, discarding clears the form history stack and resets
                    // the run, then returns without loading the Main form.
                    if (StaticControl.Instance.ExperimentTabState == TabState.Inactive)
                    {
                        CoreForm.ClearHistoryStack();
                        StaticControl.Instance.ResetRun();
                        return;
                    }
                }

                // Normal close path: load the Main form, show the main panel, re-enable the status
                // bar and reset the run, in that order.
                LoadForm("MainPanel", "Main");
                ShowContainer("MainPanel", true);
                StaticControl.Instance.EnableStatusBar();
                StaticControl.Instance.ResetRun();
            }
            catch (Exception ex)
            {
                HandleException.Process("CloseTabButton_Click", ex);
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        /// <summary>
        /// Handles one remote command delivered asynchronously through the UserInterfaceAsync
        /// handler. Field 3 selects the category and field 4 the subcommand, and later fields carry
        /// arguments. The handler builds the reply string str and sends it back once at the end. A
        /// command that no case matches leaves str empty, and the empty string is still sent. Any
        /// exception, including IndexOutOfRangeException when a command has too few fields for the
        /// index read, is logged and the reply becomes "\nACK|ERROR\r".
        /// </summary>
        [EventSubscriptionAttribute("ApplicationEvent.RemoteControl", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterfaceAsync))]
        public void AppRemoteEvent(object sender, EventArgs e)
        {
            // The cast throws InvalidCastException if another args type is published on this
            // topic, before the try block can catch it.
            ApplicationAccessArgs evt = (ApplicationAccessArgs)e;
            string[] remoteCmdArr = evt.remoteCmdArr;
            string str = string.Empty;
            bool show = false;
            bool isRemote = true;
            int index = -1;

            string cmd = string.Join(":", remoteCmdArr);
            try
            {
                // Field 3 is compared in lower case, so category names are case-insensitive. For
                // example, fields 3 and 4 of "CHILLER" and "GETTEMP" reach the gettemp branch.
                switch (remoteCmdArr[3].ToLower())
                {
                    case "remotecan":
                        #region Run RemoteCAN                        
                        // RemoteCAN may only start while the login panel is visible; otherwise the
                        // reply string on the next line is returned and nothing is launched.
                        if (!ContainerLoader.Container["LoginPanel"].Visible)
                        {
                            str = "\x0001\x0000\x0000\x0000busy";
                        }
                        else
                        {
                            Process p = new Process();
                            p.StartInfo.FileName = @"/Storage Card/RemoteCAN/Agilent.Exquisitor.Compact.RemoteCAN.EXE";
                            p.StartInfo.Arguments = string.Empty;
                            // If the executable cannot be started, the break exits the switch with
                            // an error reply and the current application keeps running.
                            try
                            {
                                p.Start();
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debug.WriteLine(ex.ToString());
                                str = "\nACK|ERROR\r";
                                break;
                            }
                            Agilent.Instrumentation.Framework.Core.Logger.EventLogger.Instance.AddEvent(CoreIntergration.Instance.User,      
                                        "RemoteCAN", "Application shutdown by RemoteCAN", string.Empty);
                            // After a successful launch the event is logged, the thread waits one
                            // second for the new process to come up, and then this process kills
                            // itself; in that case the reply at the end is never sent.
                            System.Threading.Thread.Sleep(1000); // wait 1 second for the second application to fully launch
                            Process.GetCurrentProcess().Kill();
                        }
                        #endregion
                        break;

                    case "ftp":
                        #region FTP API Handling

                        // Access is granted only when field 5 equals FTP_USERNAME and field 6
                        // equals FTP_PASSWORD; both comparisons are exact and case-sensitive.
                        bool isUserPassNotExist;
                        if (remoteCmdArr[5] == FTP_USERNAME)
                        {
                            isUserPassNotExist = !(remoteCmdArr[6] == FTP_PASSWORD);
                        }
                        else
                        {
                            isUserPassNotExist = true;
                        }

                        if (!isUserPassNotExist)
                        {
                            switch (remoteCmdArr[4].ToLower())
                            {
                                case "open":
                                    // If FTPInit fails, the error is reported through
                                    // HandleException and str stays empty, so the remote side gets
                                    // an empty reply.
                                    if (FTP.FTPInit() == false)
                                    {
                                        HandleException.Process("FTP Server is not exist\n");
                                    }
                                    else if (FTP.FTPRequest(remoteCmdArr[5], remoteCmdArr[6], true))
                                    {
                                        // A successful FTP login shows the progress dialog, which
                                        // blocks the UI during the transfer; the matching "close"
                                        // command hides it again.
                                        StaticControl.Instance.ShowProgressDialog();
                                        str = "\nPASS|Log In FTP Server Successfully.\r";
                                    }
                                    else
                                    {
                                        str = "\nFAIL|Fail To Log In FTP Server.\r";
                                    }
                                    break;
                                case "close":
                                    if (FTP.FTPRequest(remoteCmdArr[5], remoteCmdArr[6], false))
                                    {
                                        StaticControl.Instance.CloseProgressDialog();
                                        str = "\nPASS|Log Off FTP Server Successfully.\r";
                                    }
                                    else
                                    {
                                        str = "\nFAIL|Fail To Log Off FTP Server.\r";
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            str = "\nFAIL|Invalid Username or Password.\r";
                        }
                        #endregion
                        break;

                    case "setting":
                        #region Setting API Handling
                        switch (remoteCmdArr[4].ToLower())
                        {
                            // Only the exact lowercase "true" turns hardware bypass on; any other
                            // value, including "TRUE", turns it off. No reply text is set, so the
                            // reply is empty.
                            case "bypasshardware":
                                if (remoteCmdArr[5] == "true")
                                    AppSetting.IsByPassHardware = true;
                                else
                                    AppSetting.IsByPassHardware = false;
                                break;

                            case "errorsimulationmode":
                                // Same exact-match rule as bypasshardware. The persisted setting,
                                // the visible error panel and the broadcast event change together,
                                // so subscribers and the panel stay in step.
                                if (remoteCmdArr[5] == "true")
                                {
                                    AppSetting.ErrorSimulationMode = true;
                                    m_errorPanel.UIVisible = true;
                                    ErrorSimulationModeChanged(this, new ErrorSimulationModeChangedEvent(true));
                                }
                                else
                                {
                                    AppSetting.ErrorSimulationMode = false;
                                    m_errorPanel.UIVisible = false;
                                    ErrorSimulationModeChanged(this, new ErrorSimulationModeChangedEvent(false));
                                }
                                break;

                            // IHC enable and disable are matched case-insensitively and set
                            // isBypassSelftest to the opposite value (enable means self-test not
                            // bypassed). Each change is written to the event log, and any other
                            // value gives ACK|ERROR.
                            case "ihc":
                                if (remoteCmdArr[5].ToLower() == "enable")
                                {
                                    DebugMode.Instance.isBypassSelftest = false;
                                    EventLogger.Instance.AddEvent(string.Empty, string.Empty,
                                            "Set IHC enable", string.Empty);
                                    str = "\nSuccessfully Enable IHC\r";
                                }
                                else if (remoteCmdArr[5].ToLower() == "disable")
                                {
                                    DebugMode.Instance.isBypassSelftest = true;
                                    EventLogger.Instance.AddEvent(string.Empty, string.Empty,
                                            "Set IHC disable", string.Empty);
                                    str = "\nSuccessfully Disable IHC\r";
                                }
                                else
                                {
                                    str = "\nACK|ERROR\r";
                                }
                                break;

                            case "resetfactorysetting":
                                // ResetUserPreference returning false maps to ACK|ERROR; true
                                // gives the success message.
                                if (!CoreIntergration.Instance.ResetUserPreference())
                                    str = "\nACK|ERROR\r";
                                else
                                    str = "\nSuccessfully Reset Factory Setting\r";
                                break;

                            // Unlike the bypass and error-simulation settings, this flag compares
                            // field 5 in lower case and rejects anything other than true or false
                            // with ACK|ERROR.
                            case "simulatethermalcyclersealdislodged":
                                if (remoteCmdArr[5].ToLower() == "true")
                                {
                                    AppSetting.SimulateThermalCyclerSealDislodged = true;
                                    str = "\nSimulateThermalCyclerSealDislodged is turned on\r";
                                }
                                else if (remoteCmdArr[5].ToLower() == "false")
                                {
                                    AppSetting.SimulateThermalCyclerSealDislodged = false;
                                    str = "\nSimulateThermalCyclerSealDislodged is turned off\r";
                                }
                                else
                                {
                                    str = "\nACK|ERROR\r";
                                }
                                break;
                        }
                        #endregion
                        break;

                    case "chiller":
                        {
                            switch (remoteCmdArr[4].ToLower())
                            {
                                case "gettemp":
                                    #region CHILLER:GETTEMP
                                    double temp = CoreIntergration.Instance.GetCurrentChillerTemp();
                                    // GetCurrentChillerTemp returns -1 when no reading is
                                    // available. Any other value is formatted with two decimals,
                                    // so 4.5 becomes "ChillerTemp:4.50".
                                    if (temp != -1)
                                        str = string.Format("\nChillerTemp:{0:F2}\r",temp); 
                                    else
                                        str = "\nACK|ERROR\r";
                                    #endregion
                                    break;

                                case "getrampstatus":
                                    #region CHILLER:GETRAMPSTATUS
                                    string status = CoreIntergration.Instance.GetChillerRampStatus();
                                    // An empty status means no ramp status and gives ACK|ERROR; a
                                    // null status would throw on Length and reach the outer catch,
                                    // which gives the same reply.
                                    if (status.Length > 0)
                                        str = string.Format("\nChillerRampStatus:{0}\r",status);
                                    else
                                        str = "\nACK|ERROR\r";
                                    #endregion
                                    break;

                            }
                            break;
                        }

                    case "usermanagement":
                        {
                            switch (remoteCmdArr[4].ToLower())
                            {
                                case "username":
                                    #region USERMANAGEMENT:USERNAME
                                    if (remoteCmdArr[5].Length > 0)
                                    {
                                        // UserAtPageNo returns -1 for a name it cannot place,
                                        // which becomes ACK|ERROR; any other value is returned as
                                        // the page number.
                                        index = UserManagement.Instance.UserAtPageNo(remoteCmdArr[5]);
                                        if (index == -1)
                                            str = "\nACK|ERROR\r";
                                        else
                                            str = string.Format("\nUserAtPageNo:{0}\r", index);
                                    }
                                    else
                                    {
                                        str = "\nACK|ERROR\r";
                                    }
                                    #endregion
                                    break;
                            }
                            break;
                        }

                    case "protocols":
                        {
                            switch (remoteCmdArr[4].ToLower())
                            {
                                case "doubleclicks":
                                    #region PROTOCOL:DOUBLECLICKS
                                    // The double-click event is raised only when a handler is
                                    // attached. No reply text is set, so the remote side gets an
                                    // empty string.
                                    if (ProtocolsUpdateDoubleClick != null) 
                                    {
                                        ProtocolsUpdateDoubleClick(this, System.EventArgs.Empty);
                                    }
                                    #endregion
                                    break;

                            }
                            break;
                        }

                    case "firmwareupdate":
                        {
                            // The firmware branch checks the array length itself instead of
                            // relying on the outer catch. A missing subcommand, or one other than
                            // on/off, leaves the reply empty.
                            if (remoteCmdArr.Length > 4)
                            {
                                switch (remoteCmdArr[4].ToLower())
                                {
                                    case "on":
                                        // Turning firmware update mode on needs a non-empty
                                        // firmware path in field 5; SwitchFirmwareUpdateMode
                                        // checks its extension and existence.
                                        if (remoteCmdArr.Length > 5 && !string.IsNullOrEmpty(remoteCmdArr[5]))
                                        {
                                            str = SwitchFirmwareUpdateMode(true, remoteCmdArr[5]);
                                        }
                                        else
                                        {
                                            str = "\nNo file input.\r";
                                        }
                                        break;
                                    case "off":
                                        // Turning the mode off passes an empty path, and
                                        // SwitchFirmwareUpdateMode skips its file checks for that
                                        // case.
                                        str = SwitchFirmwareUpdateMode(false, string.Empty);
                                        break;
                                }
                            }
                        }
                        break;

                    case "instrument": //(INSTRUMENT:GETNAME) //(INSTRUMENT:SETNAME:<name>)
                        #region INSTRUMENT API Handling
                        switch (remoteCmdArr[4].ToLower())
                        {
                            case "getname":
                                string name = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentName);
                                str = string.Format("\nInstrumentName:{0}.\r", name);
                                break;
                            case "setname":
                                #region Set Insturment Name
                                // A new name must be non-empty, contain none of
                                // InstrumentSettingsHelper.INVALID_CHAR and be at most 20
                                // characters. The checks run in that order, so a 25-character name
                                // with an invalid character reports the invalid character.
                                if (remoteCmdArr.Length >= 6 && remoteCmdArr[5].Length > 0)
                                {
                                    if (remoteCmdArr[5].IndexOfAny(InstrumentSettingsHelper.INVALID_CHAR) != -1)
                                        str = "\nInstrument Name contain invalid character.\r";
                                    else if (remoteCmdArr[5].Length > 20)
                                        str = "\nInstrument Name is too long.\r";
                                    else if (InstrumentSettingsHelper.WriteToTxt(InstrumentInformation.InstrumentName, remoteCmdArr[5]))
                                        str = "\nSuccessfully set Instrument name.\r";
                                    else
                                        str = "\nFail to set Instrument Name.\r";
                                }
                                else
                                {
                                    str = "\nACK|ERROR\r";
                                }
                                #endregion
                                break;

                            case "getserialnumber":
                                #region INSTRUMENT:GETSERIALNUMBER
                                str = string.Format("\nSerialNumber:{0}.\r", CoreIntergration.Instance.GetSerialNumber());
                                #endregion
                                break;

                            case "setserialnumber":
                                #region INSTRUMENT:SETSERIALNUMBER
                                if (remoteCmdArr.Length >= 6 && remoteCmdArr[5].Length > 0)
                                {
                                    if (CoreIntergration.Instance.SetSerialNumber(remoteCmdArr[5]))
                                        str = "\nSuccessfully set Instrument Serial Number.\r";
                                    else
                                        str = "\nFail to set Instrument Serial Number.\r";
                                }
                                else
                                {
                                    str = "\nACK|ERROR\r";
                                }
                                #endregion
                                break;

                            case "gettimezone":
                                #region INSTRUMENT:GETTIMEZONE
                                // GetTimeZoneInformation fills the structure passed by ref, and
                                // only its StandardName goes into the reply.
                                Agilent.Instrumentation.Framework.Core.DateAndTime.TimeZoneInformation timeZone = new Agilent.Instrumentation.Framework.Core.DateAndTime.TimeZoneInformation();
                                DateTimeHelper.GetTimeZoneInformation(ref timeZone);
                                str = string.Format("\nTimeZone:{0}.\r", timeZone.StandardName);
                                #endregion
                                break;

                            case "settimezone":
                                #region INSTRUMENT:SETTIMEZONE
                                if (remoteCmdArr.Length >= 6 && remoteCmdArr[5].Length > 0)
                                {
                                    if (CoreIntergration.Instance.SetTimeZone(remoteCmdArr[5]))
                                        str = "\nSuccessfully set Time Zone.\r";
                                    else
                                        str = "\nFail to set Time Zone.\r";
                                }
                                else
                                {
                                    str = "\nACK|ERROR\r";
                                }
                                #endregion
                                break;

                            case "getdatetime":
                                #region INSTRUMENT:GETDATETIME
                                str = string.Format("\nDate:{0}.\r", DateTime.Now);
                                #endregion
                                break;

                            case "setdatetime":
                                #region INSTRUMENT:SETDATETIME
                                // The date-time value contains ':' itself, so it arrives split
                                // across field 5 and the fields after it. The loop rejoins them,
                                // so fields "hh", "mm", "ss" become "hh:mm:ss". At least two
                                // fields (length above 6) are required.
                                if (remoteCmdArr.Length > 6 && remoteCmdArr[5].Length > 0)
                                {
                                    string strDateTime = remoteCmdArr[5];
                                    for (int i = 6; i < remoteCmdArr.Length; i++)
                                    {
                                        strDateTime = string.Format("{0}:{1}", strDateTime, remoteCmdArr[i]);
                                    }

                                    if (CoreIntergration.Instance.SetDateTime(strDateTime))
                                        str = "\nSuccessfully set Date Time.\r";
                                    else
                                        str = "\nFail to set Date Time.\r";
                                }
                                else
                                {
                                    str = "\nACK|ERROR\r";
                                }
                                #endregion
                                break;

                            case "gettouchscreenversion":
                                str = string.Format("\nTouchscreenVersion:{0}.\r", Agilent.Instrumentation.Framework.Bluejay.GenesisSettings.Info.SoftwareVersion);
                                break;

                            // Field 5 names the component whose firmware version is asked for; it
                            // is passed through to GetFirmwareVersion unchanged.
                            case "getfirmwareversion":
                                if (remoteCmdArr.Length >= 6 && remoteCmdArr[5].Length > 0)
                                {
                                    str = string.Format("\nFirmwareVersion:{0}.\r", CoreIntergration.Instance.GetFirmwareVersion(remoteCmdArr[5]));
                                }
                                else
                                {
                                    str = "\nACK|ERROR\r";
                                }
                                break;

                            case "getdeviceversion":
                                str = string.Format("\nDeviceVersion:{0}.\r", CoreIntergration.Instance.InstrumentDeviceVersion.ToString());
                                break;

                            case "setdeviceversion":
                                // Unlike the name and serial setters, field 5 is read without a
                                // length check, so a command that ends at field 4 reaches the
                                // outer catch and gets ACK|ERROR.
                                if (remoteCmdArr[5].Length > 0)
                                {
                                    if (CoreIntergration.Instance.SetDeviceVersion(remoteCmdArr[5]))
                                        str = "\nSuccessfully set Device Version.\r";
                                    else
                                        str = "\nFail to set Device Version.\r";
                                }
                                else
                                {
                                    str = "\nACK|ERROR\r";
                                }
                                break;

                            case "softreboot":
                                #region INSTRUMENT:SOFTREBOOT
                                // The reboot is logged before the power-state call. str is left
                                // empty, so any reply sent after the call returns carries no text.
                                Agilent.Instrumentation.Framework.Core.Logger.EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "8001",
                                        string.Format("{0} - API Command ", AppSetting.ProductName), "Reboot");
                                SetSystemPowerState(null, POWER_STATE_RESET, 0);
                                #endregion
                                break;

                            case "simulatedoor":
                                #region INSTRUMENT:SIMULATEDOOR
                                // Only open and close, in any case, raise
                                // InstrumentDoorStatusChanged. Other values are ignored, and the
                                // reply is empty in every case.
                                if (remoteCmdArr[5].Length > 0)
                                {
                                    switch (remoteCmdArr[5].ToLower())
                                    {
                                        case "open":
                                            InstrumentDoorStatusChanged(this, new InstrumentDoorStatusChangedEvent() { DoorIsOpened = true });
                                            break;

                                        case "close":
                                            InstrumentDoorStatusChanged(this, new InstrumentDoorStatusChangedEvent() { DoorIsOpened = false });
                                            break;
                                    }
                                }
                                #endregion
                                break;

                            case "simulateerrordialog":
                                #region INSTRUMENT:SimulateErrorDialog

                                if (!string.IsNullOrEmpty(remoteCmdArr[5]))
                                {
                                    // CoreIntergration builds the reply itself; a null or empty
                                    // result is turned into ACK|ERROR.
                                    str = CoreIntergration.Instance.SimulateErrorDialog(remoteCmdArr[5]);
                                    if (string.IsNullOrEmpty(str) )
                                    {
                                        str = "\nACK|ERROR\r";
                                    }
                                }
                                else
                                {
                                    DebugLogger.Instance.AddDebug("DashboardBar",
                                            "SimulateErrorDialog", "No simulation inputs");
                                    str = "\nACK|ERROR\r";
                                }
                                #endregion INSTRUMENT:SimulateErrorDialog
                                break;

                            case "powerreboot":
                                #region INSTRUMENT:POWERREBOOT

                                // Field 5 is the wait time for PowerReboot; a missing or empty
                                // value is written to the debug log and answered with ACK|ERROR.
                                if ((remoteCmdArr.Length > 5) && !string.IsNullOrEmpty(remoteCmdArr[5]))
                                {
                                    str = CoreIntergration.Instance.PowerReboot(remoteCmdArr[5])
                                        ? "\nSuccessfully perform power reboot.\r"
                                        : "\nACK|ERROR\r";
                                }
                                else
                                {
                                    DebugLogger.Instance.AddDebug("DashboardBar", "PowerReboot", "No wait time input");
                                    str = "\nACK|ERROR\r";
                                }
                                break;
                                #endregion

                            case "externalrtc":
                                #region INSTRUMENT:EXTERNALRTC      

                                // External RTC subcommands come from field 5. An unknown
                                // subcommand leaves the reply empty, and a missing field 5 reaches
                                // the outer catch.
                                switch (remoteCmdArr[5].ToLower())
                                {
                                    case "simulateerror":
                                        if ((remoteCmdArr.Length > 6) && !string.IsNullOrEmpty(remoteCmdArr[6]))
                                        {
                                            str = CoreIntergration.Instance.SimulateExternalRTCError(remoteCmdArr[6]);
                                        }
                                        else
                                        {
                                            DebugLogger.Instance.AddDebug("DashboardBar", "ExternalRTC-SimulateError",
                                                                        "No status code input");
                                            str = "\nACK|ERROR\r";
                                        }
                                        break;

                                    case "setdatetime":
                                        // The RTC date time must arrive as three non-empty fields
                                        // 6 to 8, which are joined with ':' before being passed
                                        // on, so "a", "b", "c" becomes "a:b:c".
                                        if ((remoteCmdArr.Length > 8) && !string.IsNullOrEmpty(remoteCmdArr[6])
                                                                    && !string.IsNullOrEmpty(remoteCmdArr[7])
                                                                    && !string.IsNullOrEmpty(remoteCmdArr[8]))
                                        {
                                            str = CoreIntergration.Instance.SetExternalRTCRemoteCommand(
                                                string.Format("{0}:{1}:{2}", remoteCmdArr[6], remoteCmdArr[7], remoteCmdArr[8]));
                                        }
                                        else
                                        {
                                            DebugLogger.Instance.AddDebug("DashboardBar", "ExternalRTC-SetDateTime",
                                                                        "Insufficient date time inputs");
                                            str = "\nACK|ERROR\r";
                                        }
                                        break;

                                    case "getdatetime":
                                        str = CoreIntergration.Instance.GetExternalRTCRemoteCommand();
                                        break;
                                }
                                #endregion
                                break;

                        }
                        #endregion
                        break;

                    case "filemanagement":
                        #region FILE API Handling
                        switch (remoteCmdArr[4].ToLower())
                        {
                            // API InputString Constructon:
                            // 2-       <API ID>
                            // 3-       "FILEMANAGEMENT"
                            // 4-	    "CHANGEXMLVALUE"
                            // 5-       <FTP username>
                            // 6-       <FTP password>
                            // 7-       "XmlFilename"
                            // 8-       "XmlNode"
                            // 9-       "AttributeName"
                            // 10-      "AttributeValue"
                            // 11-      "ConditionalAttributeName"
                            // 12-      "ConditionalAttributeValue"

                            case "changexmlvalue":
                                #region Changing of XML Value
                                // The reply defaults to ACK|ERROR, and each failed check below
                                // only writes a debug entry, so the first failing check decides
                                // the outcome.
                                str = "\nACK|ERROR\r";

                                // Check no of remote command argument based on API ID 2
                                if (remoteCmdArr.Length < 13)
                                {
                                    DebugLogger.Instance.AddDebug("DashboardBar", "ChangeXmlValue",
                                            "Insufficient API inputs");
                                }
                                // Check null/empty Username/Password
                                else if (string.IsNullOrEmpty(remoteCmdArr[5]) ||
                                         string.IsNullOrEmpty(remoteCmdArr[6]) ||
                                         (remoteCmdArr[5] != FTP_USERNAME) ||
                                         (remoteCmdArr[6] != FTP_PASSWORD))
                                {
                                    DebugLogger.Instance.AddDebug("DashboardBar", "ChangeXmlValue",
                                            "Incorrect username/password");
                                }
                                // Check null/empty XML filename
                                else if (string.IsNullOrEmpty(remoteCmdArr[7]))
                                {
                                    DebugLogger.Instance.AddDebug("DashboardBar", "ChangeXmlValue",
                                            "Null/empty XML filename");
                                }
                                // Check empty XML Node
                                else if (string.IsNullOrEmpty(remoteCmdArr[8]))
                                {
                                    DebugLogger.Instance.AddDebug("DashboardBar", "ChangeXmlValue",
                                            "Null/empty XML node");
                                }
                                // Check null XML Attribute name
                                else if (remoteCmdArr[9] == null)
                                {
                                    DebugLogger.Instance.AddDebug("DashboardBar", "ChangeXmlValue",
                                            "Null XML attribute");
                                }
                                // Check null XML Attribute value
                                else if (remoteCmdArr[10] == null)
                                {
                                    DebugLogger.Instance.AddDebug("DashboardBar", "ChangeXmlValue",
                                            "Null XML value");
                                }
                                // Check null Conditional value
                                else if (remoteCmdArr[11] == null)
                                {
                                    DebugLogger.Instance.AddDebug("DashboardBar", "ChangeXmlValue",
                                            "Null conditional attribute");
                                }
                                else if (remoteCmdArr[12] == null)
                                {
                                    DebugLogger.Instance.AddDebug("DashboardBar", "ChangeXmlValue",
                                            "Null conditional value");
                                }
                                else
                                {
                                    // Only fields 7 to 12 are forwarded (file, node, attribute
                                    // name and value, conditional attribute name and value);
                                    // CoreIntergration.ChangeXmlValue returns the reply text.
                                    str = CoreIntergration.Instance.ChangeXmlValue(new string[] { remoteCmdArr[7], remoteCmdArr[8], remoteCmdArr[9], remoteCmdArr[10], remoteCmdArr[11], remoteCmdArr[12] });
                                }

                                #endregion
                                break;

                        }
                        #endregion
                        break;

                    case "labware":
                        #region Labware Handling
                        switch ( remoteCmdArr[4].ToLower() )
                        {
                            case "getpcrcyclesfromprobe":
                                {
                                    // GetPCRCyclesFromProbe supplies the whole reply string; an
                                    // unknown labware subcommand leaves the reply empty.
                                    str = CoreIntergration.Instance.GetPCRCyclesFromProbe();
                                } 
                                break;
                        }
                        #endregion
                        break;
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the dispatcher ends here: it is logged with this source tag
                // and the reply becomes ACK|ERROR, so the remote side still gets an answer.
                HandleException.Process("DashboardBar|AppRemoteEvent", ex);
                str = "\nACK|ERROR\r";
            }

            if (isRemote)
            {
                // The reply is sent exactly once per command that returns, whether it succeeded,
                // failed or matched no case.
                RemoteAccessLoader.remote.SendRemoteDataOut(str);
            }

            if (show)
            {
                ShowMessageBox(str, MessageBoxCaption.Information);
                System.Windows.Forms.MessageBox.Show(str);
            }
        }


        #endregion


        #region Helper methods


        /// <summary>
        /// Takes the error text typed in the simulation panel and triggers it. The trigger button
        /// is disabled while PopulateAndTriggerError runs, so a second click cannot start another
        /// trigger. Empty text shows a warning instead, and the lock is cleared once the user
        /// confirms with OK.
        /// </summary>
        [EventSubscriptionAttribute("DashboardBar.TriggerButton.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void TriggerButton_OnClick(object sender, EventArgs e)
        {

            try
            {
                if ( !string.IsNullOrEmpty(m_errorTextBox.MainText) )
                {
                    m_triggerButton.UIEnabled = false;
                    PopulateAndTriggerError(m_errorTextBox.MainText);
                    m_triggerButton.UIEnabled = true;
                }
                else
                {
                    if(ShowMessageBox( "Please input error text!", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Ok_Only, true, true ) == DialogResult.OK )
                    {
                        ComponentLock = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("RunPage.cs - TriggerButton_OnClick() : " + ex.Message);

            }
        }

        /// <summary>
        /// Parses error text in the form driver.bits.code and passes it to
        /// CoreIntergration.TriggerError. The driver ID is hexadecimal. The bits are hexadecimal,
        /// separated by '-', at most four. The code is a decimal unsigned 16-bit number. For
        /// example, "1A.03-05.100" gives driver 0x1A (26), bits {3, 5} and code 100. Text without
        /// exactly three dot-separated parts is rejected with a warning. Parse failures are caught
        /// and reported through HandleException.
        /// </summary>
        private void PopulateAndTriggerError(string errorText)
        {
            try
            {
                string [] tempErrorText = errorText.Split('.');
                int numToConvert;
                byte [] driverID = { 0 };
                List<string> bitId = new List<string>();
                List<byte> errorBits = new List<byte>();
                ushort errorCodeUnsigned;
               
                if(tempErrorText.Length == 3)
                {
                    // The driver ID is parsed into an int and then cast to byte. In the default
                    // unchecked context only the low 8 bits remain, so "1FF" gives 0xFF instead of
                    // an error.
                    numToConvert = Convert.ToInt32(tempErrorText[0], 16);
                    driverID[0] = (byte)numToConvert;
                    if (tempErrorText[1].Contains('-'))
                    {
                        // Multiple bits are written as "03-05"; a single bit needs no dash and is
                        // added as it is.
                        bitId = tempErrorText[1].Split('-').ToList();
                    }
                    else
                    {
                        bitId.Add(tempErrorText[1]);
                    }

                    if( bitId != null && bitId.Count > 0 )
                    {
                        // More than four bits are rejected with a warning before any conversion,
                        // so "1.1-2-3-4-5.7" triggers nothing.
                        if( bitId.Count > 4 )
                        {
                            if(ShowMessageBox( "Maximum error bit allowed is 4 only!", MessageBoxCaption.Warning ) == DialogResult.OK )
                            {
                                ComponentLock = false;
                            }
                            return;
                        }
                       foreach (string bit in bitId)
                       {
                           // Each bit must fit in a byte; a value such as "100" makes
                           // Convert.ToByte throw OverflowException, which the catch below
                           // reports.
                           errorBits.Add(Convert.ToByte(bit, 16));
                       }
                    }

                    // The error code is read as decimal, not hexadecimal like the other two parts;
                    // values outside 0 to 65535 throw and are reported.
                    errorCodeUnsigned = Convert.ToUInt16(tempErrorText[2]);              

                    if(errorBits.Count > 0)
                    {
                        CoreIntergration.Instance.TriggerError(driverID[0], errorBits.ToArray(), errorCodeUnsigned);
                    }          
                   
                }
                else
                {
                    if( ShowMessageBox( "Please input correct error text format!", MessageBoxCaption.Warning ) == DialogResult.OK )
                    {
                        ComponentLock = false;
                    }
                    return;
                }
                
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("DashboardBar.cs - PopulateAndTriggerError() : {0}", ex));
            }
        }




        /// <summary>
        /// Checks the remote firmware update request and forwards it to the Firmware Update page.
        /// Turning the mode on requires a path ending in ".zip" in any case (so "fw.ZIP" passes)
        /// that exists on disk. The request goes through only while the main panel shows
        /// FirmwareUpgradePage and a handler is attached. The returned text becomes the remote
        /// reply.
        /// </summary>
        private string SwitchFirmwareUpdateMode(bool isToTurnOnFTPMode, string firmwareFullPath)
        {
            if (isToTurnOnFTPMode)
            {
                // Path.GetExtension returns the extension with its dot, so lowering it allows a
                // plain string comparison.
                if (Path.GetExtension(firmwareFullPath).ToLower() != ".zip")
                {
                    return "\nNot a ZIP file.\r";
                }
                else if (!File.Exists(firmwareFullPath))
                {
                    return "\nUnable to locate the ZIP file.\r";
                }
            }

            // The event is raised only while the main panel has FirmwareUpgradePage loaded, so
            // requests made from other screens are refused with a hint.
            if (ContainerLoader.Container["MainPanel"].CurrentLoadedForm == "FirmwareUpgradePage")
            {
                if (FirmwareUpdateRemoteControlHandler != null)
                {
                    FirmwareUpdateRemoteControlHandler(this, new FirmwareUpdateRemoteControlEvent(isToTurnOnFTPMode, firmwareFullPath));
                    return "\nDone.\r";
                }
                else
                {
                    return "\nFailed.\r";
                }
            }
            else
            {
                return "\nNeed to open the Firmware Update page.\r";
            }
        }

        /// <summary>
        /// Target of myUpdate: looks up ComponentName in colControls, casts it to UILayer and
        /// changes one property chosen by type. The type strings are case-sensitive, and unknown
        /// types are ignored. A missing component name or a control that is not a UILayer makes the
        /// lookup or cast fail, and nothing here catches that.
        /// </summary>
        void UpdateComponent(string ComponentName, string type, string value)
        {
            int i_Color;
            switch (type)
            {
                // The text is set and the control refreshed straight away, so the new text appears
                // without waiting for the next repaint.
                case "MainText":
                    ((UILayer)colControls[ComponentName]).MainText = value;
                    ((UILayer)colControls[ComponentName]).Refresh();
                    break;
                case "MainTextColor":
                    // The value is hex ARGB and is parsed as a two's-complement Int32, so
                    // "FF0000FF" gives opaque blue. A six-digit value such as "00FF00" leaves
                    // alpha at 0 and makes the colour fully transparent.
                    i_Color = int.Parse(value, NumberStyles.HexNumber);
                    ((UILayer)colControls[ComponentName]).MainTextColor = Color.FromArgb(i_Color);

                    break;

                case "gradientcolor":
                    {
                        // The value is split on '|', and only values with at least two parts
                        // change the fill colours.
                        string[] gradientColorArr = value.Split('|'); //143,200,69 | 16446828
                        if (gradientColorArr.Length > 1)
                        {
                            // NumberStyles.HexNumber allows leading and trailing white space, so a
                            // part with spaces around it still parses; any other non-hex character
                            // throws FormatException to the caller.
                            int FillStart = int.Parse(gradientColorArr[1], NumberStyles.HexNumber);
                            int FillStop = int.Parse(gradientColorArr[1], NumberStyles.HexNumber);

                            ((UILayer)colControls[ComponentName]).FillStartColor =
                                Color.FromArgb(FillStart);
                            ((UILayer)colControls[ComponentName]).FillEndColor =
                                Color.FromArgb(FillStop);
                        }
                        break;
                    }
                default: break;
            }
        }
        #endregion
        #region Class Global Variables ErrorSimulation

        /// <summary>
        /// Null until OnLoad fetches them from colControls; the error trigger button and the
        /// error-simulation setting read these fields.
        /// </summary>
        UITextBox m_errorTextBox = null;
        UIButton m_triggerButton = null;
        UILayer m_errorPanel = null;
        #endregion
    }
}
