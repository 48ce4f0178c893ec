/*
 * Provides a test menu screen. Clicks arrive through event-broker subscriptions, and each one
 * loads another form by name; the EMC and demo entries first check shared instrument state in
 * StaticControl. OnLoad must run before the demo path, because it caches the title layer that the
 * background worker later uses to get back onto the UI thread. The demo path sets ComponentLock on
 * click and clears it after each refusal or failure. On success it loads the Demo form and does
 * not clear the lock here.
 */
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using System;
using System.Threading;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    internal class CanTest : AppBase
    {
        /// <summary>
        /// Keys looked up in colControls by OnLoad; each must match the control's name in that
        /// collection for OnLoad to find it.
        /// </summary>
        private const string LAYER_TITLE = "Title";
        private const string BUTTON_CAN_STRESS = "btnCanStressTest";
        private const string BUTTON_FW_STRESS = "btnFwStressTest";
        private const string BUTTON_CLOSE = "btnClose";
        private const string BUTTON_COMPLETE_NOTIFICATION = "btnCompleteNotification";

        private const string DEMO_SETUP_INSTRUCTION = "Complete the deck setup as shown in the photo. Then close the doors (chiller and main) and click OK to proceed.";

        /// <summary>
        /// Reference to the most recently started demo worker; a later start overwrites it.
        /// </summary>
        private Thread m_hardwareInitializationThread = null;

        private UILayer m_lyrTitle = null;

        private UIButton m_btnCanStress = null;
        private UIButton m_btnFwStress = null;
        private UIButton m_btnCompleteNotification = null;
        private UIButton m_btnClose = null;

        public override void OnLoad()
        {
            try
            {
                // Cached because PerformHardwareInitialization runs on another thread and needs
                // this layer's Invoke to reach the UI thread. If any lookup here throws, the
                // remaining fields stay null and base.OnLoad is skipped.
                this.m_lyrTitle = (UILayer)colControls[LAYER_TITLE];
                this.m_btnCanStress = (UIButton)colControls[BUTTON_CAN_STRESS];
                this.m_btnFwStress = (UIButton)colControls[BUTTON_FW_STRESS];
                this.m_btnClose = (UIButton)colControls[BUTTON_CLOSE];
                this.m_btnCompleteNotification = (UIButton)colControls[BUTTON_COMPLETE_NOTIFICATION];

                base.OnLoad();
            }
            catch (Exception ex)
            {
                // Only the message text is passed on, joined to the location label with a colon,
                // so the exception object itself does not reach the handler.
                HandleException.Process(string.Format("{0}:{1}", "CanTest.cs - OnLoad", ex.Message));
            }
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // Closes the shared progress dialog before the base class processes the incoming data.
            StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }
         /// <summary>
         /// Event-broker topics follow the pattern Form.Control.Click. This handler and the next
         /// few only navigate by form name and log any failure under their topic string.
         /// </summary>
         [EventSubscription("CanTest.btnCanStressTest.Click", typeof(UserInterface))]
        public void CanStress_OnClick(object sender, EventArgs e)
        {
            try
            {
                this.LoadForm("CanStressTest");
            }
            catch (Exception ex)
            {
                HandleException.Process("CanTest.btnCanStressTest.Click", ex);
            }
        }
         [EventSubscription("CanTest.btnFwStressTest.Click", typeof(UserInterface))]
        public void FwStress_OnClick(object sender, EventArgs e)
        {
            try
            {
                this.LoadForm("FirmwareStressTest");
            }
            catch (Exception ex)
            {
                HandleException.Process("CanTest.btnFwStressTest.Click", ex);
            }
        }

        [EventSubscription("CanTest.btnClose.Click", typeof(UserInterface))]
        public void Close_OnClick(object sender, EventArgs e)
        {
            try
            {
                this.LoadForm("SystemSettings");
            }
            catch (Exception ex)
            {
                HandleException.Process("CanTest.btnClose.Click", ex);
            }
        }
         
        [EventSubscription("CanTest.btnCompleteNotification.Click", typeof(UserInterface))]
        public void BtnAbortNotification_OnClick(object sender, EventArgs e)
        {
            try
            {
                this.LoadForm("CompleteNotificationTest");

            }
            catch (Exception ex)
            {
                HandleException.Process("CanTest.btnCompleteNotification.Click", ex);
            }
        }

        [EventSubscription("CanTest.btnEMCTest.Click", typeof(UserInterface))]
        public void EMCTest_OnClick(object sender, EventArgs e)
        {
            try
            {
                // With shared status Error, a warning is shown, the lock is cleared and the method
                // returns before any form loads.
                if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error)
                {
                    base.ShowMessageBox("Instrument is having error and not able to run EMC test.", MessageBoxCaption.Warning,
                                        MessageBoxIcon.Warning, Core.Forms.ButtonType.OK, true, true);
                    base.ComponentLock = false;
                    return;
                }

                // Second guard: when ExperimentTabState is Inactive the user is warned, the lock
                // is cleared and no form loads.
                if (StaticControl.Instance.ExperimentTabState == TabState.Inactive)
                {
                    base.ShowMessageBox("Please close experiment tab before run EMC test.", MessageBoxCaption.Warning, 
                                        MessageBoxIcon.Warning, Core.Forms.ButtonType.OK, true, true);
                    base.ComponentLock = false;
                    return;
                }

                this.LoadForm("EMCTest");

            }
            catch (Exception ex)
            {
                HandleException.Process("CanTest.btnClose.Click", ex);
            }
        }
        
        [EventSubscription("CanTest.btnDemo.Click", typeof(UserInterface))]
        public void Demo_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Set before any check so it is held while the setup guide is open and while the
                // worker runs; each non-success path below clears it.
                base.ComponentLock = true;

                if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error)
                {
                    base.ShowMessageBox("Instrument is having errors and not able to run demo.", MessageBoxCaption.None,
                                        MessageBoxIcon.Warning, Core.Forms.ButtonType.OK, true, true);
                    base.ComponentLock = false;
                }
                else
                {
                    // The thread starts only when the setup guide returns OK. On any other result
                    // ComponentLock is released here.
                    if (base.LoadDialog("DemoSetupGuide", DEMO_SETUP_INSTRUCTION) == DialogResult.OK)
                    {
                        // The click handler returns right after Start; results come back through
                        // the Invoke calls in PerformHardwareInitialization.
                        this.m_hardwareInitializationThread = new Thread(PerformHardwareInitialization);
                        this.m_hardwareInitializationThread.Start();
                    }
                    else
                    {
                        base.ComponentLock = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("CanTest.btnDemo.Click", ex);

                // Exceptions from the status check, the setup dialog or starting the thread end
                // here: logged, the user warned, and the lock released.
                base.ShowMessageBox("Instrument is having errors and not able to run demo.", MessageBoxCaption.None,
                                        MessageBoxIcon.Warning, Core.Forms.ButtonType.OK, true, true);
                base.ComponentLock = false;
            }
        }

        /// <summary>
        /// Runs on the worker thread started by Demo_OnClick. Every UI change it makes is wrapped
        /// in m_lyrTitle.Invoke, so the delegate runs on the thread that owns the title layer.
        /// </summary>
        public void PerformHardwareInitialization()
        {
            try
            {
                StaticControl controller = StaticControl.Instance;

                // Short-circuit: if LockDoor returns false, HardwareInitialization is never called
                // and the else branch releases the lock.
                if (controller.LockDoor() && controller.HardwareInitialization(true))
                {
                    this.m_lyrTitle.Invoke(new Action(() =>
                    {
                        // Success path loads Demo and leaves ComponentLock as the click handler
                        // set it.
                        base.LoadForm("Demo", false);
                    }));
                }
                else
                {
                    this.m_lyrTitle.Invoke(new Action(() =>
                    {
                        base.ComponentLock = false;
                    }));
                }
            }
            catch (Exception ex)
            {
                // Logging happens on the worker thread; only the message box and the lock release
                // are marshalled to the UI thread.
                HandleException.Process("CanTest-PerformHardwareInitialization", ex);
                this.m_lyrTitle.Invoke(new Action(() =>
                {
                    base.ShowMessageBox("Instrument is having errors and not able to run demo.", MessageBoxCaption.None,
                                        MessageBoxIcon.Warning, Core.Forms.ButtonType.OK, true, true);
                    base.ComponentLock = false;
                }));
            }
        }

    }
}
