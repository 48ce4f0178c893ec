namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    using System;
    using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
    using Agilent.Instrumentation.Framework.Bluejay.Model;
    using Agilent.Instrumentation.Framework.Core.App;
    using Agilent.Instrumentation.Framework.Core.Exceptions;
    using Agilent.Instrumentation.Framework.Core.Logger;
    using Agilent.Instrumentation.Framework.EventBroker;
    using Agilent.Instrumentation.Framework.EventBroker.Handlers;
    using Agilent.Instrumentation.Framework.UI.UICheckBox;

    /// <summary>
    /// Shows the protocol alert setting, lets only users with the matching permission change it,
    /// and saves and logs each change.
    /// </summary>
    internal class ProtocolAlertSettings : AppBase
    {
        #region Fields
        /// <summary>
        /// Check box to enable protocol alert or not
        /// </summary>
        private UICheckBox m_enableUpdateCheckBox = null;
        #endregion

        #region Functions

        /// <summary>
        /// Initialize the form
        /// </summary>
        public override void OnLoad()
        {
            // The check box is cached at load so the later handlers can use it without another
            // lookup.
            this.m_enableUpdateCheckBox = (UICheckBox)this.colControls["EnableAlertCheckBox"];

            base.OnLoad();
        }

        /// <summary>
        /// Event triggered when ProtocolAlertSettings form is loaded
        /// </summary>
        /// <param name="objParams">The objects passed from background process</param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // Users without the permission see the current value but cannot change it.
            this.m_enableUpdateCheckBox.UIEnabled = UserManagement.Instance.GetPermission(UserPermission.ChangeNPlAlertSetting);
            // Setting the check box may raise StateChanged; the handler ignores it because the
            // value already equals the saved setting.
            this.m_enableUpdateCheckBox.UIChecked = CoreIntergration.Instance.ControlSettings.EnableProtocolAlert;

            Bar.StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// Event triggered when Close button is clicked
        /// </summary>
        /// <param name="sender">Sender of the command</param>
        /// <param name="e">The event argument</param>
        [EventSubscription("ProtocolAlertSettings.btnClose.Click", typeof(UserInterface))]
        public void Close_OnClick(object sender, EventArgs e)
        {
            try
            {
                this.LoadForm("ConnectivitySettings");
            }
            catch (Exception ex)
            {
                HandleException.Process("ProtocolAlertSettings.btnClose.Click", ex);
            }
        }

        /// <summary>
        /// Event triggered when check/uncheck the Protocol enable alert check box
        /// </summary>
        /// <param name="sender">Sender of the command</param>
        /// <param name="e">The event argument</param>
        [EventSubscription("ProtocolAlertSettings.EnableAlertCheckBox.StateChanged", typeof(UserInterface))]
        public void ProtocolAlert_StateChanged(object sender, EventArgs e)
        {
            try
            {
                bool toEnableAlert = this.m_enableUpdateCheckBox.UIChecked;
                // Changes are saved and logged only when the value differs from the stored one, so
                // duplicate or programmatic events add no log entries.
                if (toEnableAlert != CoreIntergration.Instance.ControlSettings.EnableProtocolAlert)
                {
                    // The old value is read before the assignment below, so the log shows the
                    // value that was replaced.
                    string strLogDetail = string.Format("Protocol alert setting changed. Old: {0}, New: {1}", CoreIntergration.Instance.ControlSettings.EnableProtocolAlert == true ? "true" : "false", toEnableAlert == true ? "true" : "false");

                    CoreIntergration.Instance.ControlSettings.EnableProtocolAlert = toEnableAlert;
                    // The entry is logged before the save, so a failed save still leaves a log
                    // entry while the in-memory setting has already changed.
                    EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "65001", strLogDetail, string.Empty);
                    CoreIntergration.Instance.ControlSettings.SaveControlSettings();
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("ProtocolAlertSettings.ProtocolAlert_StateChanged", ex);
            }
        }
        #endregion
    }
}
