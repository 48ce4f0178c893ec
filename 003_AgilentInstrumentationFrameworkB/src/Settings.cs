/*
 * Settings menu page: each click closes the "PopupPanel" fly-out and opens another form by name
 * through LoadForm. Every handler is bound by an EventSubscription topic of the form
 * "Settings.<control>.Click" with the UserInterface handler type. Four handlers (Protocol Update,
 * Self Diagnostic, Auto Teaching and Hardware Usage) first check
 * StaticControl.Instance.ExperimentTabState and refuse to navigate while it is anything but
 * Invisible. User Management, System Settings and Export skip that check. Every handler catches
 * its own exceptions and passes the message, prefixed with the file and a method name, to
 * HandleException.Process.
 */
using System;
using System.Diagnostics;
using System.Timers;
using System.Security.Cryptography;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.Control;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Common.Compact.Logging;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    /// <summary>
    /// Defines methods for the Settings app.
    /// </summary>
    class Settings : AppBase
    {
        #region Variables

        #endregion Variables

        #region Properties

        #endregion Properties

        #region Constructors

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Event handler when user control is loaded.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // The Hardware Usage button is shown or hidden from the current user's
            // HardwareUsageTracking permission each time this runs; HardwareUsage_OnClick does not
            // check the permission again.
            base.colControls["btnHardwareUsage"].UIVisible = UserManagement.Instance.GetPermission(UserPermission.HardwareUsageTracking);

            // The progress dialog is closed once the button visibility has been set, before base
            // handling runs.
            StaticControl.Instance.CloseProgressDialog();

            // The incoming parameters are passed on to the base class unchanged.
            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// Event handler when the User Management Menu is Clicked.
        /// </summary>
        [EventSubscription("Settings.UserManagement.Click", typeof(UserInterface))]
        public void UserManagement_OnClick(Object sender, EventArgs e)
        {
            // The fly-out is closed before the permission check, so it closes on both branches.
            try
            { 
                //Close menu fly-out
                SlideContainer("PopupPanel", false);
                // Users with ViewUserList get the user list, always starting at page 1; everyone
                // else goes straight to editing their own account.
                if (UserManagement.Instance.GetPermission(UserPermission.ViewUserList))
                {
                    // 'User management page (Supervisor) load from page 1 always 
                    UserManagement.Instance.CurrentPage = 1;
                    
                    // The second argument is false here and in the AddEditUser call, unlike the
                    // other handlers, which call LoadForm with the form name alone.
                    LoadForm("UserManagementPage", false);
                }
                else // 'for operator Account, go into edit page to change own password
                {                   
                    // The parameter array gives the mode "Edit" first and the current user's
                    // Username second, so the edit page opens on the signed-in account.
                    LoadForm("AddEditUser", false, new string[] { "Edit", UserManagement.Instance.CurrentUser.Username });
                }
            }
            catch (Exception ex)
            {
                // The exception is logged rather than rethrown, so a failed navigation leaves the
                // user on this page.
                HandleException.Process("Settings.cs - UserManagement_OnClick() : " + ex.Message);
            }
        }

        /// <summary>
        /// Event handler when the System Settings Menu is Clicked.
        /// </summary>
        [EventSubscription("Settings.SystemSettings.Click", typeof(UserInterface))]
        public void SystemSettings_OnClick(Object sender, EventArgs e)
        {
            // System Settings has no open-tab check and loads whatever the experiment tab state
            // is.
            try
            {
                //Close menu fly-out
                SlideContainer("PopupPanel", false);
                LoadForm("SystemSettings");
            }
            catch (Exception ex)
            {
                HandleException.Process("Settings.cs - SystemSettings_OnClick() : " + ex.Message);
            }
        }

        /// <summary>
        /// Event handler when the Protocol Update Menu is Clicked.
        /// </summary>
        [EventSubscription("Settings.ProtocolUpdate.Click", typeof(UserInterface))]
        public void ProtocolUpdate_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // Any tab state other than Invisible blocks navigation; because SlideContainer is
                // only reached after this check, the fly-out stays open when the message is shown.
                if (StaticControl.Instance.ExperimentTabState != TabState.Invisible)
                {
                    ShowMessageBox("A tab is currently open. Close the tab and try again.", MessageBoxCaption.Information,
                        MessageBoxIcon.Error, ButtonType.OK, true, true);

                    // ComponentLock is cleared before returning without loading a form.
                    base.ComponentLock = false;
                    return;
                }

                //Close menu fly-out
                SlideContainer("PopupPanel", false);
                // Reached only when no experiment tab is visible.
                LoadForm("Protocols");
            }
            catch (Exception ex)
            {
                HandleException.Process("Settings.cs - ProtocolUpdate_OnClick() : " + ex.Message);
            }
        }

        /// <summary>
        /// Event handler when the Self Diagnostic Menu is Clicked.
        /// </summary>
        [EventSubscription("Settings.btnDiagnostic.Click", typeof(UserInterface))]
        public void SelfDiagnostic_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // Same open-tab check as Protocol Update.
                if (StaticControl.Instance.ExperimentTabState != TabState.Invisible)
                {
                    ShowMessageBox("A tab is currently open. Close the tab and try again.", MessageBoxCaption.Information,
                        MessageBoxIcon.Error, ButtonType.OK, true, true);

                    // ComponentLock is cleared on this early-return path as well.
                    base.ComponentLock = false;
                    return;
                }

                //Close menu fly-out
                SlideContainer("PopupPanel", false);

                LoadForm("DiagnosticForm");
            }
            catch (Exception ex)
            {
                // The logged prefix reads btnDiagnostic_OnClick rather than this method's name, so
                // a log search has to use that text.
                HandleException.Process("Settings.cs - btnDiagnostic_OnClick() : " + ex.Message);
            }
        }

        /// <summary>
        /// Event handler when the Auto Teaching Menu is Clicked.
        /// </summary>
        [EventSubscription("Settings.btnAutoTeaching.Click", typeof(UserInterface))]
        public void AutoTeaching_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // Same open-tab check as Protocol Update.
                if (StaticControl.Instance.ExperimentTabState != TabState.Invisible)
                {
                    ShowMessageBox("A tab is currently open. Close the tab and try again.", MessageBoxCaption.Information,
                        MessageBoxIcon.Error, ButtonType.OK, true, true);

                    // ComponentLock is cleared before leaving without navigation.
                    base.ComponentLock = false;
                    return;
                }

                //Close menu fly-out
                SlideContainer("PopupPanel", false);

                LoadForm("AutoTeaching");
            }
            catch (Exception ex)
            {
                HandleException.Process("Settings.cs - AutoTeaching_OnClick() : " + ex.Message);
            }
        }

        /// <summary>
        /// Event handler when the Hardware Tracking Menu is Clicked.
        /// </summary>
        [EventSubscription("Settings.btnHardwareUsage.Click", typeof(UserInterface))]
        public void HardwareUsage_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // Same open-tab check; visibility of the button is the only permission gate for
                // this page.
                if (StaticControl.Instance.ExperimentTabState != TabState.Invisible)
                {
                    ShowMessageBox("A tab is currently open. Close the tab and try again.", MessageBoxCaption.Information,
                        MessageBoxIcon.Error, ButtonType.OK, true, true);

                    // ComponentLock is cleared before leaving without navigation.
                    base.ComponentLock = false;
                    return;
                }

                //Close menu fly-out
                SlideContainer("PopupPanel", false);

                LoadForm("HardwareUsageTracking");
            }
            catch (Exception ex)
            {
                // Builds the same prefix-plus-message text with String.Format instead of
                // concatenation.
                HandleException.Process(String.Format("Settings.cs - HardwareUsage_OnClick() : {0}", ex.Message));
            }
        }
        #endregion Methods

        /// <summary>
        /// Event handler when the Export Service Button is Clicked.
        /// </summary>
        [EventSubscription("Settings.btnExport.Click", typeof(UserInterface))]
        public void Export_OnClick(Object sender, EventArgs e)
        {
            // Export has no open-tab check and sits outside the Methods region, but is bound the
            // same way as the other handlers.
            try
            {
                //Close menu fly-out
                SlideContainer("PopupPanel", false);  
                
                // Opens the export file browser whenever the button is clicked.
                LoadForm("ExportFileExplorer"); 
            }
            catch (Exception ex)
            {
                // The exception is logged rather than rethrown, so the fly-out may already be
                // closed when loading fails.
                HandleException.Process("Settings.cs - Export_OnClick() : " + ex.Message);
            }
        }

        #region Events
        #endregion Events

        #region Asynch Service Methods

        #endregion Asynch Methods
    }
}
