/*
 * Lets the user view and change the chiller temperature setpoint held in CoreIntergration's
 * control settings. Entering the page shows the stored value, turns the chiller off, and enables
 * the text box only for users with ChangeChillerSetting permission. When the box loses focus, the
 * entry is checked against the range 4 to 12. A value in range is saved and written to the event
 * log with its old and new values; otherwise an error label is shown.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.SystemSettings
{
    #region Imports
    using System;
    using Agilent.Instrumentation.Framework.Core;
    using Agilent.Instrumentation.Framework.Core.App;
    using Agilent.Instrumentation.Framework.EventBroker;
    using Agilent.Instrumentation.Framework.EventBroker.Handlers;
    using Agilent.Instrumentation.Framework.UI.UIButton;
    using Agilent.Instrumentation.Framework.UI.UILabel;
    using Agilent.Instrumentation.Framework.UI.UITextBox;
    using System.Windows.Forms;
    using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
    using Agilent.Instrumentation.Framework.Bluejay.Model;
    #endregion

    internal class ChillerSetting : AppBase
    {
        #region processor

        #region data transfer
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            m_chillerTextBox = base.colControls["ChillerTemperatureTextBox"] as UITextBox;
            m_chillerTextBox.MainText = Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.CoreIntergration.Instance.ControlSettings.ChillerTemperature.ToString();
            // Toggle the chiller off when entering this page.
            Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.CoreIntergration.Instance.TurnOffChiller();
            m_chillerTextBox.UIEnabled = Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.UserManagement.Instance.GetPermission(UserPermission.ChangeChillerSetting);
            // Close the progress dialog.
            Bar.StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }
        #endregion

        #region event handler
        [EventSubscription("ChillerSetting.CloseButton.Click", typeof(UserInterface))]
        public void CloseButton_OnClick(object sender, EventArgs e)
        {
            base.LoadForm("SystemSettings");
        }

        UITextBox m_chillerTextBox = null;


        [EventSubscription("ChillerSetting.ChillerTemperatureTextBox.UITextLostFocus", typeof(UserInterface))]
        public void ChillerTemperatureTextBox_LostFocus(object sender, EventArgs e)
        {
            try
            {
                // Check empty box.
                if (0 == m_chillerTextBox.MainText.Length)
                {	// Reset value and UI.
                    // An empty box shows the error label and leaves the stored setting unchanged.
                    base.colControls["ErrorLabel"].UIVisible = true;
                    return;
                }

                // Convert.ToSingle parses with the current culture. Text that is not a number
                // throws FormatException, which is logged below while the error label keeps its
                // previous state.
                float newValue = Convert.ToSingle(m_chillerTextBox.MainText);
                const float MAX_CHILLER_TEMP = 12, MIN_CHILLER_TEMP = 4;
                // Both limits are inclusive, so 4 and 12 are saved while 12.5 shows the error
                // label.
                if (newValue >= MIN_CHILLER_TEMP && newValue <= MAX_CHILLER_TEMP)
                {
                    base.colControls["ErrorLabel"].UIVisible = false;
                    float oldValue = CoreIntergration.Instance.ControlSettings.ChillerTemperature;
                    Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.CoreIntergration.Instance.ControlSettings.ChillerTemperature = newValue;
                    // The value is saved before logging, so the log entry is written only if the
                    // save call returns without throwing.
                    Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.CoreIntergration.Instance.ControlSettings.SaveControlSettings();

                    // Log change chiller settingl.
                    string parameter = string.Format("Old value: {0}. New value: {1}", oldValue, newValue);
                    // With 8 stored and 10 entered, the logged text is Old value: 8. New value:
                    // 10.
                    Agilent.Instrumentation.Framework.Core.Logger.EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "1500", "Change Chiller Setting", parameter);
                }
                else
                    base.colControls["ErrorLabel"].UIVisible = true;
            }
            catch (Exception ex)
            {
                // Any exception in parsing, saving or logging is written to the error log and is
                // not shown to the user.
                Agilent.Instrumentation.Framework.Core.Logger.ErrorLogger.Instance.AddError("Chiller Setting:", "ChillerTemperatureTextBox_LostFocus", ex.Message);
            }
        }

        #endregion

        #region private method

        #endregion

        #region override base method
        #endregion

        #region privacy variable

        #endregion

        #endregion
    }
}
