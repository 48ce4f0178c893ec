/*
 * A connectivity settings screen that works as a menu leading to other settings forms. When the
 * screen is shown, it hides the protocol alert button on BR devices, runs the base form handling
 * and then closes the progress dialog. Each button handler is bound to an event topic string and
 * loads one named form through the base class. Any exception goes to HandleException.Process under
 * that same topic string, so a failure is reported against the button that raised it.
 */
using System;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    internal class ConnectivitySettings : Core.App.AppBase
    {
        /// <summary>
        /// The button's visibility is set before the base handling runs, so the control state is
        /// already in place when that handling happens.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            ((UI.UIButton.UIButton)base.colControls["ProtocolAlertSettings"]).UIVisible = CoreIntergration.Instance.InstrumentDeviceType == CoreIntergration.SupportedDeviceType.BR ? false : true;
            base.OnDataFromPreviousForm(objParams);

            StaticControl.Instance.CloseProgressDialog();
        }

        /// <summary>
        /// This topic string must match the one the close button raises, and closing loads the
        /// "Settings" form instead of exiting.
        /// </summary>
        [EventSubscription("ConnectivitySettings.btnClose.Click", typeof(Handlers.UserInterface))]
        public void CloseSystemSettings_OnClick(object sender, EventArgs e)
        {
            try
            {
                base.LoadForm("Settings");
            }
            catch (Exception exc)
            {
                HandleException.Process("ConnectivitySettings.btnClose.Click", exc);
            }
        }

        [EventSubscription("ConnectivitySettings.EmailAlertSettings.Click", typeof(Handlers.UserInterface))]
        public void EmailAlertSettings_OnClick(object sender, EventArgs e)
        {
            try
            {
                base.LoadForm("EmailAlertSettings");
            }
            catch (Exception exc)
            {
                HandleException.Process("ConnectivitySettings.EmailAlertSettings.Click", exc);
            }
        }

        [EventSubscription("ConnectivitySettings.ProtocolAlertSettings.Click", typeof(Handlers.UserInterface))]
        public void ProtocolAlertSettings_OnClick(object sender, EventArgs e)
        {
            try
            {
                base.LoadForm("ProtocolAlertSettings");
            }
            catch (Exception exc)
            {
                HandleException.Process("ConnectivitySettings.ProtocolAlertSettings.Click", exc);
            }
        }
    }
}
