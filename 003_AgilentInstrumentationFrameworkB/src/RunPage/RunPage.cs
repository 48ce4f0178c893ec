/*
 * Runs one protocol run screen. It checks and loads the run's XML protocol files, starts the
 * protocol on a worker thread, shows progress in a numbered step list and a timer, handles
 * run-time errors and aborts, and guides the user through sample collection at the end. OnLoad
 * must run before OnDataFromPreviousForm, because it binds the named controls and the myUpdate
 * delegate that most later UI changes pass through with Control.Invoke. Protocol handler events
 * can arrive off the UI thread, so handlers marshal UI work through panel Invoke calls. When the
 * main program ends, ProtocolHandler_RunCompleted either soft-closes the thermal lid and waits for
 * the Yes click (seal scan, then the completion protocol) or hands off to delCompleteRunAction to
 * restore the hardware and release the handler. The fields m_isComplete, m_increaseTime and two
 * AutoResetEvents coordinate these threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Exquisitor.Compact.BlueJay.Operations.HSM;
using Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette;
using Agilent.Exquisitor.Compact.BlueJay.Operations.ThermalCycler;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Modules;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
using Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager;
using Agilent.Exquisitor.Compact.Infrastructure.RetryManager;
using Agilent.Exquisitor.Compact.ProtocolServices;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.UI.UIButton;
using File = System.IO.File;
using Logger = Agilent.Common.Compact.Logging.Logger;

namespace Agilent.Instrumentation.Framework.Bluejay.RunPage
{
	/// <summary>
	/// Screen class built on AppBase. Its event-subscription methods are wired by attribute and by
	/// the event broker, so they are called from UI clicks, broker publications and protocol
	/// handler threads.
	/// </summary>
	class RunPage : AppBase
	{
		#region Constants

		/// <summary>
		/// Names of controls in base.colControls. OnLoad uses them to bind fields, and
		/// UpdateComponent receives them as componentName to look up the same control again.
		/// </summary>
		private const string COMPLETE_RUN_PANEL = "CompleteRunPanel";
		private const string TIME_REMAINING_PANEL = "TimeRemainingPanel";
		private const string TIME_REMAINING_TITLE = "TimeRemainingTitle";
		private const string TIME_REMAINING_TEXT = "TimeRemainingText";
		private const string STOP_BUTTON = "StopButton";
		private const string STOP_BUTTON_TEXT = "StopText";
		private const string PROTOCOL_TEXT = "ProtocolText";
		private const string SAMPLE_TEXT = "SampleText";
		private const string PROTOCOL_STEPS_PANEL = "ProtocolStepsPanel";
		private const string PROTOCOL_STEPS_TITLE = "ProtocolStepsTitle";
		private const string PROTOCOL_STEPS = "ProtocolSteps";
		private const string ERROR_PANEL = "ErrorPanel";
		private const string ERROR_TEXT_BOX = "ErrorTextBox";
		private const string TRIGGER_BUTTON = "TriggerButton";

		/// <summary>
		/// Update kinds understood by UpdateComponent. They are matched against type.ToLower(), so
		/// they must stay lowercase to be found.
		/// </summary>
		private const string UIVISIBLE = "visible";
		private const string UIENABLED = "enable";
		private const string MAIN_TEXT = "maintext";
		private const string MAIN_TEXT_COLOR = "maintextcolor";
		private const string IMAGE = "image";
		/// <summary>
		/// Values for the enable and visible updates. UpdateComponent compares them with
		/// value.ToLower(), so any other text means false.
		/// </summary>
		private const string TRUE = "true";
		private const string FALSE = "false";
		private const string PROTOCOL_TYPE = "Protocol";
		private const string LIQUID_CLASS_TYPE = "LiquidClass";
		private const string CONFIGURATION_TYPE = "Configuration";
		private const string ERROR_HANDLER_TYPE = "ErrorHandler";
		/// <summary>
		/// The timer title shows TIME_REMAINING while a run is active and switches to ELAPSED_TIME
		/// when RunSetting(false) runs after the run ends.
		/// </summary>
		private const string TIME_REMAINING = "Time Remaining";
		private const string ELAPSED_TIME = "Elapsed Time";

		/// <summary>
		/// Step-list icon paths, appended to m_appPath plus AppSetting.AppFolder. The run icon
		/// marks a started process, the blue icon marks a listed or completed one, and the select
		/// icon (SELECT_IMAGEPATH) repaints selected rows after an abort.
		/// </summary>
		private const string RUN_ICON_IMAGEPATH = "/Images/run_39x38.png";
		private const string WHITE_ICON_IMAGEPATH = "/Images/blue_39x38.png";
		private const string CAN_CONNECTION = "CANBus";
		private const string CALIBRATION_FILENAME = @"/Calibration.xml";
		private const string FILE_INFO_FILENAME = @"/FileInfo.xml";

		private const string YES_BUTTON = "YesButton";

		private const string COMPLETE_RUN_SAMPLE_TEXT = "CompleteRunSampleText";
		private const string COMPLETE_RUN_TEXT = "CompleteRunText";
		private const string COMPLETE_RUN_IMAGE = "CompleteRunImage";
		/// <summary>
		/// Completion-panel texts. RunSetting and the failure paths choose between them by run mode
		/// and outcome.
		/// </summary>
		private const string READY_TO_COLLECT_SAMPLE = "Ready to collect samples?";
		private const string COLLECT_SAMPLE_IMMEDIATELY = "Please collect samples immediately.";
		private const string RUN_COMPLETED = "Run is complete!";
		private const string COLLECTING_SAMPLE = "Collecting samples...";
		private const string UNABLE_TO_COLLECT_SAMPLE = "Unable to collect sample.";
		private const string UNKNOWN_ERROR = "Unknown error";
		private const string UNKNOWN = "Unknown";
		private const string ABORT_PROTOCOL = "Abort Protocol";

		private const string SUCCEED = "successfully";
		private const string FAILED = "failed";
		private const string SELECT_IMAGEPATH = "/Images/select_39x38.png";
		private const string ABORTING_PROTOCOL = "Aborting run...";
		private const string RUNNING_ERROR_HANDLER = "Collecting run errors...";

		/// <summary>
		/// Default soft-close Z travel in millimetres, converted to motor steps with the tuned
		/// steps-per-mm. For example, 11.3 mm at 80 steps/mm gives Convert.ToInt32(904.0) = 904
		/// steps.
		/// </summary>
		private const double DEFAULT_DISTANCE_FOR_VOLCANO_SEAL_IN_MM = 11.6;
		private const double DEFAULT_DISTANCE_FOR_NONVOLCANO_SEAL_IN_MM = 11.3;

		/// <summary>
		/// Error ID, cause and action text for a seal that is not detected. They are reused in the
		/// error log, the audit trail and the message box shown by
		/// PromptUserOnThermalCyclerSealNotDetected.
		/// </summary>
		private const string RUN_PROTOCOL_ID_ERR1 = "RP1";
		private const string RUN_PROTOCOL_CAUSE_ERR1 = "The Thermal Cycler seal is not fully inserted.";
		private const string RUN_PROTOCOL_ACTION_ERR1 = "Collect the libraries manually from Column 12 of the Thermal Cycler.";

		/// <summary>
		/// Fallbacks used by GetThermalCyclerFeatureSettings when the feature settings file is
		/// missing or holds out-of-range values. 7200 seconds is a two-hour hold, and the
		/// temperature is logged in °C.
		/// </summary>
		private const int DEFAULT_THERMALCYCLER_TIMEOUT_SECONDS = 7200;
		private const float DEFAULT_THERMALCYCLER_TEMPERATURE = 12;

		#endregion

		#region Fields

		/// <summary>
		/// Signature of UpdateComponent. Controls call it through Invoke so that the change runs on
		/// the thread that owns the control.
		/// </summary>
		public delegate void delLoadUpdate(string strComponentName, string type, string Value);
		public delLoadUpdate myUpdate;

		private UILayer m_timeRemainingPanel = null;
		private UILayer m_timeRemainingTitle = null;
		private UILayer m_timeRemainingText = null;
		/// <summary>
		/// One-second timer. It counts m_timeRemaining down during the run and up after a
		/// successful run, when m_increaseTime is true.
		/// </summary>
		private System.Windows.Forms.Timer m_tmrTimeRemaining;

		private UILayer m_completeRunPanel = null;
		private UIButton m_stopButton = null;
		private UILayer m_stopButtonText = null;
		private UILayer m_protocolText = null;
		private UILayer m_sampleText = null;
		private UILayer m_protocolStepsPanel = null;
		private UILayer m_protocolStepsTitle = null;
		private UIScrollListBox m_protocolSteps = null;

		private UILayer m_errorPanel = null;
		private UITextBox m_errorTextBox = null;
		private UIButton m_triggerButton = null;

		private Size m_imageSize = new Size(39, 38);

		private ProtocolHandler m_protocolHandler = null;
		private BlueJayModulesController m_modulesController;

		private string m_xmlFilePath = AppSetting.AppRootFolder + "/XmlFiles";
		private string m_protocolFilePath = string.Empty;	
		private string m_calibrationFilePath =  BluejaySettings.PathCollection.FilesPath + CALIBRATION_FILENAME;
        private string m_liquidClassFilePath = string.Empty;
        private string m_configurationFilePath = string.Empty;
		private string m_errorHandlerFilePath = string.Empty;
		private string m_completeFilePath = string.Empty;
		/// <summary>
		/// True only when the protocol area that just ended passed. RunSetting and
		/// delCompleteRunAction read it to choose between the collection path and the abort path.
		/// </summary>
		private bool m_isComplete;
		private string m_appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); //GET PATH for images
		/// <summary>
		/// Seconds shown in the timer text. It holds the remaining time while counting down, and
		/// after RunCompleted it holds elapsed time that keeps growing during sample hold.
		/// </summary>
		private int m_timeRemaining = 0;
        /// <summary>
        /// Whether the timer should start when the first main process starts. It is false when the
        /// protocol declares no positive RunTime.
        /// </summary>
        private bool m_triggerTimer = true;
		/// <summary>
		/// Switches TimerRemainingTick from counting down to counting up. It is set once the main
		/// program passes.
		/// </summary>
		private bool m_increaseTime = false;

		private UIButton m_yesButton = null;
		private UILayer m_completeRunSampleText;
		private UILayer m_completeRunText;
		private UILayer m_completeRunImage;

		public EventHandler InstrumentStatusChanged;
        private List<RunTimeErrorInfo> m_errorList;

		/// <summary>
		/// Errors received during the run. A non-empty list stops ShowWarningDialog from opening,
		/// except while the error-interrupt protocol area is running.
		/// </summary>
		List<ErrorDelegatedEventArgs> m_errorInfoList = new List<ErrorDelegatedEventArgs>();

		public EventHandler<WarningDialogStatusEvent> WarningDialogStatusChanged;
		public EventHandler SetHardwareInitFlag;

		/// <summary>
		/// True while the waste-bin warning dialog is shown. It blocks a second dialog and lets
		/// OnCloseWarningDialog know there is one to close.
		/// </summary>
		private bool m_isDialogOpen = false;
		/// <summary>
		/// UTC moment the main program passed. YesButton_OnClick measures sample hold time from it.
		/// </summary>
		private DateTime m_startRecordTime;
		/// <summary>
		/// Set when the seal barcode is not found. It makes delCompleteRunAction hold the thermal
		/// cycler at temperature and prompt the user to collect manually.
		/// </summary>
		private bool m_abortedByThermalCyclerSealNotDetected = false;

		/// <summary>
		/// Non-null only while the thermal cycler is being held after a seal-not-detected abort.
		/// OnDispose, InstrumentDoor_Opened and the tick handler all test it before turning the
		/// cycler off.
		/// </summary>
		private System.Windows.Forms.Timer m_turnOffThermalCyclerCountdownTimer = null;
		/// <summary>
		/// Created by DetectThermalCyclerSeal and set in its finally block. delCompleteRunAction
		/// waits on it so that post-run saving and handler release do not overlap the seal check.
		/// </summary>
		private AutoResetEvent m_waitForDetectTcsToComplete = null;
		/// <summary>
		/// Created just before the completion-passed branch calls delCompleteRunAction.
		/// CountDownToTurnOffChiller waits on it, so the chiller dialog opens only after the
		/// "Libraries are ready" texts are set.
		/// </summary>
		private AutoResetEvent m_waitForLibrariesAreReady = null;

		#endregion

		#region Properties

		/// <summary>
		/// These three setters only assign when the reference changes; they have no other side
		/// effect.
		/// </summary>
		public ProtocolHandler ProtocolHandler
		{
			get
			{
				return m_protocolHandler;
			}
			set
			{
				if (m_protocolHandler != value)
				{
					m_protocolHandler = value;
				}
			}
		}

		public BlueJayModulesController ModulesController
		{
			get
			{
				return m_modulesController;
			}
			set
			{
				if (m_modulesController != value)
				{
					m_modulesController = value;
				}
			}
		}

        public List<RunTimeErrorInfo> ErrorList
        {
            get
            {
                return m_errorList;
            }
            set
            {
                if (m_errorList != value)
                {
                    m_errorList = value;
                }
            }
        }

		#endregion

		/// <summary>
		/// Only delegates to the base recall. Any exception is reported instead of propagating into
		/// the form framework.
		/// </summary>
		public override void OnRecall_FromHistory(params object[] args)
		{
			try
			{
				base.OnRecall_FromHistory(args);
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - OnRecall_FromHistory: " + ex.Message);
			}
		}

		/// <summary>
		/// Entry point once the previous form hands over. It resets the per-run error list and the
		/// timer, which is created but not started. It then runs three checks in order: files,
		/// module controller, protocol handler. A failure in any check shows the invalid-file
		/// message and returns without calling the base.
		/// </summary>
		public override void OnDataFromPreviousForm(params object[] objParams)
		{
			try
			{
                // A fresh list per run, so errors from an earlier run never reach the
                // RunTimeErrorPanel.
                ErrorList = new List<RunTimeErrorInfo>();
				m_tmrTimeRemaining = new System.Windows.Forms.Timer();
				m_tmrTimeRemaining.Tick += new EventHandler(TimerRemainingTick);
				// An interval of 1000 ms gives one tick per second, matching the unit of
				// m_timeRemaining.
				m_tmrTimeRemaining.Interval = 1000;

				// Depends on OnLoad having bound the control fields and created myUpdate;
				// otherwise these Invoke calls fail.
				InitUIControl();

				m_protocolStepsTitle.Invoke(myUpdate, PROTOCOL_STEPS_TITLE, MAIN_TEXT, GetProtocolStepsTitle());

				m_completeRunPanel.Invoke(myUpdate, COMPLETE_RUN_PANEL, UIVISIBLE, FALSE);
				m_protocolText.Invoke(myUpdate, PROTOCOL_TEXT, MAIN_TEXT, CoreIntergration.Instance.RunDataModel.ProtocolName);
				m_sampleText.Invoke(myUpdate, SAMPLE_TEXT, MAIN_TEXT, CoreIntergration.Instance.RunDataModel.SampleSize.ToString());

                // The order matters: InitProtocolHandler hands ModulesController to the protocol
                // handler, so the controller must already be set.
                if (SetProtocolInfo())
                {
                    if (InitModulesController())
                    {
                        if (InitProtocolHandler())
                        {
                            // The waste-bin subscription is made only once the run can start, and
                            // OnDispose removes it.
                            Agilent.Instrumentation.Framework.EventBroker.CEventBroker.getInstance().AddSubscription(
                                "Instrument.WasteBinDoorStatusChanged",
                                this,
                                WasteBinDoor_StatusChanged,
                                new Agilent.Instrumentation.Framework.EventBroker.Handlers.Publisher());

                            // Loading and running the protocol happens on a worker thread so the
                            // UI thread stays free; RunProtocol marshals its UI work back through
                            // Invoke.
                            Thread thread = new Thread(RunProtocol);
                            thread.Start();
                        }
                        else
                        {
                            HandleInvalidProtocolFile();
                            return;
                        }
                    }
                    else
                    {
                        HandleInvalidProtocolFile();
                        return;
                    }
                }
                else
                {
                    HandleInvalidProtocolFile();
                    return;
                }
            
				// Reached only on the success path; every failure branch has already returned.
				base.OnDataFromPreviousForm(objParams);
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - OnDataFromPreviousForm: " + ex.Message);
			}
		}

		/// <summary>
		/// Binds controls by name and creates the UI callback before any run logic touches them.
		/// The direct casts require each named control to be of the stated type; a mismatch throws
		/// and is logged by the catch, leaving later fields unbound.
		/// </summary>
		public override void OnLoad()
		{
			try
			{
				//Call back delegate
				myUpdate = new delLoadUpdate(UpdateComponent);

				m_timeRemainingPanel = (UILayer)base.colControls[TIME_REMAINING_PANEL];
				m_timeRemainingTitle = (UILayer)base.colControls[TIME_REMAINING_TITLE];
				m_timeRemainingText = (UILayer)base.colControls[TIME_REMAINING_TEXT];
				m_protocolStepsPanel = (UILayer)base.colControls[PROTOCOL_STEPS_PANEL];
				m_protocolStepsTitle = (UILayer)base.colControls[PROTOCOL_STEPS_TITLE];
				m_stopButton = (UIButton)base.colControls[STOP_BUTTON];
				m_stopButtonText = (UILayer)base.colControls[STOP_BUTTON_TEXT];
				m_protocolText = (UILayer)base.colControls[PROTOCOL_TEXT];
				m_sampleText = (UILayer)base.colControls[SAMPLE_TEXT];
				m_completeRunPanel = (UILayer)base.colControls[COMPLETE_RUN_PANEL];
				m_protocolSteps = (UIScrollListBox)base.colControls[PROTOCOL_STEPS];
                m_yesButton = (UIButton)base.colControls[YES_BUTTON];
				m_completeRunSampleText = (UILayer)base.colControls[COMPLETE_RUN_SAMPLE_TEXT];
				m_errorPanel = (UILayer)base.colControls[ERROR_PANEL];
				m_errorTextBox = (UITextBox)base.colControls[ERROR_TEXT_BOX];
				m_triggerButton = (UIButton)base.colControls[TRIGGER_BUTTON];
				m_completeRunText = (UILayer)base.colControls[COMPLETE_RUN_TEXT];
				m_completeRunImage = (UILayer)base.colControls[COMPLETE_RUN_IMAGE];

              
                // Event Publication
                #region Publications

                if (InstrumentStatusChanged == null)
                    CEventBroker.getInstance().AddPublication("Instrument.InstrumentStatusChanged", this, ref InstrumentStatusChanged);
				// Each broker publication is registered only while its event field is still null,
				// so loading again does not register twice. OnDispose removes the publications and
				// nulls the fields so a later load registers them again.
				if (WarningDialogStatusChanged == null)
                    CEventBroker.getInstance().AddPublication("RunPage.WarningDialogStatusChanged", this, ref WarningDialogStatusChanged);
				if (SetHardwareInitFlag == null)
					CEventBroker.getInstance().AddPublication("Instrument.SetPerformHardwareInitializationFlag", this, ref SetHardwareInitFlag);

                #endregion

                // The base load runs after the fields are bound, so base logic that calls back
                // into this page finds them set.
                base.OnLoad();
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - OnLoad: " + ex.Message);
			}
		}

		/// <summary>
		/// Tears down what the run set up: the pipette subscription, the protocol handler, the
		/// timer, the broker publications and subscription, and the error lists. A thermal cycler
		/// hold that is still pending is switched off.
		/// </summary>
		public override void OnDispose()
		{
			try
			{
				if (ModulesController != null)
				{
					ModulesController.Pipette.OperationInterrupted -= new EventHandler<Agilent.Exquisitor.Compact.Infrastructure.OperationInterruptedEventArgs>(Pipette_OperationInterrupted);
				}
				DeInitProtocolHandler();

				if (m_tmrTimeRemaining != null)
				{
					m_tmrTimeRemaining.Tick -= new EventHandler(TimerRemainingTick);
					// The timer is only unhooked and dropped. Setting it to null makes the null
					// checks in SetTimeRemainingTimer and ProtocolHandler_ProcessStarted skip it.
					m_tmrTimeRemaining = null;
				}

                // Event Publication
                #region Removal Publications

                if (InstrumentStatusChanged != null)
                {
                    // The field is nulled after removal so that the null check in OnLoad registers
                    // the publication again if the page is loaded once more.
                    CEventBroker.getInstance().RemovePublication("Instrument.InstrumentStatusChanged", this, ref InstrumentStatusChanged);
                    InstrumentStatusChanged = null;
                }

                if (SetHardwareInitFlag != null)
                {
                    CEventBroker.getInstance().RemovePublication("Instrument.SetPerformHardwareInitializationFlag", this, ref SetHardwareInitFlag);
                    SetHardwareInitFlag = null;
                }

				if (ErrorList != null)
				{
					ErrorList.Clear();
					ErrorList = null;
				}

				if (m_errorInfoList != null)
				{
					m_errorInfoList.Clear();
					// ProtocolHandler_ErrorDelegated checks this list for null before adding to
					// it.
					m_errorInfoList = null;
				}

				//Event Subscription
				Agilent.Instrumentation.Framework.EventBroker.CEventBroker.getInstance().RemoveSubscription("Instrument.WasteBinDoorStatusChanged", this, WasteBinDoor_StatusChanged);

				if (WarningDialogStatusChanged != null)
				{
					CEventBroker.getInstance().RemovePublication("RunPage.WarningDialogStatusChanged", this, ref WarningDialogStatusChanged);
					WarningDialogStatusChanged = null;
				}

				// A live countdown means the thermal cycler is still holding temperature after a
				// seal-not-detected abort, so closing the tab turns it off instead of waiting for
				// the timeout.
				if (m_turnOffThermalCyclerCountdownTimer != null)
				{
					TurnOffThermalCycler("Run tab is closed");
				}

				#endregion

				base.OnDispose();
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - OnDispose: " + ex.Message);
			}
		}

		#region General Function

		/// <summary>
		/// Resets the timer text and disables the stop button until RunSetting(true) enables it. In
		/// error simulation mode the panel is shown with its inputs disabled; RunProtocol enables
		/// them once the protocol has loaded.
		/// </summary>
		private void InitUIControl()
		{
			m_timeRemainingTitle.Invoke(myUpdate, TIME_REMAINING_TITLE, MAIN_TEXT, TIME_REMAINING);
			m_timeRemainingText.Invoke(myUpdate, TIME_REMAINING_TEXT, MAIN_TEXT, "00:00:00");
			m_stopButton.Invoke(myUpdate, STOP_BUTTON, UIENABLED, FALSE);
			m_stopButtonText.Invoke(myUpdate, STOP_BUTTON_TEXT, UIENABLED, FALSE);

			#region Error Simulation

			if (AppSetting.ErrorSimulationMode)
			{
				m_errorPanel.Invoke(myUpdate, ERROR_PANEL, UIVISIBLE, TRUE);
				m_errorTextBox.Invoke(myUpdate, ERROR_TEXT_BOX, UIENABLED, FALSE);
				m_triggerButton.Invoke(myUpdate, TRIGGER_BUTTON, UIENABLED, FALSE);
			}
			else
			{ 
				m_errorPanel.Invoke(myUpdate, ERROR_PANEL, UIVISIBLE, FALSE);
			}

			#endregion
		}

		/// <summary>
		/// Any run mode other than the two single-phase modes gets the generic title.
		/// </summary>
		private string GetProtocolStepsTitle()
		{
			if (CoreIntergration.Instance.RunDataModel.RunMode == RunMode.Pre_PCROnly)
				return "Pre-PCR Protocol steps";		
			else if (CoreIntergration.Instance.RunDataModel.RunMode == RunMode.Post_PCROnly)
				return "Post-PCR Protocol steps";
			else
				return "Protocol steps";
		}

		/// <summary>
		/// Shared failure path for a protocol that cannot be loaded or validated. It must run on
		/// the UI thread, so worker callers wrap it in Invoke.
		/// </summary>
		private void HandleInvalidProtocolFile()
		{
			try
			{
				//Close progress bar dialog...
				StaticControl.Instance.CloseProgressDialog();

				ShowMessageBox("Error loading protocol file! Please run protocol update!", MessageBoxCaption.Error, MessageBoxIcon.Warning, ButtonType.OK);
				// As elsewhere in this class, ComponentLock is cleared once the modal message box
				// returns.
				ComponentLock = false;

				StaticControl.Instance.HandleErrorLoadingProtocol();
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - HandleInvalidProtocolFile: " + ex.Message);
			}
		}

		/// <summary>
		/// Takes the shared controller for this run. The exception-raised subscription is dropped
		/// here and restored by SubscribeExceptionRaisedEvent in the finally block of
		/// delCompleteRunAction.
		/// </summary>
		private bool InitModulesController()
		{
			try
			{
                //clear Event subscriber
                CoreIntergration.Instance.UnSubscribeExceptionRaisedEvent();
                //recreate the module controller & event subscriber
				ModulesController = CoreIntergration.Instance.ModuleController;
				
				if (ModulesController == null)
					return false;

				//Subscribe event for HandlePipetteOperationPaused
				ModulesController.Pipette.OperationInterrupted += new EventHandler<Agilent.Exquisitor.Compact.Infrastructure.OperationInterruptedEventArgs>(Pipette_OperationInterrupted);

				return true;
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - InitModulesController: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// A null ProtocolHandler from CoreIntergration throws at AddModulesController; the catch
		/// returns false, which leads to the invalid-file path.
		/// </summary>
		private bool InitProtocolHandler()
		{
			try
			{
				ProtocolHandler = CoreIntergration.Instance.ProtocolHandler;
				ProtocolHandler.AddModulesController(ModulesController);
				SubscribeProtocolHandlerEvents();

				ProtocolHandler.ProtocolMode = ProtocolMode.Protocol;
				return true;
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - InitProtocolHandler: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Called at the end of delCompleteRunAction and again from OnDispose. The null check makes
		/// the second call do nothing, because the first one nulls ProtocolHandler.
		/// </summary>
		private void DeInitProtocolHandler()
		{
			try
			{
				if (ProtocolHandler != null)
				{
					ProtocolHandler.RemoveAllModulesController();
					UnSubscribeProtocolHandlerEvents();

					//Release instance
					ProtocolHandler.Protocol = null;
					ProtocolHandler.ErrorInterruptProtocol = null;
					ProtocolHandler = null;
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - DeInitProtocolHandler: " + ex.Message);
			}
		}

		/// <summary>
		/// Resolves all five run files, but validates only four. The error-handler file is
		/// optional, and RunProtocol loads it only when it exists. Returns false if the selected
		/// protocol folder does not exist.
		/// </summary>
		private bool SetProtocolInfo()
		{
			try
			{
                if (Directory.Exists(CoreIntergration.Instance.SelectedProtocolFolderPath))
                {
					#region Set destination file path
					m_protocolFilePath = CoreIntergration.Instance.GetFileName(FileType.Protocol);                  
					m_liquidClassFilePath = CoreIntergration.Instance.GetFileName(FileType.LiquidClass);
					m_configurationFilePath = CoreIntergration.Instance.GetFileName(FileType.Configuration);
					m_errorHandlerFilePath = CoreIntergration.Instance.GetFileName(FileType.ErrorHandler);
                    m_completeFilePath = CoreIntergration.Instance.GetFileName(FileType.Complete);
					#endregion

					List<string> files = new List<string>();
					files.Add(m_protocolFilePath);
					files.Add(m_liquidClassFilePath);
					files.Add(m_configurationFilePath);
					files.Add(m_completeFilePath);

					return IsFileValid(files);
                }

                return false;
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - SetProtocolInfo: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns true for a null or empty list and stops at the first empty path or missing file.
		/// For example, a list holding an existing file and then "" returns false on the second
		/// entry.
		/// </summary>
		private bool IsFileValid(List<string> files)
		{
			bool isValid = true;

			if (files != null && files.Count > 0)
			{
				foreach (string fileItem in files)
				{
					if (string.IsNullOrEmpty(fileItem) || !File.Exists(fileItem))
					{
						isValid = false;
						break;
					}
				}
			}

			return isValid;
		}

		/// <summary>
		/// Fails only when no error-interrupt protocol is loaded but some main-program process has
		/// an ErrHandler other than -1. In that case it logs trap 8001 and returns false.
		/// </summary>
		private bool IsErrorHandlerValid()
		{
			if (ProtocolHandler.ErrorInterruptProtocol == null && ProtocolHandler.Protocol != null && ProtocolHandler.Protocol.MainProgram != null)
			{
				foreach (Process process in ProtocolHandler.Protocol.MainProgram)
				{
					if (process.ErrHandler != -1)
					{
                        Agilent.Instrumentation.Framework.Core.Logger.ErrorLogger.Instance.AddError("8001", "RunPage:IsErrorHandlerEnabled", "Error handler is enabled but xml file not found!", LogType.Trap, true);
						return false;
					}
				}
			}

			return true;
		}

        /// <summary>
        /// Runs on the worker thread started by OnDataFromPreviousForm. It loads the main, optional
        /// error-handler and completion protocols and validates them, marks the run as Running,
        /// resets motor tracking, then starts the protocol. Each failure returns the user to the
        /// main panel on the UI thread.
        /// </summary>
        private void RunProtocol()
        {
            try
            {
				ProtocolHandler.Protocol = ProtocolConfigurationUtility.LoadProtocol(m_protocolFilePath);

				if (!string.IsNullOrEmpty(m_errorHandlerFilePath) && File.Exists(m_errorHandlerFilePath))
				{
					ProtocolHandler.ErrorInterruptProtocol = ProtocolConfigurationUtility.LoadProtocol(m_errorHandlerFilePath);
				}

                ProtocolHandler.CompletionProtocol = ProtocolConfigurationUtility.LoadProtocol(m_completeFilePath);

				//Check if 3 xml files are valid
                string message = string.Empty;
				// Short-circuit order matters here: SetConditionInvoke rewrites condition table
				// values, so it runs only once the files have loaded and the error-handler check
				// has passed.
				if (ProtocolHandler.Protocol == null || ProtocolHandler.Protocol.MainProgram == null || ProtocolHandler.CompletionProtocol == null || !IsErrorHandlerValid() || !SetConditionInvoke(ref message))
				{
					m_protocolStepsPanel.Invoke(new Action(() =>
					{
						HandleInvalidProtocolFile();
					}));

					return;
				}
				else if (!string.IsNullOrEmpty(message))
				{
					m_protocolStepsPanel.Invoke(new Action(() =>
					{
						ShowMessageBox(message, MessageBoxCaption.Error, MessageBoxIcon.Warning, ButtonType.OK);
						ComponentLock = false;

						LoadForm("MainPanel", "Main");
						ShowContainer("MainPanel", true);
						StaticControl.Instance.EnableStatusBar();
						StaticControl.Instance.ResetRun();
					}));

					return;
				}

                // Publishes Running and builds the step list before the progress dialog closes, so
                // the screen is ready when it becomes visible.
                RunSetting(true);

				m_protocolStepsPanel.Invoke(new Action(() =>
				{
					#region Error Simulation

					StaticControl.Instance.CloseProgressDialog();

					if (AppSetting.ErrorSimulationMode)
					{
						m_errorTextBox.Invoke(myUpdate, ERROR_TEXT_BOX, UIENABLED, TRUE);
						m_triggerButton.Invoke(myUpdate, TRIGGER_BUTTON, UIENABLED, TRUE);
					}

					#endregion
				}));
               
                // If motor tracking cannot be reset, the run never starts, and the run state set
                // to Running above is reset.
                if (!StaticControl.Instance.SetMotorRotationCountTracking(MotorRotationCountOption.ResetCounters, true))
				{
					RunSetting(false);

					m_protocolStepsPanel.Invoke(new Action(() =>
					{
						ComponentLock = false;

						LoadForm("MainPanel", "Main");
						ShowContainer("MainPanel", true);
						StaticControl.Instance.EnableStatusBar();
						StaticControl.Instance.ResetRun();
					}));

					return;
				}

				// The reboot marker exists only while a run is in progress. The finally block of
				// delCompleteRunAction deletes it.
				CoreIntergration.Instance.CreateUnplannedRebootFile("Protocol run");
				ProtocolHandler.Run();

				SaveLabwareInfo();

                // open warning dialog if waste drawer is open when run starts
                if (!CoreIntergration.Instance.IsWasteBinClose())
                {
					// ShowWarningDialog blocks until the dialog closes, so it gets its own thread.
					// It does nothing unless the handler reports RunningState.Running.
					Thread thread = new Thread(new ThreadStart(() => ShowWarningDialog(false)));
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
				HandleException.Process("Error RunPage.cs - RunProtocol: " + ex.Message);
            }
        }

		#region Populate Run Table Functions

		/// <summary>
		/// Runs on the UI thread through RunSetting. It finds main processes to hide, applies the
		/// enzymatic fragmentation duration, lists each remaining process numbered from 1 with its
		/// ID as Tag for UpdateStepsTable, and sets PCR cycle overrides.
		/// </summary>
		private void PopulateProtocolStepsTable()
		{
			try
			{
				string text = string.Empty;
				PCR pcrOperation = null;

				#region Initiate Run Steps Table
				int i = 1;
				UIScrollListBoxItem item = null;
				// The list is read-only for the user, but multi-selection is enabled so that
				// UpdateStepsTable can mark running rows, which the abort branch later repaints.
				m_protocolSteps.EnableSelectItem = false;
				m_protocolSteps.EnableMultiSelection = true;
				m_protocolSteps.UISuspendLayout = true;

				SetThermalTempWithDuration setThermalTemWithDuration = null;
				List<int> skipProcess = new List<int>();

				if (m_protocolSteps != null && m_protocolSteps.Items.Count > 0)
                {
					m_protocolSteps.ClearList();
                }

				// Flattens every operation of every main process and keeps only ConditionInvoke
				// operations.
				List<Operation> operations = (from d in ProtocolHandler.Protocol.MainProgram
											  from Operation op in d.Operations
											  where (op.GetType() == typeof(Agilent.Exquisitor.Compact.Infrastructure.Operations.ConditionInvoke))
											  select op).ToList();
				
				if (operations != null && operations.Count > 0)
				{
					// A ConditionInvoke matches only if the condition table has an entry equal in
					// key, type and value. ApplyConditionInvoke has already rewritten table
					// values, so if an invoke's value Y differs from a table value rewritten to X,
					// its process ID goes into skipProcess and is left out of the list.
					foreach (Agilent.Exquisitor.Compact.Infrastructure.Operations.ConditionInvoke condition in operations)
					{
						//check if condition invoke is found in tabel or not, if no = skip it
						if (condition != null && !ProtocolHandler.Protocol.ConditionTable.Any(d => d.ConditionKey == condition.ConditionKey && 
								d.ConditionType == condition.ConditionType && d.ConditionValue == condition.ConditionValue))
						{
							DebugLogger.Instance.AddDebug("Skip Process ID " + condition.ProcessID);
							skipProcess.Add(condition.ProcessID);
						}
					}
				}

				// Applies only when fragmentation is Yes and a positive operation ID is set. Every
				// SetThermalTempWithDuration with that ID gets the model's duration. A value that
				// does not fit in 0–65535 makes Convert.ToUInt16 throw, and the method's catch
				// handles it.
				if (CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation == EnzymaticFragmentationInfo.Yes && CoreIntergration.Instance.RunDataModel.EnzymaticFragmentationID > 0)
				{
					List<Operation> operations2 = (from d in ProtocolHandler.Protocol.MainProgram
												   from Operation op in d.Operations
												   where (op.ID == CoreIntergration.Instance.RunDataModel.EnzymaticFragmentationID)
												   select op).ToList();

					if (operations2 != null)
					{
						foreach (Operation op in operations2)
						{
							if (op is SetThermalTempWithDuration)
							{
								setThermalTemWithDuration = op as SetThermalTempWithDuration;

								if (setThermalTemWithDuration != null)
								{
									setThermalTemWithDuration.Duration = Convert.ToUInt16(CoreIntergration.Instance.RunDataModel.EnzymaticFragmentationDuration);
									DebugLogger.Instance.AddDebug(String.Format("Update the duration of SetThermalTempWithDuration to {0}s for operation(ID = {1}).", setThermalTemWithDuration.Duration, setThermalTemWithDuration.ID));
								}
							}
						}
					}
				}

				//Add Step
				foreach (Process d in ProtocolHandler.Protocol.MainProgram)
				{
					if (skipProcess != null && skipProcess.Count > 0 && skipProcess.Contains(d.ID))
					{
						continue;
					}

					// Numbering counts only listed processes. For processes A, B (skipped) and C,
					// the rows read "1. A" and "2. C".
					text = string.Format("{0}. {1}", i.ToString(), d.Name);
					item = new UIScrollListBoxItem(m_appPath + AppSetting.AppFolder + WHITE_ICON_IMAGEPATH, text);
					item.ItemImage.Size = m_imageSize;
					// The process ID stored as Tag is what UpdateStepsTable matches, as a string,
					// when process events arrive.
					item.Tag = d.ID;
					m_protocolSteps.AddItem(item);

					#region Initiate the PCR steps

					// RNA profiles always use the default cycles. PostCapture and PreCapture use
					// custom cycles only when their model number differs from DefaultPCRValue. For
					// example, PostCapture with default 10 and PCRCycleNumber 12 gives custom
					// cycles of 12. Any other profile type falls to the last branch and takes
					// PrePCRCycleNumber.
					if (d.Operations.FindAll((o) => o.GetType() == typeof(PCR)) is List<Operation> pcrOperations && pcrOperations.Count > 0)
					{

						foreach (Operation op in pcrOperations)
						{
							pcrOperation = op as PCR;

							if (pcrOperation.ThermalProfileType == ThermalProfileType.RNA)
							{
								pcrOperation.UseCustomCycles = false;
							}
							else if (pcrOperation.ThermalProfileType == ThermalProfileType.PostCapture && CoreIntergration.Instance.RunDataModel.PCRCycleNumber == CoreIntergration.Instance.RunDataModel.DefaultPCRValue)
							{
								pcrOperation.UseCustomCycles = false;
							}
							else if (pcrOperation.ThermalProfileType == ThermalProfileType.PreCapture && CoreIntergration.Instance.RunDataModel.PrePCRCycleNumber == CoreIntergration.Instance.RunDataModel.DefaultPCRValue)
							{
								pcrOperation.UseCustomCycles = false;
							}
							else
							{
								pcrOperation.UseCustomCycles = true;
								pcrOperation.CustomCycles = pcrOperation.ThermalProfileType == ThermalProfileType.PostCapture ? CoreIntergration.Instance.RunDataModel.PCRCycleNumber : CoreIntergration.Instance.RunDataModel.PrePCRCycleNumber;
							}
						}
					}
					#endregion

					i++;
				}
				#endregion

				// Re-enables layout only after every item is added, so the list redraws once.
				m_protocolSteps.UISuspendLayout = false;
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - PopulateProtocolStepsTable: " + ex.Message);
			}
		}

		/// <summary>
		/// A positive RunTime seeds the countdown and allows the timer to start at the first
		/// process. Zero or negative leaves the timer stopped and the display at 00:00:00.
		/// </summary>
		private void SetProtocolTotalRunTime()
		{
			try
			{
				if (ProtocolHandler.Protocol.RunTime > 0)
				{
					m_timeRemaining = ProtocolHandler.Protocol.RunTime;
					m_triggerTimer = true;
				}
				else
				{
					m_timeRemaining = 0;
					m_triggerTimer = false;
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - SetProtocolTotalRunTime: " + ex.Message);
			}
		}

		#endregion

		/// <summary>
		/// Generic UI setter keyed by control name and update kind; kinds it does not recognise are
		/// ignored. Colour values are signed ARGB integers, so "-16777216" (0xFF000000) gives
		/// opaque black. For enable and visible, anything other than "true" in any case turns the
		/// flag off.
		/// </summary>
		private void UpdateComponent(string componentName, string type, string value)
		{
			try
			{
				switch (type.ToLower())
				{
					case "subtext":
						((UILayer)base.colControls[componentName]).SubText1 = value;
						base.colControls[componentName].Refresh();
						break;
					case MAIN_TEXT:
						((UILayer)base.colControls[componentName]).MainText = value;
						base.colControls[componentName].Refresh();
						break;
					case MAIN_TEXT_COLOR:
						((UILayer)base.colControls[componentName]).MainTextColor = Color.FromArgb(int.Parse(value));
						base.colControls[componentName].Refresh();
						break;
					case "color":
						((UILayer)base.colControls[componentName]).BackColor = Color.FromArgb(int.Parse(value));
						base.colControls[componentName].Refresh();
						break;
					case UIENABLED:
						if (value.ToLower() == TRUE)
							base.colControls[componentName].UIEnabled = true;
						else
							base.colControls[componentName].UIEnabled = false;
						base.colControls[componentName].Refresh();
						break;
					case UIVISIBLE:
						if (value.ToLower() == TRUE)
							base.colControls[componentName].UIVisible = true;
						else
							base.colControls[componentName].UIVisible = false;
						base.colControls[componentName].Refresh();
						break;
					case IMAGE:
						// Keeps the folder part of the current path and swaps the file name:
						// "/Images/a.png" with value "b.png" becomes "/Images/b.png". With no
						// slash, LastIndexOf returns -1, Remove(0, Length) empties the path, and
						// the value becomes the whole path.
						string imagePath = ((UIButton)base.colControls[componentName]).ImagePath;
						int num = imagePath.LastIndexOf("/");
						// Only the file name after the last slash is replaced. The folder part
						// of the existing image path is kept.
						imagePath = imagePath.Remove(imagePath.LastIndexOf("/") + 1, imagePath.Length - imagePath.LastIndexOf("/") - 1);
						((UIButton)base.colControls[componentName]).ImagePath = imagePath + value;
						((UIButton)base.colControls[componentName]).Refresh();
						break;
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - UpdateComponent: " + ex.Message);
			}
		}

		/// <summary>
		/// Subscribe and unsubscribe must list the same handlers. Removing with a new delegate
		/// instance works because delegate equality compares target and method.
		/// </summary>
		private void SubscribeProtocolHandlerEvents()
		{
			try
			{
				ProtocolHandler.ErrorDelegated += new EventHandler<ErrorDelegatedEventArgs>(ProtocolHandler_ErrorDelegated);
				ProtocolHandler.RunCompleted += new EventHandler<RunCompletedEventArgs>(ProtocolHandler_RunCompleted);
				ProtocolHandler.OperationStarted += new EventHandler<Agilent.Exquisitor.Compact.ProtocolServices.OperationStartedEventArgs>(ProtocolHandler_OperationStarted);
				ProtocolHandler.OperationCompleted += new EventHandler<Agilent.Exquisitor.Compact.Infrastructure.OperationCompletedEventArgs>(ProtocolHandler_OperationCompleted);
				ProtocolHandler.ProcessStarted += new EventHandler<Agilent.Exquisitor.Compact.ProtocolServices.ProcessStartedEventArgs>(ProtocolHandler_ProcessStarted);
				ProtocolHandler.ProcessCompleted += new EventHandler<Agilent.Exquisitor.Compact.ProtocolServices.ProcessCompletedEventArgs>(ProtocolHandler_ProcessCompleted);
				ProtocolHandler.ProtocolAborted += new EventHandler(ProtocolHandler_ProtocolAborted);
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - SubscribeProtocolHandlerEvents: " + ex.Message);
			}
		}

		private void UnSubscribeProtocolHandlerEvents()
		{
			try
			{
				ProtocolHandler.ErrorDelegated -= new EventHandler<ErrorDelegatedEventArgs>(ProtocolHandler_ErrorDelegated);
				ProtocolHandler.RunCompleted -= new EventHandler<RunCompletedEventArgs>(ProtocolHandler_RunCompleted);
				ProtocolHandler.OperationStarted -= new EventHandler<Agilent.Exquisitor.Compact.ProtocolServices.OperationStartedEventArgs>(ProtocolHandler_OperationStarted);
				ProtocolHandler.OperationCompleted -= new EventHandler<Agilent.Exquisitor.Compact.Infrastructure.OperationCompletedEventArgs>(ProtocolHandler_OperationCompleted);
				ProtocolHandler.ProcessStarted -= new EventHandler<Agilent.Exquisitor.Compact.ProtocolServices.ProcessStartedEventArgs>(ProtocolHandler_ProcessStarted);
				ProtocolHandler.ProcessCompleted -= new EventHandler<Agilent.Exquisitor.Compact.ProtocolServices.ProcessCompletedEventArgs>(ProtocolHandler_ProcessCompleted);
				ProtocolHandler.ProtocolAborted -= new EventHandler(ProtocolHandler_ProtocolAborted);
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - UnSubscribeProtocolHandlerEvents: " + ex.Message);
			}
		}

		/// <summary>
		/// Run Protocol Complete
		/// </summary>
		private void RunCompleted(DateTime startTime, DateTime stopTime, TimeSpan elapsedTime)
        {
            try
            {                
				// Stores the elapsed seconds so that RunSetting(false) shows elapsed time, and
				// after a pass the timer counts up from there. For example, 1 h 2 min 3 s becomes
				// 3723 and "01:02:03"; the stored string uses Hours, not TotalHours.
				m_timeRemaining = (int)elapsedTime.TotalSeconds;
				RunSetting(false);

				string time = string.Format("{0:D2}:{1:D2}:{2:D2}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds);
				CoreIntergration.Instance.RunDataModel.StartRunTime = startTime.ToString();
				CoreIntergration.Instance.RunDataModel.TotalRunTime = time;

				string protocolRunTimeInfo = string.Format("Protocol Run Time: Start time: {0}, Stop time: {1}, Total time: {2} ", startTime, stopTime, time);
				Logger.Instance.Log(new LogData { Class = LogDataType.Operation, Description = protocolRunTimeInfo, Operation = "" });
				CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(protocolRunTimeInfo);
			}
            catch (Exception ex)
            {
				HandleException.Process("Error RunPage.cs - RunCompleted: " + ex.Message);
			}
        }

		/// <summary>
		/// With true, it publishes Running, shows the step panel, builds the list, seeds the
		/// countdown and enables stop. With false, it shows the elapsed time, disables stop, and
		/// publishes ReadyForCollectSample or Ready depending on m_isComplete, unless the
		/// instrument is already in Error.
		/// </summary>
		private void RunSetting(bool newRun)
		{
			try
			{
				TimeSpan time;
				string timeText = string.Empty;

				if (newRun)
				{
					// Relies on OnLoad having registered the InstrumentStatusChanged publication;
					// the event is invoked without a null check.
					InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.Running));

					m_completeRunPanel.Invoke(myUpdate, COMPLETE_RUN_PANEL, UIVISIBLE, FALSE);
					m_protocolStepsPanel.Invoke(myUpdate, PROTOCOL_STEPS_PANEL, UIVISIBLE, TRUE);	
					
					m_protocolStepsPanel.Invoke(new Action(() => { PopulateProtocolStepsTable(); }));
					
					SetProtocolTotalRunTime();
					// TotalHours keeps durations over a day in the hour field: 90000 seconds shows
					// "25:00:00".
					time = new TimeSpan(0, 0, m_timeRemaining);
					timeText = string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);

					m_timeRemainingTitle.Invoke(myUpdate, TIME_REMAINING_TITLE, MAIN_TEXT, TIME_REMAINING);
					m_timeRemainingText.Invoke(myUpdate, TIME_REMAINING_TEXT, MAIN_TEXT, timeText);	
					m_stopButton.Invoke(myUpdate, STOP_BUTTON, UIENABLED, TRUE);
					m_stopButtonText.Invoke(myUpdate, STOP_BUTTON_TEXT, UIENABLED, TRUE);

					//Set status
					m_protocolStepsPanel.Invoke(new Action(() => { StaticControl.Instance.DisableStatusBar(); }));
				}
				else
				{
					time = new TimeSpan(0, 0, m_timeRemaining);
					timeText = string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
					
					m_timeRemainingTitle.Invoke(myUpdate, TIME_REMAINING_TITLE, MAIN_TEXT, ELAPSED_TIME);
					m_timeRemainingText.Invoke(myUpdate, TIME_REMAINING_TEXT, MAIN_TEXT, timeText);
					m_stopButton.Invoke(myUpdate, STOP_BUTTON, UIENABLED, FALSE);
					m_stopButtonText.Invoke(myUpdate, STOP_BUTTON_TEXT, UIENABLED, FALSE);

					if (m_isComplete)
					{
						m_protocolStepsPanel.Invoke(myUpdate, PROTOCOL_STEPS_PANEL, UIVISIBLE, FALSE);

						m_completeRunText.Invoke(myUpdate, COMPLETE_RUN_TEXT, MAIN_TEXT, RUN_COMPLETED);

						if (CoreIntergration.Instance.RunDataModel.RunMode == RunMode.Pre_PCROnly)
						{
							m_completeRunSampleText.Invoke(myUpdate, COMPLETE_RUN_SAMPLE_TEXT, MAIN_TEXT, COLLECT_SAMPLE_IMMEDIATELY);
						}
						else
						{
							m_completeRunSampleText.Invoke(myUpdate, COMPLETE_RUN_SAMPLE_TEXT, MAIN_TEXT, READY_TO_COLLECT_SAMPLE);
						}
						m_completeRunPanel.Invoke(myUpdate, COMPLETE_RUN_PANEL, UIVISIBLE, TRUE);

						// An instrument already in Error keeps that status instead of being
						// overwritten by ReadyForCollectSample or Ready.
						if (StaticControl.Instance.InstrumentStatus != InstrumentStatus.Error)
                        {
							InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.ReadyForCollectSample));
							CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(RUN_COMPLETED);
						}
                    }
                    else
                    {
						if (StaticControl.Instance.InstrumentStatus != InstrumentStatus.Error)
                        {
							InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.Ready));
						}
                    }
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - RunSetting: " + ex.Message);
			}
		}

		/// <summary>
		/// Contract with RunProtocol: true with an empty message means continue, true with a
		/// message means refuse with that text, and false means invalid file. Conditions are
		/// applied in the order capture size, enzymatic fragmentation, then sample type, stopping
		/// at the first that fails or sets a message.
		/// </summary>
		private bool SetConditionInvoke(ref string message)
		{
			try
			{
				// A missing RNAWorkflow lookup makes this line throw. The catch then returns
				// false, which sends RunProtocol down the invalid-file path.
				List<Condition> conditions = CoreIntergration.Instance.ConditionInvokeTable.GetConditionInvoke(ConditionInvokeLookUpTable.ConditionInvokeItem.RNAWorkflow.ToString()).ConditionList;
				bool isApply = (CoreIntergration.Instance.RunDataModel.CaptureSize != CaptureSizeInfo.NotApplicable || CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation != EnzymaticFragmentationInfo.NotApplicable) ||
								(conditions.Exists(a => a.Key == CoreIntergration.Instance.RunDataModel.SampleType));

				if (!isApply)
					return true;

				// A protocol without a condition table is logged and audited but still allowed to
				// run.
				if (ProtocolHandler.Protocol.ConditionTable == null || ProtocolHandler.Protocol.ConditionTable.Count == 0)
				{
					ErrorLogger.Instance.AddError("8002", "SetConditionInvoke", string.Format("No condition table is found in Protocol: {0}", CoreIntergration.Instance.RunDataModel.ProtocolName), LogType.Trap);
					CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail("No Condition Invoke Table is found");
					return true;
				}

				bool result = false;

				// Set CaptureSize ConditionInvoke
				if (CoreIntergration.Instance.RunDataModel.CaptureSize != CaptureSizeInfo.NotApplicable)
				{
					result = ApplyConditionInvoke(ConditionInvokeLookUpTable.ConditionInvokeItem.CaptureSize, CoreIntergration.Instance.RunDataModel.CaptureSize.ToString(), ref message);

					if (!string.IsNullOrEmpty(message) || !result)
						return result;
				}
				// Set EnzymaticFragmentation Condition for Invoke
				if (CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation != EnzymaticFragmentationInfo.NotApplicable)
				{
					result = ApplyConditionInvoke(ConditionInvokeLookUpTable.ConditionInvokeItem.EnzymaticFragmentation, CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation.ToString(), ref message);

					if (!string.IsNullOrEmpty(message) || !result)
						return result;
				}

				// Set Sample type ConditionInvoke
				if (conditions.Exists(a => a.Key == CoreIntergration.Instance.RunDataModel.SampleType))
				{
					result = ApplyConditionInvoke(ConditionInvokeLookUpTable.ConditionInvokeItem.RNAWorkflow, CoreIntergration.Instance.RunDataModel.SampleType, ref message);

					if (!string.IsNullOrEmpty(message) || !result)
						return result;
				}

				return result;
			}
			catch (Exception ex)
			{
				CoreIntergration.Instance.LogError(ex, "RunPage.SetConditionInvoke");
				return false;
			}
		}

		/// <summary>
		/// Returns true with a message when the lookup item or its mapped value is missing, and
		/// false with no message when the protocol has no entry keyed by the lookup's Value.
		/// SingleOrDefault throws if two entries share that key, which SetConditionInvoke turns
		/// into false. On success the entry's ConditionValue becomes the value that assignValue
		/// maps to.
		/// </summary>
		private bool ApplyConditionInvoke(Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.ConditionInvokeLookUpTable.ConditionInvokeItem conditionInvoke, string assignValue, ref string message)
		{
			CoreLibrary.ConditionInvoke conditionInvokeLookUp = CoreIntergration.Instance.ConditionInvokeTable.GetConditionInvoke(conditionInvoke.ToString());

			if (conditionInvokeLookUp == null)
			{
				message = string.Format("{0} not found in Condition Invoke Lookup Table. The run will be aborted and tab will be closed.", conditionInvoke);
				ErrorLogger.Instance.AddError("8002", "SetConditionInvoke", string.Format("{0} Protocol: {1}", message, CoreIntergration.Instance.RunDataModel.ProtocolName), LogType.Trap);
				return true;
			}

			Agilent.Exquisitor.Compact.Infrastructure.ConditionEntry conditionEntry = ProtocolHandler.Protocol.ConditionTable.SingleOrDefault(d => d.ConditionKey == conditionInvokeLookUp.Value);
			if (conditionEntry == null)
			{
				ErrorLogger.Instance.AddError("8002", "SetConditionInvoke", string.Format("No condition Invoke Entry is found in Protocol: {0}", CoreIntergration.Instance.RunDataModel.ProtocolName), LogType.Trap);
				return false;
			}

			string value = conditionInvokeLookUp.GetConditionValue(assignValue);
			if (string.IsNullOrEmpty(value))
			{
				message = string.Format("Cannot get Condition Value ({0}) in Lookup Table. The run will be aborted and tab will be closed.", conditionInvoke);
				ErrorLogger.Instance.AddError("8002", "SetConditionInvoke", string.Format("{0} Protocol: {1}", message, CoreIntergration.Instance.RunDataModel.ProtocolName), LogType.Trap);
				return true;
			}

			// The audit text is built before the assignment, so it records both the old table
			// value and the new one.
			string auditLog = string.Format("ConditionInvoke in XML: Key = {0},  value = {1}. {2} = {3}. Condition value = {4} is set.", conditionEntry.ConditionKey, conditionEntry.ConditionValue, conditionInvoke, assignValue, value);
			conditionEntry.ConditionValue = value;

			Agilent.Instrumentation.Framework.Core.Logger.DebugLogger.Instance.AddDebug(auditLog);
			CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(auditLog);
			return true;
		}

		/// <summary>
		/// Saves each labware record after the protocol starts. An exception from one record ends
		/// the loop, and the records after it are not saved.
		/// </summary>
		private void SaveLabwareInfo()
		{
			try
			{
				if (CoreIntergration.Instance.RunDataModel.LabwareInfos == null || CoreIntergration.Instance.RunDataModel.LabwareInfos.Count == 0)
					return;

				foreach (LabwareInfo labwareInfo in CoreIntergration.Instance.RunDataModel.LabwareInfos)
				{
					labwareInfo.SaveRecord();
				}
			}
			catch (Exception ex)
			{
				Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process("RunPage", "SaveLabwareInfo", ex);
			}
		}

		#region Complete Run function

		/// <summary>
		/// Called on the seal-check worker after the seal is found. It switches the panel to
		/// "Collecting samples..." and starts the completion protocol on another thread; the result
		/// arrives in ProtocolHandler_RunCompleted with area Completion.
		/// </summary>
		private void CompleteRunHandling()
		{
			try
			{
				m_yesButton.Invoke(myUpdate, YES_BUTTON, UIVISIBLE, FALSE);
				m_completeRunSampleText.Invoke(myUpdate, COMPLETE_RUN_SAMPLE_TEXT, MAIN_TEXT, COLLECTING_SAMPLE);

				StaticControl.Instance.CloseProgressDialog();

				Thread thread = new Thread(new ThreadStart(LoadCompleteProtocol));
				thread.Start();
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - CompleteRunHandling: " + ex.Message);
				ComponentLock = false;

				StaticControl.Instance.EnableStatusBar();
			}
		}

		/// <summary>
		/// The completion protocol runs first and the chiller is turned on after RunCompletion
		/// returns.
		/// </summary>
		private void LoadCompleteProtocol()
		{
			try
			{
				ProtocolHandler.RunCompletion(false);
				CoreIntergration.Instance.TurnOnChiller();
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - LoadCompleteProtocol: " + ex.Message);
			}
		}

		/// <summary>
		/// delegate action for CompleteRunAction
		/// </summary>
		/// <param name="abortedByUser"></param>
		/// <param name="showDiagnosticMessageBox"></param>
		private void delCompleteRunAction(bool abortedByUser, bool showDiagnosticMessageBox)
		{
			// Post-run teardown. It runs on a worker through StartCompleteThread, or inline from
			// the completion-passed branch. The try block saves the run status and restores the
			// hardware: re-initialise on success, chiller off on abort. The finally block always
			// restores the subscriptions, status and door, then handles the seal-hold or
			// chiller-countdown path, waits for the seal check, saves post-run info and releases
			// the handler.
			bool stopChiller = false;
			bool result = false;
			int thermalCyclerTimeout = 0;
			float holdingTemperature = 0;

			try
			{
				// Returning here still runs the finally block below, including SavePostRunInfo,
				// which has its own catch.
				if (CoreIntergration.Instance.RunDataModel == null)
				{
					ComponentLock = false;

					return;
				}

				#region Save RunDataModel
				// The elapsed time is taken from the on-screen text, so it is whatever the timer
				// last displayed.
				CoreIntergration.Instance.RunDataModel.ElapsedTime = m_timeRemainingText.MainText;
				CoreIntergration.Instance.RunDataModel.RunStatus = m_isComplete ? "Completed" : "Aborted";
				#endregion

				if (AppSetting.IsByPassHardware == false)
				{
					// Turns off the motor rotation tracking that RunProtocol reset when the run
					// started.
					StaticControl.Instance.SetMotorRotationCountTracking(MotorRotationCountOption.Off, false);

					if (m_isComplete)
					{
						//re-Init HW
						string message = CoreIntergration.Instance.SystemInitialize();

						// A non-empty string from SystemInitialize is an error text and is shown
						// to the user.
						if (!string.IsNullOrEmpty(message))
						{
							//Close progress bar dialog...
							StaticControl.Instance.CloseProgressDialog();

							ComponentLock = false;
							m_completeRunPanel.Invoke(new Action(() => ShowMessageBox(message, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK)));
						}
					}
					else
					{
                        stopChiller = CoreIntergration.Instance.TurnOffChiller();

                        if (!stopChiller)
                        {
							//Close progress bar dialog...
							StaticControl.Instance.CloseProgressDialog();

							ComponentLock = false;
							m_completeRunPanel.Invoke(new Action(() => ShowMessageBox("Fail to turn off chiller", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK)));
						}
                    }
				}

                if (!CoreIntergration.Instance.InitErrorLibrary())
				{
					Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process("Error RunPage.cs - CompleteRunAction: Failed to reset error library!");
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - CompleteRunAction: " + ex.Message);
				ComponentLock = false;
			}
			finally
			{
                CoreIntergration.Instance.DeleteUnplannedRebootFile();
                CoreIntergration.Instance.InstrumentCalibration.TravelPath.TeachingMode = true;
				if (StaticControl.Instance.InstrumentStatus != InstrumentStatus.Error)
				{
					InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.Ready));
				}

                CoreIntergration.Instance.SubscribeExceptionRaisedEvent();

				StaticControl.Instance.UnLockDoor();

				// The diagnostic offer appears only when the caller asked for it, the run did not
				// complete, the user did not abort, and the protocol has no error handler. It
				// reads ProtocolHandler, which is why DeInitProtocolHandler comes last.
				if (showDiagnosticMessageBox && !m_isComplete && !abortedByUser && !ProtocolHandler.HasErrorHandler)
				{
					m_timeRemainingPanel.Invoke(new Action(() =>
					{
						if (ShowMessageBox("Protocol run is aborted. Do you want to perform a diagnostic test?", MessageBoxCaption.Question, MessageBoxIcon.Question, ButtonType.YesNo) == DialogResult.Yes)
						{
							ComponentLock = false;
							StaticControl.Instance.EnableStatusBar();
							StaticControl.Instance.ResetRun();
							LoadForm("RunDiagnostic");
						}
					}));
				}

				#region Clear Hardware

                // On any abort the hardware-init flag is published. After a seal-not-detected
                // abort with no instrument error, the thermal cycler is set to the holding
                // temperature, the turn-off countdown starts on the UI thread, and a prompt thread
                // tells the user to collect manually.
                if (!m_isComplete)
                {
					SetHardwareInitFlag?.Invoke(this, new SetHardwareInitializationFlagEvent(true));
					ComponentLock = false;
					
					if (!IsInstrumentError() && m_abortedByThermalCyclerSealNotDetected)
                    {
						try
						{
							// Open progress bar dialog...
							StaticControl.Instance.ShowProgressDialog();
							
							result = false;

							// These defaults are overwritten by the out parameters below, which
							// always assign both values.
							holdingTemperature = DEFAULT_THERMALCYCLER_TEMPERATURE;
							thermalCyclerTimeout = DEFAULT_THERMALCYCLER_TIMEOUT_SECONDS;

							GetThermalCyclerFeatureSettings(out holdingTemperature, out thermalCyclerTimeout);

							result = SetThermalCyclerTemperature(holdingTemperature);
							if (result)
							{
								// Created through Invoke because a System.Windows.Forms.Timer
								// raises Tick on the message loop of the thread that creates it.
								m_timeRemainingPanel.Invoke(new Action(() => { CountDownToTurnOffThermalCycler(thermalCyclerTimeout); }));
							}

							Thread thread = new Thread(new ThreadStart(PromptUserOnThermalCyclerSealNotDetected));
							thread.Start();
						}
						catch (Exception ex)
						{
							HandleException.Process(string.Format("Error RunPage.cs - CompleteRunAction: {0})", ex.Message));
						}
					}
				}
				else
				{
					// A completed run goes on to the chiller countdown, which may wait for the
					// libraries-ready signal.
					Thread thread = new Thread(new ThreadStart(CountDownToTurnOffChiller));
					thread.Start();
				}

				// Blocks until DetectThermalCyclerSeal has reached its finally block, so post-run
				// saving and handler release do not overlap the seal scan.
				if (m_waitForDetectTcsToComplete != null)
				{
					m_waitForDetectTcsToComplete.WaitOne();
				}

				#endregion
				try
				{
					CoreIntergration.Instance.RunDataModel.SavePostRunInfo();
				}
				catch (Exception ex)
				{
					HandleException.Process(string.Format("Error RunPage.cs - CompleteRunAction: {0})", ex.Message));
				}
				DeInitProtocolHandler();
			}
		}

		/// <summary>
		/// Reads chiller board 1's thermal cycler status and returns without a dialog if it is
		/// running PCR, running a user program, or disabled. Otherwise it closes any message box,
		/// waits for the libraries-ready signal if one exists, and opens the turn-off-chiller
		/// dialog. The finally block always clears ComponentLock.
		/// </summary>
		private void CountDownToTurnOffChiller()
		{
			try
			{
				PCRCurrentlyRunningInfo pcrCurrentlyRunningRequest = CoreIntergration.Instance.ModuleController.Chiller.GetChillerCurrentlyRunningInfo(ChillerBoardType.ChillerBoard1);
		

				DebugLogger.Instance.AddDebug(string.Format("RunPage.CountdownToTurnOffChiller: thermal cycle status =  {0}", pcrCurrentlyRunningRequest.ThermalCyclerStatus.ToString()));


				if (pcrCurrentlyRunningRequest.ThermalCyclerStatus == ThermalCyclerStatus.BusyRunningPCR || 
					pcrCurrentlyRunningRequest.ThermalCyclerStatus == ThermalCyclerStatus.BusyRunningUserProgram ||
					pcrCurrentlyRunningRequest.ThermalCyclerStatus == ThermalCyclerStatus.Disabled )
				{
					return;
				}

				CloseMessageBox();

				// The field is read once, so the null check and WaitOne use the same instance even
				// if ProtocolHandler_RunCompleted nulls the field in between.
				AutoResetEvent eventItem = m_waitForLibrariesAreReady;
				if (eventItem != null)
				{
					eventItem.WaitOne();
				}

				m_timeRemainingPanel.Invoke((Action)(() =>
				{
					LoadDialog("TurnOffChillerDialog");
				}));
			}
			catch (Exception ex)
			{
				CoreIntergration.Instance.LogError(ex, "RunPage.CountDownToTurnOffChiller");
			}
			finally
			{
				ComponentLock = false;
			}
		}

		#endregion

		/// <summary>
		/// Pairs the error with a new unsignalled handle and stores both in ErrorList, which is
		/// passed to the RunTimeErrorPanel form. The handle is returned even when ErrorList is null
		/// and nothing is stored.
		/// </summary>
		public AutoResetEvent AddError(ErrorDelegatedEventArgs e)
		{
			AutoResetEvent waithandle = new AutoResetEvent(false);
            RunTimeErrorInfo runTimeError = new RunTimeErrorInfo(e, waithandle);

			if (this.ErrorList != null)
			{
				this.ErrorList.Add(runTimeError);
			}

            return waithandle;
		}

		/// <summary>
		/// Changes Enabled only when it differs from the request and ignores a null timer, for
		/// example after OnDispose.
		/// </summary>
		private void SetTimeRemainingTimer(bool enable)
		{
			try
			{
				if (enable)
				{
					if ((m_tmrTimeRemaining != null) && !m_tmrTimeRemaining.Enabled)
					{
						m_tmrTimeRemaining.Enabled = true;
					}
				}
				else
				{
					if ((m_tmrTimeRemaining != null) && m_tmrTimeRemaining.Enabled)
					{
						m_tmrTimeRemaining.Enabled = false;
					}
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("RunPage.cs - SetTimeRemainingTimer() : " + ex.Message);
			}
		}

		/// <summary>
		/// Parses simulated error text of the form source.bits.id, where source and bits are
		/// hexadecimal and the ID is decimal. "0A.01-02.300" triggers source 10 with bits [1, 2]
		/// and ID 300. More than four bits shows a warning and triggers nothing; a part that does
		/// not parse throws and is logged.
		/// </summary>
		private void PopulateAndTriggerError(string errorText)
		{
            try
            {
				string[] input = errorText.Split('.');
				byte source;
				List<string> sourcebitList = new List<string>();
				List<byte> sourcebit = new List<byte>();
				ushort errorid;

				if (input.Length == 3)
				{
					#region To Get source, Error Bit1/2and 3, ErrorID from input text

					source = Convert.ToByte(input[0], 16);

					if (input[1].Contains('-'))
					{
						sourcebitList = input[1].Split('-').ToList();
					}
					else
					{
						sourcebitList.Add(input[1]);
                    }
     
					if (sourcebitList != null && sourcebitList.Count > 0)
					{
						if (sourcebitList.Count > 4)
                        {
							if (ShowMessageBox("Maximum error bit allowed is 4 only!", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK) == DialogResult.OK)
							{
								ComponentLock = false;
							}
						}
						else
                        {
							foreach (string bit in sourcebitList)
							{
								sourcebit.Add(Convert.ToByte(bit, 16));
							}
						}  
					}

					// The ID is parsed even after the four-bit warning, but nothing is triggered
					// because sourcebit stays empty.
					errorid = Convert.ToUInt16(input[2]);
					#endregion

					if (sourcebit.Count > 0)
					{
						CoreIntergration.Instance.TriggerError(source, sourcebit.ToArray(), errorid);
					}
                }
                else
 				{
					if (ShowMessageBox("Please input correct error text format!", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK) == DialogResult.OK)
					{
						ComponentLock = false;
					}
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("RunPage.cs - PopulateAndTriggerError() : " + ex.Message);
			}
		}

		/// <summary>
		/// The lambda captures both flags, so the worker runs delCompleteRunAction with the values
		/// given at this call.
		/// </summary>
		private void StartCompleteThread(bool abortByUser, bool showDiagnosticMessageBox)
		{
			ThreadStart completeThreadStart = new ThreadStart(() => { this.delCompleteRunAction(abortByUser, showDiagnosticMessageBox); });
			Thread completeThread = new Thread(completeThreadStart);
			completeThread.Start();
		}

		/// <summary>
		/// Logs only two kinds of error entry: StopProtocol actions (end-user text) and entries
		/// with ErrorCode 0 and action NotApplicable (the exception message). Both are logged as
		/// Fatal and audited as "Abort Protocol"; every other entry is ignored here.
		/// </summary>
		private void SetErrorInfo(ErrorDelegatedEventArgs args)
		{
			try
			{
				if (args.ErrorData != null && args.ErrorData.Count > 0)
				{
					// Handle Alert/Fatal Error message: for normal protocol run
					foreach (ErrorHandlingData error in args.ErrorData)
					{
                        if (error.ActionType == ErrorAction.StopProtocol)
						{
							//Fatal
							ErrorLogger.Instance.AddError(error.UniqueErrorCode, args.ModuleName, string.Format("{0}:{1}:{2}", args.ProcessName, args.OperationName, error.EndUserErrorText), LogType.Fatal);
							CoreIntergration.Instance.AddErrorToAuditTrailLog(args.ProcessName, args.OperationName, error.UniqueErrorCode, error.Name, args.ModuleName, error.EndUserErrorText, ABORT_PROTOCOL);
						}
						else if (error.ErrorCode == 0 && error.ActionType == ErrorAction.NotApplicable)
						{
							//Unexpectred Error
							ErrorLogger.Instance.AddError(error.UniqueErrorCode, args.ModuleName, string.Format("{0}:{1}:{2}", args.ProcessName, args.OperationName, args.Exception.Message), LogType.Fatal);
							CoreIntergration.Instance.AddErrorToAuditTrailLog(args.ProcessName, args.OperationName, error.UniqueErrorCode, UNKNOWN_ERROR, args.ModuleName, args.Exception.Message, ABORT_PROTOCOL);
						}
					}
				}
			}
			catch (Exception ex)
			{
				HandleException.Process(string.Format("{0}:{1}", "RunPage.cs - SetErrorInfo()", ex.Message));
			}
		}

		/// <summary>
		/// Runs on a worker and blocks until the waste-bin dialog closes. It skips the dialog when
		/// the run is not Running, when errors are pending outside the error-interrupt area, or
		/// while any module controller is handling firmware. An Abort result aborts the run as
		/// AbortedByUser.
		/// </summary>
		private void ShowWarningDialog(bool showTimer)
		{
			try
			{
				// If the dialog is already open, a request with a timer is forwarded to it as
				// ShowTimer instead of opening a second dialog.
				if (m_isDialogOpen)
				{
					if (showTimer && WarningDialogStatusChanged != null)
						WarningDialogStatusChanged(this, new WarningDialogStatusEvent { ShowTimer = true });

					return;
				}

				//Don't open dialog if protocol run is aborted by user
				if (ProtocolHandler.IsRunning != RunningState.Running)
					return;

				//Operator must lock the door before starting the run, 
				//All other run time errors during the protocol run will not close radio carousel door, 
				//so it is not needed to handle Door closing dialog
				if (m_errorInfoList.Count > 0 && ProtocolHandler.RunningProtocolArea != Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.ErrorInterruprHandler)
					return;

				// For run-time error, module controller will pause the protocol
				foreach (IModuleController moduleController in ProtocolHandler.ModuleControllers)
				{
					if (moduleController == null)
						continue;

					if (moduleController.IsControllerFWHandling)
						return;
				}

				//Close open msgbox if any
				CloseMessageBox();

				// The flag stays true for the whole blocking Invoke, so OnCloseWarningDialog can
				// close the dialog by publishing CloseDialog while it is up.
				m_isDialogOpen = true;
				// Invoke is synchronous, so result has been set by the lambda before it is tested
				// below.
				DialogResult result = DialogResult.Cancel;
				m_timeRemainingPanel.Invoke(new Action(() =>
				{
					result = LoadDialog("WasteBinDoorOpenWarningDialog", showTimer);
				}));

				m_isDialogOpen = false;

				if (result == DialogResult.Abort)
				{
					//Open progress bar dialog...
					StaticControl.Instance.ShowProgressDialog(ABORTING_PROTOCOL);

					ProtocolHandler.AbortProtocol(Agilent.Exquisitor.Compact.ProtocolServices.Result.AbortedByUser);
					CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail("Run is aborted by user after waste container lid is opened");
					EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "1200", "User abort run", "Waste bin is opened");
				}
				
				// If the error-interrupt protocol is running once the dialog closes, the progress
				// dialog is shown with the error-handler text.
				if (ProtocolHandler.IsRunning == RunningState.Running && ProtocolHandler.RunningProtocolArea == Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.ErrorInterruprHandler)
				{
					// Open progress bar dialog...
					StaticControl.Instance.ShowProgressDialog(RUNNING_ERROR_HANDLER);
				}
			}
			catch (Exception ex)
			{
                HandleException.Process(string.Format("RunPage.ShowWarningDialog: {0}", ex.Message));
			}
		}

		private void CloseMessageBox()
		{
			// Acts only when the active container is the internal message box, which it closes
			// with DialogResult.Cancel on the UI thread.
			if (CoreForm.CurrentActiveContainer == "DefaultInternalMsgBoxContainer")
			{
				m_timeRemainingPanel.Invoke(new Action(() =>
				{
					CoreForm.CloseDialog(DialogResult.Cancel);
				}));
			}
		}

		/// <summary>
		/// Close warning dialog when wastebin door is closed
		/// </summary>
		private void OnCloseWarningDialog()
		{
			try
			{
				// Publishes CloseDialog only while m_isDialogOpen says a dialog is up.
				if (m_isDialogOpen && WarningDialogStatusChanged != null)
				{
					WarningDialogStatusChanged(this, new WarningDialogStatusEvent { CloseDialog = true });
				}
			}
			catch (Exception ex)
			{
				HandleException.Process(string.Format("RunPage.OnCloseWarningDialog: {0}", ex.Message));
			}
		}

		/// <summary>
		/// Matches a row by comparing Tag strings. A process with no row, such as a skipped or
		/// sub-process, changes nothing. The matched row gets the new icon and is selected; the
		/// abort branch of ProtocolHandler_RunCompleted later repaints every index in
		/// SelectedIndexList.
		/// </summary>
		private void UpdateStepsTable(string processID, string imagePath)
		{
			int index = -1;
			index = m_protocolSteps.Items.FindIndex(d => d.Tag.ToString() == processID);
            
            if (index >= 0)
            {
				m_protocolSteps.UISuspendLayout = true;
				m_protocolSteps.Items[index].ItemImage.Path = string.Format("{0}{1}{2}", m_appPath, AppSetting.AppFolder, imagePath);
				m_protocolSteps.SelectedIndex = index;
				m_protocolSteps.UISuspendLayout = false;
			}
		}

        #endregion

        /// <summary>
        /// Moves the thermal lid to a soft-close position after a passed main run. The Z distance
        /// comes from the seal type (labware ID 13 serial starting with "&amp;" selects the volcano
        /// default), replaced by a custom value from the hot-top settings file when it is valid. It
        /// then opens the lid, moves X to the close position and Z to distance × steps/mm.
        /// </summary>
        private void PerformSoftCloseLid()
        {
			//Open progress bar dialog...
			StaticControl.Instance.ShowProgressDialog();

			ThermalCyclerModule tc = CoreIntergration.Instance.ModuleController.ThermalCycler;
			tc.CurrentOperation = null;
			// The tuning value is four bytes read as a float from index 0, in the machine's byte
			// order.
			float stepsPerMM = BitConverter.ToSingle(tc.ReadTuning(Resources.PCR_HOTTOP_Z, StepperTuning.STEPS_PER_MM_FLOAT), 0);
			int posClosed = tc.GetCompatibleCloseThermalLidPosition(SteppperMotorDimension.Z);
			double distance = DEFAULT_DISTANCE_FOR_NONVOLCANO_SEAL_IN_MM;

			bool isVolcano = false;
			if (CoreIntergration.Instance.RunDataModel.LabwareInfos != null && CoreIntergration.Instance.RunDataModel.LabwareInfos.Count > 0)
			{
				LabwareInfo labwareInfo = CoreIntergration.Instance.RunDataModel.LabwareInfos.Where(x => x.ID == 13).FirstOrDefault();

				if (labwareInfo != null)
				{
					isVolcano = labwareInfo.SerialNumber.StartsWith("&", StringComparison.OrdinalIgnoreCase);

					if (isVolcano)
					{
						distance = DEFAULT_DISTANCE_FOR_VOLCANO_SEAL_IN_MM;
					}
				}
			}

			//custom distance
			double customDistance = double.NaN;
			bool isCustomDistance = false;
			try
			{
				string hotTopLidSettingsFilePath = BluejaySettings.PathCollection.HotTopLidSettingsPath;
				bool doesFileExist = File.Exists(hotTopLidSettingsFilePath);
				if (doesFileExist)
				{
					HotTopLidSettings hotTopLidSettings = XMLSerialization.Deserialize<HotTopLidSettings>(hotTopLidSettingsFilePath);
					if (hotTopLidSettings != null)
					{
						if (isVolcano)
						{
							customDistance = hotTopLidSettings.CustomDistanceForVolcanoInMM;
						}
						else
						{
							customDistance = hotTopLidSettings.CustomDistanceForNonVolcanoInMM;
						}
						// A custom distance is accepted only if its step count lies in (0,
						// posClosed]. For example, 15 mm at 100 steps/mm is 1500 steps, which is
						// rejected when posClosed is 1400, so the default is used. Convert.ToInt32
						// rounds halves to even, so 12.5 steps becomes 12.
						int position = Convert.ToInt32(customDistance * stepsPerMM);
						if (position <= 0 || position > posClosed)
						{
							DebugLogger.Instance.AddDebug(string.Format("Got invalid custom distance {0}mm", customDistance));
						}
						else
						{
							isCustomDistance = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - ProtocolHandler_RunCompleted: Exception when getting custom distance:" + ex.Message);
			}

			if (isCustomDistance)
			{
				distance = customDistance;
			}

			DebugLogger.Instance.AddDebug(string.Format("Using {0}mm for soft close", distance));

			tc.OpenLid();
			tc.Goto(SteppperMotorDimension.X, tc.GetCompatibleCloseThermalLidPosition(SteppperMotorDimension.X));
			tc.Goto(SteppperMotorDimension.Z, Convert.ToInt32(distance * stepsPerMM));

			StaticControl.Instance.CloseProgressDialog();
        }

		/// <summary>
		/// Wraps a firmware error, firmware warning or system error in ErrorDelegatedEventArgs with
		/// the fixed placeholders 0, "None" and "System", taking handling data from ErrorLibrary.
		/// Any other type, or null, returns null, and callers then fall back to plain logging.
		/// </summary>
		private ErrorDelegatedEventArgs GetErrorDelegatedEventArgs(System.Exception ex)
		{

			if (ex == null)
			{
				return null;
			}

			List<ErrorHandlingData> errorInfoList = new List<ErrorHandlingData>();

			if (ex is FirmwareErrorException)
			{
				FirmwareErrorException fwException = ex as FirmwareErrorException;

				if (fwException != null)
				{
					return new ErrorDelegatedEventArgs(
						fwException,
						ErrorLibrary.Instance.GetErrorHandling(fwException.ModuleName, fwException.ErrorBits),
						fwException.ModuleName,
						0,
						"None",
						"System",
						fwException.ErrorBits,
						true);
				}
			}

			else if (ex is FirmwareWarningException)
			{
				FirmwareWarningException warningException = ex as FirmwareWarningException;

				if (warningException != null)
				{
					return new ErrorDelegatedEventArgs(
						warningException,
						ErrorLibrary.Instance.GetWarningHandling(warningException.ModuleName, warningException.ErrorBits),
						warningException.ModuleName,
						0,
						"None",
						"System",
						warningException.ErrorBits,
						true);
				}
			}

			else if (ex is SystemErrorException)
			{
				SystemErrorException systemException = ex as SystemErrorException;

				if (systemException != null)
				{
					return new ErrorDelegatedEventArgs(
						systemException,
						ErrorLibrary.Instance.GetSystemHandling(systemException.ModuleName, systemException.ErrorName),
						systemException.ModuleName,
						0,
						"None",
						"System",
						null,
						true);
				}
			}

			return null;
		}

		/// <summary>
		/// Returns false without scanning when the instrument is in error or the dislodged-seal
		/// simulation is on; either result leads to the seal-not-detected abort in
		/// DetectThermalCyclerSeal. The lid is opened before the scan.
		/// </summary>
		private bool PerformScanning()
		{
			if (IsInstrumentError())
			{
				return false;
			}

			CoreIntergration.Instance.ModuleController.ThermalCycler.OpenLid();

			if (AppSetting.SimulateThermalCyclerSealDislodged)
			{
				return false;
			}

			return GetBarcodeThermalCyclerSeal();
		}

		/// <summary>
		/// Scans the barcode station for labware ID 13, then its retry location if the first scan
		/// is empty and retry is allowed. A no-data barcode warning is swallowed and leaves the
		/// barcode empty, while any other scan exception is rethrown. A non-empty barcode means the
		/// seal is present.
		/// </summary>
		private bool GetBarcodeThermalCyclerSeal()
		{
			if (IsInstrumentError())
			{
				return false;
			}

			BarcodeStation barcodeStation = 
				CoreIntergration.Instance.ModuleController.Configuration.BarcodeInfo.Where(station => station.LabwareID == 13).FirstOrDefault();
			if (barcodeStation == null)
			{
				return false;
			}

			string barcode = string.Empty;

			// Try scanning the install location
			try
			{
				barcode = CoreIntergration.Instance.ModuleController.Barcode.RetrieveBarcodeAt(barcodeStation.Location, true);

			}
			catch (System.Exception ex)
			{
				HandleException.Process(string.Format("GetBarcodeThermalCyclerSeal Error when scanning {0}: {1}", barcodeStation.Location, ex.Message));

				if (!IsBarcodeWarningNoData(ex.InnerException))
				{
					// A bare throw keeps the original stack trace for DetectThermalCyclerSeal's
					// catch.
					throw;
				}
			}

			if (IsInstrumentError())
			{
				return false;
			}

			// Barcode library scanned succesfully 
			if (barcode.Length > 0)
			{
				return true;
			}
			// If not obstruction, and allow retry, try scanning the retry location
			else if (barcodeStation.AllowRetry)
			{
				try
				{
					barcode = CoreIntergration.Instance.ModuleController.Barcode.RetrieveBarcodeAt(barcodeStation.RetryLocation, true);
				}
				catch (System.Exception ex)
				{
					HandleException.Process(string.Format("GetBarcodeThermalCyclerSeal Retry Error when scanning {0}: {1}", barcodeStation.RetryLocation, ex.Message));

					if (!IsBarcodeWarningNoData(ex.InnerException))
					{
						throw;
					}
				}
				return barcode.Length > 0;
			}
			else
			{ 
				return false;
			}
		}

		private bool IsInstrumentError()
		{
			return StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error;
		}

		/// <summary>
		/// Callers pass the scan exception's InnerException. One AbortOperationException layer is
		/// unwrapped, and the result is true only for a firmware warning from the module with
		/// dictionary key 3 whose first warning entry has error code 118. When no module name
		/// matches, FirstOrDefault returns a default pair with key 0, so the result is false.
		/// </summary>
		private bool IsBarcodeWarningNoData(System.Exception ex)
		{
			if (ex is AbortOperationException)
			{
				ex = ex.InnerException;
			}

			if (ex is FirmwareWarningException)
			{
				FirmwareWarningException exception = ex as FirmwareWarningException;

				if (exception != null)
				{
					KeyValuePair<byte, string> module = Agilent.Exquisitor.Compact.BlueJay.ModuleName.ModuleDictionary.Where(d => d.Value == exception.ModuleName).FirstOrDefault();

					if (module.Key == 3)
					{
						List<ErrorHandlingData> warningList = ErrorLibrary.Instance.GetWarningHandling(exception.ModuleName, exception.ErrorBits);
						return warningList.First().ErrorCode == 118;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Worker started by the Yes click. It scans for the seal with teaching mode on, parks the
		/// gantry at Y 0 then X 0, and either aborts on a missing seal or continues to
		/// CompleteRunHandling. Firmware and system exceptions are routed into
		/// ProtocolHandler_ErrorDelegated. The finally block always turns teaching mode off and
		/// releases delCompleteRunAction's wait.
		/// </summary>
		private void DetectThermalCyclerSeal()
		{
			try
			{
				m_waitForDetectTcsToComplete = new AutoResetEvent(false);

				CoreIntergration.Instance.InstrumentCalibration.TravelPath.TeachingMode = true;

				bool result = PerformScanning();

				CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Y, 0);
				CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.X, 0);

				// An instrument error stops here; the finally block still runs, but
				// CompleteRunHandling below is not reached.
				if (IsInstrumentError())
				{
					return;
				}

				if (!result)
				{
					AbortRunOnThermalCyclerSealNotDetected();
					return;
				}
			}
			catch (System.Exception ex)
			{
				ErrorDelegatedEventArgs errorDelegatedEventArgs = null;

				if (ex is FirmwareErrorException || ex is FirmwareWarningException || ex is SystemErrorException)
				{
					errorDelegatedEventArgs = GetErrorDelegatedEventArgs(ex);
				}
				else if (ex is AbortOperationException)
				{
					errorDelegatedEventArgs = GetErrorDelegatedEventArgs(ex.InnerException);
				}

				if (errorDelegatedEventArgs != null)
				{
					ProtocolHandler_ErrorDelegated(this, errorDelegatedEventArgs);
					return;
				}

				//Close progress bar dialog...
				StaticControl.Instance.CloseProgressDialog();
				HandleException.Process(string.Format("Error RunPage.cs - DetectThermalCyclerSeal: {0}", ex.Message));
				DebugLogger.Instance.AddDebug(ex.ToString());
				return;
			}
			finally
			{
				CoreIntergration.Instance.InstrumentCalibration.TravelPath.TeachingMode = false;
				m_waitForDetectTcsToComplete.Set();
				m_waitForDetectTcsToComplete = null;
			}

			// Reached only when the seal was found and no branch above returned.
			CompleteRunHandling();
		}

		/// <summary>
		/// The flag is set before anything else so that delCompleteRunAction, started at the end,
		/// takes the thermal-cycler hold path. StartCompleteThread is called without the diagnostic
		/// prompt, since the cause is already known.
		/// </summary>
		private void AbortRunOnThermalCyclerSealNotDetected()
		{
			m_abortedByThermalCyclerSealNotDetected = true;
			
			ProtocolHandler.AbortProtocol(Agilent.Exquisitor.Compact.ProtocolServices.Result.Aborted);

			// Open progress bar dialog...
			StaticControl.Instance.ShowProgressDialog(ABORTING_PROTOCOL);

			Agilent.Instrumentation.Framework.Core.Logger.ErrorLogger.Instance.AddError(
				RUN_PROTOCOL_ID_ERR1, "BARCODE", string.Format("System:None:{0} {1}", RUN_PROTOCOL_CAUSE_ERR1, RUN_PROTOCOL_ACTION_ERR1), LogType.Trap);

			CoreIntergration.Instance.AddErrorToAuditTrailLog(
				"System", "None", RUN_PROTOCOL_ID_ERR1, "TCS_NOT_DETECTED", "BARCODE", string.Format("{0} {1}", RUN_PROTOCOL_CAUSE_ERR1, RUN_PROTOCOL_ACTION_ERR1), ABORT_PROTOCOL);

			m_yesButton.Invoke(myUpdate, YES_BUTTON, UIVISIBLE, FALSE);
			m_completeRunSampleText.Invoke(myUpdate, COMPLETE_RUN_SAMPLE_TEXT, MAIN_TEXT, UNABLE_TO_COLLECT_SAMPLE);

			m_isComplete = false;
			StartCompleteThread(false, false);
		}

		/// <summary>
		/// Posts the cause, reference ID and action to the UI thread. It runs on its own thread, so
		/// teardown is not blocked while the box is open.
		/// </summary>
		private void PromptUserOnThermalCyclerSealNotDetected()
		{
			m_timeRemainingPanel.Invoke(new Action(() =>
			{
				ShowMessageBox(string.Format("{0} (Ref: {1}){2}{2}{3}", RUN_PROTOCOL_CAUSE_ERR1, RUN_PROTOCOL_ID_ERR1, Environment.NewLine, RUN_PROTOCOL_ACTION_ERR1), MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
				ComponentLock = false;
			}));
		}

		/// <summary>
		/// Sets zone A to the holding temperature. Firmware and system exceptions are routed into
		/// ProtocolHandler_ErrorDelegated, and every failure returns false, which skips the
		/// turn-off countdown.
		/// </summary>
		private bool SetThermalCyclerTemperature(float holdingTemperature)
		{
			try
			{
				ModulesController.ThermalCycler.SetTemperature(ThermalZone.ZoneA, holdingTemperature);
				DebugLogger.Instance.AddDebug(String.Format("ThermalCycler temperature set to {0}C", holdingTemperature));
				return true;
			}
			catch (System.Exception ex)
			{
				ErrorDelegatedEventArgs errorDelegatedEventArgs = null;

				if (ex is FirmwareErrorException || ex is FirmwareWarningException || ex is SystemErrorException)
				{
					errorDelegatedEventArgs = GetErrorDelegatedEventArgs(ex);
				}
				else if (ex is AbortOperationException)
				{
					errorDelegatedEventArgs = GetErrorDelegatedEventArgs(ex.InnerException);
				}

				if (errorDelegatedEventArgs != null)
				{
					ProtocolHandler_ErrorDelegated(this, errorDelegatedEventArgs);
					return false;
				}

				HandleException.Process(String.Format("Error RunPage.cs - SetThermalCyclerTemperature: {0}", ex.Message));
				DebugLogger.Instance.AddDebug(ex.ToString());
			}
			return false;
		}

		/// <summary>
		/// Creates at most one countdown; calls made while one exists are ignored. The timeout is
		/// in seconds, so 7200 gives an interval of 7,200,000 ms and a single tick that turns the
		/// cycler off.
		/// </summary>
		private void CountDownToTurnOffThermalCycler(int timeout)
		{
			try
			{
				if (m_turnOffThermalCyclerCountdownTimer == null)
				{
					m_turnOffThermalCyclerCountdownTimer = new System.Windows.Forms.Timer();
					m_turnOffThermalCyclerCountdownTimer.Interval = timeout * 1000; /* convert seconds to milliseconds */
					m_turnOffThermalCyclerCountdownTimer.Tick += new EventHandler(TurnOffThermalCyclerCountdownTimer_Tick);
					m_turnOffThermalCyclerCountdownTimer.Enabled = true;
					DebugLogger.Instance.AddDebug(String.Format("Start count down to turn off ThermalCycler in {0} seconds", timeout));
				}
			}
			catch (Exception ex)
			{
				HandleException.Process(String.Format("Error RunPage.cs - CountDownToTurnOffThermalCycler: {0}", ex.Message));
			}
		}

		/// <summary>
		/// Disabling and unhooking before Dispose stops any further tick. Nulling the field tells
		/// OnDispose and InstrumentDoor_Opened that no hold is pending.
		/// </summary>
		private void DisposeTimerToTurnOffThermalCycler()
		{
			if (m_turnOffThermalCyclerCountdownTimer != null)
			{
				m_turnOffThermalCyclerCountdownTimer.Enabled = false;
				m_turnOffThermalCyclerCountdownTimer.Tick -= new EventHandler(TurnOffThermalCyclerCountdownTimer_Tick);
				m_turnOffThermalCyclerCountdownTimer.Dispose();
				m_turnOffThermalCyclerCountdownTimer = null;
			}
		}

		/// <summary>
		/// Disposes the countdown before stopping the temperature, so the timer cannot fire again
		/// after a door-open or tab-close shutdown.
		/// </summary>
		private void TurnOffThermalCycler(string message)
		{
			try
			{
				DisposeTimerToTurnOffThermalCycler();
				ModulesController.ThermalCycler.StopTemperature();

				if (!String.IsNullOrEmpty(message))
				{
					DebugLogger.Instance.AddDebug(String.Format("Thermal Cycler is turned off due to {0}", message));
				}
			}
			catch (System.Exception ex)
			{
				HandleException.Process(String.Format("RunPage.TurnOffThermalCycler({0}): {1}", message, ex.Message));
			}
		}

		/// <summary>
		/// Returns the defaults unchecked when the file is missing. Loaded values are
		/// range-checked: a temperature outside 4–99 falls back to 12 (for example, 2 becomes 12),
		/// and a timeout of zero or less falls back to 7200. If loading throws, the defaults stay.
		/// </summary>
		private void GetThermalCyclerFeatureSettings(out float holdingTemperature, out int timeout)
		{
			float temperature = DEFAULT_THERMALCYCLER_TEMPERATURE;
			int time = DEFAULT_THERMALCYCLER_TIMEOUT_SECONDS;
			try
			{
				string featureSettingsPath = BluejaySettings.PathCollection.FeatureSettingsPath;
				bool doesFileExist = File.Exists(featureSettingsPath);
				if (!doesFileExist)
				{
					holdingTemperature = DEFAULT_THERMALCYCLER_TEMPERATURE;
					timeout = DEFAULT_THERMALCYCLER_TIMEOUT_SECONDS;
					return;
				}

				FeatureSettings featureSettings = XMLSerialization.Deserialize<FeatureSettings>(featureSettingsPath);
				if (featureSettings != null)
				{
					temperature = featureSettings.ThermalCyclerHoldingTemperature;
					time = featureSettings.ThermalCyclerHoldingTimeout;
				}
			}
			catch (Exception ex)
			{
				HandleException.Process(String.Format("Error RunPage.cs - GetThermalCyclerFeatureSettings: Exception when getting custom values: {0}", ex.Message));
			}

			if (temperature < 4 || temperature > 99)
			{
				DebugLogger.Instance.AddDebug(string.Format("Got invalid custom thermal cycler holding temperature {0}C", temperature));
				temperature = DEFAULT_THERMALCYCLER_TEMPERATURE;
			}

			holdingTemperature = temperature;

			if (time <= 0)
			{
				DebugLogger.Instance.AddDebug(string.Format("Got invalid custom thermal cycler holding timeout {0} seconds", time));
				time = DEFAULT_THERMALCYCLER_TIMEOUT_SECONDS;
			}

			timeout = time;
		}
	
		#region EventSubscription

		/// <summary>
		/// Acts only while the handler is not Idle. After confirmation it aborts as AbortedByUser
		/// and always writes the audit and event entries, even when AbortProtocol throws. The
		/// outcome reaches the page through ProtocolAborted and RunCompleted.
		/// </summary>
		[EventSubscription("RunPage.StopButton.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
		public void StopButton_OnClick(object sender, EventArgs e)
		{
			try
			{
				if (ProtocolHandler.IsRunning != RunningState.Idle)
				{
					if (ShowMessageBox("Are you sure you want to abort the protocol run?", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.YesNo) == DialogResult.Yes)
					{
						ComponentLock = false;
						try
						{
							//Open progress bar dialog...
							StaticControl.Instance.ShowProgressDialog();

							ProtocolHandler.AbortProtocol(Agilent.Exquisitor.Compact.ProtocolServices.Result.AbortedByUser);
						}
						catch (Exception ex1)
						{
							HandleException.Process("RunPage.cs - StopButton_OnClick() : ProtocolHandler.Abort" + ex1.Message);
						}

						CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail("Run is aborted by user.");
						EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "1200", "User abort run", "");
					}
					else
					{
						ComponentLock = false;
					}
				}
			}
			catch (FirmwareErrorException ex2)
			{
				HandleException.Process("RunPage.cs - StopButton_OnClick() : FirmwareErrorException " + ex2.Message);
			}
			catch (FailedResetException ex3)
			{
				HandleException.Process("RunPage.cs - StopButton_OnClick() : NoRetryException " + ex3.Message);
			}
			catch (Exception ex)
			{
				HandleException.Process("RunPage.cs - StopButton_OnClick() : " + ex.Message);
			}
		}

		/// <summary>
		/// Disables the trigger button while PopulateAndTriggerError runs and re-enables it
		/// afterwards.
		/// </summary>
		[EventSubscription("RunPage.TriggerButton.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
		public void TriggerButton_OnClick(object sender, EventArgs e)
		{
			try
			{
				if (!string.IsNullOrEmpty(m_errorTextBox.MainText))
				{
					m_triggerButton.UIEnabled = false;
					PopulateAndTriggerError(m_errorTextBox.MainText);
					m_triggerButton.UIEnabled = true;
				}
                else
                {
					if (ShowMessageBox("Please input error text!", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK) == DialogResult.OK)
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
        /// Confirms sample collection after a passed run. It clears the current operation on four
        /// modules, stops the hold timer, logs the hold time, warns when the hold exceeds the
        /// configured hours, and then starts the seal check on a worker unless the instrument is in
        /// error.
        /// </summary>
        [EventSubscription("RunPage.YesButton.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void YesButton_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Call to clear the display string for READY CODE 7400, 7401, 7407, 7409, 740D, 740F.
                CoreIntergration.Instance.ModuleController.GantryXYZ.CurrentOperation = null;
                CoreIntergration.Instance.ModuleController.Pipette.CurrentOperation = null;
                CoreIntergration.Instance.ModuleController.ThermalCycler.CurrentOperation = null;
                CoreIntergration.Instance.ModuleController.HSM.CurrentOperation = null;

                SetTimeRemainingTimer(false);

                // Sample hold time since the run completed
                TimeSpan totalSecond = DateTime.UtcNow - m_startRecordTime;
                string secondCompleteTime = string.Empty;
                // Holds of a day or more add a day count: 26 h 5 min shows "Sample hold time is
                // 1day 02:05:00".
                if (totalSecond.TotalDays < 1)
                    secondCompleteTime = string.Format("Sample hold time is {0:D2}:{1:D2}:{2:D2}", totalSecond.Hours, totalSecond.Minutes, totalSecond.Seconds);
                else
                    secondCompleteTime = string.Format("Sample hold time is {0}day {1:D2}:{2:D2}:{3:D2}", totalSecond.Days, totalSecond.Hours, totalSecond.Minutes, totalSecond.Seconds);
                
                DebugLogger.Instance.AddDebug(secondCompleteTime);
                CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(secondCompleteTime);
                
                // Compared in fractional hours: with a limit of 24, a 24.5-hour hold triggers the
                // warning. The box has only OK, so Cancel comes from CloseMessageBox closing it,
                // which ends the click.
                if (totalSecond.TotalHours > CoreIntergration.Instance.ControlSettings.HoldTimeBeforeCollectSample)
                {
                    DialogResult userSelect = ShowMessageBox(string.Format("Library storage has exceeded {0} hours. Remove samples immediately.",
                        CoreIntergration.Instance.ControlSettings.HoldTimeBeforeCollectSample), MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK);
                    ComponentLock = false;
                    if (userSelect == DialogResult.Cancel)
                        return;
                }

                if (IsInstrumentError())
                {
                    return;
                }

                // Open progress bar dialog...
                StaticControl.Instance.ShowProgressDialog();

                Thread thread = new Thread(new ThreadStart(DetectThermalCyclerSeal));
                thread.Start();
            }
            catch (Exception ex)
            {
                HandleException.Process("RunPage.cs - YesButton_OnClick() : " + ex.Message);
            }
        }

		#endregion

		#region Event Handler

		/// <summary>
		/// Runs on the UI thread as a Forms timer tick. While counting down it decrements until
		/// zero, then re-reads ProtocolHandler.RemainingTime so the display catches up with the
		/// handler. After a pass it counts up by one second per tick.
		/// </summary>
		private void TimerRemainingTick(object sender, EventArgs e)
		{
			try
			{
				TimeSpan time;
				string elapsedTime = string.Empty;

				if (!m_increaseTime)
				{
					if (m_timeRemaining > 0)
					{
						m_timeRemaining = m_timeRemaining - 1;
					}
					else
					{
						m_timeRemaining = ProtocolHandler.RemainingTime;
					}
				}
				else
				{
					m_timeRemaining = m_timeRemaining + 1;
				}

				// Invoke from the thread that owns the control runs the action at once, so the
				// display shows this tick's value.
				m_timeRemainingPanel.Invoke(new Action(() =>
				{
					time = new TimeSpan(0, 0, m_timeRemaining);
					elapsedTime = string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
					m_timeRemainingText.Invoke(myUpdate, TIME_REMAINING_TEXT, MAIN_TEXT, elapsedTime);
				}));
			}
			catch (Exception ex)
			{
				HandleException.Process("RunPage.cs - tmrTimeRemaining_Tick : " + ex.Message);
			}
		}

		#region ProtocolHandlerEventHandlers

		/// <summary>
		/// Fired when any process started
		/// </summary>
		/// <param name="sender">Object that fired this event</param>
		/// <param name="e">EventArgs that contains the event data</param>
		private void ProtocolHandler_ProcessStarted(object sender, Agilent.Exquisitor.Compact.ProtocolServices.ProcessStartedEventArgs e)
		{
			// The sender is cast to Process. An error-interrupt process stops the timer and shows
			// the error-handler progress dialog, and completion-area processes are ignored. A main
			// process starts the timer only when it is index 0 in MainProgram and a run time is
			// known, and its row gets the run icon.
			try
			{
				string logMessage = string.Empty;
				Process process = (Process)sender;

				if (e != null)
				{
					//No need to update UI/Action for warning recover
					if (e.Area == Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.ErrorInterruprHandler)
					{
						m_timeRemainingPanel.Invoke(new Action(() =>
						{
							SetTimeRemainingTimer(false);

							//Open progress bar dialog...
							StaticControl.Instance.ShowProgressDialog(RUNNING_ERROR_HANDLER);
						}));
                       
					}
					else
					{
						if (e.Area == Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.Completion)
							return;


						// Processes that are not direct entries of MainProgram, such as
						// sub-processes, get index -1, so they never start the timer.
						int index = ProtocolHandler.Protocol.MainProgram.FindIndex(p => p.ID == process.ID);
						m_timeRemainingPanel.Invoke(new Action(() =>
						{
							if (m_triggerTimer && index == 0)
							{
								if (m_tmrTimeRemaining != null && !m_tmrTimeRemaining.Enabled)
								{
									m_tmrTimeRemaining.Enabled = true;
								}
							}
							UpdateStepsTable(process.ID.ToString(), RUN_ICON_IMAGEPATH);
						}));
					}

					// The log line is prefixed "Parallel" or "Sub" for sub-processes, according to
					// their behaviour.
					if (e.IsSubProcess && e.ProcessBehavior == Agilent.Exquisitor.Compact.Infrastructure.ProcessBehaviour.Parallel)
						logMessage = string.Format("Parallel {0} has started.", process.Name);
					else if (e.IsSubProcess && e.ProcessBehavior == Agilent.Exquisitor.Compact.Infrastructure.ProcessBehaviour.Sequential)
						logMessage = string.Format("Sub {0} has started.", process.Name);
					else
						logMessage = string.Format("{0} has started.", process.Name);

					Logger.Instance.LogData(new LogData { Description = logMessage, Class = LogDataType.Operation, Process = process.Name, Operation = process.ID.ToString() });
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - ProtocolHandler_ProcessStarted: " + ex.Message);
			}
		}

		/// <summary>
		/// Fired when any process completed
		/// </summary>
		/// <param name="sender">Object that fired this event</param>
		/// <param name="e">EventArgs that contains the event data</param>
		private void ProtocolHandler_ProcessCompleted(object sender, Agilent.Exquisitor.Compact.ProtocolServices.ProcessCompletedEventArgs e)
		{
			// An error-interrupt process closes the progress dialog if it is showing, and
			// completion-area processes are ignored. A main process gets the blue icon back and
			// its completion is logged with the same prefixes used at start.
			try
			{
				Process process = (Process)sender;
				string logMessage = string.Empty;

				if (e != null)
				{
					if (e.Area == Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.ErrorInterruprHandler)
					{
						if (StaticControl.Instance.isProgressDialogON)
						{
							//close progress bar dialog...
							StaticControl.Instance.CloseProgressDialog();
						}
					}
					else
					{
						if (e.Area == Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.Completion)
							return;

						m_timeRemainingPanel.Invoke(new Action(() =>
						{
							UpdateStepsTable(process.ID.ToString(), WHITE_ICON_IMAGEPATH);
						}));

						if (e.IsSubProcess && e.ProcessBehavior == Agilent.Exquisitor.Compact.Infrastructure.ProcessBehaviour.Parallel)
							logMessage = string.Format("Parallel {0} has completed.", process.Name);
						else if (e.IsSubProcess && e.ProcessBehavior == Agilent.Exquisitor.Compact.Infrastructure.ProcessBehaviour.Sequential)
							logMessage = string.Format("Sub {0} has completed.", process.Name);
						else
							logMessage = string.Format("{0} has completed.", process.Name);

						Logger.Instance.LogData(new LogData { Description = logMessage, Class = LogDataType.Operation, Process = process.Name, Operation = process.ID.ToString() });
					}
				}

			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - ProtocolHandler_ProcessCompleted: " + ex.Message);
				ComponentLock = false;
			}
		}

		/// <summary>
		/// Fired when any error event triggered from module controller
		/// </summary>
		/// <param name="sender">Object that fired this event</param>
		/// <param name="e">EventArgs that contains the event data</param>
		private void ProtocolHandler_ErrorDelegated(object sender, ErrorDelegatedEventArgs e)
		{
			// Central error path. It first closes the warning dialog and any message box, then
			// branches on the handler's state: log only when Idle, collect during the
			// error-interrupt protocol, abort and tear down when the error handler was aborted,
			// and, during a run, pause or abort. States not listed are ignored.
			try
			{
				if (e != null)
				{
					OnCloseWarningDialog();
					CloseMessageBox();
					
					if (e.Exception != null)
					{
						if (e.Exception is Agilent.Exquisitor.Compact.Infrastructure.UserAbortedException)
						{
							// A user abort is rethrown as a plain exception so that the catch
							// below only logs it and no error dialog or abort branch runs.
							throw new Exception(e.Exception.Message);
						}
					}


					if (ProtocolHandler.IsRunning == RunningState.Idle)
					{
						//Not running, capture all ErrorDelegatedEventArgs
						SetErrorInfo(e);
					}
					else if (ProtocolHandler.RunningProtocolArea == Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.ErrorInterruprHandler)
					{
						SetErrorInfo(e);

						if (m_errorInfoList != null)
						{
							m_errorInfoList.Add(e);
						}
					}
					// If run is not aborted, then error handler is invalid,
					else if (ProtocolHandler.IsRunning == RunningState.ErrorHandlerAborted)
					{
						// In this state the run is aborted outright. The complete panel reports
						// "Unable to collect sample." and teardown starts without the diagnostic
						// prompt.
						ProtocolHandler.AbortProtocol(Agilent.Exquisitor.Compact.ProtocolServices.Result.Aborted);
						StaticControl.Instance.ShowProgressDialog(ABORTING_PROTOCOL);

						SetErrorInfo(e);

						if (m_errorInfoList != null)
						{
							m_errorInfoList.Add(e);
						}

						m_yesButton.Invoke(myUpdate, YES_BUTTON, UIVISIBLE, FALSE);
						m_completeRunSampleText.Invoke(myUpdate, COMPLETE_RUN_SAMPLE_TEXT, MAIN_TEXT, UNABLE_TO_COLLECT_SAMPLE);

						m_timeRemainingPanel.Invoke(new Action(() => { SetTimeRemainingTimer(false); }));
						m_isComplete = false;
						StartCompleteThread(false, false);
					}
					else if (ProtocolHandler.IsRunning == RunningState.Running || ProtocolHandler.IsRunning == RunningState.Pause || ProtocolHandler.IsRunning == RunningState.WaitErrorDialog)
					{
						// Recoverable errors, meaning not idle errors and with no StopProtocol
						// action, open the error panel and pause. For example, ErrorData holding
						// one StopProtocol entry takes the else branch, which shows "Aborting
						// run..." and only logs.
						if (!e.IsIdleErrors && (e.ErrorData == null || !e.ErrorData.Any(error => error.ActionType == ErrorAction.StopProtocol)))
						{
							AutoResetEvent waitForUserResponse = null;

							m_timeRemainingPanel.Invoke(new Action(() =>
							{
								waitForUserResponse = AddError(e);
								LoadForm("RunTimeErrorPanel", "ErrorDialog", ErrorList);
								ShowContainer("RunTimeErrorPanel", true);
								StaticControl.Instance.IsErrorPanelVisible = true;
							}));

							//Add to the list, so that it can called by warning dialog once it wakes up
							if (m_errorInfoList != null)
							{
								m_errorInfoList.Add(e);
							}

							// Blocks the thread that raised the event until the error dialog sets
							// the handle that AddError stored with this error.
							waitForUserResponse.WaitOne();
						}
						else
						{
							CoreIntergration.Instance.StopPCRRunTimeInfoThread();
							StaticControl.Instance.ShowProgressDialog(ABORTING_PROTOCOL);
							SetErrorInfo(e);

							if (m_errorInfoList != null)
							{
								m_errorInfoList.Add(e);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - ProtocolHandler_ErrorDelegated: " + ex.Message);
			}
		}

		/// <summary>
		/// Fired when any operation started
		/// </summary>
		/// <param name="sender">Object that fired this event</param>
		/// <param name="e">EventArgs that contains the event data</param>
		private void ProtocolHandler_OperationStarted(object sender, Agilent.Exquisitor.Compact.ProtocolServices.OperationStartedEventArgs e)
		{
			// Completion-area operations are ignored. The operation is looked up by ID among the
			// main processes, and a PCR operation starts the PCR run-time info thread.
			try
			{
				if (e.Area == Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.Completion)
					return;

				if (e != null && e.OperationID > 0)
				{
					Process process = ProtocolHandler.Protocol.MainProgram.FirstOrDefault(p => p.Operations.Any(o => o.ID == e.OperationID));
					if (process != null)
					{
						Operation operation = process.Operations.FirstOrDefault(o => o.ID == e.OperationID);
						if (operation != null)
						{
							//Check if it is  OnHeat operation
							if (operation.GetType() == typeof(OnHeat))
							{

							}
							else if (operation.GetType() == typeof(PCR))
							{
								CoreIntergration.Instance.StartPCRRunTimeInfoThread();
							}

						}
					}
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - ProtocolHandler_OperationStarted: " + ex.Message);
			}
		}

		/// <summary>
		/// Fired when any operation completed
		/// </summary>
		/// <param name="sender">Object that fired this event</param>
		/// <param name="e">EventArgs that contains the event data</param>
		private void ProtocolHandler_OperationCompleted(object sender, Agilent.Exquisitor.Compact.Infrastructure.OperationCompletedEventArgs e)
		{
			// Uses the handler's current area rather than the event's. A PCR operation that
			// completes stops the PCR info thread, and any completed operation is logged by ID.
			try
			{
				if (ProtocolHandler.RunningProtocolArea == Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.Completion)
					return;

                #region Operation completed - Check if the OffHeat operation complete
                if (e != null)
				{
					if (e.ID > 0)
					{
						Process process = ProtocolHandler.Protocol.MainProgram.FirstOrDefault(p => p.Operations.Any(o => o.ID == e.ID));
						if (process != null)
						{
							Operation operation = process.Operations.FirstOrDefault(o => o.ID == e.ID);
							if (operation != null)
							{
								if (operation.GetType() == typeof(OffHeat))
								{
								}
								else if (operation.GetType() == typeof(PCR))
								{
									CoreIntergration.Instance.StopPCRRunTimeInfoThread();
								}
							}
						}
					}

                    if (e.Operation != null)
                    {
						Logger.Instance.Log(new LogData { Class = LogDataType.Operation, Description = string.Format("Completed: {0}", e.ID.ToString()) });
                    }
				}
				#endregion
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - ProtocolHandler_OperationCompleted: " + ex.Message);
			}
		}

		/// <summary>
		/// Fired when protocol completed
		/// </summary>
		/// <param name="sender">Object that fired this event</param>
		/// <param name="e">EventArgs that contains the event data</param>
		private void ProtocolHandler_RunCompleted(object sender, RunCompletedEventArgs e)
		{
			// Handles both protocol areas. After the completion protocol it finishes the
			// collection flow. After the main program it either tears down an aborted run or
			// starts the hold timer and soft-closes the lid for a passed run.
			try
			{
				OnCloseWarningDialog();
				CloseMessageBox();

				if (e.ProtocolArea == Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.Completion)
				{
					if (e.Result == Agilent.Exquisitor.Compact.ProtocolServices.Result.Passed)
					{
						// Must be true before delCompleteRunAction runs inline below, so that it
						// re-initialises the system and starts the chiller countdown.
						m_isComplete = true;

						if (CoreIntergration.Instance.RunDataModel.RunMode == RunMode.Pre_PCROnly)
						{
							CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail("Sample input has been transferred to PCR plate.");
						}
						else
						{
							CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail("Sample output transferred from PCR plate to sample output strip tube.");
						}

						#region Complete Run progress

						try
						{
							// Created before the inline teardown because that teardown starts
							// CountDownToTurnOffChiller, which waits on this handle until the
							// final texts are set.
							m_waitForLibrariesAreReady = new AutoResetEvent(false);
							delCompleteRunAction(false, true);

							if (CoreIntergration.Instance.RunDataModel.RunMode == RunMode.Pre_PCROnly)
							{
								m_completeRunText.Invoke(myUpdate, COMPLETE_RUN_TEXT, MAIN_TEXT, "Pre-PCR Steps Completed!");
								m_completeRunSampleText.Invoke(myUpdate, COMPLETE_RUN_SAMPLE_TEXT, MAIN_TEXT, "Please transfer all labware\n to the Post-PCR instrument.");
							}
							else if (CoreIntergration.Instance.RunDataModel.RunMode == RunMode.Post_PCROnly)
							{
								m_completeRunText.Invoke(myUpdate, COMPLETE_RUN_TEXT, MAIN_TEXT, "Post-PCR Steps Completed!");
								m_completeRunSampleText.Invoke(myUpdate, COMPLETE_RUN_SAMPLE_TEXT, MAIN_TEXT, "Libraries are ready.");
								m_completeRunImage.Invoke(myUpdate, COMPLETE_RUN_IMAGE, UIVISIBLE, TRUE);
							}
							else
							{
								m_completeRunSampleText.Invoke(myUpdate, COMPLETE_RUN_SAMPLE_TEXT, MAIN_TEXT, "Libraries are ready.");		
								m_completeRunImage.Invoke(myUpdate, COMPLETE_RUN_IMAGE, UIVISIBLE, TRUE);
							}
						}
						finally
						{
							// Set in finally so that the chiller countdown is released even if a
							// text update throws. The field is then nulled for the next run.
							m_waitForLibrariesAreReady.Set();
							m_waitForLibrariesAreReady = null;
						}
						#endregion
					}
					else
					{
						// A failed completion protocol starts teardown with the diagnostic prompt
						// allowed.
						m_isComplete = false;
						m_completeRunSampleText.Invoke(myUpdate, COMPLETE_RUN_SAMPLE_TEXT, MAIN_TEXT, "Failed to collect the libraries.");
						StartCompleteThread(false, true);
					}

					return;
				}

				// From here on the event concerns the main program, and only Passed counts as
				// complete.
				m_isComplete = e.Result == Agilent.Exquisitor.Compact.ProtocolServices.Result.Passed;

				if (!m_isComplete)
				{
					//Close progress bar dialog...
					if (StaticControl.Instance.isProgressDialogON)
					{
						StaticControl.Instance.CloseProgressDialog();
					}

					DebugLogger.Instance.AddDebug("ProtocolHandler_RunCompleted: Abort state");
					// A fatal error is only audited. Otherwise, if the protocol has an error
					// handler and the user did not abort, the user is told whether the handler
					// succeeded.
					if (e.Result == Agilent.Exquisitor.Compact.ProtocolServices.Result.FatalError)
					{
						CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail("Core module encountered error, will not execute protocol error handler.");
					}
                    else if (ProtocolHandler.HasErrorHandler && e.Result != Agilent.Exquisitor.Compact.ProtocolServices.Result.AbortedByUser)
                    {
						//Show if protocol error handler is executed successfully or not
						if (ProtocolHandler.SuccessExecuteErrorHandler)
						{
							m_timeRemainingPanel.Invoke(new Action(() =>
							{
								if (ShowMessageBox("Successfully executing protocol error handler.", MessageBoxCaption.Information, MessageBoxIcon.None, ButtonType.OK) == DialogResult.OK)
								{
									ComponentLock = false;
								}
							}));
						}
						else
						{
							m_timeRemainingPanel.Invoke(new Action(() =>
							{
								if (ShowMessageBox("Failed to execute protocol error handler.", MessageBoxCaption.Information, MessageBoxIcon.None, ButtonType.OK) == DialogResult.OK)
								{
									ComponentLock = false;
								}
							}));
						}
					}

					//Open progress bar dialog...
					StaticControl.Instance.ShowProgressDialog();

					SetTimeRemainingTimer(false);

					// RunCompleted runs with m_isComplete false, so the status becomes Ready
					// unless the instrument is in error. Selected rows are repainted with the
					// select icon.
					m_timeRemainingPanel.Invoke(new Action(() =>
					{
						RunCompleted(e.StartTime, e.StopTime, e.TotalExecutionTime);

						m_protocolSteps.UISuspendLayout = true;
						for (int i = 0; i < m_protocolSteps.SelectedIndexList.Count; i++)
						{
							m_protocolSteps.Items[m_protocolSteps.SelectedIndexList[i]].ItemImage.Path = m_appPath + AppSetting.AppFolder + SELECT_IMAGEPATH;
						}
						m_protocolSteps.UISuspendLayout = false;
					}));

					// Passes abortedByUser as true only for an AbortedByUser result, and allows
					// the diagnostic prompt.
					StartCompleteThread(e.Result == Agilent.Exquisitor.Compact.ProtocolServices.Result.AbortedByUser, true);
				}
				else
				{
					// Start to count elapsed time of sample hold time
					m_startRecordTime = DateTime.UtcNow;

					m_timeRemainingPanel.Invoke(new Action(() =>
					{
						RunCompleted(e.StartTime, e.StopTime, e.TotalExecutionTime);
						// The timer restarts counting up from the run's elapsed seconds: a
						// 3600-second run shows 01:00:00, then 01:00:01.
						m_increaseTime = true;
						SetTimeRemainingTimer(true);
					}));

					#region Move to end position

					try
					{
						// A firmware or system exception from the lid move is routed into
						// ProtocolHandler_ErrorDelegated, and the chiller step below is then
						// skipped.
						PerformSoftCloseLid();
					}
					catch (Exception ex)
					{
						ErrorDelegatedEventArgs errorDelegatedEventArgs = null;

						if (ex is FirmwareErrorException || ex is FirmwareWarningException || ex is SystemErrorException)
						{
							errorDelegatedEventArgs = GetErrorDelegatedEventArgs(ex);
						}
						else if (ex is AbortOperationException)
						{
							errorDelegatedEventArgs = GetErrorDelegatedEventArgs(ex.InnerException);
						}

						if (errorDelegatedEventArgs != null)
						{
							ProtocolHandler_ErrorDelegated(this, errorDelegatedEventArgs);
							return;
						}
						//Close progress bar dialog...
						StaticControl.Instance.CloseProgressDialog();
						HandleException.Process(string.Format("Error RunPage.cs - ProtocolHandler_RunCompleted: {0}", ex.Message));
						return;
					}

					// Reached only when the soft close succeeds.
					CoreIntergration.Instance.TurnOffChiller();

					#endregion
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - ProtocolHandler_RunCompleted: " + ex.Message);
			}
		}

		/// <summary>
		/// Fired when protocol aborted
		/// </summary>
		/// <param name="sender">Object that fired this event</param>
		/// <param name="e">EventArgs that contains the event data</param>
		private void ProtocolHandler_ProtocolAborted(object sender, EventArgs e)
		{
			// If the run-time error panel is open, it is closed and the forced close is audited.
			// Each module in AbortModuleTable is then logged as having aborted "successfully" or
			// "failed" according to its flag.
			string message = string.Empty;
			string result = string.Empty;
			string auditLog = string.Empty;

			try
			{
				OnCloseWarningDialog();

				if (StaticControl.Instance.IsErrorPanelVisible)
				{
					m_timeRemainingPanel.Invoke(new Action(() =>
					{
						ShowContainer("RunTimeErrorPanel", false);
						ShowContainer("MainPanel", true);
					}));

					StaticControl.Instance.IsErrorPanelVisible = false;
					auditLog = "Another fatal error has occurred. Protocol run has been aborted and error dialog is closed.";
					CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(auditLog);
					DebugLogger.Instance.AddDebug(auditLog);
				}

				if (ProtocolHandler.AbortModuleTable != null && ProtocolHandler.AbortModuleTable.Count > 0)
				{
					foreach (string key in ProtocolHandler.AbortModuleTable.Keys)
					{
						result = ProtocolHandler.AbortModuleTable[key] ? SUCCEED : FAILED;
						message = string.Format("Module {0} aborted {1}.", key, result);
						ErrorLogger.Instance.AddError("8000", "Protocol abortion status:", message);
					}
				}
			}
			catch (Exception ex)
			{
				HandleException.Process("Error RunPage.cs - ProtocolHandler_ProtocolAborted: " + ex.Message);
			}
		}

		#endregion

        #region Wast Bin door status changed event

		/// <summary>
		/// Event Subscriber for WasteBin
		/// </summary>
		[EventSubscription("Instrument.WasteBinDoorStatusChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.Publisher))]
		private void WasteBinDoor_StatusChanged(object sender, EventArgs e)
		{
			// An open door raises the warning on a new thread because ShowWarningDialog blocks; a
			// closed door asks the open dialog to close. Event args of any other type throw on the
			// cast, which the catch logs.
			try
			{
				bool isOpen = ((WasteBinDoorStatusChangedEvent)e).IsOpen;
				if (isOpen)
				{
					Thread thread = new Thread(delegate() { ShowWarningDialog(false); });
					thread.Start();
				}
				else
					OnCloseWarningDialog();
			}
			catch (Exception ex)
			{
				HandleException.Process(String.Format("RunPage.WasteBinDoor_StatusChanged: {0}", ex.Message));
			}
		}

		#endregion

		/// <summary>
		/// Fired when module controller pause protocol
		/// </summary>
		/// <param name="sender">Object that fired this event</param>
		/// <param name="e">EventArgs that contains the event data</param>
		private void Pipette_OperationInterrupted(object sender, EventArgs e)
		{
			// Only OffTips, EmptyTips and Dispense interruptions show the warning, with its timer
			// enabled.
			try
			{
				OperationInterruptedEventArgs args = (OperationInterruptedEventArgs)e;
				Type type = args.Operation.GetType();

				if (type == typeof(OffTips) || type == typeof(EmptyTips) || type == typeof(Dispense))
				{
					Thread thread = new Thread(delegate() { ShowWarningDialog(true); });
					thread.Start();
				}
			}
			catch (Exception ex)
			{
				HandleException.Process(String.Format("RunPage.Pipette_OperationPaused: {0}", ex.Message));
			}
		}

		/// <summary>
		/// Acts only while a thermal-cycler hold countdown exists, and turns the cycler off as soon
		/// as the instrument door opens.
		/// </summary>
		[EventSubscription("Instrument.InstrumentDoorStatusChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
		public void InstrumentDoor_Opened(object sender, EventArgs e)
		{
			try
			{
				if (m_turnOffThermalCyclerCountdownTimer == null)
				{
					return;
				}

				if (e == null)
				{
					DebugLogger.Instance.AddDebug("RunPage.InstrumentDoor_Opened: e is null");
					return;
				}

				InstrumentDoorStatusChangedEvent instrumentDoorStatus = (InstrumentDoorStatusChangedEvent)e;
				if (instrumentDoorStatus.DoorIsOpened)
				{
					TurnOffThermalCycler("instrument door is opened");
				}
			}
			catch (System.Exception ex)
			{
				HandleException.Process(String.Format("RunPage.InstrumentDoor_Opened: {0}", ex.Message));
			}
		}

		/// <summary>
		/// The first tick ends the hold, because TurnOffThermalCycler disposes this timer before
		/// stopping the temperature.
		/// </summary>
		private void TurnOffThermalCyclerCountdownTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				TurnOffThermalCycler("timeout");
			}
			catch (System.Exception ex)
			{
				HandleException.Process(String.Format("RunPage.TurnOffThermalCyclerCountdownTimer_Tick: {0}", ex.Message));
			}
		}

		#endregion
	}
}
