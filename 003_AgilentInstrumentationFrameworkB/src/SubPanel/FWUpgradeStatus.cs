/*
 * Shows firmware update status with three layouts chosen from the shared firmware state when the
 * panel becomes visible: failure or pending restart, each with an OK button, or an in-progress
 * screen. For the in-progress screen, a worker thread polls the block counters every 400 ms and
 * writes a percentage into the Progress control. The thread stops when the last block is reached
 * or the state turns to Abort. OK only hides the panel.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    #region Using Directives

    using System;
    using System.Threading;

    using Agilent.Instrumentation.Framework.Bluejay.Bar;
    using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
    using Agilent.Instrumentation.Framework.Core;
    using Agilent.Instrumentation.Framework.Core.Exceptions;
    using Agilent.Instrumentation.Framework.Core.Logger;
    using Agilent.Instrumentation.Framework.Core.UIControlBase;
    using Agilent.Instrumentation.Framework.UI.UIButton;
    using Agilent.Instrumentation.Framework.UI.UIProgressBar;

    using App = Agilent.Instrumentation.Framework.Core.App;

    #endregion

    internal class FWUpgradeStatus : App.AppBase
    {
        /// <summary>
        /// Delegate used to pass the progress text to UpdateProgressText through the Progress
        /// control's Invoke.
        /// </summary>
        private delegate void UpdateProgressCallback(string progress);
        /// <summary>
        /// Holds the most recently started progress thread; a new one is created each time the
        /// panel is shown while an update is in progress.
        /// </summary>
        private Thread m_updateProgressThread;

        #region Public Overrides

        /// <summary>
        /// Closes any open progress dialog before the panel is shown.
        /// </summary>
        public override void OnLoad()
        {
            //Close progress dialog.
            StaticControl.Instance.CloseProgressDialog();

            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// The layout depends only on FWState, not on the Visible flag, and is chosen again on
        /// every call.
        /// </summary>
        public override void OnContainerVisible(bool Visible, params object[] objParams)
        {
            // Abort and SystemReset both show OK and hide the progress text; every other state
            // counts as an update in progress.
            switch (StaticControl.Instance.FWState)
            {
                case FirmwareUpgradeState.Abort:
                    colControls["btnOK"].UIVisible = true;
                    colControls["Progress"].UIVisible = false;
                    colControls["Caption"].MainText = "Failed to update firmware.\n\nTry the update again. \nIf the problem persists, contact Technical Support.\n\n\n";
                    break;
                case FirmwareUpgradeState.SystemReset:
                    colControls["btnOK"].UIVisible = true;
                    colControls["Progress"].UIVisible = false;
                    colControls["Caption"].MainText = "System is pending restart from the update.\n\nPlease reboot the instrument...\n\n\n";
                    break;
                default:
                    colControls["btnOK"].UIVisible = false;
                    colControls["Progress"].UIVisible = true;
                    colControls["Caption"].MainText = "Updating touchscreen firmware...\n\nDo not power down the instrument.\n\nThe instrument will reboot when the\nupdate is completed.\n\n";
                    // The polling runs on its own thread so the 400 ms sleeps between checks do
                    // not block the caller.
                    m_updateProgressThread = new Thread(() => UpdateProgress());
                    m_updateProgressThread.Start();
                    break;
            }
            
            base.OnContainerVisible(Visible);
        }

        #endregion

        #region Event Subscription(s)

        /// <summary>
        /// Bound to the OK button by topic name; it only hides the panel and does not change the
        /// firmware state.
        /// </summary>
        [EventBroker.EventSubscription("FWUpgradeStatus.btnOK.Click", typeof(EventBroker.Handlers.UserInterface))]
        public void OK_OnClick(object sender, EventArgs e)
        {
            ShowContainer("FWUpgradeStatusPanel", false);
        }

        /// <summary>
        /// Called through Invoke so the control's text is set from the thread that owns the control
        /// rather than the polling thread.
        /// </summary>
        private void UpdateProgressText(string text)
        {
            colControls["Progress"].MainText = text;
        }

        /// <summary>
        /// Loops until the update reaches its last block or is aborted, showing a percentage in
        /// between. The one added to the total makes the division floating point and keeps it below
        /// 100; for example, block 50 of 99 gives 50 / 100 * 100 = "50%", and block 99 of 99 is
        /// shown as "99%" before the finish check replaces it.
        /// </summary>
        private void UpdateProgress()
        {
            bool fUpdateComplete = false;
            string current = string.Empty;
            
            try
            {
                // The percentage is posted before the finish checks, so the last figure shown is
                // replaced by the verifying or aborting text.
                while (!fUpdateComplete)
                {
                    //update progress bar in status window.
                    current = string.Format("Update Progress: {0:F0}%", (StaticControl.Instance.FWCurrentBlock / (StaticControl.Instance.FWTotalBlock + 1.0f) * 100));
                    // Invoke hands the text to UpdateProgressText on the Progress control's
                    // thread.
                    colControls["Progress"].Invoke(new UpdateProgressCallback(this.UpdateProgressText), current);

                    // The non-zero check stops a start state where both counters are zero from
                    // counting as finished.
                    if (StaticControl.Instance.FWCurrentBlock != 0 && StaticControl.Instance.FWCurrentBlock == StaticControl.Instance.FWTotalBlock)
                    {
                        current = "Update Progress:  Verifying...";
                        colControls["Progress"].Invoke(new UpdateProgressCallback(this.UpdateProgressText), current);
                        
                        fUpdateComplete = true;
                    }
                    else if (StaticControl.Instance.FWState == FirmwareUpgradeState.Abort)
                    {
                        current = "Update Progress:  Aborting...";
                        colControls["Progress"].Invoke(new UpdateProgressCallback(this.UpdateProgressText), current);

                        fUpdateComplete = true;
                    }
                    else
                    {
                        // Waits only when neither finish condition is met, so the loop checks
                        // again about every 400 ms.
                        Thread.Sleep(400);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("UpdateProgress Thread Error: " + ex.Message);
            }
        }
        #endregion
    }
}
