/*
 * Lets the user choose which part of the protocol the instrument runs: the complete protocol, only
 * the pre-PCR steps or only the post-PCR steps. The choice is shown with three rectangle radio
 * buttons and saved in CoreIntergration's ControlSettings. On entry the page reflects the stored
 * mode and enables the buttons only for users with the ChangeProtocolRunOption permission. When a
 * button becomes checked, UpdateRunMode records the new mode, updates the note label and saves it.
 * SaveRunSetting then logs the old and new values as an event. OnLoad must run before the other
 * methods, because they all use the button fields it fills.
 */
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.ProtocolServices;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton;
using System;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;


namespace Agilent.Instrumentation.Framework.Bluejay.SystemSettings
{
    internal class ProtocolRunSetting : AppBase
    {
        //declare local variable for radiobutton            
        UIRectangleRadioButton m_radioButtonComplete = null;
        UIRectangleRadioButton m_radioButtonPrePCR = null;
        UIRectangleRadioButton m_radioButtonPostPCR = null;
        /// <summary>
        /// Mode shown on the page; the StateChanged handlers compare against it to ignore buttons
        /// that already match.
        /// </summary>
        private RunMode m_currentSelectedMode;

        public override void OnLoad()
        {
            //link the control variables to controls based on control name/Id specified in the Apps Repository xml file  
            m_radioButtonComplete = (UIRectangleRadioButton)colControls["CompleteRunRectRadioBtn"];
            m_radioButtonPrePCR = (UIRectangleRadioButton)colControls["PrePCRRectRadioBtn"];
            m_radioButtonPostPCR = (UIRectangleRadioButton)colControls["PostPCRRectRadioBtn"];

            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // isInitialUpdate is true so the other two buttons are cleared; since the mode equals
            // the stored setting, nothing is saved.
            UpdateRunMode(CoreIntergration.Instance.ControlSettings.ProtocolRunMode, true);
            SetButtonEnableBasedOnUserAccessLevel();
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// set the button enable/disable based on user access level
        /// </summary>
        private void SetButtonEnableBasedOnUserAccessLevel()
        {
            // One permission check drives all three buttons: all are enabled or all disabled.
            bool hasPermission = UserManagement.Instance.GetPermission(UserPermission.ChangeProtocolRunOption);

            m_radioButtonComplete.UIEnabled = hasPermission;
            m_radioButtonPrePCR.UIEnabled = hasPermission;
            m_radioButtonPostPCR.UIEnabled = hasPermission;
        }

        /// <summary>
        /// Update the info for all UI components based on given run mode
        /// </summary>
        /// <param name="runMode">runMode used to update UI</param>
        /// <param name="isInitialUpdate">is initial update</param>
        private void UpdateRunMode(RunMode runMode, bool isInitialUpdate)
        {
            // The mode is stored before any UIChecked change, so if setting UIChecked raises
            // StateChanged, the handler finds the mode already current and returns without calling
            // back in here.
            m_currentSelectedMode = runMode;
            switch (runMode)
            {
                case RunMode.Pre_PCROnly:
                    // Only the initial update unchecks the other two buttons; calls from the
                    // handlers set just the chosen one.
                    if (isInitialUpdate)
                    {
                        m_radioButtonComplete.UIChecked = false;
                        m_radioButtonPostPCR.UIChecked = false;
                    }
                    m_radioButtonPrePCR.UIChecked = true;
                    colControls["DescLabel"].MainText =
                        "Note: The instrument run the Pre-PCR steps at an instrument";
                    break;
                case RunMode.Post_PCROnly:
                    if (isInitialUpdate)
                    {
                        m_radioButtonPrePCR.UIChecked = false;
                        m_radioButtonComplete.UIChecked = false;
                    }
                    m_radioButtonPostPCR.UIChecked = true;
                    colControls["DescLabel"].MainText =
                        "Note: The instrument run the Post-PCR steps at an instrument";
                    break;
                case RunMode.Complete:
                    if (isInitialUpdate)
                    {
                        m_radioButtonPrePCR.UIChecked = false;
                        m_radioButtonPostPCR.UIChecked = false;
                    }
                    m_radioButtonComplete.UIChecked = true;
                    colControls["DescLabel"].MainText =
                        "Note: The instrument run the complete protocol steps at an instrument";
                    break;
            }

            // Saves only when the shown mode differs from the stored one, e.g. stored Complete and
            // the user checks Pre-PCR; the initial update never saves.
            if (!m_currentSelectedMode.Equals(CoreIntergration.Instance.ControlSettings.ProtocolRunMode))
                SaveRunSetting();
        }

        /// <summary>
        /// Save the run mode 
        /// </summary>
        private void SaveRunSetting()
        {
            try
            {
                // The message is built before the assignment so that "Old value" still shows the
                // previous mode.
                string eventMsg =
                    string.Format("Old value: {0}, New value: {1}",
                                  CoreIntergration.Instance.ControlSettings.ProtocolRunMode.ToString(),
                                  m_currentSelectedMode.ToString());

                // The in-memory setting changes before SaveControlSettings runs, so if saving
                // throws, the new mode stays in memory and no event is logged.
                CoreIntergration.Instance.ControlSettings.ProtocolRunMode = m_currentSelectedMode;
                CoreIntergration.Instance.ControlSettings.SaveControlSettings();

                //write the action to event log
                EventLogger.Instance.AddEvent(CoreIntergration.Instance.User,
                                              "1500",
                                              "Change protocol run option",
                                              eventMsg);
            }
            catch (Exception e)
            {
                // Failures are reported through HandleException, not thrown back into
                // UpdateRunMode.
                HandleException.Process("ProtocolRunSetting.SaveRunSetting", e);
            }
        }


        #region Control event handlers

        /// <summary>
        /// Back to System Settings page
        /// </summary>
        [EventSubscription("ProtocolRunSetting.CloseButton.Click",
            typeof(UserInterface))]
        public void CloseButton_OnClick(object sender, EventArgs e)
        {
            LoadForm("SystemSettings",false);
        }

        /// <summary>
        /// Handlers for the state changes of the radio button
        /// </summary>
        [EventSubscription("ProtocolRunSetting.CompleteRunRectRadioBtn.StateChanged",
            typeof(UserInterface))]
        public void CompleteRunRadioButton_StateChanged(object sender, EventArgs e)
        {
            // Only a change to checked is acted on, and only when it differs from the mode already
            // shown.
            if (m_radioButtonComplete.UIChecked)              
            {
                if (m_currentSelectedMode != RunMode.Complete)
                {
                    // the state changed is only from false to true
                    // as a result, there's no need to track other
                    // situation
                    UpdateRunMode(RunMode.Complete, false);
                }
            }
        }

        [EventSubscription("ProtocolRunSetting.PrePCRRectRadioBtn.StateChanged",
            typeof(UserInterface))]
        public void PrePCRRadioButton_StateChanged(object sender, EventArgs e)
        {
            // Same pattern as the complete-run handler, for the pre-PCR button.
            if (m_radioButtonPrePCR.UIChecked)
            {
                if (m_currentSelectedMode != RunMode.Pre_PCROnly)
                {
                    UpdateRunMode(RunMode.Pre_PCROnly, false);
                }
            }
        }

        [EventSubscription("ProtocolRunSetting.PostPCRRectRadioBtn.StateChanged",
            typeof(UserInterface))]
        public void PostPCRRectRadioBtn_StateChanged(object sender, EventArgs e)
        {
            // Same pattern for the post-PCR button.
            if (m_radioButtonPostPCR.UIChecked)
            {
                if (m_currentSelectedMode != RunMode.Post_PCROnly)
                {
                    UpdateRunMode(RunMode.Post_PCROnly, false);
                }
            }
        }
        #endregion
    }
}
