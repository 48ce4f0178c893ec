/*
 * Drives the popup bar, whose two option buttons mean different things depending on the shared
 * StaticControl.Instance.popupType. OnLoad hands the bar's buttons and title to StaticControl so
 * that other code can label them for the current popup. OnContainerEndSlide keeps StaticControl's
 * Popped flag and popup type in step with the slide. Each button click switches on popupType to
 * close the bar and then either log out, open the error dialog, or load the LAN, login or
 * diagnostic form.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    using System;
    using System.Windows.Forms;
    using Agilent.Instrumentation.Framework.Core;
    using Agilent.Instrumentation.Framework.Core.App;
    using Agilent.Instrumentation.Framework.Bluejay.Bar;
    using Agilent.Instrumentation.Framework.EventBroker;
    using Agilent.Instrumentation.Framework.EventBroker.Handlers;
    using Agilent.Instrumentation.Framework.UI.UIButton;
    using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
    using Agilent.Instrumentation.Framework.UI.UITextBox;
    using Agilent.Instrumentation.Framework.UI.UILayer;
    
    class PopUpBar:AppBase
    {

        public override void OnContainerEndSlide(bool show)
        {
            // Popped is set through BeginInvoke after pending messages are pumped. The delegate is
            // queued, so it runs after this method returns rather than inline.
            Form.BeginInvoke(new Action(() =>
            {
                Application.DoEvents();
                StaticControl.Instance.Popped = show;
            }));
            
            base.OnContainerEndSlide(show);

            // On hide, popupTypeHide keeps the closing popup's type only when focus moves to
            // BottomPanel, and any other next container clears it to None. popupType is reset in
            // both cases.
            if (!show)
            {
                if (Core.CoreForm.CoreForm.NextFocusedContainer == "BottomPanel")
                {
                    // retain previous work
                    StaticControl.Instance.popupTypeHide = StaticControl.Instance.popupType;
                }
                else
                {
                    // dispose all
                    StaticControl.Instance.popupTypeHide = PopupType.None;
                }

                StaticControl.Instance.popupType = PopupType.None;
            }

        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            base.OnDataFromPreviousForm(objParams);
        }

        public override void OnRecall_FromHistory(params object[] args)
        {
            base.OnRecall_FromHistory(args);
        }

        public override void OnLoad()
        {
            // Hands the option buttons and the title to the shared StaticControl, through which
            // other code sets them for each popup type.
            StaticControl.Instance.mOption1 = (UIButton)base.colControls["btnOption1"];
            StaticControl.Instance.mOption2 = (UIButton)base.colControls["btnOption2"];
            StaticControl.Instance.mTitle = (UILayer)base.colControls["PopupTitle"];
            base.OnLoad();
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        #region Handler
        [EventSubscription("PopUpBar.btnOption1.Click", typeof(UserInterface))]
        public void btnOption1_OnClick(object sender, EventArgs e)
        {
            // A popupType with no case here, such as None, makes the click do nothing.
            switch (Bar.StaticControl.Instance.popupType)
            {
                case PopupType.NetworkControl:
                    base.SlideContainer("PopupPanel", false);
                    StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);
                    break;
                case PopupType.UserSetting:
                    // Logout is refused while the instrument is Running, or while the experiment
                    // tab is Active or Inactive. Any other tab state allows it.
                    if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Running)
                    {	// Prevent user from logging out when the instrument is running.
                        base.ShowMessageBox("Instrument is running. Please logout when the run is finished.", MessageBoxCaption.Information);
                    }
                    else if (StaticControl.Instance.ExperimentTabState == TabState.Active || StaticControl.Instance.ExperimentTabState == TabState.Inactive)
                    {	// Prevent user from logging out when there is data in experiment page.
                        base.ShowMessageBox("There is a tab currently opened. Please close the tab before logout.", MessageBoxCaption.Information);
                    }
                    else
                    {	// Allow user to backout.
                        // Logout hides the user arrow and releases the component lock. It then
                        // closes the bar, refreshes the LAN icon and status bar, and shows the
                        // login panel.
                        CoreLibrary.UserManagement.Instance.Logout();
                        StaticControl.Instance.UserArrow.UIVisible = false;
                        base.ComponentLock = false;
                        // close the popup bar
                        base.SlideContainer("PopupPanel", false);
                        Bar.StaticControl.Instance.Popped = false;
                        Bar.StaticControl.Instance.UpdateLanIcon();
                        // disable the functions in the bottom panel
                        Bar.StaticControl.Instance.DisableStatusBar();
                        base.ShowContainer("LoginPanel", true);
                    }
                    break;
                case PopupType.ErrorList:
                    base.SlideContainer("PopupPanel", false);
                    // don't allow touching anything while the messagebox appear
                    base.ComponentLock = true;
                    // ComponentLock is held only around LoadDialog, so input elsewhere is blocked
                    // while the error dialog is open.
                    base.LoadDialog("ErrorDialogPage");
                    base.ComponentLock = false;
                  
                    break;
            }
        }

        [EventSubscription("PopUpBar.btnOption2.Click", typeof(UserInterface))]
        public void btnOption2_OnClick(object sender, EventArgs e)
        {
            switch (Bar.StaticControl.Instance.popupType)
            {
                case PopupType.NetworkControl:
                    // backout if the experiment tab is still active
                    if (Bar.StaticControl.Instance.ExperimentTabState == TabState.Active)
                    {
                        // An Active experiment tab is demoted to Inactive before the LAN settings
                        // form takes over the main panel.
                        Bar.StaticControl.Instance.ExperimentTabState = TabState.Inactive;
                    }

                    // close the popup bar
                    base.SlideContainer("PopupPanel", false);

                    // load the LAN Home page
                    base.LoadForm("LANSetting");
                    base.ShowContainer("MainPanel", true);
                    base.ShowContainer("RunDataCategoriesPanel", false);

                    StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);
                    break;
                case PopupType.UserSetting:
                    base.SlideContainer("PopupPanel", false);
                    base.LoadForm("Login");
                    base.ShowContainer("MainPanel", true);
                    // For UserSetting, option 2 opens the login form in the main panel without
                    // logging the current user out.
                    StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);
                    break;
                case PopupType.ErrorList:
                    base.SlideContainer("PopupPanel", false);
                    base.LoadForm("DiagnosticForm");
                    base.ShowContainer("MainPanel", true);
                    // dispose all setup progressindicator
                    StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);
                    break;
            }
        }
        #endregion

    }
}
