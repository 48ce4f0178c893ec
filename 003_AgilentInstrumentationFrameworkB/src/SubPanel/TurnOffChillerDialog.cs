/*
 * Counts down once per second from the configured chiller timeout. The chiller is turned off when
 * the time runs out, when the instrument door opens, or when a module exception arrives from the
 * chiller. All three paths go through TurnOffChillerAndCloseDialog, which stops the timer, turns
 * the chiller off, logs the reason and closes with DialogResult.Ignore. OnLoad finds the timer
 * text and subscribes to exception events, OnDataFromPreviousForm starts the countdown, and
 * OnDispose stops the timer and removes the subscription.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Common.Compact.IO;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Event;

namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    // Turn off chiller when user status is idle
    class TurnOffChillerDialog : AppBase
    {
        #region Constructor

        #endregion Constructor

        #region Constants
        /// <summary>
        /// Seconds used when the configured timeout is 0; 7200 is shown as 02:00:00.
        /// </summary>
        private const int DEFAULT_CHILLER_TIMEOUT = 7200; // 120 minutes
        #endregion Constants

        #region Class Members

        /// <summary>
        /// Seconds left; set in OnDataFromPreviousForm and lowered by one on each tick.
        /// </summary>
        private int m_timeRemaining = 0;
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
            // A setting of 0 falls back to the default. A negative setting is kept as it is, and
            // the first tick then finds nothing left and turns the chiller off.
            m_timeRemaining = CoreIntergration.Instance.ControlSettings.ChillerOnTimeout;
            if (m_timeRemaining == 0)
                m_timeRemaining = DEFAULT_CHILLER_TIMEOUT;

            DebugLogger.Instance.AddDebug(String.Format("TunrOffChiller: Start to countdown :{0}", m_timeRemaining));

            // Shows the starting value at once, so the display is right before the first tick one
            // second later; m_timerMessage must already have been set by OnLoad.
            SetTimerDisplay();

            m_timer = new Timer();
            m_timer.Interval = 1000;
            m_timer.Tick += new EventHandler(Timer_Tick);
            m_timer.Enabled = true;

            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnLoad()
        {
            // SetTimerDisplay needs this layer. The ModuleExceptionReceived subscription added
            // next is removed again in OnDispose.
            m_timerMessage = (UILayer)colControls["TimerText"];

            // Add subscription to ModuleExceptionReceived event
            CEventBroker.getInstance().AddSubscription<CANDataReceivedEventArgs>("ModuleExceptionReceived", this, this.OnExceptionReceived, new UserInterface());

            base.OnLoad();
        }

        public override void OnDispose()
        {
            try
            {
                // The timer only exists once OnDataFromPreviousForm has run, so it is checked for
                // null. Its Tick handler is detached before disposal and the field is cleared.
                if (m_timer != null)
                {
                    m_timer.Enabled = false;
                    m_timer.Tick -= new EventHandler(Timer_Tick);
                    m_timer.Dispose();
                    m_timer = null;
                }

                CEventBroker.getInstance().RemoveSubscription<CANDataReceivedEventArgs>("ModuleExceptionReceived", this, this.OnExceptionReceived);
            }
            catch (Exception ex)
            {
                // Cleanup failures are only reported, so base.OnDispose still runs.
                HandleException.Process(string.Format("TurnOffChillerDialog.OnDispose: {0}", ex.Message));
            }

            base.OnDispose();
        }

        #endregion AppBase Override methods


        #region UIEvent Handlers

        private void TurnOffChillerAndCloseDialog(string message)
        {
            // The timer is stopped first so that no further ticks count down once the chiller has
            // been turned off.
            m_timer.Enabled = false;
            CoreIntergration.Instance.TurnOffChiller();

            if (!String.IsNullOrEmpty(message))
                DebugLogger.Instance.AddDebug(String.Format("Chiller is turned off due to {0}", message));

            // DialogResult.Ignore is the result the caller sees for every turn-off reason.
            this.CloseDialog(DialogResult.Ignore);
        }

        private void SetTimerDisplay()
        {
            // Example: 3725 seconds becomes 1 hour, 2 minutes and 5 seconds, and is shown as
            // 01:02:05.
            TimeSpan timeSpan = new TimeSpan(0, 0, m_timeRemaining);
            m_timerMessage.MainText = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }


        [EventSubscription("Instrument.InstrumentDoorStatusChanged", typeof(UserInterface))]
        public void InstrumentDoor_Opened(object sender, EventArgs e)
        {
            if (e == null)
            {
                DebugLogger.Instance.AddDebug("TurnOffChillerDialog.InsrumentDoor_Opened: e is null");
                return;
            }

            InstrumentDoorStatusChangedEvent instrumentDoorStatusChanged = (InstrumentDoorStatusChangedEvent)e;
            // Only an opening door turns the chiller off; a door-closed event is ignored.
            if (instrumentDoorStatusChanged.DoorIsOpened)
                TurnOffChillerAndCloseDialog("instrument door is opened.");
        }

        /// <summary>
        /// Event handler to respond to the ModuleException message.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("ModuleExceptionReceived", typeof(Publisher))]
        private void OnExceptionReceived(object sender, CANDataReceivedEventArgs e)
        {
            if (e == null)
            {
                DebugLogger.Instance.AddDebug("TurnOffChillerDialog.OnExceptionReceived: e is null");
                return;
            }

            if (e.Data == null)
            {
                DebugLogger.Instance.AddDebug("TurnOffChillerDialog.OnExceptionReceived: e.Data is null");
                return;
            }

            // The CAN source address is mapped to a module name, and exceptions from any module
            // other than CHILLER_1 are ignored.
            string moduleName = ModuleName.ModuleDictionary[e.Data.SourceAddress];

            if (moduleName != "CHILLER_1")
                return;

            TurnOffChillerAndCloseDialog("error occurred in Chiller");
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Worked case: with 1 second left, the tick lowers it to 0 and shows 00:00:00, and
                // the second check then turns the chiller off within the same tick.
                if (m_timeRemaining > 0)
                {
                    m_timeRemaining--;
                    SetTimerDisplay();
                }

                if (m_timeRemaining <= 0)
                {
                    m_timer.Enabled = false;

                    TurnOffChillerAndCloseDialog("timeout");
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("TurnOffChillerDialog.Timer_Tick: {0}", ex.Message));
            }
        }

        #endregion
    }
}
