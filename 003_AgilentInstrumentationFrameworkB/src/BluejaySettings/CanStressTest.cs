/*
 * Runs a timed stress test of the instrument's CAN-connected modules from a Windows Forms screen
 * built on AppBase, where the user picks modules with check boxes and enters hours and minutes.
 * Start_OnClick checks the input, disables the controls and hands off to StartStressTest on a
 * worker thread. That worker locks the door, initializes the hardware, resets module communication
 * and sets m_isRunning, then starts one looping thread per checked box. It then waits on
 * m_waitUntilFail until the duration runs out, a module thread reports an exception through
 * m_globalException, or Stop is confirmed. Afterwards it joins the threads, restores the UI
 * through m_lblTimeLeft.Invoke and unlocks the door, while a WinForms timer counts the remaining
 * seconds down on the label.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.EventBroker.Matchers;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UICheckBox;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UITextBox;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    internal class CanStressTest : AppBase
    {
        #region Control Names

        /// <summary>
        /// Keys into the inherited colControls collection; OnLoad casts each lookup to its control
        /// type, so a key missing from the layout ends OnLoad in its catch block.
        /// </summary>
        private const string BUTTON_ALL = "btnAll";
        private const string BUTTON_START = "btnStart";
        private const string BUTTON_STOP = "btnStop";
        private const string BUTTON_CLOSE = "btnClose";

        /// <summary>
        /// Check box names are also the case labels StartStressTest switches on while walking
        /// colControls, so each box decides whether its module thread starts.
        /// </summary>
        private const string CHECKBOX_GANTRY_X_GOTO = "checkBoxGantryXGoto";
        private const string CHECKBOX_GANTRY_Y_GOTO = "checkBoxGantryYGoto";
        private const string CHECKBOX_GANTRY_Z_GOTO = "checkBoxGantryZGoto";
        private const string CHECKBOX_PCR_X_GOTO = "checkBoxPCRXGoto";
        private const string CHECKBOX_PCR_Z_GOTO = "checkBoxPCRZGoto";
        private const string CHECKBOX_PCR_GET_TEMP = "checkBoxGetPCRTemp";
        private const string CHECKBOX_HSM_X_GOTO = "checkBoxHSMXGoto";
        private const string CHECKBOX_HSM_Z_GOTO = "checkBoxHSMZGoto";
        private const string CHECKBOX_PIPETTE_GOTO = "checkBoxPipetteGoto";
        private const string CHECKBOX_GET_DOOR_STATUS = "checkBoxGetDoorStatus";
        private const string CHECKBOX_CHILLER_GETINFO = "checkBoxChiller";
        private const string CHECKBOX_BARCODE_GETFWSTATUS = "checkBoxBarcode";

        /// <summary>
        /// The label that StartStressTest shows during a run and tmrTimeRemaining_Tick rewrites
        /// each second; worker code also uses it as the Invoke target to reach the UI thread.
        /// </summary>
        private const string LABEL_TIME_LEFT = "LabelTimeLeft";

        private const string TXTBOX_HOUR = "txtBoxHour";
        private const string TXTBOX_MINUTE = "txtBoxMinute";

        #endregion Control Names

        #region Declaration

        private UIButton m_btnAll = null;
        private UIButton m_btnStart = null;
        private UIButton m_btnStop = null;
        private UIButton m_btnClose = null;

        private UICheckBox m_chkBoxGantryXGoto = null;
        private UICheckBox m_chkBoxGantryYGoto = null;
        private UICheckBox m_chkBoxGantryZGoto = null;
        private UICheckBox m_chkBoxPCRXGoto = null;
        private UICheckBox m_chkBoxPCRZGoto = null;
        private UICheckBox m_chkBoxGetPCRTemp = null;
        private UICheckBox m_chkBoxHSMXGoto = null;
        private UICheckBox m_chkBoxHSMZGoto = null;
        private UICheckBox m_chkBoxPipetteGoto = null;
        private UICheckBox m_chkBoxGetDoorStatus = null;
        private UICheckBox m_chkBoxChillerGetInfo = null;
        private UICheckBox m_chkBoxBarcodeGetFwStatus = null;

        private UILayer m_lblTimeLeft = null;

        private UITextBox m_txtBoxHour = null;
        private UITextBox m_txtBoxMinute = null;

        /// <summary>
        /// Created inside an Invoke on the UI thread at the start of each run and set back to null
        /// by StopTimer, so each run gets a new timer.
        /// </summary>
        private System.Windows.Forms.Timer m_tmrTimeRemaining;

        /// <summary>
        /// One field per module plus the memory logger; each stays null until its box is checked in
        /// a run, and JoinModuleThreads waits on every non-null one.
        /// </summary>
        private Thread m_thermalThread;
        private Thread m_gantryXThread;
        private Thread m_gantryYThread;
        private Thread m_gantryZThread;
        private Thread m_pcrXThread;
        private Thread m_pcrZThread;
        private Thread m_doorThread;
        private Thread m_hsmXThread;
        private Thread m_hsmZThread;
        private Thread m_pipetteThread;
        private Thread m_chillerThread;
        private Thread m_barcodeThread;
        private Thread m_memThread;

        /// <summary>
        /// Written by whichever worker thread fails last and read by StartStressTest for the error
        /// log and message box after the wait ends.
        /// </summary>
        private Exception m_globalException = null;

        private TimeSpan m_time;
        /// <summary>
        /// Each part is padded to two digits, so 3725 remaining seconds shows as "RUNNING - Time
        /// left: 01:02:05".
        /// </summary>
        private const string CAN_STRESS_PROGRESS = "RUNNING - Time left: {0:00}:{1:00}:{2:00}";
        private const string MEMORY_TEXT = "{0}, {1}, {2}, {3}";

        /// <summary>
        /// Decides what the All button does next: true means the next click checks every box, false
        /// means it clears them.
        /// </summary>
        private bool m_isAllClear = true;
        /// <summary>
        /// Module and memory loops test this flag on every pass, so clearing it ends them after
        /// their current command returns.
        /// </summary>
        private bool m_isRunning = false;     //a general flag that determines whether to go on running the Stress Test.
        /// <summary>
        /// Holds the result of LockDoor and then HardwareInitialization; false from either one ends
        /// the run before any module thread starts.
        /// </summary>
        private bool m_status = false;
        /// <summary>
        /// Set only by a confirmed Stop, so when the wait wakes early the worker can tell a user
        /// stop from a module failure.
        /// </summary>
        private bool m_isStop = false;

        /// <summary>
        /// Remaining seconds for the label; Start sets it from the entered duration and each timer
        /// tick takes one away.
        /// </summary>
        private int m_stDuration = 0;
        private int m_canStrTstHour = 0;
        private int m_canStrTstMin = 0;

        private string m_progress = string.Empty;

        /// <summary>
        /// Entered hours and minutes; its total milliseconds become the wait timeout and its Hours
        /// and Minutes appear in the success message.
        /// </summary>
        private TimeSpan m_testDuration = new TimeSpan(0, 0, 0);

        /// <summary>
        /// Signal shared by every worker thread and Stop_OnClick; StartStressTest blocks on it for
        /// the whole test, and Start resets it before each run.
        /// </summary>
        private AutoResetEvent m_waitUntilFail = new AutoResetEvent(false);

        private MemoryInfo m_getMemory = new MemoryInfo();
        private MemoryLogger m_memoryLogger = new MemoryLogger();
        /// <summary>
        /// Only when this is true does StartStressTest start ThreadQueryAndLogMemory alongside the
        /// module threads.
        /// </summary>
        private bool m_enableMemoryLogging = false;


        #endregion Declaration

        #region Event Publication

        /// <summary>
        /// Both events are registered with the event broker in AddEventPublications and raised on
        /// the worker thread around each run.
        /// </summary>
        public event EventHandler StressCanStartStopGetDoorStatus;
        public event EventHandler InstrumentStatusChanged;

        #endregion Event Publication

        #region Event Overrides

        /// <summary>
        /// Called when the form is loaded.
        /// </summary>
        public override void OnLoad()
        {
            // Any failed lookup or cast ends here and goes to HandleException, so
            // AddEventPublications and base.OnLoad are then skipped.
            try
            {
                m_btnAll = (UIButton)(colControls[BUTTON_ALL]);
                m_btnStart = (UIButton)(colControls[BUTTON_START]);
                m_btnStop = (UIButton)(colControls[BUTTON_STOP]);
                m_btnClose = (UIButton)(colControls[BUTTON_CLOSE]);

                m_chkBoxGantryXGoto = (UICheckBox)(colControls[CHECKBOX_GANTRY_X_GOTO]);
                m_chkBoxGantryYGoto = (UICheckBox)(colControls[CHECKBOX_GANTRY_Y_GOTO]);
                m_chkBoxGantryZGoto = (UICheckBox)(colControls[CHECKBOX_GANTRY_Z_GOTO]);
                m_chkBoxPCRXGoto = (UICheckBox)(colControls[CHECKBOX_PCR_X_GOTO]);
                m_chkBoxPCRZGoto = (UICheckBox)(colControls[CHECKBOX_PCR_Z_GOTO]);
                m_chkBoxGetPCRTemp = (UICheckBox)(colControls[CHECKBOX_PCR_GET_TEMP]);
                m_chkBoxHSMXGoto = (UICheckBox)(colControls[CHECKBOX_HSM_X_GOTO]);
                m_chkBoxHSMZGoto = (UICheckBox)(colControls[CHECKBOX_HSM_Z_GOTO]);
                m_chkBoxPipetteGoto = (UICheckBox)(colControls[CHECKBOX_PIPETTE_GOTO]);
                m_chkBoxGetDoorStatus = (UICheckBox)(colControls[CHECKBOX_GET_DOOR_STATUS]);
                m_chkBoxChillerGetInfo = (UICheckBox)(colControls[CHECKBOX_CHILLER_GETINFO]);
                m_chkBoxBarcodeGetFwStatus = (UICheckBox)(colControls[CHECKBOX_BARCODE_GETFWSTATUS]);

                m_lblTimeLeft = (UILayer)(colControls[LABEL_TIME_LEFT]);

                m_txtBoxHour = (UITextBox)(colControls[TXTBOX_HOUR]);
                m_txtBoxMinute = (UITextBox)(colControls[TXTBOX_MINUTE]);

                // Stop can only be used during a run; EnableComponents turns it on when controls
                // are locked and off again when they are released.
                m_btnStop.UIEnabled = false;

                // Registering with the broker before base.OnLoad leaves the events wired before
                // the screen takes input.
                AddEventPublications();

                base.OnLoad();
            }
            catch (Exception ex)
            {
                HandleException.Process(String.Format("{0}:{1}", "CanStressTest.cs - OnLoad", ex.Message));
            }
        }

        /// <summary>
        /// Called when the previous form's menu item has been clicked.
        /// </summary>
        /// <param name="objParams"></param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {

            // Closes the shared progress dialog before the base class handles the incoming
            // parameters.
            StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// Called when the form is disposing.
        /// </summary>
        public override void OnDispose()
        {
            // Unregistering first stops broker events from reaching a form being torn down;
            // StopTimer also clears m_isRunning, so module loops end after their current command.
            RemoveEventPublications();
            StopTimer();

            // Setting the field to null afterwards makes a second OnDispose skip the logger.
            if (m_memoryLogger != null)
            {
                m_memoryLogger.Dispose(true);
                m_memoryLogger = null;
            }
            base.OnDispose();
        }

        #endregion Event Overrides

        #region Event Subscription

        /// <summary>
        /// Called when the close button has been clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("CanStressTest.btnClose.Click", typeof(UserInterface))]
        public void Close_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Leaves this screen by loading the CanTest form; errors go to HandleException
                // instead of propagating.
                LoadForm("CanTest");
            }
            catch (Exception exc)
            {
                HandleException.Process("CanStressTest.btnClose.Click", exc);
            }
        }

        /// <summary>
        /// Called when the all button has been clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("CanStressTest.btnAll.Click", typeof(UserInterface))]
        public void All_OnClick(object sender, EventArgs e)
        {
            try
            {
                // The current flag is applied before it flips, so the first click checks all
                // twelve boxes and the second clears them.
                EnableDisableCheckBoxes(m_isAllClear);
                //set all the check boxes to enable or disable to true or false
                m_isAllClear = !m_isAllClear;
            }
            catch (Exception exc)
            {
                HandleException.Process("CanStressTest.btnAll.Click", exc);
            }
        }

        /// <summary>
        /// Called when the start button has been clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("CanStressTest.btnStart.Click", typeof(UserInterface))]
        public void Start_OnClick(object sender, EventArgs e)
        {
            // Validates the duration and prepares the UI here on the UI thread, then moves the
            // blocking test onto a new thread.
            try
            {
                //If user has not key in the duration..
                if (String.IsNullOrEmpty(m_txtBoxHour.MainText) && String.IsNullOrEmpty(m_txtBoxMinute.MainText))
                {
                    // Only the case where both boxes are empty is rejected; one empty box is
                    // treated as zero below.
                    ShowMessageBox("Please enter your test duration.", MessageBoxCaption.Warning, System.Windows.Forms.MessageBoxIcon.Error, ButtonType.Okay);
                    return;
                }

                // The cleaned value is written back, so an empty hour box shows "00" after Start.
                m_txtBoxHour.MainText = this.VerifyTextBoxesNumber(m_txtBoxHour.MainText);
                m_txtBoxMinute.MainText = this.VerifyTextBoxesNumber(m_txtBoxMinute.MainText);

                // int.Parse throws on non-numeric text such as "1h", and the catch below then
                // restores the controls.
                m_canStrTstHour = int.Parse(m_txtBoxHour.MainText);
                m_canStrTstMin = int.Parse(m_txtBoxMinute.MainText);

                // Get the test duration in TimeSpan format
                m_testDuration = new TimeSpan(m_canStrTstHour, m_canStrTstMin, 0);
                // Seconds for the countdown label; for example 1 hour 30 minutes gives 5400.
                m_stDuration = Convert.ToInt32(m_testDuration.TotalSeconds);

                // Raised with false before the run starts; the finally block in StartStressTest
                // raises it with true when the run ends.
                if (StressCanStartStopGetDoorStatus != null)
                    StressCanStartStopGetDoorStatus(this, new StartStopGetDoorStatusEvent(false));

                if (InstrumentStatusChanged != null)
                    InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.Ready));

                // Locks the check boxes, buttons, text boxes and status bar before the worker
                // starts, so the settings cannot change mid-run.
                EnableComponents(false);

                // The event may still be set from an earlier run or error path; without Reset the
                // next wait would return at once and report a failure.
                m_isStop = false;
                m_waitUntilFail.Reset();

                // The thread is kept only in a local, so it is never joined; its own finally block
                // restores the UI when it ends.
                Thread m_newthread = new Thread(new ThreadStart(this.StartStressTest));
                m_newthread.Start();
            }
            catch (Exception exc)
            {
                // Undoes the UI changes Start may already have made, because a failure here means
                // no worker runs to restore them.
                m_isRunning = false;
                ComponentLock = false;
                m_txtBoxHour.Enabled = true;
                m_txtBoxMinute.Enabled = true;
                m_btnStop.Enabled = false;
                StaticControl.Instance.EnableStatusBar();
                HandleException.Process("CanStressTest.btnStart.Click", exc);
            }
        }

        /// <summary>
        /// Called when the stop button has been clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("CanStressTest.btnStop.Click", typeof(UserInterface))]
        public void Stop_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Only a Yes answer affects the running test; No returns and the run goes on.
                DialogResult result = ShowMessageBox(
                        String.Format("Are you sure you want to stop the test?", m_testDuration.Hours, m_testDuration.Minutes, m_testDuration.Seconds),
                        MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.YesNo);

                if (result == DialogResult.Yes)
                {
                    // m_isStop is set before the event so that the worker, once woken, reads true
                    // and reports a user stop.
                    m_isStop = true;
                    m_waitUntilFail.Set();
                }
                else
                    return;
            }
            catch (Exception exc)
            {
                HandleException.Process("CanStressTest.btnStop.Click", exc);
            }
        }


        #region Stress Thread Methods
        //All the thread functions are the same, when fails to run, will capture the exception and set the reset event.
        //Main thread will continue to wait until time out or one of the threads fail, and 
        //proceed to displaying the messagebox as well as report to the user via UI.

        private void ThreadGantryXGoto()
        {
            // Each module thread repeats the same command for as long as m_isRunning is true. On
            // an exception it stores the exception, wakes the waiting worker and sleeps 1 s before
            // retrying. That retry keeps firing the event once a second until the flag clears.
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
        /// Same loop as the X thread, moving the gantry Y axis to 0 repeatedly.
        /// </summary>
        private void ThreadGantryYGoto()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Y, 0);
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
        /// Same loop, moving the gantry Z axis to 0.
        /// </summary>
        private void ThreadGantryZGoto()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Z, 0);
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
        /// Repeatedly runs the thermal cycler homing operation on its Z stepper motor.
        /// </summary>
        private void ThreadPCRZGoto()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.ThermalCycler.OperationHoming(SteppperMotorDimension.Z);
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
        /// Repeatedly runs the thermal cycler homing operation on its X stepper motor.
        /// </summary>
        private void ThreadPCRXGoto()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.ThermalCycler.OperationHoming(SteppperMotorDimension.X);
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
        /// Repeatedly sends the HSM magnet to position 0 on its X stepper motor.
        /// </summary>
        private void ThreadHSMXGoto()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.HSM.MagnetGoto(SteppperMotorDimension.X, 0);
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
        /// Repeatedly sends the HSM magnet to position 0 on its Z stepper motor.
        /// </summary>
        private void ThreadHSMZGoto()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.HSM.MagnetGoto(SteppperMotorDimension.Z, 0);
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
        /// Repeatedly sends the pipette to position 0.
        /// </summary>
        private void ThreadPipetteGoto()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.Pipette.Goto(0);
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
        /// The door-lock result is thrown away; only a thrown exception matters to the test.
        /// </summary>
        private void ThreadGetDoorStatus()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.PowerMiscModule.IsDoorLocked();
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
        /// Polls the thermal cycler's running info and discards it; the load on the bus is what is
        /// being tested.
        /// </summary>
        private void ThreadGetPCRTemperature()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.ThermalCycler.GetCurrentlyRunningInfo();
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
        /// Polls the running info of chiller board 1 only and discards the result.
        /// </summary>
        private void ThreadChiller()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.Chiller.GetChillerCurrentlyRunningInfo(ChillerBoardType.ChillerBoard1);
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
        /// Reads the barcode firmware version over and over; the returned value is not used.
        /// </summary>
        private void ThreadBarcode()
        {
            while (m_isRunning)
            {
                try
                {
                    CoreIntergration.Instance.ModuleController.Barcode.GetFirmwareVersion(3);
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
        /// Runs on the thread Start creates; an early return still runs the finally block, which
        /// re-enables the UI, raises the event and unlocks the door.
        /// </summary>
        private void StartStressTest()
        {
            try
            {
                m_status = StaticControl.Instance.LockDoor();
                if (!m_status)
                    return;

                m_status = StaticControl.Instance.HardwareInitialization(false);
                if (!m_status)
                    return;

                // The WinForms timer is created and started inside Invoke so it belongs to the UI
                // thread, whose message loop delivers its ticks.
                m_lblTimeLeft.Invoke(new Action(() => { m_lblTimeLeft.Visible = true; m_tmrTimeRemaining = new System.Windows.Forms.Timer(); StartTimer(); }));

                // Communication is reset on all seven modules, checked or not, before any thread
                // begins sending commands.
                CoreIntergration.Instance.ModuleController.GantryXYZ.ResetCommunication();
                CoreIntergration.Instance.ModuleController.HSM.ResetCommunication();
                CoreIntergration.Instance.ModuleController.Pipette.ResetCommunication();
                CoreIntergration.Instance.ModuleController.ThermalCycler.ResetCommunication();
                CoreIntergration.Instance.ModuleController.Chiller.ResetCommunication();
                CoreIntergration.Instance.ModuleController.Barcode.ResetCommunication();
                CoreIntergration.Instance.ModuleController.PowerMiscModule.ResetCommunication();

                m_isRunning = true; //only set this to true after all the declaration/initialization of everything is done.This flag will enable the infinite loop in the thread function

                if (m_enableMemoryLogging)
                {
                    //start the memory logging thread.

                    m_memThread = new Thread(new ThreadStart(this.ThreadQueryAndLogMemory));
                    m_memThread.Start();
                }


                // Walks colControls and starts a thread for each checked box; with no box checked,
                // only Stop can set the event, so an unstopped run waits out its full time and
                // reports success.
                foreach (Control ctrl in colControls)
                {
                    if (ctrl is UICheckBox)
                    {
                        switch (ctrl.Name)
                        {
                            case CHECKBOX_GANTRY_X_GOTO:
                                if (m_chkBoxGantryXGoto.UIChecked)
                                {
                                    m_gantryXThread = new Thread(new ThreadStart(this.ThreadGantryXGoto));
                                    m_gantryXThread.Start();
                                }
                                break;
                            case CHECKBOX_GANTRY_Y_GOTO:
                                if (m_chkBoxGantryYGoto.UIChecked)
                                {
                                    m_gantryYThread = new Thread(new ThreadStart(this.ThreadGantryYGoto));
                                    m_gantryYThread.Start();
                                }
                                break;
                            case CHECKBOX_GANTRY_Z_GOTO:
                                if (m_chkBoxGantryZGoto.UIChecked)
                                {
                                    m_gantryZThread = new Thread(new ThreadStart(this.ThreadGantryZGoto));
                                    m_gantryZThread.Start();
                                }
                                break;
                            case CHECKBOX_PCR_X_GOTO:
                                if (m_chkBoxPCRXGoto.UIChecked)
                                {
                                    m_pcrXThread = new Thread(new ThreadStart(this.ThreadPCRXGoto));
                                    m_pcrXThread.Start();
                                }
                                break;
                            case CHECKBOX_PCR_Z_GOTO:
                                if (m_chkBoxPCRZGoto.UIChecked)
                                {
                                    m_pcrZThread = new Thread(new ThreadStart(this.ThreadPCRZGoto));
                                    m_pcrZThread.Start();
                                }
                                break;
                            case CHECKBOX_PCR_GET_TEMP:
                                if (m_chkBoxGetPCRTemp.UIChecked)
                                {
                                    m_thermalThread = new Thread(new ThreadStart(this.ThreadGetPCRTemperature));
                                    m_thermalThread.Start();
                                }
                                break;
                            case CHECKBOX_HSM_X_GOTO:
                                if (m_chkBoxHSMXGoto.UIChecked)
                                {
                                    m_hsmXThread = new Thread(new ThreadStart(this.ThreadHSMXGoto));
                                    m_hsmXThread.Start();
                                }
                                break;
                            case CHECKBOX_HSM_Z_GOTO:
                                if (m_chkBoxHSMZGoto.UIChecked)
                                {
                                    m_hsmZThread = new Thread(new ThreadStart(this.ThreadHSMZGoto));
                                    m_hsmZThread.Start();
                                }
                                break;
                            case CHECKBOX_PIPETTE_GOTO:
                                if (m_chkBoxPipetteGoto.UIChecked)
                                {
                                    m_pipetteThread = new Thread(new ThreadStart(this.ThreadPipetteGoto));
                                    m_pipetteThread.Start();
                                }
                                break;
                            case CHECKBOX_GET_DOOR_STATUS:
                                if (m_chkBoxGetDoorStatus.UIChecked)
                                {
                                    m_doorThread = new Thread(new ThreadStart(this.ThreadGetDoorStatus));
                                    m_doorThread.Start();
                                }
                                break;
                            case CHECKBOX_CHILLER_GETINFO:
                                if (m_chkBoxChillerGetInfo.UIChecked)
                                {
                                    m_chillerThread = new Thread(new ThreadStart(this.ThreadChiller));
                                    m_chillerThread.Start();
                                }
                                break;
                            case CHECKBOX_BARCODE_GETFWSTATUS:
                                if (m_chkBoxBarcodeGetFwStatus.UIChecked)
                                {
                                    m_barcodeThread = new Thread(new ThreadStart(this.ThreadBarcode));
                                    m_barcodeThread.Start();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                // wait for m_waitUntilFail event to set by a thread or wait until the time out.
                int time = Convert.ToInt32(m_testDuration.TotalMilliseconds);
                // True means something set the event (a module failure or a confirmed Stop); false
                // means the timeout passed with no signal.
                if (m_waitUntilFail.WaitOne(time, false))
                {
                    //wait for the subthreads to stop completely, before displaying the dialogbox,
                    m_isRunning = false;
                    // StopTimer clears m_isRunning again and stops the countdown, leaving the
                    // label on its last value until the finally block hides it.
                    StopTimer();
                    m_lblTimeLeft.Invoke(new Action(() =>
                                                    {
                                                        // The message box runs inside Invoke on the UI
                                                        // thread, so the worker stays blocked until the user
                                                        // closes it.
                                                        if (m_isStop)
                                                        {
                                                            DebugLogger.Instance.AddDebug("8000", "FirmwareStressTest.cs:StartStressTest", "Can Stress test is stopped by user.");
                                                            ShowMessageBox("Test is stopped by user.", MessageBoxCaption.Warning, System.Windows.Forms.MessageBoxIcon.Warning, ButtonType.Okay);
                                                        }
                                                        else
                                                        {
                                                            DebugLogger.Instance.AddDebug("8000", "FirmwareStressTest.cs:StartStressTest", "Can Stress test is stopped due to error.");
                                                            // Reports whichever exception the module threads
                                                            // stored last.
                                                            ErrorLogger.Instance.AddError("8000", "FirmwareStressTest.cs:StartStressTest", m_globalException.Message.ToString());
                                                            ShowMessageBox(String.Format("Fail to complete. \n{0}", m_globalException.Message.ToString()), MessageBoxCaption.Error, System.Windows.Forms.MessageBoxIcon.Error, ButtonType.Okay);
                                                        }
                                                    }));
                }
                else
                {
                    // Reached only when the timeout expires; the message uses the Hours and
                    // Minutes of the entered duration, for example "Run successfully. Total
                    // 1h:30m".
                    m_isRunning = false;
                    StopTimer();
                    m_lblTimeLeft.Invoke(new Action(() => ShowMessageBox(String.Format("Run successfully. Total {0}h:{1}m", m_testDuration.Hours, m_testDuration.Minutes), MessageBoxCaption.Information, System.Windows.Forms.MessageBoxIcon.None, ButtonType.Okay)));
                    DebugLogger.Instance.AddDebug("8000", "CanStressTest.cs:StartStressTest", "Can Stress test is finish.");
                }
            }
            catch (Exception exc)
            {
                // Signals the event even though no thread is waiting on it any more. The event
                // stays set until Start clears it for the next run.
                m_isRunning = false;
                // Covers failures in setup or the wait itself, such as hardware initialization or
                // an Invoke call, and keeps the exception in the shared field like a module
                // failure.
                m_globalException = exc;
                m_waitUntilFail.Set();

                m_lblTimeLeft.Invoke(new Action(() =>
                                                {
                                                    ErrorLogger.Instance.AddError("8000", "CanStressTest.cs:StartStressTest", exc.Message);
                                                    ShowMessageBox(String.Format("Fail to complete. \n{0}", exc.Message), MessageBoxCaption.Error, System.Windows.Forms.MessageBoxIcon.Error, ButtonType.Okay);
                                                }));
            }
            finally
            {
                // Joining first means no module thread is still sending commands when the controls
                // come back or the door unlocks.
                JoinModuleThreads();

                // Restores the controls and hides the countdown on the UI thread; this runs on
                // every path, including early returns after a failed door lock.
                m_lblTimeLeft.Invoke(new Action(() => { EnableComponents(true); m_lblTimeLeft.Visible = false; }));

                // Raised with true, the matching end signal for the false raised in Start.
                if (StressCanStartStopGetDoorStatus != null)
                {
                    StressCanStartStopGetDoorStatus(this, new StartStopGetDoorStatusEvent(true));
                }

                // The door is unlocked last, after the threads have ended and the UI has been
                // released.
                StaticControl.Instance.UnLockDoor();
            }
        }
        #endregion Stress Thread Methods

        /// <summary>
        /// Runs on the UI thread once a second; at zero it stops changing the label but keeps
        /// ticking until StopTimer disables it.
        /// </summary>
        private void tmrTimeRemaining_Tick(object sender, EventArgs e)
        {
            try
            {
                if (m_stDuration > 0)
                {
                    // From 5400 the first tick leaves 5399, shown as "RUNNING - Time left:
                    // 01:29:59".
                    m_stDuration--;
                    m_time = new TimeSpan(0, 0, m_stDuration);
                    m_progress = string.Format(CAN_STRESS_PROGRESS, m_time.Hours, m_time.Minutes, m_time.Seconds);

                    // The tick already runs on the UI thread, so this Invoke runs the update right
                    // away.
                    m_lblTimeLeft.Invoke(new Action(() => { m_lblTimeLeft.MainText = m_progress; }));
                }
            }
            catch (Exception exc)
            {
                HandleException.Process("tmrTimeRemaining_Tick Error: " + exc.Message);
            }
        }

        #endregion Event Subscription

        #region Private Methods

        private void StartTimer()
        {
            // The Enabled check keeps the handler from being attached twice to the same timer.
            if (m_tmrTimeRemaining != null && !m_tmrTimeRemaining.Enabled)
            {
                m_tmrTimeRemaining.Tick += new EventHandler(tmrTimeRemaining_Tick);
                // A 1000 ms interval matches the one-second decrement in tmrTimeRemaining_Tick.
                m_tmrTimeRemaining.Interval = 1000;
                m_tmrTimeRemaining.Enabled = true;
            }
        }

        /// <summary>
        /// Disables and unhooks the timer, then drops it so the next run creates a new one.
        /// </summary>
        private void StopTimer()
        {
            if (m_tmrTimeRemaining != null && m_tmrTimeRemaining.Enabled)
            {
                m_tmrTimeRemaining.Enabled = false;
                m_tmrTimeRemaining.Tick -= new EventHandler(tmrTimeRemaining_Tick);
                m_tmrTimeRemaining = null;
            }

            // Cleared even when no timer exists, so every call to StopTimer also ends the module
            // loops.
            m_isRunning = false;
        }

        /// <summary>
        /// Logs memory load, available physical memory and available virtual memory as one
        /// comma-separated line each second while the test runs.
        /// </summary>
        private void ThreadQueryAndLogMemory()
        {
            string collectedMem = String.Empty;
            while (m_isRunning)
            {
                try
                {
                    collectedMem = string.Format("{0},{1},{2}",
                                                 (m_getMemory.GetMemory(TypeOfMem.MemoryLoad)),
                                                 (m_getMemory.GetMemory(TypeOfMem.AvailablePhysical)),
                                                 (m_getMemory.GetMemory(TypeOfMem.AvailableVirtual)));
                    m_memoryLogger.AddLog(collectedMem);
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    // Memory query failures are reported through the same shared exception and
                    // event as module failures, so they end the test too.
                    m_globalException = ex;
                    m_waitUntilFail.Set();
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Enable or disable all the checkboxes
        /// </summary>
        /// <param name="isAllClear"></param>
        private void EnableDisableCheckBoxes(bool isAllClear)
        {
            // Sets the checked state, not the enabled state, of all twelve module boxes to the
            // value passed in.
            m_chkBoxGantryXGoto.UIChecked = isAllClear;
            m_chkBoxGantryYGoto.UIChecked = isAllClear;
            m_chkBoxGantryZGoto.UIChecked = isAllClear;
            m_chkBoxPCRXGoto.UIChecked = isAllClear;
            m_chkBoxPCRZGoto.UIChecked = isAllClear;
            m_chkBoxGetPCRTemp.UIChecked = isAllClear;
            m_chkBoxHSMXGoto.UIChecked = isAllClear;
            m_chkBoxHSMZGoto.UIChecked = isAllClear;
            m_chkBoxPipetteGoto.UIChecked = isAllClear;
            m_chkBoxGetDoorStatus.UIChecked = isAllClear;
            m_chkBoxChillerGetInfo.UIChecked = isAllClear;
            m_chkBoxBarcodeGetFwStatus.UIChecked = isAllClear;
        }

        /// <summary>
        /// Enable or disable the buttons
        /// </summary>
        /// <param name="isEnable"></param>
        private void EnableComponents(bool isEnable)
        {
            // Every control is set to the passed value except Stop, which gets the opposite, so
            // Stop is usable only while the rest are locked.
            m_chkBoxGantryXGoto.Enabled = isEnable;
            m_chkBoxGantryYGoto.Enabled = isEnable;
            m_chkBoxGantryZGoto.Enabled = isEnable;
            m_chkBoxPCRXGoto.Enabled = isEnable;
            m_chkBoxPCRZGoto.Enabled = isEnable;
            m_chkBoxGetPCRTemp.Enabled = isEnable;
            m_chkBoxHSMXGoto.Enabled = isEnable;
            m_chkBoxHSMZGoto.Enabled = isEnable;
            m_chkBoxPipetteGoto.Enabled = isEnable;
            m_chkBoxGetDoorStatus.Enabled = isEnable;
            m_chkBoxChillerGetInfo.Enabled = isEnable;
            m_chkBoxBarcodeGetFwStatus.Enabled = isEnable;

            m_btnAll.Enabled = isEnable;
            m_btnStart.Enabled = isEnable;
            m_btnStop.Enabled = !isEnable;
            // Stop gets both its WinForms Enabled and the framework's UIEnabled, matching OnLoad,
            // which disables it through UIEnabled.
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
        /// Return "00" for an empty entry, otherwise the entry unchanged
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        private string VerifyTextBoxesNumber(string inputString)
        {
            // "" or null becomes "00" and "5" stays "5"; non-numeric text is returned unchanged
            // and then fails in int.Parse.
            if (String.IsNullOrEmpty(inputString))
                return "00";
            else
                return inputString;
        }

        /// <summary>
        /// Waits for every module thread and the memory thread to finish
        /// </summary>
        private void JoinModuleThreads()
        {
            // Clearing the flag first lets each loop exit; Join then blocks until a thread
            // finishes its current command, or up to one second more if it is sleeping after a
            // failure.
            m_isRunning = false;
            foreach (Thread t in new Thread[] { m_thermalThread, m_gantryXThread, m_gantryYThread, m_gantryZThread,
                                                m_pcrXThread, m_pcrZThread, m_doorThread, m_hsmXThread, m_hsmZThread,
                                                m_pipetteThread, m_chillerThread, m_barcodeThread, m_memThread })
            {
                // Threads left over from an earlier run have already ended, so joining them
                // returns at once; the current-thread check keeps a thread from joining itself.
                if (t != null && t != Thread.CurrentThread)
                    t.Join();
            }
        }

        #endregion Private Methods

        #region Event Management

        /// <summary>
        /// Adds events to be published by the command executor
        /// </summary>
        private void AddEventPublications()
        {
            // The null check stops a second registration when the event already holds a delegate.
            if (StressCanStartStopGetDoorStatus == null)
                CEventBroker.getInstance().AddPublication("CanStressTest.StartStopGetDoorStatusThread",
                    this, ref StressCanStartStopGetDoorStatus, HandlerRestriction.UserInterface, new IPublicationMatcher[0]);
            if (InstrumentStatusChanged == null)
                CEventBroker.getInstance().AddPublication("Instrument.InstrumentStatusChanged",
                    this, ref InstrumentStatusChanged, HandlerRestriction.UserInterface, new IPublicationMatcher[0]);
        }

        /// <summary>
        /// Removes the published events from the event broker
        /// </summary>
        private void RemoveEventPublications()
        {
            // Each event is unregistered under the same topic name it was added with, then set to
            // null so later raises are skipped.
            if (StressCanStartStopGetDoorStatus != null)
            {
                CEventBroker.getInstance().RemovePublication("CanStressTest.StartStopGetDoorStatusThread", this, ref StressCanStartStopGetDoorStatus);
                StressCanStartStopGetDoorStatus = null;
            }
            if (InstrumentStatusChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("Instrument.InstrumentStatusChanged", this, ref InstrumentStatusChanged);
                InstrumentStatusChanged = null;
            }
        }
        #endregion Event Management
    }
}
