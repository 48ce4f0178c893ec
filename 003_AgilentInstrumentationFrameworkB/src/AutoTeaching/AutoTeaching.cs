using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

using Agilent.Common.Compact.IO;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.AutoTeach;
using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.SelfTests;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.FileIO;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIProgressBar;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Ionic.Zip;
using ButtonType = Agilent.Instrumentation.Framework.Core.Forms.ButtonType;

namespace Agilent.Instrumentation.Framework.Bluejay.AutoTeaching
{
  /// <summary>
  /// Screen form hosted by the AppBase framework; controls are looked up by name in OnLoad and
  /// button clicks arrive through EventSubscription topics built from the same control names.
  /// </summary>
  internal class AutoTeaching : AppBase
  {
    #region Local Constants

    /// <summary>
    /// Keys into colControls; the Start, Close and Abort keys also form the
    /// "AutoTeaching.&lt;name&gt;.Click" topics in the EventSubscription attributes, so renaming
    /// one means renaming the control and the topic together.
    /// </summary>
    private const string BUTTON_START = "btnStart";
    private const string BUTTON_CLOSE = "btnClose";
    private const string BUTTON_ABORT = "btnAbort";
    private const string BUTTON_NEXT = "btnNext";

    private const string LABEL_MAIN_TEXT = "lblMainText";

    private const string PROGRESS_BAR_AUTO_TEACHING_BACK = "prgBarAutoTeaching_Back";
    private const string PROGRESS_BAR_AUTO_TEACHING_FRONT = "prgBarAutoTeaching_Front";
    /// <summary>
    /// Filled by TimerRemainingTick: {0}/{1} are the current and total station counts, and {2}-{4}
    /// are hours, minutes and seconds padded to two digits, so 3723 seconds left shows as 01:02:03.
    /// </summary>
    private const string TEACHING_PROGRESS = "Please wait. Performing Teaching item: {0}/{1}\nRemaining time: {2:00}:{3:00}:{4:00}";

    private const string DEFAULT_STRING = "Please tap on Start button to perform Auto Teach.";
 
    /// <summary>
    /// Only test cases under the self-test module with this exact name become teach stations; the
    /// same string is used as the event-log category when teach points are stored.
    /// </summary>
    private const string MODULE_AUTOTEACHING = "VerifyTeachPoint";

    private const string TIMEOUT_ERROR_MESSAGE = "Operation timeout.";

    /// <summary>
    /// Calibration item progress string
    /// </summary>
    private const string RUNNING_CALIBRATION = "Please wait. Performing Calibration item: {0}/3\n{1}...";

    /// <summary>
    /// Abort due to error during auto teaching
    /// </summary>
    private const string AUTO_TEACH_ABORTED_ERROR = "Aborted Auto Teaching. Check the error in Error Dialog for details.";

    // User Prompt message to open the door
    private const string PLACE_CAL_PLATE = "Open the door and place a Calibration Plate at Beads/Buffers Plate.\nClose the door and Tap on Next button to proceed.";
    private const string PLACE_TIP = "Open the door and place a new single Tip at barrel H.\nTap on Next button to proceed.";
    private const string PLACE_TIPBOX3 = "Place a new TipBox at TipBox3.\nClose the door and Tap on Next button to proceed.";

    // User Prompt control and Image name in Auto Teach screen
    private const string CAL_INST_IMAGE = "CalInstImage";
    private const string CAL_INST_TEXT = "CalInstText";

    // Calibration item string
    private const string FIND_Z_OFFSET = "Finding Z offset";
    private const string DETECT_TIP = "Detecting tip";
    private const string BUILD_FORMULA = "Calculating formula";

    // Auto teach Error Message
    private const string ERROR_OCCURRED_WHEN_DETECT_TIP = "Error occurred when detecting tip.";
    private const string ERROR_OCCURRED_WHEN_BUILD_FORMULA = "Error occurred when calculating formula.";
    private const string FAIL_TO_FIND_Z_OFFSET = "Auto Teaching failed to find the Z offset at the Beads/Buffers Plate.";

    #endregion

    #region Local Event Handler

    /// <summary>
    /// Registered on the "SelfTest.EnableLogChanged" publication and raised with true when teaching
    /// starts and with false in RunAutoTeaching's finally block.
    /// </summary>
    public event EventHandler SelfTestLogEnableChanged;

    #endregion

    #region Local Member

    private UIButton m_btnStart = null;
    private UIButton m_btnClose = null;
    private UIButton m_btnAbort = null;

    private UILayer m_lblMainText = null;
    private UILayer m_prgBarAutoTeachingBack = null;
    private UIProgressBar m_prgBarAutoTeachingFront = null;

    private UIButton m_btnNext = null;
    private UILayer m_calInstImage = null;
    private UILayer m_calInstText = null;

    private UILayer m_errorPanel;
    private UITextBox m_errorTextBox;
    private UIButton m_triggerButton;

    /// <summary>
    /// Self-test list read by StartAutoTeaching on each run; the relative part is simply appended
    /// to the application path.
    /// </summary>
    private string m_selfTestListPath = string.Format("{0}{1}", BluejaySettings.PathCollection.CurrentAppPath, @"/Settings/SelfTestList.xml");

    // Place Calibration Plate at Beads/Buffers Plate
    private string m_placeCalPlateImagePath = string.Format(@"{0}{1}/{2}", BluejaySettings.PathCollection.CurrentAppPath, BluejaySettings.PathCollection.ImagePath, "deck_highlightbeadBuffer2.png");

    // Place tip strip at TH
    private string m_placeTipImagePath = string.Format(@"{0}{1}/{2}", BluejaySettings.PathCollection.CurrentAppPath, BluejaySettings.PathCollection.ImagePath, "TipSenseTipH.png");

    // Place TipBox at TipBox3
    private string m_placeTipBoxImagePath = string.Format(@"{0}{1}/{2}", BluejaySettings.PathCollection.CurrentAppPath, BluejaySettings.PathCollection.ImagePath, "deck_highlightTipbox3_2.png");

    /// <summary>
    /// Station to maximum teach time in seconds, the test case duration plus the find-Z-offset
    /// duration; its enumeration order is the order in which stations are taught, and it is rebuilt
    /// on each run.
    /// </summary>
    private Dictionary<DeckStation, int> m_teachItemDict = null;
    /// <summary>
    /// Per-station outcome, starting as None and set to Pass or Error; handed to the
    /// AutoTeachingResult form when a station fails.
    /// </summary>
    private Dictionary<DeckStation, TeachItemStatus> m_teachResultDict = null;

    private System.Windows.Forms.Timer m_tmrTimeRemaining = null;

    /// <summary>
    /// m_teachDuration is the countdown in seconds shown on screen and decremented each timer tick;
    /// m_fullDuration is the summed budget of the stations not yet started, used to pull the
    /// countdown down when a station finishes early.
    /// </summary>
    private int m_atTotalItem = 0;
    private int m_atCurrentItem = 0;
    private int m_teachDuration = 0;
    private int m_fullDuration = 0;

    private bool m_reTeach = false;
    /// <summary>
    /// Written by TeachingThread and read by RunAutoTeaching after the wait handle is signalled.
    /// </summary>
    private bool m_runResult = false;
    /// <summary>
    /// Shared abort flag set by Abort_OnClick and OnExceptionReceived and checked between
    /// calibration states and before each station.
    /// </summary>
    private bool m_isAbort = false;
    private bool m_isZipAbort = false;
    private string m_errorMsg = string.Empty;
    private string m_errorLogMsg = string.Empty;
    private string m_abortErrMsg = string.Empty;
    /// <summary>
    /// True only while RunAutoTeaching runs; together with m_isRunningCalibration it decides
    /// whether module exceptions abort the run.
    /// </summary>
    private bool m_isTeachStart = false;

    private SelfTestList m_selfTestList = null;
    private AutoTeachingSelfTest m_autoTeaching = new AutoTeachingSelfTest(true);

    /// <summary>
    /// Read once when the form object is created; when set, Start reports success without touching
    /// hardware.
    /// </summary>
    private bool m_isByPassHW = AppSetting.IsByPassHardware;
    private bool m_status = false;

    private Thread m_startThread = null;
    private Thread m_runThread = null;

    /// <summary>
    /// Set in TeachingThread's finally block; RunAutoTeaching waits on it with the station's
    /// duration as timeout.
    /// </summary>
    private AutoResetEvent m_autoWaitEvent_Main = new AutoResetEvent(false);
    /// <summary>
    /// Released by Next_OnClick or by either abort path; RunAutoCalibration waits on it without a
    /// timeout at each user prompt, and an AutoResetEvent lets one set release one wait.
    /// </summary>
    private AutoResetEvent m_calibrationWaitEvent = new AutoResetEvent(false);

    /// <summary>
    /// True while the calibration state machine runs; the abort paths use it to decide whether a
    /// blocked prompt wait must be released.
    /// </summary>
    private bool m_isRunningCalibration;

    /// <summary>
    /// States of RunAutoCalibration. They run in the order START, PUT_PLATE, FIND_Z_OFFSET,
    /// BUILD_FORMULA, AUTO_TEACH_WITHOUT_TIPS, PUT_TIP, PUT_TIPBOX3, DETECT_TIP_END_PIXEL,
    /// AUTO_TEACH_WITH_TIPS, AUTO_TIPS_ON_FIND_TIPS_END_PIXEL, REMOVE_PLATE, which differs from the
    /// declaration order.
    /// </summary>
    public enum CalibrationState
    {
      CALIBRATION_START,
      PROMPT_USER_PUT_PLATE,
      PROMPT_USER_PUT_TIP,
      DETECT_TIP_END_PIXEL,
      FIND_Z_OFFSET_DISTANCE_ON_BEADSANDBUFFER,
      BUILD_CALIBRATION_PLATE_FORMULA,
      PROMPT_USER_REMOVE_PLATE,
      PROMPT_USER_PUT_TIPBOX3,
      AUTO_TEACH_WITHOUT_TIPS,
      AUTO_TEACH_WITH_TIPS,
      AUTO_TIPS_ON_FIND_TIPS_END_PIXEL
    };

    #endregion

    #region Local Methods

    /// <summary>
    /// Receives the previous form's arguments: objParams[0] is the re-teach flag, and a true value
    /// starts teaching at once on a new thread, exactly as tapping Start would. A non-bool first
    /// argument makes the cast throw, and the catch only logs it.
    /// </summary>
    public override void OnDataFromPreviousForm(params object[] objParams)
    {
      try
      {
        // Controls that need displaying only when error simulation mode is triggered
        m_errorPanel.UIVisible = AppSetting.ErrorSimulationMode;

        // Closes any progress dialog still shown, so the screen is usable before teaching starts.
        StaticControl.Instance.CloseProgressDialog();

        if (null != objParams && objParams.Length > 0)
        {
          m_reTeach = (bool)objParams[0];

          if (m_reTeach)
          {
            if (!m_isByPassHW)
            {
              m_startThread = new Thread(StartAutoTeaching);
              m_startThread.Start();
            }
            else
            {
              ShowMessageBox("Auto Teach is complete.", MessageBoxCaption.Information, MessageBoxIcon.Information, ButtonType.OK);
            }
          }
        }

        // The base call runs after the re-teach thread has been started, so teaching may already
        // be running while the framework finishes switching forms.
        base.OnDataFromPreviousForm(objParams);
      }
      catch (Exception ex)
      {
        HandleException.Process(string.Format("{0}{1}", "AutoTeachingResult.cs - OnDataFromPreviousForm : ", ex.Message));
      }
    }

    /// <summary>
    /// Subscribes to broker events before resolving controls; the error-simulation controls use
    /// "as" and become null if absent or of another type, while the others use direct casts that
    /// throw on a wrong type and land in the catch.
    /// </summary>
    public override void OnLoad()
    {
      try
      {
        AddEventSubscription();

        m_btnStart = (UIButton)colControls[BUTTON_START];
        m_btnClose = (UIButton)colControls[BUTTON_CLOSE];
        m_btnAbort = (UIButton)colControls[BUTTON_ABORT];

        m_lblMainText = (UILayer)colControls[LABEL_MAIN_TEXT];
        m_prgBarAutoTeachingFront = (UIProgressBar)colControls[PROGRESS_BAR_AUTO_TEACHING_FRONT];
        m_prgBarAutoTeachingBack = (UILayer)colControls[PROGRESS_BAR_AUTO_TEACHING_BACK];

        m_errorPanel = colControls["ErrorPanel"] as UILayer;
        m_errorTextBox = colControls["ErrorTextBox"] as UITextBox;
        m_triggerButton = colControls["TriggerButton"] as UIButton;

        m_btnNext = (UIButton)colControls[BUTTON_NEXT];
        m_calInstImage = (UILayer)colControls[CAL_INST_IMAGE];
        m_calInstText = (UILayer)colControls[CAL_INST_TEXT];

        //init value
        m_lblMainText.MainText = DEFAULT_STRING;

        base.OnLoad();

      }
      catch (Exception ex)
      {
        HandleException.Process(string.Format("{0}:{1}", "AutoTeaching.cs - OnLoad", ex.Message));
      }
    }

    /// <summary>
    /// Detaches the broker subscriptions that AddEventSubscription made and releases the run's
    /// collections and timer before the base teardown.
    /// </summary>
    public override void OnDispose()
    {
      RemoveEventSubscription();

      if (null != m_teachItemDict)
      {
        m_teachItemDict.Clear();
        m_teachItemDict = null;
      }

      if (null != m_selfTestList)
      {
        if (null != m_selfTestList.ModuleList)
          m_selfTestList.ModuleList.Clear();
        if (null != m_selfTestList.AdjustmentSpec)
          m_selfTestList.AdjustmentSpec.Clear();

        m_selfTestList = null;
      }

      if (null != m_autoTeaching)
      {
        m_autoTeaching = null;
      }

      if (null != m_tmrTimeRemaining)
      {
        m_tmrTimeRemaining.Dispose();
        m_tmrTimeRemaining = null;
      }

      base.OnDispose();
    }

    /// <summary>
    /// Add the event subscriptions
    /// </summary>
    private void AddEventSubscription()
    {
      // Topic names and handlers must match those in RemoveEventSubscription exactly, or OnDispose
      // would leave this form attached to the broker.
      CEventBroker.getInstance().AddSubscription<CANDataReceivedEventArgs>("ModuleExceptionReceived", this, OnExceptionReceived, new UserInterface());

      CEventBroker.getInstance().AddSubscription("ErrorSimulationModeChanged", this, ErrorSimulation_ModeChanged, new UserInterface());
    }

    /// <summary>
    /// Remove the event subscriptions
    /// </summary>
    private void RemoveEventSubscription()
    {
      CEventBroker.getInstance().RemoveSubscription<CANDataReceivedEventArgs>("ModuleExceptionReceived", this, OnExceptionReceived);

      CEventBroker.getInstance().RemoveSubscription("ErrorSimulationModeChanged", this, ErrorSimulation_ModeChanged);
    }

    /// <summary>
    /// True shows Start and Close and hides Abort and the progress bar, with the status bar
    /// enabled; false is the reverse. It touches controls directly, so worker threads call it
    /// through m_lblMainText.Invoke.
    /// </summary>
    private void EnableComponents(bool isSet)
    {
      m_btnStart.UIVisible = isSet;
      m_btnClose.UIVisible = isSet;

      m_btnAbort.UIVisible = !isSet;
      m_prgBarAutoTeachingBack.UIVisible = !isSet;
      m_prgBarAutoTeachingFront.UIVisible = !isSet;

      if (isSet)
        StaticControl.Instance.EnableStatusBar();
      else
        StaticControl.Instance.DisableStatusBar();
    }

    /// <summary>
    /// Creates a new Windows Forms timer on each call, so the Enabled check is always false and the
    /// tick handler is attached once per timer. A Forms timer ticks on the thread that created it,
    /// which is why RunAutoTeaching creates it inside Invoke.
    /// </summary>
    private void StartTimer()
    {
      m_tmrTimeRemaining = new System.Windows.Forms.Timer();

      if (!m_tmrTimeRemaining.Enabled)
      {
        m_tmrTimeRemaining.Tick += TimerRemainingTick;
        // One tick per second, matching the one-second decrement of m_teachDuration.
        m_tmrTimeRemaining.Interval = 1000;
        m_tmrTimeRemaining.Enabled = true;
      }
    }

    /// <summary>
    /// Detaches the handler and drops the reference only when the timer is running, so a second
    /// call after stopping does nothing.
    /// </summary>
    private void StopTimer()
    {
      if (null != m_tmrTimeRemaining)
      {
        if (m_tmrTimeRemaining.Enabled)
        {
          m_tmrTimeRemaining.Enabled = false;
          m_tmrTimeRemaining.Tick -= TimerRemainingTick;

          m_tmrTimeRemaining = null;
        }
      }
    }

    /// <summary>
    /// Shows the countdown and then decrements it: with m_teachDuration at 125 the label reads
    /// 00:02:05 and the value becomes 124. At zero nothing is updated, so the last text stays until
    /// the run ends.
    /// </summary>
    private void TimerRemainingTick(object sender, EventArgs e)
    {
      try
      {
        TimeSpan ts;

        if (m_teachDuration > 0)
        {
          ts = new TimeSpan(0, 0, m_teachDuration);
          m_teachDuration--;

          // m_atCurrentItem is the 1-based index of the station being taught, set by
          // RunAutoTeaching before it starts each station.
          string progress = string.Format(TEACHING_PROGRESS, m_atCurrentItem, m_atTotalItem, ts.Hours, ts.Minutes, ts.Seconds);

          m_lblMainText.Invoke(new Action(delegate()
          {
            m_lblMainText.MainText = progress;
          }));
        }
      }
      catch (Exception ex)
      {
        HandleException.Process("tmrTimeRemaining_Tick Error: " + ex.Message);
      }
    }

    /// <summary>
    /// Do auto teaching
    /// </summary>
    private void StartAutoTeaching()
    {
      // Runs on m_startThread. The order is fixed: remove-labware prompt, reboot marker file,
      // module reboot, error clear, door lock, hardware initialisation without homing,
      // rotation-count reset, state reset, report folder clean-up, loading the teach stations,
      // then RunAutoTeaching on this same thread. The finally block deletes the reboot marker on
      // every exit path.
      try
      {
        // Reboot must be performed before teaching is carried out to prevent previous exception from being received.
        //           This needs to be done here as this is when user taps Start
        StaticControl.Instance.ShowRemoveLabwareMessage();

        // Paired with DeleteUnplannedRebootFile in the finally block, so the marker exists only
        // while this method runs.
        CoreIntergration.Instance.CreateUnplannedRebootFile("Auto teaching");

        StaticControl.Instance.ShowProgressDialog("Rebooting all modules...");

        // To check all modules are booting up correctly
        if (!CoreIntergration.Instance.RebootModules())
        {
          LoggerManager.Instance.AddDebugLog("AutoTeaching", "InitAutoTeaching", "Fail to reboot modules.");
          StaticControl.Instance.CloseProgressDialog();
          m_lblMainText.Invoke(new Action(delegate()
          {
            ShowMessageBox(AUTO_TEACH_ABORTED_ERROR, MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK);
            StaticControl.Instance.EnableStatusBar();
            m_lblMainText.MainText = DEFAULT_STRING;
            m_prgBarAutoTeachingFront.CurrentItemCount = 0;
            EnableComponents(true);
          }));
          return;
        }

        //Clear Error before perfrom auto teaching
        ErrorLogger.Instance.ClearAllErrors();

        m_status = StaticControl.Instance.LockDoor();
        // A failed door lock returns without resetting the form or showing a message.
        if (!m_status)
        {
          LoggerManager.Instance.AddDebugLog("AutoTeaching", "InitAutoTeaching", "LockDoor is fail.");
          return;
        }

        // Reboot and Hw initi before start self test
        // Homing is false, since the homing will be done after the self test UI prompt.
        m_status = StaticControl.Instance.HardwareInitialization(false);
        // Throwing rather than returning sends control to the catch, which unlocks the locked door
        // and resets the form.
        if (!m_status)
        {
          LoggerManager.Instance.AddDebugLog("AutoTeaching", "InitAutoTeaching", "Hardware Initialization is fail.");
          throw new Exception("Hardware Initialization is fail.");
        }

        StaticControl.Instance.ShowProgressDialog();
        // Rotation counts are reset for the run; RunAutoTeaching's finally block switches tracking
        // to Disable again.
        m_status = StaticControl.Instance.SetMotorRotationCountTracking(MotorRotationCountOption.RESETCOUNT, false);
        if (!m_status)
        {
          LoggerManager.Instance.AddDebugLog("AutoTeaching", "InitAutoTeaching", "Set Motor Rotation Count Tracking is fail.");
          throw new Exception("Set Motor Rotation Count Tracking is fail.");
        }

        // Every flag, counter and message from a previous run is reset here, because the form
        // object stays alive between runs and the abort and timer logic read these fields.
        m_isTeachStart = false;
        m_isAbort = false;
        m_isRunningCalibration = false;
        m_abortErrMsg = string.Empty;
        string itemName = string.Empty;
        DeckStation deckStation = DeckStation.UNKNOWN;
        m_atTotalItem = 0;
        m_atCurrentItem = 0;
        m_teachDuration = 0;
        m_fullDuration = 0;
        m_reTeach = false;
        m_runResult = false;
        m_isZipAbort = false;

        // New dictionaries are created for each run, so a result dictionary already handed to the
        // result form is not changed by a later run.
        m_teachItemDict = new Dictionary<DeckStation, int>();
        m_teachResultDict = new Dictionary<DeckStation, TeachItemStatus>();

        //clean up report folder
        if (System.IO.Directory.GetFiles(BluejaySettings.PathCollection.AutoTeachReportPath) != null)
        {
          // Removes the previous run's report files before a new zip report is written to this
          // folder.
          foreach (string strFile in System.IO.Directory.GetFiles(BluejaySettings.PathCollection.AutoTeachReportPath))
            System.IO.File.Delete(strFile);
        }

        m_selfTestList = new SelfTestList();
        // Deserializer returns the list that is kept; a null result or missing module list returns
        // after a debug log without calling RunAutoTeaching.
        m_selfTestList = m_selfTestList.Deserializer(m_selfTestListPath);

        if (null == m_selfTestList)
        {
          LoggerManager.Instance.AddDebugLog("AutoTeaching", "Self Test object checking", "Self Test object is empty.");
          return;
        }

        if (null == m_selfTestList.ModuleList)
        {
          LoggerManager.Instance.AddDebugLog("AutoTeaching", "Module list checking", "Module list is empty.");
          return;
        }

        // Skips null modules, modules with any other name and modules without test cases, so only
        // the named teach module adds stations.
        foreach (Module module in m_selfTestList.ModuleList)
        {
          if (null == module)
          {
            LoggerManager.Instance.AddDebugLog("AutoTeaching", "Module object checking", "Module object is empty.");
            continue;
          }
          else if (string.Compare(module.Name, MODULE_AUTOTEACHING) != 0)
          {
            continue;
          }

          if (null == module.TestCaseList)
          {
            LoggerManager.Instance.AddDebugLog("AutoTeaching", "Test case list checking", "Test case  list is empty.");
            continue;
          }

          foreach (TestCase item in module.TestCaseList)
          {
            itemName = item.Name;

            // Test case names are parsed case-insensitively into DeckStation, with "TipBox" mapped
            // to TipBox3. An unknown name makes Enum.Parse throw, and a station listed twice makes
            // Dictionary.Add throw; both end in the catch that aborts the run.
            if (itemName != "TipBox")
              deckStation = (DeckStation)Enum.Parse(typeof(DeckStation), itemName, true);
            else
              deckStation = DeckStation.TipBox3;

            // Adds the find-Z-offset allowance to each station: a test case of 120 s with a 30 s
            // allowance is stored as 150 s and adds 150 to the countdown.
            item.Duration = item.Duration + CoreIntergration.Instance.AutoTeachSettings.FindZOffsetDuration;

            m_teachItemDict.Add(deckStation, item.Duration);
            m_teachResultDict.Add(deckStation, TeachItemStatus.None);
            m_teachDuration += item.Duration;
            m_atTotalItem++;
          }
        }

        // The station budget starts equal to the full countdown; RunAutoTeaching subtracts each
        // station's time as that station begins.
        m_fullDuration = m_teachDuration;

        RunAutoTeaching();
      }
      catch (Exception e)
      {
        // Any exception before teaching starts unlocks the door and resets the form on the UI
        // thread with the generic abort message.
        HandleException.Process("InitAutoTeaching Error: " + e.Message);
        StaticControl.Instance.UnLockDoor();
        m_abortErrMsg = AUTO_TEACH_ABORTED_ERROR;
        m_lblMainText.Invoke(new Action(delegate()
         {
           ShowMessageBox(m_abortErrMsg, MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK);
           StaticControl.Instance.EnableStatusBar();
           StaticControl.Instance.CloseProgressDialog();
           m_lblMainText.UIVisible = true;
           m_lblMainText.MainText = DEFAULT_STRING;
           m_prgBarAutoTeachingFront.CurrentItemCount = 0;
           EnableComponents(true);
         })
        );
      }
      finally
      {
        CoreIntergration.Instance.DeleteUnplannedRebootFile();
      }
    }

    /// <summary>
    /// Run teaching in thread
    /// </summary>
    /// <param name="deckStation"></param>
    private void TeachingThread(DeckStation deckStation)
    {
      // Runs on m_runThread for one station and reports through m_runResult; the finally block
      // sets m_autoWaitEvent_Main whether teaching passed, failed or threw, so the waiting loop
      // wakes without running into its timeout.
      CoreIntergration moudleController = CoreIntergration.Instance;

      try
      {
        // Validation is requested for TipBox3, and for MAGNET only when the instrument has an
        // integrated plate.
        bool validatingTeach = (((deckStation == DeckStation.MAGNET && moudleController.IsIntergratedPlate) ||
          deckStation == DeckStation.TipBox3) ? true : false);
        m_runResult = m_autoTeaching.PerformTeaching(deckStation, TeachAction.TEACH, 0, 0, 0, validatingTeach, CoreIntergration.Instance.IsIntergratedPlate);
      }
      catch (Exception ex)
      {
        CoreIntergration.Instance.LogError(ex, "AutoTeaching.TeachingThread");
        LoggerManager.Instance.AddDebugLog("AutoTeaching", "TeachingThread", string.Format("Exception happened at {0}", deckStation.ToString()));
        m_runResult = false;
      }
      finally
      {
        m_autoWaitEvent_Main.Set();
      }
    }

    /// <summary>
    /// Perform Auto Teaching at different Deck Stations
    /// </summary>
    private void RunAutoTeaching()
    {
      // isPass stays true only if every station passes; isComplete marks a run that reached an end
      // not needing the error message box. The finally block maps these two values and m_isAbort
      // to the single message or form shown to the user.
      bool isPass = true;
      bool isComplete = false;

      // Enables OnExceptionReceived to abort on module exceptions while stations are being taught.
      m_isTeachStart = true;

      try
      {
        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(BluejaySettings.PathCollection.SelfTestLogPath);
        // The self-test log folder is cleared before logging is switched on for this run.
        Directory.DeleteDirectory(di, false);

        LoggerManager.Instance.AddDebugLog("AutoTeaching", "RunAutoTeaching", "Start running auto teaching");

        // The publication is registered here and removed in the finally block; subscribers are
        // told to enable logging for the run's duration.
        CEventBroker.getInstance().AddPublication("SelfTest.EnableLogChanged", this, ref  SelfTestLogEnableChanged);
        if (null != SelfTestLogEnableChanged)
          SelfTestLogEnableChanged(this, new SelfTestEnableLogChangedEvent(true));

        m_autoTeaching.InitAutoTeachSettings();
        m_lblMainText.Invoke(new Action(delegate()
        {
          StaticControl.Instance.DisableStatusBar();
        }));

        //Auto calibration
        if (!RunAutoCalibration())
        {
          if (m_isAbort)
            isComplete = true;

          isPass = false;
          return;
        }

        // This block of code should be placed here even is Teaching abort invoked
        // since the form need to be switch
        m_lblMainText.Invoke(new Action(delegate()
        {
          EnableComponents(false);
          StartTimer();
        }));

        // Stations are taught in the dictionary's enumeration order; an abort is only noticed at
        // the top of the next iteration or through a failed result.
        foreach (var item in m_teachItemDict)
        {
          if (m_isAbort)
          {
            StaticControl.Instance.CloseProgressDialog();
            isComplete = true;
            isPass = false;
            break;
          }

          // Budget example: stations of 150, 200 and 100 s give 450; starting the first station
          // leaves 300 for the rest.
          m_runResult = false;
          m_atCurrentItem = m_atCurrentItem + 1;
          m_fullDuration = m_fullDuration - item.Value;

          // Teaching runs on its own thread so the wait below can apply a timeout to each station.
          m_runThread = new Thread(() => TeachingThread(item.Key));
          m_runThread.Start();

          m_autoWaitEvent_Main.Reset();

          // Waits up to the station's duration in milliseconds (150 s becomes 150000 ms). A signal
          // means TeachingThread finished; a timeout leaves that thread running but raises the
          // barcode module's user-abort flag, marks the station Error and ends the loop.
          if (m_autoWaitEvent_Main.WaitOne(item.Value * 1000, false))
          {
            #region Procedure - Signal received before time out

            // A failed result during an abort leaves the station at None and logs no AT1 error, so
            // the abort message is what the user sees.
            if (!m_runResult)
            {
              if (!m_isAbort)
              {
                ErrorLogger.Instance.AddError("AT1", item.Key.ToString(), "Number of retries has exceeded the maximum", LogType.PROTECTED);
                HandleException.Process("RunAutoTeaching Maximum retries exceeded", string.Format("Deck:{0}", item.Key));

                m_teachResultDict[item.Key] = TeachItemStatus.Error;
              }

              isPass = false;
              isComplete = true;
              break;
            }

            m_teachResultDict[item.Key] = TeachItemStatus.Pass;
            // When a station finishes early the countdown drops to the remaining budget: with 450
            // on the clock, the first 150 s station done after 60 s leaves about 390, which is cut
            // to 300. A countdown already below the budget is left as it is.
            if(m_teachDuration > m_fullDuration)
            {
              m_teachDuration = m_fullDuration;
            }

            #endregion
          }
          else
          {
            #region Procedure - Time out

            CoreIntergration.Instance.ModuleController.Barcode.IsUserAbortAutoTeach = true;
            ErrorLogger.Instance.AddError("AT2", item.Key.ToString(), "Auto Teach operation timeout", LogType.PROTECTED);
            HandleException.Process("RunAutoTeaching operation timeout", string.Format("Deck:{0}, Maximum duration:{1}s", item.Key, item.Value));

            m_teachResultDict[item.Key] = TeachItemStatus.Error;

            isPass = false;
            isComplete = true;
            break;

            #endregion
          }

          // The progress bar advances only after a station passes.
          m_lblMainText.Invoke(new Action(delegate()
          {
            m_prgBarAutoTeachingFront.CurrentTotalCount = m_atTotalItem;
            m_prgBarAutoTeachingFront.CurrentItemCount = m_atCurrentItem;
          }));
        }

        // Storing, reloading and limit checks run only when every station passed without abort;
        // each failure sets m_errorMsg and returns with isComplete false, so the finally block
        // shows that error.
        if (isPass && !m_isAbort)
        {
          // if everything ok, store the teach point to EEPROM
          // First, show message to the user that points are updating
          StaticControl.Instance.ShowProgressDialog();
          isComplete = StoreTeachPointToEEPROM();
          if (!isComplete)
          {
            HandleException.Process("AutoTeaching - RunAutoTeaching, Failed to save teach points to EEPROM.");
            m_errorMsg = "Failed to save teach points to EEPROM.";
            return;
          }

          // LoadCalibrationFromEeprom returns false only when it throws.
          isComplete = LoadCalibrationFromEeprom();
          if (!isComplete)
          {
            HandleException.Process("AutoTeaching - RunAutoTeaching, Failed to load calibration from Eeprom.");
            m_errorMsg = @"Error while loading the latest calibration file. The default calibration file loaded may be out-of-date. Please contact Technical Support.";
            return;
          }

          // Check XY limit before procedure completed
          // Show message box that module is busy while auto teaching
          StaticControl.Instance.ShowProgressDialog("Checking XY Limit...");

          isComplete = CoreIntergration.Instance.CheckXYLimit();
          if (!isComplete)
          {
            HandleException.Process("AutoTeaching - RunAutoTeaching, teach points out of Gantry XY range.");
            m_errorMsg = "Some points are out of Gantry XY range. Please perform Auto Teach.";
            return;
          }
        }
        else if (m_isAbort)
        {
          isPass = false;
          isComplete = true;
        }
      }
      catch (Exception ex)
      {
        HandleException.Process("RunAutoTeaching Error: " + ex.Message);
        // isComplete keeps whatever value it had when the exception hit, so the error box appears
        // only if the run had not already completed.
        m_errorMsg = "Auto Teach could not be performed.";
      }
      finally
      {
        // Clearing the teach flag first stops late module exceptions from starting a second abort
        // while cleanup runs.
        m_isTeachStart = false;

        // A message box still open from the run is closed on the UI thread so the final outcome
        // message can be shown.
        if (CoreForm.CurrentActiveContainer == "DefaultInternalMsgBoxContainer")
        {
          m_lblMainText.Invoke(new Action(delegate()
          {
            CloseDialog(DialogResult.Cancel);
          }));
        }

        StaticControl.Instance.ShowProgressDialog();

        m_lblMainText.Invoke(new Action(delegate()
        {
          // Stopped through Invoke because the Forms timer belongs to the UI thread.
          StopTimer();
        }));
        m_autoTeaching.DeInitAutoTeachSettings();

        // Reports are zipped for completed runs with failed stations as well as for passing runs;
        // a zip failure turns isComplete false, so the user gets an error message even though
        // teaching itself passed.
        if (isComplete && !m_isAbort)
        {
          isComplete = LogAndZipTeachReport();
          if (!isComplete)
          {
            HandleException.Process("AutoTeaching - RunAutoTeaching, Failed to zip report.");
            m_errorMsg = "The Auto Teach report file could not be exported.";
          }
        }

        if (null != SelfTestLogEnableChanged)
          SelfTestLogEnableChanged(this, new SelfTestEnableLogChangedEvent(false));
        CEventBroker.getInstance().RemovePublication("SelfTest.EnableLogChanged", this, ref  SelfTestLogEnableChanged);

        // Ends the rotation-count tracking that StartAutoTeaching reset before the run.
        StaticControl.Instance.SetMotorRotationCountTracking(MotorRotationCountOption.Disable, false);

        StaticControl.Instance.UnLockDoor();

        // Outcome order: not complete shows m_errorMsg as an error; passed clears a stored
        // auto-teach error flag and shows success; aborted shows m_abortErrMsg; a completed run
        // with a failed station opens the result form with the per-station statuses.
        m_lblMainText.Invoke(new Action(delegate()
        {
          if (!isComplete)
          {
            // Teach failed to save the points.
            ShowMessageBox(m_errorMsg, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
          }
          else if (isPass)
          {
            // Prompts user that Auto Teach completed
            if (CoreIntergration.Instance.AutoTeachSettings.IsAutoTeachError)
            {
              CoreIntergration.Instance.AutoTeachSettings.IsAutoTeachError = false;
              CoreIntergration.Instance.AutoTeachSettings.Serialize();
            }
            ShowMessageBox("Auto Teach is complete.", MessageBoxCaption.Information, MessageBoxIcon.Information, ButtonType.OK);
          }
          else if (m_isAbort)
          {
            // Prompt user that Auto Teach was aborted
            ShowMessageBox(m_abortErrMsg, MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK);
          }
          else
          {
            // Brings user back to the result so user can see which area needed to be manually teach
            LoadForm("AutoTeachingResult", false, m_teachResultDict);
          }

          StaticControl.Instance.EnableStatusBar();
          StaticControl.Instance.CloseProgressDialog();

          // Since user has work them selves out, clear them before reaching to the next form
          if (m_isAbort || !isComplete || isPass)
          {
            m_lblMainText.UIVisible = true;
            m_lblMainText.MainText = DEFAULT_STRING;
            m_prgBarAutoTeachingFront.CurrentItemCount = 0;
            EnableComponents(true);
          }
        }));
      }
    }

    /// <summary>
    /// Load Calibration from Eeprom, Modules will call the files in the ModuleController folder
    /// </summary>
    /// <returns></returns>
    private bool LoadCalibrationFromEeprom()
    {
      // success becomes false only in the catch, so a false return from the core call still yields
      // true here; a non-empty error id from that call is shown on the UI thread.
      bool success = true;

      try
      {
        string message = string.Empty;
        // Update modules calibration, return error id if update is not success
        StaticControl.Instance.ShowProgressDialog("Updating data...");

        if (!CoreIntergration.Instance.LoadCalibrationFromEeprom(out message))
        {
          if (!string.IsNullOrEmpty(message))
          {
            m_lblMainText.Invoke(new Action(delegate()
            {
              while (true)
                CoreForm.LoadMessage(string.Format("Instrument is unable to load setting from EEPROM(Error id: {0}. \nSystem Reboot is required. \nIf the issue persists, please contact Technical Support.", message));
            }));
          }
        }

        StaticControl.Instance.CloseProgressDialog();

        return success;
      }
      catch (Exception ex)
      {
        HandleException.Process(string.Format("{0}{1}", "AutoTeaching.cs - LoadCalibrationFromEeprom : ", ex.Message));
        success = false;
        return success;
      }
    }

    /// <summary>
    /// Log and zip teaching report
    /// </summary>
    public bool LogAndZipTeachReport()
    {
      // Writes "LogFile_" plus the local time in yyyy-MM-dd_HH-mm-ss format as a .res file in the
      // report folder. StartZipResultFiles fills the archive, and a false result returns before
      // anything is saved.
      string reportTitle = string.Empty;
      string reportFile = string.Empty;

      DateTime d = DateTime.Now;

      ZipFile zipFile = new ZipFile();
      bool result = false;

      try
      {
        reportTitle = string.Format("{0}_{1}", "LogFile", d.ToString("yyyy-MM-dd_HH-mm-ss"));
        reportFile = string.Format("{0}/{1}.res", BluejaySettings.PathCollection.AutoTeachReportPath, reportTitle);

        DebugLogger.Instance.AddDebug("AutoTeaching", "LogAndZipTeachReport", string.Format("reportFile:{0}", reportFile));

        result = CoreIntergration.Instance.StartZipResultFiles(zipFile);
        if (!result)
          return result;

        zipFile.Save(reportFile);
        zipFile.Dispose();

        return true;
      }
      catch (Exception ex)
      {
        HandleException.Process(string.Format("{0}{1}", "AutoTeaching.cs - LogSelfTestResult : ", ex.Message));

        return false;
      }
    }

    // Update Teach point in eeprom here after teach
    // 1) Update watch dog eeprom variables, increase pass teach = true, increase fail teach = false
    // 2) Read previous teach points
    // 3) Update teach point to new value
    // Note:
    // Modules need not be reboot, since the teach points will be in use only after the next boot up. Modules will do a self check to ensure
    // that the teach points are the same as the one in eeprom.
    private bool StoreTeachPointToEEPROM()
    {
      // Writes each new teach point to its station's X, Y and Z EEPROM entries, stopping at the
      // first failed write. A null dictionary logs a recoverable error and returns false; an empty
      // dictionary returns false because success starts false. Stations without a case leave
      // success at its previous value.
      Dictionary<DeckStation, TeachArea> newTeachPoints = m_autoTeaching.NewTeachPointsDictionary;
      System.Text.StringBuilder eventLogBuilder = new System.Text.StringBuilder();
      bool success = false;

      try
      {
        if (null == newTeachPoints)
        {
          ErrorLogger.Instance.AddError("80001", "AutoTeaching", "Teach point dictionary checking - Teach point dictionary is empty.", LogType.RECOVERABLE);
          return success;
        }

        // Update Teach point in eeprom here after teach
        // Note we don't handle failed verification here
        foreach (KeyValuePair<DeckStation, TeachArea> kvp in newTeachPoints)
        {
          switch (kvp.Key)
          {
            case DeckStation.MAGNET:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.MAGNET,
                CoreDefine.EEPROM.DeckStationYOffset.MAGNET, CoreDefine.EEPROM.DeckStationZOffset.MAGNET, eventLogBuilder);
              break;
            case DeckStation.PLATE_C:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.PLATE_C,
                CoreDefine.EEPROM.DeckStationYOffset.PLATE_C, CoreDefine.EEPROM.DeckStationZOffset.PLATE_C, eventLogBuilder);
              break;
            case DeckStation.PLATE_D:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.PLATE_D,
                CoreDefine.EEPROM.DeckStationYOffset.PLATE_D, CoreDefine.EEPROM.DeckStationZOffset.PLATE_D, eventLogBuilder);
              break;
            case DeckStation.PLATE_E:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.PLATE_E,
                CoreDefine.EEPROM.DeckStationYOffset.PLATE_E, CoreDefine.EEPROM.DeckStationZOffset.PLATE_E, eventLogBuilder);
              break;
            case DeckStation.PLATE_F:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.PLATE_F,
                CoreDefine.EEPROM.DeckStationYOffset.PLATE_F, CoreDefine.EEPROM.DeckStationZOffset.PLATE_F, eventLogBuilder);
              break;
            case DeckStation.WASTE_BIN:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.WASTE_BIN,
                CoreDefine.EEPROM.DeckStationYOffset.WASTE_BIN, CoreDefine.EEPROM.DeckStationZOffset.WASTE_BIN, eventLogBuilder);
              break;
            case DeckStation.PLATEF_OFFSET:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.PLATEF_OFFSET,
                CoreDefine.EEPROM.DeckStationYOffset.PLATEF_OFFSET, CoreDefine.EEPROM.DeckStationZOffset.PLATEF_OFFSET, eventLogBuilder);
              break;
            case DeckStation.READER:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.READER,
                CoreDefine.EEPROM.DeckStationYOffset.READER, CoreDefine.EEPROM.DeckStationZOffset.READER, eventLogBuilder);
              break;
            case DeckStation.TipBox3:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.TIPBOX3,
                CoreDefine.EEPROM.DeckStationYOffset.TIPBOX3, CoreDefine.EEPROM.DeckStationZOffset.TIPBOX3, eventLogBuilder);
              break;
            case DeckStation.TIP_STRIP:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.TIP_STRIP,
                CoreDefine.EEPROM.DeckStationYOffset.TIP_STRIP, CoreDefine.EEPROM.DeckStationZOffset.TIP_STRIP, eventLogBuilder);
              break;
            case DeckStation.PCR:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.PCR_STATION,
                CoreDefine.EEPROM.DeckStationYOffset.PCR_STATION, CoreDefine.EEPROM.DeckStationZOffset.PCR_STATION, eventLogBuilder);
              break;
            case DeckStation.TIP_WASTE:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.TIP_WASTE,
                CoreDefine.EEPROM.DeckStationYOffset.TIP_WASTE, CoreDefine.EEPROM.DeckStationZOffset.TIP_WASTE, eventLogBuilder);
              break;
            case DeckStation.PLATE_B:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.PLATE_B,
                CoreDefine.EEPROM.DeckStationYOffset.PLATE_B, CoreDefine.EEPROM.DeckStationZOffset.PLATE_B, eventLogBuilder);
              break;
            case DeckStation.HOME_POSITION:
              success = LogWriteOldNewTeachPoints(kvp.Key, kvp.Value, CoreDefine.EEPROM.DeckStationXOffset.HOME_POSITION,
                CoreDefine.EEPROM.DeckStationYOffset.HOME_POSITION, CoreDefine.EEPROM.DeckStationZOffset.HOME_POSITION, eventLogBuilder);
              break;
          }

          if (!success)
            break;
        }

        // The event-log entry is written even after a failed write, so the points already changed
        // are still recorded.
        if (eventLogBuilder.Length != 0)
          EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, MODULE_AUTOTEACHING, eventLogBuilder.ToString(), string.Empty);

        return success;
      }
      catch (Exception ex)
      {
        HandleException.Process(string.Format("{0}{1}", "AutoTeaching.cs - StoreTeachPointToEEPROM : ", ex.Message));
        return success;
      }
      finally
      {
        eventLogBuilder = null;
      }
    }

    /// <summary>
    /// Reads the station's current point from the loaded instrument calibration before writing,
    /// then writes X, Y and Z in that order and appends one old-to-new line for each. An exception
    /// partway through returns false with the earlier axes already written.
    /// </summary>
    private bool LogWriteOldNewTeachPoints(DeckStation deckStation, TeachArea newTeachArea, int eepromDeckStationX, int eepromDeckStationY, int eepromDeckStationZ, System.Text.StringBuilder strBuilder)
    {
      try
      {
        TeachArea previousTeachArea = new TeachArea();
        previousTeachArea = PlateUtility.GetTeachArea(deckStation, CoreIntergration.Instance.InstrumentCalibration);

        // Update the teach point first to be used for teaching at the next station
        // Update EEPROM
        CoreIntergration.Instance.ModuleController.GantryXYZ.WriteTeachPoint(eepromDeckStationX, newTeachArea.HomeX);
        strBuilder.AppendLine(string.Format("Updated {0} teach point: {1} to {2}", eepromDeckStationX, previousTeachArea.HomeX, newTeachArea.HomeX));
        CoreIntergration.Instance.ModuleController.GantryXYZ.WriteTeachPoint(eepromDeckStationY, newTeachArea.HomeY);
        strBuilder.AppendLine(string.Format("Updated {0} teach point: {1} to {2}", eepromDeckStationY, previousTeachArea.HomeY, newTeachArea.HomeY));
        CoreIntergration.Instance.ModuleController.GantryXYZ.WriteTeachPoint(eepromDeckStationZ, newTeachArea.DistanceFromHomeZ);
        strBuilder.AppendLine(string.Format("Updated {0} teach point: {1} to {2}", eepromDeckStationZ, previousTeachArea.DistanceFromHomeZ, newTeachArea.DistanceFromHomeZ));

        return true;
      }
      catch (Exception ex)
      {
        HandleException.Process(string.Format("{0}{1}", "AutoTeaching.cs - WritePreviousCurrentTeachPointToEventLog : ", ex.Message));
        return false;
      }
    }

    /// <summary>
    /// Runs on the worker thread as a state machine; the loop ends when the remove-plate state
    /// clears m_isRunningCalibration or an abort sets m_isAbort. currentIndex drives the "n/3"
    /// text: it is 1 for finding the Z offset, 2 for the formula and 3 for every tip-detection
    /// step.
    /// </summary>
    private bool RunAutoCalibration()
    {
      try
      {
        BarcodeModule barcodeModule = CoreIntergration.Instance.ModuleController.Barcode;

        CalibrationState state = CalibrationState.CALIBRATION_START;
        int currentIndex = 1;

        m_isRunningCalibration = true;

        // Disable the form UI when starting calibration.
        m_lblMainText.Invoke(new Action(delegate()
        {
          m_btnStart.UIVisible = false;
          m_btnClose.UIVisible = false;
          m_btnAbort.UIVisible = true;
          m_lblMainText.UIVisible = false;
        }));

        // Abort is checked only between states; when an abort releases a prompt wait, the current
        // state still advances and the loop exits on the next check.
        while (!m_isAbort && m_isRunningCalibration)
        {
          string message = string.Empty;
          switch (state)
          {
            case CalibrationState.CALIBRATION_START:
              LoggerManager.Instance.AddDebugLog("Start Auto Calibration");
              state = CalibrationState.PROMPT_USER_PUT_PLATE;
              break;
            case CalibrationState.PROMPT_USER_PUT_PLATE:
              // With an integrated plate the calibration-plate prompt is skipped and no wait
              // happens.
              if (!CoreIntergration.Instance.IsIntergratedPlate)
              {
                StaticControl.Instance.UnLockDoor();
                UpdateCalImageAndInst(true, m_placeCalPlateImagePath, PLACE_CAL_PLATE);
                m_calibrationWaitEvent.WaitOne();
              }
              else
                StaticControl.Instance.CloseProgressDialog();

              state = CalibrationState.FIND_Z_OFFSET_DISTANCE_ON_BEADSANDBUFFER;
              break;

            case CalibrationState.FIND_Z_OFFSET_DISTANCE_ON_BEADSANDBUFFER:
              {
                // Re-locks the door after the user's prompt before the gantry moves; a door that
                // will not lock ends calibration.
                if (!PrepareCalibration())
                  return false;

                UpdateUIForCalibration(FIND_Z_OFFSET, currentIndex);
                try
                {
                  if (barcodeModule.FindZOffsetValueState(DeckStation.MAGNET, true, CoreIntergration.Instance.IsIntergratedPlate))
                  {
                    state = CalibrationState.BUILD_CALIBRATION_PLATE_FORMULA;
                    currentIndex++;
                  }
                  else
                  {
                    m_errorMsg = FAIL_TO_FIND_Z_OFFSET;
                    DebugLogger.Instance.AddDebug(m_errorMsg);
                    return false;
                  }
                }
                catch (Exception ex)
                {
                  m_errorMsg = FAIL_TO_FIND_Z_OFFSET;
                  CoreIntergration.Instance.LogError(ex, "AutoTeaching.RunAutoCalibration");
                  return false;
                }

              }
              break;
            case CalibrationState.BUILD_CALIBRATION_PLATE_FORMULA:
              UpdateUIForCalibration(BUILD_FORMULA, currentIndex);
              try
              {
                if (barcodeModule.BuildFormulaUsingCalibrationPlateState())
                {
                  state = CalibrationState.AUTO_TEACH_WITHOUT_TIPS;
                  currentIndex++;
                }
                else
                {
                  m_errorMsg = "Auto Teaching failed to calculate the calibration plate formula.";
                  LoggerManager.Instance.AddDebugLog(m_errorMsg);
                  return false;
                }
              }
              catch (Exception ex)
              {
                m_errorMsg = ERROR_OCCURRED_WHEN_BUILD_FORMULA;
                CoreIntergration.Instance.LogError(ex, "AutoTeaching.RunAutoCalibration");
                return false;
              }
              break;
            case CalibrationState.AUTO_TEACH_WITHOUT_TIPS:
              UpdateUIForCalibration(DETECT_TIP, currentIndex);
              if (!barcodeModule.AutoTeachTipBoxXYZWithoutTips(TeachAction.TEACH, 0, 0, 0, true, CoreIntergration.Instance.IsIntergratedPlate))
              {
                m_errorMsg = "Failed to complete Auto Teaching during the calibration step that does not use tips.";
                LoggerManager.Instance.AddDebugLog(m_errorMsg);
                return false;
              }

              state = CalibrationState.PROMPT_USER_PUT_TIP;

              break;
            case CalibrationState.PROMPT_USER_PUT_TIP:
              // The gantry is homed before the door is unlocked so the user can reach barrel H.
              CoreIntergration.Instance.ModuleController.GantryXYZ.Homing(Agilent.Exquisitor.Compact.BlueJay.Dimension.All);
              StaticControl.Instance.UnLockDoor();

              m_lblMainText.Invoke(new Action(delegate()
              {
                m_btnNext.UIVisible = true;
                m_lblMainText.UIVisible = false;
              }));

              UpdateCalImageAndInst(true, m_placeTipImagePath, PLACE_TIP);
              m_calibrationWaitEvent.WaitOne();
              state = CalibrationState.PROMPT_USER_PUT_TIPBOX3;
              break;

            case CalibrationState.PROMPT_USER_PUT_TIPBOX3:
              UpdateCalImageAndInst(true, m_placeTipBoxImagePath, PLACE_TIPBOX3);
              m_calibrationWaitEvent.WaitOne();
              state = CalibrationState.DETECT_TIP_END_PIXEL;
              break;

            // Tip detection runs twice: first with autoTipsOn false after the placement prompts,
            // then with true after teaching with tips.
            case CalibrationState.DETECT_TIP_END_PIXEL:
              if (!DetectTip(currentIndex, false))
                return false;

              state = CalibrationState.AUTO_TEACH_WITH_TIPS;
              break;
            case CalibrationState.AUTO_TEACH_WITH_TIPS:
              if (!barcodeModule.AutoTeachTipBoxXYZWithTips(TeachAction.TEACH, 0, 0, 0, true, CoreIntergration.Instance.IsIntergratedPlate))
              {
                m_errorMsg = "Failed to complete Auto Teaching.";
                LoggerManager.Instance.AddDebugLog(m_errorMsg);
                return false;
              }
              state = CalibrationState.AUTO_TIPS_ON_FIND_TIPS_END_PIXEL;
              break;
            case CalibrationState.AUTO_TIPS_ON_FIND_TIPS_END_PIXEL:
              if (!DetectTip(currentIndex, true))
                return false;

              state = CalibrationState.PROMPT_USER_REMOVE_PLATE;
              break;
            case CalibrationState.PROMPT_USER_REMOVE_PLATE:
              {
                StaticControl.Instance.UnLockDoor();

                // With an integrated plate the prompt reads "Open the door. Remove the TipBox."
                // and the reclose line; otherwise " and Calibration Plate" is inserted before the
                // period.
                message = "Open the door. Remove the TipBox";
                if (!CoreIntergration.Instance.IsIntergratedPlate)
                  message = string.Format("{0} and Calibration Plate", message);
                message = string.Format("{0}.\nReclose the door and Tap on OK button to continue Auto Teach.", message);

                m_lblMainText.Invoke(new Action(delegate()
                {
                  ShowMessageBox(
                  message,
                  MessageBoxCaption.Warning,
                  MessageBoxIcon.Warning,
                  ButtonType.OK,
                  true,
                  true);
                }));

                ComponentLock = false;
                // Ends the loop; the door is locked again below after the user confirms the
                // prompt.
                m_isRunningCalibration = false;
              }
              break;
          }
        }

        // On abort the instruction panel is hidden and false is returned; RunAutoTeaching then
        // reports the run as aborted.
        if (m_isAbort)
        {
          UpdateCalImageAndInst(false, string.Empty, string.Empty);
          return false;
        }

        // Lock the door.
        if (!StaticControl.Instance.LockDoor())
        {
          m_errorMsg = "Aborted Auto Teaching.";
          LoggerManager.Instance.AddDebugLog("Door is not closed/locked");
          return false;
        }

        // PCR homing happens after the door is locked and before any station is taught.
        StaticControl.Instance.ShowProgressDialog();
        // Move PCR to home position after done with calibration.
        // When first booting into Auto Teach, PCR is homing in an unexpected manner
        // due to ref[] was not loaded with calibration file from CLEF.
        if (!CoreIntergration.Instance.CheckandHomePCR())
        {
          m_errorMsg = "Aborted Auto Teaching.";
          LoggerManager.Instance.AddDebugLog("Fail to home PCR");
          return false;
        }

        StaticControl.Instance.CloseProgressDialog();

        return true;
      }
      catch (Exception ex)
      {
        CoreIntergration.Instance.LogError(ex, "AuotTeaching.RunAutoCalibration");
        UpdateCalImageAndInst(false, string.Empty, string.Empty);
        m_errorMsg = AUTO_TEACH_ABORTED_ERROR;
        return false;
      }
      finally
      {
        // The wait handle is reset so a Next tap or abort signal left over from this run cannot
        // release a later prompt without the user.
        m_isRunningCalibration = false;
        m_calibrationWaitEvent.Reset();
      }
    }

    /// <summary>
    /// Runs on the UI thread and shows or hides the instruction text, image and Next button
    /// together. The old image is disposed before a new path is set; when visible is false the path
    /// is ignored.
    /// </summary>
    private void UpdateCalImageAndInst(bool visible, string imagePath, string message)
    {
      m_lblMainText.Invoke(new Action(delegate()
      {
        m_calInstText.MainText = message;
        m_calInstText.UIVisible = visible;

        m_calInstImage.SuspendLayout();
        m_calInstImage.DisposeBackgroundImage();

        if (visible)
          m_calInstImage.ImagePath = imagePath;
        m_calInstImage.UIVisible = visible;

        m_calInstImage.ResumeLayout();
        m_btnNext.UIVisible = visible;
      }));
    }

    /// <summary>
    /// Example: index 2 with the formula step shows "Please wait. Performing Calibration item: 2/3"
    /// with "Calculating formula..." on the next line; the same text is also written to the debug
    /// log.
    /// </summary>
    private void UpdateUIForCalibration(string message, int currentIndex)
    {
      string progress = string.Format(RUNNING_CALIBRATION, currentIndex, message);
      m_lblMainText.Invoke(new Action(delegate()
      {
        m_lblMainText.MainText = progress;
      }));
      LoggerManager.Instance.AddDebugLog(progress);
    }

    /// <summary>
    /// Locks the door first, then runs tip-end pixel detection; a failure sets the message
    /// RunAutoCalibration's caller will show, and a waste-bin-open system error passes its own text
    /// through instead.
    /// </summary>
    private bool DetectTip(int currentIndex, bool autoTipsOn)
    {
      if (!PrepareCalibration())
        return false;

      UpdateUIForCalibration(DETECT_TIP, currentIndex);
      try
      {
        if (!CoreIntergration.Instance.ModuleController.Barcode.TipEndPixelDetectionState(autoTipsOn))
        {
          m_errorMsg = ERROR_OCCURRED_WHEN_DETECT_TIP;
          LoggerManager.Instance.AddDebugLog(m_errorMsg);
          return false;
        }
      }
      catch (Exception ex)
      {
        CoreIntergration.Instance.LogError(ex, string.Format("AutoTeaching.RunAutoCalibration.DetectTip(autoTipsOn = {0}", autoTipsOn));

        m_errorMsg = ERROR_OCCURRED_WHEN_DETECT_TIP;
        if (ex is SystemErrorException)
        {
          SystemErrorException exception = ex as SystemErrorException;
          if (exception.Message == "Waste bin is opened.")
            m_errorMsg = exception.Message;
        }
        return false;
      }

      return true;
    }

    /// <summary>
    /// Hides the user prompt, requires the door to lock before hardware moves, then shows the
    /// progress label in place of Next.
    /// </summary>
    private bool PrepareCalibration()
    {
      UpdateCalImageAndInst(false, string.Empty, string.Empty);
      if (!StaticControl.Instance.LockDoor())
      {
        LoggerManager.Instance.AddDebugLog("AutoTeaching", "PrepareCalibration", "Door is not closed/locked");
        m_errorMsg = "Auto Teaching was aborted by the user.";
        return false;
      }

      m_lblMainText.Invoke(new Action(delegate()
      {
        m_btnNext.UIVisible = false;
        m_lblMainText.UIVisible = true;
      }));

      return true;
    }
    #endregion

    #region UI Event Handlings

    /// <summary>
    /// The topic is "AutoTeaching.btnStart.Click". Teaching runs on a new thread so the UI stays
    /// responsive; in hardware-bypass mode success is reported without running anything. The catch
    /// only covers creating and starting the thread.
    /// </summary>
    [EventSubscription("AutoTeaching." + BUTTON_START + ".Click", typeof(UserInterface))]
    public void Start_OnClick(object sender, EventArgs e)
    {
      try
      {
        if (!m_isByPassHW)
        {
          m_startThread = new Thread(StartAutoTeaching);
          m_startThread.Start();
        }
        else
        {
          ShowMessageBox("Auto Teach is complete.", MessageBoxCaption.Information, MessageBoxIcon.Information, ButtonType.OK);
        }
      }
      catch (Exception ex)
      {
        HandleException.Process("AutoTeaching.Start_OnClick", ex.Message);
        m_lblMainText.MainText = DEFAULT_STRING;
        EnableComponents(true);

        // Door not unlocked after auto teaching error.
        // Unlock door if there is an error
        StaticControl.Instance.UnLockDoor();
      }
    }

    /// <summary>
    /// After a Yes, sets the shared abort flag and the barcode module's user-abort flag and
    /// releases any blocked calibration prompt; the running thread notices these and shows
    /// m_abortErrMsg at the end. A No returns without changes.
    /// </summary>
    [EventSubscription("AutoTeaching." + BUTTON_ABORT + ".Click", typeof(UserInterface))]
    public void Abort_OnClick(object sender, EventArgs e)
    {
      try
      {
        DialogResult result = ShowMessageBox("Are you sure you want to abort Auto Teaching?", MessageBoxCaption.Information, MessageBoxIcon.Warning, ButtonType.YESNO);
        if (result == DialogResult.Yes)
        {
          StaticControl.Instance.ShowProgressDialog("Please wait, aborting...");
          // Abort flag is used in Teaching Thread
          m_isAbort = true;

          CoreIntergration.Instance.ModuleController.Barcode.IsUserAbortAutoTeach = true;

          if (m_isRunningCalibration)
            m_calibrationWaitEvent.Set();

          m_abortErrMsg = "Auto Teaching was aborted by the user.";
        }
        else
          return;
      }
      catch (Exception ex)
      {
        // If aborting itself throws, the door is unlocked and the result form is opened with the
        // statuses recorded so far.
        StaticControl.Instance.UnLockDoor();
        StaticControl.Instance.EnableStatusBar();

        m_lblMainText.Invoke(new Action(delegate()
        {
          LoadForm("AutoTeachingResult", false, m_teachResultDict);
        }));
        HandleException.Process("AutoTeaching.Abort_OnClick", ex);
      }
    }

    [EventSubscription("AutoTeaching." + BUTTON_CLOSE + ".Click", typeof(UserInterface))]
    public void Close_OnClick(object sender, EventArgs e)
    {
      try
      {
        // Leaves the screen for the Settings form.
        LoadForm("Settings", false);
      }
      catch (Exception ex)
      {
        HandleException.Process("AutoTeaching.btnClose.Click", ex);
      }
    }

    /// <summary>
    /// Ignored when an abort is already under way or when neither calibration nor teaching is
    /// running. Exceptions from any source address other than the five listed are also ignored.
    /// </summary>
    [EventSubscription("ModuleExceptionReceived", typeof(Publisher))]
    private void OnExceptionReceived(object sender, CANDataReceivedEventArgs e)
    {
      // During 'Check Module' abort is not invoke by auto teach exception
      // perform check to ensure this behaviour
      if (m_isAbort || (!m_isTeachStart && !m_isRunningCalibration))
        return;

      // To add in abort when exception from motion module or LA module is encountered.
      if ((e.Data.SourceAddress != 4) &&
          (e.Data.SourceAddress != 5) &&
          (e.Data.SourceAddress != 7) &&
          (e.Data.SourceAddress != 8) &&
          (e.Data.SourceAddress != 3))
        return;

      m_isAbort = true;

      // Closes an open internal message box so the aborting progress dialog is not hidden behind
      // it.
      if (CoreForm.CurrentActiveContainer == "DefaultInternalMsgBoxContainer")
      {
        CloseDialog(DialogResult.Cancel);
      }

      StaticControl.Instance.ShowProgressDialog("Please wait, aborting...");
      CoreIntergration.Instance.ModuleController.Barcode.IsUserAbortAutoTeach = true;
      // If abort request when progress dialog close the form accordingly
      if (m_isRunningCalibration)
      {
        m_calibrationWaitEvent.Set();
      }
      else
      {
        StopTimer();
      }

      m_abortErrMsg = AUTO_TEACH_ABORTED_ERROR;
    }

    [EventSubscription("ErrorSimulationModeChanged", typeof(Publisher))]
    private void ErrorSimulation_ModeChanged(object sender, EventArgs e)
    {
      // Show / hide the panel based on Error Simulation Mode
      m_errorPanel.UIVisible = AppSetting.ErrorSimulationMode;
    }

    [EventSubscription("AutoTeaching.TriggerButton.Click", typeof(UserInterface))]
    public void TriggerButton_OnClick(object sender, EventArgs e)
    {
      try
      {
        if (!String.IsNullOrEmpty(m_errorTextBox.MainText))
        {
          // The button is disabled while PopulateAndTriggerError runs and enabled again only when
          // that call returns normally.
          m_triggerButton.UIEnabled = false;

          // Populate any errors based on data in text box and flush through to the error pad
          string messageBoxMessage = CoreIntergration.Instance.PopulateAndTriggerError(m_errorTextBox.MainText);

          // A non-empty result is shown as a warning; ComponentLock is cleared once the user
          // confirms it.
          if (messageBoxMessage.Length > 0)
          {
            if (ShowMessageBox(messageBoxMessage, MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK, true, true) == DialogResult.OK)
              ComponentLock = false;
          }

          m_triggerButton.UIEnabled = true;
        }
        else
        {
          if (ShowMessageBox("Please input error text!", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK, true, true) == DialogResult.OK)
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

    [EventSubscription("AutoTeaching.btnNext.Click", typeof(UserInterface))]
    public void Next_OnClick(object sender, EventArgs e)
    {
      // Let auto teaching continue
      m_calibrationWaitEvent.Set();
    }
    #endregion
  }
}
