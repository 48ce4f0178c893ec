/*
 * Runs the instrument health check on a background thread and turns the progress events it raises
 * into changes on this dialog. OnDataFromPreviousForm attaches HandleSelfTestEvent to the selftest
 * object and then starts the thread, and OnDispose detaches it. Each event state updates the
 * caption, buttons and progress panel through Invoke on a control. A one-second Windows Forms
 * timer and the Running events both count m_stDuration down through UpdateTimeRemaining. The End
 * state closes the dialog itself, while the failure states leave it open with buttons that close
 * it and load a diagnostic or auto-teaching form.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    #region Imports
    using System;
    using System.Windows.Forms;
    using Agilent.Instrumentation.Framework.Core.App;
    using Agilent.Instrumentation.Framework.EventBroker;
    using Agilent.Instrumentation.Framework.EventBroker.Handlers;
    using Agilent.Instrumentation.Framework.Bluejay.Bar;
    using System.Threading;
    using Agilent.Instrumentation.Framework.UI.UILayer;
    #endregion

    internal class InstrumentHealthCheck : AppBase
    {
        #region Constructor
        #endregion

        /// <summary>
        /// Load method.
        /// </summary>
        public override void OnLoad()
        {
            // Closes the progress dialog held by the shared StaticControl instance before the base
            // load runs.
            Bar.StaticControl.Instance.CloseProgressDialog();
            base.OnLoad();
        }

        /// <summary>
        /// Data from Previous form.
        /// </summary>
        /// <param name="objParams">data from previous form</param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            const string CAPTION_PANEL = "panelCaption";
            const string PROGRESS_PANEL = "panelProgress";
            const string MESSAGE_START = "Instrument is performing health check.\nPlease wait...";

            // The check starts only when parameters are passed. A call through params with no
            // arguments gives an empty array, not null, so the check still starts in that case.
            if (null != objParams)
            {
                // Initialize captions and progress.
                base.colControls[CAPTION_PANEL].MainText = MESSAGE_START;
                // The progress text stays empty until the Start event fills it in.
                base.colControls[PROGRESS_PANEL].MainText = string.Empty;

                // Register for event.
                selftest.RaiseSelfTestEvent += HandleSelfTestEvent;

                // Run instrument health check and checking of teach point.
                System.Threading.Thread SelfTestThread = new System.Threading.Thread(() => selftest.PerformInstrumentHealthCheck(true));
                // The handler is attached before the thread starts, so events raised as soon as
                // the check begins are not missed. The check runs off the UI thread, so the
                // handler routes its UI changes through Invoke.
                SelfTestThread.Start();
            }

            // The base call runs whether or not the check was started.
            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// On Container Visible.
        /// </summary>
        /// <param name="Visible">Visible</param>
        /// <param name="objParams">Object parameter</param>
        public override void OnContainerVisible(bool Visible, params object[] objParams)
        {
            base.OnContainerVisible(Visible);
        }

        /// <summary>
        /// On dispose.
        /// </summary>
        public override void OnDispose()
        {
            // Detaching stops the selftest object from calling back into this dialog after it is
            // disposed.
            selftest.RaiseSelfTestEvent -= HandleSelfTestEvent;
            base.OnDispose();
        }

        /// <summary>
        /// User Interface Handlers (don't rename handler)
        /// </summary>
        #region Event Handler

        #region Self Test
        private void HandleSelfTestEvent(object sender, BluejaySettings.SelfTestEventArgs e)
        {
            const string CAPTION_PANEL = "panelCaption";
            const string PROGRESS_PANEL = "panelProgress";
            const string DIAGNOSTIC_BUTTON = "btnDiagnostic";
            const string TEACHING_BUTTON = "btnAutoTeaching";
            const string CLOSE_BUTTON = "btnClose";
            const string MESSAGE_START = "Instrument is performing health check.\nPlease wait...";
            const string MESSAGE_FINALIZING = "Finalizing instrument health check...";
            const string MESSAGE_ERROR = "The instrument failed the health check.\nDo you want to perform a diagnostic test?";
            const string MESSAGE_TEACH_POINT_FAIL = "Teach points are shifted.\nPlease perform auto teaching from the Settings screen.";
            const string MESSAGE_INIT_AUTO_TEACH_FAIL = "Failed to start teach points verification.\nDo you want to perform a diagnostic test?";
            const string SELFTEST_PROGRESS = "Running: {0}/{1}";

            // Dispatches on the state carried by the event. States that change controls go through
            // Invoke on the diagnostic button control. Running and UpdateMaxDuration only change
            // fields and call UpdateTimeRemaining, which does its own Invoke.
            switch (e.SelfTestState)
            {
                #region Start
                // Start hides the diagnostic and close buttons and shows the progress panel. It
                // also copies the test counts and duration from the event and starts a fresh
                // timer.
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.Start:
                    base.colControls[DIAGNOSTIC_BUTTON].Invoke(new Action(() =>
                    {
                        // Update UI - Disable buttons and starts timer.
                        base.colControls[DIAGNOSTIC_BUTTON].UIVisible = false;
                        base.colControls[CLOSE_BUTTON].UIVisible = false;
                        base.colControls[PROGRESS_PANEL].UIVisible = true;
                        base.colControls[CAPTION_PANEL].MainText = MESSAGE_START;

                        // Assign total test.
                        m_stTotalTest = e.SelfTestTotalTest;
                        m_stCurrentTest = e.SelfTestCurrentTest;
                        // m_stDuration holds the seconds left, and UpdateTimeRemaining decrements
                        // it once per call.
                        m_stDuration = e.SelfTestDuration;
                       
                        // Update progress UI.
                        TimeSpan timeSpan = new TimeSpan(0, 0, m_stDuration);
                        m_progressPanel = (UILayer)base.colControls[PROGRESS_PANEL];
                        // Only the first two arguments appear in the text, because string.Format
                        // ignores the extra time parts. With current test 1 of 5, the panel reads
                        // Running: 1/5.
                        m_progressPanel.MainText = string.Format(SELFTEST_PROGRESS, m_stCurrentTest, m_stTotalTest, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);

                        // Start Timer
                        m_tmrTimeRemaining = new System.Windows.Forms.Timer();
                        // A new timer is created on each Start because StopTimer discards the
                        // previous one by setting the field to null.
                        StartTimer();

                    }));
                    break;
                #endregion

                #region Running
                // Running updates the current test number and counts one second off the duration,
                // the same as a timer tick, without changing visibility.
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.Running:
                    m_stCurrentTest = e.SelfTestCurrentTest;
                    UpdateTimeRemaining();
                    break;
                #endregion

                #region Update Maximum Duration
                // UpdateMaxDuration replaces the remaining seconds with the event's value and then
                // counts one second off it, so a new duration of 60 leaves 59.
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.UpdateMaxDuration:
                    m_stCurrentTest = e.SelfTestCurrentTest;
                    m_stDuration = e.SelfTestDuration;
                    UpdateTimeRemaining();
                    break;
                #endregion

                #region Finalizing
                // Finalizing hides everything except the caption and stops the countdown. The
                // dialog stays open until End arrives.
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.Finalizing:
                    base.colControls[DIAGNOSTIC_BUTTON].Invoke(new Action(() =>
                    {
                        // Update UI - Remove buttons visibility and update message caption.
                        base.colControls[DIAGNOSTIC_BUTTON].UIVisible = false;
                        base.colControls[CLOSE_BUTTON].UIVisible = false;
                        base.colControls[PROGRESS_PANEL].UIVisible = false;
                        base.colControls[CAPTION_PANEL].MainText = MESSAGE_FINALIZING;
                        StopTimer();
                    }));
                    break;
                #endregion

                #region End
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.End:
                    base.colControls[DIAGNOSTIC_BUTTON].Invoke(new Action(() =>
                    {
                        // End closes the dialog itself. It returns OK when the shared instrument
                        // status is Ready and Ignore for any other status.
                        if (Bar.StaticControl.Instance.InstrumentStatus != InstrumentStatus.Ready)
                            base.CloseDialog(System.Windows.Forms.DialogResult.Ignore);
                        else
                            base.CloseDialog(System.Windows.Forms.DialogResult.OK);
                    }));
                    break;
                #endregion

                #region Error
                // Error offers a diagnostic run or close. The progress panel is hidden and the
                // countdown stopped.
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.Error:
                    base.colControls[DIAGNOSTIC_BUTTON].Invoke(new Action(() =>
                    {
                        // Update UI - Remove panel UI visibility and update message to diagnostic%auto teaching.
                        base.colControls[DIAGNOSTIC_BUTTON].UIVisible = true;
                        base.colControls[CLOSE_BUTTON].UIVisible = true;
                        base.colControls[PROGRESS_PANEL].UIVisible = false;
                        base.colControls[CAPTION_PANEL].MainText = MESSAGE_ERROR;
                        StopTimer();
                    }));
                    break;
                #endregion

                #region Force Teaching
                // TeachPointFail shows the auto-teaching and close buttons. The diagnostic button
                // keeps whatever visibility it already had.
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.TeachPointFail:
                    base.colControls[DIAGNOSTIC_BUTTON].Invoke(new Action(() =>
                    {
                        base.colControls[TEACHING_BUTTON].UIVisible = true;
                        base.colControls[CLOSE_BUTTON].UIVisible = true;
                        base.colControls[PROGRESS_PANEL].UIVisible = false;
                        base.colControls[CAPTION_PANEL].MainText = MESSAGE_TEACH_POINT_FAIL;
                        StopTimer();
                    }));
                    break;
                #endregion

                #region Init Teaching Fail
                // InitAutoTeachFail shows the same buttons as Error, with its own message.
                case Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest.SelfTestState.InitAutoTeachFail:
                    base.colControls[DIAGNOSTIC_BUTTON].Invoke(new Action(() =>
                    {
                        // Update UI - Remove panel UI visibility and update message to diagnostic/auto teaching.
                        base.colControls[DIAGNOSTIC_BUTTON].UIVisible = true;
                        base.colControls[CLOSE_BUTTON].UIVisible = true;
                        base.colControls[PROGRESS_PANEL].UIVisible = false;
                        base.colControls[CAPTION_PANEL].MainText = MESSAGE_INIT_AUTO_TEACH_FAIL;
                        StopTimer();
                    }));
                    break;
                #endregion

                // Any other state hides the buttons and progress panel and blanks the caption,
                // leaving the timer as it was.
                default:
                    base.colControls[DIAGNOSTIC_BUTTON].Invoke(new Action(() =>
                    {
                        // Reset UI.
                        base.colControls[DIAGNOSTIC_BUTTON].UIVisible = false;
                        base.colControls[CLOSE_BUTTON].UIVisible = false;
                        base.colControls[PROGRESS_PANEL].UIVisible = false;
                        base.colControls[CAPTION_PANEL].MainText = " ";
                    }));
                    break;
            }
        }
        #endregion

        #region Diagnostic Button
        [EventSubscription("InstrumentHealthCheck.btnDiagnostic.Click", typeof(UserInterface))]
        public void Diagnostic_OnClick(object sender, EventArgs e)
        {
            // Hides the toolbar/control bar progress bar
            StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);

            // The dialog is closed with Yes before the diagnostic form is loaded.
            base.CloseDialog(DialogResult.Yes);

            // go to run diagnostic
            base.LoadForm("RunDiagnostic");
        }
        #endregion

        #region Auto Teaching Button
        [EventSubscription("InstrumentHealthCheck.btnAutoTeaching.Click", typeof(UserInterface))]
        public void AutoTeaching_OnClick(object sender, EventArgs e)
        {
            // Hides the toolbar/control bar progress bar
            StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);

            // Closes with Yes, the same result as the diagnostic path, and then loads the
            // auto-teaching form.
            base.CloseDialog(DialogResult.Yes);

            // go to auto teaching
            base.LoadForm("AutoTeaching");

        }
        #endregion

        #region Close Button
        /// <summary>
        /// Cancel lets the caller tell a dismissed failure apart from the OK or Ignore results that
        /// End returns.
        /// </summary>
        [EventSubscription("InstrumentHealthCheck.btnClose.Click", typeof(UserInterface))]
        public void Close_OnClick(object sender, EventArgs e)
        {
            // Close window and return result Cancel.
            base.CloseDialog(DialogResult.Cancel);
        }
        #endregion

        #endregion

        #region Properties
        #endregion

        #region Private Member
        // UI controls
        UILayer m_progressPanel = null;

        // Timer for the remaining time.
        System.Windows.Forms.Timer m_tmrTimeRemaining;

        // Global variable for self test.
        Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest selftest = new Agilent.Instrumentation.Framework.Bluejay.BluejaySettings.SelfTest();
        /// <summary>
        /// These hold the test counts and remaining seconds from the latest Start, Running or
        /// UpdateMaxDuration event. UpdateTimeRemaining reads them from both the timer tick and the
        /// event path.
        /// </summary>
        int m_stTotalTest = 0;
        int m_stCurrentTest = 0;
        int m_stDuration = 0;
        #endregion

        #region Timer function
        /// <summary>
        /// Start Timer.
        /// </summary>
        private void StartTimer()
        {
            // Only an existing timer that is not already enabled is started, so a second call does
            // not attach the Tick handler twice.
            if (null != m_tmrTimeRemaining && !m_tmrTimeRemaining.Enabled)
            {	// Defensive check
                // Start timer
                m_tmrTimeRemaining.Tick += new EventHandler(tmrTimeRemaining_Tick);
                // The interval is in milliseconds, giving one tick and one decrement per second.
                m_tmrTimeRemaining.Interval = 1000;
                m_tmrTimeRemaining.Enabled = true;
            }
        }

        /// <summary>
        /// Stop Timer.
        /// </summary>
        private void StopTimer()
        {
            // Stopping disables and detaches the timer and drops the reference. After this,
            // StartTimer does nothing until a new timer is assigned.
            if (null != m_tmrTimeRemaining && m_tmrTimeRemaining.Enabled)
            {	// Defensive check
                // Stop Timer
                m_tmrTimeRemaining.Enabled = false;
                m_tmrTimeRemaining.Tick -= tmrTimeRemaining_Tick;
                m_tmrTimeRemaining = null;
            }
        }

        /// <summary>
        /// Time remaining timer
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">Event argument</param>
        private void tmrTimeRemaining_Tick(object sender, EventArgs e)
        {
            // Update time remaining
            UpdateTimeRemaining();
        }

        /// <summary>
        /// Set while UpdateTimeRemaining runs. A call that arrives from a tick or an event during
        /// that time returns without counting down.
        /// </summary>
        bool m_isUpdatingTimeRemaining = false;
        private void UpdateTimeRemaining()
        {
            //  Perform defensive check.
            if (m_isUpdatingTimeRemaining)
            {
                return;
            }

            // Claim that this function has been called.
            m_isUpdatingTimeRemaining = true;

            try
            {
                // Counting stops at zero. With 3 seconds left, three calls leave 0, and later
                // calls change nothing, including the progress text.
                if (0 < m_stDuration)
                {   // Only update when remaining time is more than 0.
                    // Reduce duration.
                    m_stDuration--;

                    // Get timeSpan.
                    TimeSpan timeSpan = new TimeSpan(0, 0, m_stDuration);
                    // The text is rebuilt from the fields on each call, for example Running: 3/7.
                    string progress = string.Format("Running: {0}/{1}", m_stCurrentTest, m_stTotalTest);

                    // Update the control
                    m_progressPanel.Invoke(new Action(() => 
                        {
                            m_progressPanel.MainText = progress;
                        }));
                }
            }
            catch (Exception excep)
            {   // Handle general exception
                // Errors such as a missing progress panel or a failed Invoke go to
                // HandleException.Process instead of escaping to the timer or the self-test
                // thread.
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process("UpdateTimeRemaining Error: " + excep.Message);
            }
            finally
            {   // Claim that we have finished the task
                // Clearing the flag in finally lets the next tick run even after an exception.
                m_isUpdatingTimeRemaining = false;
            }
        }
        #endregion
    }
}
