/*
 * Runs the email alert settings screen. It loads the stored SMTP server, port, sender address,
 * credentials and SSL flag into the controls, lets users with permission edit them, and on Apply
 * writes the changes back to the shared control settings with an event log entry. The Apply
 * button's enabled state works as the unsaved-changes flag: focus-loss and checkbox events turn it
 * on, Apply turns it off, and Close asks for confirmation while it is on. A test send validates
 * the fields, may prompt for a recipient, then hands copies of the field values to a worker thread
 * that reports back through the message label.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    #region Using Directives

    using System;
    using System.Text;
    using System.Threading;

    using System.Windows.Forms;

    using Agilent.Instrumentation.Framework.Core.App;
    using Agilent.Instrumentation.Framework.Core.Email;
    using Agilent.Instrumentation.Framework.Core.Exceptions;
    using Agilent.Instrumentation.Framework.Core.Forms;
    using Agilent.Instrumentation.Framework.Core.Logger;
    using Agilent.Instrumentation.Framework.Core.UIControlBase;
    using Agilent.Instrumentation.Framework.Bluejay.Bar;
    using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
    using Agilent.Instrumentation.Framework.Bluejay.Model;
    using Agilent.Instrumentation.Framework.EventBroker;
    using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;
    using Agilent.Instrumentation.Framework.EventBroker.Handlers;
    using Agilent.Instrumentation.Framework.UI.UIButton;
    using Agilent.Instrumentation.Framework.UI.UILayer;
    using Agilent.Instrumentation.Framework.UI.UITextBox;
    using System.Drawing;
    using Agilent.Instrumentation.Framework.UI.UICheckBox;
 
    #endregion
    
    /// <summary>
    /// The control fields are null until OnDataFromPreviousForm fills them, so every handler below
    /// relies on that call having run first.
    /// </summary>
    internal class EmailAlertSettings : AppBase
    {
        Agilent.Instrumentation.Framework.UI.UITextBox.UITextBox m_serverTextBox = null;
        Agilent.Instrumentation.Framework.UI.UITextBox.UITextBox m_portTextBox = null;
        Agilent.Instrumentation.Framework.UI.UITextBox.UITextBox m_usernameTextBox = null;
        Agilent.Instrumentation.Framework.UI.UITextBox.UITextBox m_passwordTextBox = null;
        Agilent.Instrumentation.Framework.UI.UITextBox.UITextBox m_emailTextBox = null;
        UILayer m_errorMessage = null;
        Agilent.Instrumentation.Framework.UI.UICheckBox.UICheckBox m_sslCheckBox = null;

        /// <summary>
        /// Recipient typed into the prompt when the current user has no email list. It is kept
        /// across test sends on this screen, passed back to the prompt, and read by the worker
        /// thread.
        /// </summary>
        string m_recipientEmail = string.Empty;
        /// <summary>
        /// Its UIEnabled state records whether edits are waiting to be applied; Close_OnClick reads
        /// it to decide whether to warn.
        /// </summary>
        UIButton m_applyButton = null;

        #region Overridden Methods
        
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // Controls are fetched by name from the form's control collection and cast to their
            // concrete types, so these keys and types must match the controls the form defines.
            m_serverTextBox = (UITextBox)base.colControls["OutgoingMailServerTextBox"];
            m_portTextBox = (UITextBox)base.colControls["PortTextBox"];
            m_usernameTextBox = (UITextBox)base.colControls["UsernameTextBox"];
            m_passwordTextBox = (UITextBox)base.colControls["PasswordTextBox"];
            m_emailTextBox = (UITextBox)base.colControls["EmailAddressTextBox"];
            m_errorMessage = (UILayer)base.colControls["ErrorMessageLabel"];
            m_sslCheckBox = (UICheckBox)base.colControls["UseSSLCheckBox"];
            // Clears any message left over from an earlier visit before the fields are refilled.
            m_errorMessage.MainText = String.Empty;
            m_applyButton = (UIButton)base.colControls["btnApply"];

            // Get the settings saved in the registry
            m_serverTextBox.MainText = CoreIntergration.Instance.ControlSettings.EmailSettings.SMTP;
            m_portTextBox.MainText = CoreIntergration.Instance.ControlSettings.EmailSettings.SMTPPort;
            m_emailTextBox.MainText = CoreIntergration.Instance.ControlSettings.EmailSettings.EmailAddress; 
            m_usernameTextBox.MainText = CoreIntergration.Instance.ControlSettings.EmailSettings.Username;
            m_passwordTextBox.MainText = CoreIntergration.Instance.ControlSettings.EmailSettings.Password;
            m_sslCheckBox.UIChecked = CoreIntergration.Instance.ControlSettings.EmailSettings.UseSSL;

            // One permission governs all six editors. The Apply button is not touched here, so its
            // state changes only through SetApplyButtonStatus.
            Boolean b = UserManagement.Instance.GetPermission(UserPermission.ChangeEmailAlertSetting);

            m_serverTextBox.UIEnabled = b;
            m_portTextBox.UIEnabled = b;
            m_emailTextBox.UIEnabled = b;
            m_usernameTextBox.UIEnabled = b;
            m_passwordTextBox.UIEnabled = b;
            m_sslCheckBox.UIEnabled = b;

            // The progress dialog is closed only after the fields have been filled from the stored
            // settings.
            StaticControl.Instance.CloseProgressDialog();

            // The base call comes last, after every field and permission has been set.
            base.OnDataFromPreviousForm(objParams);
        }

        #endregion

        #region Event Subscriptions

        [EventSubscription("EmailAlertSettings.btnClose.Click", typeof(Handlers.UserInterface))]
        public void Close_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // An enabled Apply button means that a field was seen to differ from the stored
                // settings and Apply has not run since.
                if (m_applyButton.UIEnabled)
                {
                    // Yes confirms leaving, and the form then goes to ConnectivitySettings. Either
                    // way ComponentLock is cleared, and a refusal returns and stays on this
                    // screen.
                    if (base.ShowMessageBox("Changes to Email Alert Settings have not been applied. Are you sure you want to leave this screen?", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.YesNo, true, true) == DialogResult.Yes)
                    {
                        base.ComponentLock = false;
                    }
                    else
                    {
                        base.ComponentLock = false;
                        return;
                    }
                }

                base.LoadForm("ConnectivitySettings");
            }
            catch (Exception ex)
            {
                HandleException.Process("EmailAlertSettings.btnClose.Click", ex);
            }
        }

        [EventSubscription("EmailAlertSettings.btnApply.Click", typeof(Handlers.UserInterface))]
        public void Apply_OnClick(Object sender, EventArgs e)
        {            
            try
            {
                // CheckSetting writes its own message to the label, so a failed check just returns
                // and nothing is saved or logged.
                if (!CheckSetting())
                    return;

                StringBuilder log = new StringBuilder();

                // A field counts as changed only if it differs from the stored value and is not
                // the pair of a null stored value with an empty box. For example, stored null with
                // box "" is skipped, while stored "mail" with box "" is logged and saved as "".
                if ((CoreIntergration.Instance.ControlSettings.EmailSettings.SMTP != m_serverTextBox.MainText) && (CoreIntergration.Instance.ControlSettings.EmailSettings.SMTP != null || m_serverTextBox.MainText.Length > 0))
                {
                    log.AppendFormat("Outgoing Mail Server (SMTP): Old:{0} New:{1}", CoreIntergration.Instance.ControlSettings.EmailSettings.SMTP, m_serverTextBox.MainText);
                    CoreIntergration.Instance.ControlSettings.EmailSettings.SMTP = m_serverTextBox.MainText;
                }

                if ((CoreIntergration.Instance.ControlSettings.EmailSettings.SMTPPort != m_portTextBox.MainText) && (CoreIntergration.Instance.ControlSettings.EmailSettings.SMTPPort != null || m_portTextBox.MainText.Length > 0))
                {
                    // Each entry after the first is preceded by a line break, so the log text has
                    // one field per line.
                    log.AppendLine();
                    log.AppendFormat("Port: Old:{0} New:{1}", CoreIntergration.Instance.ControlSettings.EmailSettings.SMTPPort, m_portTextBox.MainText);
                    CoreIntergration.Instance.ControlSettings.EmailSettings.SMTPPort = m_portTextBox.MainText;
                }

                if ((CoreIntergration.Instance.ControlSettings.EmailSettings.EmailAddress != m_emailTextBox.MainText) && (CoreIntergration.Instance.ControlSettings.EmailSettings.EmailAddress != null || m_emailTextBox.MainText.Length > 0))
                {
                    log.AppendLine();
                    log.AppendFormat("Email Address: Old:{0} New:{1}", CoreIntergration.Instance.ControlSettings.EmailSettings.EmailAddress, m_emailTextBox.MainText);
                    CoreIntergration.Instance.ControlSettings.EmailSettings.EmailAddress = m_emailTextBox.MainText;
                }

                if ((CoreIntergration.Instance.ControlSettings.EmailSettings.Username != m_usernameTextBox.MainText) && (CoreIntergration.Instance.ControlSettings.EmailSettings.Username != null || m_usernameTextBox.MainText.Length > 0))
                {
                    log.AppendLine();
                    log.AppendFormat("Username: Old:{0} New:{1}",  CoreIntergration.Instance.ControlSettings.EmailSettings.Username, m_usernameTextBox.MainText);
                    CoreIntergration.Instance.ControlSettings.EmailSettings.Username = m_usernameTextBox.MainText;

                }

                // The password values are compared and saved like the other fields, but only a
                // fixed note goes into the log text, never the old or new value.
                if ((CoreIntergration.Instance.ControlSettings.EmailSettings.Password != m_passwordTextBox.MainText) && (CoreIntergration.Instance.ControlSettings.EmailSettings.Password != null || m_passwordTextBox.MainText.Length > 0))
                {
                    log.AppendLine();
                    log.Append("Password is changed");
                    CoreIntergration.Instance.ControlSettings.EmailSettings.Password = m_passwordTextBox.MainText;
                }

                // The SSL flag is a plain bool, so no null or empty check is needed before
                // comparing it.
                if (CoreIntergration.Instance.ControlSettings.EmailSettings.UseSSL != m_sslCheckBox.UIChecked)
                {
                    log.AppendLine();
                    log.AppendFormat("Use SSL: Old:{0} New:{1}", CoreIntergration.Instance.ControlSettings.EmailSettings.UseSSL, m_sslCheckBox.UIChecked);
                    CoreIntergration.Instance.ControlSettings.EmailSettings.UseSSL = m_sslCheckBox.UIChecked;
                }

                // The event is logged and the settings are saved only when at least one field
                // changed. The event code string is passed through exactly as written.
                if (log.Length > 0)
                {
                    EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "3701", log.ToString(), string.Empty);
                    CoreIntergration.Instance.ControlSettings.SaveControlSettings();
                }

                // Apply is disabled even when nothing differed, which clears the unsaved-changes
                // state that Close_OnClick checks.
                SetApplyButtonStatus(false);
            }
            catch (Exception ex)
            {
                HandleException.Process("EmailAlertSettings.btnApply.Click", ex);
            }
        }


        [EventSubscription("EmailAlertSettings.MailServerInfoLabel.Click", typeof(Handlers.UserInterface))]
        [EventSubscription("EmailAlertSettings.MailServerDownArror.Click", typeof(Handlers.UserInterface))]
        public void MailServerInfo_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // Showing a detail panel hides the header panel. ExpandLabel_OnClick reverses
                // this.
                base.colControls["MailServerPanel"].UIVisible = true;
                base.colControls["HeaderPanel"].UIVisible = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("EmailAlertSettings.MailServerInfoLabel.Click", ex);
            }
        }


        [EventSubscription("EmailAlertSettings.SenderInfoLabel.Click", typeof(Handlers.UserInterface))]
        [EventSubscription("EmailAlertSettings.SenderInfoDownArror.Click", typeof(Handlers.UserInterface))]
        public void SenderInfo_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // Works the same way as MailServerInfo_OnClick, but for the sender panel.
                base.colControls["SenderInfoPanel"].UIVisible = true;
                base.colControls["HeaderPanel"].UIVisible = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("EmailAlertSettings.SenderInfoLabel.Click", ex);
            }
        }


        [EventSubscription("EmailAlertSettings.MailServerInfoUpArror.Click", typeof(Handlers.UserInterface))]
        [EventSubscription("EmailAlertSettings.MailServerInfoExpandLabel.Click", typeof(Handlers.UserInterface))]
        [EventSubscription("EmailAlertSettings.SenderInfoExpandLabel.Click", typeof(Handlers.UserInterface))]
        [EventSubscription("EmailAlertSettings.SendInfoUpArror.Click", typeof(Handlers.UserInterface))]
        public void ExpandLabel_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // All four collapse controls share this handler, which shows the header again and
                // hides both detail panels, whichever one was open.
                base.colControls["HeaderPanel"].UIVisible = true;
                base.colControls["SenderInfoPanel"].UIVisible = false;
                base.colControls["MailServerPanel"].UIVisible = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("EmailAlertSettings.ExpandLabel_OnClick.Click", ex);
            }
        }

        [EventSubscription("EmailAlertSettings.btnSendTestEmail.Click", typeof(Handlers.UserInterface))]
        public void SendTestEmail_OnClick(Object sender, EventArgs e)
        {
            try
            {
                // Clears the result of any earlier send, so a stale success or failure text does
                // not stay on screen while this attempt is checked.
                this.m_errorMessage.MainText = string.Empty;

                // Uses the same validation as Apply, so a test can only run with settings that
                // could also be applied. The values tested are the ones in the boxes, whether or
                // not they have been applied.
                if (!CheckSetting())
                    return;

                if (!CoreIntergration.Instance.IsLANConnected)
                {
                    SetErrorMessage("Unable to send a test email. No network connection detected.");
                    return;
                }

                // The recipient prompt appears only when the user has no email list. This is the
                // same condition the worker uses to choose m_recipientEmail over the list.
                if (UserManagement.Instance.CurrentUser.EmailList == null || UserManagement.Instance.CurrentUser.EmailList.Count == 0)
                {
                    object obj = "";

                    // obj receives the dialog instance through the ref parameter, and
                    // m_recipientEmail supplies the previous entry to it.
                    DialogResult result = base.LoadDialog("EnterRecipientEmail", ref obj, m_recipientEmail);

                    if (result == DialogResult.Cancel)
                    {
                        // Cancelling stops here, before the progress dialog is shown and before
                        // any thread is started.
                        SetErrorMessage("No email was sent.");
                        return;
                    }

                    EnterRecipientEmail dialog = (EnterRecipientEmail)obj;
                    // The entry is read before OnDispose and then kept in the field for the worker
                    // and for the next prompt.
                    m_recipientEmail = dialog.RecipientEmail;

                    dialog.OnDispose();
                    dialog = null;
                }

                // The values are copied on the UI thread so the worker thread receives plain
                // values instead of reading the text boxes.
                var server = m_serverTextBox.MainText;
                // An empty port box becomes -1. A non-numeric port never reaches this point,
                // because Convert.ToInt32 in CheckSetting throws first and the catch below handles
                // it. For example, "587" becomes 587.
                var port = m_portTextBox.MainText.Length > 0 ? Convert.ToInt32(m_portTextBox.MainText) : -1;
                var email = m_emailTextBox.MainText;
                var username = m_usernameTextBox.MainText;
                var password = m_passwordTextBox.MainText;
                var useSSL = m_sslCheckBox.UIChecked;
                
                // The progress dialog is shown here and closed by the finally block in
                // StartSendTestEmailInThread. The thread is not joined, so this handler returns at
                // once.
                StaticControl.Instance.ShowProgressDialog();
                
                ThreadStart job = new ThreadStart(() => this.StartSendTestEmailInThread(server, port, email, username, password, useSSL));
                Thread thread = new Thread(job);
                thread.Start();
            }
            catch (Exception ex)
            {
                HandleException.Process("EmailAlertSettings.btnSendTestEmail.Click", ex);
            }
        }

        /// <summary>
        /// Losing focus in any of the five text boxes, or changing the SSL box, re-checks the
        /// fields against the stored settings.
        /// </summary>
        [EventSubscription("EmailAlertSettings.EmailAddressTextBox.UITextLostFocus", typeof(Handlers.UserInterface))]
        [EventSubscription("EmailAlertSettings.UseSSLCheckBox.StateChanged", typeof(Handlers.UserInterface))]
        [EventSubscription("EmailAlertSettings.UsernameTextBox.UITextLostFocus", typeof(Handlers.UserInterface))]
        [EventSubscription("EmailAlertSettings.PortTextBox.UITextLostFocus", typeof(Handlers.UserInterface))]
        [EventSubscription("EmailAlertSettings.PasswordTextBox.UITextLostFocus", typeof(Handlers.UserInterface))]
        [EventSubscription("EmailAlertSettings.OutgoingMailServerTextBox.UITextLostFocus", typeof(Handlers.UserInterface))]
        public void OutgoingServerTextBox_LostFous(Object sender, EventArgs e)
        {
            SetApplyButtonStatus(true);
        }

        #endregion

        /// <summary>
        /// Runs on the worker thread started by SendTestEmail_OnClick. It blocks on the send, then
        /// moves the result back to the UI through Invoke.
        /// </summary>
        private void StartSendTestEmailInThread(string server, int port, string email, string username, string password, bool useSSL)
        {
            try
            {
                var msg = new MailMessage();
                msg.From.Add(email);
                

                // The user's email list takes precedence over m_recipientEmail. If both are empty,
                // no To address is added.
                if (UserManagement.Instance.CurrentUser.EmailList != null && UserManagement.Instance.CurrentUser.EmailList.Count > 0)
                {
                    for (int i = 0; i < UserManagement.Instance.CurrentUser.EmailList.Count; i++)
                    {
                        msg.To.Add(UserManagement.Instance.CurrentUser.EmailList[i]);
                    }  
                }
                else if(m_recipientEmail.Length > 0)
                    msg.To.Add(m_recipientEmail);

                // The subject carries the instrument name, for example "<Unit1> - Test Email".
                msg.Subject = string.Format("<{0}> - Test Email", StaticControl.Instance.InstrumentName);
                msg.BodyHtml = "<br><br><i>This is an auto-generated email, please do not reply to it.</i></br></br>";

                // The values used are the captured ones, so edits made while the send runs do not
                // affect it.
                EmailServiceStatus status = EmailService.Instance.SendEmail(server, port, username, password, msg, useSSL);
                // Label updates are run through the text box's Invoke so that they happen on the
                // UI thread rather than the worker thread.
                m_serverTextBox.Invoke(new Action(() =>
                {
                    if (status == EmailServiceStatus.Success)
                    {
                        m_errorMessage.MainText = "Email is sent. Please check.";
                        m_errorMessage.MainTextColor = Color.Black;
                    }
                    else
                    {
                        // Statuses that the helper does not map give an empty string, and
                        // SetErrorMessage then clears the label in black.
                        SetErrorMessage(EmailServiceStatusHelper.Instance.GetErrorMessage(status));
                    }
                }));
            }
            catch (Exception ex)
            {
                HandleException.Process("EmailAlertSettings.StartSendTestEmailInThread", ex);
            }
            finally
            {
                // The dialog is closed in finally so it goes away even when building or sending
                // the message throws.
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        /// <summary>
        /// Non-empty text is shown in red and empty text resets the colour to black. Layout is
        /// suspended so the colour and text change together.
        /// </summary>
        private void SetErrorMessage(string text)
        {
            m_errorMessage.UISuspendLayout = true;
            if (!string.IsNullOrEmpty(text))
                m_errorMessage.MainTextColor = System.Drawing.Color.Red;
            else
                m_errorMessage.MainTextColor = System.Drawing.Color.Black;
            m_errorMessage.MainText = text;
            m_errorMessage.UISuspendLayout = false;
        }

        /// <summary>
        /// Passing true enables Apply only when some field differs from the stored value, and never
        /// disables it. Passing false always disables it.
        /// </summary>
        private void SetApplyButtonStatus(bool isEnable)
        {
            if (isEnable == true)
            {
                // Unlike in Apply_OnClick, a null stored value against an empty box counts as
                // different here, so Apply can be enabled in a case where applying would then log
                // and save nothing.
                if (CoreIntergration.Instance.ControlSettings.EmailSettings.SMTP != m_serverTextBox.MainText
                    || CoreIntergration.Instance.ControlSettings.EmailSettings.SMTPPort != m_portTextBox.MainText
                    || CoreIntergration.Instance.ControlSettings.EmailSettings.EmailAddress != m_emailTextBox.MainText
                    || CoreIntergration.Instance.ControlSettings.EmailSettings.Username!= m_usernameTextBox.MainText
                    || CoreIntergration.Instance.ControlSettings.EmailSettings.Password != m_passwordTextBox.MainText
                    || CoreIntergration.Instance.ControlSettings.EmailSettings.UseSSL != m_sslCheckBox.UIChecked)
                        m_applyButton.UIEnabled = isEnable;
            }
            else
                m_applyButton.UIEnabled = isEnable;
                
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, so only one message shows at a
        /// time. Only server, sender address and port are checked; the port check applies only when
        /// the box is non-empty.
        /// </summary>
        private bool CheckSetting()
        {
            if (m_serverTextBox.MainText.Length == 0)
            {
                SetErrorMessage("Enter Outgoing Mail Server (SMTP).");
                return false;
            }       
            else if (m_emailTextBox.MainText.Length == 0)
            {
                SetErrorMessage("Enter Email Address of Sender.");
                return false;
            }
            else if (!EmailService.Instance.IsValidEmail(m_emailTextBox.MainText))
            {
                SetErrorMessage("Email Address of Sender is invalid.");
                return false;
            }
            else if (m_portTextBox.MainText.Length > 0 && (Convert.ToInt32(m_portTextBox.MainText) > 65535 || Convert.ToInt32(m_portTextBox.MainText) < 0))
            {
                // For example, "70000" fails the upper bound and "-1" fails the lower bound, while
                // an empty box skips this check entirely.
                SetErrorMessage("Enter a valid Port number. The range is from 0 – 65535.");
                return false;
            }

            // On success the label is cleared through SetErrorMessage, which also resets its
            // colour to black.
            SetErrorMessage(String.Empty);
            return true;
        }
    }

    /// <summary>
    /// Turns EmailServiceStatus values into the user-facing text shown in the settings screen's
    /// message label. A single instance is created on first access and reused.
    /// </summary>
    public class EmailServiceStatusHelper
    {
        private static EmailServiceStatusHelper s_instance;
        public static EmailServiceStatusHelper Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new EmailServiceStatusHelper();

                return s_instance;
            }
        }

        /// <summary>
        /// For example, InvalidUsernameOrPassword gives "Invalid username and/or password.".
        /// </summary>
        public string GetErrorMessage(EmailServiceStatus status)
        {
            // Any status without a case below, Success included, returns this empty string.
            string text = string.Empty;

            switch (status)
            {
                case EmailServiceStatus.CannotConnectServer:
                    text = "Cannot connect to server.";
                    break;
                case EmailServiceStatus.CannotSendEmail:
                    text = "Email could not be sent. Check the settings and try again.";
                    break;
                case EmailServiceStatus.InvalidUsernameOrPassword:
                    text = "Invalid username and/or password.";
                    break;
                case EmailServiceStatus.NoOutGoingMailServer:
                    text = "Outgoing Mail Server (SMTP) is required.";
                    break;
                case EmailServiceStatus.NoRecipientEmail:
                    text = "Enter Email Address of Recipient.";
                    break;
                case EmailServiceStatus.NoSenderEmail:
                    text = "Email Address of Sender is required.";
                    break;
                case EmailServiceStatus.OutgoingMailServerNotFound:
                    text = "Unable to locate the Outgoing Mail Server.";
                    break;
                case EmailServiceStatus.UsernameAndPasswordNotFound:
                    text = "Username and password are required.";
                    break;
            }

            return text;
        }
    }
    
}
