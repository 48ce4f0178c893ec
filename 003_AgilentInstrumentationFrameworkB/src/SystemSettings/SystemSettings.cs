/*
 * Acts as the system settings menu: each button handler loads another settings page by name
 * through LoadForm. The CAN test button is shown only when DebugMode's stress CAN mode is on. The
 * chiller and firmware pages are guarded: both refuse while an experiment tab is visible. The
 * chiller page also needs the instrument to be Ready, and the firmware page needs the
 * FirmwareUpdate permission. Each refusal shows a message box and sets ComponentLock to false,
 * while the branches that load a page do not. Exceptions in the handlers are passed to
 * HandleException instead of being thrown.
 */
using System;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core;

namespace Agilent.Instrumentation.Framework.Bluejay.SystemSettings
{
    internal class SystemSettings : AppBase
    {
        public override void OnLoad()
        {
            // The CAN test button's visibility follows the debug flag each time the page loads.
            if (!DebugMode.Instance.isStressCanMode)
                colControls["btnCanTest"].Visible = false;
            else
                colControls["btnCanTest"].Visible = true;

            base.OnLoad();            
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {          
            // Closes the progress dialog before base processing, as the other settings pages do on
            // entry.
            StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm(objParams);
        }
                

        #region Control event handlers

        /// <summary>
        /// Load Instrument Settings whenever btnInstrumentSettings is Click 
        /// </summary>
        [EventSubscription("SystemSettings.InstrumentSettings.Click",
                   typeof(UserInterface))]
        public void InstrumentSettings_OnClick(object sender, EventArgs e)
        {
            try
            {
                //close the popup panel and load the instrument settings (Popup Panel is loaded in OtherSettings)           
                SlideContainer("PopupPanel", false);
                // Loaded only after the popup panel has been slid closed on the line above.
                LoadForm("InstrumentSettings");
            }
            catch (Exception exception)
            {
                HandleException.Process("SystemSettingsInstrumentSettings_OnClick", exception);
            }
        }

        /// <summary>
        /// Load ChillerSetting whenever btnChillerSettings is Click and validate that there isnt a tab is currently open 
        /// </summary>
        [EventSubscription("SystemSettings.ChillerSettings.Click",
                   typeof(UserInterface))]
        public void ChillerSetting_OnClick(object sender, EventArgs e)
        {
            try
            {
                // The experiment tab check comes first, so with a tab open the user sees that
                // message even if the instrument is also not Ready.
                if (StaticControl.Instance.ExperimentTabState != TabState.Invisible)
                {
                    ShowMessageBox("A tab is currently open. Close the tab and try again.",
                                   MessageBoxCaption.Information,
                                   MessageBoxIcon.Error, ButtonType.Ok, true, true);
                    // Each refusal branch sets ComponentLock to false after the message.
                    ComponentLock = false;

                }
                else if (StaticControl.Instance.InstrumentStatus != InstrumentStatus.Ready)
                {
                    // Reached only when no tab is open and InstrumentStatus is anything other than
                    // Ready.
                    ShowMessageBox(
                        "Unable to change the chiller settings due to instrument error. Please try again at a later time.",
                        MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Ok, true, true);

                    ComponentLock = false;
                }
                else
                {
                    // Loaded only when no tab is open and the instrument is Ready.
                    LoadForm("ChillerSetting",false);
                }
            }
            catch (Exception exception)
            {
                HandleException.Process("SystemSettings.ChillerSetting_OnClick", exception);
            }
        }
        
        /// <summary>
        /// Load Time & Date Setting page when btnDateTimeSettings is Click
        /// </summary>
        [EventSubscription("SystemSettings.DateTimeSettings.Click",
                   typeof(UserInterface))]
        public void DateTimeSettings_OnClick(object sender, EventArgs e)
        {
            try
            {
                LoadForm("TimeDateSetting");
            }
            catch (Exception exception)
            {
                HandleException.Process("SystemSettings.DateTimeSettings_OnClick", exception);
            }
        }

        /// <summary>
        /// Load OtherSettings whenever btnOtherSettings is Click
        /// </summary>
        [EventSubscription("SystemSettings.OtherSettings.Click",
                   typeof(UserInterface))]
        public void OtherSettings_OnClick(object sender, EventArgs e)
        {
            try
            {
                LoadForm("OtherSettings");
            }
            catch (Exception exception)
            {
                HandleException.Process("SystemSettings.OtherSettings_OnClick", exception);
            }
        }

        /// <summary>
        /// Close System Settings
        /// </summary>
        [EventSubscription("SystemSettings.btnClose.Click",
                   typeof(UserInterface))]
        public void CloseSystemSettings_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Closing goes to the "Settings" page.
                LoadForm("Settings");
            }
            catch (Exception exception)
            {
                HandleException.Process("SystemSettings.CloseSystemSettings_OnClick", exception);
            }
        }

        /// <summary>
        /// Load Firmware Upgrade Page when btnFirmwareUpdate is Click and also validate the incomplete experiment via tab is open.
        /// </summary>
        [EventSubscription("SystemSettings.FirmwareUpdate.Click",
                   typeof(UserInterface))]
        public void FirmwareUpdate_OnClick(object sender, EventArgs e)
        {
            try
            {
                //To validate experiment via host computer is executing or incompleted.
                if (StaticControl.Instance.ExperimentTabState != TabState.Invisible)
                {
                    // As with the chiller page, an open experiment tab blocks the firmware page
                    // before any permission check is made.
                    ShowMessageBox("A tab is currently open. Close the tab and try again.",
                                   MessageBoxCaption.Information,
                                   MessageBoxIcon.Error, ButtonType.Ok, true, true);
                    ComponentLock = false;
                }
                else
                {
                    //Check Administrator permission via log in
                    bool AdministratorPermission = UserManagement.Instance.GetPermission(UserPermission.FirmwareUpdate);                    

                    // Access depends on the FirmwareUpdate permission returned by UserManagement.
                    if (AdministratorPermission)
                    {
                        LoadForm("FirmwareUpgradePage");
                    }
                    else
                    {
                        ShowMessageBox("Only Administrators are permitted to update the firmware.",
                                       MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Ok,
                                       true, true);
                        // ComponentLock is set to false after the refusal message, as in the other
                        // refusal branches.
                        ComponentLock = false;
                    }
                }
            }
            catch (Exception exception)
            {
                HandleException.Process("SystemSettings.FirmwareUpdate", exception);
            }
        }

        /// <summary>
        /// Load Can Test Form when btnCanTest is Click 
        /// </summary>
        [EventSubscription("SystemSettings.btnCanTest.Click",
                   typeof(UserInterface))]
        public void CanTest_OnClick(object sender, EventArgs e)
        {
            try
            {
                // This handler can be reached only while btnCanTest is visible, i.e. in stress CAN
                // mode as set in OnLoad.
                LoadForm("CanTest");
            }
            catch (Exception exception)
            {
                HandleException.Process("SystemSettings.btnCanTest.Click", exception);
            }
        }

        #endregion

    }
}
