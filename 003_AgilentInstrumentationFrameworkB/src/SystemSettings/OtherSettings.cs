/*
 * Shows two system options as check boxes and saves each one as soon as its box changes. OnLoad
 * finds both check boxes in the control collection and sets them from the current auto-teach and
 * control settings. Each StateChanged handler copies the box state into its settings object only
 * when it differs from the stored value, then saves that settings object; the PCR runtime change
 * is also logged. The close button returns to the SystemSettings form.
 */
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UICheckBox;
using System;

namespace Agilent.Instrumentation.Framework.Bluejay.SystemSettings
{
    /// <summary>
    /// Class OtherSettings.
    /// </summary>
    /// <seealso cref="Agilent.Instrumentation.Framework.Core.App.AppBase" />
    internal class OtherSettings : AppBase
    {
        #region Member Variables
        /// <summary>
        /// Control keys used to look up the two check boxes in colControls; they must match the
        /// control names in the event subscription strings below.
        /// </summary>
        private const string ISAUTOVERIFYONIHC_CHECKBOX = "chkBoxAutoVerifyIHC";
        private UICheckBox m_verIHCChkBox = null;
        /// <summary>
        /// Checkbox check if to enable pcr runtime information
        /// </summary>
        private const string ENABLEPCRRUNTIME_CHECKBOX = "checkboxEnablePCRRuntime";
        /// <summary>
        /// Both check box references are set in OnLoad and stay null until then. The StateChanged
        /// handlers dereference them, so any failure inside those handlers is reported through
        /// HandleException.
        /// </summary>
        private UICheckBox m_checkboxEnablePCRRuntime;
        #endregion

        #region Properties
        #endregion

        #region Construction and Finalization
        /// <summary>
        /// Called when [load].
        /// </summary>
        public override void OnLoad()
        {
            // If a lookup, cast or settings read fails, the catch still closes the progress
            // dialog, but base.OnLoad is not called.
            try
            {
                this.m_verIHCChkBox = (UICheckBox)this.colControls[ISAUTOVERIFYONIHC_CHECKBOX];
                this.m_checkboxEnablePCRRuntime = (UICheckBox)this.colControls[ENABLEPCRRUNTIME_CHECKBOX];

                // Each box starts from the stored value. If setting UIChecked raises StateChanged,
                // the handlers find the values equal and save nothing.
                this.m_verIHCChkBox.UIChecked = CoreIntergration.Instance.AutoTeachSettings.RunAutoVerifyOnIHC;
                this.m_checkboxEnablePCRRuntime.UIChecked = CoreIntergration.Instance.ControlSettings.IsEnablePCRRuntime;

                StaticControl.Instance.CloseProgressDialog();
                base.OnLoad();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("Error OtherSettings.cs - OnLoad: {0}", ex.Message));
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        /// <summary>
        /// Called when [dispose].
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
        }
        #endregion

        #region Private Methods

        #endregion

        #region Event Subscription
        /// <summary>
        /// Handles the Click event of the btnClose control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        [EventSubscription("OtherSettings.btnClose.Click", typeof(UserInterface))]
        public void Close_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Any exception while loading the parent form is handled by HandleException, not
                // passed on.
                LoadForm("SystemSettings");
            }
            catch (Exception ex)
            {
                HandleException.Process("OtherSettings.btnClose.Click", ex);
            }
        }

        /// <summary>
        /// Handles the StateChanged event of the CheckBoxVerifyTeachPoint control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        [EventSubscription("OtherSettings.chkBoxAutoVerifyIHC.StateChanged", typeof(UserInterface))]
        public void CheckBoxVerifyTeachPoint_StateChanged(object sender, EventArgs e)
        {
            try
            {
                // Saving only on a real difference avoids rewriting the auto-teach settings when
                // the box already matches. Unlike the PCR option, this change is not logged.
                if (CoreIntergration.Instance.AutoTeachSettings.RunAutoVerifyOnIHC != this.m_verIHCChkBox.UIChecked)
                {
                    CoreIntergration.Instance.AutoTeachSettings.RunAutoVerifyOnIHC = this.m_verIHCChkBox.UIChecked;
                    CoreIntergration.Instance.AutoTeachSettings.Serialize();
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("Error on OtherSettings.chkBoxAutoVerifyIHC.StateChanged: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Checkbox state change event for enabling pcr runtime information
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("OtherSettings.checkboxEnablePCRRuntime.StateChanged", typeof(UserInterface))]
        public void CheckboxEnablePCRRuntime_StateChanged(object sender, EventArgs e)
        {
            try
            {
                // On a real change, the new value is stored, the control settings are saved, and
                // an event records the new state as "True" or "False" under the current user.
                if (CoreIntergration.Instance.ControlSettings.IsEnablePCRRuntime != this.m_checkboxEnablePCRRuntime.UIChecked)
                {
                    CoreIntergration.Instance.ControlSettings.IsEnablePCRRuntime = this.m_checkboxEnablePCRRuntime.UIChecked;
                    CoreIntergration.Instance.ControlSettings.SaveControlSettings();
                    EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "Other Settings", "Enable PCR Runtime Info Logging", this.m_checkboxEnablePCRRuntime.UIChecked.ToString());
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("Error on OtherSettings.checkboxEnablePCRRuntime.StateChanged: {0}", ex.Message));
            }
        }
        #endregion
    }
}
