/*
 * Shows a message with a cancel button and an optional retry button, and reports the user's choice
 * through the dialog result: Retry closes with OK and Cancel closes with Cancel. The caller passes
 * the message text and the retry button's visibility flag as the two parameters of
 * OnDataFromPreviousForm.
 */
using System;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.MessageData;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Bluejay.SubPanel;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;

namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    /// <summary>
    /// A message dialog with retry and cancel buttons
    /// </summary>
    internal class RetryCancelMessageDialog : AppBase
    {
        #region Over-ridden Methods

        public override void OnLoad()
        {
            // Closes any open progress dialog before the base load runs.
            StaticControl.Instance.CloseProgressDialog();

            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            string message = string.Empty;
            bool retryButtonVisible = false;

            // Expects exactly two parameters, the message string and the retry visibility flag; any
            // other count leaves the defaults in place.
            if (objParams != null && objParams.Length == 2)
            {
                // These casts throw InvalidCastException if the first parameter is not a string or
                // the second is not a bool, and this method has no catch.
                message = (string)objParams[0];

                retryButtonVisible = (bool)objParams[1];
            }

            // When the count is not two, the message is empty and the retry button is hidden, so
            // only Cancel is left.
            colControls["MessageText"].MainText = message;
            colControls["RetryButton"].UIVisible = retryButtonVisible;
            base.OnDataFromPreviousForm(objParams);
        }

        #endregion

        #region "Events"


        /// <summary>
        /// Close dialog with OK
        /// </summary>
        /// <param name="sender">OK button</param>
        /// <param name="e">OnClick value</param>
        [EventSubscription("RetryCancelMessageDialog.RetryButton.Click", typeof(EventBroker.Handlers.UserInterface))]
        public void RetryButton_OnClick(object sender, EventArgs e)
        {
            // A retry is reported as DialogResult.OK, so the caller must treat OK as the request
            // to try again.
            CloseDialog(DialogResult.OK);
        }

        [EventSubscription("RetryCancelMessageDialog.CancelButton.Click", typeof(EventBroker.Handlers.UserInterface))]
        public void Cancel_OnClick(object sender, EventArgs e)
        {
            // Cancel is reported as DialogResult.Cancel.
            CloseDialog(DialogResult.Cancel);
        }


        #endregion        
    }
}
