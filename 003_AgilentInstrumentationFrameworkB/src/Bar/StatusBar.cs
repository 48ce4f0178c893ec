/*
 * Drives the status bar: OnLoad hands its named controls and the bar itself to the shared
 * StaticControl singleton, and OnDataFromPreviousForm starts a one-second clock and sets the LAN
 * and error icons. Every visual change goes through UpdateComponent by way of the myUpdate
 * delegate and the control's Invoke, keyed by control name and a property tag. A five-second
 * network poll runs only while the current user may edit connection settings, decided on each
 * user-name change. Each poll sets the LAN icon and publishes LAN.Connected or LAN.Disconnected,
 * which this class also subscribes to. Broker click events open popups, the error dialog, the
 * home, back or date/time pages.
 */
using System;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using UIBase = Agilent.Instrumentation.Framework.Core.UIControlBase.UIBase;
using System.Drawing;

namespace Agilent.Instrumentation.Framework.Bluejay.Bar
{
    /// <summary>
    /// Other code reaches this bar through StaticControl.Instance (mForm and the control fields set
    /// in OnLoad), not through a direct reference.
    /// </summary>
    internal class StatusBar : AppBase
    {
        #region -- Formal return date function --
        /// <summary>
        /// The signature matches UpdateComponent: the control's designer name, a property tag
        /// naming what to change, and the new value as a string.
        /// </summary>
        public delegate void delLoadUpdate(string strComponentName, string type, string Value);
        /// <summary>
        /// This is assigned in OnDataFromPreviousForm. It must be set before any timer tick or
        /// event handler passes it to Invoke.
        /// </summary>
        public delLoadUpdate myUpdate;
        #endregion

        #region -- Dll Reference --
        /// <summary>
        /// Ticks every second to refresh the date and time labels, and the debug memory readout
        /// when that mode is on.
        /// </summary>
        System.Windows.Forms.Timer tmrSystemTime;
        /// <summary>
        /// Stays null while network polling is off. Start and Stop test for null, so at most one
        /// poll timer is kept in this field.
        /// </summary>
        System.Windows.Forms.Timer tmrCheckNetworkTimer;
        #endregion

        #region LANDisconnected Event
        /// <summary>
        /// Raised by CheckNetworkConnection and LANSetting_Changed. LANStatusConnected_Event in
        /// this class subscribes to the same topic.
        /// </summary>
        [EventPublication("LAN.Disconnected")]
        public event EventHandler LANDisconnectedEvent;
        #endregion

        #region LANConnected Event
        [EventPublication("LAN.Connected")]
        public event EventHandler LANConnectedEvent;
        #endregion 

        #region -- Load all dll from form --
        /// <summary>
        /// Load all Dll reference
        /// </summary>
        /// 

        public override void OnLoad()
        {
            #region -- UI --
            // UI Button
            StaticControl.Instance.mHomeButton = (UIButton)colControls["btnHome"];
            StaticControl.Instance.mBackButton = (UIButton)colControls["btnBack"];
            StaticControl.Instance.mBtnLan = (UIButton)colControls["btnLAN"];
            StaticControl.Instance.mErrorIcon = (UIButton)colControls["btnError"];
            // The door control is cast to UILayer, unlike the other four entries above, which are
            // cast to UIButton.
            StaticControl.Instance.mDoorIcon = (UILayer)colControls["btnDoor"];

            // UI Layer
            StaticControl.Instance.mLanDivider = (UILayer)colControls["dividerLan"];
            StaticControl.Instance.mErrorDivider = (UILayer)colControls["dividerError"];
            StaticControl.Instance.mDoorDivider = (UILayer)colControls["dividerDoor"];
            StaticControl.Instance.mBottomPanel = (UILayer)colControls["BottomPanelSubLayer"];
            StaticControl.Instance.mLblTime = (UILayer)colControls["lblTime"];
            StaticControl.Instance.mLblDate = (UILayer)colControls["lblDate"];
            StaticControl.Instance.mLblCurrentUser = (UILayer)colControls["lblCurrentUser"];
            StaticControl.Instance.mCurrentUser = (UILayer)colControls["CurrentUser"];
            // The key "UserArror" must match the designer name as it stands, and it must match the
            // StatusBar.UserArror.Click subscription below.
            StaticControl.Instance.UserArrow = (UILayer)colControls["UserArror"];

            // Registers this bar with the singleton so that shared code can reach its controls and
            // methods.
            StaticControl.Instance.mForm = this;

            #endregion

            // The base load runs only after every control has been handed to StaticControl.
            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            #region -- System Form Time and Network --
            // This must come first, because the clock tick and every later Invoke call pass
            // myUpdate as the delegate to run.
            myUpdate = new delLoadUpdate(UpdateComponent);
            Application.DoEvents();
            this.tmrSystemTime = new System.Windows.Forms.Timer();
            this.tmrSystemTime.Tick += new EventHandler(tmrSystemTime_Tick);
            // 1000 ms, so the date and time labels change about once a second.
            this.tmrSystemTime.Interval = 1000;
            this.tmrSystemTime.Enabled = true;
            // Sets the LAN icon once at start. Periodic checks come only from the poll timer, and
            // only after a user with the right permission logs in.
            StaticControl.Instance.UpdateLanIcon();

            #endregion

            // The icon reflects errors logged before the bar appeared. Later changes arrive
            // through ErrorOccured_Event.
            if (Agilent.Instrumentation.Framework.Core.Logger.ErrorLogger.Instance.AppError.Count > 0)
            {
                StaticControl.Instance.ShowErrorIcon();
            }
            else
            {
                StaticControl.Instance.HideErrorIcon();
            }

            // The bar loads behind the login panel: its buttons wait for a login (Login enables them).
            if (!UserManagement.Instance.IsLogin)
            {
                // The bar stays disabled until the login flow enables it.
                StaticControl.Instance.DisableStatusBar();
            }

            // close the loading progress bar
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        public void StartCheckNetworkConnection() 
        {
            // If polling is already running, a repeated call does nothing, so handlers are never
            // attached twice.
            if (null == this.tmrCheckNetworkTimer) 
            {
                this.tmrCheckNetworkTimer = new System.Windows.Forms.Timer();
                this.tmrCheckNetworkTimer.Tick += new EventHandler(tmrCheckNetworkTimer_Tick);
                // 5000 ms between checks. Each tick runs a full CheckNetworkConnection, including
                // an event publication.
                this.tmrCheckNetworkTimer.Interval = 5000;
                this.tmrCheckNetworkTimer.Enabled = true;
            }           
        }

        public void StopCheckNetworkConnection()
        {
            if (null != this.tmrCheckNetworkTimer)
            {
                this.tmrCheckNetworkTimer.Enabled = false;
                // Stopping the timer and detaching the handler before clearing the field lets a
                // later Start build a fresh timer with exactly one handler.
                this.tmrCheckNetworkTimer.Tick -= new EventHandler(tmrCheckNetworkTimer_Tick);
                this.tmrCheckNetworkTimer = null;
            }
        }
        #endregion

        //This function checking is the LAN connected or not
        public void CheckNetworkConnection()
        {
            // Load the Icon and text
            if (Bluejay.CoreLibrary.CoreIntergration.Instance.CheckNetwork())
            {
                // The shared flag is set before the icon update and the event, so LAN.Connected
                // subscribers already see true when they run.
                CoreIntergration.Instance.IsLANConnected = true;
                // LAN Icon
                colControls["btnLAN"].Invoke(myUpdate, "btnLAN", "image", "LAN A_Utility Icons 80x70 copy.png");
                colControls["btnLAN"].Invoke(myUpdate, "btnLAN", "MainTextUIButton", "Connected");
                // This is published on every check, not only when the state changes. While polling
                // is on, subscribers therefore run every five seconds even if nothing changed.
                this.LANConnectedEvent(this, null);
                
            }
            else
            {
                //LAN Icon
                CoreIntergration.Instance.IsLANConnected = false;
                // The same order applies as in the connected branch: the flag is false before the
                // icon update and the LAN.Disconnected event.
                colControls["btnLAN"].Invoke(myUpdate, "btnLAN", "image", "LAN B_Utility Icons 80x70 copy.png");
                colControls["btnLAN"].Invoke(myUpdate, "btnLAN", "MainTextUIButton", "Disconnected");
                this.LANDisconnectedEvent(this, null);
                
            }
        }

        #region Time Function
        void tmrCheckNetworkTimer_Tick(object sender, System.EventArgs e) 
        {
            this.CheckNetworkConnection();
        }

        void tmrSystemTime_Tick(object sender, EventArgs e)
        {
            // In graphic-memory debug mode, the user-name label is overwritten every second with
            // the memory value. The user name does not return until the next
            // Dashboard.UserName.Changed event.
            if (DebugMode.Instance.isShowGraphicMemory)
            {
                colControls["CurrentUser"].Invoke(myUpdate, "CurrentUser", "maintext",DebugMode.Instance.CurrentGraphicMemory + "");
            }
            
            // The date shows a two-digit day, an abbreviated month name and a four-digit year. The
            // time uses the current culture's long time pattern.
            DateTime now = Agilent.Instrumentation.Framework.Core.DateAndTime.DateTimeHelper.LocalTime;
            colControls["lblDate"].Invoke(myUpdate, "lblDate", "maintext", now.ToString("dd MMM yyyy") ?? "");
            colControls["lblTime"].Invoke(myUpdate, "lblTime", "maintext", now.ToLongTimeString() ?? "");
            
        }

        #endregion

        #region Update Controls
        /// <summary>
        /// Update the UI Layer control text
        /// </summary>
        /// <param name="ComponentName">Component name in the designer</param>
        /// <param name="type">Which property of the control to update</param>
        /// <param name="Value">New value of the property</param>
        private void UpdateComponent(string ComponentName, string type, string Value)
        {
            // The tags are case-sensitive. An unknown tag matches no case and changes nothing.
            switch (type)
            {
                // The control must be a UILayer. Otherwise the as-cast yields null and setting
                // SubText1 throws.
                case "subtext":
                    (colControls[ComponentName] as UILayer).SubText1 = Value;
                    colControls[ComponentName].Refresh();
                    break;
                case "maintext":
                    (colControls[ComponentName] as UILayer).MainText = Value;
                    colControls[ComponentName].Refresh();
                    break;
                // Buttons need their own tag because UIButton.MainText is set through a UIButton
                // cast, not through UILayer.
                case "MainTextUIButton":
                    (colControls[ComponentName] as UIButton).MainText = Value;
                    colControls[ComponentName].Refresh();
                    break;
                // Value must be a decimal ARGB integer. For example, "-16777216" is 0xFF000000,
                // which is opaque black. Non-numeric text makes int.Parse throw FormatException.
                case "color":
                    ((UILayer)colControls[ComponentName]).BackColor = Color.FromArgb(int.Parse(Value));
                    colControls[ComponentName].Refresh();
                    break;
                case "visible":
                    // Only "true", in any letter case, shows the control. Every other string,
                    // including "1" or "yes", hides it.
                    if (Value.ToLower() == "true")
                        colControls[ComponentName].UIVisible = true;
                    else
                        colControls[ComponentName].UIVisible = false;
                    colControls[ComponentName].Refresh();
                    break;
                case "image":
                    // For example, an ImagePath of "icons/a.png" with Value "b.png" becomes
                    // "icons/b.png".
                    string path = ((UIButton)colControls[ComponentName]).ImagePath;
                    // Keeps everything up to and including the last slash and replaces only
                    // the file name, so new icons must sit in the same folder as the current
                    // ImagePath. With no slash, LastIndexOf gives -1, nothing is kept and the
                    // path becomes just the file name.
                    path = path.Remove(path.LastIndexOf("/") + 1, path.Length - path.LastIndexOf("/") - 1);
                    ((UIButton)colControls[ComponentName]).ImagePath = path + Value;
                    ((UIButton)colControls[ComponentName]).Refresh();
                    break;
            }
        }

        #endregion --End Update Controls--

        #region UserNameChanged method
        [EventSubscription("Dashboard.UserName.Changed", typeof(UserInterface))]
        public void UserNameChanged_Method(object sender, EventArgs e)
        {
            try
            {
                // The event args must be LoginInfo. Any other type throws here and is reported
                // through HandleException, with polling left as it was.
                LoginInfo login = (LoginInfo)e;
                colControls["CurrentUser"].Invoke(this.myUpdate, new object[] {"CurrentUser", "maintext", login.UserName ?? ""});

                // Polling follows the permission. A logout, which leaves no current user, or a
                // user without EditConnectionSettings stops it.
                if (null != UserManagement.Instance.CurrentUser && UserManagement.Instance.GetPermission(UserPermission.EditConnectionSettings))
                {
                    this.StartCheckNetworkConnection();
                }
                else 
                {
                    this.StopCheckNetworkConnection();
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("Error StatusBar.cs - UserNameChanged_Method: " + ex.Message);
            }
        }
        #endregion

       #region renewip_OnClick method
        [EventSubscription("LANConnection.Renew", typeof(UserInterface))]
        public void LANRenew_OnClick(object sender, System.EventArgs e)
        {
            try
            {
                // A manual renew runs the same check as the poll, and it works even when polling
                // is off.
                CheckNetworkConnection();
            }
            catch (Exception ex)
            {
                HandleException.Process("Error StatusBar.cs - Renew_OnClick: " + ex.Message);
            }

        }
        #endregion

        #region btnHome_OnClick method
        [EventSubscription("StatusBar.btnHome.Click", typeof(UserInterface))]
        public void Home_OnClick(object sender, EventArgs e)
        {
            // The experiment tab is made inactive before leaving it for the main page.
            if (StaticControl.Instance.ExperimentTabState == TabState.Active)
                StaticControl.Instance.ExperimentTabState = TabState.Inactive;

            // Load the main application
            LoadForm("MainPanel", "Main");
            // The popup closes first, then the main panel is shown and the run-data panel and
            // setup progress indicator are hidden.
            SlideContainer("PopupPanel", false);          // Close pop up menu change username/change password
            ShowContainer("MainPanel", true);
            ShowContainer("RunDataCategoriesPanel", false);
            StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);
        }
        #endregion

        #region btnBack_Event method
        /// <summary>
        /// History back .
        /// </summary>
        [EventSubscription("StatusBar.btnBack.Click", typeof(UserInterface))]
        public void Back_Event(object sender, EventArgs e)
        {
            SlideContainer("PopupPanel", false);          // Close pop up menu change username/change password
            // After navigating back, the button is disabled once HistoryCount reaches zero or goes
            // below it.
            RequestPreviousPage();

            if (0 >= HistoryCount)
                colControls["btnBack"].UIEnabled = false;

        }
        #endregion

        #region btnCurrentUser_Event method
        /// <summary>
        /// Show the pop up menu when click the username indicator.
        /// </summary>
        [EventSubscription("StatusBar.lblCurrentUser.Click", typeof(UserInterface))]
        [EventSubscription("StatusBar.CurrentUser.Click", typeof(UserInterface))]
        [EventSubscription("StatusBar.UserArror.Click", typeof(UserInterface))]
        public void CurrentUser_Event(object sender, EventArgs e)
        {
            // If the user-settings popup was just hidden and focus moved to another container,
            // this click only resets both popup states to None. It then returns instead of
            // reopening the popup.
            if (StaticControl.Instance.popupTypeHide == PopupType.UserSetting) 
            {
                if (Core.CoreForm.CoreForm.ContainerChangeFocus == true)
                {
                    StaticControl.Instance.popupTypeHide = PopupType.None;
                    StaticControl.Instance.popupType = PopupType.None;
                    return;
                }
            }

            if (StaticControl.Instance.popupType != PopupType.UserSetting)
            {
                // The component is locked, then the show is queued through BeginInvoke, so it runs
                // on the form's message loop after this handler returns.
                this.ComponentLock = true;
                this.Form.BeginInvoke(new Action(delegate ()
                {
                    StaticControl.Instance.ShowPopupPanel(PopupType.UserSetting);
                }));
            }
            else
            {
                // A click while the user-settings popup is open acts as a toggle and hides it.
                StaticControl.Instance.HidePopupPanel();
            }
        }

        #endregion

        #region Event ErrorLog_OnClick method
        [EventSubscription("StatusBar.btnError.Click", typeof(UserInterface))]
        public void ErrorList_Event(object sender, EventArgs e)
        {
            // The lock covers only the LoadDialog call and is released once it returns.
            this.ComponentLock = true;
            this.LoadDialog("ErrorDialogPage");    
            this.ComponentLock = false;
        }
        #endregion //End Event ErrorLog_OnClick method


        #region AddError method
        [EventSubscription("ErrorLogger.Error.Occured", typeof(UserInterface))]
        public void ErrorOccured_Event(object sender, EventArgs e)
        {
            // The count text is set before the visibility change, so a newly shown icon already
            // displays the current number. A count of zero hides the icon.
            StaticControl.Instance.mErrorIcon.MainText = ErrorLogger.Instance.ErrorCount.ToString();

            if (ErrorLogger.Instance.ErrorCount == 0)
            {
                StaticControl.Instance.HideErrorIcon();
            }
            else
            {
                StaticControl.Instance.ShowErrorIcon();
            }
        }
        #endregion

        #region LAN method
        [EventSubscription("StatusBar.btnLAN.Click", typeof(UserInterface))]
        public void LAN_Event(object sender, System.EventArgs e)
        {
            // This uses the same toggle-and-focus rule as CurrentUser_Event, applied to the
            // network popup.
            if (StaticControl.Instance.popupTypeHide == PopupType.NetworkControl)
            {
                if (Core.CoreForm.CoreForm.ContainerChangeFocus == true)
                {
                    StaticControl.Instance.popupTypeHide = PopupType.None;
                    StaticControl.Instance.popupType = PopupType.None;
                    return;
                }
            }

            if (StaticControl.Instance.popupType != PopupType.NetworkControl)
            {
                this.ComponentLock = true;
                this.Form.BeginInvoke(new Action(delegate ()
                {
                    StaticControl.Instance.ShowPopupPanel(PopupType.NetworkControl);
                }));
            }
            else
            {
                StaticControl.Instance.HidePopupPanel();
            }
        }
        #endregion //End method

        #region Event DateTime_Event method
        [EventSubscription("StatusBar.lblDate.Click", typeof(UserInterface))]
        [EventSubscription("StatusBar.lblTime.Click", typeof(UserInterface))]
        public void DateTime_Event(object sender, EventArgs e)
        {
            // The experiment tab is made inactive before the date and time settings page replaces
            // the view.
            if (StaticControl.Instance.ExperimentTabState == TabState.Active)
            {
                StaticControl.Instance.ExperimentTabState = TabState.Inactive;
            }

            // Go to time and date setting directly
            LoadForm("TimeDateSetting");
            ShowContainer("MainPanel", true);
            ShowContainer("RunDataCategoriesPanel", false);
            StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);
        }
        #endregion //end method

        #region methos LANSetting.Changed event
        [EventSubscription("LANSetting.Changed", typeof(Background))]
        public void LANSetting_Changed(object sender, EventArgs e)
        {
            // LAN Icon
            Core.UIControlBase.UIBase lanButton = null;
            // Any change to the LAN settings marks the connection down without checking it. The
            // next poll or renew sets connected again if the check succeeds.
            CoreIntergration.Instance.IsLANConnected = false;
            lanButton = colControls["btnLAN"];
            lanButton.Invoke(myUpdate, "btnLAN", "image", "LAN B_Utility Icons 80x70 copy.png");
            lanButton = colControls["btnLAN"];
            lanButton.Invoke(myUpdate, "btnLAN", "MainTextUIButton", "Disconnected");
            this.LANDisconnectedEvent(this, null);
        }
        #endregion

        #region LANStatus_Changed method
        [EventSubscription("LAN.Disconnected", typeof(UserInterface))]
        [EventSubscription("LAN.Connected", typeof(UserInterface))]
        public void LANStatusConnected_Event(object sender, EventArgs e)
        {
            // This runs on every LAN event, so while the network popup is open ResetIP is called
            // after each check, about every five seconds while polling runs.
            if (StaticControl.Instance.Popped)
            {
                if (StaticControl.Instance.popupType == PopupType.NetworkControl) 
                    StaticControl.Instance.ResetIP();
            }
        }
        #endregion
    }
}
