/*
 * Holds one shared object that keeps app-wide UI state and drives the status, dashboard and pop-up
 * bars, the loading dialog, the experiment tab and the run setup pages. The object is created
 * lazily under a lock, and its constructor subscribes to three event broker topics. Those topics
 * carry status changes and run setup step changes from other pages into the same setters and
 * `LoadRunSetupForm` that callers use directly. Every change to a bar control passes through
 * `InvokeOnUI`, which marshals to the UI thread through the first available control. The door,
 * initialisation and motor tracking methods show the progress dialog, make a blocking call, close
 * the dialog, and only then raise any message box, so that the message is not hidden behind the
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.RunSetup;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UIMainLayer;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using CoreFormBase = Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm;

namespace Agilent.Instrumentation.Framework.Bluejay.Bar
{
    /// <summary>
    /// State and controls shared by all screens: the status and dashboard bars, the pop-up bar,
    /// the progress dialog, the experiment tab, the run setup navigation, the instrument door and
    /// the hardware initialisation. The bars hand their controls over in OnLoad.
    /// </summary>
    internal class StaticControl
    {
        #region Constants
        /// <summary>
        /// Container names passed to `CoreFormBase`. They must match the names of the loaded
        /// containers, or nothing is shown, slid or cleared.
        /// </summary>
        private const string MAIN_PANEL = "MainPanel";
        private const string POPUP_PANEL = "PopupPanel";
        private const string SETUP_PROGRESS_INDICATOR_PANEL = "SetupProgressIndicatorPanel";
        private const string RUN_DATA_CATEGORIES_PANEL = "RunDataCategoriesPanel";
        /// <summary>
        /// Texts for the progress dialog and message boxes raised by the door, hardware and labware
        /// methods below.
        /// </summary>
        private const string LOCKING_DOOR = "Locking the instrument door...";
        private const string UNLOCKING_DOOR = "Unlocking the instrument door...";
        private const string INITIALIZING_HARDWARE = "Initializing hardware...";
        private const string DOOR_LOCK_FAILED = "Unable to lock the instrument door. Close the door and try again.";
        private const string MOTOR_TRACKING_FAILED = "Failed to set the motor rotation count tracking.";
        private const string REMOVE_LABWARE = "Remove all labware from the deck before the instrument health check.";
        #endregion

        #region Fields
        /// <summary>
        /// The single instance, created on the first `Instance` read.
        /// </summary>
        private static StaticControl m_instance = null;
        /// <summary>
        /// Guards creation so that two threads cannot each build an instance. That matters because
        /// each constructor call adds its own event subscriptions.
        /// </summary>
        private static readonly object m_lock = new object();

        /// <summary>
        /// Starts as `None`. `UpdateStatus` treats `None` like `Ready` and `Error`, so the first
        /// call sets it from the error count.
        /// </summary>
        private InstrumentStatus m_instrumentStatus = InstrumentStatus.None;
        private TabState m_experimentTabState = TabState.Invisible;
        /// <summary>
        /// Stays `Unknown` until a lock or unlock succeeds through `UpdateDoorStatus`.
        /// </summary>
        private InstrumentDoorStatus m_instrumentDoorStatus = InstrumentDoorStatus.Unknown;
        /// <summary>
        /// The dictionary is never replaced; callers fill and clear it through `IhcErrorList`.
        /// </summary>
        private Dictionary<string, string> m_ihcErrorList = new Dictionary<string, string>();
        private WebBrowser m_webBrowser = null;
        #endregion

        #region Controls handed over by the bars
        // StatusBar
        public AppBase mForm;
        /// <summary>
        /// Every control field stays null until its bar assigns it. Each use below checks for null,
        /// so calls made before the bars load change only the stored state.
        /// </summary>
        public UIButton mHomeButton;
        public UIButton mBackButton;
        public UIButton mBtnLan;
        public UIButton mErrorIcon;
        public UILayer mDoorIcon;
        public UILayer mLanDivider;
        public UILayer mErrorDivider;
        public UILayer mDoorDivider;
        public UILayer mBottomPanel;
        public UILayer mLblTime;
        public UILayer mLblDate;
        public UILayer mLblCurrentUser;
        public UILayer mCurrentUser;
        public UILayer UserArrow;

        // DashboardBar
        public UIMainLayer DashboardBar;
        /// <summary>
        /// Shows the instrument status as text; it is written by the `InstrumentStatus` setter.
        /// </summary>
        public UILayer mInstrumentStatus;
        public UILayer mExperimentTab;
        public UIButton mBtnCloseTab;

        // PopUpBar
        public UILayer mTitle;
        public UIButton mOption1;
        public UIButton mOption2;
        #endregion

        #region Constructor
        private StaticControl()
        {
            // Start values of a new run. `ResetRun` sets the same step and deck step again.
            CurrentRunSetupStep = RunSetupStep.EnterRunInfo;
            CurrentDeckSetupStep = -1;
            IsFirstRunIHC = true;
            popupType = PopupType.None;
            popupTypeHide = PopupType.None;

            // These subscriptions are made in the constructor, so they exist once because only one
            // instance is built.
            CEventBroker.getInstance().AddSubscription("Instrument.InstrumentStatusChanged", this, InstrumentStatus_Changed, new UserInterface());
            CEventBroker.getInstance().AddSubscription("RunSetupNavigation.CurrentStepChanged", this, RunSetupNavigation_CurrentStepChanged, new UserInterface());
            CEventBroker.getInstance().AddSubscription("SetupProgressIndicator.ProgressIndicatorCurrentStepChanged", this, ProgressIndicator_CurrentStepChanged, new UserInterface());
        }
        #endregion

        #region Properties
        public static StaticControl Instance
        {
            get
            {
                // The lock is taken on every read, not only the first one.
                lock (m_lock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new StaticControl();
                    }
                    return m_instance;
                }
            }
        }

        /// <summary>
        /// Name part of the USB disk in the storage notifications.
        /// </summary>
        public static string USBDeviceName
        {
            get { return AppSetting.USBRootFolder; }
        }

        /// <summary>
        /// True between `ShowProgressDialog` and `CloseProgressDialog`. When no loading dialog name
        /// is configured, both return early and the flag is left unchanged.
        /// </summary>
        public bool isProgressDialogON { get; private set; }

        /// <summary>
        /// Set by `ManageExperimentTab` on each call.
        /// </summary>
        public bool isRunDataTab { get; set; }

        public bool Popped { get; set; }

        /// <summary>
        /// Written by `ShowPopupPanel`, which also resets `popupTypeHide` to `None`.
        /// </summary>
        public PopupType popupType { get; set; }

        public PopupType popupTypeHide { get; set; }

        public RunSetupStep CurrentRunSetupStep { get; set; }

        /// <summary>
        /// The deck setup step to show again when the deck setup page returns; -1 starts over.
        /// </summary>
        public int CurrentDeckSetupStep { get; set; }

        /// <summary>
        /// True until the first instrument health check since power up has run.
        /// </summary>
        public bool IsFirstRunIHC { get; set; }

        public bool IsErrorPanelVisible { get; set; }

        public string InstrumentName { get; set; }

        public FirmwareUpgradeState FWState { get; set; }

        public int FWCurrentBlock { get; set; }

        public int FWTotalBlock { get; set; }

        /// <summary>
        /// Error codes the health check simulation reports, by module.
        /// </summary>
        public Dictionary<string, string> IhcErrorList
        {
            get { return m_ihcErrorList; }
        }

        public WebBrowser webBrowser
        {
            get
            {
                if (m_webBrowser == null)
                {
                    // Created on first read; later reads return the same browser.
                    m_webBrowser = new WebBrowser();
                }
                return m_webBrowser;
            }
        }

        /// <summary>
        /// The instrument status; setting it shows it on the dashboard and sets the status light.
        /// </summary>
        public InstrumentStatus InstrumentStatus
        {
            get { return m_instrumentStatus; }
            set
            {
                // The field is stored before `UpdateStatusLightColor` runs, because that method
                // reads the field rather than `value`. The light is sent again even when the value
                // has not changed.
                m_instrumentStatus = value;
                InvokeOnUI(() =>
                {
                    if (mInstrumentStatus != null)
                    {
                        // The label shows the enum member name, such as `RunSetup`.
                        mInstrumentStatus.MainText = value.ToString();
                    }
                });
                UpdateStatusLightColor();
            }
        }

        public InstrumentDoorStatus InstrumentDoorStatus
        {
            get { return m_instrumentDoorStatus; }
        }

        public TabState ExperimentTabState
        {
            get { return m_experimentTabState; }
            set
            {
                m_experimentTabState = value;
                InvokeOnUI(() =>
                {
                    if (mExperimentTab != null)
                    {
                        // Any state other than `Invisible` shows both the tab and its close
                        // button.
                        mExperimentTab.UIVisible = value != TabState.Invisible;
                    }
                    if (mBtnCloseTab != null)
                    {
                        mBtnCloseTab.UIVisible = value != TabState.Invisible;
                    }
                });
            }
        }
        #endregion

        #region Progress Dialog
        public void ShowProgressDialog()
        {
            ShowProgressDialog(null);
        }

        /// <summary>
        /// Shows the loading dialog container in the middle of the screen with the message.
        /// </summary>
        public void ShowProgressDialog(string message)
        {
            // With no loading dialog configured, nothing is shown and `isProgressDialogON` keeps
            // its old value.
            if (string.IsNullOrEmpty(CoreSetting.loadingDialog.name))
            {
                return;
            }

            isProgressDialogON = true;
            InvokeOnUI(() =>
            {
                int height = ContainerLoader.Container[CoreSetting.loadingDialog.name].Height;
                int width = ContainerLoader.Container[CoreSetting.loadingDialog.name].Width;
                // Centres the dialog on the primary screen. For a 1920×1080 screen and a 400×200
                // dialog: (1920/2 − 200, 1080/2 − 100) = (760, 440).
                System.Drawing.Point location = new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Width / 2 - width / 2, Screen.PrimaryScreen.Bounds.Height / 2 - height / 2);
                if (message == null)
                {
                    // A null message passes an empty argument array, so the container receives no
                    // text. Otherwise the message is passed as its only argument.
                    CoreFormBase.ShowContainer(CoreSetting.loadingDialog.name, true, location, new object[0]);
                }
                else
                {
                    CoreFormBase.ShowContainer(CoreSetting.loadingDialog.name, true, location, message);
                }
            });
        }

        public void CloseProgressDialog()
        {
            if (string.IsNullOrEmpty(CoreSetting.loadingDialog.name))
            {
                return;
            }

            isProgressDialogON = false;
            InvokeOnUI(() => CoreFormBase.ShowContainer(CoreSetting.loadingDialog.name, false));
        }
        #endregion

        #region Status Bar
        public void EnableStatusBar()
        {
            // `UserArrow` is in the list that `SetStatusBarEnabled` enables, and it is also made
            // visible here. `DisableStatusBar` disables it but leaves it visible.
            SetStatusBarEnabled(true);
            InvokeOnUI(() =>
            {
                if (UserArrow != null)
                {
                    UserArrow.UIVisible = true;
                }
            });
        }

        public void DisableStatusBar()
        {
            SetStatusBarEnabled(false);
        }

        public void ShowErrorIcon()
        {
            SetErrorIconVisible(true);
        }

        public void HideErrorIcon()
        {
            SetErrorIconVisible(false);
        }

        public void EnableErrorIcon()
        {
            InvokeOnUI(() =>
            {
                if (mErrorIcon != null)
                {
                    mErrorIcon.UIEnabled = true;
                }
            });
        }

        public void DisableErrorIcon()
        {
            InvokeOnUI(() =>
            {
                if (mErrorIcon != null)
                {
                    mErrorIcon.UIEnabled = false;
                }
            });
        }

        /// <summary>
        /// The LAN icon is shown only to a logged-in user who may edit the connection settings.
        /// </summary>
        public void UpdateLanIcon()
        {
            // Computed on the calling thread before marshalling. With `&&`, `GetPermission` is not
            // called when no one is logged in.
            bool show = UserManagement.Instance.IsLogin && UserManagement.Instance.GetPermission(UserPermission.EditConnectionSettings);
            InvokeOnUI(() =>
            {
                if (mBtnLan != null)
                {
                    mBtnLan.UIVisible = show;
                }
                if (mLanDivider != null)
                {
                    mLanDivider.UIVisible = show;
                }
            });
        }

        /// <summary>
        /// Shows the door as locked or unlocked on the status bar.
        /// </summary>
        public void UpdateDoorStatus(InstrumentDoorStatus status)
        {
            m_instrumentDoorStatus = status;
            InvokeOnUI(() =>
            {
                if (mDoorIcon != null)
                {
                    // Only `Locked` shows the icon and divider; `Unlocked` and `Unknown` hide
                    // both.
                    mDoorIcon.UIVisible = status == InstrumentDoorStatus.Locked;
                }
                if (mDoorDivider != null)
                {
                    mDoorDivider.UIVisible = status == InstrumentDoorStatus.Locked;
                }
            });
        }

        /// <summary>
        /// Sets the instrument status from the error log and refreshes the error icon and light.
        /// </summary>
        public void UpdateStatus()
        {
            // Only `None`, `Ready` and `Error` are recomputed from the error count, so statuses
            // such as `Running` or `RunSetup` survive logged errors. For example, with `Running`
            // and 2 errors, the status stays `Running` but the error icon is shown.
            if (m_instrumentStatus == InstrumentStatus.None || m_instrumentStatus == InstrumentStatus.Ready || m_instrumentStatus == InstrumentStatus.Error)
            {
                // Goes through the property setter, so the dashboard text and the status light
                // follow.
                InstrumentStatus = ErrorLogger.Instance.ErrorCount > 0 ? InstrumentStatus.Error : InstrumentStatus.Ready;
            }

            if (ErrorLogger.Instance.ErrorCount > 0)
            {
                ShowErrorIcon();
            }
            else
            {
                HideErrorIcon();
            }
        }

        /// <summary>
        /// Error red, running blue, samples ready to collect green, otherwise white.
        /// </summary>
        public void UpdateStatusLightColor()
        {
            // `AutoTeach` shares blue with `Running`, and any status not listed, such as `Ready`
            // or `RunSetup`, gives white.
            StatusLightColor color;
            switch (m_instrumentStatus)
            {
                case InstrumentStatus.Error:
                    color = StatusLightColor.Red;
                    break;
                case InstrumentStatus.Running:
                case InstrumentStatus.AutoTeach:
                    color = StatusLightColor.Blue;
                    break;
                case InstrumentStatus.ReadyForCollectSample:
                    color = StatusLightColor.Green;
                    break;
                default:
                    color = StatusLightColor.White;
                    break;
            }
            // The colour is sent on every call, even when it has not changed.
            CoreIntergration.Instance.SetLightColor(color);
        }

        public void ShiftContainer(string containerName, int x, int y)
        {
            CoreFormBase.ShiftContainer(containerName, x, y);
        }
        #endregion

        #region Pop-up Bar
        /// <summary>
        /// Labels the pop-up bar for its kind and slides it in.
        /// </summary>
        public void ShowPopupPanel(PopupType type)
        {
            // Showing a pop-up always clears `popupTypeHide`.
            popupType = type;
            popupTypeHide = PopupType.None;

            // The labels are set only when all three controls exist. The panel slides in either
            // way, and a type not in the switch keeps the previous labels.
            if (mTitle != null && mOption1 != null && mOption2 != null)
            {
                switch (type)
                {
                    case PopupType.UserSetting:
                        mTitle.MainText = UserManagement.Instance.IsLogin ? UserManagement.Instance.CurrentUser.Username : string.Empty;
                        mOption1.MainText = "Log Out";
                        mOption2.MainText = "Switch User";
                        break;
                    case PopupType.NetworkControl:
                        // `ResetIP` writes the title with the address, so this case does not set
                        // `mTitle` itself.
                        ResetIP();
                        mOption1.MainText = "Close";
                        mOption2.MainText = "LAN Settings";
                        break;
                    case PopupType.ErrorList:
                        mTitle.MainText = "Errors";
                        mOption1.MainText = "Error List";
                        mOption2.MainText = "Diagnostics";
                        break;
                }
            }

            CoreFormBase.SlideContainer(POPUP_PANEL, true);
        }

        public void HidePopupPanel()
        {
            CoreFormBase.SlideContainer(POPUP_PANEL, false);
        }

        /// <summary>
        /// Shows the instrument's IP address on the network pop-up.
        /// </summary>
        public void ResetIP()
        {
            // Stays "Disconnected" when no interface qualifies or when enumeration throws.
            string ip = "Disconnected";
            try
            {
                foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Interfaces that are not up, and loopback interfaces, cannot supply the
                    // displayed address.
                    if (network.OperationalStatus != OperationalStatus.Up || network.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    // Takes the first IPv4 unicast address. Interfaces with only IPv6 are passed
                    // over, and the first qualifying interface in enumeration order wins.
                    UnicastIPAddressInformation address = network.GetIPProperties().UnicastAddresses
                        .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (address != null)
                    {
                        ip = address.Address.ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure the title is still written, with any address found before the
                // exception or with "Disconnected".
                HandleException.Process("StaticControl.ResetIP", ex);
            }

            InvokeOnUI(() =>
            {
                if (mTitle != null)
                {
                    mTitle.MainText = string.Format("IP: {0}", ip);
                }
            });
        }
        #endregion

        #region Experiment Tab and Run Setup
        /// <summary>
        /// Names, shows or hides the experiment tab and sets its state.
        /// </summary>
        public void ManageExperimentTab(string experimentName, bool isVisible, TabState state, bool isRunDataTab)
        {
            this.isRunDataTab = isRunDataTab;
            // The setter shows or hides the tab from `state`, but the block below then sets
            // visibility from `isVisible`. Because both run in order on the UI thread, `isVisible`
            // decides. For example, `state` `Active` with `isVisible` false leaves the tab hidden.
            ExperimentTabState = state;
            // A new run's tab is the run setup, the status ConfirmSetup and ConfirmSetup_2 start a run in.
            if (isVisible && !isRunDataTab && m_instrumentStatus == InstrumentStatus.Ready)
            {
                InstrumentStatus = InstrumentStatus.RunSetup;
            }
            else if (!isVisible && m_instrumentStatus == InstrumentStatus.RunSetup)
            {
                InstrumentStatus = InstrumentStatus.Ready;
            }
            InvokeOnUI(() =>
            {
                if (mExperimentTab != null)
                {
                    mExperimentTab.MainText = experimentName;
                    mExperimentTab.UIVisible = isVisible;
                }
                if (mBtnCloseTab != null)
                {
                    mBtnCloseTab.UIVisible = isVisible;
                }
            });
        }

        /// <summary>
        /// True when the page was one of the experiment tab's pages.
        /// </summary>
        public bool CheckIfTabPagePreviously(string previousPageName)
        {
            // Names are compared by exact, case-sensitive match against form names. They must stay
            // in step with `GetRunSetupFormName` and the run data pages, and a null name gives
            // false.
            string[] tabPages = new string[]
            {
                "RunSampleInfo", "PreCapturePCRCycleConfiguration", "DeckSetup", "VerifyLabware", "ViewLabwareErrorList",
                "EnterBaitInfo", "EnterSampleInfo", "ConfirmSetup", "ConfirmSetup_2", "RunPage",
                "RunDataRunSetup", "RunDataRunInfo", "RunDataLabwareInfo", "RunDataAuditTrails"
            };
            return tabPages.Contains(previousPageName);
        }

        public void SetSetupProgressIndicatorVisibility(bool isVisible)
        {
            // The one-argument form always slides the bar.
            SetSetupProgressIndicatorVisibility(isVisible, true);
        }

        /// <summary>
        /// Shows or hides the run setup step bar, sliding it when isSlide is set.
        /// </summary>
        public void SetSetupProgressIndicatorVisibility(bool isVisible, bool isSlide)
        {
            InvokeOnUI(() =>
            {
                if (isSlide)
                {
                    CoreFormBase.SlideContainer(SETUP_PROGRESS_INDICATOR_PANEL, isVisible);
                }
                else
                {
                    CoreFormBase.ShowContainer(SETUP_PROGRESS_INDICATOR_PANEL, isVisible);
                }
            });
        }

        /// <summary>
        /// Loads the page of the run setup step into the main panel.
        /// </summary>
        public void LoadRunSetupForm(RunSetupStep step)
        {
            // The step is stored even when it has no page and nothing is loaded.
            CurrentRunSetupStep = step;
            string formName = GetRunSetupFormName(step);
            if (string.IsNullOrEmpty(formName))
            {
                return;
            }

            InvokeOnUI(() =>
            {
                CoreFormBase.LoadForm(MAIN_PANEL, formName, false, false);
                CoreFormBase.ShowContainer(MAIN_PANEL, true);
            });
        }

        /// <summary>
        /// Ends the run set up: the run data, the step bar and the tab are cleared.
        /// </summary>
        public void ResetRun()
        {
            // The order is: run data disposed, steps reset, tab hidden (which turns `RunSetup`
            // back to `Ready`), step bar hidden without sliding and then cleared, and finally the
            // dialog closed.
            CoreIntergration.Instance.DisposeRunDataModel();
            CurrentRunSetupStep = RunSetupStep.EnterRunInfo;
            CurrentDeckSetupStep = -1;
            ManageExperimentTab(string.Empty, false, TabState.Invisible, false);
            SetSetupProgressIndicatorVisibility(false, false);
            InvokeOnUI(() => CoreFormBase.ClearForm(SETUP_PROGRESS_INDICATOR_PANEL));
            CloseProgressDialog();
        }

        /// <summary>
        /// A protocol failed to load: the run set up is dropped and the home page shown.
        /// </summary>
        public void HandleErrorLoadingProtocol()
        {
            InvokeOnUI(() =>
            {
                // Runs `ResetRun` on the UI thread. The `InvokeOnUI` calls inside it then run
                // inline, because `InvokeRequired` is false there.
                ResetRun();
                CoreFormBase.ShowContainer(RUN_DATA_CATEGORIES_PANEL, false);
                CoreFormBase.LoadForm(MAIN_PANEL, "Main", false, false);
                CoreFormBase.ShowContainer(MAIN_PANEL, true);
                EnableStatusBar();
            });
        }

        private string GetRunSetupFormName(RunSetupStep step)
        {
            switch (step)
            {
                case RunSetupStep.EnterRunInfo:
                    return "RunSampleInfo";
                case RunSetupStep.PrePCRCycleConfiguration:
                    return "PreCapturePCRCycleConfiguration";
                case RunSetupStep.DeckSetup:
                    return "DeckSetup";
                case RunSetupStep.VerifyLabware:
                // Both verify-labware steps share one page, so moving between them reloads nothing
                // (see `RunSetupNavigation_CurrentStepChanged`).
                case RunSetupStep.VerifyLabware_Running:
                    return "VerifyLabware";
                case RunSetupStep.ViewLabwareErrorList:
                    return "ViewLabwareErrorList";
                case RunSetupStep.EnterBaitInfo:
                    return "EnterBaitInfo";
                case RunSetupStep.EnterSampleInfo:
                    return "EnterSampleInfo";
                case RunSetupStep.ConfirmSetup:
                    return "ConfirmSetup";
                case RunSetupStep.ConfirmSetup_2:
                    return "ConfirmSetup_2";
                default:
                    // An empty name means the step has no page; `LoadRunSetupForm` then loads
                    // nothing.
                    return string.Empty;
            }
        }

        /// <summary>
        /// A page moved the run setup to another step: the step's page is loaded when it is not
        /// the one shown.
        /// </summary>
        private void RunSetupNavigation_CurrentStepChanged(object sender, EventArgs e)
        {
            SetupNavigationCurrentStepChangedEvent args = e as SetupNavigationCurrentStepChangedEvent;
            // Arguments of any other type are ignored.
            if (args == null)
            {
                return;
            }

            // Compared by page name, not by step. Going from `VerifyLabware` to
            // `VerifyLabware_Running` gives "VerifyLabware" on both sides, so only the step is
            // recorded and the page is not reloaded.
            if (GetRunSetupFormName(args.CurrentActiveStep) != GetRunSetupFormName(CurrentRunSetupStep))
            {
                LoadRunSetupForm(args.CurrentActiveStep);
            }
            else
            {
                CurrentRunSetupStep = args.CurrentActiveStep;
            }
        }

        /// <summary>
        /// A step of the step bar was clicked: its page is loaded.
        /// </summary>
        private void ProgressIndicator_CurrentStepChanged(object sender, EventArgs e)
        {
            ProgressIndicatorCurrentStepChangedEventArgs args = e as ProgressIndicatorCurrentStepChangedEventArgs;
            if (args != null)
            {
                LoadRunSetupForm(args.CurrentStep);
            }
        }

        private void InstrumentStatus_Changed(object sender, EventArgs e)
        {
            InstrumentStatusChangedEvent args = e as InstrumentStatusChangedEvent;
            if (args != null)
            {
                // Uses the setter so that the dashboard text and the light update.
                InstrumentStatus = args.NewStatus;
            }
        }
        #endregion

        #region Door and Hardware
        public bool LockDoor()
        {
            return LockDoor(true);
        }

        /// <summary>
        /// Locks the instrument door; the progress dialog is closed afterwards unless the caller
        /// keeps it for the steps that follow.
        /// </summary>
        public bool LockDoor(bool closeProgressDialog)
        {
            // The bypass returns true without showing the dialog or changing the door status.
            if (AppSetting.IsByPassHardware || AppSetting.IsByPassDoor)
            {
                return true;
            }

            // The dialog is shown before the blocking lock call, so it stays up while the call
            // runs.
            ShowProgressDialog(LOCKING_DOOR);
            bool result = CoreIntergration.Instance.LockInstrumentDoor();
            if (result)
            {
                // The stored door status changes only on success; after a failure it keeps its
                // previous value.
                UpdateDoorStatus(InstrumentDoorStatus.Locked);
            }

            // A failed lock always closes the dialog so the warning is not covered. After success
            // it stays open only when `closeProgressDialog` is false, and that caller must close
            // it later.
            if (closeProgressDialog || !result)
            {
                CloseProgressDialog();
            }

            if (!result)
            {
                ShowMessage(DOOR_LOCK_FAILED, MessageBoxCaption.Warning, MessageBoxIcon.Exclamation);
            }
            return result;
        }

        public bool UnLockDoor()
        {
            if (AppSetting.IsByPassHardware || AppSetting.IsByPassDoor)
            {
                // Unlike the bypass in `LockDoor`, this bypass closes the dialog, including one
                // left open by `LockDoor(false)`.
                CloseProgressDialog();
                return true;
            }

            ShowProgressDialog(UNLOCKING_DOOR);
            bool result = CoreIntergration.Instance.UnLockInstrumentDoor();
            if (result)
            {
                UpdateDoorStatus(InstrumentDoorStatus.Unlocked);
            }
            // Closed whatever the result. A failed unlock shows no message, and the caller only
            // gets false.
            CloseProgressDialog();
            return result;
        }

        /// <summary>
        /// Initialises all modules; on failure the error is shown when showMessage is set.
        /// </summary>
        public bool HardwareInitialization(bool showMessage)
        {
            if (AppSetting.IsByPassHardware)
            {
                return true;
            }

            ShowProgressDialog(INITIALIZING_HARDWARE);
            // A null or empty string means success; any other text is the error to show.
            string message = CoreIntergration.Instance.SystemInitialize();
            // Closed before the message so that the error box is not hidden behind the dialog.
            CloseProgressDialog();

            if (string.IsNullOrEmpty(message))
            {
                return true;
            }

            if (showMessage)
            {
                ShowMessage(message, MessageBoxCaption.Error, MessageBoxIcon.Hand);
            }
            return false;
        }

        /// <summary>
        /// Sets the motor rotation count tracking of all modules; overflows and failures are
        /// shown when showMessage is set.
        /// </summary>
        public bool SetMotorRotationCountTracking(MotorRotationCountOption option, bool showMessage)
        {
            string overflowMessage;
            // The overflow text can come with either result, so the two messages are checked
            // separately. The overflow warning is shown first.
            bool result = CoreIntergration.Instance.ConfigureMotorRotationCountOption(option, out overflowMessage);

            if (showMessage && !string.IsNullOrEmpty(overflowMessage))
            {
                ShowMessage(overflowMessage, MessageBoxCaption.Warning, MessageBoxIcon.Exclamation);
            }
            if (showMessage && !result)
            {
                ShowMessage(MOTOR_TRACKING_FAILED, MessageBoxCaption.Error, MessageBoxIcon.Hand);
            }
            return result;
        }

        public void ShowRemoveLabwareMessage()
        {
            ShowMessage(REMOVE_LABWARE, MessageBoxCaption.Information, MessageBoxIcon.Asterisk);
        }
        #endregion

        #region Helpers
        private void SetStatusBarEnabled(bool enabled)
        {
            InvokeOnUI(() =>
            {
                // Null entries and controls that are not `UIBase` fail the `as` cast and are
                // skipped. Because `mErrorIcon` is in the list, enabling the status bar also
                // enables the error icon.
                foreach (Control control in new Control[] { mHomeButton, mBackButton, mBtnLan, mErrorIcon, mLblCurrentUser, mCurrentUser, UserArrow, mLblDate, mLblTime })
                {
                    Agilent.Instrumentation.Framework.Core.UIControlBase.UIBase uiControl = control as Agilent.Instrumentation.Framework.Core.UIControlBase.UIBase;
                    if (uiControl != null)
                    {
                        uiControl.UIEnabled = enabled;
                    }
                }
            });
        }

        private void SetErrorIconVisible(bool visible)
        {
            InvokeOnUI(() =>
            {
                if (mErrorIcon != null)
                {
                    mErrorIcon.UIVisible = visible;
                }
                if (mErrorDivider != null)
                {
                    mErrorDivider.UIVisible = visible;
                }
            });
        }

        private void ShowMessage(string message, string title, MessageBoxIcon icon)
        {
            // Without the main form the message is dropped, and callers still return their own
            // result.
            if (mForm == null)
            {
                return;
            }
            InvokeOnUI(() => mForm.ShowMessageBox(message, title, icon, ButtonType.OK, true, true));
        }

        /// <summary>
        /// Runs the action on the UI thread; the bars' controls belong to it.
        /// </summary>
        private void InvokeOnUI(Action action)
        {
            // The control used for marshalling is chosen in order: the dashboard bar, then the
            // home button, then the first open form. If none exists, the action runs on the
            // caller's thread.
            Control control = DashboardBar;
            if (control == null)
            {
                control = mHomeButton;
            }
            if (control == null && Application.OpenForms.Count > 0)
            {
                control = Application.OpenForms[0];
            }

            if (control != null && control.InvokeRequired)
            {
                // `Invoke` blocks until the action has run, so UI updates from one caller are
                // applied in call order.
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
        #endregion
    }
}
