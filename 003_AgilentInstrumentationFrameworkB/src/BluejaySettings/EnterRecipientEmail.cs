namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    using System;
    using System.Windows.Forms;
    using Agilent.Instrumentation.Framework.Core.App;
    using Agilent.Instrumentation.Framework.Core.Email;
    using Agilent.Instrumentation.Framework.Core.Exceptions;
    using Agilent.Instrumentation.Framework.EventBroker;
    using Agilent.Instrumentation.Framework.EventBroker.Handlers;
    using Agilent.Instrumentation.Framework.UI.UILayer;
    using Agilent.Instrumentation.Framework.UI.UITextBox;

    /// <summary>
    /// Enter or change the recipient email address
    /// </summary>
    internal class EnterRecipientEmail : AppBase
    {
        #region Fields
        /// <summary>
        /// Recipient email address, defaults to the address passed from the previous form
        /// </summary>
        private string m_emailAddress;

        /// <summary>
        /// Error message label
        /// </summary>
        private UILayer m_errorMessage;

        /// <summary>
        /// Email address text box
        /// </summary>
        private UITextBox m_emailTextBox;
        #endregion

        #region Properties
        /// <summary>
        /// Gets email address to send the email to
        /// </summary>
        public string RecipientEmail
        {
            get
            {
                return this.m_emailAddress;
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Override the OnDataFromPreviousForm method of AppBase
        /// </summary>
        /// <param name="objParams">The objects passed from background process</param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            if (objParams != null && objParams.Length >= 1)
            {
                // Only the first parameter is read, as the starting address; with no parameters
                // the field keeps its current value, which may be null.
                this.m_emailAddress = (string)objParams[0];    
            }

            // The controls are looked up here rather than at load, so these fields stay null until
            // this method has run, and a Send click before then would fail.
            this.m_errorMessage = (UILayer)this.colControls["ErrorMessageLabel"];
            this.m_emailTextBox = (UITextBox)this.colControls["EmailTextBox"];
            // Any error left over from an earlier showing of the dialog is cleared before the
            // address is displayed.
            this.m_errorMessage.MainText = string.Empty;
            this.m_emailTextBox.MainText = this.m_emailAddress;

            // The progress dialog is closed once the form is filled in, before the base handler
            // runs.
            Bar.StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// Event triggered when Cancel button is clicked
        /// </summary>
        /// <param name="sender">Sender of the message</param>
        /// <param name="e">Event arguments</param>
        [EventSubscription("EnterRecipientEmail.CancelBtn.Click", typeof(UserInterface))]
        public void Cancel_OnClick(object sender, EventArgs e)
        {
            try
            {
                this.CloseDialog(DialogResult.Cancel);
            }
            catch (Exception ex)
            {
                HandleException.Process("EnterRecipientEmail.Cancel_OnClick", new object[] { ex.Message });
            }
        }

        /// <summary>
        /// Event triggered when Send button is clicked
        /// </summary>
        /// <param name="sender">Sender of the message</param>
        /// <param name="e">Event arguments</param>
        [EventSubscription("EnterRecipientEmail.SendBtn.Click", typeof(UserInterface))]
        public void Send_OnClick(object sender, EventArgs e)
        {
            try
            {
                // An empty box gets its own message so that the validity check only sees non-empty
                // text.
                if (this.m_emailTextBox.MainText.Length == 0)
                {
                    this.m_errorMessage.MainText = "Enter an email address.";
                    return;
                }

                if (!EmailService.Instance.IsValidEmail(this.m_emailTextBox.MainText))
                {
                    this.m_errorMessage.MainText = "Invalid email address.";
                    return;
                }

                // The field is updated only after both checks pass, so after a Cancel
                // RecipientEmail still returns the address passed in.
                this.m_emailAddress = this.m_emailTextBox.MainText;
                CloseDialog(DialogResult.OK);
            }
            catch (Exception ex)
            {
                // Errors are reported and the dialog stays open; the field keeps its last accepted
                // value.
                HandleException.Process("EnterRecipientEmail.Send_OnClick", ex);
            }
        }
        #endregion
    }
}
