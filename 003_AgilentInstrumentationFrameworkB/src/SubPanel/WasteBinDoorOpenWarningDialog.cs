/*
 * Warns that the waste container lid is open and, when asked, counts down 15 minutes once per
 * second in mm:ss form. A boolean from the previous form decides whether the warning text and
 * countdown start right away. Otherwise a later RunPage.WarningDialogStatusChanged event can start
 * them or close the dialog. When the countdown reaches zero, the abort button is disabled and the
 * message says the run will be aborted, but the dialog stays open. OnLoad must run first to find
 * the two text layers, and OnDispose stops the timer and drops the event subscription.
 */
using System;
using System.Windows.Forms;
using System.Linq;

using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Event;

namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    // Warning message for waste bin open
    class WasteBinDoorOpenWarningDialog : AppBase
    {
        #region Constructor

        #endregion Constructor

        #region Constants

        #endregion Constants

        #region Class Members

        /// <summary>
        /// 900 seconds is shown as 15:00; the value is only lowered in Timer_Tick.
        /// </summary>
        int m_timeRemaining = 900; // Seconds, 15 minutes
        private UILayer m_abortProtocolMessage;
        private UILayer m_timerMessage;
        private Timer m_timer;

        #endregion Class Members

        #region AppBase Override methods

        /// <summary>
        /// Set the form data from previous
        /// </summary>
        /// <param name="objParams"></param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                bool showWarning = false;
                // The warning is shown only when exactly one parameter is passed and it is true.
                // No parameters, or two or more, leave it hidden. A single non-bool parameter
                // fails the cast, is reported by the catch below, and skips the rest of the setup.
                if (objParams != null && objParams.Length == 1)
                {
                    showWarning = (bool)objParams[0];
                }

                // Show/hide to display the warning message and timer
                m_abortProtocolMessage.UIVisible = showWarning;

                m_timerMessage.UISuspendLayout = true;

                TimeSpan timeSpan = new TimeSpan(0, 0, m_timeRemaining);
                // Only minutes and seconds are formatted, which covers the 900-second starting
                // value.
                m_timerMessage.MainText = String.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
                m_timerMessage.UIVisible = showWarning;

                m_timerMessage.UISuspendLayout = false;

                // The timer is always created so that a later ShowTimer event can enable it, but
                // it only runs now if the warning is shown.
                m_timer = new Timer();
                m_timer.Interval = 1000;
                m_timer.Tick += new EventHandler(Timer_Tick);
                m_timer.Enabled = showWarning;

                // Add subscription to receive UI events
                CEventBroker.getInstance().AddSubscription("RunPage.WarningDialogStatusChanged", this, this.WarningDialogStatusChanged, new Publisher());

                // The audit entry adds "Start to countdown." only when the countdown starts here.
                CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(String.Format("Waste container lid is opened. {0}", showWarning ? "Start to countdown." : String.Empty));

                StaticControl.Instance.CloseProgressDialog();
            }
            catch (Exception ex)
            {
                HandleException.Process(String.Format("WasteBinDoorOpenWarningDialog.OnDataFromPreviousForm: {0}", ex.Message));
            }

            // The base class is called even if the setup above failed.
            base.OnDataFromPreviousForm(objParams);
        }


        public override void OnLoad()
        {
            m_abortProtocolMessage = (UILayer)colControls["AborProtocolMessageText"];
            m_timerMessage = (UILayer)colControls["TimerText"];
            base.OnLoad();
        }

        public override void OnDispose()
        {
            try
            {
                if (m_timer != null)
                {
                    m_timer.Enabled = false;
                    m_timer.Tick -= new EventHandler(Timer_Tick);
                    m_timer.Dispose();
                    m_timer = null;
                }

                // Removes the subscription added in OnDataFromPreviousForm. Failures are reported,
                // so base.OnDispose still runs.
                CEventBroker.getInstance().RemoveSubscription("RunPage.WarningDialogStatusChanged", this, this.WarningDialogStatusChanged);
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("WasteBinDoorOpenWarningDialog.OnDispose: {0}", ex.Message));
            }

            base.OnDispose();
        }

        #endregion AppBase Override methods


        #region UIEvent Handlers
        [EventSubscription("WasteBinDoorOpenWarningDialog.AbortButton.Click", typeof(UserInterface))]
        public void AbortButton_OnClick(object sender, EventArgs e)
        {
            // Abort is the only result the user can choose here; the run page closes the dialog
            // with Ignore through the status event.
            this.CloseDialog(DialogResult.Abort);
        }

        /// <summary>
        /// Subscribe to this event in order to receive run page requests to close the dialog or start the countdown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("RunPage.WarningDialogStatusChanged", typeof(Publisher))]
        private void WarningDialogStatusChanged(object sender, EventArgs e)
        {
            try
            {
                // Events of any other type are ignored. CloseDialog is checked before ShowTimer,
                // so an event with both set only closes the dialog.
                WarningDialogStatusEvent warningDialogStatusEvent = e as WarningDialogStatusEvent;
                if (warningDialogStatusEvent != null)
                {
                    if (warningDialogStatusEvent.CloseDialog)
                    {
                        CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail("Closing waste bin open warning dialog");

                        // The subscription uses Publisher rather than UserInterface, and the timer
                        // and close changes are handed to m_timerMessage.Invoke rather than made
                        // directly in this handler.
                        m_timerMessage.Invoke(new MethodInvoker(delegate
                        {
                            m_timer.Enabled = false;
                            this.CloseDialog(DialogResult.Ignore);
                        }));
                    }
                    else if (warningDialogStatusEvent.ShowTimer)
                    {
                        CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail("Closing waste bin open warning dialog: Start to countdown");

                        // Shows the warning text and timer, then resumes the countdown from
                        // whatever time is left.
                        m_timerMessage.Invoke(new MethodInvoker(delegate
                        {
                            m_timerMessage.UIVisible = true;
                            m_abortProtocolMessage.UIVisible = true;
                            m_timer.Enabled = true;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("WasteBinDoorOpenWarningDialog.WarningDialogStatusChanged: {0}", ex.Message));
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Worked case: with 1 second left, the tick lowers it to 0 and shows 00:00, and
                // the second check then ends the countdown within the same tick.
                if (m_timeRemaining > 0)
                {
                    m_timeRemaining--;

                    TimeSpan timeSpan = new TimeSpan(0, 0, m_timeRemaining);
                    m_timerMessage.MainText = String.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
                }

                if (m_timeRemaining <= 0)
                {
                    m_timer.Enabled = false;

                    // At zero the abort button is disabled, the message is replaced and the timer
                    // is hidden; the dialog itself is not closed here.
                    colControls["AbortButton"].UIEnabled = false;
                    m_abortProtocolMessage.MainText = "Run will be aborted because waste container lid is opened.";
                    m_timerMessage.UIVisible = false;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("WasteBinDoorOpenWarningDialog.Timer_Tick: {0}", ex.Message));
            }
        }
        #endregion
    }
}
