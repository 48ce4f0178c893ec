/*
 * Runs the diagnostic tests chosen on the previous form, shows their progress, then moves on to
 * the report or back to the diagnostic form. OnLoad locks the component and fetches the progress
 * controls. OnDataFromPreviousForm then decides from its flags whether to start the health check
 * on a worker thread, go straight to logging, or do both. The health check reports back through
 * HandleSelfTestEvent, which updates the bars through Invoke and runs a one-second countdown
 * timer. On end, error or an init failure it calls StartLogResultThread, which re-enables the
 * status bar, releases the lock and door, and navigates on the UI thread.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using Agilent.Instrumentation.Framework.UI.UIProgressBar;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using SelfTestState = Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

using Agilent.Instrumentation.Framework.Bluejay.Diagnostic;
using Agilent.Instrumentation.Framework.Core;

namespace Agilent.Instrumentation.Framework.Bluejay.Diagnostic
{
    internal class DiagnosticProgress : AppBase
    {
        //Parameters
        private Thread selftestThread;
        private Thread logResultThread;

        private UILayer PleaseWaitTxt = null;
        private UILayer UserProgressTxt = null;
        private UILayer IHCProgressTxt = null;
        private UILayer IHCProgressBoarder = null;
        private UIProgressBar IHCProgressBar = null;
        private UIProgressBar UserProgressBar = null;

        /// <summary>
        /// Created on the UI thread when the Start state arrives, so its Tick runs there. StopTimer
        /// and OnDispose detach it and null it.
        /// </summary>
        private System.Windows.Forms.Timer m_tmrTimeRemaining;

        //SelfTestObject
        private int m_stTotalTest = 0;
        /// <summary>
        /// m_stCurrentTest and m_stDuration are written by HandleSelfTestEvent and read by the
        /// timer tick. m_stDuration holds the remaining seconds, which the countdown lowers.
        /// </summary>
        private int m_stCurrentTest = 0;
        private int m_stDuration = 0;

        /// <summary>
        /// Number of user-interaction tests, taken from the test list; the user bar is drawn full
        /// using it.
        /// </summary>
        private int m_udTotalTest = 0;

        string final_txt = string.Empty;
        private string m_stEndTime = string.Empty;
        private string logFileName = string.Empty;
        private string logFilePath = string.Empty;
        private System.TimeSpan time;

        //Parameters
        private Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest m_selftest = new BluejaySettings.SelfTest();
        /// <summary>
        /// Comes from the previous form and is passed on to the health check, the result logger and
        /// the report form.
        /// </summary>
        private Agilent.Instrumentation.Framework.Bluejay.Model.SelfTestList m_selftestList;
        /// <summary>
        /// Flags from the previous form: whether the run includes the instrument health check,
        /// whether it includes user-interaction tests, and whether the user aborted.
        /// </summary>
        private bool m_isContainIHC = false;
        private bool m_isContainUI = false;
        private bool m_isUserAbort = false;       

        private const string IHC_PROGRESS_BAR = "DiagnosticProgressBar_Front";
        private const string IHC_PROGRESS_BOARER = "DiagnosticProgressBar_Back";
        private const string IHC_PROGRESS_TEXT = "IHCProgressLabel";
        private const string USER_PROGRESS_BAR = "UserDiagProgressBar_Front";
        private const string USER_PROGRESS_TEXT = "UserProgressLabel";
        private const string PLEASE_WAIT_TEXT = "PleasWaitMessage";

        /// <summary>
        /// Only {0} and {1} appear in this format, so the time values passed after them in
        /// HandleSelfTestEvent and in the tick are not shown.
        /// </summary>
        private const string SELFTEST_PROGRESS = "Instrument diagnostic test: Running test: {0}/{1}";
        private const string USERTEST_PROGRESS = "User interaction test: Running test: {0}/{1}";

        private const string INIT_AUTO_TEACH_FAIL = "Failed to start teach points verification. Contact Technical Support if the problem persists.";

        #region Override Methods
        public override void OnLoad()
        {
            try
            {
                // In this class the lock is released in the catch blocks and in
                // StartLogResultThread.
                base.ComponentLock = true;
                IHCProgressBar = (UIProgressBar)this.colControls[IHC_PROGRESS_BAR];
                UserProgressBar = (UIProgressBar)this.colControls[USER_PROGRESS_BAR];
                UserProgressTxt = (UILayer)this.colControls[USER_PROGRESS_TEXT];
                IHCProgressTxt = (UILayer)this.colControls[IHC_PROGRESS_TEXT];
                IHCProgressBoarder = (UILayer)this.colControls[IHC_PROGRESS_BOARER];
                PleaseWaitTxt = (UILayer)this.colControls[PLEASE_WAIT_TEXT];

                base.OnLoad();
            }
            catch (Exception ex)
            {
                StaticControl.Instance.EnableErrorIcon();
                StaticControl.Instance.EnableStatusBar();
                base.ComponentLock = false;

                string msg = "DiagnosticProgress.cs - OnLoad : " + ex.Message;
                HandleException.Process(msg);
            }
        }

        /// <summary>
        /// objParams must hold, in order: the include-health-check flag, the include-user-test
        /// flag, the SelfTestList and the user-abort flag. A shorter array or a wrong type throws,
        /// and the catch handles it.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                if (objParams != null)
                {
                    m_isContainIHC = (bool)objParams[0];
                    m_isContainUI = (bool)objParams[1];
                    m_selftestList = (SelfTestList)objParams[2];
                    m_isUserAbort = (bool)objParams[3];                    
                  
                    // The user-test bar is drawn complete, with both counts set to the total; for
                    // example, 5 tests show "User interaction test: Running test: 5/5". If neither
                    // flag is set, no thread starts and the form stays locked.
                    if (m_isContainUI)
                    {
                        m_udTotalTest = System.Convert.ToInt32(m_selftestList.DiagResList.TotalUItest);
                        final_txt = string.Format(USERTEST_PROGRESS, m_udTotalTest, m_udTotalTest);
                        UserProgressTxt.MainText = final_txt;
                        UserProgressTxt.Visible = true;
                        UserProgressBar.CurrentTotalCount = m_udTotalTest;
                        UserProgressBar.CurrentItemCount = m_udTotalTest;
                        UserProgressBar.Visible = true;
                       
                        // When a health check is still to run, logging waits for its end event.
                        // Otherwise logging starts at once on a new thread, with result logging
                        // and then the report page.
                        if (m_isContainIHC)
                        {
                            //If UI and IHC exist together
                            StartSelfTestThread(m_isUserAbort);
                        }
                        else
                        {
                            //Only UI exist
                            logResultThread = new Thread(new ThreadStart(() => StartLogResultThread(true, true)));
                            logResultThread.Start();
                        }
                      
                    }
                    else if (!m_isContainUI && m_isContainIHC)
                    {
                        //Only IHC exist
                        PleaseWaitTxt.Visible = true;

                        StartSelfTestThread(m_isUserAbort);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike OnLoad's catch, this one releases the door lock as well as the component
                // lock.
                StaticControl.Instance.EnableErrorIcon();
                StaticControl.Instance.EnableStatusBar();
                StaticControl.Instance.UnLockDoor();
                base.ComponentLock = false;

                string msg = "DiagnosticProgress.cs - OnDataFromPreviousForm : " + ex.Message;
                HandleException.Process(msg);
            }
        }

        public override void OnDispose()
        {
            try
            {
                // The timer and the self-test subscription exist only on the health-check path, so
                // cleanup is skipped otherwise. Removing with a new delegate works because
                // delegates compare equal by target and method.
                if (m_isContainIHC)
                {
                    if (m_tmrTimeRemaining != null)
                    {
                        m_tmrTimeRemaining.Tick -= new EventHandler(tmrTimeRemaining_Tick);
                        m_tmrTimeRemaining = null;
                    }

                    m_selftest.RaiseSelfTestEvent -= new EventHandler<SelfTestEventArgs>(HandleSelfTestEvent);
                }

                base.OnDispose();
            }
            catch (Exception ex)
            {
                string msg = "DiagnosticProgress.cs - OnDispose : " + ex.Message;
                HandleException.Process(msg);
            }
        }
        #endregion

        /// <summary>
        /// Enabling/Disabling Self Test Log (Set Before Invoke Self Test)
        /// </summary>
        /// <param name="enableSelfTestLog">True to Enable, False to Disable</param>
        private void HandleSelfTestLogging(Boolean enableSelfTestLog)
        {
            // Call IHC/SA Test Log Handler
            EventHandler evtSelfTestLogging = null;
            // AddPublication fills evtSelfTestLogging by ref with the broker's delegate for the
            // topic. Invoking it sends the new logging flag, and RemovePublication then drops this
            // temporary registration.
            CEventBroker eventBroker = CEventBroker.getInstance();
            eventBroker.AddPublication("SelfTest.EnableLogChanged", this, ref evtSelfTestLogging);
            evtSelfTestLogging(this, new SelfTestEnableLogChangedEvent(enableSelfTestLog));
            eventBroker.RemovePublication("SelfTest.EnableLogChanged", this, ref evtSelfTestLogging);
        }

        private void StartSelfTestThread(bool isUserAbort)
        {
            //ONLY IHC TEST
            m_selftest.RaiseSelfTestEvent += new EventHandler<SelfTestEventArgs>(HandleSelfTestEvent);
            // The handler is attached before the thread starts, so no early event is missed. The
            // worker runs PerformInstrumentHealthCheck with the list, the abort flag and the
            // user-test flag.
            selftestThread = new Thread(new ThreadStart(() => m_selftest.PerformInstrumentHealthCheck(false, m_selftestList, isUserAbort, m_isContainUI)));
            selftestThread.Start();          
        }

        /// <summary>
        /// Runs on the calling thread: a new thread on the user-test-only path, otherwise the
        /// thread that raises the self-test event. UI work goes through IHCProgressBar.Invoke,
        /// which runs the action on the control's thread and blocks until it returns.
        /// </summary>
        private void StartLogResultThread(bool isLogSelfTestResult, bool isLoadReportPage)
        {
            try
            {
                // True only on the user-test-only path; the health-check paths pass false. After
                // logging, self-test logging is switched off through the broker.
                if (isLogSelfTestResult)
                {
                    m_selftest.LogSelfTestResult(m_selftestList);
                    HandleSelfTestLogging(false);
                }

                IHCProgressBar.Invoke(new Action(() =>
                {
                    StaticControl.Instance.EnableStatusBar();
                    StaticControl.Instance.EnableErrorIcon();
                }));

                // Release the lock and door before navigating. If logging throws, the catch
                // releases them before the finally leaves the page.
                base.ComponentLock = false;
                StaticControl.Instance.UnLockDoor();

            }
            catch (Exception ex)
            {
                base.ComponentLock = false;
                StaticControl.Instance.UnLockDoor();

                string msg = "DiagnosticProgress.cs - StartLogResultThread : " + ex.Message;
                HandleException.Process(msg);
            }
            finally
            {
                // The finally runs whether or not logging failed, so the form always leaves the
                // progress page. It goes to the report with (list, title, source form name, true),
                // or back to DiagnosticForm.
                CoreIntergration.Instance.DeleteUnplannedRebootFile();
                IHCProgressBar.Invoke(new Action(() =>
                {
                    if (isLoadReportPage)
                    {
                        object[] args2 = new object[] { m_selftestList, "Diagnostic Test Report", "DiagnosticProgress", true};
                        LoadForm("DiagnosticTestReport", args2);
                    }
                    else
                        LoadForm("DiagnosticForm");
                }));
            }
        }

        /// <summary>
        /// Can be raised off the UI thread, because the health check runs on selftestThread, so
        /// every control change is marshalled with Invoke.
        /// </summary>
        private void HandleSelfTestEvent(object sender, Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTestEventArgs e)
        {
            switch (e.SelfTestState)
            {
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.Start:
                    m_stTotalTest = e.SelfTestTotalTest;
                    m_stCurrentTest = e.SelfTestCurrentTest;
                    m_stDuration = e.SelfTestDuration;
                    // The duration is in seconds; for example, 125 gives 0:02:05.
                    time = new TimeSpan(0, 0, m_stDuration);
                    IHCProgressBar.Invoke(new Action(() =>
                    {
                        IHCProgressBoarder.Visible = true;
                        IHCProgressBar.CurrentTotalCount = m_stTotalTest;

                        IHCProgressTxt.MainText = string.Format(SELFTEST_PROGRESS, 
                            m_stCurrentTest, 
                            m_stTotalTest, 
                            time.Hours,
                            time.Minutes,
                            time.Seconds);            
                    
                        IHCProgressTxt.Show();
                        // The timer is created inside Invoke, so it belongs to the UI thread and
                        // its Tick fires there.
                        m_tmrTimeRemaining = new System.Windows.Forms.Timer();
                        StartTimer();
                    }));
                    break;
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.Running:
                    m_stCurrentTest = e.SelfTestCurrentTest;

                    IHCProgressBar.Invoke(new Action(() =>
                    {
                        IHCProgressBar.CurrentTotalCount = m_stTotalTest;
                        IHCProgressBar.CurrentItemCount = m_stCurrentTest;
                    }));
                    break;
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.UpdateMaxDuration:
                    m_stCurrentTest = e.SelfTestCurrentTest;
                    // The new duration replaces the value the countdown reads; the next tick
                    // continues from it.
                    m_stDuration = e.SelfTestDuration;
                    IHCProgressBar.Invoke(new Action(() =>
                    {
                        IHCProgressBar.CurrentTotalCount = m_stTotalTest;
                        IHCProgressBar.CurrentItemCount = m_stCurrentTest;
                    }));
                    break;
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.Finalizing:
                    // Stopping the timer first keeps a later tick from overwriting the finalizing
                    // text.
                    StopTimer();
                    IHCProgressBar.Invoke(new Action(() =>
                    {
                        IHCProgressTxt.MainText = "Finalizing instrument diagnostic test...";
                        IHCProgressBar.CurrentItemCount = m_stTotalTest;
                    }));
                    break;
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.LookDoorFail:
                    HandleSelfTestInitFail(SelfTestState.LookDoorFail);
                    break;
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.HwInitFail:
                    HandleSelfTestInitFail(SelfTestState.HwInitFail);
                    break;
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.SelfTestObjectEmpty:
                    HandleSelfTestInitFail(SelfTestState.SelfTestObjectEmpty);
                    break;
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.FailToSetMotorRotation:
                    HandleSelfTestInitFail(SelfTestState.FailToSetMotorRotation);
                    break;
                // Unlike the other init failures, this one always shows its message and goes to
                // the report page, whatever m_isContainUI is.
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.InitAutoTeachFail:
                        this.colControls[IHC_PROGRESS_TEXT].Invoke(new Action(() => 
                            {
                                this.ShowMessageBox
                                (
                                    INIT_AUTO_TEACH_FAIL,
                                    MessageBoxCaption.Error,
                                    MessageBoxIcon.Error,
                                    ButtonType.Ok
                                );
                            }));
                        StartLogResultThread(false, true);
                        break;
                // Normal end and error both go to the report page without logging the results
                // here.
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.End:
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.Error:
                    StartLogResultThread(false, true);
                    break;
            }
        }

        /// <summary>
        /// HwInitFail and FailToSetMotorRotation show no message; the door-lock and empty-object
        /// failures show an error box. HandleSelfTestEvent passes only these four states, so the
        /// default case is not reached from it.
        /// </summary>
        private void HandleSelfTestInitFail(SelfTestState selfTestState)
        {
            string errMsg = string.Empty;
            try
            {
                switch (selfTestState)
                {
                    case SelfTestState.HwInitFail:
                    case SelfTestState.FailToSetMotorRotation:
                        break;
                    case SelfTestState.LookDoorFail:
                        errMsg = "Failed to lock the instrument door.";
                        break;
                    case SelfTestState.SelfTestObjectEmpty:
                        errMsg = "Self Test Object is empty.";
                        break;
                    default:
                        HandleException.Process("DiagnosticProgress.HandleIHCInitFail: NO self test state is found.");
                        break;
                }

                this.colControls[IHC_PROGRESS_TEXT].Invoke(new Action(() =>
                    {
                        if (errMsg.Length > 0)
                            this.ShowMessageBox(errMsg,
                                                MessageBoxCaption.Error,
                                                MessageBoxIcon.Error,
                                                ButtonType.Ok);
                    }));
            }
            catch (Exception ex)
            {
                HandleException.Process(String.Format("DiagnosticProgress.HandleIHCInitFail:{0}", ex.Message));
            }
            finally
            {
                // The finally navigates in every case: back to DiagnosticForm when there are no
                // user tests, otherwise to the report.
                if (!m_isContainUI)
                {
                    StartLogResultThread(false, false);
                } else
                {
                    StartLogResultThread(false, true);
                }
            }
        }

        /// <summary>
        /// The handler is attached only when the timer is not yet running, so repeated calls add no
        /// second Tick handler. The interval is 1000 ms.
        /// </summary>
        private void StartTimer()
        {
            if (m_tmrTimeRemaining != null && !m_tmrTimeRemaining.Enabled)
            {
                m_tmrTimeRemaining.Tick += new EventHandler(tmrTimeRemaining_Tick);
                m_tmrTimeRemaining.Interval = 1000; //1 second
                m_tmrTimeRemaining.Enabled = true;
            }
        }

        /// <summary>
        /// Because the timer is also nulled, a later StartTimer call needs a new timer, and only
        /// the Start state creates one.
        /// </summary>
        private void StopTimer()
        {
            if (m_tmrTimeRemaining != null && m_tmrTimeRemaining.Enabled)
            {
                m_tmrTimeRemaining.Enabled = false;
                m_tmrTimeRemaining.Tick -= new EventHandler(tmrTimeRemaining_Tick);
                m_tmrTimeRemaining = null;
            }
        }

        /// <summary>
        /// Lowers m_stDuration by one each second and stops at 0. Example: 125 becomes 124, which
        /// as a TimeSpan is 0:02:04.
        /// </summary>
        private void tmrTimeRemaining_Tick(object sender, EventArgs e)
        {
            try
            {
                if (m_stDuration > 0)
                {

                    m_stDuration--;                                     
                    System.TimeSpan timeRemain = new TimeSpan(0, 0, m_stDuration);

                    
                    string progress = string.Format
                        (SELFTEST_PROGRESS,
                        m_stCurrentTest, m_stTotalTest, timeRemain.Hours, timeRemain.Minutes, timeRemain.Seconds);

                    this.colControls[IHC_PROGRESS_TEXT].Invoke(new Action(() =>
                        {
                            IHCProgressTxt.MainText = progress;
                        }));
                }
            }
            catch (Exception ex)
            {
                string msg = "tmrTimeRemaining_Tick Error: " + ex.Message;
                HandleException.Process(msg);
            }
        }
    }//class DiagnosticProgress
}//namespace Agilent.Instrumentaion.Framework.Bluejay.Diagnostic
