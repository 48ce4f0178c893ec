/*
 * Login screen that checks the entered username and password against UserManagement and opens the
 * main form on success. OnLoad caches the username, password and error controls that the later
 * handlers use. The login button and the keyboard's {NEXT} key both go through StartLogin, which
 * checks for empty fields and then runs StartLoginVerification on a worker thread behind a
 * progress dialog. The verification is marshalled to the UI thread. On success it clears the
 * fields, stores the username as the last login user and switches to Main; otherwise it shows the
 * returned message.
 */
#region using declaration

using System;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.UI.UILabel;
using Agilent.Instrumentation.Framework.Core.UI;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.UI.UISoftKeyboard;

using Agilent.Instrumentation.Framework.Core;

using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;


#endregion using declaration
namespace Agilent.Instrumentation.Framework.Bluejay
{
    /// <summary>
    /// Login screen that verifies the username and password of the user
    /// </summary>
    /// 
    class Login : AppBase
    {
        private const string KEY_IN_PASSWORD = "Enter password.";
        private const string KEY_IN_USERNAME = "Enter username.";

        #region Override Functions

        /// <summary>
        /// Function to perform the initialization of the App
        /// </summary>
        public override void OnLoad()
        {
            // These casts must succeed before OnContainerVisible or StartLogin run, since both
            // dereference the fields without null checks.
            m_username = (UITextBox)colControls["UsernameTextBox"];
            m_password = (UITextBox)colControls["PasswordTextBox"];
            m_errorMessage = (UILayer)colControls["ErrorMessageLabel"];

  
            base.OnLoad();
        }


        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// Function to perform cleanup before exit the app
        /// </summary>
        public override void OnDispose()
        {
           base.OnDispose();
        }

        public override void OnContainerVisible(bool Visible, params Object[] objParams)
        {
            // Prefills the username with the last successful login; both boxes are enabled only
            // while the container is visible.
            m_username.MainText = UserManagement.Instance.LastLoginUsername;
            m_username.UIEnabled = Visible;
            m_password.UIEnabled = Visible;
            base.OnContainerVisible(Visible);
        }

        private void ClearHStack()
        {
            base.ClearHistoryStack();
        }


        public override void OnRecall_FromHistory(params object[] args)
        {
           base.OnRecall_FromHistory(args);
        }
        #endregion

        private void StartLoginVerification()
        {

            try
            {
                // UserManagement is initialized on first use, on this worker thread, while its
                // default user list is still null.
                if (UserManagement.Instance.DefaultUserList == null)
                    UserManagement.Instance.Initialize();
                // Login and every control update run on the UI thread through Invoke. Invoke
                // blocks this worker until they finish, so the finally block runs only after the
                // outcome is applied.
                m_username.Invoke(new Action(() =>
                {
                    string message = UserManagement.Instance.Login(m_username.MainText, m_password.MainText);

                    // A non-empty message from Login is the failure text to show; an empty or null
                    // one means the login succeeded.
                    if (!string.IsNullOrEmpty(message))
                    {
                        m_errorMessage.MainText = message;

                    }
                    else
                    {
                        if (m_password != null)
                            m_password.MainText = string.Empty;
                        if (m_username != null)
                            m_username.MainText = string.Empty;
                        if (m_errorMessage != null)
                            m_errorMessage.MainText = string.Empty;
						
						// The username is written to the instrument settings and kept in memory,
						// so the next OnContainerVisible prefills it.
						InstrumentSettingsHelper.WriteToTxt(InstrumentInformation.LastLoginUser, UserManagement.Instance.CurrentUser.Username);
                        
                        UserManagement.Instance.LastLoginUsername = UserManagement.Instance.CurrentUser.Username;

                        StaticControl.Instance.UpdateLanIcon();

                        StaticControl.Instance.EnableStatusBar();
                        // Hides the login panel before loading Main.
                        ShowContainer("LoginPanel", false);
                        LoadForm("Main");
                    
                    }

                }
                ));
            }
            catch (Exception ex)
            {
                HandleException.Process(String.Format("{0}: {1}", "Login.StartLoginVerification", ex));

            }
            finally
            {
                // The progress dialog is always closed on the UI thread, whether the verification
                // succeeded, failed or threw an exception. CloseProgressDialog hands itself to the
                // UI thread: this page may be disposed by now (Main clears the history it was put on).
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        UITextBox m_username = null;
        UITextBox m_password = null;
        UILayer m_errorMessage = null;

        private void StartLogin()
        {
            // Username is checked before password, so with both fields empty only the username
            // prompt appears.
            if (m_username.MainText.Length == 0)
            {
                m_errorMessage.MainText = KEY_IN_USERNAME;
            }
            else if (m_password.MainText.Length == 0)
            {
                m_errorMessage.MainText = KEY_IN_PASSWORD;
            }
            else
            {
                // The progress dialog is shown before the worker starts; StartLoginVerification
                // closes it in its finally block.
                StaticControl.Instance.ShowProgressDialog();
                System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(StartLoginVerification));
                t.Start();
            }
        }

        /// <summary>
        /// Function to perform to start to verify the username and password of user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("Login.LoginButton.Click", typeof(UserInterface))]
        public void btnLogIn_Click(Object sender, EventArgs e)
        {
            try
            {
                StartLogin();
            }
            catch (Exception ex)
            {
                HandleException.Process(String.Format("{0}: {1}", "Login.btnLogIn_Click", ex));

            }
        }


        [EventSubscription("DefaultKeyboard.PanelKeyboard.KeyPressed", typeof(UserInterface))]
        public void Keyboard_KeyPressed(Object sender, EventArgs e)
        {
            // Only the keyboard's {NEXT} key submits; every other key press returns here.
            if (((KeyBoardEventArgs)e).KeyboardKeyPress != "{NEXT}")
                return;

            // Follows the login button's enabled state, so LoginButton_Disabled also blocks
            // submitting from the keyboard.
            if (colControls["LoginButton"].UIEnabled)
                StartLogin();
        }

        [EventSubscription("Login.DisableLoginButton", typeof(UserInterface))]
        public void LoginButton_Disabled(Object sender, EventArgs e)
        {
            colControls["LoginButton"].UIEnabled = false;
        }
    }
}
