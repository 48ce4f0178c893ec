/*
 * Runs a timed hardware stress test screen. The user checks motion tests and enters hours and
 * minutes, and Start launches a background thread that locks the door, initializes the hardware
 * and runs each checked test in turn. Each test starts a worker thread that repeats a move while
 * m_isRunning is true, often aborting it mid-move through a child thread after a random delay. The
 * controlling thread waits on the shared m_waitUntilFail event for the full duration: a timeout
 * counts as a pass, while a signal from a worker exception or from the Stop button ends the test.
 * A Windows Forms timer counts the remaining seconds into the time-left label, and UI work from
 * background threads goes through Invoke on that label.
 */
using System;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Core.App;
using System.Threading;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.UI.UILayer;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.UI.UICheckBox;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.Modules;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    /// <summary>
    /// Screen logic bound by AppBase to controls looked up by name in colControls. The fields below
    /// are shared by the UI thread, the StartStressTest thread and the worker threads through bool
    /// flags and one AutoResetEvent, with no locks.
    /// </summary>
    class CompleteNotificationTest : AppBase
    {        
        #region UI Components
        /// <summary>
        /// Filled in OnLoad by looking up colControls with the name constants below; null until
        /// then.
        /// </summary>
        private UIButton m_btnAll = null;
        private UIButton m_btnStart = null;
        private UIButton m_btnStop = null;
        private UIButton m_btnClose = null;
        private UICheckBox m_chkBoxGantryXGoto = null;
        private UICheckBox m_chkBoxGantryYGoto = null;
        private UICheckBox m_chkBoxPCRXGoto = null;
        private UICheckBox m_chkBoxStopAfterComplete = null;
        private UICheckBox m_chkBoxPerfectStopPipette = null;
        private UICheckBox m_chkBoxPerfectStopHSM = null;
        private UILayer m_lblTimeLeft = null;
        private UITextBox m_txtBoxHour = null;
        private UITextBox m_txtBoxMinute = null;

        #endregion

        /// <summary>
        /// Created on the UI thread inside StartStressTest once per run and set to null by
        /// StopTimer, so it exists only while a countdown is active.
        /// </summary>
        private System.Windows.Forms.Timer m_tmrTimeRemaining;
        /// <summary>
        /// Worker thread handles are kept so the matching Test method can Join them after
        /// WaitToPass returns.
        /// </summary>
        private Thread m_gantryXThread;
        private Thread m_gantryYThread;
        private Thread m_pcrXThread;
        private Thread m_stopAfterCompleteThread;
        private Thread m_perfectStopThreadPipette;
        private Thread m_perfectStopThreadHSM;       
        private Thread m_memThread;
        /// <summary>
        /// Last exception reported by a worker or the memory thread; WaitToPass reads its Message
        /// when the wait is ended by a signal without a user stop. Cleared before each test.
        /// </summary>
        private  Exception m_globalException = null;

        #region member variables
        /// <summary>
        /// Direction of the next All click: true means the click checks every box, false means it
        /// clears them; toggled after each click.
        /// </summary>
        private bool m_isAllClear = true;
        /// <summary>
        /// Loop condition for every worker and for the memory thread. It is set true before a test
        /// starts and false by WaitToPass or StopTimer, which lets workers finish their current
        /// pass and exit.
        /// </summary>
        private bool m_isRunning = false;
        /// <summary>
        /// Result of the door lock and then of hardware initialization in StartStressTest; false
        /// ends the run early.
        /// </summary>
        private bool m_status = false;
        /// <summary>
        /// Seconds left on the countdown, set from the duration in Start_OnClick and decremented
        /// once per timer tick, e.g. 1 h 30 min gives 5400.
        /// </summary>
        private int m_stDuration = 0;
        /// <summary>
        /// Parsed from the text boxes in Start_OnClick, where an empty box counts as 0.
        /// </summary>
        private int m_canStrTstHour = 0;
        private int m_canStrTstMin = 0;
        private TimeSpan m_time;
        /// <summary>
        /// Duration of each checked test. Every Test method waits this long, so with three boxes
        /// checked a 1-hour duration can run up to three hours.
        /// </summary>
        private TimeSpan m_testDuration = new TimeSpan(0, 0, 0);
        /// <summary>
        /// Shared stop signal: workers Set it on an exception, Stop_OnClick Sets it on
        /// confirmation, and WaitToPass waits on it. Because it is an AutoResetEvent, one
        /// successful wait consumes the signal.
        /// </summary>
        private AutoResetEvent m_waitUntilFail = new AutoResetEvent(false);
        private string m_progress = string.Empty;
        /// <summary>
        /// User stop request, set by Stop_OnClick and cleared on Start; every Test method checks
        /// it, so all later tests are skipped after a stop.
        /// </summary>
        private bool m_isStop = false;
        private MemoryInfo m_getMemory = new MemoryInfo();
        private MemoryLogger m_memoryLogger = new MemoryLogger();
        /// <summary>
        /// Gates the start of the memory sampling thread in StartStressTest.
        /// </summary>
        private bool m_enableMemoryLogging = false;
        /// <summary>
        /// Keys into colControls; they must match the control names defined for this form.
        /// </summary>
        const string BUTTON_ALL = "btnAll";
        const string BUTTON_START = "btnStart";
        const string BUTTON_STOP = "btnStop";
        const string BUTTON_CLOSE = "btnClose";
        const string CHECKBOX_GANTRY_X_GOTO = "checkBoxGantryXGoto";
        const string CHECKBOX_GANTRY_Y_GOTO = "checkBoxGantryYGoto";
        const string CHECKBOX_PCR_X_GOTO = "checkBoxPCRXGoto";
        const string CHECKBOX_STOP_AFTER_COMPLETE = "checkBoxStopAfterComplete";
        const string CHECKBOX_PERFECT_STOP_PIPETTE = "checkBoxPerfectStopPipette";
        const string CHECKBOX_PERFECT_STOP_HSM = "checkBoxPerfectStopHSM";
        const string LABEL_TIME_LEFT = "LabelTimeLeft";
        const string TXTBOX_HOUR = "txtBoxHour";
        const string TXTBOX_MINUTE = "txtBoxMinute";
        /// <summary>
        /// The tick handler passes (int)TotalHours for the first field so values above 23 show in
        /// full, e.g. 27:05:00.
        /// </summary>
        const string CAN_STRESS_PROGRESS = "RUNNING - Time left: {0:00}:{1:00}:{2:00}";
        const string MEMORY_TEXT = "{0}, {1}, {2}, {3}";
        #endregion

        #region Events       
        /// <summary>
        /// Raised with false when a run starts and with true when it ends; registered with the
        /// event broker in AddEventPublications.
        /// </summary>
        public event EventHandler StressCanStartStopGetDoorStatus;
        /// <summary>
        /// Raised with InstrumentStatus.Ready when Start is accepted.
        /// </summary>
        public event EventHandler InstrumentStatusChanged;
        #endregion        

        #region method overrides

        /// <summary>
        /// Binds the named controls, keeps Stop disabled until a run starts and registers the
        /// broker publications before the base load. A failed lookup or cast is passed to
        /// HandleException, and the rest of the load, including base.OnLoad, is skipped.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                #region btnns
                m_btnAll = (UIButton)colControls[BUTTON_ALL];
                m_btnStart = (UIButton)colControls[BUTTON_START];
                m_btnStop = (UIButton)colControls[BUTTON_STOP];
                m_btnClose = (UIButton)colControls[BUTTON_CLOSE];
                #endregion

                #region chkBoxes
                m_chkBoxGantryXGoto = (UICheckBox)colControls[CHECKBOX_GANTRY_X_GOTO];
                m_chkBoxGantryYGoto = (UICheckBox)colControls[CHECKBOX_GANTRY_Y_GOTO];
                m_chkBoxPCRXGoto = (UICheckBox)colControls[CHECKBOX_PCR_X_GOTO];
                m_chkBoxStopAfterComplete = (UICheckBox)colControls[CHECKBOX_STOP_AFTER_COMPLETE];
                m_chkBoxPerfectStopPipette = (UICheckBox)colControls[CHECKBOX_PERFECT_STOP_PIPETTE];
                m_chkBoxPerfectStopHSM = (UICheckBox)colControls[CHECKBOX_PERFECT_STOP_HSM];
                #endregion

                #region layers
                m_lblTimeLeft = (UILayer)colControls[LABEL_TIME_LEFT];
                #endregion             

                #region text box
                m_txtBoxHour = (UITextBox)colControls[TXTBOX_HOUR];
                m_txtBoxMinute = (UITextBox)colControls[TXTBOX_MINUTE];
                #endregion

                m_btnStop.UIEnabled = false;

                AddEventPublications();

                base.OnLoad();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}:{1}", "CompleteNotificationTest.cs - OnLoad", ex.Message));
            }
        }       

        /// <summary>
        /// Closes any progress dialog left open through StaticControl before passing the data to
        /// the base class.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {            
            StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm(objParams);         
        }     

        /// <summary>
        /// Tears down in order: broker publications first so no more events go out, then the
        /// countdown timer, then the memory logger, which is nulled so a second dispose skips it.
        /// </summary>
        public override void OnDispose()
        {
            RemoveEventPublications();

            StopTimer();

            if (m_memoryLogger != null)
            {
                m_memoryLogger.Dispose(true); 
                m_memoryLogger = null;
            }

            base.OnDispose();
        }

        #endregion

        #region method implementation

        /// <summary>
        /// Disposes this screen itself before loading the CanTest form.
        /// </summary>
        [EventSubscription("CompleteNotificationTest.btnClose.Click", typeof(UserInterface))]
        public void Close_OnClick(object sender, EventArgs e)
        {
            try
            {
                OnDispose();

                LoadForm("CanTest");
            }
            catch (Exception ex)
            {
                HandleException.Process("CompleteNotificationTest.btnClose.Click", ex);
            }
        }

        /// <summary>
        /// Toggles all six check boxes together. With m_isAllClear true, the first click checks
        /// them all and flips the flag, so the next click clears them.
        /// </summary>
        [EventSubscription("CompleteNotificationTest.btnAll.Click", typeof(UserInterface))]
        public void All_OnClick(object sender, EventArgs e)
        {
            try
            {
                EnableDisableCheckBoxes(m_isAllClear);

                m_isAllClear = !m_isAllClear;
            }
            catch (Exception ex)
            {
                HandleException.Process("CompleteNotificationTest.btnAll.Click", ex);
            }
        }

        /// <summary>
        /// Validates the duration, publishes the start notifications, locks the UI and hands the
        /// run to a background StartStressTest thread, so the UI thread stays free for the timer
        /// and the Stop button.
        /// </summary>
        [EventSubscription("CompleteNotificationTest.btnStart.Click", typeof(UserInterface))]
        public void Start_OnClick(object sender, EventArgs e)
        {
            try
            {
                // A request is rejected only when both boxes are empty; a single empty box is
                // replaced with 00 below.
                if (string.IsNullOrEmpty(m_txtBoxHour.MainText) && string.IsNullOrEmpty(m_txtBoxMinute.MainText))
                {
                    ShowMessageBox("Please enter your test duration.", MessageBoxCaption.Warning, MessageBoxIcon.Error, ButtonType.Ok);

                    return;
                }

                // e.g. hour "2" and minute "" become 2 and 00, giving a 2:00:00 duration and 7200
                // countdown seconds. Non-numeric text makes int.Parse throw a FormatException,
                // which the catch below handles.
                m_txtBoxHour.MainText = VerifyTextBoxesNumber(m_txtBoxHour.MainText);
                m_txtBoxMinute.MainText = VerifyTextBoxesNumber(m_txtBoxMinute.MainText);

                m_canStrTstHour = int.Parse(m_txtBoxHour.MainText);
                m_canStrTstMin = int.Parse(m_txtBoxMinute.MainText);

                // TimeSpan normalizes minutes over 59, so 0 h 90 min gives 1:30:00 and 5400
                // seconds.
                m_testDuration = new TimeSpan(m_canStrTstHour, m_canStrTstMin, 0);
                m_stDuration = Convert.ToInt32(m_testDuration.TotalSeconds);

                if (StressCanStartStopGetDoorStatus != null)
                   StressCanStartStopGetDoorStatus(this, new StartStopGetDoorStatusEvent(false));

                if (InstrumentStatusChanged != null)
                    InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.Ready));


                // Cleared before the thread starts so the Test methods, which check it, run again
                // after an earlier stop.
                m_isStop = false;
                EnableComponents(false);
                Thread thread = new Thread(StartStressTest);
                thread.Name = "StartStressTest";
                thread.Start();
            }
            catch (Exception ex)
            {
                // Puts the screen back into an editable state after a failed start, undoing what
                // EnableComponents(false) may already have done.
                m_isRunning = false;

                ComponentLock = false;

                m_txtBoxHour.Enabled = true;
                m_txtBoxMinute.Enabled = true;

                m_btnStop.Enabled = false;
                StaticControl.Instance.EnableStatusBar();

                HandleException.Process("CompleteNotificationTest.btnStart.Click", ex);
            }
        }

        /// <summary>
        /// Asks for confirmation. On Yes it sets the stop flag and signals the shared event, which
        /// wakes the waiting WaitToPass at once instead of at the end of the duration.
        /// </summary>
        [EventSubscription("CompleteNotificationTest.btnStop.Click", typeof(UserInterface))]
        public void Stop_OnClick(object sender, EventArgs e)
        {
            try
            {
                DialogResult dialogResult = ShowMessageBox(string.Format("Are you sure you want to stop the test?", m_testDuration.Hours, m_testDuration.Minutes, m_testDuration.Seconds), MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.YesNo);

                //stop thread
                if (dialogResult == DialogResult.Yes)
                {
                    m_isStop = true;
                    m_waitUntilFail.Set();
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                HandleException.Process("CompleteNotificationTest.btnStop.Click", ex);
            }
        }

        /// <summary>
        /// Runs once a second on the UI thread while the countdown is active. At zero it stops
        /// changing the label, but the timer keeps ticking until StopTimer.
        /// </summary>
        private void tmrTimeRemaining_Tick(object sender, EventArgs e)
        {
            try
            {
                if (m_stDuration > 0)
                {
                    --m_stDuration;

                    // e.g. 3600 remaining becomes 3599, so TimeSpan 00:59:59 is shown as RUNNING -
                    // Time left: 00:59:59.
                    m_time = new TimeSpan(0, 0, m_stDuration);

                    m_progress = string.Format(CAN_STRESS_PROGRESS, (int)m_time.TotalHours, m_time.Minutes, m_time.Seconds);

                    //Update progress
                    m_lblTimeLeft.Invoke((Action)delegate()
                    {
                        m_lblTimeLeft.MainText = m_progress;
                    });
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("tmrTimeRemaining_Tick Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Attaches the tick handler only when the timer exists and is not yet enabled, so a second
        /// call does not add a second handler.
        /// </summary>
        private void StartTimer()
        {
            if (m_tmrTimeRemaining != null && m_tmrTimeRemaining.Enabled == false)
            {
                m_tmrTimeRemaining.Tick += new EventHandler(tmrTimeRemaining_Tick);
                m_tmrTimeRemaining.Interval = 1000;
                m_tmrTimeRemaining.Enabled = true;
            }
        }

        /// <summary>
        /// Disables the timer, detaches the handler and drops the reference. m_isRunning is cleared
        /// even when no timer was active, which also ends the worker loops.
        /// </summary>
        private void StopTimer()
        {
            if (m_tmrTimeRemaining != null && m_tmrTimeRemaining.Enabled == true)
            {
                m_tmrTimeRemaining.Enabled = false;
                // A new delegate for the same method and target compares equal, so -= removes the
                // handler added in StartTimer.
                m_tmrTimeRemaining.Tick -= new EventHandler(tmrTimeRemaining_Tick);
                m_tmrTimeRemaining = null;
            }

            m_isRunning = false;
        }

        /// <summary>
        /// Logs memory load, available physical memory and available virtual memory as one
        /// comma-separated line each second for as long as m_isRunning stays true. A failure is
        /// reported through the shared event in the same way as a test failure.
        /// </summary>
        private void ThreadQueryAndLogMemory()
        {
            string resultString = string.Empty;

            while (m_isRunning)
            {
                try
                {
                    resultString = string.Format("{0},{1},{2}", m_getMemory.GetMemory(TypeOfMem.MemoryLoad), 
                                                                m_getMemory.GetMemory(TypeOfMem.AvailablePhysical), 
                                                                m_getMemory.GetMemory(TypeOfMem.AvailableVirtual));

                    m_memoryLogger.AddLog(resultString);

                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    // Reports the error to WaitToPass and pauses a second, so a repeating error
                    // does not spin while the loop runs until m_isRunning is cleared.
                    m_globalException = ex;

                    m_waitUntilFail.Set();

                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Sets only the checked state of the six test boxes, not their Enabled state.
        /// </summary>
        private void EnableDisableCheckBoxes(bool isAllClear)
        {
            m_chkBoxGantryXGoto.UIChecked = isAllClear;
            m_chkBoxGantryYGoto.UIChecked = isAllClear;
            m_chkBoxPCRXGoto.UIChecked = isAllClear;
            m_chkBoxStopAfterComplete.UIChecked = isAllClear;
            m_chkBoxPerfectStopPipette.UIChecked = isAllClear;
            m_chkBoxPerfectStopHSM.UIChecked = isAllClear;
        }

        /// <summary>
        /// Switches the screen between edit mode (true) and running mode (false). Stop always takes
        /// the opposite state of the other controls, and the status bar follows the same state.
        /// </summary>
        private void EnableComponents(bool isEnable)
        {
            m_chkBoxGantryXGoto.Enabled = isEnable;
            m_chkBoxGantryYGoto.Enabled = isEnable;
            m_chkBoxPCRXGoto.Enabled = isEnable;
            m_chkBoxStopAfterComplete.Enabled = isEnable;
            m_chkBoxPerfectStopPipette.Enabled = isEnable;
            m_chkBoxPerfectStopHSM.Enabled = isEnable;
            m_btnAll.Enabled = isEnable;
            m_btnStart.Enabled = isEnable;
            m_btnStop.Enabled = !isEnable;
            m_btnStop.UIEnabled = !isEnable;
            m_btnClose.Enabled = isEnable;
            m_txtBoxHour.Enabled = isEnable;
            m_txtBoxMinute.Enabled = isEnable;

            if (isEnable)
                StaticControl.Instance.EnableStatusBar();
            else
                StaticControl.Instance.DisableStatusBar();
        }

        /// <summary>
        /// Turns a null or empty entry into 00 so int.Parse in Start_OnClick gets a number; other
        /// text is returned unchanged.
        /// </summary>
        private string VerifyTextBoxesNumber(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
                return "00";
            else
                return inputString;
        }

        /// <summary>
        /// Registers each event with the broker under its topic only while the event is null, so a
        /// repeated load does not register it twice.
        /// </summary>
        private void AddEventPublications()
        {
            if (StressCanStartStopGetDoorStatus == null)
            {
                CEventBroker.getInstance().AddPublication("CompleteNotificationTest.StartStopGetDoorStatusThread", this, ref StressCanStartStopGetDoorStatus);
            }

            if (InstrumentStatusChanged == null)
            {
                CEventBroker.getInstance().AddPublication("Instrument.InstrumentStatusChanged", this, ref InstrumentStatusChanged);
            }
        }

        /// <summary>
        /// Unregisters both topics and nulls the events so a later AddEventPublications registers
        /// them again.
        /// </summary>
        private void RemoveEventPublications()
        {
            if (StressCanStartStopGetDoorStatus != null)
            {
                CEventBroker.getInstance().RemovePublication("CompleteNotificationTest.StartStopGetDoorStatusThread", this, ref StressCanStartStopGetDoorStatus);
                StressCanStartStopGetDoorStatus = null;
            }

            if (InstrumentStatusChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("Instrument.InstrumentStatusChanged", this, ref InstrumentStatusChanged);
                InstrumentStatusChanged = null;
            }
        }

        /// <summary>
        /// Blocks the StartStressTest thread for up to waitTime ms. A signal on m_waitUntilFail or
        /// a pending stop means the test ended early, while a timeout means the worker ran the full
        /// duration with no reported error. Either way it clears m_isRunning, so the worker loop
        /// exits after its current pass and the caller's Join can return.
        /// </summary>
        private void WaitToPass(int waitTime, string callerMethodName)
        {        
            // Drops any signal left from earlier, so only a Set made during this wait ends it
            // early.
            m_waitUntilFail.Reset();

            // m_isStop is checked first, so a stop requested just before this call skips the wait
            // entirely.
            if (m_isStop || m_waitUntilFail.WaitOne(waitTime, false))
            {
                //stopped by user or an exception has been thrown
                m_isRunning = false;

                StopTimer();

                // Invoke is synchronous, so this thread waits until the delegate returns,
                // including the message box.
                m_lblTimeLeft.Invoke((Action)delegate()
                {                    
                    if (m_isStop)
                    {
                        DebugLogger.Instance.AddDebug("8000", "CompleteNotificationTest.cs:" + callerMethodName, callerMethodName + " is stopped by user.");

                        ShowMessageBox("Test is stopped by user.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Ok);
                    }
                    else
                    {
                        // Here the wake came from a worker or the memory thread, so
                        // m_globalException holds the error it stored before calling Set.
                        DebugLogger.Instance.AddDebug("8000", "CompleteNotificationTest.cs:" + callerMethodName, callerMethodName + " is stopped due to error.");

                        ErrorLogger.Instance.AddError("8000", "CompleteNotificationTest.cs:" + callerMethodName, m_globalException.Message.ToString());

                        ShowMessageBox(string.Format("Fail to complete. \n{0}", m_globalException.Message.ToString()), MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                    }
                });
            }
            else
            {
                //all test pass and duration is reached
                m_isRunning = false;

                StopTimer();

                EventLogger.Instance.AddEvent("CompleteNotificationTest", "8000", "CompleteNotificationTest.cs:StartStressTest", callerMethodName + " is finish.");
            }
        }

        /// <summary>
        /// Body of the background run thread. Door lock and hardware initialization must both
        /// succeed or the run ends with no message. The finally block restores the UI, publishes
        /// the door status with true and unlocks the door on every path, including those early
        /// returns.
        /// </summary>
        private void StartStressTest()
        {
            try
            {
                m_status = StaticControl.Instance.LockDoor();
                if (!m_status)
                    return;

                m_status = StaticControl.Instance.HardwareInitialization(false);
                if(!m_status)
                    return;

                // The timer is created inside Invoke so it belongs to the UI thread, whose message
                // loop raises its Tick events.
                m_lblTimeLeft.Invoke((Action)delegate()
                {
                    m_lblTimeLeft.Visible = true;

                    m_tmrTimeRemaining = new System.Windows.Forms.Timer();

                    StartTimer();
                });

                // Each module's communication is reset once per run, before any test thread sends
                // it commands.
                CoreIntergration.Instance.ModuleController.GantryXYZ.ResetCommunication();
                CoreIntergration.Instance.ModuleController.HSM.ResetCommunication();
                CoreIntergration.Instance.ModuleController.Pipette.ResetCommunication();
                CoreIntergration.Instance.ModuleController.ThermalCycler.ResetCommunication();
                CoreIntergration.Instance.ModuleController.Chiller.ResetCommunication();
                CoreIntergration.Instance.ModuleController.Barcode.ResetCommunication();
                CoreIntergration.Instance.ModuleController.PowerMiscModule.ResetCommunication();

                // Set before the memory thread starts so its loop does not exit at once.
                m_isRunning = true;

                if (m_enableMemoryLogging)
                {
                    m_memThread = new Thread(ThreadQueryAndLogMemory);
                    m_memThread.Name = "Memory query thread";
                    m_memThread.Start();
                }

                // Clears state from any previous run so an old exception cannot end the first
                // test. The stop request is cleared in Start_OnClick.
                m_globalException = null;
                m_waitUntilFail.Reset();

                // The tests run one after another on this thread, each blocking in WaitToPass and
                // then in Join. Unchecked tests, and every test after a user stop, are skipped.
                TestGantryXGoto();
                TestGantryYGoto();
                TestPCRXGoto();
                TestStopAfterComplete();
                TestPerfectStopPipette();
                TestPerfectStopHSM();
            }
            catch (Exception ex)
            {
                // Reached on an exception such as the OverflowException from Convert.ToInt32 when
                // a duration in milliseconds exceeds the int range, about 596 hours, inside a Test
                // method after its worker has started. Clearing m_isRunning and setting the event
                // lets that worker loop exit.
                m_isRunning = false;
                m_globalException = ex;
                m_waitUntilFail.Set();

                m_lblTimeLeft.Invoke((Action)delegate()
                {
                    ErrorLogger.Instance.AddError("8000", "CompleteNotificationTest.cs:StartStressTest", ex.Message);

                    ShowMessageBox(string.Format("Fail to complete. \n{0}", ex.Message), MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                });
            }
            finally
            {
                // Runs on every path, including the early returns after a failed door lock or
                // hardware initialization.
                m_lblTimeLeft.Invoke((Action)delegate()
                {
                    EnableComponents(true);

                    m_lblTimeLeft.Visible = false;
                });

                if (StressCanStartStopGetDoorStatus != null)
                {
                    StressCanStartStopGetDoorStatus(this, new StartStopGetDoorStatusEvent(true));
                }

                StaticControl.Instance.UnLockDoor();
            }
        }

        /// <summary>
        /// Runs the X-axis test when it is checked and no stop is pending. The worker repeats X
        /// moves to 0 for the whole duration while this thread waits in WaitToPass, then Join waits
        /// for the worker's last pass to end. The other Test methods follow the same pattern.
        /// </summary>
        private void TestGantryXGoto()
        {
            if (m_chkBoxGantryXGoto.UIChecked == true && !m_isStop)
            {
                m_isRunning = true;
                // Resetting the event and clearing m_globalException keeps a signal or error from
                // the previous test from ending this one.
                m_waitUntilFail.Reset();
                m_globalException = null;

                m_gantryXThread = new Thread(ThreadGantryXGoto);
                m_gantryXThread.Name = "ThreadGantryXGoto";
                m_gantryXThread.Start();

                // e.g. a 1:30:00 duration waits 5,400,000 ms.
                int waitTime = Convert.ToInt32(m_testDuration.TotalMilliseconds);
                WaitToPass(waitTime, "TestGantryXGoto");

                m_gantryXThread.Join();
            }
        }

        /// <summary>
        /// Same pattern, using the worker that interrupts Y moves at random points.
        /// </summary>
        private void TestGantryYGoto()
        {
            if (m_chkBoxGantryYGoto.UIChecked == true && !m_isStop)
            {
                m_isRunning = true;
                m_waitUntilFail.Reset();
                m_globalException = null;

                m_gantryYThread = new Thread(ThreadGantryYGotoAbort);
                m_gantryYThread.Name = "ThreadGantryYGotoAbort";
                m_gantryYThread.Start();

                int waitTime = Convert.ToInt32(m_testDuration.TotalMilliseconds);
                WaitToPass(waitTime, "TestGantryYGoto()");

                m_gantryYThread.Join();
            }
        }

        /// <summary>
        /// Same pattern, using the worker that interrupts thermal cycler lid moves at random
        /// points.
        /// </summary>
        private void TestPCRXGoto()
        {
            if (m_chkBoxPCRXGoto.UIChecked == true && !m_isStop)
            {
                m_isRunning = true;
                m_waitUntilFail.Reset();
                m_globalException = null;

                m_pcrXThread = new Thread(ThreadPCRXGotoAbort);
                m_pcrXThread.Name = "ThreadPCRXGotoAbort";
                m_pcrXThread.Start();

                int waitTime = Convert.ToInt32(m_testDuration.TotalMilliseconds);
                WaitToPass(waitTime, "TestPCRXGoto()");

                m_pcrXThread.Join();
            }
        }

        private void TestStopAfterComplete()
        {
            if (m_chkBoxStopAfterComplete.UIChecked == true && !m_isStop)
            {
                m_isRunning = true;
                m_waitUntilFail.Reset();
                m_globalException = null;

                // Homes the lid axes on this thread before the worker starts; a failure here is
                // caught in StartStressTest and ends the run.
                OpenLid();

                m_stopAfterCompleteThread = new Thread(ThreadStopAfterComplete);
                m_stopAfterCompleteThread.Name = "ThreadStopAfterComplete";
                m_stopAfterCompleteThread.Start();

                int waitTime = Convert.ToInt32(m_testDuration.TotalMilliseconds);
                WaitToPass(waitTime, "TestStopAfterComplete");

                m_stopAfterCompleteThread.Join();
            }
        }

        /// <summary>
        /// Same pattern, using the worker that interrupts pipette moves at random points.
        /// </summary>
        private void TestPerfectStopPipette()
        {
            if (m_chkBoxPerfectStopPipette.UIChecked == true && !m_isStop)
            {
                m_isRunning = true;
                m_waitUntilFail.Reset();
                m_globalException = null;

                m_perfectStopThreadPipette = new Thread(ThreadPerfectStopPipette);
                m_perfectStopThreadPipette.Name = "ThreadPerfectStopPipette";
                m_perfectStopThreadPipette.Start();

                int waitTime = Convert.ToInt32(m_testDuration.TotalMilliseconds);
                WaitToPass(waitTime, "TestPerfectStopPipette");

                m_perfectStopThreadPipette.Join();
            }
        }

        /// <summary>
        /// Same pattern, using the worker that interrupts heater-shaker magnet moves at random
        /// points.
        /// </summary>
        private void TestPerfectStopHSM()
        {
            if (m_chkBoxPerfectStopHSM.UIChecked == true && !m_isStop)
            {
                m_isRunning = true;
                m_waitUntilFail.Reset();
                m_globalException = null;

                m_perfectStopThreadHSM = new Thread(ThreadPerfectStopHSM);
                m_perfectStopThreadHSM.Name = "ThreadPerfectStopHSM";
                m_perfectStopThreadHSM.Start();

                int waitTime = Convert.ToInt32(m_testDuration.TotalMilliseconds);
                WaitToPass(waitTime, "TestPerfectStopHSM");

                m_perfectStopThreadHSM.Join();
            }
        }

        /// <summary>
        /// Repeats a Goto of gantry X to 0 until m_isRunning is cleared. Each error is reported
        /// through the shared event, and the loop continues after a one-second pause.
        /// </summary>
        private void ThreadGantryXGoto()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.X, 0);
                }
                catch (Exception ex)
                {
                    m_globalException = ex;

                    m_waitUntilFail.Set();
                    
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Each pass starts a child thread that moves Y and aborts it after a random 0 to 999 ms,
        /// so the move is cut off at an unpredictable point. Join waits for the child's abort
        /// handler to stop the gantry before the next pass.
        /// </summary>
        private void ThreadGantryYGotoAbort()
        {
            while (m_isRunning)
            {
                try
                {
                    Random rnd = new Random();

                    Thread thread = new Thread(ThreadGantryYGoto);
                    thread.Name = "ThreadGantryYGoto";
                    thread.Start();

                    Thread.Sleep(rnd.Next(1000));

                    thread.Abort();
                    thread.Join();
                }
                catch (Exception ex)
                {
                    m_globalException = ex;

                    m_waitUntilFail.Set();

                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Moves Y to 1000 below the calibrated maximum and then back to 0. When its parent aborts
        /// it, the catch halts the gantry, and the runtime rethrows the abort at the end of that
        /// catch so the thread ends.
        /// </summary>
        private void ThreadGantryYGoto()
        {
            try
            {
                int maxGantryYPosition = CoreIntergration.Instance.ModuleController.Calibration.GantryCalibration.MaxY;

                CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Y, maxGantryYPosition - 1000);
                CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Y, 0);
            }
            catch (ThreadAbortException)
            {
                CoreIntergration.Instance.ModuleController.GantryXYZ.Abort();
            }
            catch (Exception ex)
            {
                m_globalException = ex;

                m_waitUntilFail.Set();
                
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Each pass homes the lid, closes it, then lets a child thread start opening it and aborts
        /// the child after a random 0 to 9999 ms. The final OpenLid homes the lid again so the next
        /// pass starts from home.
        /// </summary>
        private void ThreadPCRXGotoAbort()
        {
            while (m_isRunning)
            {
                try
                {
                    //ensure lid is in home position.
                    OpenLid();

                    CloseLid();

                    Random rnd = new Random();

                    Thread thread = new Thread(ThreadPCRXGoto);
                    thread.Name = "ThreadPCRXGoto";
                    thread.Start();

                    Thread.Sleep(rnd.Next(10000));

                    thread.Abort();
                    thread.Join();

                    OpenLid();
                }
                catch (Exception ex)
                {
                    m_globalException = ex;

                    m_waitUntilFail.Set();

                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Aborted by ThreadPCRXGotoAbort partway through OpenLid; the abort handler sends Abort to
        /// the thermal cycler to stop the motion in progress.
        /// </summary>
        private void ThreadPCRXGoto()
        {
            try
            {
                OpenLid();
            }
            catch (ThreadAbortException)
            {
                CoreIntergration.Instance.ModuleController.ThermalCycler.Abort();
            }
            catch (Exception ex)
            {
                m_globalException = ex;

                m_waitUntilFail.Set();
                
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Each pass issues a move and then an Abort after that move has returned: thermal cycler Z
        /// homing, gantry Y to 0 and pipette to 0. Every Abort therefore arrives after its command
        /// has completed.
        /// </summary>
        private void ThreadStopAfterComplete()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.ThermalCycler.OperationHoming(SteppperMotorDimension.Z);

                    //To make sure it reach home position
                    CoreIntergration.Instance.ModuleController.ThermalCycler.Abort();

                    CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Y, 0);

                    CoreIntergration.Instance.ModuleController.GantryXYZ.Abort();

                    CoreIntergration.Instance.ModuleController.Pipette.Goto(0);

                    CoreIntergration.Instance.ModuleController.Pipette.Abort();
                }
                catch (Exception ex)
                {
                    m_globalException = ex;

                    m_waitUntilFail.Set();
                    
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Each pass first moves the pipette to 180 times its W resolution, then a child thread
        /// moves it back to 0 and is aborted after a random 0 to 1999 ms. e.g. a resolution of 10
        /// gives a target of 1800.
        /// </summary>
        private void ThreadPerfectStopPipette()
        {
            while (m_isRunning)
            {
                try
                {
                    PipetteModule module = CoreIntergration.Instance.ModuleController.Pipette;
                   
                    module.Goto(Convert.ToInt32(180f * module.Calibration.Pipettor.W_Resolution));

                    Random rnd = new Random();

                    Thread thread = new Thread(ThreadPipetteGoto);
                    thread.Name = "ThreadPipetteGoto";
                    thread.Start();

                    Thread.Sleep(rnd.Next(2000));

                    thread.Abort();
                    thread.Join();
                }
                catch (Exception ex)
                {
                    m_globalException = ex;

                    m_waitUntilFail.Set();
                    
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Same pattern for the heater-shaker magnet X axis: move to 0 first, then a child moves
        /// toward 63 times the X resolution and is aborted after a random 0 to 1999 ms.
        /// </summary>
        private void ThreadPerfectStopHSM()
        {
            while (m_isRunning)
            {
                try
                {
                    HeaterShakerMagnetModule module = CoreIntergration.Instance.ModuleController.HSM;

                    module.MagnetGoto(SteppperMotorDimension.X, 0);
                   
                    Random rnd = new Random();

                    Thread thread = new Thread(ThreadHSMGoto);
                    thread.Name = "ThreadHSMGoto";
                    thread.Start();

                    Thread.Sleep(rnd.Next(2000));

                    thread.Abort();
                    thread.Join();
                }
                catch (Exception ex)
                {
                    m_globalException = ex;

                    m_waitUntilFail.Set();

                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Child of ThreadPerfectStopPipette; on abort it sends Pipette.Abort to stop the move in
        /// progress.
        /// </summary>
        private void ThreadPipetteGoto()
        {
            try
            {
                PipetteModule module = CoreIntergration.Instance.ModuleController.Pipette;

                module.Goto(0);
            }
            catch (ThreadAbortException)
            {
                CoreIntergration.Instance.ModuleController.Pipette.Abort();
            }
            catch (Exception ex)
            {
                m_globalException = ex;

                m_waitUntilFail.Set();
                
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Child of ThreadPerfectStopHSM; on abort it sends HSM.Abort to stop the magnet move in
        /// progress.
        /// </summary>
        private void ThreadHSMGoto()
        {
            try
            {
                HeaterShakerMagnetModule module = CoreIntergration.Instance.ModuleController.HSM;

                // The (int) cast truncates, e.g. a resolution of 2.5 gives 157 from 157.5.
                module.MagnetGoto(SteppperMotorDimension.X, (int)(63f * module.Calibration.HSMCalibration.X_Resolution));
            }
            catch (ThreadAbortException)
            {
                CoreIntergration.Instance.ModuleController.HSM.Abort();
            }
            catch (Exception ex)
            {
                m_globalException = ex;

                m_waitUntilFail.Set();
                
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Homes the thermal cycler Z axis and then X, calling ValidateGantryPosition first if
        /// either motor still reports Busy. It runs both on test threads and inside aborted
        /// children, so an abort can stop it between steps.
        /// </summary>
        private void OpenLid()
        {
            ThermalCyclerModule module = CoreIntergration.Instance.ModuleController.ThermalCycler;

            StepperMotorState motor1_state = module.GetMotorStatus(SteppperMotorDimension.Z);
            StepperMotorState motor0_state = module.GetMotorStatus(SteppperMotorDimension.X);

            if (motor1_state == StepperMotorState.Busy || motor0_state == StepperMotorState.Busy)
            {
                module.ValidateGantryPosition();
            }

            module.OperationHoming(SteppperMotorDimension.Z);

            module.OperationHoming(SteppperMotorDimension.X);
        }

        /// <summary>
        /// Moves the lid to its closed position. Z is also homed when its current position reads
        /// non-zero, and calibration must be present before the X and then Z moves to the positions
        /// from GetCompatibleCloseThermalLidPosition.
        /// </summary>
        private void CloseLid()
        {
            ThermalCyclerModule module = CoreIntergration.Instance.ModuleController.ThermalCycler;
            
            // this condition is to prevent pipetteOverlap error if open thermal lid command is not by stress test.
            module.ValidateGantryPosition();

            StepperMotorState motor1_state = module.GetMotorStatus(SteppperMotorDimension.Z);
            StepperMotorState motor0_state = module.GetMotorStatus(SteppperMotorDimension.X);

            // if previous command is not completed, resume back to home position first.
            if (motor1_state == StepperMotorState.Busy)
            {
                module.OperationHoming(SteppperMotorDimension.Z);
            }

            if (motor0_state == StepperMotorState.Busy)
            {
                module.OperationHoming(SteppperMotorDimension.X);
            }

            // ReadTuning returns bytes, and the first four are read as an Int32 in the machine's
            // byte order.
            if (BitConverter.ToInt32(module.ReadTuning(Resources.PCR_HOTTOP_Z, StepperTuning.CURRENT_POSITION), 0) != 0)
            {            
                module.OperationHoming(SteppperMotorDimension.Z);
            }

            // The exception built by ErrorResources reaches the catch in ThreadPCRXGotoAbort and
            // is reported through the shared event.
            if(module.Calibration == null || module.Calibration.ThermalCyclerConfig == null)
                throw ErrorResources.GetSystemException("Invalid calibration file.");

            module.Goto(SteppperMotorDimension.X, module.GetCompatibleCloseThermalLidPosition(SteppperMotorDimension.X));
            module.Goto(SteppperMotorDimension.Z, module.GetCompatibleCloseThermalLidPosition(SteppperMotorDimension.Z));
        }
        #endregion
    }
}
